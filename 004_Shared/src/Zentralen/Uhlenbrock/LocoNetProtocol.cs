using Shared.Settings;
using Shared.Zentralen.Events;

namespace Shared.Zentralen.Uhlenbrock
{
    /// <summary>
    /// LocoNet messages for the Uhlenbrock stations: framing, checksum, slots, loco speed,
    /// direction and functions, turnouts, feedback to SensorenManager and CV programming (service
    /// track through the programmer slot 124, POM on the main track). The transports write the
    /// bytes (SendRawData) and hand in what they receive (ProcessReceivedData), in any pieces.
    /// </summary>
    public abstract class LocoNetProtocol : IDisposable
    {
        private readonly object _sync = new();
        private readonly List<byte> _rxBuffer = new();

        private readonly Dictionary<int, byte> _addressToSlot = new();
        private readonly Dictionary<int, TaskCompletionSource<byte>> _pendingSlotRequests = new();

        private readonly Dictionary<int, bool> _trainDirections = new();
        private readonly Dictionary<int, bool> _sensorStates = new();
        private readonly Dictionary<byte, byte[]> _slotData = new();
        private readonly HashSet<byte> _activatedSlots = new();

        public event EventHandler<PowerStateChangeArgs>? PowerStateChange;
        public event EventHandler<TrainDirectionChangeArgs>? TrainDirectionChange;
        public event EventHandler<TrainSpeedChangeArgs>? TrainSpeedChange;
        public event EventHandler<TrainFunctionChangeArgs>? TrainFunctionChange;
        public event EventHandler<TurnoutChangedArgs>? TurnoutChanged;
        // The events above are raised on the UI thread (EventHelper); the cab window listens.

        protected abstract void SendRawData(byte[] data);

        /// <summary>
        /// Bytes as received; a message may be split over several calls.
        /// </summary>
        protected void ProcessReceivedData(byte[] data)
        {
            lock (_sync)
            {
                _rxBuffer.AddRange(data);
                ParseRxBuffer();
            }
        }

        /// <summary>
        /// Switches track power off.
        /// </summary>
        public virtual void Dispose()
        {
            PowerOff();
        }

        public async Task SetTrainSpeed(int Adresse, int Speed)
        {
            byte slot = await ResolveSlotForAddressAsync(Adresse);
    
            // Slot 0 means the slot request timed out or was never answered. Nothing is sent.
            if (slot == 0)
            {
                Console.WriteLine($"[LocoNet] Fehler: Kein Slot für Lok {Adresse} erhalten");
                return;
            }

            // Slot data exists only after an E7 response for this slot, either from
            // LoadAllActiveSlots or from the OPC_LOCO_ADR reply.
            if (!_slotData.TryGetValue(slot, out var currentData))
            {
                Console.WriteLine($"[LocoNet] FEHLER: Keine Slot-Daten verfügbar!");
                return;
            }

            byte spd;

            // Speed mapping: 0 -> 0x00, 1 -> 0x02, n -> n+1 capped at 127. For example, 50 -> 51,
            // 126 -> 127 and 300 -> 127. Value 0x01 is never produced because in LocoNet it is the
            // emergency-stop speed.
            if (Speed == 0)
            {
                spd = 0x00;  // Halt
            }
            else if (Speed == 1)
            {
                spd = 0x02;  // Langsamste Fahrt
            }
            else
            {
                spd = (byte)Math.Min(127, Speed + 1);
            }
            
            // An address with no known direction defaults to forward, matching GetTrainDirection.
            bool forward = _trainDirections.TryGetValue(Adresse, out var dir) ? dir : true;
            // Keeps bits 0..4 (F0-F4) from the stored slot and rebuilds bit 5 (direction, set for
            // reverse). For example, stored 0x3F & 0x1F = 0x1F, and reverse gives 0x3F.
            byte dirf = (byte)(currentData[6] & 0x1F);
            if (!forward)
                dirf |= 0x20;

            // Starts from the last slot frame received or sent, so fields that are not touched
            // here go back to the station unchanged.
            byte[] frame = (byte[])currentData.Clone();
    
            frame[0] = 0xEF;      // OPC_WR_SL_DATA
            frame[3] = 0x33;      // STAT1 = 0x33
    
            frame[5] = spd;       // SPD (Geschwindigkeit)
            frame[6] = dirf;      // DIRF (Richtung + Funktionen F0-F4)
    
            // Checksumme neu berechnen
            frame[13] = CalcLocoNetChecksum(frame.Take(13));
    
            SendFrame(frame);
    
            // Stores the written frame as the new slot state so that later speed, direction and
            // function writes build on it without waiting for a read-back.
            _slotData[slot] = frame;
            EventHelper.InvokeOnUIThread(() => TrainSpeedChange?.Invoke(this, new TrainSpeedChangeArgs(Adresse, Speed, forward)));
    
            await Task.Delay(100);
        }

