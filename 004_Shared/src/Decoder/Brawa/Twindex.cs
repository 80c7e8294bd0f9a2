/*
 * Describes a decoder profile through DecoderInterface. It gives fixed lists of entries to write,
 * to show as fields and to send on reset, an empty read list, a long-address flag, 1 from
 * GetCvSetVersion, 128 from GetFahrstufen and a default map from function types to keys. Each
 * method builds a new list on every call, so callers can change what they get.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shared.Zentralen;

namespace Shared.Decoder.Brawa;

public class Twindex : DecoderBase, DecoderInterface
{
    public List<DecoderValueInterface> WriteValues()
    {
        Span<DecoderValueInterface> span;
        int index;
        int count = 3;
        // Setting Count to 3 through CollectionsMarshal lets the span be filled by index. The
        // count must equal the number of assignments below: fewer assignments leave trailing null
        // slots, and more throw IndexOutOfRangeException.
        List<DecoderValueInterface> list = new List<DecoderValueInterface>(count);
        CollectionsMarshal.SetCount(list, count);
        span = CollectionsMarshal.AsSpan(list);
        index = 0;
        // The three entries pass 0 as second argument and no field type.
        span[index] = new ConfigurationVariable(3, 0, null);
        index++;
        span[index] = new ConfigurationVariable(4, 0, null);
        index++;
        span[index] = new ConfigurationVariable(48, 0, null);
        return list;
    }

    public List<DecoderValueInterface> ReadValues()
    {
        // Nothing is read back for this profile, and callers get an empty list.
        return new List<DecoderValueInterface>();
    }

    public List<DecoderValueInterface> GetFields()
    {
        Span<DecoderValueInterface> span;
        int index;
        int count = 1;
        List<DecoderValueInterface> list = new List<DecoderValueInterface>(count);
        CollectionsMarshal.SetCount(list, count);
        span = CollectionsMarshal.AsSpan(list);
        index = 0;
        // The single field entry has a null second argument, unlike the written entries, and is
        // tagged as the sound volume field.
        span[index] = new ConfigurationVariable(330, null, DecoderFieldTypes.SoundVolume);
        return list;
    }

    public int GetCvSetVersion()
    {
        return 1;
    }

    public bool UseLongAddress()
    {
        return true;
    }

    public List<DecoderValueInterface> ResetValues()
    {
        Span<DecoderValueInterface> span;
        int index;
        int count = 1;
        List<DecoderValueInterface> list = new List<DecoderValueInterface>(count);
        CollectionsMarshal.SetCount(list, count);
        span = CollectionsMarshal.AsSpan(list);
        index = 0;
        // This is the same reset entry the default profiles return, with arguments 8 and 8.
        span[index] = new ConfigurationVariable(8, 8, null);
        return list;
    }

    public int GetFahrstufen()
    {
        return 128;
    }

    public override Dictionary<string, List<FunctionKey>> DefaultFunctionsList()
    {
        // Each basic function type maps to a one-element list. The first arguments run 0 to 12
        // plus 15, with 4, 13 and 14 unused, and every key passes true as its second argument.
        return new Dictionary<string, List<FunctionKey>>
        {
            {
                BasicFunctionTypes.Fahrtlicht, new List<FunctionKey>
                {
                    new FunctionKey(0, true)
                }
            },
            {
                BasicFunctionTypes.SoundAn, new List<FunctionKey>
                {
                    new FunctionKey(1, true)
                }
            },
            {
                BasicFunctionTypes.Hupe1, new List<FunctionKey>
                {
                    new FunctionKey(2, true)
                }
            },
            {
                BasicFunctionTypes.Hupe2, new List<FunctionKey>
                {
                    new FunctionKey(3, true)
                }
            },
            {
                BasicFunctionTypes.LichtVorneAus, new List<FunctionKey>
                {
                    new FunctionKey(5, true)
                }
            },
            {
                BasicFunctionTypes.LichtHintenAus, new List<FunctionKey>
                {
                    new FunctionKey(6, true)
                }
            },
            {
                BasicFunctionTypes.FuehrerstandLicht, new List<FunctionKey>
                {
                    new FunctionKey(7, true)
                }
            },
            {
                BasicFunctionTypes.SoundUnterdruecken, new List<FunctionKey>
                {
                    new FunctionKey(8, true)
                }
            },
            {
                BasicFunctionTypes.Zugzielanzeiger, new List<FunctionKey>
                {
                    new FunctionKey(9, true)
                }
            },
            {
                BasicFunctionTypes.Fernlicht, new List<FunctionKey>
                {
                    new FunctionKey(10, true)
                }
            },
            {
                BasicFunctionTypes.Innenbeleuchtung, new List<FunctionKey>
                {
                    new FunctionKey(11, true)
                }
            },
            {
                BasicFunctionTypes.TuergeraueschFahrgaeste, new List<FunctionKey>
                {
                    new FunctionKey(12, true)
                }
            },
            {
                BasicFunctionTypes.ZugfuehrerFenster, new List<FunctionKey>
                {
                    new FunctionKey(15, true)
                }
            }
        };
    }
}
