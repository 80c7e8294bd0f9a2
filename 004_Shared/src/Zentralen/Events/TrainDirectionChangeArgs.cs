/*
 * Event payload pairing an integer Adresse with a boolean Vorwaerts flag; the constructor fills
 * both writable properties.
 */
namespace Shared.Zentralen.Events
{
    public class TrainDirectionChangeArgs : EventArgs
    {
        public int Adresse { get; set; }
        public bool Vorwaerts { get; set; }

        public TrainDirectionChangeArgs(int adresse, bool vorwaerts)
        {
            Adresse = adresse;
            Vorwaerts = vorwaerts;
        }
    }
}