        public async Task SetTrainDirection(int Adresse, bool forward)
        {
            // Recorded before the slot lookup, so the direction is remembered even if the lookup
            // fails, and SetTrainSpeed uses it later.
            _trainDirections[Adresse] = forward;

            byte slot = await ResolveSlotForAddressAsync(Adresse);
    
            if (slot == 0)
            {
                Console.WriteLine($"[LocoNet] Fehler: Kein Slot für Lok {Adresse} erhalten");
                return;
            }

            if (!_slotData.TryGetValue(slot, out var currentData))
            {
                Console.WriteLine($"[LocoNet] FEHLER: Keine Slot-Daten verfügbar!");
                return;
            }

            byte dirf = (byte)(currentData[6] & 0x1F);
            if (!forward)
                dirf |= 0x20;

            byte[] frame = (byte[])currentData.Clone();
            frame[0] = 0xEF;      // OPC_WR_SL_DATA
            frame[3] = 0x33;      // STAT1
            frame[6] = dirf;      // DIRF (Richtung + Funktionen F0-F4)
    
            // Checksumme neu berechnen
            frame[13] = CalcLocoNetChecksum(frame.Take(13));
            SendFrame(frame);
            
            Console.WriteLine($"[LocoNet] Richtung für Lok {Adresse} (Slot {slot}) = {(forward ? "Vorwärts" : "Rückwärts")}");
    
            _slotData[slot] = frame;
            EventHelper.InvokeOnUIThread(() => TrainDirectionChange?.Invoke(this, new TrainDirectionChangeArgs(Adresse, forward)));
    
            await Task.Delay(50);
        }

        public bool GetTrainDirection(int Adresse)
        {
            if (!_trainDirections.TryGetValue(Adresse, out var dir))
            {
                return true;
            }

            return dir;
        }

        public async Task LoadAllActiveSlots()
        {
            Console.WriteLine("[LocoNet] Lade alle aktiven Slots...");

            // Polls slots 1..119 (1..9 in Dev mode) at 30 ms intervals, which takes about 3.6 s.
            // Replies arrive asynchronously and fill _slotData, which the speed, direction and
            // function writes require.
            for (byte slot = 1; slot < (SettingsStore.GetBoolValue("Dev", false) ? 10 : 120); slot++)
            {
                var frame = new List<byte>
                {
                    0xBB,  // OPC_RQ_SL_DATA
                    slot,  // SLOT
                    0x00   // Leerbyte
                };

                frame.Add(CalcLocoNetChecksum(frame));
                SendFrame(frame);

                await Task.Delay(30);
            }

            Console.WriteLine("[LocoNet] Alle Slots abgefragt");
        }

