/*
 * Lists what a decoder description supplies: value lists for writing, reading, resetting and
 * fields, speed, address, RailCom and speed-curve options, and default function key lists keyed by
 * string.
 */
namespace Shared.Decoder
{
    public interface DecoderInterface
    {
        List<Shared.Zentralen.DecoderValueInterface> WriteValues();
        List<Shared.Zentralen.DecoderValueInterface> ReadValues();
        List<Shared.Zentralen.DecoderValueInterface> GetFields();
        int GetCvSetVersion();
        int GetGeschwindkeitMax();
        bool UseLongAddress();
        bool UseRailCom();
        bool UseSpeedCurve();
        List<Shared.Zentralen.DecoderValueInterface> ResetValues();
        int GetFahrstufen();

        Dictionary<string, List<FunctionKey>> DefaultFunctionsList();

    }
}
