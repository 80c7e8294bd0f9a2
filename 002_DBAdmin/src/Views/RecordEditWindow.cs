using System.Text.Json;
using System.Windows;
using Shared.Database;

namespace DBAdmin.Views;

/// <summary>
/// Edits the stored text of one record (a JSON list of cells) and saves the edited text as it is.
/// </summary>
public partial class RecordEditWindow : Window
{
    private readonly string _typ;
    private readonly string _id;

    public RecordEditWindow(string typ, string id)
    {
        InitializeComponent();
        _typ = typ;
        _id = id;
        RecordInfo.Text = $"Tabelle '{typ}', Datensatz '{id}'";
        Loaded += OnLoadedLocal;
    }

    private async void OnLoadedLocal(object sender, RoutedEventArgs e)
    {
        RecordText.Text = await Database.LoadRawRecord(_typ, _id) ?? "";
    }

    private async void Speichern_Click(object sender, RoutedEventArgs e)
    {
        // Text that is not a list of cells with keys would load back as an empty record, so it is
        // not saved.
        List<Cell> cells = null;
        try
        {
            cells = JsonSerializer.Deserialize<List<Cell>>(RecordText.Text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException) { }
        if (cells == null || cells.Any(c => string.IsNullOrEmpty(c?.Key)))
        {
            MessageBox.Show(this, "Der Text ist kein gültiger Datensatz (JSON-Liste von Feldern mit Key, Value, Type).",
                "Datensatz bearbeiten", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (!await Database.SaveRawRecord(_typ, _id, RecordText.Text))
        {
            MessageBox.Show(this, "Der Datensatz konnte nicht gespeichert werden.", "Datensatz bearbeiten",
                MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        DialogResult = true;
    }
}