        public async Task SetTrainFunction(int Adresse, int functionNumber, bool state)
        {
            byte slot = await ResolveSlotForAddressAsync(Adresse);
            
            if (slot == 0)
            {
                Console.WriteLine($"[LocoNet] Fehler: Kein Slot für Lok {Adresse} erhalten");
                return;
            }

            if (!_slotData.TryGetValue(slot, out var currentData))
            {
                Console.WriteLine($"[LocoNet] FEHLER: Keine Slot-Daten verfügbar!");
                return;
            }

            // Frame klonen
            byte[] frame = (byte[])currentData.Clone();
            frame[0] = 0xEF;      // OPC_WR_SL_DATA
            frame[3] = 0x33;      // STAT1
    
            // F0 is bit 4 of DIRF. F1-F4 are bits 0-3, so F3 gives mask 1 << 2 = 0x04.
            if (functionNumber == 0)
            {
                // F0: DIRF Bit 4 (0x10)
                if (state)
                    frame[6] |= 0x10;   // EIN: Bit setzen
                else
                    frame[6] &= 0xEF;   // AUS: Bit löschen
            }
            else if (functionNumber >= 1 && functionNumber <= 4)
            {
                // F1-F4: DIRF Bits 0-3
                int bitPosition = functionNumber - 1;  // F1→0, F2→1, F3→2, F4→3
                byte mask = (byte)(1 << bitPosition);
        
                if (state)
                    frame[6] |= mask;
                else
                    frame[6] &= (byte)~mask;
            }
            else if (functionNumber >= 5 && functionNumber <= 8)
            {
                // F5-F8: SND Bits 0-3 (Byte 10)
                int bitPosition = functionNumber - 5;  // F5→0, F6→1, F7→2, F8→3
                byte mask = (byte)(1 << bitPosition);
        
                if (state)
                    frame[10] |= mask;
                else
                    frame[10] &= (byte)~mask;
            }
            else
            {
                // Functions above F8 and negative numbers send nothing.
                Console.WriteLine($"[LocoNet] Funktion F{functionNumber} wird noch nicht unterstützt (nur F0-F8)");
                return;
            }
            
            // Checksumme neu berechnen
            frame[13] = CalcLocoNetChecksum(frame.Take(13));
    
            SendFrame(frame);
    
            Console.WriteLine($"[LocoNet] Funktion F{functionNumber} für Lok {Adresse} (Slot {slot}) = {(state ? "EIN" : "AUS")}");
    
            _slotData[slot] = frame;
            EventHelper.InvokeOnUIThread(() => TrainFunctionChange?.Invoke(this, new TrainFunctionChangeArgs(Adresse, functionNumber, state)));
    
            await Task.Delay(50);
        }
        
        /// <summary>
        /// Writes speed and DIRF, then requests the slot again after 100 ms, so the E7 reply
        /// overwrites _slotData with the station's view.
        /// </summary>
        private async Task WriteSlotDataAsync(byte slot, byte speed, byte dirf)
        {
            if (!_slotData.TryGetValue(slot, out var currentData))
            {
                Console.WriteLine($"[LocoNet] FEHLER: Keine Slot-Daten für Slot {slot} verfügbar!");
                return;
            }

            var frame = (byte[])currentData.Clone();
    
            frame[0] = 0xEF;      // OPC_WR_SL_DATA
            
            frame[5] = speed;
            frame[6] = dirf;
    
            frame[13] = CalcLocoNetChecksum(frame.Take(13));
    
            SendFrame(frame);
    
            Console.WriteLine($"[LocoNet] Slot {slot} aktualisiert: Speed={speed}, DIRF={dirf:X2}");
    
            await Task.Delay(100);
    
            var requestFrame = new List<byte>
            {
                0xBB,  // OPC_RQ_SL_DATA
                slot,  // SLOT
                0x00   // Leerbyte
            };
            requestFrame.Add(CalcLocoNetChecksum(requestFrame));
            SendFrame(requestFrame);
    
            Console.WriteLine($"[LocoNet] Slot {slot} Status abgefragt (RQ_SL_DATA)");
    
            await Task.Delay(50);
        }
        
        /// <summary>
        /// The slot is marked active only after the 100 ms wait. A second call during that wait
        /// sends MOVE_SLOTS again.
        /// </summary>
        private async Task ActivateSlotAsync(byte slot)
        {
            if (_activatedSlots.Contains(slot))
            {
                return;
            }

            var frame = new List<byte>
            {
                0xBA,  // OPC_MOVE_SLOTS
                slot,  // SRC
                slot   // DEST (gleicher Slot = Aktivieren)
            };
    
            frame.Add(CalcLocoNetChecksum(frame));
            SendFrame(frame);
    
            Console.WriteLine($"[LocoNet] Slot {slot} wird aktiviert (MOVE_SLOTS)");
    
            await Task.Delay(100);
            _activatedSlots.Add(slot);
            
        }
        
