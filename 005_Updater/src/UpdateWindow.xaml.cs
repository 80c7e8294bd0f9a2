/*
 * Drives the whole update run from the window's Loaded event. It waits until no other executable
 * from the install folder is running, determines the local version, reads a remote manifest and
 * picks the next release. A chosen release is downloaded, checked against the manifest's size and
 * MD5, extracted and copied over the installation; a bundled new Updater.exe is swapped in through
 * a delayed cmd.exe move and restart. Without a newer release, each configured namespace's
 * database is upgraded step by step with reflection-found IUpgrade classes and then seeded from
 * IInitialDataset classes. All progress goes through LogMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using Shared;
using Shared.Database;
using Shared.Settings;
using Shared.Views.ApplicationLoader;
using Updater.Upgrades;

namespace Updater;

/// <summary>
/// Interaktionslogik für UpdateWindow.xaml
/// </summary>
public partial class UpdateWindow : Window, IApplicationLogger
{
    /// <summary>
    /// The version that databases are upgraded to. It comes from this assembly's informational
    /// version, or from the ini file in Dev mode.
    /// </summary>
    private Version? _localVersion;
    /// <summary>
    /// Database of the namespace opened last by InitNamespace. It is replaced on every call and
    /// shut down at the end of ExecuteUpgrade.
    /// </summary>
    private Database _db;
    public UpdateWindow()
    {
        InitializeComponent();

        // OnLoad starts only once the window is loaded, so the log box and the owner window for
        // message boxes already exist.
        Loaded += async (sender, e) => await OnLoad();
    }

    public void LogMessage(string message)
    {
        // Writes to both the window log and the console; ScrollToEnd keeps the newest line
        // visible.
        LoggerBox.AppendText(message + Environment.NewLine);
        LoggerBox.ScrollToEnd();
        Console.WriteLine(message);
    }

    /// <summary>
    /// True when any executable in the install folder is running from that folder, because Windows
    /// keeps a running executable's file locked against overwriting.
    /// </summary>
    public bool AreAnyProcessesRunning()
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;

        string currentProcessName = Process.GetCurrentProcess().MainModule.FileName; ;
        string updaterExeName = Path.GetFileNameWithoutExtension(currentProcessName);

        // The updater itself is always running, so its own name is left out; the match ignores
        // extension and case.
        string[] exeFiles = Directory
        .GetFiles(baseDir, "*.exe")
        .Where(exe => !Path.GetFileNameWithoutExtension(exe)
                           .Equals(updaterExeName, StringComparison.OrdinalIgnoreCase))
        .ToArray();


        // The names are collected, but only the count decides the result.
        string[] runningStillExe = exeFiles.Where(exe => IsProcessRunning(exe)).Select(exe => Path.GetFileName(exe)).ToArray();

        return runningStillExe.Length > 0;
    }

    private bool IsProcessRunning(string exePath)
    {
        string procName = Path.GetFileNameWithoutExtension(exePath);
        string fullExePath = Path.GetFullPath(exePath);

        // Processes are first found by name and then confirmed by full path, so a program with the
        // same name started from another folder does not count.
        var processesToCheck = Process.GetProcessesByName(procName);

        foreach (var process in processesToCheck)
        {
            try
            {
                // Reading MainModule can throw, for example when access is denied; such a process
                // is skipped rather than counted as running.
                if (process.MainModule?.FileName.Equals(fullExePath, StringComparison.OrdinalIgnoreCase) == true)
                {
                    process.Dispose();
                    return true;
                }
            }
            catch
            {
                continue;
            }
            finally
            {
                // The finally block disposes every examined process, on the skip path as well as
                // the match path.
                process.Dispose();
            }
        }

        return false;
    }

    private async Task OnLoad()
    {
        // Retries until the install folder is idle. Answering No shuts the application down
        // instead of continuing.
        while (AreAnyProcessesRunning())
        {
            var result = MessageBox.Show(this,
                "Es wird noch mindestens eine Instanz ausgeführt.\nDiese muss beendet werden bevor fortgesetzt werden kann!\n\nErneut probieren?",
                "Problem",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.No)
            {
                Application.Current.Shutdown();
                return;
            }
        }

        // The local version starts from the informational version attribute; the Dev override
        // below can replace it.
        _localVersion = Database.ParseSimple(Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion);

        // Loads the Updater settings that the Dev checks below read.
        IniParser.Init("Updater");

        // Benutze fiktive Versionsnummer
        if (IniParser.GetBool("Dev", false, "General") && IniParser.GetString("Version", "", "") != "")
        {
            _localVersion = Database.ParseSimple(IniParser.GetString("Version", "", ""));
        }

        // DEV MODE
        if (IniParser.GetBool("Dev", false, "General"))
        {
            // Dev mode can run an upgrade class, a dataset import, or both against a fixed
            // namespace without the manifest. Answering Yes to the last question ends the updater
            // before the manifest is read.
            Version updateToVersion = Database.ParseSimple(IniParser.GetString("UpdateToVersion", "", ""));

            if (MessageBox.Show(this, "Update nach " + updateToVersion.ToString() + " ausführen?", "Dev-Mode", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                await InitNamespace("Betriebswerk");
                await TryRunUpgrade(updateToVersion);
            }

            if (MessageBox.Show(this, "Datsets importieren", "Dev-Mode", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                await InitNamespace("Betriebswerk");
                await ImportDatasets();
            }

            if (MessageBox.Show(this, "Updater beenden?", "Dev-Mode", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
                return;
            }
        }
        
        Title = $"Updater {_localVersion}";

        string updateManifestUrl = "https://deploy.updates.example/estw/manifest.json";

        try
        {
            using (HttpClient client = new HttpClient())
            {
                LogMessage("Local Version: " + _localVersion?.ToString());

                // GetStringAsync throws on a failed request. The catch below then only logs it and
                // enables the exit button, so no database upgrade runs in that case.
                string json = await client.GetStringAsync(updateManifestUrl);
                var manifest = JsonSerializer.Deserialize<List<ManifestEntry>>(json);

                // A null or empty manifest still runs the local database upgrades, just like the
                // branch where no newer release is found.
                if (manifest == null || manifest.Count == 0)
                {
                    LogMessage("Manifest ist leer oder konnte nicht geladen werden");
                    await Upgrade();
                    BeendenBtn.IsEnabled = true;
                    return;
                }

                List<Version> remoteVersions = new List<Version>();

                foreach (var entry in manifest)
                {
                    Version availableVersion = Database.ParseSimple(entry.Version);

                    remoteVersions.Add(availableVersion);
                    LogMessage($"Available: {availableVersion} (Build: {entry.BuildDate}, Size: {entry.Size} bytes)");
                }

                remoteVersions.Sort();

                Version? remoteVersion = null;

                // 1. Gleiche Minor-Version und ggf. neueres Patch
                Version? sameMinorVersion = remoteVersions
                    .Where(v => v.Major == _localVersion.Major && v.Minor == _localVersion.Minor)
                    .OrderByDescending(v => v)
                    .FirstOrDefault();

                // Same major and minor versions are preferred. Example with local 2.3.1 and
                // releases 2.3.4, 2.4.0, 2.4.2 and 2.5.0: the highest 2.3.x is 2.3.4, which is
                // newer, so it is chosen. A release with a different major version is never
                // chosen.
                if (sameMinorVersion != null && sameMinorVersion > _localVersion)
                {
                    remoteVersion = sameMinorVersion;
                    LogMessage($"Neuerer Patch für Minor {_localVersion.Major}.{_localVersion.Minor} gefunden: {remoteVersion}");
                }
                else
                {
                    // 2. Sonst: nächste Minor-Version
                    Version? nextMinorVersion = remoteVersions
                        .Where(v => v.Major == _localVersion.Major && v.Minor > _localVersion.Minor)
                        .OrderBy(v => v.Minor)
                        .ThenByDescending(v => v.Build) // falls mehrere Patches in dieser Minor-Version existieren
                        .FirstOrDefault();

                    // Example with local 2.3.4 and the same releases: no newer 2.3.x exists, the
                    // lowest higher minor is 4, and the highest build within it, 2.4.2, is chosen,
                    // so 2.5.0 is not reached in this run.
                    if (nextMinorVersion != null)
                    {
                        remoteVersion = nextMinorVersion;
                        LogMessage($"Nächste Minor-Version gefunden: {remoteVersion}");
                    }
                }

                if (remoteVersion != null)
                {
                    LogMessage("Remote Version: " + remoteVersion?.ToString());

                    // Looks the chosen version back up to get its URL, size and MD5 for the
                    // download.
                    ManifestEntry manifestEntry = manifest.FirstOrDefault(m => Database.ParseSimple(m.Version).Equals(remoteVersion));

                    MessageBoxResult updateQuestionResult = MessageBox.Show(this, $"Neuste Version: {remoteVersion.ToString()}" +
                    $"\nLokale Version: {_localVersion.ToString()}" +
                    "\n\nUpdate durchführen?", "Abfrage", MessageBoxButton.YesNo, MessageBoxImage.Question);

                    // Declining skips the download and, unlike the no-update branch, runs no
                    // database upgrade.
                    if (updateQuestionResult == MessageBoxResult.Yes)
                    {
                        LogMessage(remoteVersion?.ToString() + " > " + _localVersion?.ToString() + " - Download update");
                        // DownloadUpdate is async void and is not awaited, so the exit button
                        // below is enabled while the download is still running.
                        DownloadUpdate(manifestEntry);
                    }
                }
                else
                {
                    LogMessage("No newer remote updater available");
                    await Upgrade();
                }

                BeendenBtn.IsEnabled = true;
            }
        }
        catch (Exception ex)
        {
            LogMessage(ex.Message + ex.StackTrace);
            BeendenBtn.IsEnabled = true;
        }

        return;
    }

    private void Beenden_Click(object sender, RoutedEventArgs e)
    {
        Application.Current.Shutdown();
    }

/// <summary>
/// Runs the install steps in order: download, verify, extract, copy, then an optional self-swap.
/// Failures inside the try are reported in an error box rather than in the log.
/// </summary>
private async void DownloadUpdate(ManifestEntry manifestEntry)
{
    string installDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? ".");
    string updatefile = Path.Combine(Path.GetTempPath(), "ESTWUpdate.zip");
    string staging = Path.Combine(Path.GetTempPath(), "ESTWUpdate");

    // Prepare staging dir
    if (Directory.Exists(staging))
    {
        // Staging is emptied first because ExtractToDirectory without an overwrite flag throws
        // when a target file already exists.
        Directory.Delete(staging, true);
        LogMessage("Old Update deleted");
    }
    Directory.CreateDirectory(staging);

    try
    {
        string url = manifestEntry.Url;
        LogMessage("Download Update from " + url);

        // 1) Download the package
        await DownloadFile(url, updatefile);
        LogMessage("Update downloaded");

        // Verification runs before extraction, so a package with the wrong size or hash is deleted
        // and never touches the installation.
        VerifyPackage(updatefile, manifestEntry);
        LogMessage("Update verified");

        // 2) Extract to staging
        ZipFile.ExtractToDirectory(updatefile, staging);
        File.Delete(updatefile);
        LogMessage("Update Extracted");

        // 3) Copy everything EXCEPT ourselves to final location
        CopyTree(staging, installDir, excludeFileName: "Updater.exe");
        LogMessage("Upgraded old installation");

        // 4) If the package contains a new updater, stage it for swap
        string newUpdaterPath = Path.Combine(staging, "Updater.exe");
        // Updater.exe is still in staging because CopyTree excluded it. Copied files that replaced
        // existing ones were moved out of staging by File.Replace, so this path is the one the
        // exists check below can rely on.
        string currentUpdaterPath = Process.GetCurrentProcess().MainModule.FileName;

        LogMessage("newUpdater: " + newUpdaterPath);
        LogMessage("currentUpdater: " + currentUpdaterPath);
        

        // In Dev mode the installed version is recorded in the General_Updater section, which
        // Upgrade skips when it collects namespaces.
        if (IniParser.GetBool("Dev", false, "General")) {
            IniParser.SetValue("Version",manifestEntry.Version, "General_Updater");
            IniParser.SaveIniFile();
        }

        if (File.Exists(newUpdaterPath))
        {
            LogMessage("Update the Updater");
            // The new updater goes next to the running one under a temporary name, because the
            // running executable's file is locked.
            string selfReplacement = Path.Combine(Path.GetDirectoryName(currentUpdaterPath)!, "Updater.new.exe");
            File.Copy(newUpdaterPath, selfReplacement, overwrite: true);

            // Swap and relaunch
            ReplaceSelfAndRelaunch(selfReplacement, currentUpdaterPath);
        }
    }
    catch (Exception ex)
    {
        MessageBox.Show(this, ex.Message, "Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
    }
}

    /// <summary>
    /// ResponseHeadersRead streams the body straight to disk instead of buffering the whole
    /// package. A non-success status throws before the file is created.
    /// </summary>
    static async Task DownloadFile(string url, string toPath)
    {
        using var http = new HttpClient();
        using var resp = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        resp.EnsureSuccessStatusCode();
        await using var fs = File.Create(toPath);
        await resp.Content.CopyToAsync(fs);
    }

    /// <summary>
    /// Each check is optional: a size of zero or less, or a blank MD5, skips it. On a mismatch the
    /// package is deleted before throwing, and DownloadUpdate's catch reports the message.
    /// </summary>
    private static void VerifyPackage(string path, ManifestEntry entry)
    {
        long length = new FileInfo(path).Length;
        if (entry.Size > 0 && length != entry.Size)
        {
            File.Delete(path);
            throw new InvalidDataException($"Update package size {length} does not match expected size {entry.Size}.");
        }

        if (!string.IsNullOrWhiteSpace(entry.Md5))
        {
            string actual;
            using (var stream = File.OpenRead(path))
            {
                // Convert.ToHexString yields uppercase hex, so the case-insensitive comparison
                // also accepts lowercase manifest values, and Trim tolerates surrounding
                // whitespace.
                actual = Convert.ToHexString(MD5.HashData(stream));
            }

            if (!string.Equals(actual, entry.Md5.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(path);
                throw new InvalidDataException("Update package checksum does not match the manifest.");
            }
        }
    }

    // Simple recursive copy; skips our own running exe (so we can replace it after we exit)
    static void CopyTree(string src, string dst, string? excludeFileName = null)
    {
        // All directories, including empty ones, are created first so the target mirrors the
        // source tree.
        foreach (var dir in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(src, dir);
            Directory.CreateDirectory(Path.Combine(dst, rel));
        }

        foreach (var file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(src, file);
            var dest = Path.Combine(dst, rel);

            // The parent folder is created before the exclusion check, so an excluded file still
            // gets its directory. The exclusion matches the file name at any depth, not only at
            // the root.
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            if (!string.IsNullOrEmpty(excludeFileName) &&
                string.Equals(Path.GetFileName(file), excludeFileName, StringComparison.OrdinalIgnoreCase))
                continue;

            // overwrite
            if (File.Exists(dest))
            {
                // File.Replace moves the source over the destination and removes it from staging.
                // If it throws, for example across volumes, a plain overwriting copy is used
                // instead.
                try { File.Replace(file, dest, null, ignoreMetadataErrors: true); }
                catch { File.Copy(file, dest, true); }
            }
            else
            {
                File.Copy(file, dest, true);
            }
        }
    }

    /// <summary>
    /// The updater cannot overwrite its own running file. cmd.exe therefore waits one second, moves
    /// the new file over the current path and starts it with the original arguments, while
    /// Environment.Exit ends this process at once so the file is released.
    /// </summary>
    static void ReplaceSelfAndRelaunch(string newExePath, string currentExePath)
    {
        string[] args = Environment.GetCommandLineArgs();

        string newargs = string.Empty;

        if (args.Length > 1)
        {
            // The arguments after the program path are rejoined, quoting those that contain
            // spaces; for example, the arguments Updater.exe, a b and c give "a b" c.
            newargs = string.Join(" ", args.Skip(1).Select(arg => arg.Contains(" ") ? $"\"{arg}\"" : arg));
        }

        // The & operator chains the commands unconditionally, so start runs whatever move returns.
        string batchArgs =
        $"/C timeout /T 1 /NOBREAK >nul & " +
        $"move /Y \"{newExePath}\" \"{currentExePath}\" & " +
        $"start \"\" \"{currentExePath}\" {EscapeCmdArgs(newargs)}";

        var psi = new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = batchArgs,
            CreateNoWindow = true,
            UseShellExecute = false,
            WindowStyle = ProcessWindowStyle.Hidden
        };

        Process.Start(psi);
        Environment.Exit(0);
    }

    /// <summary>
    /// Prefixes cmd metacharacters with ^ outside double quotes, toggling the quote state on each
    /// quote character. For example, a|b "c&amp;d" becomes a^|b "c&amp;d", so quoted text stays
    /// literal.
    /// </summary>
    static string EscapeCmdArgs(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";

        var escaped = new System.Text.StringBuilder();
        bool inQuotes = false;

        foreach (char c in s)
        {
            if (c == '"') inQuotes = !inQuotes;
            else if (!inQuotes && "&|<>^()%".IndexOf(c) >= 0) escaped.Append('^');

            escaped.Append(c);
        }

        return escaped.ToString();
    }

    /// <summary>
    /// Reopens the Updater settings and treats every section containing General_ as a namespace,
    /// except General_Updater; for example, General_Main yields Main. The namespaces are upgraded
    /// one after another.
    /// </summary>
    private async Task Upgrade()
    {
        IniParser.Init("Updater");

        // Enumerate all sections that are not the Updater namespace
        List<string> namespaces = new List<string>();

        string namespacePrefix = "General_"; // Namespaces are enumerated after the namespace 'General'

        foreach (string sectionIdentifier in IniParser.GetSections())
        {
            if (sectionIdentifier.IndexOf(namespacePrefix, StringComparison.Ordinal) < 0) continue;
            if (sectionIdentifier.Equals("General_Updater")) continue; // Skip Updater group

            namespaces.Add(sectionIdentifier.Replace(namespacePrefix, ""));
        }

        foreach (string namespaceName in namespaces)
        {
            await ExecuteUpgrade(namespaceName);
        }
    }

    private async Task InitNamespace(string namespaceName)
    {
        // Switches the settings to the namespace, then creates a fresh Database and initializes it
        // with this window as its logger.
        IniParser.Init(namespaceName);

        _db = new Database();
        await _db.Initialize(this);
    }

    private async Task ExecuteUpgrade(string namespaceName)
    {
        await InitNamespace(namespaceName);

        Version? databaseVersion = await Database.GetVersion();
        LogMessage("Database Version: " + databaseVersion?.ToString());

        if (databaseVersion < _localVersion)
        {
            // Steps run only when the stored version is below the local one. Example: database
            // 2.3.0, local 2.5.0, and upgrade classes for 2.3.0, 2.4.0, 2.5.0 and 2.6.0 give the
            // steps 2.4.0 and then 2.5.0.
            List<Version> versions = EnumerateMinorRange(databaseVersion, _localVersion, includeFrom: false, includeTo: true);

            if (versions.Count > 0)
            {
                LogMessage($"Datebase is {versions.Count} Update behind");

                var result = MessageBox.Show(this,
                $"Datenbank upgrade für '{namespaceName}' von {databaseVersion} nach {_localVersion} durchführen?",
                "Abfrage",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

                if (result == MessageBoxResult.No) return;

                // A backup is made only when a version is stored. A null version still gets every
                // step up to the local one, because Version comparisons treat null as lower than
                // any Version.
                if (databaseVersion != null)
                {
                    LogMessage("Created Backup for " + databaseVersion?.ToString());
                    await Database.CreateBackup(databaseVersion);
                }

                LogMessage("Execute upgrade from " + databaseVersion?.ToString() + " to " + _localVersion?.ToString());

                foreach (Version v in versions)
                {
                    await TryRunUpgrade(v);
                }

                LogMessage("Upgrade completed");
            }

            LogMessage($"USet Database version to {_localVersion}");
            // The version is set to the local one even when no upgrade class falls in the range,
            // and datasets are reimported after each such version bump.
            await Database.SetVersion(_localVersion);

            await ImportDatasets();
        }

        await _db.Shutdown(this);
    }

    /// <summary>
    /// Scans every loaded assembly for concrete classes under Updater.Datasets. Each must have an
    /// interface whose full name equals IInitialDataset's, compared by name rather than by type
    /// identity.
    /// </summary>
    private async Task ImportDatasets()
    {
        //Lade alle Type der Datasets 
        IEnumerable<Type> initialDatasetTypes =
        AppDomain.CurrentDomain.GetAssemblies()
             .SelectMany(a =>
             {
                 // When some types of an assembly fail to load, the ones that did load are still
                 // used.
                 try { return a.GetTypes(); }
                 catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null)!; }
             })
             .Where(t => t is { IsClass: true, IsAbstract: false } &&
                         t.Namespace?.StartsWith("Updater.Datasets", StringComparison.Ordinal) == true &&
                         t.GetInterfaces().Any(i => i.FullName == typeof(IInitialDataset).FullName));

        // The types are imported one at a time by full name.
        foreach (Type initialDatasetType in initialDatasetTypes) await RunDatasetImport(initialDatasetType.FullName);
    }

    /// <summary>
    /// Calls the dataset's GetDataset and GetRecordType by reflection, then matches each default
    /// record by Id. A missing record is created from the defaults and flagged IsPreDefined; an
    /// existing record has each default cell set on it and is saved. Both cases are counted for the
    /// log line.
    /// </summary>
    private async Task RunDatasetImport(string fullname)
    {
        LogMessage("Lade Dataset " + fullname);

        var type = Type.GetType(fullname);
        var instance = Activator.CreateInstance(type);

        // GetDataset / GetRecordType holen
        var method = type.GetMethod("GetDataset");
        List<Record> defaultDatasets = (List<Record>)method.Invoke(instance, null);

        var recordTypeMethod = type.GetMethod("GetRecordType");
        string recordType = (string)recordTypeMethod.Invoke(instance, null);
        int insert = 0;
        int update = 0;

        foreach (Record record in defaultDatasets)
        {
            Record dataRecord = await Database.LoadRecord(recordType, record.Id, nullWhenNotFound: true);

            if (dataRecord == null)
            {
                dataRecord = new Record(recordType, record.Id);
                dataRecord.SetValues(record);
                dataRecord.SetValue("IsPreDefined", true);

                await Database.SaveRecord(dataRecord);
                insert++;

                continue;
            }

            foreach (var cell in record.Values)
            {
                dataRecord.SetValue(cell);
            }

            await Database.SaveRecord(dataRecord);
            update++;
        }

        LogMessage($"Imported {insert + update} Datsets! (Insert: {insert}, Update: {update})");
    }

    /// <summary>
    /// Builds the step list from IUpgrade class names in this assembly, replacing underscores with
    /// dots before parsing, so a class named v2_4_0 is parsed from v2.4.0. The flags choose open or
    /// closed ends, and the list comes back in ascending order.
    /// </summary>
    private static List<Version> EnumerateMinorRange(Version? from, Version? to, bool includeFrom = false, bool includeTo = true)
    {
        List<Version> list = new List<Version>();

        foreach (var t in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.GetInterface("IUpgrade") != null).ToList())
        {
            Version v = Database.ParseSimple(t.Name.Replace("_", "."));

            if ((includeFrom ? v >= from : v > from) && (includeTo ? v <= to : v < to)) list.Add(v);
        }

        list.Sort();

        return list;
    }

    /// <summary>
    /// Maps a version to a class name; for example, 2.4.0 becomes Updater.Upgrades.v2_4_0. The
    /// lookup tries Type.GetType first and then every loaded assembly.
    /// </summary>
    public async Task<bool> TryRunUpgrade(Version version)
    {
        string typeName = "Updater.Upgrades.v" + version.ToString().Replace(".", "_");
        LogMessage($"Try to execute Upgrade File" + typeName);

        var type = Type.GetType(typeName, throwOnError: false, ignoreCase: false)
        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false, false)).FirstOrDefault(t => t != null);

        // Without such a class, the method returns false and leaves the stored version unchanged.
        if (type == null) { LogMessage($"No upgrade executed for {version}"); return false; }

        LogMessage($"Execute Upgrade to {version}");

        var upgradeObject = Activator.CreateInstance(type) as IUpgrade;

        await upgradeObject?.Upgrade(this);

        LogMessage($"Upgraded Database to {version}");
        // Saving the version after each successful Upgrade stores every completed step on its own,
        // so an interruption leaves the database at the last finished step.
        await Database.SetVersion(version);

        return true;
    }
}
