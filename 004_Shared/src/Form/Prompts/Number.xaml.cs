/*
 * Modal prompt for a number: ShowDialog builds the window, fills in title, label and default text,
 * and returns the parsed double, or null when the window closes without a valid entry. Enter in
 * the text box and the save button both go through Speichern.
 */
using System.Windows;
using System.Windows.Input;

namespace Shared.Form.Prompts
{
    public partial class Number : FormWindow
    {
        public double? ResultValue { get; private set; }

        private Number(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static double? ShowDialog(Window owner, string title, string label, int? defaultValue = null)
        {
            // The int overload turns its default into text and passes it on to the string
            // overload; null stays null.
            return ShowDialog(owner, title, label, (defaultValue == null) ? null : defaultValue.ToString());
        }

        public static double? ShowDialog(Window owner, string title, string label, string defaultValue = null)
        {
            var dialog = new Number(owner);

            dialog.Title = title;
            dialog.Label.Content = label;
            if (defaultValue != null)
                dialog.Value.Text = defaultValue;
            dialog.Value.KeyDown += (o, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    dialog.Speichern();
                }
            };
            dialog.Value.CaretIndex = dialog.Value.Text.Length;
            dialog.Value.Focus();
            if (!dialog.ShowDialog().GetValueOrDefault())
                return null;
            else
                return dialog.ResultValue;
        }

        private void Speichern()
        {
            // Parsing follows the current culture; text that doesn't parse leaves DialogResult
            // unset, so Close makes ShowDialog return null, e.g. "abc" closes the prompt with
            // null.
            if (double.TryParse(Value.Text, out double val))
            {
                ResultValue = val;
                DialogResult = true;
            }

            Close();
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            Speichern();
        }
    }
}