        /// <summary>
        /// Returns the cached slot, joins a request already in flight for the same address, or
        /// sends OPC_LOCO_ADR and waits up to 2 s. Returns 0 on timeout.
        /// </summary>
        private async Task<byte> ResolveSlotForAddressAsync(int dccAddress)
        {
            lock (_sync)
            {
                // The cache is filled only by HandleSlotDataResponse, and only for addresses above
                // 0.
                if (_addressToSlot.TryGetValue(dccAddress, out var cachedSlot))
                {
                    return cachedSlot;
                }
            }

            TaskCompletionSource<byte>? existingRequest = null;

            lock (_sync)
            {
                if (_pendingSlotRequests.TryGetValue(dccAddress, out existingRequest))
                {
                    Console.WriteLine($"[LocoNet] Warte auf laufende Slot-Anfrage für Lok {dccAddress}");
                }
                else
                {
                    var tcs = new TaskCompletionSource<byte>();
                    _pendingSlotRequests[dccAddress] = tcs;
                    existingRequest = null;
                }
            }
            
            if (existingRequest != null)
            {
                return await existingRequest.Task;
            }

            // Read outside the lock. The entry was inserted just above by this call.
            var slotRequest = _pendingSlotRequests[dccAddress];
            
            // The address is split into two 7-bit halves. For 300: low = 300 & 0x7F = 0x2C, high =
            // 2, and (2 << 7) | 0x2C = 300.
            byte addrLow = (byte)(dccAddress & 0x7F);
            byte addrHigh = (byte)((dccAddress >> 7) & 0x7F);
            
            var frame = new List<byte>
            {
                0xBF,           // OPC_LOCO_ADR
                addrHigh,       // ADR_H
                addrLow         // ADR_L
            };

            frame.Add(CalcLocoNetChecksum(frame));
            SendFrame(frame);
            
            Console.WriteLine($"[LocoNet] Slot-Anfrage für Lok {dccAddress} gesendet (High: 0x{addrHigh:X2}, Low: 0x{addrLow:X2})");
            
            
            var timeoutTask = Task.Delay(2000);
            var completedTask = await Task.WhenAny(slotRequest.Task, timeoutTask);

            lock (_sync)
            {
                // Removed on both paths. On success HandleSlotDataResponse has usually removed it
                // already, and Remove on a missing key does nothing.
                _pendingSlotRequests.Remove(dccAddress);
            }

            if (completedTask == timeoutTask)
            {
                Console.WriteLine($"[LocoNet] TIMEOUT bei Slot-Anfrage für Lok {dccAddress}");
                // Completes the shared TCS with 0, so callers that joined this request also get
                // the failure value.
                slotRequest.TrySetResult(0);
                return 0;
            }

            return await slotRequest.Task;
        }


        private void SendFrame(byte[] frame)
        {
            // Serialises writes from UI calls, the turnout continuation and slot polling so that
            // frames do not interleave on the wire.
            lock (_sync)
                SendRawData(frame);
        }

        private void SendFrame(List<byte> frameList)
        {
            SendFrame(frameList.ToArray());
        }

        /// <summary>
        /// LocoNet checksum: XOR of all preceding bytes, inverted, so XOR over the whole frame
        /// including the checksum gives 0xFF. For OPC_GPON: 0x83 ^ 0xFF = 0x7C.
        /// </summary>
        private byte CalcLocoNetChecksum(System.Collections.Generic.IEnumerable<byte> bytes)
        {
            byte xor = 0;
            foreach (var b in bytes)
                xor ^= b;
            return (byte)(0xFF ^ xor);
        }

