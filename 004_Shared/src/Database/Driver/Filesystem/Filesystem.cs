/*
 * Stores database records as UTF-8 text files, one file per record, at
 * DatabasePath/Instance/<type>/<record id>. Init loads both path parts from the ini settings into
 * static fields. Every Filesystem object therefore shares them, and Init must run before any path
 * is built. GetFolder builds every path and creates missing folders along the way, so reads and
 * listings can also create folders. Id counters and the version file sit in the instance folder
 * next to the type folders, and backups sit beside the instance folder.
 */
using Shared.Database.Driver;
using Shared.Settings;
using Shared;
using System.ComponentModel.Design;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Windows.Controls;


namespace Shared.Database.Driver.Filesystem
{
    public class Filesystem : IDatabaseDriver
    {

        /// <summary>
        /// Both fields stay empty until Init runs. Because they are static, all Filesystem objects
        /// share them.
        /// </summary>
        private static string _instanz = "";
        private static string _databasePath = "";

        public async Task Init(Shared.Views.ApplicationLoader.IApplicationLogger logger)
        {
            _instanz = IniParser.GetString("Instance", "", "");
            // Falls back to the application's base directory when no DatabasePath is set.
            // GetInstances and AddInstances read the setting directly and do not get this
            // fallback.
            _databasePath = IniParser.GetString("DatabasePath", AppDomain.CurrentDomain.BaseDirectory, "");
        }

        public async Task Shutdown(Shared.Views.ApplicationLoader.IApplicationLogger logger)
        {
            logger.LogMessage("Database was shutdown!");
        }

        public async Task<string> GetRecord(string typ, string recordId)
        {
            // Returns null for a missing record instead of throwing.
            return (File.Exists(GetFilename(typ, recordId)) ? File.ReadAllText(GetFilename(typ, recordId), Encoding.UTF8) : null);
        }

        public async Task<bool> RecordExists(string typ, string recordId)
        {
            return File.Exists(GetFilename(typ, recordId));
        }

        public async Task<bool> WriteRecord(string typ, string recordId, string content)
        {
            // Overwrites any existing record. I/O errors are not caught and surface as a faulted
            // task, so true is the only value ever returned.
            File.WriteAllText(GetFilename(typ, recordId), content, Encoding.UTF8);
            Logger.LogInfo(this, "Record written to " + GetFilename(typ, recordId), "WriteRecord");
            return true;
        }

        public async Task<bool> DeleteRecord(string typ, string recordId)
        {
            string filename = GetFilename(typ, recordId);
            bool existedBefore = File.Exists(filename);
            Console.WriteLine($"[Filesystem] DeleteRecord typ='{typ}' id='{recordId}' path='{filename}' existedBefore={existedBefore}");
            // File.Delete does not throw for a missing file, so deleting an absent record returns
            // true.
            try
            {
                File.Delete(filename);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[Filesystem] DeleteRecord File.Delete FEHLER: " + ex.GetType().Name + ": " + ex.Message);
                Logger.LogInfo(this, "DeleteRecord FEHLER für " + filename + ": " + ex.Message, "DeleteRecord");
                return false;
            }
            // Checked again so the result reports whether the file is really gone, not just that
            // Delete returned.
            bool existsAfter = File.Exists(filename);
            Console.WriteLine($"[Filesystem] DeleteRecord typ='{typ}' id='{recordId}' existsAfter={existsAfter}");
            if (existsAfter)
                Logger.LogInfo(this, "DeleteRecord: Datei konnte NICHT entfernt werden: " + filename, "DeleteRecord");
            return !existsAfter;
        }

        public async Task<Dictionary<string, string>> LoadRecords(string typ, string parent = "")
        {
            Dictionary<string, string> records = new Dictionary<string, string>();
            // With a parent, only files named "<parent>_..." match. The search also descends into
            // subfolders of the type folder.
            foreach (string file in Directory.EnumerateFiles(GetFolder(typ), (parent != "") ? (parent + "_*") : "*", SearchOption.AllDirectories))
            {
                // Keys are bare file names, so files with the same name in different subfolders
                // share one key, and the one read last stays.
                string id = Path.GetFileName(file);
                records[id] = File.ReadAllText(file, Encoding.UTF8);
            }

            return records;
        }

        public async Task<List<string>> GetTypes()
        {
            List<string> types = new List<string>();
            // Lists only folders directly inside the instance folder. Backup folders lie beside
            // the instance folder, and index and instance files are files, so none of them appear.
            string[] directories = Directory.GetDirectories(GetFolder(""));
            foreach (string directory in directories)
            {
                types.Add(Path.GetFileName(directory));
            }

            types.Sort();
            return types;
        }

        public static string GetFilename(string typ, string record_id)
        {
            return Path.Combine(GetFolder(typ), record_id);
        }

        /// <summary>
        /// An empty typ gives the instance folder itself. Because the folder is created here, any
        /// read or listing can leave an empty folder behind.
        /// </summary>
        private static string GetFolder(string typ = "")
        {
            string folder = Path.Combine(_databasePath, _instanz);
            if (typ != "")
            {
                folder = Path.Combine(folder, typ);
            }

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }


        /// <summary>
        /// Static, so all Filesystem objects in the process share one lock around the
        /// read-increment-write of the index files.
        /// </summary>
        private static readonly SemaphoreSlim _nextIdLock = new SemaphoreSlim(1, 1);

