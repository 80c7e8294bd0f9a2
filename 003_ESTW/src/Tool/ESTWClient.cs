using ESTW.Bedienplatz;
using System.Windows.Controls;
using System.Windows;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace ESTW.Tool
{
    public class ESTWClient
    {

        private readonly Client _client = new();

        /// <summary>
        /// RunContinuationsAsynchronously stops code awaiting WhenConnected from running inline
        /// inside InitClient when the result is set.
        /// </summary>
        private readonly TaskCompletionSource<bool> _connectedTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public Task WhenConnected => _connectedTcs.Task;

        public ESTWClient(Action<string> handleMessage)
        {
            // Subscribed before the connect starts, so no message received after connecting is
            // missed.
            _client.MessageIn += msg =>
            {
                handleMessage(msg);
            };


            _ = InitClient(CancellationToken.None); // bewusst nicht awaiten
        }


        private async Task InitClient(CancellationToken ct)
        {
            var ok = await TryConnectWithRetries("127.0.0.1", 5000, maxAttempts: 5, delayMs: 2000, ct);

            if (ok)
            {
                _connectedTcs.TrySetResult(true);
                return;
            }

            // WhenConnected then faults, so anyone awaiting it gets this TimeoutException.
            _connectedTcs.TrySetException(new TimeoutException("Konnte nach 5 Versuchen keine Verbindung herstellen."));
            Debug.WriteLine("Konnte nach 5 Versuchen keine Verbindung herstellen.", "ESTWClient");
        }

        private async Task<bool> TryConnectWithRetries(string host, int port, int maxAttempts, int delayMs, CancellationToken ct)
        {

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    await _client.ConnectAsync(host, port);
                    Debug.WriteLine("Verbindung erfolgreich.", "ESTWClient");
                    return true;
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Fehler beim Verbinden (Versuch {attempt}): {ex.Message}", "ESTWClient");
                    // There is no wait after the last attempt. With 5 attempts and 2000 ms this
                    // means at most 4 waits: 8 seconds plus the time of the connect attempts.
                    if (attempt < maxAttempts)
                    {
                        await Task.Delay(delayMs, ct);
                    }

                }
            }
            return false;
        }

        public async Task SendMessage(string message)
        {
            await _client.SendAsync(message);
        }


    }
}