        private void ParseRxBuffer()
        {
            // Runs under _sync (taken by the caller), so frame handlers and the feedback events
            // they raise execute while that lock is held.
            while (_rxBuffer.Count >= 1)
            {
                byte opc = _rxBuffer[0];
                int frameLen = GuessFrameLength(opc);

                // A partial frame stays in _rxBuffer until the next DataReceived call appends the
                // rest.
                if (_rxBuffer.Count < frameLen)
                {
                    return;
                }

                var frame = _rxBuffer.GetRange(0, frameLen).ToArray();
                _rxBuffer.RemoveRange(0, frameLen);
                HandleLocoNetFrame(frame);
            }
        }

        /// <summary>
        /// Determines the expected length of a LocoNet-Frame based on the OPC.
        ///
        /// LocoNet basics:
        /// - If bit 7 of the OPC is 0: 1-byte frame (legacy / short commands)
        /// - If bit 7 of the OPC is 1: Extended opcodes
        /// - Bits 6..5 define the frame length for these opcodes group:
        ///     00 -> 2-byte     (OPC + byte1)
        ///     01 -> 4-byte     (OPC + 3 bytes)
        ///     10 -> 6-byte     (OPC + 5 bytes)
        ///     11 -> length byte present (variable length)
        ///
        /// In this implementation, OPC_WR_SL_DATA (0xEF) and OPC_SL_RD_DATA (0xE7) are handled
        /// as special cases with a total length of 14 bytes
        /// (OPC + 13 fields, including checksum).
        /// </summary>
        private int GuessFrameLength(byte opc)
        {
            // Bit 7 = 0 → no extended opcode, assume 1-byte frame
            if ((opc & 0x80) == 0)
            {
                return 1;
            }

            // Special handling for slot read/write responses
            if (opc == 0xE7 || opc == 0xEF)
            {
                // Standard LocoNet slot data response length
                return 14;
            }

            // Determine length based on bits 6..5
            switch ((opc & 0x60) >> 5)
            {
                case 0x0: return 2; // 2-byte message
                case 0x1: return 4; // 4-byte message
                case 0x2: return 6; // 6-byte message
                case 0x3: return 1; // Length byte present – placeholder
                default:  return 1;
            }
        }

        private void HandleLocoNetFrame(byte[] frame)
        {
            if (frame.Length == 0)
                return;

            byte opc = frame[0];

            switch (opc)
            {
                case 0xB1:
                case 0xB2:
                    HandleFeedbackFrame(frame);
                    break;

                case 0xE7 when frame[2] == ProgrammierSlot:
                    HandleProgrammierErgebnis(frame);
                    break;

                case 0xE7:
                    HandleSlotDataResponse(frame);
                    break;

                case 0xB4:
                    HandleLongAck(frame);
                    break;

                case 0x82:
                case 0x83:
                case 0xB3:
                case 0xB5:
                case 0xB6:
                case 0xB7:
                case 0xB8:
                case 0xB9:
                case 0xBA:
                case 0xBB:
                case 0xBC:
                case 0xBD:
                case 0xBE:
                case 0xBF:
                    break;
            }
        }

        private const byte ProgrammierSlot = 0x7C;
        private const int ProgrammierTimeoutMs = 15000;
        /// <summary>
        /// PCMD of the programmer task: direct byte mode on the service track, read or write; byte
        /// write on the main track without feedback.
        /// </summary>
        private const byte PcmdDirektLesen = 0x28;
        private const byte PcmdDirektSchreiben = 0x68;
        private const byte PcmdPomSchreiben = 0x64;
        private TaskCompletionSource<byte[]?>? _programmierAuftrag;

