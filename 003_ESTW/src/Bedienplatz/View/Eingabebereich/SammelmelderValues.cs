/*
 * Holds four boolean flags for change notification, for example for data binding. Each setter
 * ignores writes that do not change the value, and otherwise logs the change and raises
 * PropertyChanged with the property's own name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ESTW.Bedienplatz.View.Eingabebereich
{
    public class SammelmelderValues : INotifyPropertyChanged
    {
        private bool _ev;
        private bool _wl;
        private bool _ws;
        private bool _sf;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling setter's property name, so the setters pass no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            Tool.Debug.WriteLine("PropertyChanged: " + propertyName, "SammelmelderValues");
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool EV
        {
            get => _ev;
            set
            {
                // Returning early on equal values keeps repeated writes from raising
                // PropertyChanged or writing a debug line.
                if (value == _ev)
                    return;
                _ev = value;
                OnPropertyChanged();
            }
        }

        public bool WL
        {
            get => _wl;
            set
            {
                if (value == _wl)
                    return;
                _wl = value;
                OnPropertyChanged();
            }
        }

        public bool WS
        {
            get => _ws;
            set
            {
                if (value == _ws)
                    return;
                _ws = value;
                OnPropertyChanged();
            }
        }

        public bool SF
        {
            get => _sf;
            set
            {
                if (value == _sf)
                    return;
                _sf = value;
                OnPropertyChanged();
            }
        }
    }
}
