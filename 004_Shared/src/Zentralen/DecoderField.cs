/*
 * Pairs an internal field name with a display label for a decoder setting.
 */
namespace Shared.Zentralen
{
    public class DecoderField
    {
        public string Name { get; set; }
        public string Label { get; set; }

        public DecoderField(string name, string label)
        {
            Name = name;
            Label = label;
        }
    }
}
