/*
 * Event payload holding Adresse, Fahrstufe and Vorwaerts together, so a handler gets all three
 * values from one event.
 */
namespace Shared.Zentralen.Events
{
    public class TrainSpeedChangeArgs : EventArgs
    {
        public int Adresse { get; set; }
        public int Fahrstufe { get; set; }
        public bool Vorwaerts { get; set; }

        public TrainSpeedChangeArgs(int adresse, int fahrstufe, bool vorwaerts)
        {
            Adresse = adresse;
            Fahrstufe = fahrstufe;
            Vorwaerts = vorwaerts;
        }
    }
}
