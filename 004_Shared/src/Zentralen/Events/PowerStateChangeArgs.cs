/*
 * Event payload carrying one boolean power State, set by its constructor.
 */
namespace Shared.Zentralen.Events
{
    public class PowerStateChangeArgs : EventArgs
    {
        public bool State { get; set; }

        public PowerStateChangeArgs(bool state)
        {
            State = state;
        }
    }
}
