/*
 * Keeps one TCP connection for a newline-delimited UTF-8 text protocol. Connect stores the stream
 * and starts a background read loop that raises MessageIn for each line until the stream ends or
 * is closed. SendAsync waits for the pending connect, then writes under a lock so concurrent sends
 * never interleave their lines. DisconnectAsync cancels the loop and clears the stream, and sends
 * after that throw.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ESTW.Bedienplatz
{
    /// <summary>
    /// TCP client for the line protocol of the UZ: each message is one UTF-8 line. MessageIn is
    /// raised on a background thread with each received line, without its line end.
    /// </summary>
    public class Client
    {
        private TcpClient? _tcpClient;
        private NetworkStream? _stream;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// Starts completed, so a send before any ConnectAsync call passes straight on and fails on
        /// the missing stream.
        /// </summary>
        private Task _connectTask = Task.CompletedTask;
        private readonly SemaphoreSlim _sendLock = new(1, 1);

        public event Action<string> Log;
        public event Action<string> MessageIn;

        /// <summary>
        /// A send started before the connect has finished waits for it.
        /// </summary>
        public Task ConnectAsync(string host, int port)
        {
            _connectTask = Connect(host, port);
            return _connectTask;
        }

        private async Task Connect(string host, int port)
        {
            // NoDelay turns off Nagle batching, so each short line goes out at once.
            var tcpClient = new TcpClient { NoDelay = true };
            try
            {
                await tcpClient.ConnectAsync(host, port).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                tcpClient.Dispose();
                Log?.Invoke($"Verbindung zu {host}:{port} fehlgeschlagen: {ex.Message}");
                throw;
            }

            _tcpClient = tcpClient;
            _stream = tcpClient.GetStream();
            _cts = new CancellationTokenSource();
            Log?.Invoke($"Verbunden mit {host}:{port}");
            // Not awaited: the loop keeps running after Connect completes and logs when it ends.
            _ = ReadLoop(_stream, _cts.Token);
        }

        private async Task ReadLoop(NetworkStream stream, CancellationToken ct)
        {
            try
            {
                // leaveOpen is true, so disposing the reader leaves closing the stream to
                // DisconnectAsync.
                using var reader = new StreamReader(stream, Encoding.UTF8, false, 4096, true);
                string? line;
                while ((line = await reader.ReadLineAsync(ct).ConfigureAwait(false)) != null)
                {
                    MessageIn?.Invoke(line);
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException or IOException or ObjectDisposedException)
            {
            }
            Log?.Invoke("Verbindung getrennt");
        }

        public async Task SendAsync(string message)
        {
            // A failed connect rethrows its exception here.
            await _connectTask.ConfigureAwait(false);
            // Null before a successful connect and after DisconnectAsync, so such sends throw.
            var stream = _stream ?? throw new InvalidOperationException("Nicht verbunden");
            var bytes = Encoding.UTF8.GetBytes(message + "\n");

            await _sendLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await stream.WriteAsync(bytes).ConfigureAwait(false);
                Log?.Invoke("Gesendet: " + message);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public Task DisconnectAsync()
        {
            _cts?.Cancel();
            _tcpClient?.Close();
            _tcpClient = null;
            _stream = null;
            return Task.CompletedTask;
        }
    }
}
