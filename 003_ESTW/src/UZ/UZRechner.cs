/*
 * Runs a TCP server on port 5000 for one shared instance and turns each client's byte stream into
 * newline-terminated UTF-8 commands. Each command is sent to a handler chosen by its shape: a "ZN
 * " prefix, or a comma, hyphen, dot or '#' in the text. Handlers answer the sender with "VQ " plus
 * the command when it is accepted, or with "VQ Abgewiesen" when it is refused. Signal and route
 * jobs go to an input queue instead of being run in place. Internal '#' messages update the
 * occupancy records and register monitoring streams in the receiver collection, which the managers
 * use for broadcasts. _belegeCount is shared by all clients and records the order in which tracks
 * become occupied.
 */
using ESTW.Tool;
using ESTW.UZ.Bedienauftrag;
using ESTW.UZ.Controller;
using ESTW.UZ.Stellauftrag;
using Shared.Database;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ESTW.UZ
{
    // ------------------------------------------------------------
    // Server
    // ------------------------------------------------------------
    public sealed class UZRechner : IDisposable
    {
        /// <summary>
        /// IPAddress.Any makes the listener accept connections on every local IPv4 interface.
        /// </summary>
        private readonly IPAddress _ip = IPAddress.Any;
        private readonly int _port;

        /// <summary>
        /// The listener, token source and run task are non-null only between Start and the end of
        /// StopAsync.
        /// </summary>
        private TcpListener? _listener;
        private CancellationTokenSource? _cts;
        /// <summary>
        /// A non-null _runTask marks the server as running, and both Start and StopAsync test it.
        /// </summary>
        private Task? _runTask;

        /// <summary>
        /// Monitoring clients are added here by BPHELO. The handlers pass this collection to the
        /// managers so that state changes reach every registered stream.
        /// </summary>
        private readonly ReceiverCollection _receiverCollection = new();
        /// <summary>
        /// Signal lock/unlock jobs from HandleEinzelbedienung and route jobs from HandleFahrstrasse
        /// are enqueued here rather than executed on the client's read path.
        /// </summary>
        private readonly EingabeWarteschlange<StellauftragFahrstrasse> _eingabeWorker;
        public readonly StellauftragProcessor StellauftragProcessor;

        /// <summary>
        /// The manager GetInstance calls run before the queue and processor are built, so those
        /// singletons already exist when the first command arrives.
        /// </summary>
        private UZRechner(int port = 5000)
        {
            _port = port;
            FeldElementeManager.GetInstance();
            FahrstrassenManager.GetInstance();
            RangierstrassenManager.GetInstance();
            BÜController.GetInstance();

            _eingabeWorker = new EingabeWarteschlange<StellauftragFahrstrasse>(this);
            StellauftragProcessor = new StellauftragProcessor(this);
        }

        /// <summary>
        /// The instance is created on the first GetInstance call with port 5000, and every later
        /// call returns that same object.
        /// </summary>
        static UZRechner?_instance = null;
        public static UZRechner GetInstance()
        {
            if (_instance == null) _instance = new UZRechner(5000);
            return _instance;
        }

        /// <summary>
        /// All diagnostics go through this event. Each call site uses ?.Invoke, so having no
        /// subscriber is allowed.
        /// </summary>
        public event Action<string> Log;

        // Start ohne Rückgabe mit void
        public async void Start()
        {
            // Doppelstarts verhindern
            if (_runTask != null) return;

            // Start contains no await, so it runs to completion synchronously. If the port cannot
            // be bound, the exception comes from _listener.Start, before the loop task exists.
            _cts = new CancellationTokenSource();
            _listener = new TcpListener(_ip, _port);
            _listener.Start();
            Log?.Invoke($"Server gestartet auf {_ip}:{_port}");

            // The accept loop runs on the thread pool. _runTask is assigned last, so a repeated
            // Start is ignored only after this line has run.
            _runTask = Task.Run(() => AcceptLoopAsync(_cts.Token));
        }

        // Stoppt gezielt und wartet auf beendigung
        public async Task StopAsync()
        {
            // Calling StopAsync without a running server does nothing.
            if (_runTask == null) return;

            try
            {
                // The order matters: cancelling first lets the loops see the token, and stopping
                // the listener ends a pending accept. Awaiting the run task afterwards ensures the
                // accept loop has finished before the fields are cleared.
                _cts?.Cancel();     // Accept/Read abbrechen
                _listener?.Stop();  // Blockierendes Accept freigeben
                await _runTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // erwartetes Verhalten beim Shutdown
            }
            catch (ObjectDisposedException)
            {
                // bereits disposed - ignorieren
            }
            finally
            {
                // Resetting the fields in finally lets Start open a new listener and token later,
                // even if the await threw.
                _runTask = null;
                _listener = null;
                _cts?.Dispose();
                _cts = null;
                Log?.Invoke($"Server gestoppt");
            }
        }

        private async Task AcceptLoopAsync(CancellationToken ct)
        {
            // This guards against a loop started after the listener has been cleared.
            if (_listener == null) return;

            try
            {
                while (!ct.IsCancellationRequested)
                {
                    // When the token is cancelled or the listener is stopped, the accept throws.
                    // The catch blocks below treat both as a normal end.
                    TcpClient client = await _listener.AcceptTcpClientAsync(ct).ConfigureAwait(false);
                    // NoDelay turns off Nagle buffering, so short "VQ" replies are sent without
                    // waiting to be combined.
                    client.NoDelay = true;

                    // Each client runs on its own task, which is discarded rather than awaited, so
                    // the loop returns to accepting at once. Many clients are served at the same
                    // time.
                    _ = HandleClientAsync(client, ct);
                }
            }
            catch (OperationCanceledException)
            {
                // Normaler Abbruch (Shutdown)
            }
            catch (ObjectDisposedException)
            {
                // Listener bereits disposed
            }
        }

        private async Task HandleClientAsync(TcpClient client, CancellationToken ct)
        {
            // Disposing the client closes its stream when the read loop ends for any reason.
            using (client)
            {
                byte[] buffer = new byte[4096];
                // A command or character cut by a read is kept until the next read completes it.
                var decoder = Encoding.UTF8.GetDecoder();
                // The char buffer is sized with GetMaxCharCount for the whole byte buffer. This
                // leaves room for all characters one read can yield, including any bytes the
                // decoder held back from the previous read.
                char[] zeichen = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                // rest carries the text after the last newline into the next read, where it is
                // prefixed to the new text.
                string rest = "";
                var stream = client.GetStream();
                Log?.Invoke("Client verbunden");

                while (!ct.IsCancellationRequested)
                {

                    int bytesRead = 0;
                    try
                    {
                        bytesRead = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false);
                        // ReadAsync returns 0 only when the peer has closed its side, which ends
                        // this client's loop.
                        if (bytesRead == 0) break; // Client hat Verbindung geschlossen
                    }
                    catch (OperationCanceledException)
                    {
                        break; // Server-Stop
                    }


                    // The decoder keeps an incomplete multi-byte sequence between calls. For
                    // example, if a read ends after the first byte of a two-byte 'ü', no character
                    // is produced until the next read supplies the second byte.
                    string message = rest + new string(zeichen, 0, decoder.GetChars(buffer, 0, bytesRead, zeichen, 0));


                    // Split always leaves the text after the final newline as the last element,
                    // which is empty when the data ended with "\n". For example, with rest "" and
                    // incoming "SS,A1\nZN 1", "SS,A1" is handled now and rest becomes "ZN 1".
                    string[] nachrichten = message.Split("\n");
                    rest = nachrichten[^1];

                    foreach (var nachricht in nachrichten[..^1])
                    {
                        // Consecutive newlines produce empty entries, which are skipped without
                        // sending a reply.
                        if (nachricht == "") continue;

                        Log?.Invoke("Empfangen: " + nachricht);
                        ParseMessage(stream, nachricht);
                    }
                }
                Log?.Invoke("Client getrennt");
            }
        }

        public void Dispose()
        {
            // StopAsync is started but its task is not awaited, so the listener may still be
            // stopping when Dispose returns.
            StopAsync();
        }

        /// <summary>
        /// This gives callers the same collection that BPHELO adds to, so their sends reach every
        /// registered monitoring stream.
        /// </summary>
        public ReceiverCollection GetReceiverCollection()
        {
            return _receiverCollection;
        }

        public void SendToAll(String message)
        {
            _receiverCollection.Send(message);
        }

        /// <summary>
        /// The tests run in order and the first match wins. "ZN 12,A ZNE" goes to HandleZugnummer
        /// despite its comma. A '#' message reaches HandleInternal only if it contains no ',', '-'
        /// or '.'.
        /// </summary>
        private void ParseMessage(NetworkStream senderStream, String message)
        {
            if (message.StartsWith("ZN "))
            {
                Log?.Invoke("HandleZugnummer: " + message);
                HandleZugnummer(senderStream, message);
            }
            else if (message.IndexOf(",") >= 0)
            {
                Log?.Invoke("HandleEinzelbedienung: " + message);
                HandleEinzelbedienung(senderStream, message);
            }
            else if (message.IndexOf("-") >= 0)
            {
                Log?.Invoke("HandleRangierstrasse: " + message);
                HandleRangierstrasse(senderStream, message);
            }
            else if (message.IndexOf(".") >= 0)
            {
                Log?.Invoke("HandleFahrstrasse: " + message);
                HandleFahrstrasse(senderStream, message);
            }
            else if (message.IndexOf("#") >= 0)
            {
                Log?.Invoke("HandleInternal: " + message);
                HandleInternal(senderStream, message);
            }

            else
            {
                // Text that matches none of the patterns gets the plain rejection.
                SendAbgewiesen(senderStream, message);
            }

        }
        /// <summary>
        /// This rejection does not echo the command back to the client; the command text goes only
        /// to the log.
        /// </summary>
        private void SendAbgewiesen(NetworkStream senderStream, String message)
        {
            Log?.Invoke("Abgewiesen: " + message);
            SendMessage(senderStream, "VQ Abgewiesen");
        }


        /// <summary>
        /// Unlike SendAbgewiesen, this version appends the refused text to the reply so the
        /// receiver can tell which command failed.
        /// </summary>
        public void SendAbgewiesenMessage(NetworkStream senderStream, String message)
        {
            Log?.Invoke("Abgewiesen: " + message);
            SendMessage(senderStream, "VQ Abgewiesen " + message);
        }

        public void SendMessage(NetworkStream senderStream, String message)
        {
            // The appended "\n" is the delimiter the reading side splits on. The write task is not
            // awaited, so this method returns before the bytes are sent.
            senderStream.WriteAsync(Encoding.UTF8.GetBytes(message + "\n"), CancellationToken.None);
        }

        private void HandleEinzelbedienung(NetworkStream senderStream, String message)
        {
            // The command is split at the first comma: "SS,A1" gives command "SS" and feldName
            // "A1". Any later commas stay inside feldName.
            String command = message.Substring(0, message.IndexOf(","));
            String feldName = message.Substring(message.IndexOf(",") + 1);


            bool erfolg = false;
            switch (command)
            {
                // For SS and SE, success means the job was queued, not that the signal has already
                // been locked or unlocked.
                case "SS":
                    _eingabeWorker.Enqueue(new StellauftragEinzelhandlung(senderStream, message, message, new SignalSperren(FeldElementeManager.GetInstance().GetFeldelement(feldName), message)));
                    erfolg = true;
                    break;
                case "SE":
                    _eingabeWorker.Enqueue(new StellauftragEinzelhandlung(senderStream, message, message, new SignalEntsperren(FeldElementeManager.GetInstance().GetFeldelement(feldName), message)));
                    erfolg = true;
                    break;
                // UDE takes its result straight from BÜController. An unknown command leaves
                // erfolg false, and the command is refused.
                case "UDE":
                    erfolg = BÜController.GetInstance().DauerEinschalten(feldName);
                    break;
            }
            if (erfolg)
            {
                SendMessage(senderStream, "VQ " + message);
                return;
            }
            SendAbgewiesen(senderStream, message);
        }

        private void HandleZugnummer(NetworkStream senderStream, String message)
        {
            // The expected form is "ZN <a>,<b> <op>". For example, "ZN 123,G4 ZNE" splits into
            // ["ZN","123,G4","ZNE"] and then into "123" and "G4". ZNL passes the middle part to
            // ZugnummerLoeschen without splitting it on the comma.
            string[] nachricht = message.Split(" ");
            bool erfolg = false;

            if (nachricht.Length == 3 && nachricht[2] == "ZNE")
            {
                nachricht = nachricht[1].Split(",");
                if (ZugnummernMeldeAnlage.GetInstance().ZugnummerSetzen(GetReceiverCollection(), nachricht[0], nachricht[1]))
                {
                    erfolg = true;
                }
            }
            else if (nachricht.Length == 3 && nachricht[2] == "ZNU")
            {
                nachricht = nachricht[1].Split(",");
                if (ZugnummernMeldeAnlage.GetInstance().ZugnummerErsetzen(GetReceiverCollection(), nachricht[0], nachricht[1]))
                {
                    erfolg = true;
                }
            }
            else if (nachricht.Length == 3 && nachricht[2] == "ZNL")
            {
                if (ZugnummernMeldeAnlage.GetInstance().ZugnummerLoeschen(GetReceiverCollection(), nachricht[1]))
                {
                    erfolg = true;
                }
            }
            // Any other part count or operation suffix leaves erfolg false and produces a
            // rejection.
            if (erfolg)
            {
                SendMessage(senderStream, "VQ " + message);
                return;
            }
            SendAbgewiesen(senderStream, message);
        }

        /// <summary>
        /// The text before the first '#' selects the action, and the next part is usually an
        /// element name. Every known keyword ends in the "VQ" echo, including BELEGT and FREI cases
        /// that stop early or catch an exception. Because of the await below, the BELEGT reply is
        /// sent only after IsLastGleis completes.
        /// </summary>
        private async void HandleInternal(NetworkStream senderStream, String message)
        {
            string[] nachricht = message.Split('#');

            switch (nachricht[0])
            {
                case "BELEGT":
                    try
                    {
                        Record? feldElementZustand = FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]);
                        if (feldElementZustand == null)
                        {
                            Debug.WriteLine("Gleis " + nachricht[1] + "nicht gefunden!");
                            break;
                        }

                        // A track that already reads Belegt is left untouched, so a repeated
                        // BELEGT changes nothing but is still acknowledged.
                        if (feldElementZustand?.GetNumberValue("FahrtrasseZustand", 0) == (int)ESTW.Bedienplatz.Element.Status.GleisStatus.Belegt)
                        {
                            break;
                        }

                        Debug.WriteLine("Gleis: " + feldElementZustand?.GetTextValue("Name", "") + " Zustand: " + feldElementZustand?.GetNumberValue("FahrtrasseZustand", 0).ToString());
                        FahrstrassenManager.GetInstance().SetFahrstrasseZustand(nachricht[1], ESTW.Bedienplatz.Element.Status.GleisStatus.Belegt);
                        // Each new occupancy gets the current counter value, and then the counter
                        // is incremented. Tracks occupied one after another get 0, 1, 2 and so on
                        // across all clients, and FREI compares these stamps.
                        FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.SetValue("Belegung", _belegeCount++);



                        // The same record is checked again after SetFahrstrasseZustand. The
                        // neighbour marking below runs only if the record now reads Belegt.
                        if (feldElementZustand?.GetNumberValue("FahrtrasseZustand", 0) == (int)ESTW.Bedienplatz.Element.Status.GleisStatus.Belegt)
                        {
                            Debug.WriteLine("Gleis " + nachricht[1] + "  Davor: " + FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]).GetTextValue("ElementDavor", "") + " Danach: " + FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]).GetTextValue("ElementDanach", ""));
                            // If the preceding element is also occupied, both sides record it: the
                            // predecessor gets ElementDanachAuchBelegt and this track gets
                            // ElementDavorAuchBelegt. FREI requires these flags before it frees a
                            // track.
                            if (FeldElementeManager.GetInstance().GetFeldelementZustand(FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDavor", ""))?.GetNumberValue("FahrtrasseZustand", 0) == (int)ESTW.Bedienplatz.Element.Status.GleisStatus.Belegt)
                            {
                                Debug.WriteLine("Gleis " + FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDavor", "") + " auch belegt wenn " + nachricht[1] + " belegt war!");
                                FeldElementeManager.GetInstance().GetFeldelementZustand(FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDavor", ""))?.SetValue("ElementDanachAuchBelegt", true);
                                FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.SetValue("ElementDavorAuchBelegt", true);
                            }
                            // This mirrors the check above for the following element, setting
                            // ElementDavorAuchBelegt on it and ElementDanachAuchBelegt on this
                            // track.
                            if (FeldElementeManager.GetInstance().GetFeldelementZustand(FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDanach", ""))?.GetNumberValue("FahrtrasseZustand", 0) == (int)ESTW.Bedienplatz.Element.Status.GleisStatus.Belegt)
                            {
                                Debug.WriteLine("Gleis " + FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDanach", "") + " auch belegt wenn " + nachricht[1] + " belegt war!");
                                FeldElementeManager.GetInstance().GetFeldelementZustand(FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("ElementDanach", ""))?.SetValue("ElementDavorAuchBelegt", true);
                                FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.SetValue("ElementDanachAuchBelegt", true);
                            }
                        }




                        // The release is scheduled only when this track is the last one of its
                        // route, the target signal shows Halt, and a Dweg record exists under the
                        // signal's DwegZielSignal name.
                        if (await FahrstrassenManager.GetInstance().IsLastGleis(feldElementZustand?.GetTextValue("StartSignal", ""), feldElementZustand?.GetTextValue("ZielSignal", ""), nachricht[1]))
                        {
                            Record? zielSignal = FeldElementeManager.GetInstance().GetFeldelementZustand(feldElementZustand?.GetTextValue("ZielSignal", ""));
                            if (zielSignal?.GetNumberValue("HauptSignalbild", (int)ESTW.Bedienplatz.Element.Status.SignalStatus.Halt) == (int)ESTW.Bedienplatz.Element.Status.SignalStatus.Halt && FeldElementeManager.GetInstance().GetDWeg(zielSignal.GetTextValue("DwegZielSignal", "")) != null)
                            {
                                void auflösen(object? state)
                                {
                                    // Dwegauflösung
                                    FahrstrassenController.DwegAuflösen(zielSignal);
                                }
                                // The release time is in seconds and converted to milliseconds,
                                // with 1 given as the fallback. For example, an Aufloesezeit of 30
                                // gives 30000 ms. The (int) cast drops any fractional
                                // milliseconds.
                                double time = FeldElementeManager.GetInstance().GetDWeg(zielSignal?.GetTextValue("DwegZielSignal", "")).GetNumberValue("Aufloesezeit", 1) * 1000;
                                // Task.Delay's timer is held until it fires; an unreferenced Timer could be collected first.
                                _ = Task.Delay((int)time).ContinueWith(_ => auflösen(null));
                            }
                        }
                        // A track may name a signal under SignalAuflösen. Occupying the track sets
                        // that signal to Halt once, and the entry is then removed so later
                        // occupancies do not repeat it.
                        if (FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]) != null)
                        {
                            if (FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("SignalAuflösen", "") != "")
                            {
                                Debug.WriteLine("Das StartSignal (" + FeldElementeManager.GetInstance().GetFeldelementZustand(feldElementZustand.GetTextValue("SignalAuflösen", "")).GetTextValue("Name", "") + ") wird aufgelöst!");

                                Record? auflösenSignalZustand = FeldElementeManager.GetInstance().GetFeldelementZustand(feldElementZustand.GetTextValue("SignalAuflösen", ""));

                                // If the released signal is this route's start signal, the train
                                // number is passed from the route that ended at that signal on to
                                // this route's target signal.
                                if (auflösenSignalZustand.GetTextValue("Name", "") == feldElementZustand.GetTextValue("StartSignal", ""))
                                {
                                    Debug.WriteLine("Das StartSignal war Zielsignal für die Fahrstrasse: " + auflösenSignalZustand.GetTextValue("StartSignal", "") + " . " + auflösenSignalZustand.GetTextValue("Name", ""));
                                    ZugnummernMeldeAnlage.GetInstance().ZugnummerWeiterreichenFahrstrasse(GetReceiverCollection(), auflösenSignalZustand.GetTextValue("StartSignal", ""), auflösenSignalZustand.GetTextValue("Name", ""), feldElementZustand.GetTextValue("ZielSignal", ""));
                                }
                                Debug.WriteLine("Auflösen von Signal " + FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("SignalAuflösen", ""));
                                SignalController.UpdateSignal(GetReceiverCollection(), FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1])?.GetTextValue("SignalAuflösen", ""), ESTW.Bedienplatz.Element.Status.SignalStatus.Halt);
                                // Both entries are removed after use: SignalAuflösen on the track
                                // and StartSignal on the released signal.
                                FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]).RemoveValue("SignalAuflösen");
                                auflösenSignalZustand.RemoveValue("StartSignal");
                            }
                        }

                        // BÜControler muss einschalten?
                        BÜController.GetInstance().CheckEinschalten(nachricht[1]);
                        feldElementZustand = null;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions go only to debug output. The break that follows still sends
                        // the "VQ" acknowledgement.
                        Debug.WriteLine(ex.Message + ex.StackTrace);
                    }

                    break;
                case "FREI":
                    try
                    {
                        Record? feldElementZustand = FeldElementeManager.GetInstance().GetFeldelementZustand(nachricht[1]);
                        if (feldElementZustand == null)
                        {
                            // An unknown track ends the FREI case but is still acknowledged.
                            break;
                        }

                        Debug.WriteLine(nachricht[1] + " Davor: " + feldElementZustand.GetTextValue("ElementDanachAuchBelegt", "") + " Danach: " + feldElementZustand.GetTextValue("ElementDavorAuchBelegt", ""));

                        // A track is freed only when both neighbour flags are set and the
                        // predecessor's Belegung stamp is lower than this track's. For example, a
                        // predecessor stamped 4 and this track stamped 7 give 4 < 7, so the track
                        // is freed. If the predecessor record is missing, the comparison with null
                        // is false and the track stays occupied.
                        if (feldElementZustand.GetBoolValue("ElementDanachAuchBelegt", false) && feldElementZustand.GetBoolValue("ElementDavorAuchBelegt", false))
                        {

                            Debug.WriteLine("Belege Reihenfolge: Davor: " + FeldElementeManager.GetInstance().GetFeldelementZustand(feldElementZustand?.GetTextValue("ElementDavor", ""))?.GetTextValue("Belegung", "") + " Ich: " + feldElementZustand?.GetTextValue("Belegung", ""));
                            if (FeldElementeManager.GetInstance().GetFeldelementZustand(feldElementZustand?.GetTextValue("ElementDavor", ""))?.GetNumberValue("Belegung", 0) < feldElementZustand?.GetNumberValue("Belegung", 0))
                            {
                                FahrstrassenManager.GetInstance().SetFahrstrasseZustand(nachricht[1], ESTW.Bedienplatz.Element.Status.GleisStatus.Frei);
                                // If this track names an element in FlankenschutzAuflösen, that
                                // element's Flankenschutz is set to false and the change is
                                // published through the receiver collection.
                                if (feldElementZustand?.GetTextValue("FlankenschutzAuflösen", "") != "")
                                {
                                    Debug.WriteLine("Das Gleis " + feldElementZustand?.GetTextValue("Element", "") + " löst den Flankenschutz für " + feldElementZustand?.GetTextValue("FlankenschutzAuflösen", "") + " auf");
                                    FeldElementeManager.GetInstance().UpdateFeldelementZustand(GetReceiverCollection(), feldElementZustand.GetTextValue("FlankenschutzAuflösen", ""), "Flankenschutz", false);
                                }
                            }
                        }

                        // Übergangsgleis?
                        else if (FeldElementeManager.GetInstance().GetFeldelement(nachricht[1]) is ESTW.Bedienplatz.Element.Lupe.Gleis.UebergangsGleis)
                        {
                            // A transition track needs only one of the two neighbour flags to be
                            // freed, and it does not check the Belegung order.
                            if (feldElementZustand.GetBoolValue("ElementDanachAuchBelegt", false) || feldElementZustand.GetBoolValue("ElementDavorAuchBelegt", false))
                            {
                                FahrstrassenManager.GetInstance().SetFahrstrasseZustand(nachricht[1], ESTW.Bedienplatz.Element.Status.GleisStatus.Frei);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message + ex.StackTrace);
                    }

                    break;

                // Für Überwachungen Prüfen ob Verbindung hergestellt
                case "BPHELO":
                    // The sending stream is added to the receiver collection, so it receives the
                    // updates sent through that collection from then on.
                    _receiverCollection.AddReceiver(senderStream);
                    break;
                // Zuordnen zu BÜ (Initial)
                case "BÜHELO":
                    // This ties the sending stream to the crossing named in the second field.
                    BÜController.GetInstance().RegisterBÜ(senderStream, nachricht[1]);
                    break;
                case "BÜEINGESCHALTET":
                    // The third field is compared case-insensitively with "true".
                    // "BÜEINGESCHALTET#B1#True" gives Ein, while a missing third field gives ""
                    // and therefore Aus.
                    BÜController.GetInstance().SetStatus(nachricht[1], (nachricht.ElementAtOrDefault(2) ?? "").ToLower() == "true" ? ESTW.Bedienplatz.Element.Status.BÜStatus.Ein : ESTW.Bedienplatz.Element.Status.BÜStatus.Aus);
                    break;
                case "BÜGESICHERT":
                    BÜController.GetInstance().SetGesichert(nachricht[1]);
                    break;
                case "RESET":
                    FeldElementeManager.GetInstance().ResetZustaende();
                    break;
                case "LOADSTATE":
                    // The state dump is sent only to the requesting client, by wrapping its stream
                    // in a separate ReceiverCollection.
                    FeldElementeManager.GetInstance().SendZustaende(new ReceiverCollection(senderStream));
                    break;
                default:
                    // An unknown keyword returns after the rejection, which skips the "VQ" echo
                    // below.
                    SendAbgewiesen(senderStream, message);
                    return;
            }
            SendMessage(senderStream, "VQ " + message);
        }


        private void HandleRangierstrasse(NetworkStream senderStream, String message)
        {
            // Every shunting-route request is refused.
            SendAbgewiesen(senderStream, message);
        }

        /// <summary>
        /// There is one counter per server instance, shared by all client tasks. It only grows, and
        /// only BELEGT advances it.
        /// </summary>
        private int _belegeCount = 0;
        private void HandleFahrstrasse(NetworkStream senderStream, String message)
        {
            // "A1.B2" gives start "A1" and target "B2", and anything after a second dot is
            // ignored. If GetStrasse finds no route, the request is refused.
            String[] nachricht = message.Split('.');


            List<Record>? fahrstrasse = FahrstrassenManager.GetInstance().GetStrasse(nachricht[0], nachricht[1]);

            bool erfolg = false;
            if (fahrstrasse != null)
            {
                Log?.Invoke("Fahrstrasse gefunden");

                List<BedienauftragInterface> bedienauftrag = new List<BedienauftragInterface>();

                // One job is built per route record. The type tests run in a fixed order (switch,
                // level crossing, track, signal), so an element matching several of them gets the
                // first matching job. Records of any other type are logged and skipped, and the
                // route is still queued without them.
                foreach (var r in fahrstrasse)
                {
                    Log?.Invoke(r.Id + ": " + r.GetTextValue("Element", ""));
                    ESTW.Bedienplatz.Element.AbstractElement? element = FeldElementeManager.GetInstance().GetFeldelement(r.GetTextValue("Element", ""));

                    if (element is ESTW.Bedienplatz.Element.Lupe.Gleis.WeicheInterface weiche)
                    {
                        Debug.WriteLine("WeicheStellen ( " + element.GetElementName(false) + " , " + r.GetTextValue("Umgestellt", "") + " , " + r.GetTextValue("Flankenschutz", "") + " )");

                        // The Umgestellt and Flankenschutz record values default to false when
                        // absent.
                        bedienauftrag.Add(new WeicheStellen(r, element, r.GetBoolValue("Umgestellt", false), r.GetBoolValue("Flankenschutz", false)));
                    }
                    else if (element is ESTW.Bedienplatz.Element.Lupe.Misc.Bahnübergang bahnÜbergang)
                    {
                        bedienauftrag.Add(new BüBelegen(r, element));
                    }
                    else if (element is ESTW.Bedienplatz.Element.Lupe.Gleis.GleisInterface gleis)
                    {
                        bedienauftrag.Add(new GleisBelegen(r, element));
                    }
                    else if (element is ESTW.Bedienplatz.Element.Lupe.Signal.SignalInterface signal)
                    {
                        bedienauftrag.Add(new Signalstellen(r, element));
                    }
                    else
                    {
                        Log?.Invoke("Unknown (" + r.Id + "): " + r.GetTextValue("Element", "") + " : " + element?.GetType().FullName);
                    }
                }

                // The target signal is looked up separately through GetZielSignal, and the whole
                // message is passed twice. erfolg means only that the job was queued, and the "VQ"
                // reply is sent as soon as Enqueue returns.
                _eingabeWorker.Enqueue(new StellauftragFahrstrasse(senderStream, message, nachricht[0], FahrstrassenManager.GetInstance().GetZielSignal(nachricht[0], nachricht[1]), nachricht[1], message, bedienauftrag));
                erfolg = true;
            }
            else
            {
                Log?.Invoke("Fahrstrasse nicht gefunden");
            }

            if (erfolg)
            {
                SendMessage(senderStream, "VQ " + message);
            }
            else
            {
                SendAbgewiesen(senderStream, message);
            }

        }
    }
}
