/*
 * A scanner-driven booking dialog: the user scans a storage place, then an item, and Return or
 * Save books it. CheckEinlagern routes by the item text. "Type#Id" labels go to locomotive or box
 * booking, 12 to 13 digit codes go to articles after a quantity prompt, and anything else becomes
 * a new free-text Gegenstand. Success shows feedback 1, while errors beep, show feedback 3 and a
 * message. The form is cleared after bookings and on every Loaded and Activated event, so
 * switching windows discards partial input.
 */
using Shared;
using Shared.Database;
using Shared.Form;
using Shared.Settings;
using Shared.Views;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    public partial class Einlagern : FormWindow
    {
        private Einlagern(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += OnLoadedLocal;
            Activated += OnActivated;
        }

        #region Eventsteuerung
        /// <summary>
        /// Clears all input each time the window becomes active again.
        /// </summary>
        private void OnActivated(object sender, System.EventArgs e)
        {
            Reset();
        }

        #endregion
        public static void ShowDialog(Window owner)
        {
            new Einlagern(owner).ShowDialog();
        }
        private void OnLoadedLocal(object sender, System.EventArgs e)
        {
            Reset();
            // In developer mode sample labels are filled in and a booking starts at once; the call
            // is not awaited, so the handler returns before it finishes.
            if (SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev, false))
            {
                InputLagerort.Text = "Box#49";
                InputGegenstand.Text = "Lok#688";
                CheckEinlagern();
            }
        }
        private async void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Return in any field moves focus to the item field and then tries the booking;
            // e.Handled stops the key from being processed further.
            if (e.Key == Key.Return)
            {
                Helper.FocusField(InputGegenstand);
                await CheckEinlagern();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Error path: an audible beep and feedback state 3, then a modal message.
        /// </summary>
        private void FeeedbackError(string message)
        {
            System.Console.Beep();
            ShowFeedback(3);
            MessageBox.Show(this, message);
        }

        /// <summary>
        /// Shows the quantity field preset to 1 with the caret at the end, so another Return
        /// confirms a quantity of 1.
        /// </summary>
        private void EnableMenge()
        {
            LabelMenge.Visibility = Visibility.Visible;
            InputMenge.Visibility = Visibility.Visible;
            InputMenge.Text = "1";
            InputMenge.CaretIndex = InputMenge.Text.Length;
            Helper.FocusField(InputMenge);
        }

        private async Task CheckEinlagern()
        {
            // If either field is empty, the method returns silently, so scanning the place and
            // pressing Return just waits for the item.
            if (InputLagerort.Text == "" || InputGegenstand.Text == "")
            {
                return;
            }
            if (InputGegenstand.Text.Contains("#"))
            {
                // Locomotives and boxes split the place label into type and number at the '#'.
                if (!InputLagerort.Text.Contains("#"))
                {
                    FeeedbackError("Lagerort ungültig: " + InputLagerort.Text);
                    return;
                }
                // The part before '#' picks the handler; for example, "Lok#688" goes to
                // LagereLokEin.
                switch (InputGegenstand.Text.Split("#")[0])
                {

                    case "Lok":
                        await LagereLokEin();
                        break;
                    case "Box":
                        await LagereBoxEin();
                        break;
                    default:
                        MessageBox.Show(this, "Unbekannter Typ: " + InputGegenstand.Text.Split("#")[0]);
                        break;
                }
                // The form is reset after all three branches, including an unknown type.
                Reset();

            }
            else
            {
                // A 12 or 13 digit code such as 4012345678901 is an article. On the first pass the
                // quantity is empty, so the field is shown and a second Return is needed.
                if (InputGegenstand.Text.Length >= 12 && InputGegenstand.Text.Length <= 13 && InputGegenstand.Text.All(char.IsDigit))
                {
                    if (InputMenge.Text == "")
                    {
                        EnableMenge();
                        return;
                    }
                    // Any non-digit quantity reopens the field, reset to 1.
                    if (!InputMenge.Text.All(char.IsDigit))
                    {
                        FeeedbackError("Menge nicht numerisch!");
                        EnableMenge();
                        return;
                    }
                    await LagereArtikelEin();
                    Reset();
                    return;
                }
                // Any other text is booked as a new Gegenstand without a quantity.
                await LagereGegenstandEin();
                Reset();
            }
        }


        private async Task LagereBoxEin()
        {
            // Here the scanned item is the box and the scanned place names the compartment; '-' in
            // the compartment id becomes '_'. Both need a '#' part or Split(...)[1] throws.
            var record = await Database.LoadRecord("Box", InputGegenstand.Text.Split("#")[1], false);
            record.SetValue("Lagerort", new LazyRecord("Fach", InputLagerort.Text.Split("#")[1].Replace("-", "_"), ""));
            await Database.SaveRecord(record);
            ShowFeedback(1);
        }

        /// <summary>
        /// Books a locomotive part into the place named by "Type#Id".
        /// </summary>
        private async Task LagereLokEin()
        {
            string lokId = InputGegenstand.Text.Split("#")[1];
            string subRecord = "A";
            // For example, "688-B" gives loco 688 with part B. Without '-' the part is A, and only
            // the first '-' splits.
            if (lokId.Contains("-"))
            {
                subRecord = lokId.Substring(lokId.IndexOf("-") + 1);
                lokId = lokId.Substring(0, lokId.IndexOf("-"));
            }
            var lok = await Database.LoadRecord("Lok", lokId);
            // An unknown loco is created and saved so the booking can refer to it.
            if (lok == null)
            {
                lok = new Record("Lok", lokId);
                await Database.SaveRecord(lok);
            }
            // Each part keeps its own booking under "Einlagerung-<part>". An existing booking is
            // reused, so booking again moves it to the new place.
            var einlagerung = lok.GetRelationValue("Einlagerung-" + subRecord);
            if (einlagerung == null)
            {
                einlagerung = new Record("Einlagerung");
                einlagerung.SetValue("Gegenstand", new LazyRecord("Lok", lok.Id, ""));
            }
            // "Box#49" becomes type Box with id 49; a label without '#' makes lagerort[1] throw.
            var lagerort = InputLagerort.Text.Split("#");
            einlagerung.SetValue("Lagerort", new LazyRecord(lagerort[0], lagerort[1]));
            // The booking is stored before the loco refers to it.
            await Database.SaveRecord(einlagerung);
            lok.SetValue("Einlagerung-" + subRecord, einlagerung);
            await Database.SaveRecord(lok);
            ShowFeedback(1);
        }

        private async Task LagereArtikelEin()
        {
            // This is an exact EAN match. On no match, FirstOrDefault gives a default pair whose
            // Value is null.
            var key = (await Database.LoadRecords("Gegenstand",
                (record) => record.GetTextValue("EAN", "") == InputGegenstand.Text)).FirstOrDefault();
            Record result = key.Value;
            if (result == null)
            {
                // An unknown code gets the "EAN:" placeholder description that EANUnbekannt later
                // tries to resolve.
                result = new Record("Gegenstand");
                result.SetValue("Beschreibung", "EAN:" + InputGegenstand.Text);
            }

            // Only digits have been checked, so a very long quantity is rejected here.
            if (!int.TryParse(InputMenge.Text, out int menge))
            {
                FeeedbackError("Menge zu groß!");
                return;
            }
            await SaveGegenstand(result, menge);
        }

        private async Task LagereGegenstandEin()
        {
            // Always creates a new record, even if one with the same description exists.
            Record result = new Record("Gegenstand");
            result.SetValue("Beschreibung", InputGegenstand.Text);
            await SaveGegenstand(result);
        }

        /// <summary>
        /// menge defaults to 0 for free-text items booked without a quantity.
        /// </summary>
        private async Task SaveGegenstand(Record gegenstand, int menge = 0)
        {
            // A new booking splits the place label at the '#'; an existing one is found by the label.
            if (!InputLagerort.Text.Contains("#") && gegenstand.GetRelationValue("Einlagerung-" + InputLagerort.Text) == null)
            {
                FeeedbackError("Lagerort ungültig: " + InputLagerort.Text);
                return;
            }
            await Helper.GegenstandEinlagern(gegenstand, InputLagerort.Text, menge);
            ShowFeedback(1);
        }

        /// <summary>
        /// Clears all three fields, hides the quantity row and focuses the place field, so the next
        /// scan starts a fresh booking.
        /// </summary>
        private void Reset()
        {
            InputLagerort.Text = "";
            InputGegenstand.Text = "";
            InputMenge.Text = "";
            LabelMenge.Visibility = Visibility.Collapsed;
            InputMenge.Visibility = Visibility.Collapsed;
            Helper.FocusField(InputLagerort);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void EtikettDrucken_Click(object sender, RoutedEventArgs e)
        {
            // Opens the label dialog preset to type Lok.
            Views.Lager.EtikettDrucken.ShowDialog(this, "Lok", "");
        }

        /// <summary>
        /// The Save button runs the same check as Return but does not move focus first.
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            await CheckEinlagern();
        }
    }
}
