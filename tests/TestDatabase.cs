using Shared.Settings;
using Shared.Views.ApplicationLoader;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The settings and the database are static: every test class that uses them joins this
    /// collection, so they never run at the same time.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// A fresh ini file and Filesystem database in a temporary folder, initialised as a program does.
    /// </summary>
    public sealed class TestDatabase : IApplicationLogger, IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("suite-tests-").FullName;
        public global::Shared.Database.Database Database { get; } = new();

        private readonly bool _init;

        public TestDatabase(string ns = "Tests", string driver = "Filesystem.Filesystem", bool init = true)
        {
            _init = init;
            IniParser.FilePath = Path.Combine(Folder, "settings.ini");
            IniParser.Init(ns);
            IniParser.SetValue("DatabaseDriver", driver);
            IniParser.SetValue("DatabasePath", Folder);
            IniParser.SetValue("Instance", "Test");
            Directory.CreateDirectory(Path.Combine(Folder, "Test"));
            File.WriteAllText(Path.Combine(Folder, "Test", "instance"), "Test");
            if (init) Database.Initialize(this).GetAwaiter().GetResult();
        }

        public void LogMessage(string message)
        {
        }

        public void Dispose()
        {
            if (_init) Database.Shutdown(this).GetAwaiter().GetResult();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
