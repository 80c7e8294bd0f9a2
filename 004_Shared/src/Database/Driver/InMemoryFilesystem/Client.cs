using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Windows.Controls;
using Shared.Settings;
using Shared.Views.ApplicationLoader;

namespace Shared.Database.Driver.InMemoryFilesystem;

/// <summary>
/// Driver that lets several programs share one database through the database server. On Init the
/// first program that gets the server's lock file starts the server on this machine; every program
/// then connects to the address in the lock file and sends each call as "Command###arg###arg" + CRLF.
/// </summary>
public class Client : IDatabaseDriver
{
    public const string SettingsPort = "DatabasePort";
    /// <summary>
    /// The address the server listens on; empty means this machine's address.
    /// </summary>
    public const string SettingsIP = "DatabaseIP";
    private const int DefaultPort = 4711;
    private const string Error = "ERROR###";

    private Server? _server;
    private TcpClient? _connection;
    private StreamReader? _reader;
    private StreamWriter? _writer;
    private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

    public async Task Init(IApplicationLogger logger)
    {
        _server = await Server.CreateInstance(logger, IniParser.GetString(SettingsIP), IniParser.GetInt(SettingsPort, DefaultPort));
        // While no instance is chosen there is no lock file to look for: instances are listed and added in
        // the database folder, as the Filesystem driver does.
        if (IniParser.GetString("Instance") == "")
        {
            return;
        }

        if (_server.TryAcquireLock())
        {
            await _server.Start(logger);
        }

        Lock serverLock = _server.GetLock();
        logger.LogMessage("Verbinde mit Datenbankserver " + serverLock.IP + ":" + serverLock.Port);
        _connection = new TcpClient();
        await _connection.ConnectAsync(serverLock.IP, serverLock.Port);
        _reader = new StreamReader(_connection.GetStream(), new UTF8Encoding(false));
        _writer = new StreamWriter(_connection.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" };
    }

    /// <summary>
    /// Stop ends the server only in the program that started it, and frees the lock file there.
    /// </summary>
    public async Task Shutdown(IApplicationLogger logger)
    {
        _connection?.Dispose();
        _server?.Stop(logger);
    }

    /// <summary>
    /// Sends one command and waits for its one-line answer; an "ERROR###message" answer is thrown.
    /// </summary>
    private async Task<string> Send(params string[] parts)
    {
        // Not resumed on the caller's context (the UI thread): a call that blocks that thread must not wait for this one.
        await _sendLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await _writer.WriteLineAsync(string.Join("###", parts)).ConfigureAwait(false);
            string response = await _reader.ReadLineAsync().ConfigureAwait(false);
            if (response.StartsWith(Error))
            {
                throw new Exception(response.Substring(Error.Length));
            }

            return response;
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async Task<string> GetRecord(string typ, string recordId)
    {
        // The server answers a missing record with an empty line.
        string content = await Send(nameof(GetRecord), typ, recordId);
        return content == "" ? null : content;
    }

    public async Task<bool> RecordExists(string typ, string recordId)
    {
        return await Send(nameof(RecordExists), typ, recordId) == "true";
    }

    public async Task<bool> WriteRecord(string typ, string recordId, string content)
    {
        // A line break would end the message early. The record JSON is sent without them: outside
        // strings they are only indentation, inside strings JSON escapes them.
        await Send(nameof(WriteRecord), typ, recordId, content.Replace("\r", "").Replace("\n", ""));
        return true;
    }

    public async Task<bool> DeleteRecord(string typ, string recordId)
    {
        await Send(nameof(DeleteRecord), typ, recordId);
        return true;
    }

    public async Task<Dictionary<string, string>> LoadRecords(string typ, string parent = "")
    {
        string json = string.IsNullOrEmpty(parent)
            ? await Send(nameof(LoadRecords), typ)
            : await Send(nameof(LoadRecords), typ, parent);
        return JsonSerializer.Deserialize<Dictionary<string, string>>(json);
    }

    public async Task<List<string>> GetTypes()
    {
        return JsonSerializer.Deserialize<List<string>>(await Send(nameof(GetTypes)));
    }

    public async Task<int> GetNextId(string typ)
    {
        return int.Parse(await Send(nameof(GetNextId), typ));
    }

    public async Task<bool> SetVersion(string version)
    {
        await Send(nameof(SetVersion), version);
        return true;
    }

    public async Task<string> GetVersion()
    {
        return await Send(nameof(GetVersion));
    }

    /// <summary>
    /// The server works on the database folder (also needed to find its lock file) and listens on
    /// the port.
    /// </summary>
    public void AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
    {
        Filesystem.Filesystem.AddTheSettingsForm(stackPanel);
        FormHelper.GetInstance().AddTextField(stackPanel, "Datenbankserver Adresse:", SettingsIP);
        FormHelper.GetInstance().AddNumberField(stackPanel, "Datenbankserver Port:", SettingsPort);
    }

    public async Task<List<string>> GetInstances()
    {
        return _connection == null ? await _server.GetInstances() : JsonSerializer.Deserialize<List<string>>(await Send(nameof(GetInstances)));
    }

    public async Task<bool> AddInstances(string name)
    {
        if (_connection == null)
        {
            return await _server.AddInstances(name);
        }

        await Send(nameof(AddInstances), name);
        return true;
    }

    public async Task<bool> CreateBackup(string version)
    {
        await Send(nameof(CreateBackup), version);
        return true;
    }

    public async Task<bool> RestoreBackup(string currentVersion, string oldVersion)
    {
        await Send(nameof(RestoreBackup), currentVersion, oldVersion);
        return true;
    }
}