        /// <summary>
        /// Sends one programmer task (OPC_WR_SL_DATA to slot 124) and waits for its end: the slot
        /// read of slot 124 with the result, or a LONG_ACK that already ends it. Null when the
        /// station refused or did not answer in time.
        /// </summary>
        private async Task<byte[]?> Programmieren(byte pcmd, int adresse, int cv, int wert)
        {
            int index = cv - 1;
            var frame = new List<byte>
            {
                0xEF, 0x0E, ProgrammierSlot, pcmd, 0x00,
                (byte)((adresse >> 7) & 0x7F),  // HOPSA
                (byte)(adresse & 0x7F),         // LOPSA
                0x00,                           // TRK
                (byte)(((index >> 4) & 0x30) | ((index >> 7) & 0x01) | ((wert >> 6) & 0x02)),  // CVH: CV9, CV8, D7, CV7
                (byte)(index & 0x7F),           // CVL
                (byte)(wert & 0x7F),            // DATA7
                0x00, 0x00
            };
            frame.Add(CalcLocoNetChecksum(frame));

            var auftrag = new TaskCompletionSource<byte[]?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _programmierAuftrag = auftrag;
            SendFrame(frame);
            bool beendet = await Task.WhenAny(auftrag.Task, Task.Delay(ProgrammierTimeoutMs)) == auftrag.Task;
            _programmierAuftrag = null;
            return beendet ? auftrag.Task.Result : null;
        }

        /// <summary>
        /// LONG_ACK to OPC_WR_SL_DATA: 0x01 accepted (the result follows), 0x40 accepted without
        /// result (ends a POM), anything else refused.
        /// </summary>
        private void HandleLongAck(byte[] frame)
        {
            if (frame[1] != 0x6F || _programmierAuftrag == null)
                return;
            if (frame[2] == 0x40)
                _programmierAuftrag.TrySetResult(frame);
            else if (frame[2] != 0x01)
                _programmierAuftrag.TrySetResult(null);
        }

        /// <summary>
        /// PSTAT (byte 4) is 0 when the decoder answered.
        /// </summary>
        private void HandleProgrammierErgebnis(byte[] frame)
        {
            _programmierAuftrag?.TrySetResult(frame[4] == 0 ? frame : null);
        }

        public async Task<ConfigurationVariable> ReadCV(int cv)
        {
            byte[]? ergebnis = await Programmieren(PcmdDirektLesen, 0, cv, 0);
            if (ergebnis == null || ergebnis[0] != 0xE7)
                throw new Exception($"CV {cv} konnte nicht gelesen werden.");
            // DATA7 holds bits 0-6, bit 1 of CVH the data bit 7.
            return new ConfigurationVariable(cv, ergebnis[10] | ((ergebnis[8] & 0x02) << 6));
        }

        public async Task<bool> WriteCV(ConfigurationVariable cv)
        {
            return await Programmieren(PcmdDirektSchreiben, 0, cv.CV, cv.Value) != null;
        }

        public async Task<bool> POM(int adresse, ConfigurationVariable cv)
        {
            return await Programmieren(PcmdPomSchreiben, adresse, cv.CV, cv.Value) != null;
        }

        private void HandleSlotDataResponse(byte[] frame)
        {
            if (frame.Length < 14)
            {
                Console.WriteLine($"[LocoNet] E7 Frame zu kurz: {frame.Length} Bytes");
                return;
            }

            byte slot = frame[2];
            byte addrLow = frame[4];
            byte dirf = frame[6];
            byte addrHigh = frame[9];

            // Same 7-bit split as the request, so the reply matches the pending request keyed by
            // this address.
            int dccAddress = (addrHigh << 7) | addrLow;
            bool isForward = (dirf & 0x20) == 0;
            
            lock (_sync)
            {
                // Address 0 marks a free slot. Its data is still stored, but it is not entered in
                // the address map.
                if (dccAddress > 0)
                {
                    _addressToSlot[dccAddress] = slot;
                    _trainDirections[dccAddress] = isForward;
                }
                _slotData[slot] = (byte[])frame.Clone();

                if (_pendingSlotRequests.TryGetValue(dccAddress, out var tcs))
                {
                    tcs.TrySetResult(slot);
                    _pendingSlotRequests.Remove(dccAddress);
                }
            }
        }        

