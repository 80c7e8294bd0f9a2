using ESTW.Tool;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz
{
    /// <summary>
    /// Melder for the Bedienplatz.
    /// </summary>
    public class Melder : UserControl
    {
        private TextBlock melder;
        private Canvas container;

        /// <summary>
        /// Color if the Melder is active.
        /// </summary>
        private SolidColorBrush _activeColor;

        /// <summary>
        /// Color if the Melder is inactive.
        /// </summary>
        private SolidColorBrush _inActiveColor;
        /// <summary>
        /// State of the Melder.
        /// </summary>
        private bool _active;

        /// <summary>
        /// Constructor for the melder.
        /// </summary>
        /// <param name="name">Text inside the Melder.</param>
        public Melder(string name)
        {
            container = new Canvas();
            this.Content = container;

            melder = new TextBlock
            {
                Text = name,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                FontFamily = App.FontFamily
            };
            container.Children.Add(melder);
        }

        /// <summary>
        /// Toggles between Visible and Collapsed on each Blinker tick; it is only registered while
        /// the Melder is active.
        /// </summary>
        private void BlinkCallback()
        {
            melder.Visibility = melder.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Updates the visual information for the melder.
        /// </summary>
        private void UpdateMelder()
        {
            // Either brush may still be null while the other is being set, since each property
            // setter calls this on its own.
            this.Foreground = _active ? _activeColor : _inActiveColor;

            // add blink
            if (_active)
            {
                // Registering runs on every update while active, so whether repeated registration
                // of the same callback stacks depends on Blinker.
                Blinker.GetInstance().RegisterCallback(this.BlinkCallback);
            }
            else
            {
                Blinker.GetInstance().UnRegisterCallback(this.BlinkCallback);
            }

            // always show melder, we have the callback that hides it
            melder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Color if the melder is active.
        /// </summary>
        public SolidColorBrush ActiveColor
        {
            get
            {
                return _activeColor;
            }
            set
            {
                _activeColor = value;
                this.UpdateMelder();
            }
        }


        /// <summary>
        /// Color if the melder is inactive.
        /// </summary>
        public SolidColorBrush InActiveColor
        {
            get
            {
                return _inActiveColor;
            }
            set
            {
                _inActiveColor = value;
                this.UpdateMelder();
            }
        }

        /// <summary>
        /// State if the melder is either active or inactive.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active;
            }
            set
            {
                // Every assignment reapplies colour and blink registration, even when the value
                // did not change.
                _active = value;

                UpdateMelder();

            }
        }
    }
}
