using Shared.Database;

namespace Shared.TrainControl.RollingStock
{
    public static class RollingstockHelper
    {
        /// <summary>
        /// Loads the "Lok" record and the "Baureihe" record it names and builds the vehicle; null
        /// when no such Lok exists.
        /// </summary>
        public static async Task<IRollingStockBase> GetVehicle(string lokId)
        {
            Record lok = string.IsNullOrEmpty(lokId) ? null : await Database.Database.LoadRecord("Lok", lokId, true);
            if (lok == null)
            {
                return null;
            }
            string baureiheId = lok.GetTextValue("Baureihe", "");
            Record baureihe = baureiheId == "" ? null : await Database.Database.LoadRecord("Baureihe", baureiheId, true);
            return Locomotive.Create(lok, baureihe);
        }
    }
}
