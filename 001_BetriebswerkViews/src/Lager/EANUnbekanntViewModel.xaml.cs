/*
 * View model for placeholder article rows. Beschreibung and LastQuery each read and write the
 * Record field of the same name, both through the text accessor.
 */
using Shared.Database;
using Shared.Form;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public class EANUnbekanntViewModel(Record record) : AbstractViewModel(record)
    {

        #region Public Properties
        public string Beschreibung
        {
            get
            {
                return GetPropertyText("Beschreibung");
            }
            set
            {
                SetProperty(value, "Beschreibung");
            }
        }
        public string LastQuery
        {
            get
            {
                return GetPropertyText("LastQuery");
            }
            set
            {
                SetProperty(value, "LastQuery");
            }
        }
        #endregion
    }
}
