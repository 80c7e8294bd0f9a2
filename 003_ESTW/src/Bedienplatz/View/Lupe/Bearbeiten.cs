/*
 * Edit lupe for laying out lupe elements on a grid. InitializeElemente draws invisible hit cells
 * over the element canvas, a palette of template elements and info boxes on the input canvas, then
 * the stored elements loaded from the database. Picking a palette entry or choosing "Duplizieren"
 * creates a floating copy that follows the mouse cell by cell. A left click on a free cell or on
 * an element saves that copy as a new record under this lupe, and a right click discards it.
 * Left-clicking a placed element with nothing picked opens a menu to edit, duplicate or delete it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESTW.Bedienplatz.Element;
using ESTW.Bedienplatz.View.Modal;
using ESTW.Tool;
using Shared.Database;

namespace ESTW.Bedienplatz.View.Lupe;

public class Bearbeiten : AbstractLupe{

    /// <summary>
    /// Shows the hovered cell and its corner pixels; the grid's MouseEnter handlers fill it.
    /// </summary>
    private TextBlock _textBlockPosition;
    private TextBlock _textBlockLupenInfo;

    /// <summary>
    /// Floating copy that follows the mouse. It is not in Elemente and is not saved until
    /// CreateSelected places it; null when nothing is picked.
    /// </summary>
    private Element.AbstractElement? _selectedElement;

    public Bearbeiten(Bildschirm bildschirm, Record record) : base(bildschirm, record) {
    }

    /// <summary>
    /// The record built here is never saved, and the element goes on EingabeCanvas with
    /// SelectElementCallback, so clicking it picks up a copy instead of opening the edit menu.
    /// Callers pass the column first: the signal rows land at X=2 and X=5.
    /// </summary>
    private void AddElementTemplate(int x, int y, string element, int rotation = 0) {
        var tmp = new Record("Lupenelement");
        tmp.SetValue("X", x);
        tmp.SetValue("Y", y);
        tmp.SetValue("Typ", element);
        tmp.SetValue("Rotation", rotation);
        // DrawRecord can return null, in which case no redraw happens.
        DrawRecord(tmp, EingabeCanvas, SelectElementCallback)?.Redraw();
    }

    protected override async void InitializeElemente() {
        Debug.WriteLine("Initialize Elemente for Lupe " + Record.Id);
        // The hit cells are laid down before any elements are drawn.
        DrawGrid();
        Debug.WriteLine(
            "Initialized Elemente for Lupe " + Record.Id +
            " IsActive(): " + IsActive()
        );

        _textBlockPosition = new TextBlock() {
            Text = "empty",
            Foreground = Brushes.White,
            FontSize = 12,
            FontFamily = App.FontFamily,
            Background = Brushes.Black
        };
        // The position box is placed 180 px in from the main canvas's right edge, while the info
        // box below uses the window width.
        Canvas.SetLeft(_textBlockPosition, GetMainCanvas().Width - 180);
        Canvas.SetTop(_textBlockPosition, 10);

        EingabeCanvas.Children.Add(_textBlockPosition);
        
        _textBlockLupenInfo = new TextBlock() {
            Text = Record.Id + " Lupe: " + Record.GetTextValue("Name","") + " (" + Record.GetTextValue("Kuerzel","") + ")",
            Foreground = Brushes.White,
            FontSize = 12,
            FontFamily = App.FontFamily,
            Background = Brushes.Black,
        };
        Canvas.SetLeft(_textBlockLupenInfo, Bildschirm.Width - 180);
        Canvas.SetTop(_textBlockLupenInfo, 70);
        EingabeCanvas.Children.Add(_textBlockLupenInfo);

        var left = 1;
        var y = 2;
        // Two passes: y=2 draws the five signal kinds at rotation 0 and y=5 at rotation 180, with
        // Y at 1, 3, 5, 7 and 9. y ends at 8, so the later groups sit at X 10, 18, 27 and 33.
        for (; y < 6; y += 3) {
            var rotation = y == 2 ? 0 : 180;
            left = 1;
            AddElementTemplate(y, left, typeof(Element.Lupe.Signal.KSignal).FullName, rotation);
            AddElementTemplate(y, left +=2, typeof(Element.Lupe.Signal.KVSignal).FullName, rotation);
            AddElementTemplate(y, left +=2, typeof(Element.Lupe.Signal.SperrSignal).FullName, rotation);
            AddElementTemplate(y, left +=2, typeof(Element.Lupe.Signal.HVVSignal).FullName, rotation);
            AddElementTemplate(y, left +=2, typeof(Element.Lupe.Signal.HVSignal).FullName, rotation);
        }
        y += 2;
        AddElementTemplate(y, 1, typeof(Element.Lupe.Gleis.Gleis).FullName);
        AddElementTemplate(y, 3, typeof(Element.Lupe.Gleis.Gleis).FullName, 45);
        AddElementTemplate(y, 5, typeof(Element.Lupe.Gleis.Gleis).FullName, 90);
        AddElementTemplate(y, 7, typeof(Element.Lupe.Gleis.Gleis).FullName, -45);
        AddElementTemplate(y, 9, typeof(Element.Lupe.Gleis.GleisEnde).FullName);
        AddElementTemplate(y, 11, typeof(Element.Lupe.Gleis.GleisEnde).FullName, 180);
        AddElementTemplate(y, 13, typeof(Element.Lupe.Gleis.GleisEnde).FullName, 90);
        AddElementTemplate(y, 15, typeof(Element.Lupe.Gleis.GleisEnde).FullName, 270);
        AddElementTemplate(y, 18, typeof(Element.Lupe.Misc.Tunnelportal).FullName);
        y += 8;
        AddElementTemplate(y, 1, typeof(Element.Lupe.Gleis.Weiche).FullName);
        AddElementTemplate(y, 4, typeof(Element.Lupe.Gleis.Weiche).FullName, 90);
        AddElementTemplate(y, 7, typeof(Element.Lupe.Gleis.Weiche).FullName, 180);
        AddElementTemplate(y, 10, typeof(Element.Lupe.Gleis.Weiche).FullName, 270);
        AddElementTemplate(y, 13, typeof(Element.Lupe.Gleis.DKWeiche).FullName);
        AddElementTemplate(y, 16, typeof(Element.Lupe.Gleis.DKWeiche).FullName, 180);

        y += 9;
        AddElementTemplate(y, 1, typeof(Element.Lupe.Misc.BereichLabel).FullName);
        AddElementTemplate(y, 4, typeof(Element.Lupe.Misc.Beschriftung).FullName);
        AddElementTemplate(y, 6, typeof(Element.Lupe.Misc.ÜbergangLabel).FullName);
        AddElementTemplate(y, 8, typeof(Element.Lupe.Misc.Lupenübergang).FullName);
        AddElementTemplate(y, 10, typeof(Element.Lupe.Misc.Lupenübergang).FullName, 90);
        // This one Lupenübergang is shifted to X=29, two columns past its group.
        AddElementTemplate(y+2, 13, typeof(Element.Lupe.Misc.Lupenübergang).FullName, 180);
        AddElementTemplate(y, 15, typeof(Element.Lupe.Misc.Lupenübergang).FullName, 270);
        
        y += 6;
        AddElementTemplate(y, 1, typeof(Element.Lupe.Misc.Bahnsteig).FullName, 0);
        AddElementTemplate(y, 3, typeof(Element.Lupe.Misc.Bahnsteig).FullName, 180);
        AddElementTemplate(y, 7, typeof(Element.Lupe.Misc.Bahnübergang).FullName, 0);
        AddElementTemplate(y, 10, typeof(Element.Lupe.Misc.Zentralblock).FullName, 0);
        AddElementTemplate(y, 12, typeof(Element.Lupe.Gleis.UebergangsGleis).FullName, 0);

        // Only elements whose parent is this lupe are loaded; null drawings are skipped, then
        // everything is refreshed once.
        var result = await Database.LoadRecordsForParent("Lupenelement", Record.Id);
        foreach (Record tmp in result.Values) {
            var element = DrawRecord(tmp);
            if (element != null) {
                Elemente.Add(element);
            }
        }
        RefreshElements();
        
        // calculatedTop is increased before each use, so the two buttons sit at tops 40 and 70.
        int buttonWidth = 120; // Fixed width for all buttons
        double caluclatedLeft = 700;
        double calculatedTop = 10;
        
        var clearSelectButton = new Button {
            Content = "Clear Select",
            Width = buttonWidth,
            Height = 30,
            Margin = new Thickness(10)
        };

        Canvas.SetLeft(clearSelectButton, caluclatedLeft);
        Canvas.SetTop(clearSelectButton, calculatedTop += 30);
        clearSelectButton.Click += ClearSelect_Click;
        
        EingabeCanvas.Children.Add(clearSelectButton);
        
        var closeLupeButton = new Button {
            Content = "Lupe schließen",
            Width = buttonWidth,
            Height = 30,
            Margin = new Thickness(10)
        };

        Canvas.SetLeft(closeLupeButton, caluclatedLeft);
        Canvas.SetTop(closeLupeButton, calculatedTop += 30);
        closeLupeButton.Click += CloseLupe_Click;
        
        EingabeCanvas.Children.Add(closeLupeButton);

    }
    
    private void ClearSelect_Click(object sender, EventArgs e) {
        ClearSelected();
    }
    
    private void CloseLupe_Click(object sender, EventArgs e) {
        // Closes the whole window, not just this lupe.
        Bildschirm.Close();
    }

    /// <summary>
    /// Any previous floating copy is removed first. The new copy takes the clicked record's values
    /// and type but starts at 0/0 until the mouse enters a grid cell.
    /// </summary>
    private void CreateSelectedElement(Record record) {
        ClearSelected();
        var tmp = new Record("Lupenelement");
        tmp.SetValues(record);
        Debug.WriteLine("Select Element Callback: " + record.GetTextValue("Rotation",""));
        tmp.SetValue("Typ", record.GetTextValue("Typ",""));
        tmp.SetValue("X", 0);
        tmp.SetValue("Y", 0);
        _selectedElement = DrawRecord(tmp);
    }
    
    /// <summary>
    /// Marking the click handled stops it from going further once a copy is picked.
    /// </summary>
    private void SelectElementCallback(Element.AbstractElement clicked, object sender, MouseButtonEventArgs e) {
        CreateSelectedElement(clicked.Record);
        e.Handled = true;
    }
    
    
    protected override void ElementLeftClickCallback(
        Element.AbstractElement clicked, 
        object sender, MouseButtonEventArgs e) {
        // An external handler claiming the click takes precedence over editing.
        if (RaiseOnElementSelected(clicked)) {  // Zuerst prüfen, ob extern ein Click-Event behandelt wird
            return;
        }
        // With a copy floating, the click places it at its current cell instead of opening the
        // menu.
        if (_selectedElement != null) { // Wenn ein Element ausgewählt ist, dieses platzieren
            CreateSelected();
            e.Handled = true;
            return;
        } 
        
        // Kontextmenü öffnen, wenn kein Element ausgewählt ist
        ContextMenu tmp = new ContextMenu();

        MenuItem tmpMenuItem = new MenuItem();
        tmpMenuItem.Header = clicked.Record.Id + " (" + clicked.Record.GetTextValue("Typ","") + ")";
        tmp.Items.Add(tmpMenuItem);
        
        
        var bearbeitenMenuItem = new MenuItem();
        bearbeitenMenuItem.Header = "Bearbeiten";
        bearbeitenMenuItem.Click += (s, args) => {
            // The edit window is kept in CurrentEditWindow.
            CurrentEditWindow = new LupeElementBearbeiten(this, clicked);
            CurrentEditWindow.Show();
        };
        tmp.Items.Add(bearbeitenMenuItem);

        var duplizierenMenuItem = new MenuItem();
        duplizierenMenuItem.Header = "Duplizieren";
        duplizierenMenuItem.Click += (s, args) => {
            // Duplicating works exactly like picking the element from the palette.
            CreateSelectedElement(clicked.Record);
        };
        tmp.Items.Add(duplizierenMenuItem);
        
        var löschenMenuItem = new MenuItem();
        löschenMenuItem.Header = "Löschen";
        // The drawing is removed, the record deleted and the element dropped from Elemente before
        // one refresh.
        löschenMenuItem.Click += (s, args) => {
            clicked.Remove();
            Database.DeleteRecord(clicked.Record);
            Elemente.Remove(clicked);
            RefreshElements();
        };
        tmp.Items.Add(löschenMenuItem);

        // The element adds its own entries before the menu opens at the clicked control.
        clicked.UpdateBearbeitenContextMenue(tmp);
        tmp.PlacementTarget = (UIElement)e.Source;
        tmp.IsOpen = true;
        
    }

    protected override void ElementRightClickCallback(
        Element.AbstractElement clicked, 
        object sender, MouseButtonEventArgs e) {
        // A right click on an element only discards the floating copy.
        ClearSelected();
        
    }

    /**
     * Setzt selectedElement (dupliziertes) zurück
     */
    private void ClearSelected() {
        if (_selectedElement != null) {
            _selectedElement.Remove();
            _selectedElement = null;
        }
    }
    
    /// <summary>
    /// Reads the floating copy's cell and refuses with a message if CheckPositionIsFree fails.
    /// Otherwise it builds a fresh record with the copy's values, this lupe as parent, and the same
    /// type and position, then saves and draws it.
    /// </summary>
    private void CreateSelected() {
        if (_selectedElement == null) {
            return;
        }
        var x = _selectedElement.Record.GetNumberValue("X");
        var y = _selectedElement.Record.GetNumberValue("Y");
        if (!CheckPositionIsFree(_selectedElement)) {
            MessageBox.Show("An dieser Stelle existiert bereits ein Element!");
            return;
        }
        var tmp = new Record("Lupenelement");
        tmp.SetValues(_selectedElement.Record);
        tmp.ParentId = Record.Id;
        tmp.SetValue("Typ", _selectedElement.Record.GetTextValue("Typ",""));
        tmp.SetValue("X", x);
        tmp.SetValue("Y", y);
        // A copy whose record has a non-empty Id is released after one placement. With an empty Id
        // it stays picked, so further clicks place more copies.
        if (_selectedElement.Record.Id != "") { // Wenn der Record schon existiert, erstelle einen neuen anstatt ihn zu überschreiben
            _selectedElement = null;
        }
        Database.SaveRecord(tmp);
        
        Debug.WriteLine("Lupe Instandhaltung: " + tmp.GetTextValue("X","") + " - " + tmp.GetTextValue("Y",""));
        
        // Zeichne neues Element
        Elemente.Add(DrawRecord(tmp));
        RefreshElements();
    }

    /// <summary>
    /// A cell is created only while x*RasterSize &lt; Width-RasterSize. With a width of 130 and
    /// RasterSize 13, x runs 0 to 8, giving 9 columns; each cell is 13×13.
    /// </summary>
    private void DrawGrid() {
        for (var x = 0; x * RasterSize < ElementeCanvas.Width-RasterSize; x++) {
            for (var y = 0; y * RasterSize < ElementeCanvas.Height-RasterSize; y++) {
                // Per-cell copies, so each handler keeps its own coordinates rather than the final
                // loop values.
                int currentX = x;
                int currentY = y;
                
                // Size angeben
                var rect = new Canvas {
                    Background = Brushes.Transparent,
                    Width = 13, 
                    Height = 13 
                };
                Canvas.SetLeft(rect, currentX *RasterSize);
                Canvas.SetTop(rect, currentY *RasterSize);
                    
                // Hovering moves the floating copy to this cell. The text then shows the cell and
                // its corner pixels, e.g. with RasterSize 13, cell 2/3 gives TL 26/39 and BR
                // 39/52.
                rect.MouseEnter += (s, e) => {
                    if (_selectedElement != null) {
                        _selectedElement.Record.SetValue("X", currentX);
                        _selectedElement.Record.SetValue("Y", currentY);
                        _selectedElement.Redraw();
                    }

                    _textBlockPosition.Text =
                        currentX + " / " + currentY +
                        "\nTL " + (currentX * RasterSize) + " / " + (currentY * RasterSize)
                        + " TR " + ((currentX + 1) * RasterSize) + " / " + (currentY * RasterSize)
                        + "\nBL " + (currentX * RasterSize) + " / " + ((currentY + 1) * RasterSize)
                        + " BR " + ((currentX + 1) * RasterSize) + " / " + ((currentY + 1) * RasterSize);
                    rect.Background = Brushes.LightGray;
                };
                rect.MouseLeave += (s, e) => {
                    rect.Background = Brushes.Transparent;
                };
                
                // Handle clicks on rectangles
                rect.MouseLeftButtonDown += (s, e) => {
                    // Left click on an empty cell places the floating copy; right click below
                    // discards it.
                    CreateSelected();
                };
                rect.MouseRightButtonDown += (s, e) => {
                    ClearSelected();
                };
                ElementeCanvas.Children.Add(rect);
            }
        }
    }
    /// <summary>
    /// Always reports edit mode for this lupe.
    /// </summary>
    public override bool IsEdit() {
        return true; 
    }
}
