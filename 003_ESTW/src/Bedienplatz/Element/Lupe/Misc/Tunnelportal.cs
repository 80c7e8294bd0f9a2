/*
 * Draws a tunnel portal symbol: a straight line of set length with a short slanted stroke at each
 * end, both rising 10 px. Three transparent polygons lie over the strokes and the line to catch
 * mouse clicks. Redraw computes all endpoints from the record's grid position, "Laenge" and
 * Rotation, turns them about the middle of the centre line when rotated, and then derives the
 * click polygons from the final endpoints. The constructor only creates and registers the shapes,
 * so nothing is positioned until Redraw runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using Point = System.Windows.Point;

namespace ESTW.Bedienplatz.Element.Lupe.Misc;

public class Tunnelportal : AbstractLupeElement
{
    private readonly Line _links;
    private readonly Line _mitte;
    private readonly Line _rechts;

    /// <summary>
    /// The hit areas sit at Z-index 200, above the lines at 100. In WPF a Transparent fill, unlike
    /// no fill, is hit-testable, so clicks land on these polygons while the white lines stay
    /// visible.
    /// </summary>
    private readonly Polygon _klickBereich1;
    private readonly Polygon _klickBereich2;
    private readonly Polygon _klickBereich3;

    public Tunnelportal(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null,
        ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
    {
        _links = new Line
        {
            Stroke = Brushes.White,
            StrokeThickness = 2
        };
        Canvas.Children.Add(_links);
        RenderOptions.SetEdgeMode(_links, EdgeMode.Aliased);
        Panel.SetZIndex(_links, 100);

        _mitte = new Line
        {
            Stroke = Brushes.White,
            StrokeThickness = 2
        };
        Canvas.Children.Add(_mitte);
        RenderOptions.SetEdgeMode(_mitte, EdgeMode.Aliased);
        Panel.SetZIndex(_mitte, 100);

        _rechts = new Line
        {
            Stroke = Brushes.White,
            StrokeThickness = 2
        };
        Canvas.Children.Add(_rechts);
        RenderOptions.SetEdgeMode(_rechts, EdgeMode.Aliased);
        Panel.SetZIndex(_rechts, 100);


        _klickBereich1 = new Polygon
        {
            Fill = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        Canvas.Children.Add(_klickBereich1);
        RenderOptions.SetEdgeMode(_klickBereich1, EdgeMode.Aliased);
        Panel.SetZIndex(_klickBereich1, 200);


        _klickBereich2 = new Polygon
        {
            Fill = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        Canvas.Children.Add(_klickBereich2);
        RenderOptions.SetEdgeMode(_klickBereich2, EdgeMode.Aliased);
        Panel.SetZIndex(_klickBereich2, 200);


        _klickBereich3 = new Polygon
        {
            Fill = Brushes.Transparent,
            Cursor = Cursors.Hand,
        };
        Canvas.Children.Add(_klickBereich3);
        RenderOptions.SetEdgeMode(_klickBereich3, EdgeMode.Aliased);
        Panel.SetZIndex(_klickBereich3, 200);


        // Callbacks fire on button down. All three polygons pass the same element, so callers
        // cannot tell which part was clicked.
        if (LeftClickCallback != null)
        {
            _klickBereich1.MouseLeftButtonDown += (s, e) => { LeftClickCallback(this, s, e); };

            _klickBereich2.MouseLeftButtonDown += (s, e) => { LeftClickCallback(this, s, e); };

            _klickBereich3.MouseLeftButtonDown += (s, e) => { LeftClickCallback(this, s, e); };
        }

        if (RightClickCallback != null)
        {
            _klickBereich1.MouseRightButtonDown += (s, e) => { RightClickCallback(this, s, e); };

            _klickBereich2.MouseRightButtonDown += (s, e) => { RightClickCallback(this, s, e); };

            _klickBereich3.MouseRightButtonDown += (s, e) => { RightClickCallback(this, s, e); };
        }
    }

    public override void Remove()
    {
        Canvas.Children.Remove(_links);
        Canvas.Children.Remove(_mitte);
        Canvas.Children.Remove(_rechts);
        Canvas.Children.Remove(_klickBereich1);
        Canvas.Children.Remove(_klickBereich2);
        Canvas.Children.Remove(_klickBereich3);
    }

    /// <summary>
    /// This is a standard 2D rotation of (x, y) about (cx, cy). Because WPF's y axis points down,
    /// positive angles turn clockwise on screen. At 90°, a point 10 px right of the centre (dx=10,
    /// dy=0) moves to (cx, cy+10), directly below the centre, apart from a tiny floating-point
    /// residue from cos 90°.
    /// </summary>
    private (double neuX, double neuY) RotierePunkt(double x, double y, double cx, double cy, double winkelGrad)
    {
        double winkelRad = winkelGrad * Math.PI / 180.0; // Grad in Bogenmaß
        double dx = x - cx;
        double dy = y - cy;

        double neuX = cx + (dx * Math.Cos(winkelRad) - dy * Math.Sin(winkelRad));
        double neuY = cy + (dx * Math.Sin(winkelRad) + dy * Math.Cos(winkelRad));

        return (neuX, neuY);
    }

    public override void Redraw()
    {
        var x = Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize;
        var y = Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize;
        // The length defaults to 2 grid units when the record has none.
        var länge = Record.GetNumberValue("Laenge", 2) * AbstractLupe.RasterSize;


        // The left stroke runs from 5 px left and 10 px up down to the start of the centre line.
        // The right stroke mirrors it from the line's end.
        _links.X1 = x - 5;
        _links.X2 = x;
        _links.Y1 = y - 10;
        _links.Y2 = y;


        _mitte.X1 = x;
        _mitte.X2 = x + länge;
        _mitte.Y1 = y;
        _mitte.Y2 = y;


        _rechts.X1 = _mitte.X2;
        _rechts.X2 = _rechts.X1 + 5;
        _rechts.Y1 = y;
        _rechts.Y2 = y - 10;

        // Rotating about the middle of the centre line keeps the symbol centred where its
        // unrotated middle was. For example, x=0, y=0 and länge=40 give the centre (20, 0).
        if (Rotation > 0)
        {
            double cx = (_mitte.X1 + _mitte.X2) / 2.0;
            double cy = (_mitte.Y1 + _mitte.Y2) / 2.0;

            // Rotieren der Endpunkte und Aktualisieren der Koordinaten
            (_links.X1, _links.Y1) = RotierePunkt(_links.X1, _links.Y1, cx, cy, Rotation);
            (_links.X2, _links.Y2) = RotierePunkt(_links.X2, _links.Y2, cx, cy, Rotation);

            (_mitte.X1, _mitte.Y1) = RotierePunkt(_mitte.X1, _mitte.Y1, cx, cy, Rotation);
            (_mitte.X2, _mitte.Y2) = RotierePunkt(_mitte.X2, _mitte.Y2, cx, cy, Rotation);

            (_rechts.X1, _rechts.Y1) = RotierePunkt(_rechts.X1, _rechts.Y1, cx, cy, Rotation);
            (_rechts.X2, _rechts.Y2) = RotierePunkt(_rechts.X2, _rechts.Y2, cx, cy, Rotation);
        }


        // Each slanted stroke's hit area is the axis-aligned rectangle spanned by its two
        // endpoints, taken after rotation.
        _klickBereich1.Points = new PointCollection
        {
            new(_links.X1, _links.Y1),
            new(_links.X1, _links.Y2),
            new(_links.X2, _links.Y2),
            new(_links.X2, _links.Y1)
        };

        // The centre line's hit area is widened by 2 px above and below, so the 2 px line is
        // easier to hit.
        _klickBereich2.Points = new PointCollection
        {
            new(_mitte.X1, _mitte.Y1 - 2),
            new(_mitte.X2, _mitte.Y1 - 2),
            new(_mitte.X2, _mitte.Y2 + 2),
            new(_mitte.X1, _mitte.Y2 + 2)
        };

        _klickBereich3.Points = new PointCollection
        {
            new(_rechts.X1, _rechts.Y1),
            new(_rechts.X1, _rechts.Y2),
            new(_rechts.X2, _rechts.Y2),
            new(_rechts.X2, _rechts.Y1)
        };
    }

    public override StackPanel ShowEditForm(Record record)
    {
        var stackPanel = base.ShowEditForm(record);

        // Adds an area picker and a length field. Redraw reads the length as grid units.
        FormFieldBuilder.AddComboxBoxBereich(stackPanel, Record, null);
        FormFieldBuilder.AddTextBox(stackPanel, Record, "Laenge", "Länge / Breite", EditFormChanged);

        return stackPanel;
    }
}
