/*
 * Wraps a "Lok" record for the DecoderUpdaten grid. Address, name and written CV set version come
 * from the record, while the current decoder version is looked up from the decoder tool on every
 * read.
 */
using Shared.Database;
using Shared.Settings;
using Shared.Views;

namespace Betriebswerk.Views.Loks.Data
{
    public class DecoderUpdatenViewModel : AbstractViewModel
    {

        public DecoderUpdatenViewModel(Record record) : base(record)
        {
        }

        public int Adresse
        {
            // The address is read from the record field "Id".
            get => GetPropertyNumber("Id");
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
            // The current CV set version of the loco's decoder (the list holds only known decoders).
            get => Shared.Decoder.Tool.GetDecoderInstance(GetPropertyText(Shared.TrainControl.RollingStock.Locomotive.DecoderValue)).GetCvSetVersion().ToString();
            set => SetProperty(value, "DecoderVersion");
        }
    }
}
