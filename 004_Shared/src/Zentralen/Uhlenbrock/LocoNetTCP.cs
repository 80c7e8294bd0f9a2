/*
 * Speaks LocoNet through a line-based TCP interface. Each outgoing message is written as "SEND xx
 * xx\r\n" in hex, and incoming "RECEIVE xx xx" lines are turned back into bytes for
 * ProcessReceivedData. Start launches a reconnect thread that checks the link every second; when
 * the link is down it tears it down, waits 3 s and reconnects. A successful ConnectAsync
 * configures keep-alive, starts the receive and queue threads, powers on and loads active slots.
 * Commands that cannot be sent are queued: SendRawData flushes the queue in order before sending a
 * new command, and the queue thread retries entries at least 5 s old. _connectionLock guards
 * client, stream and _isConnected, and _queueLock guards the queue.
 */
using System.Net.Sockets;
using System.Text;
using System.Windows.Controls;
using Shared.Database;
using Shared.Form;
using Shared.Zentralen.Events;

namespace Shared.Zentralen.Uhlenbrock
{
    public class LocoNetTCP : LocoNetProtocol, IZentraleSpecific<LocoNetTCP>
    {
        private TcpClient? _tcpClient;
        private NetworkStream? _networkStream;
        private Thread? _receiveThread;
        private Thread? _queueThread;
        private Thread? _reconnectThread;
        /// <summary>
        /// All three loops read this without a lock; Stop and Dispose clear it so the loops end on
        /// their next check.
        /// </summary>
        private bool _isRunning = false;
        private bool _shouldReconnect = true;
        /// <summary>
        /// Any failed send or receive sets this false; the reconnect loop treats that as the signal
        /// to tear down and reconnect.
        /// </summary>
        private bool _isConnected = false;
        private string _hostAddress = "";
        private int _port;
        private Record _settings;

        /// <summary>
        /// Holds a partial line between reads; only the receive thread appends to it.
        /// </summary>
        private readonly StringBuilder _textBuffer = new StringBuilder();
        /// <summary>
        /// Holds commands that could not be sent, oldest first; every access holds _queueLock.
        /// </summary>
        private readonly Queue<QueuedCommand> _commandQueue = new Queue<QueuedCommand>();
        private readonly object _queueLock = new object();
        private readonly object _connectionLock = new object();
        /// <summary>
        /// Only reported by GetConnectionStats.
        /// </summary>
        private DateTime _lastSuccessfulSend = DateTime.Now;

        private int _bytesSent = 0;
        private int _bytesReceived = 0;

        /// <summary>
        /// Minimum age, in seconds, before the queue thread retries the entry at the head of the
        /// queue.
        /// </summary>
        private const int RETRY_DELAY_SECONDS = 5;
        private const int RECONNECT_DELAY_SECONDS = 3;
        /// <summary>
        /// Divided by 1000 for the socket options. KEEPALIVE_INTERVAL_MS also sets the 1 s tick of
        /// the reconnect and queue loops and the Join timeout in Dispose.
        /// </summary>
        private const int KEEPALIVE_TIME_MS = 5000;     // 5 Sekunden
        private const int KEEPALIVE_INTERVAL_MS = 1000; // 1 Sekunde

        private const string SettingsIpAddress = "IPAddress";
        private const string SettingsPort = "Port";
        private const string SettingsDebug = "Debug";

        public event EventHandler<Zentralen.Events.ConnectionStateChangeArgs>? ConnectionStateChange;

        private LocoNetTCP(Record settings)
        {
            _settings = settings;
            // A missing setting falls back to the built-in host and port 1234.
            _hostAddress = _settings.GetTextValue(SettingsIpAddress, "192.168.3.199");
            _port = _settings.GetNumberValue(SettingsPort, 1234);

            Logger.LogInfo(this, $"Zentrale: {_hostAddress}:{_port}", ".ctor");
            Control.GetInstance(this).Show();
        }

