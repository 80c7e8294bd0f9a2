/*
 * Default behaviour for decoder classes: an empty function list, RailCom and speed curve on, no
 * operation modes and 255 as maximum speed; FunctionKey and FunctionMapping are small value
 * holders.
 */
using System.Collections.Generic;
using Shared.Zentralen;

namespace Shared.Decoder
{
    public abstract class DecoderBase
    {
        public virtual Dictionary<string, List<FunctionKey>> DefaultFunctionsList()
        {
            return new Dictionary<string, List<FunctionKey>>();
        }

        public bool UseRailCom()
        {
            return true;
        }

        public List<string> OperationModes()
        {
            return new List<string>();
        }

        /// <summary>
        /// Appends each entry of b to a and returns a itself, so the caller's first list is changed
        /// in place; duplicates stay.
        /// </summary>
        protected List<DecoderValueInterface> MergeValues(List<DecoderValueInterface> a, List<DecoderValueInterface> b)
        {
            foreach(DecoderValueInterface entry in b)
            {
                a.Add(entry);
            }

            return a;
        }

        public bool UseSpeedCurve()
        {
            return true;
        }

        public int GetGeschwindkeitMax()
        {
            return 255;
        }
    }

    public class FunctionKey
    {
        public int Number { get; set; } = -1;
        public bool Active { get; set; }

        public FunctionKey(int number, bool active)
        {
            this.Number = number;
            this.Active = active;
        }

        /// <summary>
        /// E.g. Number 8 gives "F8".
        /// </summary>
        public string GetKeyName()
        {
            return $"F{Number}";
        }

    }

    public class FunctionMapping
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Hint { get; set; }

        public FunctionMapping(string name, string label = null, string hint = null)
        {
            Name = name;
            // A null or empty label falls back to the name and a null hint becomes "", e.g.
            // ("Hupe1", "") gives Label "Hupe1".
            Label = (label == null || label == "") ? name : label;
            Hint = hint ?? "";
        }
    }
}
