/*
 * Checks the static Database calls on the Filesystem driver that a TestDatabase sets up in a fresh
 * temporary folder. The tests cover typed values and relations, keys of child records, sorted
 * loading, deletion, the stored version, instances, and backup and restore. Every test starts from
 * an empty folder, so the ids it asserts start at 1.
 */
using Shared.Database;
using Shared.Settings;
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;

namespace Tests.Shared
{
    [Collection("Database")]
    public class DatabaseTests
    {
        [Fact]
        public async Task RecordSavesAndLoadsBackWithItsValues()
        {
            using var db = new TestDatabase();
            var baureihe = new Record("Baureihe").SetValue("Name", "BR 218");
            await Db.SaveRecord(baureihe);
            // The chain stores text, number, bool, a relation to the saved record and a null
            // relation in a single record.
            var lok = new Record("Lok").SetValue("Name", "218 001").SetValue("Adresse", 3)
                .SetValue("Sound", true).SetValue("Baureihe", baureihe).SetValue("Halter", (Record)null)
                .SetValue("Nach", "kept");
            await Db.SaveRecord(lok);


            var loaded = await Db.LoadRecord("Lok", lok.Id);
            // Saving sets the Id on the record; Lok gets "1" even though a Baureihe was saved
            // first, so ids are counted for each type.
            Assert.Equal("1", lok.Id);
            Assert.Equal("218 001", loaded.GetTextValue("Name"));
            Assert.Equal(3, loaded.GetNumberValue("Adresse"));
            Assert.True(loaded.GetBoolValue("Sound"));
            Assert.Equal("BR 218", loaded.GetRelationValue("Baureihe").GetTextValue("Name"));
            var andere = new Record("Baureihe").SetValue("Name", "BR 216");
            await Db.SaveRecord(andere);
            // Setting a relation on a loaded record to another saved record replaces the one it
            // was loaded with.
            Assert.Equal("BR 216", loaded.SetValue("Baureihe", andere).GetRelationValue("Baureihe").GetTextValue("Name"));
            Assert.Null(loaded.GetRelationValue("Halter"));
            Assert.Equal("kept", loaded.GetTextValue("Nach"));

            // A record with no values is still saved, which makes two Lok records.
            await Db.SaveRecord(new Record("Lok"));
            Assert.Equal(2, (await Db.LoadRecords("Lok")).Count);
            Assert.Null(await Db.LoadRecord("Lok", "99", true));
        }

        [Fact]
        public async Task ChildRecordsAreFoundByTheirParentOnly()
        {
            using var db = new TestDatabase();
            await Db.SaveRecord(new Record("Historie") { ParentId = "7" }.SetValue("Text", "a"));
            await Db.SaveRecord(new Record("Historie") { ParentId = "17" }.SetValue("Text", "b"));

            var children = await Db.LoadRecordsForParent("Historie", "7");
            var child = Assert.Single(children);
            // A child record's key is its parent id, an underscore and its running number.
            Assert.Equal("7_1", child.Key);
            Assert.Equal("7", child.Value.ParentId);
        }

        [Fact]
        public async Task RecordsLoadSortedByTextOrNumberAndDeleteRemovesThem()
        {
            using var db = new TestDatabase();
            foreach (var (name, nr) in new[] { ("b", 10), ("c", 9), ("a", 100) })
                await Db.SaveRecord(new Record("Gruppe").SetValue("Name", name).SetValue("Nr", nr));

            // The keys of the result are the positions in sort order, which is why byName["0"]
            // below is the record named "a".
            var byName = await Db.LoadRecords("Gruppe", null, "Name", Db.ASC, Db.Text);
            Assert.Equal(new[] { "a", "b", "c" }, byName.Values.Select(r => r.GetTextValue("Name")));
            // Numeric descending gives 100, 10, 9; compared as text, "9" would come first.
            var byNumber = await Db.LoadRecords("Gruppe", null, "Nr", Db.DESC, Db.Numeric);
            Assert.Equal(new[] { 100, 10, 9 }, byNumber.Values.Select(r => r.GetNumberValue("Nr")));

            // "a" was saved third, so deleting the first record by name removes Gruppe id "3".
            await Db.DeleteRecord(byName["0"]);
            Assert.False(await Db.RecordExists("Gruppe", "3"));
            Assert.Equal(2, (await Db.LoadRecords("Gruppe")).Count);
        }

        [Fact]
        public async Task VersionInstancesBackupAndRestore()
        {
            using var db = new TestDatabase();
            // A fresh database holds no version.
            Assert.Null(await Db.GetVersion());
            await Db.SetVersion(new Version(1, 2, 3));
            Assert.Equal(new Version(1, 2, 3), await Db.GetVersion());
            // ParseSimple drops the leading "v" and the "+abc" part and keeps 1.2.
            Assert.Equal(new Version(1, 2), Db.ParseSimple("v1.2+abc"));

            var driver = global::Shared.Database.Driver.Helper.GetDriverInstance();
            await driver.AddInstances("Zweite");
            // The instances are sorted before comparing, so the order the driver returns them in
            // does not matter.
            Assert.Equal(new[] { "Test", "Zweite" }, (await driver.GetInstances()).OrderBy(x => x));

            await Db.SaveRecord(new Record("Lok").SetValue("Name", "alt"));
            await Db.CreateBackup(new Version(1, 2, 3));
            var lok = await Db.LoadRecord("Lok", "1");
            await Db.SaveRecord(lok.SetValue("Name", "neu"));
            // Restoring the backup made for 1.2.3 brings the name back from "neu" to "alt".
            await Db.RestoreBackup(new Version(1, 3), new Version(1, 2, 3));
            Assert.Equal("alt", (await Db.LoadRecord("Lok", "1")).GetTextValue("Name"));
            // A version that has no backup is refused before the data is touched.
            await Assert.ThrowsAsync<DirectoryNotFoundException>(() => Db.RestoreBackup(new Version(1, 3), new Version(1, 1)));
            Assert.Equal("alt", (await Db.LoadRecord("Lok", "1")).GetTextValue("Name"));

            // A database folder without an instance file (e.g. no instance chosen in the setup) holds no version yet.
            IniParser.SetValue("Instance", "");
            // Initialising again with an empty instance setting leaves the driver without a
            // version to read.
            await db.Database.Initialize(db);
            Assert.Null(await Db.GetVersion());
        }
    }
}
