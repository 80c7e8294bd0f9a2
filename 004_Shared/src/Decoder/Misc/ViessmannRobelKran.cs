/*
 * Decoder profile read through DecoderInterface: the values written when programming (CV 3 and CV
 * 4 set to 0, plus a RegisterValue for 29), one sound-volume field on CV 63, the reset value, 128
 * speed steps and the default assignment of function types to F-keys. Because it implements
 * DecoderInterface inside the Shared.Decoder namespace, Tool.GetDecoderList finds it by reflection
 * under the name "Misc.ViessmannRobelKran", and Tool.GetDecoderInstance can create it from that
 * name.
 */
using System.Collections.Generic;
using Shared.Zentralen;

namespace Shared.Decoder.Misc
{
    public class ViessmannRobelKran : DecoderBase, DecoderInterface
    {

        /// <summary>
        /// The "ViessmannRobel_" prefix keeps these decoder-specific keys apart from the plain
        /// names in BasicFunctionTypes.
        /// </summary>
        public static readonly string Kranbetrieb = "ViessmannRobel_Kranbetrieb";
        public static readonly string Kranrueckstellung = "ViessmannRobel_Kranrueckstellung";
        public static readonly string BlinklichtDach = "ViessmannRobel_BlinklichtDach";
        public static readonly string Kompressor = "ViessmannRobel_Kompressor";

        public List<DecoderValueInterface> WriteValues()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(3, 0),
                new ConfigurationVariable(4, 0),
                new RegisterValue(29, 4, true)
            };
        }

        /// <summary>
        /// Empty list: no values are read back from this decoder.
        /// </summary>
        public List<DecoderValueInterface> ReadValues()
        {
            return new List<DecoderValueInterface>
            {
            };
        }

        /// <summary>
        /// The single editable field is CV 63, typed as DecoderFieldTypes.SoundVolume.
        /// </summary>
        public List<DecoderValueInterface> GetFields()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(63, null, DecoderFieldTypes.SoundVolume)
            };
        }

        public int GetCvSetVersion()
        {
            return 1;
        }

        public bool UseLongAddress()
        {
            return true;
        }

        /// <summary>
        /// Writes 8 into CV 8, the CV that Tool.GetTemplateName reads as the manufacturer number.
        /// </summary>
        public List<DecoderValueInterface> ResetValues()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(8, 8)
            };
        }

        public int GetFahrstufen()
        {
            return 128;
        }

        public override Dictionary<string, List<FunctionKey>> DefaultFunctionsList()
        {
            // F4 gets no function here, and Rangierlicht maps to both F8 and F9, the same keys as
            // LichtHintenAus and LichtVorneAus, so it stands for both of them together.
            return new Dictionary<string, List<FunctionKey>>
            {
                { BasicFunctionTypes.Fahrtlicht, new List<FunctionKey>{new FunctionKey(0, true)} },
                { BasicFunctionTypes.SoundAn, new List<FunctionKey>{new FunctionKey(1, true)} },
                { BasicFunctionTypes.Hupe1, new List<FunctionKey>{new FunctionKey(2, true)} },
                { Kranbetrieb, new List<FunctionKey>{new FunctionKey(3, true)} },
                { Kranrueckstellung, new List<FunctionKey>{new FunctionKey(5, true)} },
                { BlinklichtDach, new List<FunctionKey>{new FunctionKey(6, true)} },
                { BasicFunctionTypes.Innenbeleuchtung, new List<FunctionKey>{new FunctionKey(7, true)} },
                { BasicFunctionTypes.LichtHintenAus, new List<FunctionKey>{new FunctionKey(8, true)} },
                { BasicFunctionTypes.LichtVorneAus, new List<FunctionKey>{new FunctionKey(9, true)} },
                { BasicFunctionTypes.Rangierlicht, new List<FunctionKey>{new FunctionKey(8, true), new FunctionKey(9, true)} },
                { Kompressor, new List<FunctionKey>{new FunctionKey(10, true)} },
            };
        }
    }
}
