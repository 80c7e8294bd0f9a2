/*
 * Edits one storage booking in a modal dialog that opens only through the static ShowDialog. The
 * constructor reads the booking's related item once, and its EAN decides everything else. An item
 * without an EAN gets an editable description and a hidden quantity. An item with an EAN shows the
 * quantity and a disabled description. Save and delete follow the same split, and both end in
 * CloseReload, which refreshes the list window, refocuses the owner and closes.
 */
using System.Windows;
using Betriebswerk.Views.Loks.Data;
using Shared;
using Shared.Database;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// Interaktionslogik für EinlagerungBearbeiten.xaml
    /// </summary>
    public partial class EinlagerungBearbeiten : FormWindow
    {
        /// <summary>
        /// Related item of the booking, read once in the constructor; its EAN chooses which input
        /// is editable and which record Save writes.
        /// </summary>
        Record _gegenstand;
     
        private EinlagerungBearbeiten(Window owner, Record einlagerung) : base(owner)
        {
          InitializeComponent();
          this.record = einlagerung;
          _gegenstand = record.GetRelationValue("Gegenstand");
          
          // The inputs are filled on Loaded, once the XAML elements are ready, not in the
          // constructor.
          this.Loaded += OnLoadedLocal;

        }

        /// <summary>
        /// The constructor is private, so this is the only way to open the dialog; the call returns
        /// after the window has closed.
        /// </summary>
        public static void ShowDialog(Window owner, Record einlagerung)
        {
          new EinlagerungBearbeiten(owner, einlagerung).ShowDialog();
        }

        private void OnLoadedLocal(object sender, EventArgs e)
        {
          InputGegenstand.Text = _gegenstand.GetTextValue("Beschreibung", "");
          InputGegenstand.IsEnabled = _gegenstand.GetTextValue("EAN", "")=="";
          InputMenge.Visibility = _gegenstand.GetTextValue("EAN", "")==""?Visibility.Collapsed : Visibility.Visible;
          InputMenge.Text = record.GetTextValue("Menge", "");
        }

        private async void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Einlagerung löschen", "Abfrage", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
              return;
            }
            
            // An item without an EAN is deleted along with its booking; an item with an EAN stays
            // and only the booking is removed.
            if (_gegenstand?.GetTextValue("EAN", "") == "")
            {
              await Shared.Database.Database.DeleteRecord(_gegenstand);
            }
            
            
            await Shared.Database.Database.DeleteRecord(record);
            
            CloseReload();
        }

        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // If _gegenstand is null the comparison is false, so the quantity branch runs.
            if (_gegenstand?.GetTextValue("EAN", "") == "")
            {
                _gegenstand.SetValue("Beschreibung", InputGegenstand.Text);
              await Shared.Database.Database.SaveRecord(_gegenstand);
            }
            else
            {
              record.SetValue("Menge", InputMenge.Text);
              await Shared.Database.Database.SaveRecord(record);
            }

            CloseReload();
        }

        private async void CloseReload()
        {
            // Reloads the list window's data so the edit shows there before control returns to the
            // owner.
            await Views.Lager.Einlagerungen.instance?.LoadData();
            Owner.Focus();
            Close();
        }
    }
}
