/*
 * Tests how settings split between the suite-wide General section and a per-program section named
 * General_ plus the program, and how saving merges with the file on disk. TestDatabase only points
 * IniParser at a fresh file for Betriebswerk without starting the database; IniParser.Init
 * switches program, and SettingsStore reads and writes through IniParser.
 */
using Shared.Settings;
using Xunit;

namespace Tests.Shared
{
    [Collection("Database")]
    public class SettingsTests
    {
        [Fact]
        public void ValueSavedInOneSectionIsReadBackThereOnly()
        {
            using var db = new TestDatabase("Betriebswerk", init: false);
            // Without a section the value goes to General_Betriebswerk.
            IniParser.SetValue("Camera", "Kamera 1");
            IniParser.SetValue("LaengenMassstab", 160, "General");
            IniParser.SetValue("Dev", true, "General");
            IniParser.SaveIniFile();

            IniParser.Init("ESTW");
            // ESTW reads its own section and does not see the Betriebswerk camera.
            Assert.Equal("", IniParser.GetString("Camera"));
            Assert.Equal(160, IniParser.GetInt("LaengenMassstab", 87, "General"));
            Assert.True(SettingsStore.GetBoolValue("Dev"));

            IniParser.Init("Betriebswerk");
            Assert.Equal("Kamera 1", new SettingsStore()["Camera"]);
            Assert.Equal("Kamera 1", IniParser.GetString("Camera", "", "General_Betriebswerk"));
            Assert.Contains("General_Betriebswerk", IniParser.GetSections());
            // A missing key returns the given default.
            Assert.Equal(7, SettingsStore.GetIntValue("Fehlt", 7));
        }

        [Fact]
        public void SettingsFormWritesSuiteWideKeysToGeneral()
        {
            using var db = new TestDatabase("Betriebswerk", init: false);
            var form = new SettingsStore();
            form["Dev"] = "True";
            form["LaengenMassstab"] = "160";
            // Dev and LaengenMassstab are routed to General; Debug is not.
            form["Debug"] = "True";

            Assert.True(IniParser.GetBool("Dev", false, "General"));
            Assert.Equal(160, IniParser.GetInt("LaengenMassstab", 87, "General"));
            Assert.False(IniParser.GetBool("Debug", false, "General"));
            // Dev is written to General only, not also to the program section.
            Assert.Equal("", IniParser.GetString("Dev", "", "General_Betriebswerk"));

            IniParser.SaveIniFile();

            // A program section holding Dev itself does not hide the suite-wide value.
            IniParser.Init("ESTW");
            IniParser.SetValue("Dev", false);
            // Even with its own Dev false, ESTW reads the General value true.
            Assert.True(SettingsStore.GetBoolValue("Dev"));
            Assert.Equal("True", new SettingsStore()["Dev"]);
            Assert.False(SettingsStore.GetBoolValue("Debug"));
        }

        [Fact]
        public void SaveKeepsWhatAnotherProgramSavedMeanwhile()
        {
            using var db = new TestDatabase("Betriebswerk", init: false);
            IniParser.SaveIniFile();
            // DBAdmin, started from Betriebswerk, saves its first-run setup into the same file.
            File.AppendAllText(IniParser.FilePath, "[General_DBAdmin]\r\nSetupCompleted=True\r\n");

            IniParser.SetValue("LoksMesswerte_Tab", 2, "General");
            // This save merges: the DBAdmin section appended after the first save is still in the
            // file.
            IniParser.SaveIniFile();

            IniParser.Init("DBAdmin");
            Assert.True(IniParser.GetBool("SetupCompleted"));
            Assert.Equal(2, IniParser.GetInt("LoksMesswerte_Tab", 0, "General"));
            // Instance, set by TestDatabase in the Betriebswerk section, survives the save as
            // well.
            Assert.Equal("Test", IniParser.GetString("Instance", "", "General_Betriebswerk"));
        }
    }
}
