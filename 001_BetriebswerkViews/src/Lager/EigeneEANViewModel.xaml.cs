/*
 * Bindable wrapper over a Gegenstand Record for the EigeneEAN grid. EAN and Beschreibung are each
 * read as text and written back under the same field name.
 */
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public class EigeneEANViewModel(Record record) : AbstractViewModel(record)
    {
        #region Public Properties
        public string EAN
        {
            get
            {
                return GetPropertyText("EAN");
            }
            set
            {
                SetProperty(value, "EAN");
            }
        }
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

        #endregion
    }

}
