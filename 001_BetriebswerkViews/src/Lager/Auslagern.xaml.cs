/*
 * Takes a quantity of an item out of a storage location, using three text fields for location, EAN
 * and quantity. Enter moves focus from field to field, and Enter in the last field submits, as the
 * Auslagern button does. The item is found by an exact EAN match among all Gegenstand records and
 * passed to Helper.GegenstandAuslagern with the location text and the parsed quantity. Success
 * clears the form for the next entry, and every failure beeps and shows a message.
 */
using Betriebswerk.Views.Lager;
using Shared;
using Shared.Form.Prompts;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    public partial class Auslagern : FormWindow
    {
        public static void ShowDialog(Window owner)
        {
            new Auslagern(owner).ShowDialog();
        }

        private Auslagern(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
        }

        private void OnLoadedLocal(object sender, EventArgs e)
        {
            ResetFields();

            // With the module's dev setting on, the form is filled with fixed sample values after
            // the reset, so a submit can be tried without typing anything.
            if (Shared.Settings.SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev, false))
            {
                Lagerort.Text = "Box#32";
                EAN.Text = "4038264023820";
                Menge.Text = "1";
            }
        }

        private void Lagerort_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Helper.FocusField(EAN);
                // Marking Enter as handled stops the text box and window from processing the key
                // any further.
                e.Handled = true;
            }
        }

        private void EAN_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Helper.FocusField(Menge);
                e.Handled = true;
            }
        }

        private void Menge_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckAulsagern();
                e.Handled = true;
            }
        }

        private bool CheckFilled(TextBox field)
        {
            if (field.Text == "")
            {
                Helper.FocusField(field);
                return false;
            }
            return true;
        }

        private void FeeedbackError(string message)
        {
            Console.Beep();
            ShowFeedback(Icon.Error);
            MessageBox.Show(this, message);
        }

        private async void CheckAulsagern()
        {
            // The fields are checked in order and checking stops at the first empty one, which
            // gets focus. If only Menge is empty, focus lands on Menge.
            if (!CheckFilled(Lagerort) || !CheckFilled(EAN) || !CheckFilled(Menge))
            {
                return;
            }

            // Every Gegenstand record is loaded and filtered on exact EAN text. With no match,
            // FirstOrDefault yields a default pair whose Value is null, which leads to the
            // not-found branch.
            var gegenstand = (await Shared.Database.Database.LoadRecords("Gegenstand", tmp =>
            {
                return tmp.GetTextValue("EAN", "") == EAN.Text;
            })).FirstOrDefault().Value;

            if (gegenstand != null)
            {
                // A non-numeric Menge is reported as an error and focus returns to the Menge field.
                if (!int.TryParse(Menge.Text, out int menge))
                {
                    FeeedbackError("Ungültige Menge!");
                    Helper.FocusField(Menge);
                    return;
                }
                // A false result is reported as the quantity not being present at that location.
                // The fields stay filled so the entry can be corrected.
                if (await Helper.GegenstandAuslagern(gegenstand, Lagerort.Text, menge))
                {
                    ResetFields();
                    ShowFeedback(Icon.OK);
                } else
                {
                    FeeedbackError("Die gewählte Menge ist am Lagerort nicht vorhanden!");
                }
            }
            else
            {
                FeeedbackError("Gegenstand nicht gefunden!");
            }
        }

        private void ResetFields()
        {
            Lagerort.Text = "";
            EAN.Text = "";
            Menge.Text = "";
            Helper.FocusField(Lagerort);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            ResetFields();
        }

        private void Auslagern_Click(object sender, RoutedEventArgs e)
        {
            CheckAulsagern();
        }
    }
}
