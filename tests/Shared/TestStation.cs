using Shared.Zentralen.Uhlenbrock;

namespace Tests.Shared
{
    /// <summary>
    /// A LocoNet command station for the tests: records every message the protocol base sends and
    /// answers like a station with loco 3 in slot 5 and a decoder with the given CVs on the
    /// programming track. (It cannot be an IZentrale here: that needs WPF's Panel at load time.)
    /// </summary>
    public sealed class TestStation : LocoNetProtocol
    {
        public readonly List<byte[]> Gesendet = new();
        public readonly Dictionary<int, int> Cvs = new();

        protected override void SendRawData(byte[] data)
        {
            Gesendet.Add(data);
            if (data[0] == 0xBF)
            {
                // OPC_LOCO_ADR -> slot data of slot 5, forward, F0 off
                Antworte(0xE7, 0x0E, 0x05, 0x03, data[2], 0x00, 0x00, 0x07, 0x00, data[1], 0x00, 0x00, 0x00);
            }
            else if (data[0] == 0xEF && data[2] == 0x7C)
            {
                int cv = ((data[8] & 0x30) << 4 | (data[8] & 0x01) << 7 | data[9]) + 1;
                bool schreiben = (data[3] & 0x40) != 0;
                Antworte(0xB4, 0x6F, 0x01);
                if (schreiben) Cvs[cv] = data[10] | (data[8] & 0x02) << 6;
                bool da = Cvs.TryGetValue(cv, out int wert);
                Antworte(0xE7, 0x0E, 0x7C, data[3], (byte)(da ? 0 : 1), 0, 0, 0x07,
                    (byte)(data[8] & 0x31 | (wert >> 6) & 0x02), data[9], (byte)(wert & 0x7F), 0, 0);
            }
        }

        private void Antworte(params byte[] nachricht)
        {
            ProcessReceivedData(nachricht.Append(Pruefsumme(nachricht)).ToArray());
        }

        public static byte Pruefsumme(IEnumerable<byte> bytes) => (byte)(0xFF ^ bytes.Aggregate(0, (a, b) => a ^ b));
    }
}
