using System.Runtime.CompilerServices;
using Shared;
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
    public class EinlagerungViewModel : AbstractViewModel
    {
        public string LagerortBeschreibung
        {
          get
          {
            // Builds the storage place label from type and id, e.g. "Regal - 4"; requires Lagerort
            // to be set.
            return Lagerort.Typ + " - " + Lagerort.Id;
          }
        }
        public Record Lagerort { get; set; }

        public string Beschreibung { get => GetPropertyText(); set => SetProperty(value); }
        
        public Record Gegenstand { get; set; }
        
        /// <summary>
        /// Only filled for plain items; locomotive entries keep 0.
        /// </summary>
        public int Menge { get; set; }

        public EinlagerungViewModel(Record record) : base(record)
        {

        }
    }
}
