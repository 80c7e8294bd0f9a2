/*
 * Wraps a database Record as a view model with four bindable properties. Each getter reads the
 * field of the same name through the base class's text or number accessor, and each setter passes
 * the value and that field name to SetProperty.
 */
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public class BoxenViewModel(Record record) : AbstractViewModel(record)
    {
        #region Public Properties

        /// <summary>
        /// The string literal is the Record field name for both the read and the write, so renaming
        /// it on one side only would split the property across two fields.
        /// </summary>
        public int Nummer
        {
            get
            {
                return GetPropertyNumber("Nummer");
            }
            set
            {
                SetProperty(value, "Nummer");
            }
        }
        public string Inhaltstyp
        {
            get
            {
                return GetPropertyText("Inhaltstyp");
            }
            set
            {
                SetProperty(value, "Inhaltstyp");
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

        public int Status
        {
            get
            {
                return GetPropertyNumber("Status");
            }
            set
            {
                SetProperty(value, "Status");
            }
        }

        #endregion
    }
}
