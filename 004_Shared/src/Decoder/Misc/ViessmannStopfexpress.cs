/*
 * Decoder profile with the same programming values, CV 63 sound-volume field, CV 8 reset value and
 * 128 speed steps as ViessmannRobelKran, but with eight decoder-specific function types of its
 * own. Its default function list gives every F-key from F0 to F10 exactly one function type, each
 * with Active true. Tool.GetDecoderList finds it by reflection as "Misc.ViessmannStopfexpress".
 */
using System.Collections.Generic;
using Shared.Zentralen;

namespace Shared.Decoder.Misc
{
    public class ViessmannStopfexpress : DecoderBase, DecoderInterface
    {

        /// <summary>
        /// The "ViessmannStopfexpress_" prefix keeps these keys apart from the BasicFunctionTypes
        /// names and from other decoders' own keys.
        /// </summary>
        public static readonly string WarnblinkleuchtenVorneHintenDach = "ViessmannStopfexpress_WarnblinkleuchtenVorneHintenDach";
        public static readonly string Arbeitsmodus = "ViessmannStopfexpress_Arbeitsmodus";
        public static readonly string Schlittenbeleuchtung = "ViessmannStopfexpress_Schlittenbeleuchtung";
        public static readonly string WarnblinkleuchtenVorneHinten = "ViessmannStopfexpress_WarnblinkleuchtenVorneHinten";
        public static readonly string WarnblinkleuchtenDach = "ViessmannStopfexpress_WarnblinkleuchtenDach";
        public static readonly string Stopfen1x = "ViessmannStopfexpress_1xStopfen";
        public static readonly string SchlittenNachVorne = "ViessmannStopfexpress_SchlittenNachVorne";
        public static readonly string SchlittenNachNachhinten = "ViessmannStopfexpress_SchlittenNachNachhinten";

        /// <summary>
        /// A new list is built on every call, so a caller may extend it, e.g. through MergeValues,
        /// without affecting later calls.
        /// </summary>
        public List<DecoderValueInterface> WriteValues()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(3, 0),
                new ConfigurationVariable(4, 0),
                new RegisterValue(29, 4, true),
            };
        }

        /// <summary>
        /// No values are read back from this decoder.
        /// </summary>
        public List<DecoderValueInterface> ReadValues()
        {
            return new List<DecoderValueInterface>
            {
            };
        }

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
        public  List<DecoderValueInterface> ResetValues()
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
            // Unlike ViessmannRobelKran, no F-key here serves two function types and none between
            // F0 and F10 is left out, e.g. F8 triggers only Stopfen1x.
            return new Dictionary<string, List<FunctionKey>>
            {
                { BasicFunctionTypes.Fahrtlicht, new List<FunctionKey>{new FunctionKey(0, true)} },
                { BasicFunctionTypes.SoundAn, new List<FunctionKey>{new FunctionKey(1, true)} },
                { BasicFunctionTypes.Hupe1, new List<FunctionKey>{new FunctionKey(2, true)} },
                { WarnblinkleuchtenVorneHintenDach, new List<FunctionKey>{new FunctionKey(3, true)} },
                { Arbeitsmodus, new List<FunctionKey>{new FunctionKey(4, true)} },
                { Schlittenbeleuchtung, new List<FunctionKey>{new FunctionKey(5, true)} },
                { WarnblinkleuchtenVorneHinten, new List<FunctionKey>{new FunctionKey(6, true)} },
                { WarnblinkleuchtenDach, new List<FunctionKey>{new FunctionKey(7, true)} },
                { Stopfen1x, new List<FunctionKey>{new FunctionKey(8, true)} },
                { SchlittenNachVorne, new List<FunctionKey>{new FunctionKey(9, true)} },
                { SchlittenNachNachhinten, new List<FunctionKey>{new FunctionKey(10, true)} },
            };
        }
    }
}
