/*
 * Tests free-address search and listing within a group's address range, and train sets that hold
 * their vehicles as relation cells. Each test saves records into its own fresh database, then
 * reads them back through Helper or Database.LoadRecord, so the assertions check stored data.
 */
using Betriebswerk.Views.Loks.Data;
using Shared.Database;
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;

namespace Tests.Betriebswerk
{
    [Collection("Database")]
    public class FleetTests
    {
        private static async Task SaveLok(string adresse, string name)
        {
            await Db.SaveRecord(new Record("Lok", adresse).SetValue("Name", name));
        }

        [Fact]
        public async Task NewVehicleGetsTheFirstGapInsideItsGroup()
        {
            using var db = new TestDatabase();
            var gruppe = new Record("Gruppe").SetValue("Name", "Dampf").SetValue("Start", 8).SetValue("Ende", 120);
            await Db.SaveRecord(gruppe);
            // An empty group gives Start + 1 (8 gives 9), so the start address itself is not
            // returned.
            Assert.Equal(9, await Helper.GetFreieAdresse(gruppe));

            // Read in numeric order (9, 10, 11, 100); 5 and 200 lie outside the group.
            foreach (var adresse in new[] { "100", "11", "9", "10", "5", "200" })
                await SaveLok(adresse, "Lok " + adresse);
            // 9, 10 and 11 are taken, so the search moves on to 12; the vehicles at 100, 5 and 200
            // do not block it.
            Assert.Equal(12, await Helper.GetFreieAdresse(gruppe));
            Assert.Equal(new[] { "9", "10", "11", "100" }, (await Helper.GetLoks(gruppe)).Values.Select(l => l.Id));
            // With no group and an address, only the vehicle at that address is listed.
            Assert.Equal(new[] { "100" }, (await Helper.GetLoks(null, "100")).Values.Select(l => l.Id));

            // The group's first vehicle lies well above its start: the addresses before it are free.
            var ellok = new Record("Gruppe").SetValue("Name", "Elektro").SetValue("Start", 150).SetValue("Ende", 160);
            // The Elektro group is never saved; the search works on the unsaved record's Start and
            // Ende.
            await SaveLok("160", "E 10");
            Assert.Equal(151, await Helper.GetFreieAdresse(ellok));
        }

        [Fact]
        public async Task TrainSetKeepsItsVehiclesAsRelations()
        {
            using var db = new TestDatabase();
            await SaveLok("3", "V 60");
            await SaveLok("12", "BR 218");
            var verband = new Record("Zugverband").SetValue("Name", "Bauzug");
            // As VerbandAddFahrzeug adds a vehicle; the same vehicle twice stays one entry.
            foreach (var adresse in new[] { "12", "3", "12" })
                verband.SetValue("Fahrzeug_" + adresse, new LazyRecord("Lok", adresse, ""));
            // The key is built from the address, so the third call overwrites the first
            // Fahrzeug_12 cell instead of adding one.
            await Db.SaveRecord(verband);

            // As VerbandEdit lists them.
            var loaded = await Db.LoadRecord("Zugverband", verband.Id);
            var fahrzeuge = new List<VerbaendFahrzeugViewModel>();
            foreach (var cell in loaded.Values)
                if (cell.Key.StartsWith("Fahrzeug_"))
                    fahrzeuge.Add(new VerbaendFahrzeugViewModel(await Db.LoadRecord("Lok", cell.Value.ToString()!)));
            // Cells come back in the order they were first set, 12 before 3, and each cell's value
            // is the id used to load its Lok.
            Assert.Equal(new[] { "12 BR 218", "3 V 60" }, fahrzeuge.Select(f => f.Adresse + " " + f.Name));
        }
    }
}
