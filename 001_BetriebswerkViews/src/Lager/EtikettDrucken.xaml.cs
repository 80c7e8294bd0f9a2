/*
 * Prints QR-code labels. The user picks a type (Box, Regal or Lok) and builds a number with
 * on-screen digit buttons or the keyboard. Print_Click asks for a copy count and sends the type
 * text and the number to PrintService. NummerFocus puts the caret at the end after each change, so
 * input keeps appending.
 */
using Shared;
using Shared.Form.Prompts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    public partial class EtikettDrucken : FormWindow
    {
        private EtikettDrucken(Window owner, string typ, string value = "") : base(owner)
        {
            InitializeComponent();
            PreviewTextInput += Main_PreviewTextInput;
            Typ.Items.Add("Box");
            Typ.Items.Add("Regal");
            Typ.Items.Add("Lok");
            Typ.SelectedItem = typ;
            Nummer.Text = value;
            NummerFocus();
        }

        public static void ShowDialog(Window owner, string typ, string value = "")
        {
            new EtikettDrucken(owner, typ, value).ShowDialog();
        }

        private void Digit_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Content is string digit)
            {
                // A number containing '-' is replaced. Two-character buttons keep the part before
                // the dash, e.g. "12-3" then "05" gives "1205"; any other button starts over, so
                // "7" gives "7".
                if (Nummer.Text.Contains("-"))
                {
                    if (digit.Length == 2)
                        Nummer.Text = Nummer.Text.Substring(0, Nummer.Text.IndexOf('-'));
                    else
                        Nummer.Text = string.Empty;
                }
                Nummer.Text += digit;
                NummerFocus();
            }
        }

        private void NummerFocus()
        {
            Nummer.Focus();
            Nummer.CaretIndex = Nummer.Text.Length;
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Nummer.Text = string.Empty;
            NummerFocus();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Text typed anywhere in the window is appended to the end of Nummer, whichever control
        /// has focus.
        /// </summary>
        private void Main_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Nummer.Text += e.Text;
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            double? copies = Number.ShowDialog(this, "Anzahl", "Wieviele sollen gedruckt werden?", 1);
            if (copies == null)
                return;
            // The count is truncated to whole copies, e.g. 2.7 prints 2. Numbers with '-' stay for
            // the next print; others are cleared.
            PrintService.PrintQrCode(Typ.Text, Nummer.Text, (int)copies.Value);
            if (!Nummer.Text.Contains('-'))
                Nummer.Text = string.Empty;
            NummerFocus();
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            if (Nummer.Text.Length > 0)
                Nummer.Text = Nummer.Text.Substring(0, Nummer.Text.Length - 1);
            NummerFocus();
        }

    }
}
