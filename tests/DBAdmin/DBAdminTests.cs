/*
 * Tests the rows the admin tool builds from records, and the raw text-level load and save. Records
 * saved through Database are read back either as Record objects for RecordRow.Create or as stored
 * text through LoadRawRecord, LoadRawRecords and SaveRawRecord.
 */
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;
using RecordRow = DBAdmin.RecordRow;

namespace Tests.DBAdmin
{
    [Collection("Database")]
    public class DBAdminTests
    {
        [Fact]
        public async Task ListedRowsShowEachRecordsValuesAsText()
        {
            using var db = new TestDatabase();
            var baureihe = new Record("Baureihe").SetValue("Name", "BR 218");
            await Db.SaveRecord(baureihe);
            await Db.SaveRecord(new Record("Lok").SetValue("Name", "218 001").SetValue("Adresse", 3)
                .SetValue("Sound", true).SetValue("Baureihe", baureihe));

            var row = RecordRow.Create("Lok", Assert.Single(await Db.LoadRecords("Lok")).Value);

            // The first Lok in the fresh database gets id 1.
            Assert.Equal(("Lok", "1"), (row.Typ, row.Id));
            // Numbers and booleans appear as text, and a relation as the id of the linked record.
            Assert.Equal(new Dictionary<string, string>
                { ["Name"] = "218 001", ["Adresse"] = "3", ["Sound"] = "True", ["Baureihe"] = baureihe.Id }, row.Display);
        }

        [Fact]
        public async Task RawRecordSavedReadsBackAsTheSameRecord()
        {
            using var db = new TestDatabase();
            await Db.SaveRecord(new Record("Lok").SetValue("Name", "218 001").SetValue("Adresse", 3));
            // Editing the raw text as a string changes the name without touching the address.
            var raw = (await Db.LoadRawRecord("Lok", "1")).Replace("218 001", "218 002");

            Assert.True(await Db.SaveRawRecord("Lok", "1", raw));

            // Raw records are keyed by id and come back exactly as saved.
            Assert.Equal(raw, (await Db.LoadRawRecords("Lok"))["1"]);
            var lok = await Db.LoadRecord("Lok", "1");
            Assert.Equal(("218 002", 3), (lok.GetTextValue("Name"), lok.GetNumberValue("Adresse")));
        }

        [Fact]
        public async Task RowKeepsTheFirstOfARepeatedKeyAndSkipsCellsWithoutKey()
        {
            using var db = new TestDatabase();
            // Two cells share the key Name and a third has none.
            await Db.SaveRawRecord("Lok", "7",
                "[{\"Key\":\"Name\",\"Value\":\"a\",\"Type\":\"Text\"},{\"Key\":\"Name\",\"Value\":\"b\",\"Type\":\"Text\"}," +
                "{\"Value\":\"c\",\"Type\":\"Text\"}]");

            var row = RecordRow.Create("Lok", await Db.LoadRecord("Lok", "7"));

            // Only the first Name cell is shown, and the keyless cell is dropped.
            Assert.Equal("a", Assert.Single(row.Display).Value);
        }
    }
}
