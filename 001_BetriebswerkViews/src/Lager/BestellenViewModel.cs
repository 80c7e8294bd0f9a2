/*
 * Exposes a row record's description and stock numbers to the Bestellen grid, reading each value
 * with a default of empty text or 0. It also derives the shortfall as Bedarf.
 */
using Shared.Database;
using Shared.Form;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public class BestellenViewModel: AbstractViewModel
    {
        private Record record;

        public BestellenViewModel(Record record) : base(record)
        {
            this.record = record;
        }

        public string Beschreibung
        {
            get
            {
                return record.GetTextValue("Beschreibung", "");
            }
        }
        public int Menge
        {
            get
            {
                return record.GetNumberValue("Menge", 0);
            }
        }
        public int Vorgemerkt
        {
            get
            {
                return record.GetNumberValue("Vorgemerkt", 0);
            }
        }
        public int Bestellt
        {
            get
            {
                return record.GetNumberValue("Bestellt", 0);
            }
        }

        public int Bedarf
        {
            get
            {
                // Bedarf is the reserved amount not covered by stock plus orders. Menge 2,
                // Vorgemerkt 7 and Bestellt 1 give 2 - 6 = -4, so Bedarf is 4, while any
                // non-negative result is shown as 0.
                var ret = record.GetNumberValue("Menge", 0) - (record.GetNumberValue("Vorgemerkt", 0) - record.GetNumberValue("Bestellt", 0));
                if (ret >= 0) { return 0; }
                return ret * -1;
            }
        }
    }
}
