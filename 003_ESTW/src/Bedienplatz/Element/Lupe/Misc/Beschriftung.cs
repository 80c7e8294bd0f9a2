/*
 * Places a free text label on a Lupe canvas at the grid position stored in its record, shows the
 * record's "Bezeichnung", and lets the edit form change that text. The constructor builds the text
 * block, hooks the optional click callbacks, adds the block and calls Redraw. Redraw only rereads
 * the record, so a change becomes visible only when Redraw is called again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Misc;

public class Beschriftung : AbstractLupeElement
{
    /// <summary>
    /// Protected, so a subclass works on the same block that Redraw fills and Remove detaches.
    /// </summary>
    protected readonly TextBlock textBlock;

    public Beschriftung(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null,
        ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
    {
        textBlock = new TextBlock
        {
            Text = "",
            Foreground = Brushes.White,
            FontSize = 12,
            Margin = new Thickness(5, 2, 5, 2),
            FontFamily = App.FontFamily,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Black
        };


        if (LeftClickCallback != null)
            textBlock.MouseLeftButtonUp += (s, e) => { LeftClickCallback(this, s, e); };

        if (RightClickCallback != null)
            textBlock.MouseRightButtonUp += (s, e) => { RightClickCallback(this, s, e); };

        Canvas.Children.Add(textBlock);
        Redraw();
    }

    public override void Redraw()
    {
        // A record with no Bezeichnung shows "Neu".
        textBlock.Text = Record.GetTextValue("Bezeichnung", "Neu");

        Canvas.SetLeft(textBlock, Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize);
        Canvas.SetTop(textBlock, Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize);
    }

    public override StackPanel ShowEditForm(Record record)
    {
        var stackPanel = base.ShowEditForm(record);

        FormFieldBuilder.AddTextBox(stackPanel, record, "Bezeichnung", "Bezeichnung", EditFormChanged);

        return stackPanel;
    }

    public override void Remove()
    {
        Canvas.Children.Remove(textBlock);
    }
}
