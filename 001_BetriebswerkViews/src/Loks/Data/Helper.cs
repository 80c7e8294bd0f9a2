/*
 * Static queries over "Lok" records for a loco group, whose "Start" and "Ende" numbers bound an
 * inclusive address range.
 */
using Shared.Database;
using Shared.Decoder;
using Shared.TrainControl.RollingStock;
using System.Windows;

namespace Betriebswerk.Views.Loks.Data
{
    /// <summary>
    /// Helper class for data operations
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Gets the first available address
        /// </summary>
        public static async Task<int> GetFreieAdresse(Record gruppe)
        {
            // Scans the group's locos sorted by Id and returns one past the last address of the
            // unbroken run that begins at Start. For example, Start 100 with locos 101, 102 and
            // 105 gives 103, and a group with no locos gives 101.
            int lastAdresse = gruppe.GetNumberValue("Start", 0);

            foreach (var lok in (await GetLoks(gruppe)).Values)
            {
                // Wenn der Abstand zwischen den Adressen größer als 1 ist, wird die Schleife beendet

                if (lok.GetNumberValue("Id", 0) - lastAdresse > 1)
                {
                    break;
                }
                lastAdresse = lok.GetNumberValue("Id", 0);
            }
            return lastAdresse + 1;
        }
        public static async Task<Dictionary<string, Record>?> GetLoks(Record? gruppe, string search = "")
        {
            Console.WriteLine("GetLoks: " + gruppe?.GetTextValue("Name", ""));
            return await Database.LoadRecords("Lok", (record) =>
            {
                // A null group disables the range filter and an empty search disables the name
                // filter; only the record name is lowercased before Contains.
                return (gruppe == null || (record.GetNumberValue("Id", 0) >= gruppe.GetNumberValue("Start", 0) && record.GetNumberValue("Id", 0) <= gruppe.GetNumberValue("Ende", 0))) && (search == "" || record.GetTextValue("Name", "").ToLower().Contains(search));
            }, "Id", Database.ASC, "Numeric");
        }
    }
}
