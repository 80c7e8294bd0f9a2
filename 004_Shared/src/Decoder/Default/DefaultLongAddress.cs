/*
 * Minimal decoder profile using long addressing. It has no values to write, read or show as
 * fields, returns 1 from GetCvSetVersion and 128 from GetFahrstufen, and has just one reset entry.
 * It differs from DefaultShortAddress only in UseLongAddress returning true.
 */
using System.Collections.Generic;
using Shared.Zentralen;

namespace Shared.Decoder.Default;

public class DefaultLongAddress : DecoderBase, DecoderInterface
{
    public List<DecoderValueInterface> WriteValues()
    {
        // A new empty list is returned on each call, so callers adding to it do not affect later
        // calls.
        return new List<DecoderValueInterface>();
    }

    public List<DecoderValueInterface> ReadValues()
    {
        return new List<DecoderValueInterface>();
    }

    public List<DecoderValueInterface> GetFields()
    {
        return new List<DecoderValueInterface>();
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
    /// Reset to factory values: 8 written to CV 8.
    /// </summary>
    public List<DecoderValueInterface> ResetValues()
    {
        return new List<DecoderValueInterface> { new ConfigurationVariable(8, 8) };
    }

    public int GetFahrstufen()
    {
        return 128;
    }
}
