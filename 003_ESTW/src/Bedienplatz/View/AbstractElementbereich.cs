using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Shared.Database;

namespace ESTW.Bedienplatz.View;

public abstract class AbstractElementbereich
{
    private readonly Canvas _mainCanvas;
    private static readonly int EingabeBereichHoehe = 200;
    protected readonly Canvas ElementeCanvas;
    protected readonly Canvas EingabeCanvas;
    public readonly Bildschirm Bildschirm;

    public AbstractElementbereich(Bildschirm bildschirm, Record record)
    {
        Record = record;
        this.Bildschirm = bildschirm;

        _mainCanvas = new Canvas
        { Width = this.Bildschirm.Width, Height = this.Bildschirm.Height, SnapsToDevicePixels = true, UseLayoutRounding = true };

        // For a 1920 x 1080 Bildschirm this canvas is 1910 wide and 880 high at (5, 5), leaving a
        // 5-pixel border on the left and right.
        ElementeCanvas = new Canvas
        {
            Background = Brushes.Black,
            Width = _mainCanvas.Width - 10,
            Height = _mainCanvas.Height - EingabeBereichHoehe
        };

        Canvas.SetLeft(ElementeCanvas, 5);
        Canvas.SetTop(ElementeCanvas, 5);
        _mainCanvas.Children.Add(ElementeCanvas);

        var trennLinie = new Line
        {
            Stroke = Brushes.White,
            X1 = 0,
            Y1 = _mainCanvas.Height - EingabeBereichHoehe,
            X2 = _mainCanvas.Width,
            Y2 = _mainCanvas.Height - EingabeBereichHoehe,
            StrokeThickness = 3
        };
        _mainCanvas.Children.Add(trennLinie);
        
        EingabeCanvas = new Canvas
        {
            Background = Brushes.Black,
            Width = _mainCanvas.Width - 10,
            Height = EingabeBereichHoehe - 10
        };

        _mainCanvas.Children.Add(EingabeCanvas);
        // Continuing the example: top is 1080 - 200 + 5 = 885 and height 190, so the input area
        // ends 5 pixels above the bottom edge.
        Canvas.SetTop(EingabeCanvas, bildschirm.Height - EingabeBereichHoehe + 5);
        Canvas.SetLeft(EingabeCanvas, 5);
    }

    protected abstract void InitializeElemente();

    public Canvas GetMainCanvas()
    {
        return _mainCanvas;
    }

    public bool IsActive()
    {
        // True only while the main canvas sits in some window's visual tree.
        return Window.GetWindow(_mainCanvas) != null;
    }

    public Record GetRecord()
    {
        return Record;
    }

    public readonly Record Record;
}
