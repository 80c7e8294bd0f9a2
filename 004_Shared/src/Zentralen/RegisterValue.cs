/*
 * Describes one bit of a decoder CV: the CV number, the bit index, an optional level and an
 * optional field. It holds no byte value of its own, so GetValue and SetValue throw, and
 * Tool.ConvertCVList applies it to a CV byte that has been read.
 */
namespace Shared.Zentralen
{
    public class RegisterValue : DecoderValueInterface
    {
        public DecoderField? Field { get; set; }

        public int CV { get; set; }

        public int Bit { get; set; }

        /// <summary>
        /// ConvertCVList passes this to SetBitValue, where null clears the bit.
        /// </summary>
        public bool? High { get; set; }

        public RegisterValue(int cv, int bit, bool? high = null, DecoderField? field = null)
        {
            CV = cv;
            Bit = bit;
            High = high;
            Field = field;
        }

        public int GetCV()
        {
            return CV;
        }

        public int GetValue()
        {
            throw new NotSupportedException();
        }

        public void SetValue(int value)
        {
            throw new NotSupportedException();
        }

        public DecoderField? GetField()
        {
            return Field;
        }
    }
}
