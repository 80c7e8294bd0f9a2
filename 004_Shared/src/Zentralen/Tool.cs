/*
 * Reads and writes sets of decoder values through an IZentrale, awaiting each CV access in turn.
 * ReadCvSet reads each distinct CV once. WriteCvSet reads only the CVs that bit values touch, lets
 * ConvertCVList apply every value, and writes each resulting CV. Whole-byte values replace a CV,
 * while bit values change the byte that was read.
 */
namespace Shared.Zentralen
{
    public static class Tool
    {
        public static async Task<Dictionary<int, ConfigurationVariable>> ReadCvSet(IZentrale zentrale, List<DecoderValueInterface> values)
        {
            List<int> cvs = values.Select(o => o.GetCV()).Distinct().ToList();
            Dictionary<int, ConfigurationVariable> ret = new();
            foreach (int cv in cvs)
            {
                // Each distinct CV is read once, even if several values refer to it.
                ret[cv] = await zentrale.ReadCV(cv);
            }
            return ret;
        }

        public static async Task<Dictionary<int, ConfigurationVariable>> WriteCvSet(IZentrale zentrale, List<DecoderValueInterface> values)
        {
            List<int> cvs = new List<int>();
            foreach (var value in values)
            {
                if (value is RegisterValue)
                {
                    // Only bit values need the current byte; whole-byte values replace it.
                    cvs.Add(value.GetCV());
                }
            }
            cvs = cvs.Distinct().ToList();
            Dictionary<int, ConfigurationVariable> registercvs = new Dictionary<int, ConfigurationVariable>();
            foreach (int cv in cvs)
            {
                var o = await zentrale.ReadCV(cv);
                registercvs[o.CV] = o;
            }

            var programm = ConvertCVList(values, registercvs);
            foreach (var cv in programm.Values)
            {
                Console.WriteLine($"write: {cv.CV} : {cv.Value}");
                await zentrale.WriteCV(cv);
            }
            return programm;
        }

        public static Dictionary<int, ConfigurationVariable> ConvertCVList(List<DecoderValueInterface> values, Dictionary<int, ConfigurationVariable> registercvs)
        {
            // Same dictionary object as registercvs, so it is changed in place and returned.
            Dictionary<int, ConfigurationVariable> programm = registercvs;
            foreach (var value in values)
            {
                if (value is RegisterValue)
                {
                    RegisterValue rv = ((RegisterValue)value);
                    // Needs an entry for rv.CV, which WriteCvSet ensures by reading every bit CV
                    // first; a missing key throws KeyNotFoundException.
                    programm[rv.CV].SetBitValue(rv.Bit, rv.High);
                }
                else if (value is ConfigurationVariable)
                {
                    ConfigurationVariable c = ((ConfigurationVariable)value);
                    // Order matters: for CV 29 read as 0, [bit 0 high, whole value 6] writes 6,
                    // while [whole value 6, bit 0 high] writes 7 and also changes the caller's
                    // object.
                    programm[c.CV] = c;
                }
            }
            return programm;
        }
    }
}
