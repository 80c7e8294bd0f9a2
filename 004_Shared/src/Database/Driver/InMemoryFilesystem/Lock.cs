namespace Shared.Database.Driver.InMemoryFilesystem;

/// <summary>
/// Content of the server's lock file in the instance folder: the address the server listens on.
/// </summary>
public class Lock
{
    public string IP { get; set; }

    public int Port { get; set; }
}