        /// <summary>
        /// Runs Dispose from the finalizer and swallows any exception it throws.
        /// </summary>
        ~LocoNetTCP()
        {
            try
            {
                Dispose();
            }
            catch { }
        }

        public static LocoNetTCP Create(Record settings)
        {
            return new LocoNetTCP(settings);
        }

        /// <summary>
        /// Does not wait for the threads; they end when they next see the cleared flags or the null
        /// stream that CloseConnection leaves behind.
        /// </summary>
        public Task<bool> Stop()
        {
            _isRunning = false;
            _shouldReconnect = false;
            CloseConnection();
            return Task.FromResult(true);
        }

        public string GetId()
        {
            return "LocoNetTCP";
        }

        public void BuildConfigForm(Panel panel)
        {
            Helper.GetInstance().AddTextField(panel, "IP-Adresse", SettingsIpAddress);
            Helper.GetInstance().AddTextField(panel, SettingsPort, SettingsPort);
            Helper.GetInstance().AddCheckBoxField(panel, SettingsDebug, SettingsDebug);
        }

        /// <summary>
        /// The reconnect thread is started first so that a failed first connect (ConnectAsync
        /// returns false rather than throwing) is retried by that loop. Start therefore always
        /// returns true.
        /// </summary>
        public async Task<bool> Start()
        {
            _isRunning = true;
            _shouldReconnect = true;
            
            // WICHTIG: Reconnect-Thread MUSS zuerst starten!
            _reconnectThread = new Thread(ReconnectLoop) { IsBackground = true, Name = "LocoNetTCP Reconnect Thread" };
            _reconnectThread.Start();
            
            // Jetzt versuche zu verbinden
            await ConnectAsync();
            return true;
        }

        /// <summary>
        /// Returns true at once if the client is already connected. Otherwise the fields are
        /// published only after connect and socket setup succeed, so the other threads never see a
        /// half-built connection. An exception at any step, including PowerOn or the slot load,
        /// marks the link as disconnected and returns false, and the reconnect loop then rebuilds
        /// it.
        /// </summary>
        private async Task<bool> ConnectAsync()
        {
            lock (_connectionLock)
            {
                if (_tcpClient != null && _tcpClient.Connected)
                {
                    Logger.LogDebug(this, "ConnectAsync() aufgerufen, aber bereits verbunden", "ConnectAsync");
                    return true; // Bereits verbunden
                }
            }

            try
            {
                Logger.LogDebug(this, $"Verbindungsversuch zu {_hostAddress}:{_port}...", "ConnectAsync");

                var newClient = new TcpClient();
                // Awaited outside any lock, because C# does not allow await inside a lock block.
                await newClient.ConnectAsync(_hostAddress, _port);
                
                // TCP-Optionen setzen VOR dem Stream zu holen
                ConfigureSocket(newClient);
                
                // Thread-safe zuweisung
                lock (_connectionLock)
                {
                    _tcpClient = newClient;
                    _networkStream = newClient.GetStream();
                    _isConnected = true;
                }
                EventHelper.InvokeOnUIThread(() => ConnectionStateChange?.Invoke(this, new ConnectionStateChangeArgs(true)));
                
                Logger.LogDebug(this, $"TCP-Verbindung hergestellt!", "ConnectAsync");
                Logger.LogDebug(this, $"Socket verbunden: {_tcpClient.Client.Connected}", "ConnectAsync");
                Logger.LogDebug(this, $"Socket LocalEndPoint: {_tcpClient.Client.LocalEndPoint}", "ConnectAsync");
                Logger.LogDebug(this, $"Socket RemoteEndPoint: {_tcpClient.Client.RemoteEndPoint}", "ConnectAsync");
                
                // Must follow the field assignment, because the receive loop exits at once while
                // the stream is null or _isConnected is false.
                StartThreads();
                Logger.LogDebug(this, $"Verbunden mit {_hostAddress}:{_port}", "ConnectAsync");

                // Power On Befehl senden
                PowerOn();

                // Warte kurz, damit die Zentrale initialisiert ist
                await Task.Delay(500);

                // Lade die Geschwindigkeiten aller aktiven Loks mittels OPC_LOCO_ADR
                // (zentralenunabhängig - funktioniert auch bei LocoNet-Zentralen)
                await LoadAllActiveSlots();

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(this, $"FEHLER beim Verbinden: {ex.GetType().Name}: {ex.Message}");
                lock (_connectionLock)
                {
                    _isConnected = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Sets keep-alive to 5 s idle, 1 s between probes and 3 probes, so a silent peer is
        /// noticed after roughly 5 + 3 × 1 = 8 s. It also disables Nagle so short LocoNet commands
        /// go out immediately. Any failure here is only logged, and the connection is used without
        /// these options.
        /// </summary>
        private void ConfigureSocket(TcpClient client)
        {
            try
            {
                // Keep-Alive aktivieren
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                
                // TCP Keep-Alive Optionen setzen
                // TcpKeepAliveTime: Zeit in Sekunden bis erste Keep-Alive Nachricht
                client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, KEEPALIVE_TIME_MS / 1000);
                
                // TcpKeepAliveInterval: Intervall in Sekunden zwischen Keep-Alive Nachrichten
                client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, KEEPALIVE_INTERVAL_MS / 1000);
                
                // TcpKeepAliveRetryCount: Anzahl der Keep-Alive Versuche
                client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, 3);
                
                // Nagle-Algorithm deaktivieren für sofortiges Senden
                client.NoDelay = true;
                
                Logger.LogDebug(this, $"TCP Keep-Alive konfiguriert: Zeit={KEEPALIVE_TIME_MS}ms, Intervall={KEEPALIVE_INTERVAL_MS}ms", "ConfigureSocket");
            }
            catch (Exception ex)
            {
                Logger.LogException(this, $"Warnung: Keep-Alive konnte nicht gesetzt werden: {ex.Message}");
            }
        }

