/*
 * Profile that Tool.GetTemplateName picks when CV 8 reads 85: it writes CV 3 and CV 4 as 0, reads
 * nothing back, offers no fields and resets by writing 1 into CV 59. It declares a maximum speed
 * of 63 and no speed curve, where DecoderBase gives 255 and true.
 */
using System.Collections.Generic;
using Shared.Zentralen;

namespace Shared.Decoder.Uhlenbrock
{
    public class Default : DecoderBase, DecoderInterface
    {
        public List<DecoderValueInterface> WriteValues()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(3, 0),
                new ConfigurationVariable(4, 0),
            };
        }

        public List<DecoderValueInterface> ReadValues()
        {
            return new List<DecoderValueInterface>
            {
            };
        }

        public List<DecoderValueInterface> GetFields()
        {
            return new List<DecoderValueInterface>
            {
            };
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
        /// The reset goes through CV 59 instead of the CV 8 write used by the Viessmann profiles.
        /// </summary>
        public List<DecoderValueInterface> ResetValues()
        {
            return new List<DecoderValueInterface>
            {
                new ConfigurationVariable(59, 1)
            };
        }

        public int GetFahrstufen()
        {
            return 128;
        }

        public int GetGeschwindkeitMax()
        {
            return 63;
        }

        public bool UseSpeedCurve()
        {
            return false;
        }
    }
}
