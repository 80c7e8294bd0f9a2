using Shared;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// Moves a quantity of an item (by EAN) from one place to another, field by field as with
    /// Auslagern: a scanner's Return walks Von, Nach, EAN, Menge and then moves.
    /// </summary>
    public partial class Umlagern : FormWindow
    {
        public static void ShowDialog(Window owner)
        {
            new Umlagern(owner).ShowDialog();
        }

        private Umlagern(Window owner) : base(owner)
        {
            InitializeComponent();
            Loaded += (sender, e) => ResetFields();
        }

        private void Field_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CheckUmlagern();
                e.Handled = true;
            }
        }

        private void FeedbackError(string message)
        {
            Console.Beep();
            ShowFeedback(Icon.Error);
            MessageBox.Show(this, message);
        }

        private async void CheckUmlagern()
        {
            // Focus goes to the first empty field; the move starts once all four are filled.
            foreach (var field in new[] { Von, Nach, EAN, Menge })
            {
                if (field.Text == "")
                {
                    Helper.FocusField(field);
                    return;
                }
            }
            if (!int.TryParse(Menge.Text, out int menge) || menge <= 0)
            {
                FeedbackError("Menge nicht numerisch!");
                return;
            }

            var gegenstand = (await Shared.Database.Database.LoadRecords("Gegenstand",
                tmp => tmp.GetTextValue("EAN", "") == EAN.Text)).FirstOrDefault().Value;
            if (gegenstand == null)
            {
                FeedbackError("Gegenstand nicht gefunden!");
            }
            else if (!Nach.Text.Contains("#") && gegenstand.GetRelationValue("Einlagerung-" + Nach.Text) == null)
            {
                // A new booking splits the place label at the '#'.
                FeedbackError("Lagerort ungültig: " + Nach.Text);
            }
            else if (await Helper.GegenstandUmlagern(gegenstand, Von.Text, Nach.Text, menge))
            {
                ResetFields();
                ShowFeedback(Icon.OK);
            }
            else
            {
                FeedbackError("Die gewählte Menge ist am Lagerort nicht vorhanden!");
            }
        }

        private void ResetFields()
        {
            Von.Text = Nach.Text = EAN.Text = Menge.Text = "";
            Helper.FocusField(Von);
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            ResetFields();
        }

        private void Umlagern_Click(object sender, RoutedEventArgs e)
        {
            CheckUmlagern();
        }
    }
}