        /// <summary>
        /// A thread that is still alive from an earlier connection is kept. A new one is created
        /// only when the old thread has ended, for example after the receive loop broke on a
        /// disconnect.
        /// </summary>
        private void StartThreads()
        {
            // Receive-Thread nur starten wenn nicht bereits läuft
            if (_receiveThread == null || !_receiveThread.IsAlive)
            {
                _receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "LocoNetTCP Receive Thread" };
                _receiveThread.Start();
            }
            
            // Queue-Processing-Thread nur starten wenn nicht bereits läuft
            if (_queueThread == null || !_queueThread.IsAlive)
            {
                _queueThread = new Thread(ProcessQueueLoop) { IsBackground = true, Name = "LocoNetTCP Queue Thread" };
                _queueThread.Start();
            }
        }

        /// <summary>
        /// Polls the link once per KEEPALIVE_INTERVAL_MS. Wait() blocks this thread for the whole
        /// connect, including power-on, the 500 ms delay and the slot load. An exception is logged
        /// and followed by a 3 s back-off before the loop continues.
        /// </summary>
        private void ReconnectLoop()
        {
            Logger.LogDebug(this, "Reconnect-Thread gestartet", "ReconnectLoop");
            
            while (_isRunning && _shouldReconnect)
            {
                try
                {
                    bool isCurrentlyConnected;
                    lock (_connectionLock)
                    {
                        isCurrentlyConnected = _isConnected && 
                                              _tcpClient != null && 
                                              _tcpClient.Connected;
                    }

                    // Nur versuche Wiederverbindung wenn nicht verbunden
                    if (!isCurrentlyConnected)
                    {
                        Logger.LogDebug(this, "Verbindung verloren, versuche Wiederverbindung...", "ReconnectLoop");
                        
                        // Erzwinge Schließung der Verbindung
                        CloseConnection();
                        Thread.Sleep(RECONNECT_DELAY_SECONDS * 1000);
                        
                        // Versuche Reconnect
                        ConnectAsync().Wait();
                    }

                    Thread.Sleep(KEEPALIVE_INTERVAL_MS);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, $"FEHLER in Reconnect-Thread: {ex.GetType().Name}: {ex.Message}");
                    Thread.Sleep(RECONNECT_DELAY_SECONDS * 1000);
                }
            }
            
