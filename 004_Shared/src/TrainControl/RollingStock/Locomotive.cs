/*
 * Wraps a locomotive's Lok record and its optional Baureihe record behind typed getters and
 * setters. Each read falls back to a fixed default when its key is missing. Measurement series are
 * stored as flat keys in the Lok record, built from the speed step, the direction letter and a run
 * number or value name. GetFahrstufenMessen picks the steps to measure from GetSpeedSteps, which
 * asks the decoder looked up through the Decoder key.
 */
using Shared.Database;
using Shared.Decoder;

namespace Shared.TrainControl.RollingStock
{
    /// <summary>
    /// A locomotive over its "Lok" record (the record Id is the DCC address) and the record of its
    /// class ("Baureihe", may be null). Measurements and programming state are stored in the Lok
    /// record under the keys below.
    /// </summary>
    public class Locomotive : IPoweredRailVehicle, IRollingStock<Locomotive>
    {
        /// <summary>
        /// Field names in the Lok record. The Last... keys are read back as text, with "" when
        /// absent.
        /// </summary>
        public const string DecoderValue = "Decoder";
        public const string CvSetWriteVersion = "CvSetWriteVersion";
        public const string CvSetReadVersion = "CvSetReadVersion";
        public const string LastCVRead = "LastCVRead";
        public const string LastCVWrite = "LastCVWrite";
        public const string LastEinmessen = "LastEinmessen";
        public const string LastDurchrutschen = "LastDurchrutschen";
        public const string LastProbefahrt = "LastProbefahrt";
        public const string Eingefahren = "Eingefahren";
        public const string MinimalerMotorwert = "MinimalerMotorwert";
        public const string MaximalerMotorwert = "MaximalerMotorwert";
        public const string KurveGeschrieben = "KurveGeschrieben";
        public const string InitialeKurveGeschrieben = "InitialeKurveGeschrieben";
        /// <summary>
        /// Keys of the Baureihe record: top speed in km/h and length over buffers in mm.
        /// </summary>
        public const string Hoechstgeschwindigkeit = "Hoechstgeschwindigkeit";
        public const string LOA = "LOA";

        /// <summary>
        /// Every setter writes into this record.
        /// </summary>
        private readonly Record _lok;
        /// <summary>
        /// May be null; every read through it then gives 0 or "".
        /// </summary>
        private readonly Record _baureihe;

        /// <summary>
        /// Instances come only from Create.
        /// </summary>
        private Locomotive(Record lok, Record baureihe)
        {
            _lok = lok;
            _baureihe = baureihe;
        }

        public static Locomotive Create(Record lok, Record baureihe) => new Locomotive(lok, baureihe);

        /// <summary>
        /// V for forward and R for backward, in every measurement key.
        /// </summary>
        private static string Richtung(bool vorwaerts) => vorwaerts ? "V" : "R";

        public int GetLOA() => _baureihe?.GetNumberValue(LOA, 0) ?? 0;
        public int GetMaximumSpeed() => _baureihe?.GetNumberValue(Hoechstgeschwindigkeit, 0) ?? 0;
        public Record GetRecord() => _lok;
        /// <summary>
        /// The DCC address is read from the record's Id field, and is 0 when that field is absent.
        /// </summary>
        public int GetAdresse() => _lok.GetNumberValue("Id", 0);
        public string GetClass() => _baureihe?.GetTextValue("Name", "") ?? "";
        public Record GetClassRecord() => _baureihe;
        /// <summary>
        /// Looked up anew on every call from the stored decoder name.
        /// </summary>
        public DecoderInterface GetDecoder() => Decoder.Tool.GetDecoderInstance(GetDecoderValue());
        public string GetDecoderValue() => _lok.GetTextValue(DecoderValue, "");
        public void SetDecoderValue(string decoder) => _lok.SetValue(DecoderValue, decoder);

        /// <summary>
        /// Both CV set versions read as -1 while their key was never set, so a stored 0 stays
        /// distinct from that state.
        /// </summary>
        public int GetCvSetWriteVersion() => _lok.GetNumberValue(CvSetWriteVersion, -1);
        public void SetCvSetWriteVersion(int version) => _lok.SetValue(CvSetWriteVersion, version);
        public int GetCvSetReadVersion() => _lok.GetNumberValue(CvSetReadVersion, -1);
        public void SetCvSetReadVersion(int version) => _lok.SetValue(CvSetReadVersion, version);