        public async Task<int> GetNextId(string typ)
        {
            await _nextIdLock.WaitAsync();
            try
            {
               

                int nextId = 0;
                // The counter file "<typ>_index" sits in the instance folder, not in the type
                // folder, so LoadRecords never returns it.
                string path = Path.Combine(GetFolder(""), typ + "_index");
                Logger.LogInfo(this, "index_file: " + path, "GetNextId");
                if (File.Exists(path))
                {
                    string[] array = File.ReadAllLines(path, Encoding.UTF8);
                    if (array.Length != 0)
                    {
                        // Only the first line is used, and a non-numeric value makes int.Parse
                        // throw. An empty file leaves the start at 0.
                        nextId = int.Parse(array[0]);
                    }
                }
                else
                {
                    nextId = 0;
                }

                // Skips ids already taken by record files. Example: the index holds 5 and files 6
                // and 7 exist, so the loop stops at 8, writes 8 and returns 8.
                do
                {
                    nextId++;
                }
                while (File.Exists(GetFilename(typ, nextId.ToString())));

                // The id is saved before any record is written, so a caller that never writes the
                // record still uses it up. The next call would return 9.
                File.WriteAllText(path, nextId.ToString(), Encoding.UTF8);
                return nextId;
            }
            finally { _nextIdLock.Release(); }
        }
        protected string GetInstanceDir()
        {
            return Path.Combine(_databasePath, _instanz);
        }

        /// <summary>
        /// This "instance" file marks a folder as an instance for GetInstances and also holds the
        /// version for GetVersion and SetVersion.
        /// </summary>
        private string GetInstanceFile(string databasePath = null, string instance = null)
        {
            return Path.Combine(GetInstanceDir(), "instance");
        }


        public async Task<bool> SetVersion(string version)
        {
            // Replaces the whole file, including the instance name that AddInstances wrote into
            // it.
            File.WriteAllText(GetInstanceFile(), version, Encoding.UTF8);
            return true;
        }

        public async Task<string> GetVersion()
        {
            // Null while the folder has no instance file (no instance chosen, no version set yet).
            return File.Exists(GetInstanceFile()) ? File.ReadAllText(GetInstanceFile(), Encoding.UTF8) : null;
        }



        public static void AddTheSettingsForm(StackPanel stackPanel)
        {

            // Binds the field to the DatabasePath key that Init and GetInstances read.
            FormHelper.GetInstance().AddPathField(stackPanel, "Datenbank Verzeichnis:", "DatabasePath");

        }

        public void AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
        {
            AddTheSettingsForm(stackPanel);
        }



        public async Task<List<string>> GetInstances()
        {
            // An unset DatabasePath gives an empty list here, unlike Init, which falls back to the
            // base directory.
            if (IniParser.GetString("DatabasePath", "", "") == "")
            {
                return new List<string>();
            }

            List<string> list = new List<string>();
            string[] directories = Directory.GetDirectories(IniParser.GetString("DatabasePath", "", ""));
            foreach (string directory in directories)
            {
                // A folder counts as an instance only if it contains an "instance" file.
                if (File.Exists(Path.Combine(IniParser.GetString("DatabasePath", "", ""), directory, "instance")))
                {
                    list.Add(Path.GetFileName(directory));
                }
            }

            return list;
        }



        public async Task<bool> AddInstances(string name)
        {
            Directory.CreateDirectory(Path.Combine(IniParser.GetString("DatabasePath", "", ""), name));
            // Writes the instance name as the file's content. GetVersion returns this name until
            // SetVersion replaces it.
            File.WriteAllText(Path.Combine(IniParser.GetString("DatabasePath", "", ""), name, "instance"), name, Encoding.UTF8);
            return true;
        }

        /// <summary>
        /// Copies files and subfolders recursively and overwrites same-named files at the target.
        /// Files already at the target but not in the source stay. Throws
        /// DirectoryNotFoundException when the source is missing.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir)
        {
            // Erstelle Quell- und Zielpfad
            DirectoryInfo dir = new DirectoryInfo(sourceDir);
            if (!dir.Exists)
                throw new DirectoryNotFoundException("Quellverzeichnis nicht gefunden: " + dir.FullName);

            // Liste der Unterordner
            DirectoryInfo[] dirs = dir.GetDirectories();

            // Ziel erstellen, falls es nicht existiert
            Directory.CreateDirectory(destinationDir);

            // Kopiere alle Dateien im aktuellen Verzeichnis
            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath =
                    Path.Combine(destinationDir, file.Name);

                file.CopyTo(targetFilePath, true);
            }

            // Kopiere alle Unterordner rekursiv
            foreach (DirectoryInfo subdir in dirs)
            {
                string newDestinationDir = Path.Combine(destinationDir, subdir.Name);
                CopyDirectory(subdir.FullName, newDestinationDir);
            }
        }

        public async Task<bool> CreateBackup(string version)
        {
            // The backup is a sibling folder "<instance>_backup_<version>". Reusing a version
            // copies over the earlier backup.
            CopyDirectory(GetFolder(""), GetFolder("") + "_backup_" + version);
            return true;
        }

        /// <summary>
        /// Order matters: the current state is saved under currentVersion before anything is
        /// deleted, so it survives even when the old backup is missing and the method throws.
        /// Example: for instance "main" with versions 3 and 2, main is copied to main_backup_3,
        /// main is deleted, and main_backup_2 is renamed to main, so that backup folder no longer
        /// exists. When both versions are equal, the backup just made is the one restored.
        /// </summary>
        public async Task<bool> RestoreBackup(string currentVersion, string  oldVersion)
        {
            await CreateBackup( currentVersion);

            if (!Directory.Exists(GetInstanceDir() + "_backup_" + oldVersion))
                throw new DirectoryNotFoundException("Backupverzeichnis nicht gefunden: " + GetInstanceDir() + "_backup_" + oldVersion);
            Directory.Delete(GetFolder(""),true);

            // Directory.Move fails if the destination exists, so the instance folder has to be
            // deleted first.
            Directory.Move(GetInstanceDir() + "_backup_" + oldVersion, GetInstanceDir());

            return true;

        }

      

    }


}
