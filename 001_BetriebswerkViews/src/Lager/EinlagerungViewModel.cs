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
            // Builds the storage place label from type and id, e.g. "Regal - 4"; a place without a
            // record of its own (the workshop, a compartment such as Regal#4-3) takes them from the
            // booking's Lagerort cell.
            if (Lagerort == null)
            {
              var zelle = Record.Values.Find(cell => cell.Key == "Lagerort");
              return zelle.Target + " - " + zelle.Value;
            }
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
