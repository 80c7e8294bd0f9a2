/*
 * Shows a boxed white-on-black label for an area on a Lupe canvas. The element's record holds the
 * area id and the grid position, and Redraw fetches the label text from the referenced area record
 * each time it runs. The constructor builds the bordered text, wires the optional click callbacks,
 * adds the box to the canvas and draws once. Remove takes the box off the canvas again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using IO = Shared.Database.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Misc;

public class BereichLabel : AbstractLupeElement
{
    private readonly Border _borderBox;

    public BereichLabel(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null,
        ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
    {
        var textBlock = new TextBlock
        {
            Text = "",
            Foreground = Brushes.White,
            FontSize = 18,
            Margin = new Thickness(5, 2, 5, 2),
            FontFamily = App.FontFamily,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Black
        };

        // The border is the only child this element puts on the canvas, so clicks, placement and
        // removal all go through it, and Redraw reaches the text only through its Child.
        _borderBox = new Border
        {
            BorderBrush = Brushes.White,
            BorderThickness = new Thickness(2),
            Child = textBlock,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Black,
            Cursor = Cursors.Arrow
        };


        if (LeftClickCallback != null)
            _borderBox.MouseLeftButtonUp += (s, e) => { LeftClickCallback(this, s, e); };

        if (RightClickCallback != null)
            _borderBox.MouseRightButtonUp += (s, e) => { RightClickCallback(this, s, e); };

        Canvas.Children.Add(_borderBox);
        Redraw();
    }

    /// <summary>
    /// Because this is async void, the grid position is set only after the area lookup returns. If
    /// the lookup yields null, each part concatenates as empty and the text becomes " () ".
    /// </summary>
    public override async void Redraw()
    {
        if (Record.GetTextValue("Bereich", "") != "")
        {
            var record = await IO.LoadRecord("Bereich", Record.GetTextValue("Bereich", ""));
            ((TextBlock)_borderBox.Child).Text = record?.GetTextValue("Name", "") + " (" +
                                                 record?.GetTextValue("Kennung", "") + ") " +
                                                 record?.GetTextValue("Nummer", "");
        }
        else
        {
            ((TextBlock)_borderBox.Child).Text = "Neu";
        }

        // Grid units times RasterSize give pixels: X=3 puts the left edge at 3·RasterSize.
        Canvas.SetLeft(_borderBox, Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize);
        Canvas.SetTop(_borderBox, Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize);
    }

    public override StackPanel ShowEditForm(Record record)
    {
        var stackPanel = base.ShowEditForm(record);

        FormFieldBuilder.AddComboxBoxBereich(stackPanel, record, null);

        return stackPanel;
    }

    public override void Remove()
    {
        Canvas.Children.Remove(_borderBox);
    }
}
