/*
 * Shows storage bookings in a grid with a text filter and opens the matching editor on double
 * click. LoadData builds a private full list of view models from "Einlagerung" records but leaves
 * the grid alone. Search then copies that list into the bound DataRows and drops rows whose
 * description lacks the search text, so fresh data needs LoadData followed by Search, as
 * ReloadData does. A single window is kept in the static instance and shown again by Show. It
 * reloads on every activation after initialization and on the refresh button.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Betriebswerk.Views.Loks.Data;
using Shared;
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Lager
{
  /// <summary>
    /// Interaktionslogik für Einlagerungen.xaml
    /// </summary>
    public partial class Einlagerungen : DataGridWindowBase<EinlagerungViewModel, Einlagerungen>
    {
        /// <summary>
        /// Unfiltered view models from the last LoadData; Search rebuilds DataRows from this list,
        /// so filtering needs no database call.
        /// </summary>
        List<EinlagerungViewModel> _dataRowsOriginal;


        private Einlagerungen(Window owner) : base(owner)
        {
          InitializeComponent();
          DataRows = new ObservableCollection<EinlagerungViewModel>();

          // Reloading on activation brings in changes made in the dialogs when this window comes
          // back to the front.
          this.Activated += OnActivated;
          
          ContentInitialized += (sender, e) =>
          {
            // First fill of the grid, taken from _dataRowsOriginal once the base reports the
            // content as initialized.
            Search();
          };
        }
        
        async Task ReloadData()
        {
          await LoadData();
          Search();
        }

        async void OnActivated(object sender, EventArgs e)
        {
          // Activations before initialization has finished are ignored.
          if (Initialized)
          {
            await ReloadData();
          }
        }

        public static void Show(Window owner)
        {
            // The one instance is reused, so a second call shows the existing window instead of
            // opening another.
            if (instance == null)
            {
                instance = new Einlagerungen(owner);
            }
            instance.Show();
        }
        
      protected override void InitializeColumns()
      {
        dataGrid.Columns.Add(new DataGridTextColumn { Header = "Lagerort", Binding = new Binding("LagerortBeschreibung"), Width = new DataGridLength(80, DataGridLengthUnitType.Pixel)});
        dataGrid.Columns.Add(new DataGridTextColumn { Header = "Beschreibung", Binding = new Binding("Beschreibung"), Width = new DataGridLength(435, DataGridLengthUnitType.Pixel)});
        dataGrid.Columns.Add(new DataGridTextColumn { Header = "Menge", Binding = new Binding("Menge"), Width = new DataGridLength(50, DataGridLengthUnitType.Pixel), ElementStyle = GetElementStyleRight()});
        // Rows are sorted ascending by description; the binding paths match EinlagerungViewModel
        // properties.
        dataGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Beschreibung", System.ComponentModel.ListSortDirection.Ascending));
      }
      
      public override async Task LoadData()
      {
          // A fresh list replaces the previous one; the grid keeps showing old rows until Search
          // runs.
          _dataRowsOriginal = new List<EinlagerungViewModel>();

          var records = await GetRecords();

          foreach (var rec in records.Values)
          {
              _dataRowsOriginal.Add(CreateViewModel(rec));
          }
      }
      
      protected override string GetDatabaseType()
      {
          return "Einlagerung";
      }
      
      protected override EinlagerungViewModel CreateViewModel(Record record)
      {
          EinlagerungViewModel einlagerung = new EinlagerungViewModel(record);
          einlagerung.Gegenstand = record.GetRelationValue("Gegenstand");
          einlagerung.Lagerort = record.GetRelationValue("Lagerort");

          // Only items of type "Gegenstand" get a quantity. A "Lok" gets its name plus id, so a
          // Lok named "Dampflok" with id 7 reads "Dampflok (#7)". Any other type, or a missing
          // item, leaves description and quantity untouched.
          switch (einlagerung.Gegenstand?.Typ)
          {
              case "Gegenstand":
                  einlagerung.Beschreibung = einlagerung.Gegenstand?.GetTextValue("Beschreibung", "");
                  einlagerung.Menge = record.GetNumberValue("Menge", 0);
                  break;
              case "Lok":
                  einlagerung.Beschreibung = einlagerung.Gegenstand.GetTextValue("Name", "") + " (#" + einlagerung.Gegenstand.Id + ")";
                  break;
          }
          
          return einlagerung;
      }
      
      protected override string GetItemName(EinlagerungViewModel viewModel)
      {
          return viewModel.Beschreibung;
      }

      void Search()
      {
          // Each search starts from the full list, so the filter can narrow as well as widen.
          DataRows.Clear();

          foreach (var dataRow in _dataRowsOriginal)
          {
              DataRows.Add(dataRow);
          }

          if (InputSuche.Text.Length > 0)
          {
              var text = InputSuche.Text.ToLower();
              // The loop runs backwards so RemoveAt does not shift rows still to be checked.
              // Example: input "Schr" becomes "schr" and keeps "Schraube M6".
              for (var i = DataRows.Count - 1; i >= 0; i--)
              {
                  if (DataRows[i].Beschreibung.ToLower().IndexOf(text) < 0 &&
                      DataRows[i].Beschreibung.IndexOf(text) < 0)
                  {
                      DataRows.RemoveAt(i);
                  }
              }
          }

          UpdateDatensaetzeCount();
      }
      
      protected override void SaveAll()
      {

      }
      
      void KeyUp(object sender, KeyEventArgs e)
      {
          // Escape clears the filter; every other key reruns it, so the grid follows each
          // keystroke.
          if (e.Key == Key.Escape)
          {
              Reset(true);
          }
          else
          {
              Search();
          }
      }
      
      void Reset(bool reset = true)
      {
          // With the text empty, the following Search restores all rows.
          InputSuche.Text = "";
          InputSuche.Focus();
          Search();
      } 
      
      void BtnResetSuche_Click(object sender, RoutedEventArgs e)
      {
          Reset(true);
      }

      void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
          if (dataGrid.SelectedItem == null)
          {
            // A double click that selects no row does nothing.
            return;
          }
          
          EinlagerungViewModel einlagerung = (EinlagerungViewModel) dataGrid.SelectedItem;
          
          // Item bookings open the booking editor with the booking record, and locomotives open
          // the locomotive editor with the item record. Other types do nothing.
          switch (einlagerung.Gegenstand?.Typ)
          {
            case "Gegenstand":       
              EinlagerungBearbeiten.ShowDialog(this, einlagerung.Record);
              break;
            case "Lok":     
              LokEdit.ShowDialog(this, einlagerung.Gegenstand);
              break;
          }
      }

      void BtnEinlagern_Click(object sender, RoutedEventArgs e)
      {
          // Opens the booking dialog with this window as owner.
          Einlagern.ShowDialog(this);
      }
      private void BtnAuslagern_Click(object sender, RoutedEventArgs e)
        {
          Auslagern.ShowDialog(this);
        }
        private async void BtnAktualisieren_Click(object sender, RoutedEventArgs e)
        {
            // Same reload and filter as on activation, started by hand.
            await ReloadData();
        }
        
    }
}
