/*
 * Describes a decoder profile through DecoderInterface. It gives twelve entries to write, three
 * tagged entries to read, one sound volume field, one reset entry, long addressing and 128 from
 * GetFahrstufen. Write entries mix ConfigurationVariable and RegisterValue items and carry no
 * field type, while every read entry names the DecoderFieldTypes field it belongs to. Each method
 * builds a new list per call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Shared.Zentralen;

namespace Shared.Decoder.ESU;

public class LokSound5 : DecoderBase, DecoderInterface
{
    public List<DecoderValueInterface> WriteValues()
    {
        Span<DecoderValueInterface> span;
        int index;
        // The count of 12 must match the assignments below. Fewer assignments leave null slots,
        // and more throw IndexOutOfRangeException.
        int count = 12;
        List<DecoderValueInterface> list = new List<DecoderValueInterface>(count);
        CollectionsMarshal.SetCount(list, count);
        span = CollectionsMarshal.AsSpan(list);
        index = 0;
        span[index] = new ConfigurationVariable(3, 0, null);
        index++;
        span[index] = new ConfigurationVariable(4, 0, null);
        index++;
        span[index] = new ConfigurationVariable(23, 0, null);
        index++;
        span[index] = new ConfigurationVariable(24, 0, null);
        index++;
        span[index] = new ConfigurationVariable(28, 131, null);
        index++;
        // These three RegisterValue entries share the first argument 29 and differ only in their
        // second argument (1, 3, 4).
        span[index] = new RegisterValue(29, 1, true, null);
        index++;
        span[index] = new RegisterValue(29, 3, true, null);
        index++;
        span[index] = new RegisterValue(29, 4, true, null);
        index++;
        span[index] = new ConfigurationVariable(47, 1, null);
        index++;
        span[index] = new ConfigurationVariable(253, 0, null);
        index++;
        span[index] = new ConfigurationVariable(254, 0, null);
        index++;
        span[index] = new ConfigurationVariable(255, 0, null);
        return list;
    }

    public List<DecoderValueInterface> ReadValues()
    {
        Span<DecoderValueInterface> span;
        int index;
        int count = 3;
        List<DecoderValueInterface> list = new List<DecoderValueInterface>(count);
        CollectionsMarshal.SetCount(list, count);
        span = CollectionsMarshal.AsSpan(list);
        index = 0;
        // Read entries pass 0 as second argument and are told apart by their field type: MaxSpeed,
        // SoundVolume and ReverseDirection.
        span[index] = new ConfigurationVariable(5, 0, DecoderFieldTypes.MaxSpeed);
        index++;
        span[index] = new ConfigurationVariable(133, 0, DecoderFieldTypes.SoundVolume);
        index++;
        span[index] = new RegisterValue(29, 0, true, DecoderFieldTypes.ReverseDirection);
        return list;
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
        // The sound volume field passes 24 as its second argument, where Twindex passes null.
        span[index] = new ConfigurationVariable(63, 24, DecoderFieldTypes.SoundVolume);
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
