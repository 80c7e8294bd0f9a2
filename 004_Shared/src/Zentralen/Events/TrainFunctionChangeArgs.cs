/*
 * Event payload holding an integer Adresse, an integer Funktion and a boolean Status; the
 * constructor copies all three arguments into writable properties.
 */
namespace Shared.Zentralen.Events
{
    public class TrainFunctionChangeArgs : EventArgs
    {
        public int Adresse { get; set; }
        public int Funktion { get; set; }
        public bool Status { get; set; }

        public TrainFunctionChangeArgs(int adresse, int funktion, bool status)
        {
            Adresse = adresse;
            Funktion = funktion;
            Status = status;
        }
    }
}
