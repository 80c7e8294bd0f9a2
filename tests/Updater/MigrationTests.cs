using Shared.Settings;
using Xunit;
using Db = Shared.Database.Database;
using Record = Shared.Database.Record;

namespace Tests.Updater
{
    /// <summary>
    /// The Updater's migration sits in its window class (UpdateWindow.Upgrade, ExecuteUpgrade,
    /// RunDatasetImport), which cannot load here; these follow its database calls in its order.
    /// </summary>
    [Collection("Database")]
    public class MigrationTests
    {
        [Fact]
        public async Task EachProgramSectionMigratesItsOwnDatabase()
        {
            using var db = new TestDatabase("Betriebswerk");
            await Db.SetVersion(new Version(1, 0, 0));
            var estw = Path.Combine(db.Folder, "estw");
            IniParser.SetValue("DatabaseDriver", "Filesystem.Filesystem", "General_ESTW");
            IniParser.SetValue("DatabasePath", estw, "General_ESTW");
            IniParser.SetValue("Instance", "Stw", "General_ESTW");
            Directory.CreateDirectory(Path.Combine(estw, "Stw"));
            File.WriteAllText(Path.Combine(estw, "Stw", "instance"), "0.9.0");
            IniParser.SaveIniFile();

            IniParser.Init("Updater");
            var namespaces = IniParser.GetSections().Where(s => s.StartsWith("General_") && s != "General_Updater")
                .Select(s => s.Replace("General_", "")).ToList();
            Assert.Equal(new[] { "Betriebswerk", "ESTW" }, namespaces.OrderBy(n => n));
            foreach (var ns in namespaces)
            {
                IniParser.Init(ns);
                await db.Database.Initialize(db);
                await Db.CreateBackup(await Db.GetVersion());
                await Db.SetVersion(new Version(1, 1, 0));
            }

            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(db.Folder, "Test", "instance")));
            Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(db.Folder, "Test_backup_1.0.0", "instance")));
            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(estw, "Stw", "instance")));
            Assert.True(Directory.Exists(Path.Combine(estw, "Stw_backup_0.9.0")));
        }

        [Fact]
        public async Task PredefinedRecordIsInsertedOnceThenUpdated()
        {
            using var db = new TestDatabase();
            foreach (var name in new[] { "alt", "neu" })
            {
                var predefined = new Record("Baureihe", "br218").SetValue("Name", name);
                var stored = await Db.LoadRecord("Baureihe", predefined.Id, nullWhenNotFound: true);
                if (stored == null)
                {
                    stored = new Record("Baureihe", predefined.Id).SetValues(predefined).SetValue("IsPreDefined", true);
                }
                else
                {
                    foreach (var cell in predefined.Values) stored.SetValue(cell);
                }
                await Db.SaveRecord(stored);
            }

            var loaded = Assert.Single(await Db.LoadRecords("Baureihe")).Value;
            Assert.Equal(("br218", "neu", true), (loaded.Id, loaded.GetTextValue("Name"), loaded.GetBoolValue("IsPreDefined")));
        }
    }
}
