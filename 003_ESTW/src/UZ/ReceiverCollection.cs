/*
 * Thread-safe broadcast list of client network streams. Send encodes the message once as UTF-8
 * with "\n" appended and writes it to a snapshot of the registered streams. Any stream whose write
 * throws is removed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace ESTW.UZ;

public class ReceiverCollection
{
    private readonly List<NetworkStream> streams = new ();
    private readonly object _lock = new object();

    public ReceiverCollection(NetworkStream senderStream = null)
    {
        if (senderStream != null)
        {
            AddReceiver(senderStream);
        }
    }

    public void AddReceiver(NetworkStream stream)
    {
        lock (_lock) streams.Add(stream);
    }

    public void RemoveReceiver(NetworkStream stream)
    {
        lock (_lock) streams.Remove(stream);
    }

    public void Send(string message)
    {
        var bytes = Encoding.UTF8.GetBytes(message + "\n");
        
        List<NetworkStream> snapshot;
        lock (_lock)
        {
            // Kopie der Streams, damit RemoveReceiver während Iteration nicht stört
            snapshot = streams.ToList();
        }

        foreach (var s in snapshot)
        {
            try
            {
                // Locking the stream itself keeps two concurrent Send calls from interleaving
                // their bytes on the same client.
                lock (s) s.Write(bytes, 0, bytes.Length);
            }
            catch
            {
                // Wenn Senden fehlschlägt, Client sofort aus der Gruppe entfernen
                RemoveReceiver(s);
            }
        }
    }
}
