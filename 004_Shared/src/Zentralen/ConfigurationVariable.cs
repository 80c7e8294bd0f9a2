/*
 * Holds one decoder configuration variable: a CV number, an optional field descriptor and a value
 * kept in a byte. The constructor and the Value setter reject values outside 0–255, and the bit
 * members work on bits 0–7, writing through Value so the range check applies. The implicit
 * conversions let it stand in for an int.
 */
namespace Shared.Zentralen
{
    public class ConfigurationVariable: DecoderValueInterface
    {
        private byte _value;

        public int CV {get; set;}
        public DecoderField? Field { get; set; }

        private void CheckValue(int? value)
        {
            // A null value passes, because a lifted comparison with null is false.
            if (value < 0 || value > 255)
                throw new ArgumentOutOfRangeException(nameof(value), "Wert muss zwischen 0 und 255 liegen.");
        }

        public ConfigurationVariable(int cv, int? value = null, DecoderField? field = null)
        {
            CV = cv;
            Field = field;
            CheckValue(value);
            // A null value is stored as 0.
            _value = value.HasValue ? (byte)value.Value : (byte)0;
        }

        public int Value
        {
            get => _value;
            set
            {
                CheckValue(value);
                _value = (byte)value;
            }
        }

        public bool this[int bit]
        {
            get
            {
                CheckBit(bit);
                // Example: value 165 (binary 10100101), bit 2: 165 >> 2 = 41, 41 & 1 = 1, so true.
                return ((_value >> bit) & 1) == 1;
            }
            set
            {
                CheckBit(bit);
                // Example: value 165 with bit 0 cleared gives 164, set through Value so the range
                // is checked again.
                Value = value ? _value | (1 << bit) : _value & ~(1 << bit);
            }
        }

        public void SetBitValue(int bit, bool? highOrLow)
        {
            // A null level is treated as false, so it clears the bit.
            this[bit] = highOrLow ?? false;
        }

        public bool GetBitValue(int bit)
        {
            CheckBit(bit);
            return this[bit];
        }


        public void SetBit(int bit)
        {
            this[bit] = true;
        }

        public void ClearBit(int bit)
        {
            this[bit] = false;
        }

        public void ToggleBit(int bit)
        {
            CheckBit(bit);
            // Example: value 4 toggled at bit 2 gives 0; after CheckBit the mask is at most 128,
            // so the cast fits a byte.
            Value ^= (byte)(1 << bit);
        }

        private static void CheckBit(int bit)
        {
            if (bit < 0 || bit > 7)
                throw new ArgumentOutOfRangeException(nameof(bit), "Bit muss zwischen 0 und 7 liegen.");
        }

        public static implicit operator int(ConfigurationVariable cv) => cv._value;
        /// <summary>
        /// The int becomes the CV number, and the value is 0.
        /// </summary>
        public static implicit operator ConfigurationVariable(int value) => new(value);

        public int GetCV()
        {
            return CV;
        }

        public int GetValue()
        {
            return _value;
        }

        public void SetValue(int value)
        {
            _value = (byte)value;
        }

        public DecoderField? GetField()
        {
            return Field;
        }
    }
}
