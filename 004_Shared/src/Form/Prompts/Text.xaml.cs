/*
 * Modal prompt for free text, single- or multi-line; ShowDialog returns the entered text, or null
 * when the window closes without saving, so a saved empty entry ("") is told apart from a cancel.
 */
using System.Windows;
using System.Windows.Input;

namespace Shared.Form.Prompts
{
    public partial class Text : FormWindow
    {
        public string ResultValue { get; private set; }

        private Text(Window owner) : base(owner)
        {
            InitializeComponent();
        }

        public static string ShowDialog(Window owner, string title, string label, string defaultValue = "", bool isMultiline = false)
        {
            var dialog = new Text(owner);

            dialog.Title = title;
            dialog.Label.Content = label;

            if (isMultiline)
            {
                dialog.Value.AcceptsReturn = true;
                // A NaN height is WPF's Auto, letting the box stretch inside the taller 350-unit
                // window.
                dialog.Value.Height = double.NaN;
                dialog.Height = 350;
            }
            else
            {
                dialog.Value.AcceptsReturn = false;
                dialog.Value.Height = 24;
                dialog.Height = 200;

                // Enter saves only in single-line mode; in multi-line mode Enter inserts a line
                // break and only the button saves.
                dialog.Value.KeyDown += (o, e) =>
                {
                    if (e.Key == Key.Enter)
                    {
                        e.Handled = true;
                        dialog.Speichern();
                    }
                };
            }

            // A null default keeps whatever text the box already holds instead of clearing it.
            if (defaultValue != null)
                dialog.Value.Text = defaultValue;

            dialog.Value.CaretIndex = dialog.Value.Text.Length;
            dialog.Value.Focus();

            if (!dialog.ShowDialog().GetValueOrDefault())
                return null;
            else
                return dialog.ResultValue;
        }

        private void Speichern()
        {
            ResultValue = Value.Text;
            DialogResult = true;
            Close();
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            Speichern();
        }
    }
}
