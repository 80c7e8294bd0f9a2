/*
 * Builds a two-column editor canvas. The left list holds base records under the current Lupe
 * record, filtered for the chosen signal. The right list holds the ordered element records of the
 * selected base, and an edit area shows one form at a time. Selection drives every load:
 * SelectSignal fills the base list, selecting a base loads its elements, and selecting an element
 * highlights it in the Lupe and shows its form. New elements come in through Lupe.SelectCallback
 * when the user clicks in the Lupe. Subclasses supply the record types, the base filter, display
 * names and how a base is created.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.Element.Lupe.Gleis;
using ESTW.Bedienplatz.Element.Lupe.Misc;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Eingabebereich.Instandhaltung;

public abstract class AbstractSelectEingabebereich
{
    /// <summary>
    /// The highlight status for the selected element. The only constructor always overwrites this
    /// initializer, and its parameter defaults to Rangierstrasse.
    /// </summary>
    private readonly AuswahlStatus _selectStatus = AuswahlStatus.Fahrstrasse;
    private readonly Canvas canvas;

    /// <summary>
    /// Holds at most one child, because every add to it is preceded by ClearEditCanvas.
    /// </summary>
    private readonly Canvas _editCanvas;
    private readonly Button _elementDown;
    private readonly ListBox _elementeListBox;
    private readonly Label _elementeListBoxLabel;
    private readonly Button _elementUp;
    private readonly Button _elementeAdd;
    private readonly Button _elementeDelete;
    private readonly Label _baseListBoxLabel;
    private readonly Button _baseAdd;
    private readonly Button _baseEdit;
    private readonly Button _baseDelete;

    protected readonly ListBox BaseListBox;
    protected readonly AbstractFahrwegLupe Lupe;
    /// <summary>
    /// selectedBase and selectedElement are the records loaded for the current list selections;
    /// selectedElementElement is the Lupe element currently highlighted.
    /// </summary>
    protected Record? selectedBase;
    protected Record? selectedElement;
    protected AbstractElement? selectedElementElement;
    /// <summary>
    /// The loaders dereference this, so SelectSignal must run before any list is loaded.
    /// </summary>
    protected SignalInterface? SelectedSignal;
    private readonly TextBlock textBlockLupenInfo;

    /// <summary>
    /// Places controls at fixed coordinates: the base column at x=20, the element column with its
    /// add, delete and move buttons at x=200, the edit area at x=400 and the close button at x=750.
    /// The info text is positioned later, in GetCanvas.
    /// </summary>
    protected AbstractSelectEingabebereich(AbstractFahrwegLupe lupe,
        AuswahlStatus selectStatus = AuswahlStatus.Rangierstrasse)
    {
        Lupe = lupe;
        _selectStatus = selectStatus;
        canvas = new Canvas();
        var left = 20;
        var top = 10;

        _baseListBoxLabel = new Label
        {
            Content = GetName() + ":",
            Background = Brushes.White
        };
        canvas.Children.Add(_baseListBoxLabel);
        Canvas.SetLeft(_baseListBoxLabel, left);
        Canvas.SetTop(_baseListBoxLabel, 0);

        // DisplayMemberPath shows the Name property of the anonymous items added in
        // LoadBaseRecords.
        BaseListBox = new ListBox
        {
            Height = 140,
            Width = 160,
            SelectionMode = SelectionMode.Single,
            DisplayMemberPath = "Name"
        };
        BaseListBox.SelectionChanged += SelectedBase;
        canvas.Children.Add(BaseListBox);
        Canvas.SetLeft(BaseListBox, left);
        Canvas.SetTop(BaseListBox, 25);

        _baseAdd = new Button
        {
            Content = "Neu",
            Width = 40
        };
        _baseAdd.Click += AddBase;
        canvas.Children.Add(_baseAdd);
        Canvas.SetLeft(_baseAdd, left);
        Canvas.SetTop(_baseAdd, 165);

        _baseDelete = new Button
        {
            Content = "löschen",
            Width = 40
        };
        _baseDelete.Click += DeleteBase;
        canvas.Children.Add(_baseDelete);
        Canvas.SetLeft(_baseDelete, left + 120);
        Canvas.SetTop(_baseDelete, 165);

        left = 200;
        _elementeListBoxLabel = new Label
        {
            Content = "Elemente:",
            Background = Brushes.White
        };
        canvas.Children.Add(_elementeListBoxLabel);
        Canvas.SetLeft(_elementeListBoxLabel, left);
        Canvas.SetTop(_elementeListBoxLabel, 0);

        _elementeListBox = new ListBox
        {
            Height = 140,
            Width = 160,
            SelectionMode = SelectionMode.Single,
            DisplayMemberPath = "Name"
        };
        _elementeListBox.SelectionChanged += SelectElement;
        canvas.Children.Add(_elementeListBox);
        Canvas.SetLeft(_elementeListBox, left);
        Canvas.SetTop(_elementeListBox, 25);

        _elementeAdd = new Button
        {
            Content = "Neues Element",
            Width = 80
        };
        _elementeAdd.Click += AddElement;
        canvas.Children.Add(_elementeAdd);
        Canvas.SetLeft(_elementeAdd, left);
        Canvas.SetTop(_elementeAdd, 165);

        _baseEdit = new Button
        {
            Content = "bearbeiten",
            Width = 70
        };
        _baseEdit.Click += EditElement;
        canvas.Children.Add(_baseEdit);
        // Positioned 45 units right of the Neu button. It opens the GetElementEdit panel, not a
        // base form.
        Canvas.SetLeft(_baseEdit, Canvas.GetLeft(_baseAdd) + 45);
        Canvas.SetTop(_baseEdit, Canvas.GetTop(_baseAdd));

        _elementeDelete = new Button
        {
            Content = "löschen",
            Width = 80
        };
        _elementeDelete.Click += DeleteElement;
        canvas.Children.Add(_elementeDelete);
        Canvas.SetLeft(_elementeDelete, left + 80);
        Canvas.SetTop(_elementeDelete, 165);

        _elementUp = new Button
        {
            Content = "▲",
            Width = 20
        };
        _elementUp.Click += ElementUp;
        canvas.Children.Add(_elementUp);
        Canvas.SetLeft(_elementUp, left + 165);
        Canvas.SetTop(_elementUp, 55);

        _elementDown = new Button
        {
            Content = "▼",
            Width = 20
        };
        _elementDown.Click += ElementDown;
        canvas.Children.Add(_elementDown);
        Canvas.SetLeft(_elementDown, left + 165);
        Canvas.SetTop(_elementDown, 85);

        left = 400;
        _editCanvas = new Canvas
        {
            Width = 320,
            Height = 190,
            Background = Brushes.White
        };
        canvas.Children.Add(_editCanvas);
        Canvas.SetLeft(_editCanvas, left);
        Canvas.SetTop(_editCanvas, 0);

        var buttonWidth = 120;
        left = 750;
        var closeButton = new Button
        {
            Content = "Lupe schließen",
            Width = buttonWidth,
            Height = 30,
            Margin = new Thickness(10)
        };
        Canvas.SetLeft(closeButton, left);
        // The close button ends up at top 40 (10 + 30).
        top += 30;
        Canvas.SetTop(closeButton, top);
        closeButton.Click += CloseLupe_Click;
        canvas.Children.Add(closeButton);

        textBlockLupenInfo = new TextBlock
        {
            Text = "?",
            Foreground = Brushes.White,
            FontSize = 12,
            FontFamily = App.FontFamily,
            Background = Brushes.Black
        };
        canvas.Children.Add(textBlockLupenInfo);
    }

    /// <summary>
    /// Refreshes the info text on every fetch, as "&lt;Id&gt; Lupe: &lt;Name&gt;
    /// (&lt;Kuerzel&gt;)", and places it 180 units left of the Bildschirm's right edge.
    /// </summary>
    public Canvas GetCanvas()
    {
        textBlockLupenInfo.Text = Lupe.Record.Id + " Lupe: " + Lupe.Record.GetTextValue("Name", "") + " (" + Lupe.Record.GetTextValue("Kuerzel", "") + ")";
        Canvas.SetLeft(textBlockLupenInfo, Lupe.Bildschirm.Width - 180);
        Canvas.SetTop(textBlockLupenInfo, 70);
        return canvas;
    }

    /// <summary>
    /// Switching signals reloads the base list, which clears the element list and the edit area.
    /// </summary>
    public virtual void SelectSignal(SignalInterface selectedSignal)
    {
        SelectedSignal = selectedSignal;
        LoadBaseRecords();
    }

    /// <summary>
    /// This method is async void, so callers carry on before the list is filled. It clears both
    /// lists and the edit area, queries every base-type record under the Lupe record, and keeps
    /// those IsBaseRecord accepts. Setting SelectedItem raises SelectionChanged, which runs
    /// SelectedBase and loads the elements.
    /// </summary>
    protected async void LoadBaseRecords(string? SelectedId = null)
    {
        BaseListBox.Items.Clear();
        ResetElemente();
        ClearEditCanvas();
        Tool.Debug.WriteLine("LoadRecords for " + SelectedSignal!.GetElementName(false));
        var fahrstrassen = await Database.LoadRecordsForParent(GetBaseType(), Lupe.Record.Id);
        foreach (Record record in fahrstrassen.Values)
            if (await IsBaseRecord(record))
            {
                // An anonymous item, so the handlers read Id back through reflection.
                var item = new { Id = record.Id, Name = GetBaseRecordName(record) };
                BaseListBox.Items.Add(item);
                Tool.Debug.WriteLine("Add: " + record.GetTextValue("Name", ""));
                if (SelectedId == record.Id)
                    BaseListBox.SelectedItem = item;
            }

        // Still no selection set, select first item
        if (BaseListBox.SelectedItem == null && BaseListBox.Items.Count > 0)
            BaseListBox.SelectedItem = BaseListBox.Items[0];
    }

    /// <summary>
    /// Removing only the first child is enough, since the edit area never holds more than one.
    /// </summary>
    private void ClearEditCanvas()
    {
        if (_editCanvas.Children.Count > 0)
            _editCanvas.Children.Remove(_editCanvas.Children[0]);
    }

    /// <summary>
    /// Pulls the Id and Element values from the anonymous list item, highlights the element in the
    /// Lupe, loads its record and shows the element's own form in the edit area.
    /// </summary>
    protected async void SelectElement(object sender, SelectionChangedEventArgs e)
    {
        // Removes the previous highlight first, so only one element stays marked. This also runs
        // when the list is cleared and the selection becomes null.
        selectedElementElement?.SetAusgewaehlt(AuswahlStatus.Nicht, 0);
        if (_elementeListBox.SelectedItem != null)
        {
            var elementId = (string)_elementeListBox.SelectedItem.GetType().GetProperty("Id")!.GetValue(_elementeListBox.SelectedItem)!;
            selectedElementElement = (AbstractElement)_elementeListBox.SelectedItem.GetType().GetProperty("Element")!.GetValue(_elementeListBox.SelectedItem)!;
            selectedElementElement.SetAusgewaehlt(_selectStatus, 0);

            selectedElement = await Database.LoadRecord(GetElementType(), elementId);
            ClearEditCanvas();
            Tool.Debug.WriteLine("SelectElement: " + selectedElement.Typ + " - " + selectedElement.Id);
            // The form gets CallbackFahrwegForm so that a change inside it refreshes this list.
            _editCanvas.Children.Add(selectedElementElement.GetFahrwegForm(selectedElement, CallbackFahrwegForm));
        }
    }

    /// <summary>
    /// Reloads the element list and reselects the same element, which rebuilds its form.
    /// </summary>
    protected void CallbackFahrwegForm(object o, Record record)
    {
        Tool.Debug.WriteLine("CallbackFahrwegForm: " + selectedElement!.Id);
        LoadElemente(selectedElement.Id);
    }

    /// <summary>
    /// A null selection, as happens when the list is cleared, leaves selectedBase unchanged.
    /// </summary>
    protected async void SelectedBase(object sender, SelectionChangedEventArgs e)
    {
        if (BaseListBox.SelectedItem != null)
        {
            var selectedId = (string)BaseListBox.SelectedItem.GetType().GetProperty("Id")!.GetValue(BaseListBox.SelectedItem)!;
            Tool.Debug.WriteLine("selectedId : " + selectedId);
            selectedBase = await Database.LoadRecord(GetBaseType(), selectedId);
            LoadElemente();
        }
    }

    protected void ResetElemente()
    {
        _elementeListBox.Items.Clear();
    }

    /// <summary>
    /// Reads elements in ascending numeric "Order" and resolves each stored "Element" name to a
    /// Lupe element. Records the Lupe cannot resolve are logged and left out of the list, but stay
    /// in the database. The selection then falls on the given id or on the first item, which
    /// triggers SelectElement.
    /// </summary>
    protected async void LoadElemente(string? selectedElementId = null)
    {
        ResetElemente();
        Tool.Debug.WriteLine("Load Elemente for " + selectedBase!.Id);
        var fahrstrassenElemente = await Database.LoadRecordsForParent(GetElementType(), selectedBase.Id, "Order", Database.ASC, Database.Numeric);
        foreach (Record record in fahrstrassenElemente.Values)
        {
            AbstractElement? element = await Lupe.GetElementFromName(record.GetTextValue("Element", "")!);
            if (element == null)
            {
                Tool.Debug.WriteLine("Element \"" + record.GetTextValue("Element", "") + "\" not found!");
                continue;
            }

            // Id is read by SelectElement, Element by SelectElement and the duplicate check, and
            // Record by deletion and the move buttons.
            var item = new
            {
                Id = record.Id,
                Name = await element.GetElementName(false),
                Element = element,
                Record = record
            };
            _elementeListBox.Items.Add(item);
            if (selectedElementId == record.Id)
                _elementeListBox.SelectedItem = item;
        }

        // Still no selection set, select first item
        if (_elementeListBox.SelectedItem == null && _elementeListBox.Items.Count > 0)
            _elementeListBox.SelectedItem = _elementeListBox.Items[0];
    }

    /// <summary>
    /// Refuses an element whose record id is already listed. Otherwise it saves a new element
    /// record under the selected base, appends it to the end of the order and reloads with it
    /// selected.
    /// </summary>
    protected virtual async void AddElementForBase(AbstractElement element, bool fixedElement = false)
    {
        Tool.Debug.WriteLine("Add Element for Base: " + element.Record.Id);
        // Check if element already exists
        foreach (var item in _elementeListBox.Items)
        {
            var itemElement = (AbstractElement)item.GetType().GetProperty("Element")!.GetValue(item)!;
            if (itemElement!.Record.Id == element.Record.Id)
            {
                MessageBox.Show("Element bereits hinzugefügt!");
                return;
            }
        }

        Tool.Debug.WriteLine("element: " + element.Record.Id + " GetElementName: " + element.GetElementName(false));
        Tool.Debug.WriteLine("selectedBase: " + selectedBase!.Id);

        Record baseElement = new(GetElementType())
        {
            ParentId = selectedBase.Id
        };

        baseElement.SetValue("Element", await element.GetElementName(false));
        baseElement.SetValue("Fixed", fixedElement);
        // Appends at the end: with 3 listed items the new record gets Order 4, which assumes the
        // existing orders run 1..n.
        baseElement.SetValue("Order", _elementeListBox.Items.Count + 1);

        Database.SaveRecord(baseElement);
        LoadElemente(baseElement.Id);
    }

    /// <summary>
    /// Does nothing without a selected base and asks for confirmation before deleting.
    /// </summary>
    protected void DeleteBase(object sender, RoutedEventArgs e)
    {
        if (selectedBase == null)
            return;
        if (MessageBox.Show("\"" + GetBaseRecordName(selectedBase!) + "\" Löschen?", "Bestätigen", MessageBoxButton.YesNo,
                MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            Database.DeleteRecord(selectedBase!);
            // Reloading without an id selects the first remaining base.
            LoadBaseRecords();
        }
    }

    /// <summary>
    /// The record type names returned by GetBaseType and GetElementType are passed straight to the
    /// Database queries. GetBaseRecordName supplies the list and confirmation text.
    /// </summary>
    protected abstract void AddBase(object sender, RoutedEventArgs e);
    protected abstract string GetBaseType();
    protected abstract string GetElementType();
    protected abstract string GetName();
    protected abstract Task<bool> IsBaseRecord(Record record);
    protected abstract string GetBaseRecordName(Record record);

    /// <summary>
    /// A track click adds the first neighbouring track that has a name, not the clicked track
    /// itself. A Bahnübergang is added directly. Any other element is ignored, and Handeled stays
    /// false.
    /// </summary>
    public virtual async void HandleSelectCallback(HandleSelectEventArg arg)
    {
        if (arg.Element is AbstractGleis)
        {
            var nachbarn = ((AbstractGleis)arg.Element).GetNachbarn();
            foreach (AbstractGleis tmpGleis in nachbarn)
                if (await tmpGleis.GetElementName(false) != "")
                {
                    AddElementForBase(tmpGleis);
                    arg.Handeled = true;
                    return;
                }

            MessageBox.Show("Gleis hat keinen Bereich und/oder Namen!");
        }
        else if (arg.Element is Bahnübergang)
        {
            AddElementForBase(arg.Element);
            arg.Handeled = true;
        }
    }

    /// <summary>
    /// Routes the next Lupe clicks to HandleSelectCallback, replacing any callback set earlier,
    /// such as the target-signal one from AddBase.
    /// </summary>
    private void AddElement(object sender, RoutedEventArgs e)
    {
        Lupe.SelectCallback = HandleSelectCallback;
    }

    protected void _EditElement()
    {
        ClearEditCanvas();
        _editCanvas.Children.Add(GetElementEdit());
    }

    private void EditElement(object sender, RoutedEventArgs e)
    {
        _EditElement();
    }

    /// <summary>
    /// The base version returns an empty padded panel; overrides fill it.
    /// </summary>
    protected virtual StackPanel GetElementEdit()
    {
        var stackPanel = new StackPanel();
        stackPanel.Margin = new Thickness(10);
        return stackPanel;
    }

    /// <summary>
    /// Fixed elements cannot be deleted. This check reads selectedElement, which SelectElement
    /// loads asynchronously.
    /// </summary>
    private async void DeleteElement(object sender, RoutedEventArgs e)
    {
        if (_elementeListBox.SelectedItem == null)
            return;
        if (selectedElement!.GetBoolValue("Fixed", false))
        {
            MessageBox.Show("Eintrag kann nicht gelöscht werden,\nda er fester Bestandteil ist!");
            return;
        }

        if (MessageBox.Show($"\"{await selectedElementElement!.GetElementName(false)}\" Löschen?", "Bestätigen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            Tool.Debug.WriteLine("Delete Element: " + selectedElement!.Id);
            Database.DeleteRecord(selectedElement);
            // Renumbers the remaining items to 1..n in list order, skipping the deleted one. For
            // example, orders 1,2,3 with 2 deleted become 1,2.
            var i = 1;
            foreach (var item in _elementeListBox.Items)
            {
                var tmpRecord = (Record)item.GetType().GetProperty("Record")!.GetValue(item)!;
                if (tmpRecord.Id == selectedElement.Id)
                    continue;
                tmpRecord.SetValue("Order", i++);
                Database.SaveRecord(tmpRecord);
            }

            LoadElemente();
        }
    }

    /// <summary>
    /// Swaps Order values with the item above. For example, above=2 and selected=3 gives selected=2
    /// and then above=2+1=3. This relies on adjacent orders differing by one.
    /// </summary>
    protected void ElementUp(object sender, RoutedEventArgs e)
    {
        var i = _elementeListBox.SelectedIndex;
        if (i > 0)
        {
            var recordSelected = (Record?)_elementeListBox.Items[i]?.GetType().GetProperty("Record")!.GetValue(_elementeListBox.Items[i])!;
            var recordAbove = (Record?)_elementeListBox.Items[i - 1]?.GetType().GetProperty("Record")!.GetValue(_elementeListBox.Items[i - 1])!;
            recordSelected.SetValue("Order", recordAbove.GetNumberValue("Order"));
            // Reads the selected record's Order after the previous line has already changed it.
            recordAbove.SetValue("Order", recordSelected.GetNumberValue("Order") + 1);
            Database.SaveRecord(recordSelected);
            Database.SaveRecord(recordAbove);
            LoadElemente(recordSelected.Id);
        }
    }

    /// <summary>
    /// The mirror of ElementUp. For example, selected=2 and below=3 gives selected=3 and then
    /// below=3-1=2.
    /// </summary>
    protected void ElementDown(object sender, RoutedEventArgs e)
    {
        int index = _elementeListBox.SelectedIndex;
        if (index < _elementeListBox.Items.Count - 1)
        {
            var recordSelected = (Record?)_elementeListBox.Items[index]?.GetType().GetProperty("Record")!.GetValue(_elementeListBox.Items[index])!;
            var recordBelow = (Record?)_elementeListBox.Items[index + 1]?.GetType().GetProperty("Record")!.GetValue(_elementeListBox.Items[index + 1])!;
            recordSelected.SetValue("Order", recordBelow.GetNumberValue("Order"));
            recordBelow.SetValue("Order", recordSelected.GetNumberValue("Order") - 1);
            Database.SaveRecord(recordSelected);
            Database.SaveRecord(recordBelow);
            LoadElemente(recordSelected.Id);
        }
    }

    /// <summary>
    /// Closes the whole Bildschirm window that hosts the Lupe.
    /// </summary>
    private void CloseLupe_Click(object sender, EventArgs e)
    {
        Lupe.Bildschirm.Close();
    }
}
