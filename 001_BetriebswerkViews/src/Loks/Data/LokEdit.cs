/*
 * Builds and runs a modal editor for one locomotive record, with tabs for general data, function
 * key mappings, storage locations and a history list. The static ShowDialog overloads construct
 * the window and await Init to fill every tab from the record and database before showing it.
 * Function mappings live in the record as flat keys of the form FunctionMapping-n-Option, -Key-c
 * and -Active-c. The mapping methods read and rewrite those keys, then rebuild the whole mapping
 * panel from them. Choosing a decoder can replace mappings with that decoder's defaults, and the
 * save buttons write the record and reload the locomotive list.
 */
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Betriebswerk.Views.Lager;
using Betriebswerk.Views.Loks.Tools;
using Shared;
using Shared.Database;
using Shared.Decoder;
using Shared.Form;
using Shared.Form.Prompts;
using Shared.TrainControl.RollingStock;
using Shared.Views;
using Shared.Zentralen;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Betriebswerk.Views.Loks.Data;

/// <summary>
/// Interaction logic for LokEdit.xaml.
/// </summary>
public partial class LokEdit : EditWindow
{
    /// <summary>
    /// Decoders keyed by the names offered in the Decoder dropdown. DecoderChanged looks the
    /// selected name up here, so Init fills this before the base tab is built.
    /// </summary>
    private Dictionary<string, DecoderInterface> _decoderListeNeu = null!;
    /// <summary>
    /// Number of children in generalPanel once the fixed fields are added. LoadFields removes
    /// everything from this index onward before adding decoder-specific fields.
    /// </summary>
    private int _baseChildCount;
    /// <summary>
    /// Highest mapping number seen so far. It is never reset, only raised by InitFunctionMappingTab
    /// and incremented by AddNewFunctionMapping, so numbers handed out in this window keep rising.
    /// </summary>
    private int _lastMappingNo;
    /// <summary>
    /// Backing list for the history grid. It is created in InitHistorieTab and refilled in place by
    /// LoadHistoryItems, so the grid follows its changes.
    /// </summary>
    private ObservableCollection<LokHistoryItem> historyItems = null!;

    /// <summary>
    /// Private, so instances are made only through ShowDialog, which runs the async Init before
    /// showing.
    /// </summary>
    private LokEdit(Window owner) : base(owner)
    {
        InitializeComponent();
    }

    /// <summary>
    /// ShowDialog
    /// </summary>
    /// <param name="owner">Owner</param>
    /// <param name="lok">Element</param>
    public static async void ShowDialog(Window owner, Shared.Database.Record lok)
    {
        LokEdit instance = new(owner);
        // The tabs are fully built before ShowDialog enters the modal loop.
        await instance.Init(lok);
        instance.ShowDialog();
    }

    /// <summary>
    /// Init
    /// </summary>
    /// <param name="lok">lok</param>
    private async Task Init(Shared.Database.Record lok)
    {
        this.record = lok;
        Title = "Lok '" + this.record.Id + "'";
        // A missing or empty Tab value is stored as 0, so the record always carries a Tab value.
        if (this.record.GetTextValue("Tab", "") == "")
        {
            this.record.SetValue("Tab", 0);
        }

        // Loaded before InitBaseTab, which fills the Decoder dropdown from these keys.
        _decoderListeNeu = Shared.Decoder.Tool.GetDecoderDictionary();
        await InitBaseTab();
        InitFunctionMappingTab();
        InitEinlagerungTab();
        await InitHistorieTab();
    }

    /// <summary>
    /// ShowDialog
    /// </summary>
    /// <param name="owner">Owner</param>
    /// <param name="lok">LokDepot key as string</param>
    public static async void ShowDialog(Window owner, string lok)
    {
        // Loads the Lok record with this key and hands it to the record overload.
        ShowDialog(owner, await Database.LoadRecord("Lok", lok, false));
    }

