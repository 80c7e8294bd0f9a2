/*
 * Lists Zugverband records sorted by Name, filtered by a case-insensitive substring match on Name
 * typed into the search box. GetInstance closes any open list before creating a new one and keeps
 * it in the static Instance, which VerbandEdit uses to reload this list after saving. Each key
 * release reloads the data, and Escape clears the search first. The add button and row clicks open
 * VerbandEdit with a new or the selected record.
 */
using Shared;
using Shared.Database;
using Shared.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace Betriebswerk.Views.Loks.Data;


public partial class Verbaende : DataGridWindowBase<VerbaendeViewModel, Verbaende>
{
    public static Verbaende? Instance;

    private Verbaende(Window owner) : base(owner)
    {
        InitializeComponent();
        InputSuche.Focus();
    }

    public static Verbaende GetInstance(Window owner)
    {
        if (Instance != null) Instance.Close();

        Instance = new Verbaende(owner);
        return Instance;
    }

    protected override void InitializeColumns()
    {
        dataGrid.Columns.Add(new DataGridTextColumn
        { Header = "Name", Binding = new Binding("Name"), Width = new DataGridLength(600) });
    }


    protected override string GetDatabaseType()
    {
        return "Zugverband";
    }

    protected override string GetItemName(VerbaendeViewModel viewModel)
    {
        return viewModel.Name;
    }

    protected override async Task<Dictionary<string, Record>> GetRecords()
    {
        // Lowercased once per load; an empty search keeps every record, and "ice" matches a Name
        // such as "ICE Verband".
        var suche = InputSuche.Text.ToLower();
        return await Shared.Database.Database.LoadRecords("Zugverband",
            record => suche == "" || record.GetTextValue("Name").ToLower().Contains(suche), "Name",
            Shared.Database.Database.ASC, Shared.Database.Database.Text);
    }

    protected override void SaveAll()
    {
    }

    private void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        // Starts from a new, unsaved Zugverband record; it reaches the database only when
        // VerbandEdit saves it.
        VerbandEdit.ShowDialog(this, new Record("Zugverband"));
    }

    private void OpenLok_Click(object sender, MouseButtonEventArgs e)
    {
        var viewModel = dataGrid.SelectedItem as VerbaendeViewModel;
        if (viewModel != null) VerbandEdit.ShowDialog(this, viewModel.Record);
    }

    private async void KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            await Reset();
        }
        else
        {
            await LoadData();
        }
    }

    private async Task Reset()
    {
        InputSuche.Text = "";
        await LoadData();
        InputSuche.Focus();
    }

    private async void BtnResetSuche_Click(object sender, RoutedEventArgs e)
    {
        await Reset();
    }
}
