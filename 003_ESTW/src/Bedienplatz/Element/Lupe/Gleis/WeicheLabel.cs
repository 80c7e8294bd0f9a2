/*
 * Places a text label on a given canvas at the anchor point (X1, Y1), aligned left, right or
 * centred on X1 and vertically centred on Y1. Every property setter calls RedrawLabel. RedrawLabel
 * applies the text and colours at once, but hides the block and defers positioning to the
 * dispatcher at Loaded priority, because alignment needs ActualWidth and ActualHeight from a
 * layout pass. Remove takes the text block off the canvas.
 */
using ESTW.Bedienplatz.Element.Lupe.Graphics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis;

public class WeicheLabel
{
    private readonly Canvas _canvas;
    private readonly TextBlock _textBlock;
    private string _text = "";
    private double _x1;
    private double _y1;
    private SolidColorBrush _foreground = Brushes.Yellow;
    private SolidColorBrush _background = Brushes.Transparent;
    private TextFloat _float = TextFloat.Center;

    /// <summary>
    /// Each assignment adds another handler and none can be removed, so assigning twice makes both
    /// fire. The sender passed on is this WeicheLabel, not the TextBlock.
    /// </summary>
    public MouseButtonEventHandler? MouseRightButtonUp
    {
        set => _textBlock.MouseRightButtonUp += (s, e) => value?.Invoke(this, e);
    }

    public MouseButtonEventHandler? MouseLeftButtonUp
    {
        set => _textBlock.MouseLeftButtonUp += (s, e) => value?.Invoke(this, e);
    }

    public string Text
    {
        get => _text;
        set { _text = value; RedrawLabel(); }
    }

    public double X1
    {
        get => _x1;
        set { _x1 = value; RedrawLabel(); }
    }

    public double Y1
    {
        get => _y1;
        set { _y1 = value; RedrawLabel(); }
    }

    public SolidColorBrush Foreground
    {
        get => _foreground;
        set { _foreground = value; RedrawLabel(); }
    }

    public SolidColorBrush Background
    {
        get => _background;
        set { _background = value; RedrawLabel(); }
    }

    public TextFloat Float
    {
        get => _float;
        set { _float = value; RedrawLabel(); }
    }

    public WeicheLabel(Canvas targetCanvas)
    {
        _canvas = targetCanvas ?? throw new ArgumentNullException(nameof(targetCanvas));
        _textBlock = new TextBlock
        {
            FontFamily = App.FontFamily,
            Margin = new Thickness(0, 0, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 14
        };

        _canvas.Children.Add(_textBlock);
        Panel.SetZIndex(_textBlock, 99);
    }

    private void RedrawLabel()
    {
        _textBlock.Text = Text;
        _textBlock.Background = _background;
        _textBlock.Foreground = _foreground;
        // Stays hidden until the deferred callback has positioned it, so the text does not show at
        // a stale position.
        _textBlock.Visibility = Visibility.Hidden;
        _textBlock.Dispatcher.BeginInvoke(() =>
        {
            _textBlock.Visibility = Visibility.Visible;
            switch (_float)
            {
                case TextFloat.Left:
                    Canvas.SetLeft(_textBlock, X1);
                    break;
                case TextFloat.Right:
                    // With X1 = 100 and a 30-wide text, Right puts the left edge at 70, Center at
                    // 85 and Left at 100.
                    Canvas.SetLeft(_textBlock, X1 - _textBlock.ActualWidth);
                    break;
                default:
                    Canvas.SetLeft(_textBlock, X1 - _textBlock.ActualWidth / 2);
                    break;
            }

            // Centres vertically and shifts one unit down: Y1 = 50 with a 20-high text puts the
            // top at 41.
            Canvas.SetTop(_textBlock, Y1 - _textBlock.ActualHeight / 2 + 1);
        }, DispatcherPriority.Loaded);
    }

    public void Remove()
    {
        _canvas.Children.Remove(_textBlock);
    }
}
