/*
 * Browses, searches, pages, edits and deletes database records in a grid. RecordRow turns each
 * record into strings for binding, with a Display entry for each value. MainWindow fills _rows
 * from either one selected type (LoadType) or a text search over one or all types (RunSearch),
 * sorts them with BuildSortKey, and RefreshGrid shows one page of them. RefreshGrid rebuilds the
 * columns on every call. _searchMode and _lastSearchText record which view is active, so
 * ReloadCurrent can rebuild that same view after an edit, a delete or a reset. _initialized blocks
 * the selection handlers until OnLoaded has restored the saved page size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DBAdmin.Views;
using Shared.Database;
using Shared.Settings;

namespace DBAdmin;

/// <summary>
/// One grid row: Typ is the table the record came from, and Display maps each column name to its
/// value as a string for the indexer bindings made in BuildColumns.
/// </summary>
public class RecordRow
{
    public string Typ { get; set; } = "";
    public string Id { get; set; } = "";
    public Dictionary<string, string> Display { get; set; } = new();
    public Record? Record { get; set; }

    public static RecordRow Create(string typ, Record record)
    {
        var row = new RecordRow { Typ = typ, Id = record.Id, Record = record };
        foreach (var c in record.Values)
        {
            // Null keys are skipped, and if a key repeats, the first value is kept; a null value
            // is shown as an empty string.
            if (c.Key == null || row.Display.ContainsKey(c.Key))
                continue;
            row.Display[c.Key] = c.Value?.ToString() ?? "";
        }
        return row;
    }
}

public partial class MainWindow : Window
{
    /// <summary>
    /// INI key under which the chosen page-size text is stored and read back at startup.
    /// </summary>
    private const string PageSizeSettingKey = "DBAdminPageSize";
    /// <summary>
    /// Page-size item text that GetPageSize turns into int.MaxValue, so every row fits on one page.
    /// </summary>
    private const string PageSizeAll = "Alle";

    private List<RecordRow> _rows = new();
    private int _currentPage = 1;
    private bool _searchMode;
    private string _lastSearchText = "";
    /// <summary>
    /// Stays false until OnLoaded has selected the saved page size, so that restoring it does not
    /// write the INI file or refresh an empty grid.
    /// </summary>
    private bool _initialized;

    public MainWindow()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Closing += OnClosing;
    }

    private void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        // Closing this window shuts down the whole application.
        Application.Current.Shutdown();
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        var savedValue = IniParser.GetString(PageSizeSettingKey, "50");
        foreach (ComboBoxItem item in PageSizeBox.Items)
        {
            if ((string)item.Content == savedValue)
            {
                PageSizeBox.SelectedItem = item;
                break;
            }
        }
        // If no item matches the saved text, the second item in the box is selected instead.
        if (PageSizeBox.SelectedItem == null)
            PageSizeBox.SelectedIndex = 1;

        _initialized = true;
        await LoadTypes();
    }

    private async Task LoadTypes()
    {
        var selected = TypesList.SelectedItem as string;
        var types = await Database.GetTypes();
        TypesList.ItemsSource = types;
        // Keeps the previous type selected after a refresh, but only if that type still exists.
        if (selected != null && types.Contains(selected))
            TypesList.SelectedItem = selected;
    }

    private int GetPageSize()
    {
        var item = PageSizeBox.SelectedItem as ComboBoxItem;
        var value = item?.Content as string ?? "50";
        if (value == PageSizeAll)
            return int.MaxValue;
        // Text that is not a number falls back to 50 rows.
        return int.TryParse(value, out var n) ? n : 50;
    }

    /// <summary>
    /// Left-pads each purely numeric segment between underscores to 12 digits, so a string sort
    /// orders the numbers by value: "a_9" becomes "a_000000000009" and sorts before "a_10"
    /// ("a_000000000010"). A segment too large for int is left unpadded.
    /// </summary>
    private static string BuildSortKey(string id)
    {
        var parts = id.Split('_');
        for (var i = 0; i < parts.Length; i++)
        {
            if (int.TryParse(parts[i], out _))
                parts[i] = parts[i].PadLeft(12, '0');
        }
        return string.Join("_", parts);
    }

    private async Task LoadType(string typ)
    {
        var records = await Database.LoadRecords(typ);
        _rows = records.Values
            .Select(r => RecordRow.Create(typ, r))
            .OrderBy(r => BuildSortKey(r.Id))
            .ToList();
        // Loading a type always leaves search mode and starts again at page 1.
        _searchMode = false;
        _currentPage = 1;
        SearchStatus.Text = "";
        RefreshGrid();
    }

    private void RefreshGrid()
    {
        var pageSize = GetPageSize();
        // Gives at least one page even with no rows. For example, 120 rows at 50 per page give
        // ceil(2.4) = 3 pages, and page 3 skips 100 rows and shows the last 20. With the "Alle"
        // size everything fits on page 1, so the skip is 0.
        var totalPages = Math.Max(1, (int)Math.Ceiling(_rows.Count / (double)pageSize));
        // Clamping keeps _currentPage in range after Prev/Next, a page-size change or a shrinking
        // row list.
        _currentPage = Math.Clamp(_currentPage, 1, totalPages);
        var page = _rows.Skip((_currentPage - 1) * pageSize).Take(pageSize).ToList();

        BuildColumns();
        RecordsGrid.ItemsSource = page;

        PageInfo.Text = $"Seite {_currentPage} / {totalPages}  ({_rows.Count} Datensätze)";
        PrevButton.IsEnabled = _currentPage > 1;
        NextButton.IsEnabled = _currentPage < totalPages;
    }

    private void BuildColumns()
    {
        RecordsGrid.Columns.Clear();
        // A Tabelle column is added only for search results, because they can come from several
        // types.
        if (_searchMode)
        {
            RecordsGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Tabelle",
                Binding = new Binding("Typ"),
                Width = DataGridLength.SizeToCells
            });
        }

        RecordsGrid.Columns.Add(new DataGridTextColumn
        {
            Header = "Id",
            Binding = new Binding("Id"),
            Width = DataGridLength.SizeToCells
        });

        var columnNames = new List<string>();
        // Columns are gathered from every row in _rows, not just the current page, so the columns
        // stay the same while paging.
        foreach (var r in _rows)
        {
            foreach (var key in r.Display.Keys)
            {
                if (!columnNames.Contains(key))
                    columnNames.Add(key);
            }
        }

        foreach (var colName in columnNames)
        {
            // A name containing a bracket would break the "Display[...]" binding path, so that
            // column is not shown.
            if (colName.Contains('[') || colName.Contains(']'))
                continue;
            RecordsGrid.Columns.Add(new DataGridTextColumn
            {
                Header = colName,
                Binding = new Binding($"Display[{colName}]"),
                Width = DataGridLength.Auto
            });
        }
    }

    private async Task ReloadCurrent()
    {
        if (_searchMode)
        {
            await RunSearch(_lastSearchText);
            return;
        }

        // Outside search mode, reloads the selected type; with no type selected, it shows an empty
        // grid.
        var typ = TypesList.SelectedItem as string;
        if (typ != null)
            await LoadType(typ);
        else
        {
            _rows = new List<RecordRow>();
            RefreshGrid();
        }
    }

    private async Task RunSearch(string text)
    {
        List<string> types;
        if (SearchAllCheck.IsChecked == true)
        {
            types = await Database.GetTypes();
        }
        else
        {
            var selected = TypesList.SelectedItem as string;
            if (selected != null)
                types = new List<string> { selected };
            else
            {
                MessageBox.Show("Bitte eine Tabelle auswählen oder 'Alle Tabellen' aktivieren.",
                    "Suche", MessageBoxButton.OK, MessageBoxImage.Information);
                // Without a table selected and without the all-tables option, the search stops and
                // the current rows and mode stay as they were.
                return;
            }
        }

        var found = new List<RecordRow>();
        foreach (var typ in types)
        {
            var rawRecords = await Database.LoadRawRecords(typ);
            foreach (var kv in rawRecords)
            {
                // Matches the text, ignoring case, against the record id or its raw stored text,
                // so a hit can come from data that does not appear as a column.
                if (kv.Key.Contains(text, StringComparison.OrdinalIgnoreCase) ||
                    (kv.Value != null && kv.Value.Contains(text, StringComparison.OrdinalIgnoreCase)))
                {
                    // Each hit is loaded again as a full record so that it has the same columns as
                    // the normal view.
                    var record = await Database.LoadRecord(typ, kv.Key);
                    found.Add(RecordRow.Create(typ, record));
                }
            }
        }

        // Search results are grouped by table and then ordered by id with the same numeric-aware
        // key.
        _rows = found.OrderBy(r => r.Typ).ThenBy(r => BuildSortKey(r.Id)).ToList();
        _searchMode = true;
        _lastSearchText = text;
        _currentPage = 1;
        SearchStatus.Text = $"Suchergebnisse für \"{text}\"";
        RefreshGrid();
    }

    private RecordRow? GetSelectedRow()
    {
        return RecordsGrid.SelectedItem as RecordRow;
    }

    private async Task EditSelected()
    {
        var row = GetSelectedRow();
        // Edits only the grid's current item, and reloads only if the dialog returned true.
        if (row == null)
            return;
        var dialog = new RecordEditWindow(row.Typ, row.Id) { Owner = this };
        if (dialog.ShowDialog() == true)
        {
            await ReloadCurrent();
        }
    }

    private async void TypesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_initialized)
            return;
        var typ = TypesList.SelectedItem as string;
        if (typ == null)
            return;
        await LoadType(typ);
    }

    private async void RefreshTypesButton_Click(object sender, RoutedEventArgs e)
    {
        await LoadTypes();
    }

    private void PageSizeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_initialized)
            return;
        var item = PageSizeBox.SelectedItem as ComboBoxItem;
        var value = item?.Content as string ?? "50";
        // Saves the new size to the INI file at once and returns to the first page.
        IniParser.SetValue(PageSizeSettingKey, value);
        IniParser.SaveIniFile();
        _currentPage = 1;
        RefreshGrid();
    }

    private void PrevButton_Click(object sender, RoutedEventArgs e)
    {
        // There is no range check here; RefreshGrid clamps the page, and the enabled state of the
        // buttons blocks going past either end.
        _currentPage--;
        RefreshGrid();
    }

    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        _currentPage++;
        RefreshGrid();
    }

    private async void SearchButton_Click(object sender, RoutedEventArgs e)
    {
        var text = SearchBox.Text.Trim();
        // Blank or whitespace-only input does nothing, both for the button and for Enter.
        if (text == "")
            return;
        await RunSearch(text);
    }

    private async void SearchBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;
        var text = SearchBox.Text.Trim();
        if (text == "")
            return;
        await RunSearch(text);
    }

    private async void ResetSearchButton_Click(object sender, RoutedEventArgs e)
    {
        SearchBox.Text = "";
        // Search state is cleared before ReloadCurrent, so it reloads the selected type instead of
        // running the old search again.
        _searchMode = false;
        _lastSearchText = "";
        SearchStatus.Text = "";
        await ReloadCurrent();
    }

    private async void EditButton_Click(object sender, RoutedEventArgs e)
    {
        await EditSelected();
    }

    private async void RecordsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        await EditSelected();
    }

    private async void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        // Unlike edit, delete acts on every selected row; they are deleted one at a time and the
        // view is reloaded once at the end.
        var selected = RecordsGrid.SelectedItems.Cast<RecordRow>().ToList();
        if (selected.Count == 0)
            return;

        var text = selected.Count == 1
            ? $"Datensatz '{selected[0].Id}' aus Tabelle '{selected[0].Typ}' wirklich löschen?"
            : $"{selected.Count} Datensätze wirklich löschen?";

        if (MessageBox.Show(text, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            return;

        foreach (var row in selected)
            await Database.DeleteRecord(row.Typ, row.Id);

        await ReloadCurrent();
    }
}
