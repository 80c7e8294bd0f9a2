/*
 * Event payload with an integer Adresse and a boolean Status, both filled by the constructor.
 */
namespace Shared.Zentralen.Events
{
    public class TurnoutChangedArgs : EventArgs
    {
        public int Adresse { get; set; }
        public bool Status { get; set; }

        public TurnoutChangedArgs(int adresse, bool status)
        {
            Adresse = adresse;
            Status = status;
        }
    }
}
