using System.Collections.Generic;
using Shared.Model;
using Shared.Zentralen;

namespace Shared.Decoder.Default;

/// <summary>
/// Same as DefaultLongAddress except that UseLongAddress returns false.
/// </summary>
public class DefaultShortAddress : DecoderBase, DecoderInterface
{
    public List<DecoderValueInterface> WriteValues()
    {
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
        return false;
    }

    public int GetFahrstufen()
    {
        return 128;
    }
}
