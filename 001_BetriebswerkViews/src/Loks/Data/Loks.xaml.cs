using Betriebswerk.Views.Instandhaltung;
using Betriebswerk.Views.Lager;
using Shared;
using Shared.Database;
using Shared.Settings;
using Shared.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace Betriebswerk.Views.Loks.Data;


/// <summary>
///     The Loks class represents the main window for managing locomotives (Loks) in the application.
///     Loks Hauptfenster
/// </summary>
public partial class Loks : DataGridWindowBase<LoksViewModel, Loks>
{
    /// <summary>
    /// Group the list is limited to; null means every group is shown and no group is preselected
    /// for a new Lok.
    /// </summary>
    private Record? _gruppe;

    /// <summary>
    ///     Indicates whether the Loks window is currently open.
    ///     Ob das Loks-Fenster geoefnet ist
    /// </summary>
    public static Loks? Instance;

    /// <summary>
    ///     Initializes the Loks window with the specified owner window.
    ///     Loks Hauptfenster
    /// </summary>
    /// <param name="owner">
    ///     Das besitzende Fenster
    /// </param>
    private Loks(Window owner) : base(owner)
    {
        InitializeComponent();
        Activated += OnActivated;
    }

    private void OnActivated(object? sender, EventArgs e)
    {
        // Focus is only taken when the search is empty, so returning to the window does not
        // disturb a search in progress.
        if (InputSuche.Text == "") InputSuche.Focus();
    }

    private async Task Init(string? gruppe)
    {
        // A null group name skips the database lookup and leaves the window showing all Loks.
        _gruppe = gruppe != null ? await Shared.Database.Database.LoadRecord("Gruppe", gruppe) : null;
        Title = "Loks '" + (_gruppe?.GetTextValue("Name") ?? "Alle") + "'";
        InputSuche.Focus();
        SettingsStore.GetBoolValue(BetriebswerkModule.GetInstance().Settings_Dev);
    }

    /// <summary>
    ///     Shows the Loks window. If an instance of the Loks window is already open, it closes the existing instance before
    ///     opening a new one.
    ///     Zeigt das Loks-Fenster an. Wenn bereits eine Instanz des Loks-Fensters geöffnet ist, wird die vorhandene Instanz
    ///     geschlossen, bevor eine neue geöffnet wird.
    /// </summary>
    /// <param name="owner">
    ///     Das besitzende Fenster
    /// </param>
    public static async void Show(Window owner,
        string? gruppe = null)
    {
        // Only one Loks window is kept: an open one is closed before the new one replaces
        // Instance.
        if (Instance != null) Instance.Close();

        Instance = new Loks(owner);
        // Init runs before Show so the title and group filter are set before the first load.
        await Instance.Init(gruppe);

        Instance.Show();
    }

    protected override void InitializeColumns()
    {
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
            Width = new DataGridLength(300)
        });
        dataGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "LastUpdate",
            Binding = new Binding("LastUpdate"),
            Width = new DataGridLength(120)
        });
    }

    protected override async Task<Dictionary<string, Record>> GetRecords()
    {
        // The search text is lower-cased here, so matching in GetLoks is case-insensitive only if
        // it also lowers the stored names.
        return await Helper.GetLoks(_gruppe, InputSuche.Text.ToLower());
    }

    protected override string GetDatabaseType()
    {
        return "Lok";
    }

    protected override string GetItemName(LoksViewModel viewModel)
    {
        // Example: Adresse 12 and Name "Rangierlok" give "12 - Rangierlok".
        return viewModel.Adresse + " - " + viewModel.Name;
    }

    protected override void SaveAll()
    {
    }

    protected override void BtnAdd_Click(object sender, RoutedEventArgs e)
    {
        NeueLok.ShowDialog(this, _gruppe?.Id);
    }

    private void OpenLok_Click(object sender, MouseButtonEventArgs e)
    {
        var viewModel = dataGrid.SelectedItem as LoksViewModel;
        if (viewModel != null) LokEdit.ShowDialog(this, viewModel.GetRecord());
    }

    private void BtnEinlagern_Click(object sender, RoutedEventArgs e)
    {
        Einlagern.ShowDialog(this);
    }

    private async void KeyUp(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return)
        {
            // Text of the form "prefix#key" opens the Lok with that key directly; the part after
            // the first "#" is the record id.
            if (InputSuche.Text.Contains("#"))
            {
                var lok = await Shared.Database.Database.LoadRecord("Lok", InputSuche.Text.Split("#")[1], true);
                if (lok != null)
                {
                    // The search is cleared only when the record was found, so an unknown key
                    // leaves the text for correction.
                    InputSuche.Text = "";
                    LokEdit.ShowDialog(this, lok);
                }
            }

            // Return is marked handled so it does not also trigger a reload below.
            e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
            await Reset();
        }
        else
        {
            // Every other key reloads the list, so the grid follows the search text as it is
            // typed.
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
