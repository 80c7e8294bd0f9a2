/*
 * Draws a transition marker to another Lupe, made of an arrow with a line plus the target's short
 * name, and lets an arrow key switch the screen to that target. Redraw loads the target Lupe
 * record named in the element's "Lupe" field and caches it in _lupeRecord, which both the label
 * text and the key handler read. RedrawCallback then places the arrow and the text for the
 * element's rotation. The key handler is attached to the shared Bildschirm in the constructor, and
 * Remove detaches it so it stops reacting once the element is gone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESTW.Bedienplatz.Element.Lupe.Graphics;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using Database = Shared.Database.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Misc;

public class Lupenübergang : AbstractLupeElement
{
    private readonly TextBlock _textBlock;
    private readonly PfeilMitLinie _pfeilMitLinie;
    /// <summary>
    /// This stays null until a Lupe id is set and loaded. While it is null, the label reads "Neu"
    /// and arrow keys are ignored.
    /// </summary>
    private Record? _lupeRecord;

    public Lupenübergang(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null,
        ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
    {
        _textBlock = new TextBlock
        {
            Text = "",
            Foreground = Brushes.White,
            FontSize = 12,
            FontFamily = App.FontFamily,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent
        };

        // At rotation 180 the text is placed left of the arrow using its ActualWidth, which is 0
        // before layout. Re-placing it on Loaded corrects the position once the width is known.
        _textBlock.Loaded += (sender, e) => { RedrawCallback(); };

        _pfeilMitLinie = new PfeilMitLinie();

        if (LeftClickCallback != null)
        {
            _textBlock.MouseLeftButtonUp += (s, e) => { LeftClickCallback(this, s, e); };
            _pfeilMitLinie.MouseLeftButtonUp += (s, e) => { LeftClickCallback(this, s, e); };
        }

        if (RightClickCallback != null)
        {
            _textBlock.MouseRightButtonUp += (s, e) => { RightClickCallback(this, s, e); };
            _pfeilMitLinie.MouseRightButtonUp += (s, e) => { RightClickCallback(this, s, e); };
        }

        Canvas.Children.Add(_textBlock);
        Canvas.Children.Add(_pfeilMitLinie);

        Lupe.Bildschirm.PreviewKeyDown += CheckLupeSwitch;


        Redraw();
    }

    /// <summary>
    /// Only the arrow key matching the arrow's direction opens the target: Left at 0°, Up at 90°,
    /// Right at 180° and Down at 270°. At Rotation 90, for example, only Up switches. Handled is
    /// set so that handlers which skip handled events do not act on the same key press.
    /// </summary>
    private void CheckLupeSwitch(object sender, KeyEventArgs e)
    {
        // Prüfe, ob Lupe und Taste passen
        if (_lupeRecord == null || !Lupe.IsActive())
            return;


        if (e.Key != Key.Down && e.Key != Key.Left && e.Key != Key.Up && e.Key != Key.Right)
            return;


        Debug.WriteLine("taste " + e.Key + " auf lupe  " + _lupeRecord.Id);

        if (e.Key == Key.Left && Rotation == 0)
        {
            Lupe.Bildschirm.ShowOnBildSchirm(_lupeRecord);
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Up && Rotation == 90)
        {
            Lupe.Bildschirm.ShowOnBildSchirm(_lupeRecord);
            e.Handled = true;
            return;
        }


        if (e.Key == Key.Right && Rotation == 180)
        {
            Lupe.Bildschirm.ShowOnBildSchirm(_lupeRecord);
            e.Handled = true;
            return;
        }

        if (e.Key == Key.Down && Rotation == 270)
        {
            Lupe.Bildschirm.ShowOnBildSchirm(_lupeRecord);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Offsets are pixels relative to the grid point. At 180° with a 30 px wide label, the text
    /// starts at x−40 and so ends 10 px left of x. Any rotation other than these four right angles
    /// turns the arrow but leaves both positions unchanged.
    /// </summary>
    private void RedrawCallback()
    {
        var x = Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize;
        var y = Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize;


        _pfeilMitLinie.RotateTo(Rotation);


        switch (Rotation)
        {
            case 0:
                Canvas.SetLeft(_pfeilMitLinie, x);
                Canvas.SetTop(_pfeilMitLinie, y);
                Canvas.SetLeft(_textBlock, x + 22);
                Canvas.SetTop(_textBlock, y - 4);
                break;
            case 90:
                Canvas.SetLeft(_pfeilMitLinie, x);
                Canvas.SetTop(_pfeilMitLinie, y);
                Canvas.SetLeft(_textBlock, x + 4);
                Canvas.SetTop(_textBlock, y + 4);
                break;
            case 180:
                Canvas.SetLeft(_pfeilMitLinie, x + 12);
                Canvas.SetTop(_pfeilMitLinie, y);
                Canvas.SetLeft(_textBlock, x - 10 - _textBlock.ActualWidth);
                Canvas.SetTop(_textBlock, y - 10);
                break;
            case 270:
                Canvas.SetLeft(_pfeilMitLinie, x);
                Canvas.SetTop(_pfeilMitLinie, y + 14);
                Canvas.SetLeft(_textBlock, x + 14);
                Canvas.SetTop(_textBlock, y - 4);
                break;
        }
    }

    public override async void Redraw()
    {
        // The record is reloaded only when nothing is cached but an id is set, or when the cached
        // record's Id differs from the field, so repeated redraws do not query the database again.
        if ((_lupeRecord == null && Record.GetTextValue("Lupe", "") != "") ||
            (_lupeRecord != null && _lupeRecord?.Id != Record.GetTextValue("Lupe", "")))
            _lupeRecord = await Database.LoadRecord("Lupe", Record.GetTextValue("Lupe", ""));


        if (_lupeRecord != null)
            _textBlock.Text = _lupeRecord.GetTextValue("Kuerzel", "Kein Kürzel");
        else
            _textBlock.Text = "Neu";

        RedrawCallback();
    }

    public override StackPanel ShowEditForm(Record record)
    {
        var stackPanel = base.ShowEditForm(record);
        FormFieldBuilder.AddComboxBoxLupe(stackPanel, record, null);
        return stackPanel;
    }

    public override void Remove()
    {
        Lupe.Bildschirm.PreviewKeyDown -= CheckLupeSwitch;
        Canvas.Children.Remove(_textBlock);
        Canvas.Children.Remove(_pfeilMitLinie);
    }
}
