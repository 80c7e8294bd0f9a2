/*
 * Lists locomotives whose decoder now has a newer CV set version than the one last written to
 * them, so they can be reprogrammed. The constructor builds a map from every known decoder name to
 * its current CV set version. GetRecords then loads "Lok" records and keeps only those whose
 * decoder is in that map and whose stored write version is lower. The grid shows both versions
 * side by side, sorted by address, and a double click on a row opens the programming dialog for
 * that loco. Nothing is edited here, so saving does nothing.
 */
using Shared.Database;
using Shared.Decoder;
using Shared.Settings;
using Shared.TrainControl.RollingStock;
using Shared.Views;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Betriebswerk.Views.Loks.Data;

/// <summary>
/// Interaktionslogik für DecoderUpdaten.xaml
/// </summary>
public partial class DecoderUpdaten : DataGridWindowBase<DecoderUpdatenViewModel, DecoderUpdaten>
{
    /// <summary>
    /// Holds the single open window; GetInstance replaces it.
    /// </summary>
    public new static DecoderUpdaten? Instance = null;

    /// <summary>
    /// Maps each decoder name to its current CV set version; a loco whose decoder name is missing
    /// here is never listed.
    /// </summary>
    private Dictionary<string, int> _decoderVersions = new();

    private DecoderUpdaten(Window owner) : base(owner)
    {
        InitializeComponent();
        InitDecoderVersions();
        bool dev = SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev, false);
    }

    public static DecoderUpdaten GetInstance(Window owner)
    {
        // An already open instance is closed first, so Instance only ever refers to the newest
        // window.
        if (Instance != null)
        {
            Instance.Close();
        }
        Instance = new DecoderUpdaten(owner);
        return Instance;
    }

    protected override void InitializeColumns()
    {
        // --- Spalte: Adresse ---
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Adresse",
            Binding = new Binding("Id"),
            Width = new DataGridLength(75)
        });
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Name",
            Binding = new Binding("Name"),
            Width = new DataGridLength(330)
        });

        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "programmiert",
            Binding = new Binding(Locomotive.CvSetWriteVersion),
            Width = new DataGridLength(90),
            ElementStyle = base.GetElementStyleRight()
        });
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "aktuell",
            Binding = new Binding("DecoderVersion"),
            Width = new DataGridLength(60),
            ElementStyle = base.GetElementStyleRight()
        });
        dataGrid.Items.SortDescriptions.Clear();
        // Earlier sort keys are cleared first, so ascending Id is the only sort.
        dataGrid.Items.SortDescriptions.Add(new SortDescription("Id", ListSortDirection.Ascending));
    }
    private void InitDecoderVersions()
    {
        foreach (string decoderName in Tool.GetDecoderList())
        {
            // A repeated decoder name overwrites the earlier entry.
            _decoderVersions[decoderName] = Tool.GetDecoderInstance(decoderName).GetCvSetVersion();
        }
    }

    protected override async Task<Dictionary<string, Record>?> GetRecords()
    {
        return await Database.LoadRecords("Lok", ((tmpRecord) =>
        {
            // A missing write version reads as -1, so a loco never programmed is listed for any
            // known decoder. For example, with current version 3, a stored 2 lists the loco and a
            // stored 3 hides it.
            return _decoderVersions.ContainsKey(tmpRecord.GetTextValue(Locomotive.DecoderValue, "")) && tmpRecord.GetNumberValue(Locomotive.CvSetWriteVersion, -1) < _decoderVersions[tmpRecord.GetTextValue(Locomotive.DecoderValue, "")];

        }));
    }

    protected override void SaveAll()
    {
        //nothing to do
    }

    protected override string GetDatabaseType()
    {
        return "Lok";
    }

    protected override String GetItemName(DecoderUpdatenViewModel viewModel)
    {
        return viewModel.Adresse + " - " + viewModel.Name;
    }

    /// <summary>
    /// Handles the double click on a row of the data grid.
    /// It retrieves the selected loco from the data grid and opens the programming window.
    /// </summary>
    /// <param name="sender">The object that raised the event.</param>
    /// <param name="e">The event data containing information about the mouse button event.</param>
    private void OpenLok_Click(object sender, MouseButtonEventArgs e)
    {
        // With no selection, or a row that is not a DecoderUpdatenViewModel, nothing happens.
        if (dataGrid.SelectedItem is DecoderUpdatenViewModel selectedViewModel)
        {
            // Öffne Programmierung für die Lok
            Betriebswerk.Views.Loks.Tools.Programmieren.ShowDialog(this, selectedViewModel.GetRecord().Id);
        }
    }
}
