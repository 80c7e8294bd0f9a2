/*
 * Drives the edit window for one maintenance order: general fields, a grid of its work steps, and
 * material quantities stored on the order record. ShowDialog loads the record through Init, which
 * builds the general panel with the step grid and the material panel. LoadArbeitsschritte refills
 * the grid and is also called by the add-step dialog. Row buttons move a step through
 * Unbearbeitet, Offen, In Arbeit and Erledigt via UpdateStatus, which may carry the order's own
 * status along. Saving and closing both reload the Main list when one exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Shared;
using Shared.Database;
using Shared.Form;

namespace Betriebswerk.Views.Instandhaltung;

public partial class Edit : EditWindow
{
    /// <summary>
    /// Set by ShowDialog to the most recently opened window.
    /// </summary>
    public static Edit Instance;
    /// <summary>
    /// The four statuses in workflow order; these texts are what the Status fields of steps and
    /// orders store and what the status column offers.
    /// </summary>
    public static string Unbearbeitet = "Unbearbeitet";
    public static string Offen = "Offen";
    public static string InArbeit = "In Arbeit";
    public static string Erledigt = "Erledigt";
    private DataGrid dataGrid;
    private ObservableCollection<WorkItem> workItems;

    private Edit(Window owner) : base(owner)
    {
        InitializeComponent();
        // Refreshes the main order list once this window closes, so changes made here appear
        // there.
        Closed += async (s, e) =>
        {
            if (Main.Instance != null) await Main.Instance.LoadData();
        };
    }

    private async Task Init(string auftrag)
    {
        record = await Database.LoadRecord("InstandhaltungAuftrag", auftrag);
        InitAllgemein();
        InitMaterial();

        // An order without a status is treated as Unbearbeitet; the value is set only in memory
        // and is stored with the next save of the record.
        if (record.GetTextValue("Status") == "")
        {
            record.SetValue("Status", Unbearbeitet);
        }

        Title = "Auftrag #" + record.Id;
    }

    public static async Task ShowDialog(Window owner, string auftrag)
    {
        Instance = new Edit(owner); // Speichere die Instanz
        await Instance.Init(auftrag);
        Instance.ShowDialog();
    }

    private async void InitAllgemein()
    {
        var formHelper = Helper.GetInstance();

        var loks = await Database.LoadRecords("Lok", null, "Id",
            Database.ASC, "Numeric");
        formHelper.AddDropdownFieldFromDatabase(generalPanel, "Lok", "Lok", loks,
            rec => rec.Id + " - " + rec.GetTextValue("Name"));

        Helper.GetInstance().AddTextField(generalPanel, "Kurz-Beschreibung", "KurzBeschreibung");
        Helper.GetInstance().AddTextField(generalPanel, "Beschreibung", "Beschreibung", true, 100);

        var addArbeitsschrittButton = new Button
        {
            Content = "Arbeitsschritt hinzufügen",
            Padding = new Thickness(10, 4, 10, 4),
            Margin = new Thickness(0, 0, 8, 0)
        };
        addArbeitsschrittButton.Click += AddArbeitsschritt;
        generalPanel.Children.Add(addArbeitsschrittButton);

        await InitializeDataGrid();
    }

    private void AddArbeitsschritt(object sender, RoutedEventArgs e)
    {
        AddWorkItem();
    }

    private async Task InitializeDataGrid()
    {
        workItems = new ObservableCollection<WorkItem>();

        // Steps are added only through the add-step dialog, so the grid allows neither adding nor
        // deleting rows; workItems is the live source for the rows.
        dataGrid = new DataGrid
        {
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            ItemsSource = workItems
        };

        // Column for Name
        var nameColumn = new DataGridTextColumn
        {
            Header = "Arbeitsschritt",
            Width = new DataGridLength(340),
            Binding = new Binding("Arbeitsschritt"),
            IsReadOnly = true
        };

        // Lets a step's status be picked directly from the four values, bound to the WorkItem's
        // Status.
        var statusColumn = new DataGridComboBoxColumn
        {
            Header = "Status",
            Width = new DataGridLength(75),
            ItemsSource = new[] { Unbearbeitet, Offen, InArbeit, Erledigt },
            SelectedItemBinding = new Binding("Status")
        };

        // Column for Actions
        var actionColumn = new DataGridTemplateColumn()
        {
            Header = "Aktionen",
            Width = new DataGridLength(125),
        };

        // The action cell is built in code: a horizontal panel with three buttons, each moving the
        // row to the next status. Each button's Visibility is bound to the row's Status through a
        // StatusToVisibilityConverter given the status that precedes the button's own; for
        // example, the In Arbeit button is tied to Offen.
        var cellTemplate = new DataTemplate();
        var stackPanelFactory = new FrameworkElementFactory(typeof(StackPanel));
        stackPanelFactory.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        stackPanelFactory.SetValue(MarginProperty, new Thickness(5));

        // Button Offen
        var offenButtonFactory = new FrameworkElementFactory(typeof(Button));
        offenButtonFactory.SetValue(ContentProperty, Offen);
        offenButtonFactory.SetValue(WidthProperty, 80d); // Gleiche Breite für alle Buttons
        offenButtonFactory.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
        offenButtonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler(OffenButton_Click));
        offenButtonFactory.SetBinding(VisibilityProperty, new Binding("Status")
        {
            Converter = new StatusToVisibilityConverter(Unbearbeitet)
        });

        // Button In Arbeit
        var inArbeitButtonFactory = new FrameworkElementFactory(typeof(Button));
        inArbeitButtonFactory.SetValue(ContentProperty, InArbeit);
        inArbeitButtonFactory.SetValue(WidthProperty, 80d); // Gleiche Breite für alle Buttons
        inArbeitButtonFactory.SetValue(MarginProperty, new Thickness(0, 0, 5, 0));
        inArbeitButtonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler(InArbeitButton_Click));
        inArbeitButtonFactory.SetBinding(VisibilityProperty, new Binding("Status")
        {
            Converter = new StatusToVisibilityConverter(Offen)
        });

        // Button Erledigt
        var erledigtButtonFactory = new FrameworkElementFactory(typeof(Button));
        erledigtButtonFactory.SetValue(ContentProperty, Erledigt);
        erledigtButtonFactory.SetValue(WidthProperty, 80d); // Gleiche Breite für alle Buttons
        erledigtButtonFactory.AddHandler(Button.ClickEvent, new RoutedEventHandler(ErledigtButton_Click));
        erledigtButtonFactory.SetBinding(VisibilityProperty, new Binding("Status")
        {
            Converter = new StatusToVisibilityConverter(InArbeit)
        });

        stackPanelFactory.AppendChild(offenButtonFactory);
        stackPanelFactory.AppendChild(inArbeitButtonFactory);
        stackPanelFactory.AppendChild(erledigtButtonFactory);

        cellTemplate.VisualTree = stackPanelFactory;
        actionColumn.CellTemplate = cellTemplate;

        dataGrid.Columns.Add(nameColumn);
        dataGrid.Columns.Add(statusColumn);
        dataGrid.Columns.Add(actionColumn);

        generalPanel.Children.Add(dataGrid);

        await LoadArbeitsschritte();
    }

    public async Task LoadArbeitsschritte()
    {
        // Clearing first keeps steps from appearing twice when this runs again after a step was
        // added.
        workItems.Clear();
        Console.WriteLine("LoadRecordsForParent: InstandhaltungAuftragSchritt " + record.Id);
        var rows = await Database.LoadRecordsForParent("InstandhaltungAuftragSchritt", record.Id);
        foreach (var row in rows.Values)
        {
            workItems.Add(new WorkItem(row));
        }
    }

    /// <summary>
    /// Returns true only when the order has at least one step and every step is Erledigt, so an
    /// order with no steps never counts as done. It reads the steps from the database, so a status
    /// saved just before is included.
    /// </summary>
    private async Task<bool> AlleSchritteErledigt()
    {
        var rows = await Database.LoadRecordsForParent("InstandhaltungAuftragSchritt", record.Id);
        if (rows.Count == 0)
        {
            return false;
        }

        foreach (var row in rows.Values)
        {
            if (row.GetTextValue("Status") != Erledigt)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Asks for confirmation, saves the new status on the clicked row's step, then stamps
    /// LastUpdate on the order and saves it. The order's own status follows only when its current
    /// value is in auftragStausUpdates, and a move to Erledigt also needs every step to be
    /// Erledigt. For example, with the order In Arbeit, step A set to Erledigt and step B still
    /// Offen, the order stays In Arbeit.
    /// </summary>
    private async Task UpdateStatus(object sender, string status, List<string> auftragStausUpdates)
    {
        if (MessageBox.Show(this, $"Status zu \"{status}\" ändern?", "Abfrage", MessageBoxButton.YesNo) ==
            MessageBoxResult.No)
        {
            return;
        }

        // The button's DataContext is the row's WorkItem; if the sender is not such a button, no
        // step changes, but the order is still stamped and saved.
        if ((sender as Button)?.DataContext is WorkItem { Record: var schrittRecord })
        {
            schrittRecord.SetValue("Status", status);
            await Database.SaveRecord(schrittRecord);
            await LoadArbeitsschritte();
        }

        record.SetValue("LastUpdate", DateTime.Now);

        // For example, with the order Offen and a step set to In Arbeit, the list {Unbearbeitet,
        // Offen} contains Offen, so the order becomes In Arbeit. Each list holds only earlier
        // statuses, so this path never moves the order back.
        if (auftragStausUpdates.Contains(record.GetTextValue("Status"))) // Update
        {
            bool setStatus = status != Erledigt;
            if (!setStatus)
            {
                setStatus = (status == Erledigt) && await AlleSchritteErledigt();
            }

            if (setStatus)
            {
                record.SetValue("Status", status);
            }
        }

        await Database.SaveRecord(record);
    }

    private async void OffenButton_Click(object sender, RoutedEventArgs e)
    {
        await UpdateStatus(sender, Offen, new List<string> { Unbearbeitet });
    }

    private async void InArbeitButton_Click(object sender, RoutedEventArgs e)
    {
        await UpdateStatus(sender, InArbeit, new List<string> { Unbearbeitet, Offen });
    }

    private async void ErledigtButton_Click(object sender, RoutedEventArgs e)
    {
        await UpdateStatus(sender, Erledigt, new List<string> { InArbeit });
    }

    public void AddWorkItem()
    {
        ArbeitsschrittHinzufuegen.ShowDialog(this, record);
    }

    /// <summary>
    /// Material quantities live on the order record under keys of the form material_&lt;Gegenstand
    /// Id&gt;. For each such key, the Gegenstand with that Id is loaded and shown as a row;
    /// clearing the panel first lets it be rebuilt.
    /// </summary>
    public async void InitMaterial()
    {
        materialPanel.Children.Clear();
        var addMaterialButton = new Button
            { Content = "Material hinzufügen", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 8, 0), Width = 150 };
        addMaterialButton.Click += (s, e) =>
        {
            MaterialHinzufuegen.ShowDialog(this, record);
        };
        materialPanel.Children.Add(addMaterialButton);

        foreach (var cell in record.Values)
        {
            if (cell.Key.StartsWith("material_"))
            {
                AddMaterialItem(await Database.LoadRecord("Gegenstand", cell.Key.Replace("material_", "")));
            }
        }
    }
    
    private void AddMaterialItem(Record item)
    {
        var grid = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 0, 2)
        };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        
        var minusButton = new Button
            { Content = "-", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 8, 0) };
        
        var textbox = new TextBox { Margin = new Thickness(0, 0, 8, 0), MinWidth = 30, TextAlignment = TextAlignment.Right };
        
        // The two-way binding, updated on each text change, writes every edit to the box,
        // including those made by the buttons, into the record's material_<Id> entry.
        // FallbackValue shows 0 when the path cannot be resolved.
        textbox.SetBinding(TextBox.TextProperty, new Binding
        {
            Path = new PropertyPath($"record[material_{item.Id}]"),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            FallbackValue = "0"
        });
        
        
        var plusButton = new Button
            { Content = "+", Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 8, 0) };
        
        minusButton.Click += (s, e) =>
        {
            // Non-numeric text becomes 0. A number is lowered by one but never below 0: for
            // example, 3 gives 2 and 0 stays 0.
            if (int.TryParse(textbox.Text, out var value))
            {
                if (value >= 1) value--;
            }
            textbox.Text = value.ToString();
        };

        plusButton.Click += (s, e) =>
        {
            // A failed parse leaves value at 0, so non-numeric text becomes 1.
            int.TryParse(textbox.Text, out var value);
            value++;
            textbox.Text = value.ToString();
        };

        var label = new Label
        {
            Content = $"{item.GetTextValue("Beschreibung")} (#{item.GetTextValue("Artikelnummer")})",
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(minusButton, 0);
        Grid.SetColumn(textbox, 1);
        Grid.SetColumn(plusButton, 2);
        Grid.SetColumn(label, 3);

        grid.Children.Add(minusButton);
        grid.Children.Add(textbox);
        grid.Children.Add(plusButton);
        grid.Children.Add(label);
        
        materialPanel.Children.Add(grid);
    }

    protected override async Task Save()
    {
        // Saving an order that is still Unbearbeitet offers to set it to Offen; answering No keeps
        // the status.
        if (record.GetTextValue("Status") == Unbearbeitet)
        {
            if (MessageBox.Show(this, "Status auf offen setzen?", "Bestätigung", MessageBoxButton.YesNo,
                    MessageBoxImage.Question) ==
                MessageBoxResult.Yes)
            {
                record.SetValue("Status", Offen);
            }
        }

        // Created is set only on the first save; LastUpdate is set on every save.
        if (record.GetTextValue("Created") == "")
        {
            record.SetValue("Created", DateTime.Now);
        }

        record.SetValue("LastUpdate", DateTime.Now);
        
        await Database.SaveRecord(record);
        if (Main.Instance != null) await Main.Instance.LoadData();
    }

    private void Speichern_Click(object sender, RoutedEventArgs e)
    {
        Save();
    }

    private void SpeichernSchliessen_Click(object sender, RoutedEventArgs e)
    {
        Save();
        Close();
    }
}