    /// <summary>
    /// Adds the fixed general fields in display order and then records how many children they make,
    /// so decoder fields added later by LoadFields can be removed again.
    /// </summary>
    private async Task InitBaseTab()
    {
        // Name
        Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Name", "Name");
        // Baureihe
        Dictionary<string, Shared.Database.Record> hersteller = await Database.LoadRecords("HerstellerModell");
        // Manufacturers are loaded once and then looked up for each Baureihe, so each option is
        // labelled as its name followed by the manufacturer name in parentheses.
        Shared.Form.Helper.GetInstance().AddDropdownFieldFromDatabase(generalPanel, "Baureihe", "Baureihe",
            await Database.LoadRecords("Baureihe", null, "Name", Database.ASC, Database.Text), (Shared.Database.Record baureihe) =>
            {
                // If the HerstellerModell key is not among the loaded records, the parentheses
                // stay empty, e.g. "X ()".
                return baureihe.GetTextValue("Name", "") + " (" + (hersteller.ContainsKey(baureihe.GetTextValue("HerstellerModell", "")) ? hersteller[baureihe.GetTextValue("HerstellerModell", "")].GetTextValue("Name", "") : "") + ")";
            });
        // Articlenumber
        Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Artikelnummer", "Artikelnummer");
        // Fahrzeughalter
        Shared.Form.Helper.GetInstance().AddDropdownFieldFromDatabase(generalPanel, "Fahrzeughalter", "Fahrzeughalter",
            await Database.LoadRecords("Fahrzeughalter", null, "Name", Database.ASC, Database.Text), "Name");
        // Decoderliste

        Shared.Form.Helper.GetInstance().AddDropdownField(generalPanel, "Decoder", Locomotive.DecoderValue,
            _decoderListeNeu.Keys.ToList()).SelectionChanged += DecoderChanged;
        // Figuren
        Shared.Form.Helper.GetInstance().AddCheckBoxField(generalPanel, "Figuren eingesetzt", "FigurenEingesetzt");
        // Puffer
        Shared.Form.Helper.GetInstance().AddCheckBoxField(generalPanel, "Pufferkondensator eingebaut", "PufferkondensatorEingebaut");
        // Kommentar
        Shared.Form.Helper.GetInstance().AddTextField(generalPanel, "Anmerkung", "Anmerkung", true, 100);
        // Basiszahl festhalten
        _baseChildCount = generalPanel.Children.Count;
    }