        public string GetLastCVRead() => _lok.GetTextValue(LastCVRead, "");
        public void SetLastCVRead(string lastRead) => _lok.SetValue(LastCVRead, lastRead);
        public string GetLastCVWrite() => _lok.GetTextValue(LastCVWrite, "");
        public void SetLastCVWrite(string lastWrite) => _lok.SetValue(LastCVWrite, lastWrite);

        public int GetMinimalerMotorwert() => _lok.GetNumberValue(MinimalerMotorwert, 0);
        public void SetMinimalerMotorwert(int value) => _lok.SetValue(MinimalerMotorwert, value);
        public int GetMaximalerMotorwert() => _lok.GetNumberValue(MaximalerMotorwert, 0);
        public void SetMaximalerMotorwert(int value) => _lok.SetValue(MaximalerMotorwert, value);
        public string GetKurveGeschrieben() => _lok.GetTextValue(KurveGeschrieben, "");
        public void SetKurveGeschrieben(string value) => _lok.SetValue(KurveGeschrieben, value);
        public string GetInitialeKurveGeschrieben() => _lok.GetTextValue(InitialeKurveGeschrieben, "");
        public void SetInitialeKurveGeschrieben(string value) => _lok.SetValue(InitialeKurveGeschrieben, value);

        /// <summary>
        /// Step 1, the slow step 11, every tenth step from 20 and the top step (126 at 128 steps).
        /// A new list each call, so callers may shorten it.
        /// </summary>
        public List<int> GetFahrstufenMessen()
        {
            // The top step is the step count minus 2. With 128 steps max is 126 and the list is 1,
            // 11, 20, 30 … 120, 126. With 28 steps it is 1, 11, 20, 26.
            int max = GetSpeedSteps() - 2;
            List<int> ret = new List<int> { 1, 11 };
            // The strict < keeps max from being added twice when it is a multiple of ten. With 14
            // steps the loop adds nothing, and the list is 1, 11, 12.
            for (int stufe = 20; stufe < max; stufe += 10)
            {
                ret.Add(stufe);
            }
            ret.Add(max);
            return ret;
        }

        public string GetEingefahren() => _lok.GetTextValue(Eingefahren, "");
        public string GetLastEinmessen() => _lok.GetTextValue(LastEinmessen, "");

        public string GetEinmessenKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung)
            => $"Einmessen-{fahrstufe}-{Richtung(vorwaerts)}-{wiederholung}";

        public string GetEinmessenKeyValue(int fahrstufe, bool vorwaerts, string name)
            => $"Einmessen-{fahrstufe}-{Richtung(vorwaerts)}-{name}";

        public string GetLastDurchrutschen() => _lok.GetTextValue(LastDurchrutschen, "");

        public string GetDurchrutschenKeyWiederholung(int fahrstufe, bool vorwaerts, int wiederholung)
            => $"Durchrutschen-{fahrstufe}-{Richtung(vorwaerts)}-{wiederholung}";

        public string GetDurchrutschenKeyValue(int fahrstufe, bool vorwaerts, string name)
            => $"Durchrutschen-{fahrstufe}-{Richtung(vorwaerts)}-{name}";

        /// <summary>
        /// The key holds the reference number and the direction but not the step. Storing again for
        /// the same number and direction therefore overwrites the earlier reference, its step
        /// included.
        /// </summary>
        private static string ReferenzKey(int nummer, bool vorwaerts) => $"ReferenzDurchrutschen-{nummer}-{Richtung(vorwaerts)}";

        public void SetReferenzwertDurchrutschen(int nummer, int fahrstufe, bool vorwaerts, int value)
        {
            _lok.SetValue(ReferenzKey(nummer, vorwaerts), value);
            // The step is kept beside the value, under the same key plus "-Fahrstufe".
            _lok.SetValue(ReferenzKey(nummer, vorwaerts) + "-Fahrstufe", fahrstufe);
        }

        /// <summary>
        /// -1 while no reference run was stored.
        /// </summary>
        public int GetReferenzwertDurchrutschen(int nummer, bool vorwaerts) => _lok.GetNumberValue(ReferenzKey(nummer, vorwaerts), -1);

        public int GetReferenzwertDurchrutschenFahrstufe(int nummer, bool vorwaerts)
            => _lok.GetNumberValue(ReferenzKey(nummer, vorwaerts) + "-Fahrstufe", -1);

        public string GetLastProbefahrt() => _lok.GetTextValue(LastProbefahrt, "");

        /// <summary>
        /// The decoder's number of speed steps; 128 while no decoder is chosen.
        /// </summary>
        public int GetSpeedSteps() => GetDecoder()?.GetFahrstufen() ?? 128;
    }
}
