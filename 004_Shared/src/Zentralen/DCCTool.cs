namespace Shared.Zentralen
{
    /// <summary>
    /// DCC long addresses (128..10239): CV17 = 192 + high byte, CV18 = low byte.
    /// </summary>
    public static class DCCTool
    {
        public const int MinLangeAdresse = 128;
        public const int MaxLangeAdresse = 10239;

        /// <summary>
        /// Without ungeprueft, a CV17 that does not mark a long address (top two bits not set)
        /// gives -1; with it the address is computed from the low six bits regardless.
        /// </summary>
        public static int CvToAdresse(ConfigurationVariable cv17, ConfigurationVariable cv18, bool ungeprueft)
        {
            if (!ungeprueft && (cv17.Value & 0xC0) != 0xC0)
            {
                return -1;
            }
            return ((cv17.Value & 0x3F) << 8) | cv18.Value;
        }

        public static (ConfigurationVariable, ConfigurationVariable) AdresseToCv(int adresse)
        {
            if (adresse < MinLangeAdresse || adresse > MaxLangeAdresse)
                throw new ArgumentOutOfRangeException(nameof(adresse), $"Lange Adresse muss zwischen {MinLangeAdresse} und {MaxLangeAdresse} liegen.");
            return (new ConfigurationVariable(17, 0xC0 | (adresse >> 8)), new ConfigurationVariable(18, adresse & 0xFF));
        }
    }
}