    /// <summary>
    /// Runs when the decoder selection changes. After the user confirms, it may replace function
    /// mappings with the decoder's default key list.
    /// </summary>
    private async void DecoderChanged(object sender, SelectionChangedEventArgs e)
    {
        // No removed item means there was no previous selection, such as when the first value is
        // set, so no mappings are replaced.
        if (e.RemovedItems == null || e.RemovedItems.Count == 0)
        {
            return;
        }

        string decoderKey = (string)((ComboBox)sender).SelectedValue;
        // The selected value is one of _decoderListeNeu's keys, because the dropdown was filled
        // from them.
        DecoderInterface decoder = _decoderListeNeu[decoderKey];
        Logger.LogInfo(this, $"Decoder {decoderKey} || {decoder.GetType().FullName} || {decoder.DefaultFunctionsList().Count}", "DecoderChanged");
        // Decoders without defaults skip the prompt and leave the existing mappings untouched.
        if (decoder.DefaultFunctionsList().Count > 0)
        {
            if (MessageBox.Show(this, "Funktionstastenbelegung aus Decoder übernehmen?", "Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // Each entry pairs a function type with its key list, and each type becomes one new
            // mapping.
            foreach ((string type, List<FunctionKey> keyList) in decoder.DefaultFunctionsList())
            {
                //Eintrag löschen
                List<int> deleteKeys = new List<int>();
                // Matching mapping numbers are collected first and removed afterwards, so the
                // record is not changed while its values are enumerated.
                foreach (var keys in record.Values)
                {
                    // Only Option keys whose stored type equals this decoder type are selected, so
                    // mappings for other types survive.
                    if (keys.Key.StartsWith("FunctionMapping-") && keys.Key.EndsWith("-Option") && record.GetTextValue(keys.Key, "") == type)
                    {
                        // Strips the prefix and suffix, e.g. FunctionMapping-4-Option gives 4.
                        deleteKeys.Add(int.Parse(keys.Key.Replace("FunctionMapping-", "").Replace("-Option", "")));
                    }
                }
                foreach (var del in deleteKeys)
                {
                    DeleteFunctionMapping(del);
                }
                // Rebuilding the tab here re-scans the record, so _lastMappingNo is at least the
                // highest mapping number before AddNewFunctionMapping increments it.
                InitFunctionMappingTab();
                // Creates and saves an empty mapping with Key-0 set to "0". The loop below
                // overwrites Key-0 onward when the list has entries.
                int mappingNo = await AddNewFunctionMapping();
                record.SetValue(GetRecordKey(mappingNo), type);
                // Writes one condition per default key: the key name goes into Key-i and its
                // active flag into Active-i.
                for (int i = 0; i < keyList.Count; i++)
                {
                    record.SetValue(GetKeyKey(mappingNo, i), keyList[i].GetKeyName());
                    record.SetValue(GetActiveKey(mappingNo, i), keyList[i].Active);
                }
            }

            // The record is saved once more after all types are applied, and then the panel is
            // rebuilt to show the new mappings.
            await Database.SaveRecord(record);
            InitFunctionMappingTab();
            record["Tab"] = "1";
        }
    }

    /// <summary>
    /// Init FunctionMappingTab
    /// </summary>
    private void InitFunctionMappingTab()
    {
        // The panel is rebuilt from scratch, so each method that changes mapping keys calls this
        // afterwards to show the current record state.
        functionsPanel.Children.Clear();

        //Erstanlage
        Button addButton = new()
        {
            Content = "Neuer Eintrag",
            Width = 100,
            Height = 30,
            Margin = new Thickness(5)
        };
        addButton.Click += AddNewFunctionLine;
        // The add button always comes first, above all mapping rows.
        functionsPanel.Children.Add(addButton);
        foreach (Cell values in record.Values)
        {
            if (values.Key.StartsWith("FunctionMapping-") && values.Key.EndsWith("-Option"))
            {
                // _lastMappingNo keeps the highest Option number seen, whatever the enumeration
                // order. AddNewFunctionMapping adds 1 to it, so a new number is always unused.
                int mappingNo = int.Parse(values.Key.Replace("FunctionMapping-", "").Replace("-Option", ""));
                _lastMappingNo = Math.Max(_lastMappingNo, mappingNo);
                // Row order follows the order in which record.Values yields the Option keys.
                AddFunctionsMappingRow(mappingNo);
            }
        }
    }

    /// <summary>
    /// Add new row for Mapping and save it to database
    /// returns no : int
    /// </summary>
    private async Task<int> AddNewFunctionMapping()
    {
        // Takes the next number after the highest seen, e.g. existing mappings 1 and 3 give 4.
        _lastMappingNo++;
        // An empty type, Key-0 set to "0" and an empty Active-0 make a mapping with one condition
        // row, which AddFunctionsMappingRow will find.
        record.SetValue(GetRecordKey(_lastMappingNo), "");
        record.SetValue(GetKeyKey(_lastMappingNo, 0), "0");
        record.SetValue(GetActiveKey(_lastMappingNo, 0), "");
        // Saved at once, unlike AddFunctionCondition, which only changes the record in memory.
        await Database.SaveRecord(record);
        return _lastMappingNo;
    }

    /// <summary>
    /// New line in Grid CallBack
    /// </summary>
    /// <param name="sender">Object</param>
    /// <param name="e">Element</param>
    private async void AddNewFunctionLine(object sender, RoutedEventArgs e)
    {
        // The returned number is not needed here, because the rebuild picks the new mapping up
        // from the record.
        _ = await AddNewFunctionMapping();
        InitFunctionMappingTab();
    }

    /// <summary>
    /// Builds the rows for one mapping: the first has the function type combo box, the others only
    /// the key, the flag and the buttons. Rows are added only after the function types have been
    /// awaited, and the caller does not wait for this.
    /// </summary>
    private async void AddFunctionsMappingRow(int entryNo)
    {
        ComboBox funcMapFunction = Shared.Form.Helper.GetInstance().GetComboBox(GetRecordKey(entryNo), await BasicFunctionTypes.GetAsDictionary());
        //First
        AddConditionsRow(funcMapFunction, entryNo, 0);
        // Further conditions are read from index 1 upward until a Key is missing and the "-1"
        // default comes back. For example, Key-0, Key-1 and Key-3 give rows 0 and 1 only.
        int i = 1;
        while (record.GetTextValue(GetKeyKey(entryNo, i), "-1") != "-1")
        {
            AddConditionsRow(null, entryNo, i);
            i++;
        }
    }

    /// <summary>
    /// Add a Row for FunctionMapping
    /// </summary>
    /// <param name="functionsComboBox">ComboBox with functions to Type</param>
    /// <param name="mappingNo">FunctionKey No</param>
    /// <param name="condition">index to FunctionKey : int</param>
    private void AddConditionsRow(ComboBox? functionsComboBox, int mappingNo, int condition)
    {
        //Row for grid
        Grid entryGrid = new()
        {
            Margin = new Thickness(0, 0, 0, 8),
        };
        entryGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(160) }); // weite für ComboBox
        entryGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(120) }); // weite für FunctionKey
        entryGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });  // Check Box
        entryGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });  // Plus Button
        entryGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });  // Minus Button

        //FunctionKey
        ComboBox functionKeyComboBox = Shared.Form.Helper.GetInstance().GetComboBox(GetKeyKey(mappingNo, condition), GetFunctionKeys());
        //Checkbox 'active'
        CheckBox checkBox = Shared.Form.Helper.GetInstance().GetCheckBox(GetActiveKey(mappingNo, condition));
        checkBox.HorizontalAlignment = HorizontalAlignment.Center;
        //Plus Button
        Button plusButton = new()
        {
            Content = "+",
            Width = 20,
            Height = 20,
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            Tag = mappingNo //entryNo im Tag speichern
        };
        // The plus button carries the mapping number as an int, which AddFunctionCondition
        // unboxes.
        plusButton.Click += AddFunctionCondition;
        //Minus button
        Button minusButton = new()
        {
            Content = "-",
            Width = 20,
            Height = 20,
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            Tag = mappingNo + "-" + condition //entryNo und condition im Tag speichern
        };
        // The minus button carries "mapping-condition" as text, e.g. "3-1". DeleteFunctionEntry
        // splits it on the hyphen, which works because both numbers are non-negative.
        minusButton.Click += DeleteFunctionEntry;

        //Elements in Grid
        if (functionsComboBox != null)
        {
            // Only the first row of a mapping gets a control in column 0. Later rows leave it
            // empty, so their keys line up under the first.
            Grid.SetColumn(functionsComboBox, 0); // Erste Spalte für ComboBox
        }

        Grid.SetColumn(functionKeyComboBox, 1); // Zweite Spalte für FunctionKey
        Grid.SetColumn(checkBox, 2); // Dritte Spalte für Checkbox
        Grid.SetColumn(plusButton, 3); // Vierte Spalte für Plus Button
        Grid.SetColumn(minusButton, 4); // Fünfte Spalte für Minus Button

        if (functionsComboBox != null)
        {
            entryGrid.Children.Add(functionsComboBox);
        }

        entryGrid.Children.Add(functionKeyComboBox);
        entryGrid.Children.Add(checkBox);
        entryGrid.Children.Add(plusButton);
        entryGrid.Children.Add(minusButton);

        //Add to panel
        functionsPanel.Children.Add(entryGrid);
    }

    /// <summary>
    /// CallBack To handle Condition add on FunctionMapping
    /// </summary>
    /// <param name="sender">object</param>
    /// <param name="e">RoutedEventsArgs</param>
    private void AddFunctionCondition(object sender, RoutedEventArgs e)
    {
        int mappingNo = (int)((Button)sender).Tag;
        // Finds the first free condition index, e.g. Key-0 and Key-1 present give 2.
        int conditionNo = 0;
        while (record.GetTextValue(GetKeyKey(mappingNo, conditionNo), "-1") != "-1")
        {
            conditionNo++;
        }

        // Only the Key cell is added, with no Active cell, and nothing is saved to the database
        // here. Save or a later mapping change writes it.
        record.AddValue(new Cell() { Key = GetKeyKey(mappingNo, conditionNo), Type = "Text" });

        // The rebuild makes the new condition appear as a row.
        InitFunctionMappingTab();
    }

    /// <summary>
    /// Get Key for Dataset
    /// </summary>
    /// <param name="entryNo">no of Function Mapping</param>
    /// <returns>Key</returns>
    private string GetRecordKey(int entryNo)
    {
        // For entry 3 the Option key is FunctionMapping-3-Option, and condition 1 uses
        // FunctionMapping-3-Key-1 and FunctionMapping-3-Active-1. InitFunctionMappingTab and
        // DecoderChanged parse the number back out of the Option form.
        return $"FunctionMapping-{entryNo}-Option";
    }

    private string GetKeyKey(int entryNo, int conditionNo)
    {
        return $"FunctionMapping-{entryNo}-Key-{conditionNo}";
    }

    private string GetActiveKey(int entryNo, int conditionNo)
    {
        return $"FunctionMapping-{entryNo}-Active-{conditionNo}";
    }

    /// <summary>
    /// delete FunctionMapping
    /// </summary>
    /// <param name="entryNo">no of Function Mapping</param>
    private void DeleteFunctionMapping(int entryNo)
    {
        // Removes the record values only; callers save and rebuild the panel.
        record.RemoveValue(GetRecordKey(entryNo));
        // Condition pairs are removed from 0 upward until a Key is missing.
        for (int condition = 0; record.GetTextValue(GetKeyKey(entryNo, condition), "-1") != "-1"; condition++)
        {
            record.RemoveValue(GetKeyKey(entryNo, condition));
            record.RemoveValue(GetActiveKey(entryNo, condition));
        }
    }

    /// <summary>
    /// Deletes one condition row after confirmation. Row 0 stands for the whole mapping.
    /// </summary>
    private async void DeleteFunctionEntry(object sender, RoutedEventArgs e)
    {
        if (MessageBox.Show(this, "Eintrag löschen", "Bestätigung", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            // The record is saved both before and after the deletion.
            await Database.SaveRecord(record);
            string[] tags = ((string)((Button)sender).Tag).Split("-");
            int mappingNo = int.Parse(tags[0]);
            int conditionNo = int.Parse(tags[1]);

            // Condition 0 holds the function type combo box, so deleting it removes the mapping
            // with all its conditions.
            if (conditionNo == 0)
            {
                DeleteFunctionMapping(mappingNo);
            }
            else
            {
                // Later conditions shift down by one and the last slot is removed. Trace for
                // conditions 0, 1 and 2 when deleting 1: Key-1 takes Key-2, Key-2 takes the
                // missing Key-3 as "", the loop ends at 3, and Key-2 is removed, leaving 0 and 1.
                bool repeat = false;
                // This loop stops at the first missing Key ("-1"), so a condition added by
                // AddFunctionCondition with no key yet chosen is shifted as well.
                while (record.GetTextValue(GetKeyKey(mappingNo, conditionNo), "-1") != "-1")
                {
                    record.SetValue(GetKeyKey(mappingNo, conditionNo),
                        record.GetTextValue(GetKeyKey(mappingNo, conditionNo + 1), ""));
                    record.SetValue(GetActiveKey(mappingNo, conditionNo),
                        record.GetTextValue(GetActiveKey(mappingNo, conditionNo + 1), ""));
                    conditionNo++;
                    repeat = true;
                }

                // repeat is false only when the given condition had no Key; then that index itself
                // is removed.
                record.RemoveValue(GetKeyKey(mappingNo, repeat ? conditionNo - 1 : conditionNo));
                record.RemoveValue(GetActiveKey(mappingNo, repeat ? conditionNo - 1 : conditionNo));
            }

            await Database.SaveRecord(record);
            InitFunctionMappingTab();
        }
    }

    /// <summary>
    /// Offers F0 through F31, 32 entries, for each condition key combo box.
    /// </summary>
    private List<string> GetFunctionKeys()
    {
        List<string> functionKeys = new();
        for (int i = 0; i <= 31; i++)
        {
            functionKeys.Add($"F{i}");
        }

        return functionKeys;
    }

    private void InitEinlagerungTab()
    {
        // Adds eight storage relation fields, Teil A to Teil H, stored under Einlagerung-A to
        // Einlagerung-H and pointing to Einlagerung records.
        for (char c = 'A'; c <= 'H'; c++)
        {
            Shared.Form.Helper.GetInstance().RelationField(lagerortePanel, "Teil " + c, "Einlagerung-" + c, "Einlagerung",
                (Shared.Database.Record record) =>
                {
                    // The lambda's record is the related Einlagerung record, not this window's
                    // record field.
                    return "Lagerort : " + record.GetTextValue("Lagerort", "");
                });
        }
    }

    /// <summary>
    /// Init Tab 'Historie'.
    /// </summary>
    /// <returns>Task.</returns>
    private async Task InitHistorieTab()
    {
        // Datum
        historieGrid.Columns.Add(new DataGridTextColumn()
        {
            Header = "Datum",
            Binding = new System.Windows.Data.Binding("Datum"),
            Width = new DataGridLength(115)
        });
        // Kommentar
        historieGrid.Columns.Add(new DataGridTextColumn()
        {
            Header = "Beschreibung",
            Binding = new System.Windows.Data.Binding("Kommentar"),
            Width = new DataGridLength(205)
        });

        // Rows are sorted newest first by the Datum property, which LokHistoryItem exposes as
        // text.
        historieGrid.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Datum", ListSortDirection.Descending));

        historyItems = new ObservableCollection<LokHistoryItem>();
        // ItemsSource is set once, so LoadHistoryItems refreshes the grid by clearing and
        // refilling the same collection.
        historieGrid.ItemsSource = historyItems;

        await LoadHistoryItems();
    }

    /// <summary>
    /// Loads history items.
    /// </summary>
    /// <returns>Task.</returns>
    private async Task LoadHistoryItems()
    {
        this.historyItems.Clear();

        // Only LokHistorie records whose parent is this locomotive are loaded.
        foreach (Shared.Database.Record rec in (await Database.LoadRecordsForParent("LokHistorie", this.record.Id)).Values)
        {
            this.historyItems.Add(new LokHistoryItem(rec));
        }
    }

    private async void AddHistoryItem_Click(object sender, RoutedEventArgs e)
    {
        string comment = Text.ShowDialog(this, "Eintrag hinzufügen", "Kommentar", "", true);
        // An empty comment adds nothing.
        if (comment != "")
        {
            // The new entry is linked through ParentId, which LoadHistoryItems filters on, and is
            // stamped with the current time.
            Shared.Database.Record newHistory = new Shared.Database.Record("LokHistorie") { ParentId = this.record.Id };
            newHistory.SetValue("Datum", DateTime.Now);
            newHistory.SetValue("Kommentar", comment);
            await Database.SaveRecord(newHistory);
            // Reloading from the database shows the new entry in its sorted position.
            await LoadHistoryItems();
        }
    }

    /// <summary>
    /// Save data on record
    /// </summary>
    protected override async Task Save()
    {
        // Each save stamps LastUpdate with the current time.
        record.SetValue("LastUpdate", DateTime.Now);

        await Database.SaveRecord(record);
        // The locomotive list is reloaded only when its window instance exists, so the edits show
        // there.
        if (Loks.Instance != null)
        {
            await Loks.Instance.LoadData();
        }
    }

    /// <summary>
    /// Initialisiert die Dyn. Felder.
    /// </summary>
    /// <param name="sender">Object</param>
    /// <param name="e">Element</param>
    private void LoadFields(object sender, SelectionChangedEventArgs e)
    {
        // Removes children from the end down to _baseChildCount so the indices of the remaining
        // children stay valid, leaving only the fixed general fields.
        for (int i = generalPanel.Children.Count - 1; i >= _baseChildCount; i--)
        {
            generalPanel.Children.RemoveAt(i);
        }

        // The decoder is resolved from the name stored in the record. If none matches, the fixed
        // fields stay and nothing is added.
        DecoderInterface? decoder = Shared.Decoder.Tool.GetDecoderInstance(record.GetTextValue(Locomotive.DecoderValue, ""));
        if (decoder == null)
        {
            Logger.LogInfo(this, "Class Decoder " + record.GetTextValue(Locomotive.DecoderValue, "") + " not found", "LoadFields");
            return;
        }

        // Configuration variables become text fields and register values become check boxes, each
        // added under the field's Name. Other kinds are only logged.
        foreach (DecoderValueInterface field in decoder.GetFields())
        {
            //Configuration Variables
            if (field is ConfigurationVariable)
            {
                ConfigurationVariable element = (ConfigurationVariable)field;
                Shared.Form.Helper.GetInstance().AddTextField(generalPanel, element.Field.Label, element.Field.Name);
            }
            //Register Values (Schalter)
            else if (field is RegisterValue)
            {
                RegisterValue element = (RegisterValue)field;
                Shared.Form.Helper.GetInstance().AddCheckBoxField(generalPanel, element.Field.Label, element.Field.Name);
            }
            else
            {
                Logger.LogInfo(this, "Type unknown", "LoadFields");
            }
        }
    }

    private async void Speichern_Click(object sender, RoutedEventArgs e)
    {
        await Save();
    }

    private async void SpeichernSchliessen_Click(object sender, RoutedEventArgs e)
    {
        // Close runs only after the save has finished.
        await Save();
        Close();
    }

    private async void EtikettDrucken_Click(object sender, RoutedEventArgs e)
    {
        // The record is saved after the label dialog returns.
        EtikettDrucken.ShowDialog(this, "Lok", record.Id);
        await Save();
    }

    private async void Einrichten_Click(object sender, RoutedEventArgs e)
    {
        // Saves first, then opens the setup dialog on this window's owner with the record id, and
        // then closes this editor.
        await Save();
        Einrichten.ShowDialog(this.Owner, record.Id);
        Close();
    }
}

/// <summary>
/// Lok history item.
/// </summary>
public class LokHistoryItem : AbstractViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="LokHistoryItem"/> class.
    /// </summary>
    /// <param name="record">Record.</param>
    public LokHistoryItem(Shared.Database.Record record) : base(record) { }

    /// <summary>
    /// Text of the record's Datum value. The grid's Datum column binds to it and sorts by it.
    /// </summary>
    public string Datum
    {
        get { return this.GetPropertyText("Datum"); }
        set { SetProperty(value, nameof(this.Datum)); }
    }

    /// <summary>
    /// Text of the record's Kommentar value, shown in the Beschreibung column.
    /// </summary>
    public string Kommentar
    {
        get { return this.GetPropertyText("Kommentar"); }
        set { SetProperty(value, nameof(this.Kommentar)); }
    }
}
