/*
 * Event payload carrying one boolean connection state, set at construction.
 */
namespace Shared.Zentralen.Events
{
    public class ConnectionStateChangeArgs : EventArgs
    {
        public bool State { get; set; }

        public ConnectionStateChangeArgs(bool state)
        {
            State = state;
        }
    }
}
