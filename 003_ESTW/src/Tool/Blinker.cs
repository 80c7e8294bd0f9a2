/*
 * Gives every subscriber the same blink rhythm from one shared DispatcherTimer that raises
 * BlinkEvent every 750 ms. The timer starts when GetInstance is first called and runs from then
 * on, whether or not callbacks are registered.
 */
using System.Windows.Threading;

namespace ESTW.Tool
{
    public class Blinker
    {
        public event Action BlinkEvent;
        private static Blinker _instance;
        public DispatcherTimer blinkTimer = new()
        {
            Interval = TimeSpan.FromMilliseconds(750)
        };

        private Blinker()
        {
            // The null check skips the tick while no callback is registered.
            blinkTimer.Tick += (s, e) => { BlinkEvent?.Invoke(); };
            blinkTimer.Start();
        }

        public static Blinker GetInstance()
        {
            if (_instance == null) _instance = new Blinker();
            return _instance;
        }
        public void RegisterCallback(Action callback)
        {
            BlinkEvent += callback;
        }

        public void UnRegisterCallback(Action callback)
        {
            BlinkEvent -= callback;
        }
    }
}
