/*
 * Serves a folder tree of records to network clients from memory. Start reads every file in the
 * type folders below the configured database path and instance into a map of type name to file
 * name to content. It then opens a TCP listener whose accept loop hands each connection to its own
 * task. Each request is one UTF-8 line ending in CR LF, split on "###" into a command name, type,
 * key and content. Commands run one at a time, writes and deletes go through WriteRecord and
 * DeleteRecord before the map changes, and every reply goes back as one CR LF-terminated line,
 * while a lock file in the instance folder holds this server's address and port so GetLock can
 * read them.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Shared.Settings;
using Shared.Views.ApplicationLoader;

namespace Shared.Database.Driver.InMemoryFilesystem;

public class Server : Filesystem.Filesystem
{
    /// <summary>
    /// Status texts shown in the status window next to the matching ConnectionStatus.Status value.
    /// </summary>
    private const string NichtGestartet = "Nicht gestartet";
    private const string WirdGestartet = "Wird gestartet";
    private const string Gestartet = "Gestartet";
    private const string Beendet = "Beendet";

    /// <summary>
    /// Single shared instance; CreateInstance builds it once and reuses it on later calls.
    /// </summary>
    private static Server? _instance;

    private TcpListener? server;
    private CancellationTokenSource? cancellationTokenSource;
    /// <summary>
    /// Maps each connection's remote endpoint string to the address shown for it; several
    /// connections from one host have distinct keys but the same shown address.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _connectedClients = new();
    /// <summary>
    /// Set before the accept loop starts and cleared first in Stop, so the accept loop can tell an
    /// exception caused by stopping from any other.
    /// </summary>
    private bool isRunning = false;
    // One command at a time: every client's task works on the same records.
    private readonly SemaphoreSlim _commandLock = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Stays null until UpdateStatus runs with a WPF application present, so NotifyConnectedClients
    /// does nothing before then.
    /// </summary>
    private ConnectionStatus? statusWindow;

    private const string MESSAGE_DELIMITER = "\r\n";

    /// <summary>
    /// Address and port to listen on; TryAcquireLock also writes them into the lock file.
    /// </summary>
    private string ip;
    private int port;

    /// <summary>
    /// Each call runs Init again and overwrites address and port, even on an existing instance; an
    /// empty ip becomes the first IPv4 address of this host.
    /// </summary>
    public static async Task<Server> CreateInstance(IApplicationLogger logger, string ip = "", int port = 0)
    {
        if (_instance == null)
        {
            _instance = new Server();
        }

        await _instance.Init(logger);

        _instance.UpdateStatus(ConnectionStatus.Status.Disconnected, NichtGestartet);
        // Without an address the server listens on this machine's, which the lock file then names.
        _instance.ip = ip == "" ? GetLocalIPv4() : ip;
        _instance.port = port;

        return _instance;
    }

    /// <summary>
    /// Records are loaded into memory before the listener opens, so no client is served from an
    /// empty map.
    /// </summary>
    public async Task Start(IApplicationLogger logger)
    {
        logger.LogMessage("Starte Datenbankserver auf " + ip + ":" + port);
        await LoadRecordsToMemory(logger);
        await Connect(logger, ip, port);
    }

    private async Task LoadRecordsToMemory(IApplicationLogger logger)
    {
        // The database root defaults to the application folder; records live below a subfolder
        // named by the Instance setting.
        string databasePath = IniParser.GetString("DatabasePath", AppDomain.CurrentDomain.BaseDirectory, logFile: "");
        string instance = IniParser.GetString("Instance", logFile: "");
        _baseFolder = Path.Combine(databasePath, instance);

        // Clearing first means a second Start drops records whose files were removed meanwhile.
        _records.Clear();

        // Each direct subfolder is one record type; files lying directly in the base folder are
        // not loaded.
        foreach (string typeFolder in Directory.GetDirectories(_baseFolder))
        {
            string type = Path.GetFileName(typeFolder);
            ImportType(logger, type);
        }
    }

    /// <summary>
    /// Replaces the type's map with all files in the type folder and its subfolders, keyed by file
    /// name alone; if two subfolders hold the same file name, the one enumerated last wins.
    /// </summary>
    private void ImportType(IApplicationLogger logger, string type)
    {
        _records[type] = new Dictionary<string, string>();
        logger.LogMessage("Load " + type);
        foreach (string file in Directory.EnumerateFiles(Path.Combine(_baseFolder, type), "*", SearchOption.AllDirectories))
        {
            string fileName = Path.GetFileName(file);
            string content = File.ReadAllText(file); // im RAM halten

            _records[type][fileName] = content;
        }
    }

    /// <summary>
    /// On any failure the status shows stopped and the exception is rethrown to Start's caller.
    /// </summary>
    private async Task Connect(IApplicationLogger logger, string ip, int port)
    {
        try
        {
            UpdateStatus(ConnectionStatus.Status.Connecting, WirdGestartet);

            server = new TcpListener(IPAddress.Parse(ip), port);
            server.Start();
            isRunning = true;
            cancellationTokenSource = new CancellationTokenSource();

            // The loop runs in the background until Stop clears isRunning or cancels the token.
            _ = Task.Run(() => AcceptClients(cancellationTokenSource.Token));

            // Kurz warten bis der Server bereit ist
            await Task.Delay(100);

            UpdateStatus(ConnectionStatus.Status.Connected,Gestartet);
            logger.LogMessage($"TCP-Server gestartet auf Port {port}");
        }
        catch (Exception ex)
        {
            UpdateStatus(ConnectionStatus.Status.Disconnected, Beendet);
            logger.LogMessage("Fehler beim Starten: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Stopping the listener first makes a pending AcceptTcpClientAsync throw, which the accept
    /// loop ignores because isRunning is already false. Cancelling the token afterwards ends the
    /// client loops at their next read, wait or write.
    /// </summary>
    public void Stop(IApplicationLogger logger)
    {
        if (isRunning)
        {
            isRunning = false;
            server?.Stop();

            // Kurz warten bis der Server beendet ist
            Task.Delay(100).Wait();

            cancellationTokenSource?.Cancel();

            UpdateStatus(ConnectionStatus.Status.Disconnected, Beendet);
            logger.LogMessage("TCP-Server gestoppt");
        }

        // The lock is released even if the server never started, so a process that only acquired
        // it can still give it up here.
        ReleaseLock();
    }

    private FileStream? _lockStream;
    private string? _lockFilePath;
    private string _baseFolder;

    /// <summary>
    /// Keeps the lock file open for writing with read sharing, so another process trying the same
    /// open gets an IOException and false, while GetLock can still read it. A file left behind by
    /// an ended process has no open handle and is simply overwritten. While the lock is held, a
    /// further call returns true without touching the file.
    /// </summary>
    public bool TryAcquireLock()
    {
        if (_lockStream != null)
        {
            return true;
        }

        try
        {
            Directory.CreateDirectory(GetInstanceDir());
            string lockPath = GetLockFile();

            var fs = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);

            fs.SetLength(0);
            byte[] serverAddressBytes = Encoding.UTF8.GetBytes(ip + "\n" + port);
            fs.Write(serverAddressBytes, 0, serverAddressBytes.Length);
            // Flush(true) pushes the bytes to disk so readers see the address at once.
            fs.Flush(true);

            _lockStream = fs;
            _lockFilePath = lockPath;
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Closing the stream drops the open handle and the file is deleted afterwards; if only the
    /// delete fails, _lockStream is already null and a later TryAcquireLock reopens the file.
    /// </summary>
    public void ReleaseLock()
    {
        if (_lockStream == null)
        {
            return;
        }

        try
        {
            _lockStream.Dispose();
            _lockStream = null;
            File.Delete(_lockFilePath!);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Lockfile konnte nicht entfernt werden: {ex.Message}");
        }
    }

    private async Task AcceptClients(CancellationToken token)
    {
        while (isRunning && !token.IsCancellationRequested)
        {
            try
            {
                // Connect assigns server before starting this loop, so it is set here.
                var client = await server.AcceptTcpClientAsync();
                Console.WriteLine($"Client verbunden: {client.Client.RemoteEndPoint}");

                // Jeden Client in eigenem Task handhaben
                _ = Task.Run(() => HandleClient(client, token), token);
            }
            catch (Exception ex)
            {
                // After Stop the listener's shutdown exception lands here without a log line;
                // while running, errors are logged and the loop keeps accepting.
                if (isRunning)
                {
                    Console.WriteLine("Fehler beim Akzeptieren: " + ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Strips line breaks from each value in place and returns one line of JSON; when LoadRecords
    /// passes the stored map itself, the stored contents are changed as well.
    /// </summary>
    private string GetJsonString(Dictionary<string, string> records)
    {
        foreach (var key in records.Keys)
        {
            records[key] = records[key].Replace("\n", "").Replace("\r", "");
        }

        return JsonSerializer.Serialize(records, new JsonSerializerOptions { WriteIndented = false });
    }

    /// <summary>
    /// Rejects names that would leave the type folder or are not valid file names, e.g. "..", an
    /// empty string or "a/b", where GetFileName gives "b"; the ArgumentException becomes an ERROR
    /// reply.
    /// </summary>
    private static void RequireSingleSegment(string name)
    {
        if (string.IsNullOrEmpty(name) || name == "." || name == ".."
            || name != Path.GetFileName(name)
            || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new ArgumentException("Ungültiger Name: " + name);
        }
    }

    /// <summary>
    /// An unknown type gets an empty map, so reads of it answer "not found" instead of throwing.
    /// </summary>
    private void InitRecords(string type)
    {
        if (!_records.ContainsKey(type))
        {
            _records[type] = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Registers the connection, answers requests until the peer closes, the token is cancelled or
    /// an I/O error occurs, and unregisters it in finally so the client list stays current.
    /// </summary>
    private async Task HandleClient(TcpClient client, CancellationToken token)
    {
        // Remote-Endpoint als Identifier speichern, z.B. "192.168.0.10:53486"
        var remote = client.Client.RemoteEndPoint;
        // The GUID gives a unique key when the socket reports no remote endpoint.
        string remoteEndpointKey = remote?.ToString() ?? Guid.NewGuid().ToString();
        string remoteName = (remote as IPEndPoint)?.Address.ToString() ?? remoteEndpointKey;
        _connectedClients[remoteEndpointKey] = remoteName;
        if (HasApplication) NotifyConnectedClients();
        try
        {
            using var c = client;
            using (var stream = client.GetStream())
            {
                while (!token.IsCancellationRequested && client.Connected)
                {
                    // Lies bis Delimiter statt blockierendem Read
                    string data = await ReadUntilDelimiter(stream, token);

                    // An empty result comes from a closed connection or an empty request line;
                    // both end the session.
                    if (string.IsNullOrEmpty(data))
                    {
                        break;
                    }

                    string logData = data.Replace("\n", "").Replace("\r", "");
                    Console.WriteLine(
                        $"[Server] Empfangen von {client.Client.RemoteEndPoint}: {logData.Substring(0, Math.Min(logData.Length, 100))}");

                    string response;
                    // The record's content is the last part and may itself hold the separator.
                    string[] parts = data.Split("###", 4);
                    // The wait honours the token; if it throws, the finally below is not reached,
                    // so only successful waits are released.
                    await _commandLock.WaitAsync(token);
                    try
                    {
                        // Commands without a result, and unknown command names, answer "OK".
                        response = "OK";
                        switch (parts[0])
                        {
                            case nameof(GetRecord):
                                InitRecords(parts[1]);
                                // A missing key leaves response null, which concatenates to an
                                // empty reply line.
                                response = _records[parts[1]].ContainsKey(parts[2]) ? _records[parts[1]][parts[2]].Replace("\n", "").Replace("\r", "") : null;
                                break;
                            case nameof(RecordExists):
                                InitRecords(parts[1]);
                                response = _records[parts[1]].ContainsKey(parts[2]) ? "true" : "false";
                                break;
                            case nameof(WriteRecord):
                                RequireSingleSegment(parts[1]);
                                RequireSingleSegment(parts[2]);
                                InitRecords(parts[1]);
                                // The file is written before the map, so if WriteRecord throws,
                                // memory stays unchanged and the client gets ERROR.
                                await WriteRecord(parts[1], parts[2], parts[3]); 
                                _records[parts[1]][parts[2]] = parts[3];
                                break;
                            case nameof(DeleteRecord):
                                RequireSingleSegment(parts[1]);
                                RequireSingleSegment(parts[2]);
                                InitRecords(parts[1]);
                                await DeleteRecord(parts[1], parts[2]);
                                _records[parts[1]].Remove(parts[2]);
                                break;
                            case nameof(LoadRecords):
                                InitRecords(parts[1]);
                                Dictionary<string, string> records = new Dictionary<string, string>();
                                // Three parts mean a key prefix was sent:
                                // "LoadRecords###Order###12" returns only keys starting with
                                // "12_", such as "12_1".
                                if (parts.Length == 3)
                                {
                                    foreach (string key in _records[parts[1]].Keys)
                                    {
                                        if (key.StartsWith(parts[2] + "_"))
                                        {
                                            records[key] = _records[parts[1]][key];
                                        }
                                    }
                                }
                                else
                                {
                                    records = _records[parts[1]];
                                }
                                response = GetJsonString(records);
                                break;
                            case nameof(GetTypes):
                                List<string> list = await GetTypes();
                                response = JsonSerializer.Serialize(list, new JsonSerializerOptions { WriteIndented = false });
                                break;
                            case nameof(GetNextId):
                                response = (await GetNextId(parts[1])).ToString();
                                break;
                            case nameof(SetVersion):
                                await SetVersion(parts[1]);
                                break;
                            case nameof(GetVersion):
                                response = await GetVersion();
                                break;
                            case nameof(GetInstances):
                                List<string> instancesList = await GetInstances();
                                response = JsonSerializer.Serialize(instancesList, new JsonSerializerOptions { WriteIndented = false });
                                break;
                            case nameof(AddInstances):
                                await AddInstances(parts[1]);
                                break;
                            case nameof(CreateBackup):
                                await CreateBackup(parts[1]);
                                break;
                            case nameof(RestoreBackup):
                                await RestoreBackup(parts[1], parts[2]);
                                break;
                            // Returns the shown addresses of all other connections as a JSON
                            // array, leaving out this one by its endpoint key.
                            case "GetConnectedClients":
                                List<string> clients = _connectedClients
                                    .Where(kvp => kvp.Key != remoteEndpointKey) // Nicht sich selbst zurückgeben
                                    .Select(kvp => kvp.Value)
                                    .ToList();
                                response = JsonSerializer.Serialize(clients, new JsonSerializerOptions { WriteIndented = false });
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[Server] Fehler bei Verarbeitung von '{parts[0]}': {ex.Message}");
                        // Line breaks are replaced so the error stays one reply line; a request
                        // with too few parts also ends up here through IndexOutOfRangeException.
                        response = $"ERROR###{ex.Message.Replace("\r", " ").Replace("\n", " ")}";
                    }
                    finally
                    {
                        _commandLock.Release();
                    }

                    // SEHR WICHTIG: Immer mit Delimiter senden
                    string responseWithDelimiter = response + MESSAGE_DELIMITER;
                    byte[] responseData = Encoding.UTF8.GetBytes(responseWithDelimiter);

                    // Write and flush use the token, so cancelling during a send throws into the
                    // outer catch.
                    await stream.WriteAsync(responseData, 0, responseData.Length, token);
                    await stream.FlushAsync(token);
                }
            }

            Console.WriteLine($"[Server] Client getrennt: {remoteEndpointKey}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[Server] Fehler bei Client-Kommunikation: {ex.Message} :: {ex.StackTrace}");
        }
        finally
        {
            // Client aus der Liste entfernen
            _connectedClients.TryRemove(remoteEndpointKey, out _);
            // Refreshes the window after removal, also when the session ended with an error.
            if (HasApplication) NotifyConnectedClients();
        }
    }
    
    // The status window needs a running WPF application; without one (e.g. in the tests) the server runs
    // without it. Application.Current is looked up by name, so that where WPF is missing none of its types is
    // loaded: a method that names the window fails as a whole there.
    private static bool HasApplication =>
        Type.GetType("System.Windows.Application, PresentationFramework")?.GetProperty("Current")?.GetValue(null) != null;

    /// <summary>
    /// Without WPF this does nothing, so statusWindow stays null.
    /// </summary>
    private void UpdateStatus(ConnectionStatus.Status status, string text)
    {
        if (HasApplication) UpdateStatusWindow(status, text);
    }

    private void UpdateStatusWindow(ConnectionStatus.Status status, string text)
    {
        // The window instance is fetched once and reused for later updates.
        statusWindow ??= ConnectionStatus.GetInstance();
        statusWindow.UpdateServerStatus(status, text);
    }

private void NotifyConnectedClients()
{
    statusWindow?.UpdateServerConnectedClients(_connectedClients.Values.ToList());
}

    /// <summary>
    /// Collects decoded text until it ends with CR LF and returns it without the delimiter; on a
    /// closed connection it returns whatever arrived, possibly an empty string.
    /// </summary>
    private async Task<string> ReadUntilDelimiter(NetworkStream stream, CancellationToken token)
    {
        var messageBuilder = new StringBuilder();
        byte[] buffer = new byte[8192];
        // Keeps the bytes of a character that a read cut until the next read completes it.
        var decoder = Encoding.UTF8.GetDecoder();
        // GetMaxCharCount covers a full buffer plus bytes carried over by the decoder, so GetChars
        // has room for any read.
        char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

        while (!token.IsCancellationRequested)
        {
            // A cancelled token makes ReadAsync throw, which ends the session through
            // HandleClient's catch.
            int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token);

            if (bytesRead == 0)
            {
                break; // Verbindung geschlossen
            }

            messageBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));

            // Prüfen ob Delimiter am Ende
            if (messageBuilder.ToString().EndsWith(MESSAGE_DELIMITER))
            {
                string message = messageBuilder.ToString();
                return message.Substring(0, message.Length - MESSAGE_DELIMITER.Length);
            }
        }

        return messageBuilder.ToString();
    }

    /// <summary>
    /// The lock file is named "lockfile" inside the instance directory.
    /// </summary>
    private string GetLockFile(string databasePath = null, string instance = null)
    {
        return Path.Combine(GetInstanceDir(), "lockfile");
    }

    /// <summary>
    /// Reads a lock file to learn the server address written there; returns null when the file is
    /// missing, has fewer than two lines or the port is not a number. ReadWrite sharing lets this
    /// read coexist with the holder's open write handle.
    /// </summary>
    public Lock? GetLock()
    {
        try
        {
            using (var fs = new FileStream(GetLockFile(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fs, Encoding.UTF8))
            {
                string[] content = sr.ReadToEnd().Split("\n");
                if (content.Length < 2)
                {
                    return null;
                }

                return new Lock
                {
                    IP = content[0].Trim(),
                    Port = int.Parse(content[1].Trim())
                };
            }
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the first IPv4 address in this host name's DNS entry, or null when it has none.
    /// </summary>
    public static string? GetLocalIPv4()
    {
        var host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (var ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }

        return null;
    }

    /// <summary>
    /// Type folder name to file name to file content; client commands access it only while holding
    /// _commandLock.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _records = new Dictionary<string, Dictionary<string, string>>();
}