        private void HandleFeedbackFrame(byte[] frame)
        {
            if (frame.Length < 4)
                return;

            byte adrLow = frame[1];
            byte sw2 = frame[2];

            // Only the low 4 bits of sw2 carry address bits. Bits 4 and 5 are the state and the
            // half.
            int addrHigh = (sw2 & 0x0F);
            int baseContact = (addrHigh << 7) | (adrLow & 0x7F);

            bool isSecondHalf = (sw2 & 0x20) != 0;
            bool isOccupied   = (sw2 & 0x10) != 0;

            // Each base contact yields two consecutive numbers, starting at 1. For example, adrLow
            // 5 and sw2 0x30 (second half, occupied) give 5 * 2 + 2 = 12.
            int contactAddress = baseContact * 2 + (isSecondHalf ? 2 : 1);

            // Stored, then passed on to the sensor manager.
            _sensorStates[contactAddress] = isOccupied;
            OnTrackFeedback(contactAddress, isOccupied);
        }
	        
        protected virtual void OnTrackFeedback(int contactAddress, bool isOccupied)
        {
	        SensorenManager.SensorMeldung((IZentrale)this, contactAddress.ToString(), isOccupied);
        }
        

        public void PowerOn()
        {
            var frame = new List<byte>
            {
                0x83   // OPC_GPON
            };
            frame.Add(CalcLocoNetChecksum(frame));
            SendFrame(frame);
            Console.WriteLine("[LocoNet] Power ON gesendet");
            EventHelper.InvokeOnUIThread(() => PowerStateChange?.Invoke(this, new PowerStateChangeArgs(true)));
        }

        public void PowerOff()
        {
            var frame = new List<byte>
            {
                0x82   // OPC_GPOFF
            };
            frame.Add(CalcLocoNetChecksum(frame));
            SendFrame(frame);
            Console.WriteLine("[LocoNet] Power OFF gesendet");
            EventHelper.InvokeOnUIThread(() => PowerStateChange?.Invoke(this, new PowerStateChangeArgs(false)));
        }

        /// <summary>
        /// Schaltet eine Weiche an/aus im LocoNet.
        /// closed = true  -> Weiche "gerade"
        /// closed = false -> Weiche "abzweigend"
        /// </summary>
        public void SwitchTurnout(int turnoutNumber, bool closed)
        {
            int addrNum = turnoutNumber - 1;

            // Accepts turnouts 1..2048, which become wire addresses 0..2047 (11 bits).
            if (addrNum < 0 || addrNum > 2047)
            {
                Console.WriteLine($"[LocoNet] Ungültige Weichenadresse: {turnoutNumber} (erwartet 1..2048)");
                return;
            }

            // For turnout 200: addrNum 199, low = 0x47, high = 1.
            byte addrLow  = (byte)(addrNum & 0x7F);
            byte addrHigh = (byte)((addrNum >> 7) & 0x0F);

            // 0x10 turns the output on and 0x20 selects the closed direction. The second frame
            // repeats the direction without 0x10 to turn the output off.
            byte sw2On = (byte)(addrHigh | (closed ? 0x20 : 0x00) | 0x10);

            var frameOn = new List<byte>
            {
                0xB0,
                addrLow,
                sw2On
            };
            frameOn.Add(CalcLocoNetChecksum(frameOn));

            Console.WriteLine($"[LocoNet] Weichenbefehl ON: Addr={turnoutNumber}, Zustand={(closed ? "CLOSED/GERADE" : "THROWN/ABZWEIG")}");
            SendFrame(frameOn);
            EventHelper.InvokeOnUIThread(() => TurnoutChanged?.Invoke(this, new TurnoutChangedArgs(turnoutNumber, closed)));

            byte sw2Off = (byte)(addrHigh | (closed ? 0x20 : 0x00));

            var frameOff = new List<byte>
            {
                0xB0,
                addrLow,
                sw2Off
            };
            frameOff.Add(CalcLocoNetChecksum(frameOff));

            // The off frame is sent 100 ms later on a thread-pool thread. If the port closes in
            // the meantime, SendFrame throws inside the continuation and the caller is never told.
            Task.Delay(100).ContinueWith(_ =>
            {
                SendFrame(frameOff);
                Console.WriteLine($"[LocoNet] Weichenbefehl OFF: Addr={turnoutNumber}");
            });
        }

    }
}