            Logger.LogDebug(this, "Reconnect-Thread beendet", "ReconnectLoop");
        }

        /// <summary>
        /// Each close is wrapped in its own try, so a throwing Close still lets the field be
        /// nulled. The false event is raised outside the lock every time, even if nothing was open.
        /// </summary>
        private void CloseConnection()
        {
            lock (_connectionLock)
            {
                _isConnected = false;
                
                try
                {
                    _networkStream?.Close();
                    _networkStream?.Dispose();
                }
                catch { }
                _networkStream = null;

                try
                {
                    _tcpClient?.Close();
                    _tcpClient?.Dispose();
                }
                catch { }
                _tcpClient = null;
            }
            EventHelper.InvokeOnUIThread(() => ConnectionStateChange?.Invoke(this, new ConnectionStateChangeArgs(false)));
        }

        /// <summary>
        /// Loggt nicht gesendete Daten zum LocoNet
        /// </summary>
        private void LogNotSentToLocoNet(byte[] data, string reason)
        {
            try
            {
                Logger.LogDebug(this, $"*** NICHT INS LOCONET GESENDET: {reason}", "LogNotSentToLocoNet");
                Logger.LogDebug(this, $"Nicht gesendete Daten (Bytes: {(data?.Length ?? 0)}): {ByteArrayToHex(data)}", "LogNotSentToLocoNet");
            }
            catch { }
        }

        /// <summary>
        /// Both send paths take _queueLock before _connectionLock (TrySendData locks the latter on
        /// failure); keep that order to avoid a lock-order deadlock with the queue thread.
        /// </summary>
        protected override void SendRawData(byte[] data)
        {
            bool canSend;
            lock (_connectionLock)
            {
                canSend = _isConnected && 
                          _networkStream != null && 
                          _tcpClient != null &&
                          _tcpClient.Connected;
            }

            bool queueEmpty;
            lock (_queueLock)
            {
                // Commands queued during an outage go out first and in order, so they cannot
                // override this newer one later.
                while (canSend && _commandQueue.Count > 0 && TrySendData(_commandQueue.Peek().Data))
                {
                    _commandQueue.Dequeue();
                }
                queueEmpty = _commandQueue.Count == 0;
            }
            
            // A new command goes out directly only when nothing older is waiting, which keeps
            // commands in order.
            if (canSend && queueEmpty)
            {
                if (TrySendData(data))
                {
                    _bytesSent += data.Length;
                    _lastSuccessfulSend = DateTime.Now;
                    Logger.LogDebug(this, $">>> Erfolgreich gesendet! (Total LocoNet-Bytes: {_bytesSent})", "SendRawData");
                }
                else
                {
                    // Markiere als getrennt
                    lock (_connectionLock)
                    {
                        _isConnected = false;
                    }
                    LogNotSentToLocoNet(data, "Fehler beim direkten Senden, Kommando wird in Queue eingereiht.");
                    QueueCommand(data);
                }
            }
            else
            {
                Logger.LogDebug(this, "WARNUNG: Kann nicht senden - Verbindung nicht bereit! Kommando wird in Queue eingereiht.", "SendRawData");
                LogNotSentToLocoNet(data, "Verbindung nicht bereit, Kommando wird in Queue eingereiht.");
                QueueCommand(data);
            }
        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits separated by spaces; for example {0x82,
        /// 0x7D} becomes "SEND 82 7D\r\n". True means the text was written and flushed; it does not
        /// wait for the interface's "SENT OK" line.
        /// </summary>
        private bool TrySendData(byte[] data)
        {
            try
            {
                // Konvertiere Bytes in Hex-String für das Interface
                string hexData = string.Join(" ", data.Select(b => $"{b:X2}"));
                string textCommand = $"SEND {hexData}\r\n";
                byte[] textBytes = System.Text.Encoding.ASCII.GetBytes(textCommand);
                
                Logger.LogDebug(this, $">>> SENDE {data.Length} Bytes als Text: {textCommand.Trim()}", "TrySendData");
                _networkStream?.Write(textBytes, 0, textBytes.Length);
                _networkStream?.Flush();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(this, $"FEHLER beim Senden: {ex.GetType().Name}: {ex.Message}");
                Logger.LogException(this, $"Zu sendende Daten waren: {ByteArrayToHex(data)}");
                lock (_connectionLock)
                {
                    Logger.LogException(this, $"Socket verbunden: {_tcpClient?.Client?.Connected ?? false}");
                    _isConnected = false;
                }
                return false;
            }
        }

        /// <summary>
        /// Stamps the entry with the current time, so the queue thread retries it no sooner than 5
        /// s later.
        /// </summary>
        private void QueueCommand(byte[] data)
        {
            lock (_queueLock)
            {
                _commandQueue.Enqueue(new QueuedCommand(data));
                Logger.LogDebug(this, $"Kommando in Queue eingereiht. Queue-Größe: {_commandQueue.Count}", "QueueCommand");
                Logger.LogDebug(this, $"Daten: {ByteArrayToHex(data)}", "QueueCommand");
            }
        }

        /// <summary>
        /// Handles at most one entry per 1 s tick and holds _queueLock during the network write. A
        /// failed entry is removed from the head and re-queued at the tail with a fresh timestamp.
        /// Example: with [A, B] both old, a failed A leaves [B, A], so A is retried after B and at
        /// least 5 s later.
        /// </summary>
        private void ProcessQueueLoop()
        {
            Logger.LogDebug(this, "Queue-Processing-Thread gestartet", "ProcessQueueLoop");
            
            while (_isRunning)
            {
                try
                {
                    lock (_queueLock)
                    {
                        if (_commandQueue.Count > 0)
                        {
                            var queuedCommand = _commandQueue.Peek();
                            var age = DateTime.Now - queuedCommand.QueuedAt;

                            // When the head is younger than 5 s the tick does nothing. Entries
                            // enter in time order, so those behind it are no older.
                            if (age.TotalSeconds >= RETRY_DELAY_SECONDS)
                            {
                                _commandQueue.Dequeue();
                                Logger.LogDebug(this, $"Versuche Kommando aus Queue erneut zu senden nach {age.TotalSeconds:F1} Sekunden", "ProcessQueueLoop");
                                Logger.LogDebug(this, $"Daten: {ByteArrayToHex(queuedCommand.Data)}", "ProcessQueueLoop");

                                // Wenn Verbindung wieder da, versuche zu senden
                                bool canSend;
                                lock (_connectionLock)
                                {
                                    canSend = _isConnected && _networkStream != null && _tcpClient != null && _tcpClient.Connected;
                                }
                                
                                if (canSend)
                                {
                                    if (TrySendData(queuedCommand.Data))
                                    {
                                        _bytesSent += queuedCommand.Data.Length;
                                        _lastSuccessfulSend = DateTime.Now;
                                        Logger.LogDebug(this, $"Erfolgreich aus Queue gesendet! (Total: {_bytesSent})", "ProcessQueueLoop");
                                    }
                                    else
                                    {
                                        // Fehler beim Senden - wird erneut versucht
                                        LogNotSentToLocoNet(queuedCommand.Data, "Fehler beim Senden aus Queue, wird erneut eingereiht.");
                                        _commandQueue.Enqueue(new QueuedCommand(queuedCommand.Data));
                                        Logger.LogDebug(this, "Senden fehlgeschlagen, erneut in Queue eingereiht", "ProcessQueueLoop");
                                    }
                                }
                                else
                                {
                                    // Noch keine Verbindung - erneut einreihen
                                    LogNotSentToLocoNet(queuedCommand.Data, "Verbindung nicht bereit beim Queue-Versand, wird erneut eingereiht.");
                                    _commandQueue.Enqueue(new QueuedCommand(queuedCommand.Data));
                                    Logger.LogDebug(this, "Verbindung nicht bereit, erneut in Queue eingereiht", "ProcessQueueLoop");
                                }
                            }
                        }
                    }

                    Thread.Sleep(KEEPALIVE_INTERVAL_MS);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, $"FEHLER in Queue-Processing-Thread: {ex.GetType().Name}: {ex.Message}");
                }
            }
            
            Logger.LogDebug(this, "Queue-Processing-Thread beendet", "ProcessQueueLoop");
        }

        /// <summary>
        /// Polls DataAvailable every 10 ms instead of blocking in Read, so a cleared _isConnected
        /// is noticed. The loop ends on disconnect, on a 0-byte read or on an exception, and the
        /// last two mark the link down for the reconnect loop.
        /// </summary>
        private void ReceiveLoop()
        {
            byte[] buffer = new byte[1024];

            Logger.LogDebug(this, "Receive-Thread gestartet", "ReceiveLoop");
            Logger.LogDebug(this, "*** Receive-Thread läuft, warte auf Daten...", "ReceiveLoop");
            
            while (_isRunning && _networkStream != null)
            {
                try
                {
                    bool shouldContinue;
                    lock (_connectionLock)
                    {
                        shouldContinue = _isConnected && 
                                        _tcpClient != null && 
                                        _tcpClient.Connected;
                    }
                    
                    if (!shouldContinue)
                    {
                        Logger.LogDebug(this, "Verbindung verloren im Receive-Thread", "ReceiveLoop");
                        break;
                    }

                    if (_networkStream.DataAvailable)
                    {
                        Logger.LogDebug(this, "*** DataAvailable = true, lese Daten...", "ReceiveLoop");
                        // Reads at most 1024 bytes; a chunk can end in the middle of a line, which
                        // is why the text goes through _textBuffer.
                        int bytesRead = _networkStream.Read(buffer, 0, buffer.Length);
                        Logger.LogDebug(this, $"*** Gelesen: {bytesRead} Bytes vom Netzwerk", "ReceiveLoop");

                        if (bytesRead > 0)
                        {
                            // LocoNet over TCP basiert in der Regel auf dem LbServer-Protokoll,
                            // das textzeilenbasiert ist (z.B. "RECEIVE 82 7F" und "SEND 82 7E").
                            var rawText = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                            _textBuffer.Append(rawText);
                            Logger.LogDebug(this, $"<<< RAW EMPFANGEN: {rawText.Replace("\r", "\\r").Replace("\n", "\\n")}", "ReceiveLoop");
                            Logger.LogDebug(this, $"*** Textbuffer hat jetzt {_textBuffer.Length} Zeichen", "ReceiveLoop");
                            ProcessTextBuffer();
                        }
                        else if (bytesRead == 0)
                        {
                            // 0 Bytes = Verbindung wurde vom Server geschlossen
                            Logger.LogDebug(this, $"0 Bytes empfangen - Verbindung geschlossen", "ReceiveLoop");
                            lock (_connectionLock)
                            {
                                _isConnected = false;
                            }
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, $"FEHLER beim Empfangen: {ex.GetType().Name}: {ex.Message}");
                    lock (_connectionLock)
                    {
                        _isConnected = false;
                    }
                    break;
                }
            }
            
            Logger.LogDebug(this, "Receive-Thread beendet", "ReceiveLoop");
        }

        /// <summary>
        /// Cuts complete lines at '\n', strips a trailing '\r', skips blank lines and keeps the
        /// unfinished tail for the next read. Example: "RECEIVE 82 7F\r\nRECE" handles "RECEIVE 82
        /// 7F" and leaves "RECE" in the buffer.
        /// </summary>
        private void ProcessTextBuffer()
        {
            string text = _textBuffer.ToString();
            int newlineIndex;
            while ((newlineIndex = text.IndexOf('\n')) != -1)
            {
                // \r\n oder nur \n als Zeilenabschluss
                string line = text.Substring(0, newlineIndex).TrimEnd('\r', '\n');
                text = text.Substring(newlineIndex + 1);
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                ProcessTextLine(line);
            }

            _textBuffer.Clear();
            _textBuffer.Append(text);
        }

        /// <summary>
        /// Only RECEIVE lines reach the protocol layer; SEND echoes, "SENT OK" and any other line
        /// are just logged. Prefixes are matched without regard to case.
        /// </summary>
        private void ProcessTextLine(string line)
        {
            Logger.LogDebug(this, $"*** ZEILE EMPFANGEN: '{line}'", "ProcessTextLine");
            Logger.LogDebug(this, $"<<< Verarbeite Zeile: {line}", "ProcessTextLine");

            if (line.StartsWith("RECEIVE ", StringComparison.OrdinalIgnoreCase))
            {
                // Beispiel: "RECEIVE 82 7F"
                var hexPart = line.Substring("RECEIVE ".Length).Trim();
                Logger.LogDebug(this, $"*** HEX-TEIL: '{hexPart}'", "ProcessTextLine");
                try
                {
                    // Splits on spaces and parses each token as base 16, so "82 7F" becomes {0x82,
                    // 0x7F}. One bad token throws, and the whole line is dropped by the catch
                    // below.
                    var bytes = hexPart
                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(hex => Convert.ToByte(hex, 16))
                        .ToArray();

                    _bytesReceived += bytes.Length;
                    Logger.LogDebug(this, $"*** KONVERTIERT ZU BYTES: {ByteArrayToHex(bytes)}", "ProcessTextLine");
                    Logger.LogDebug(this, $"<<< EMPFANGEN {bytes.Length} LocoNet-Bytes: {ByteArrayToHex(bytes)}", "ProcessTextLine");
                    Logger.LogDebug(this, $"<<< Total empfangen: {_bytesReceived} LocoNet-Bytes", "ProcessTextLine");
                    ProcessReceivedData(bytes);
                }
                catch (Exception ex)
                {
                    Logger.LogException(this, $"FEHLER beim Parsen der Hex-Daten: {ex.Message}");
                    Logger.LogException(this, $"Zeile war: {line}");
                }
            }
            else if (line.StartsWith("SEND ", StringComparison.OrdinalIgnoreCase))
            {
                // Echo des gesendeten Befehls – optional loggen
                Logger.LogDebug(this, $"*** SEND ECHO", "ProcessTextLine");
                Logger.LogDebug(this, $"<<< Echo vom Interface: {line}", "ProcessTextLine");
            }
            else if (line.Equals("SENT OK", StringComparison.OrdinalIgnoreCase))
            {
                // Interface bestätigt, dass Daten ins LocoNet gesendet wurden
                Logger.LogDebug(this, $"*** SENT OK - Bestätigung vom Server", "ProcessTextLine");
            }
            else
            {
                // Alles andere (Infos, Fehler etc.) nur loggen
                Logger.LogDebug(this, $"*** UNBEKANNTER ZEILENTYP: '{line}'", "ProcessTextLine");
                Logger.LogDebug(this, $"<<< Unbekannte Zeile vom Interface: {line}", "ProcessTextLine");
            }
        }

        /// <summary>
        /// Returns "[LEER]" for null or empty input and otherwise space-separated uppercase hex.
        /// </summary>
        private string ByteArrayToHex(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return "[LEER]";
            return string.Join(" ", bytes.Select(b => $"{b:X2}"));
        }

        /// <summary>
        /// Writes a snapshot of the connection state, threads, queue and byte counters to the debug
        /// log; it returns nothing.
        /// </summary>
        public void GetConnectionStats()
        {
            Logger.LogDebug(this, "=== LocoNetTCP Verbindungsstatistik ===", "GetConnectionStats");
            lock (_connectionLock)
            {
                Logger.LogDebug(this, $"Verbindungsstatus: {(_isConnected ? "Verbunden" : "Getrennt")}", "GetConnectionStats");
                Logger.LogDebug(this, $"TcpClient verbunden: {_tcpClient?.Connected ?? false}", "GetConnectionStats");
                Logger.LogDebug(this, $"NetworkStream aktiv: {_networkStream != null}", "GetConnectionStats");
            }
            Logger.LogDebug(this, $"Receive-Thread läuft: {_receiveThread?.IsAlive ?? false}", "GetConnectionStats");
            Logger.LogDebug(this, $"Queue-Thread läuft: {_queueThread?.IsAlive ?? false}", "GetConnectionStats");
            Logger.LogDebug(this, $"Reconnect-Thread läuft: {_reconnectThread?.IsAlive ?? false}", "GetConnectionStats");
            lock (_queueLock)
            {
                Logger.LogDebug(this, $"Kommandos in Queue: {_commandQueue.Count}", "GetConnectionStats");
            }
            Logger.LogDebug(this, $"Gesendete LocoNet-Bytes: {_bytesSent}", "GetConnectionStats");
            Logger.LogDebug(this, $"Empfangene LocoNet-Bytes: {_bytesReceived}", "GetConnectionStats");
            Logger.LogDebug(this, $"Letzter erfolgreicher Send: {_lastSuccessfulSend:HH:mm:ss}", "GetConnectionStats");
            
            if (_tcpClient?.Client != null)
            {
                try
                {
                    Logger.LogDebug(this, $"Socket verbunden: {_tcpClient.Client.Connected}", "GetConnectionStats");
                    Logger.LogDebug(this, $"LocalEndPoint: {_tcpClient.Client.LocalEndPoint}", "GetConnectionStats");
                    Logger.LogDebug(this, $"RemoteEndPoint: {_tcpClient.Client.RemoteEndPoint}", "GetConnectionStats");
                }
                catch (Exception ex)
                {
                    Logger.LogDebug(this, $"Socket-Info nicht verfügbar: {ex.Message}", "GetConnectionStats");
                }
            }
            Logger.AddSeparator(this, "GetConnectionStats");
        }

        /// <summary>
        /// Clears both flags, then waits at most 1 s for each thread. A thread still blocked, for
        /// example in the 3 s reconnect sleep or a connect Wait(), can outlive this call; all three
        /// are background threads, so they do not keep the process alive.
        /// </summary>
        public override void Dispose()
        {
            Logger.LogDebug(this, "Dispose() aufgerufen", "Dispose");
            base.Dispose();
            _isRunning = false;
            _shouldReconnect = false;
            
            // Warte auf Threads
            if (_reconnectThread != null && _reconnectThread.IsAlive)
            {
                Logger.LogDebug(this, "Warte auf Reconnect-Thread...", "Dispose");
                _reconnectThread.Join(KEEPALIVE_INTERVAL_MS);
            }
            
            if (_queueThread != null && _queueThread.IsAlive)
            {
                Logger.LogDebug(this, "Warte auf Queue-Thread...", "Dispose");
                _queueThread.Join(KEEPALIVE_INTERVAL_MS);
            }
            
            if (_receiveThread != null && _receiveThread.IsAlive)
            {
                Logger.LogDebug(this, "Warte auf Receive-Thread...", "Dispose");
                _receiveThread.Join(KEEPALIVE_INTERVAL_MS);
            }
            
            // Runs after the joins so that loops which ended in time see the flags first rather
            // than a failure.
            CloseConnection();
            Logger.LogDebug(this, $"rVerbindung geschlossen (Gesendet: {_bytesSent} Bytes, Empfangen: {_bytesReceived} Bytes)", "Dispose");
        }

        /// <summary>
        /// Pairs a command's byte array with the time it was queued; the queue thread uses that
        /// time for the 5 s retry delay.
        /// </summary>
        private class QueuedCommand
        {
            public byte[] Data { get; set; }
            public DateTime QueuedAt { get; set; }

            public QueuedCommand(byte[] data)
            {
                Data = data;
                QueuedAt = DateTime.Now;
            }
        }
    }
}
