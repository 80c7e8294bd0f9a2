using Shared.Database;
using Shared.Settings;
using Shared.Views;

namespace Betriebswerk.Views.Loks.Data
{
    /// <summary>
    /// Grid row for one loco whose decoder needs reprogramming.
    /// </summary>
    public class DecoderUpdatenViewModel : AbstractViewModel
    {

        public DecoderUpdatenViewModel(Record record) : base(record)
        {
        }

        public int Adresse
        {
            get => GetPropertyNumber("Adresse");
            set => SetProperty(value, "Adresse");
        }
        public string Name
        {
            get => GetPropertyText("Name");
            set => SetProperty(value, "Name");
        }
        public string CvSetWriteVersion
        {
            get => GetPropertyText("CvSetWriteVersion");
            set => SetProperty(value, "CvSetWriteVersion");
        }

        public string DecoderVersion
        {
            get => GetPropertyText("DecoderVersion");
            set => SetProperty(value, "DecoderVersion");
        }
    }
}
