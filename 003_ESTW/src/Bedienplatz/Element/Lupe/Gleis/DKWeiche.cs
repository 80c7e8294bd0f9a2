/*
 * Draws a switch element with two tongues and two branches on a WPF Canvas inside a lupe view, and
 * links its branch ends to neighbouring tracks. The constructor creates every Line, Polyline and
 * Polygon once and adds it to the canvas. Redraw then only repositions and recolours them from the
 * Record's X/Y, Rotation, Status, Sperrtext, Auswahl and a set of private flags. The edit form,
 * the context menu and the public Set methods change those flags and then call Redraw. The upper
 * click area and label A report this object, while the lower click area and label B report a
 * DKWeicheCD child. UpdateKoordinaten registers the two branch cells with the lupe, and
 * UpdateNachbarn fills NachbarAbzweigB and NachbarAbzweigD from positions found there.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;
using ESTW.Tool;
using GleisStatus = ESTW.Bedienplatz.Element.Status.GleisStatus;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis;

/// <summary>
/// All layout is in canvas pixels derived from the Record's raster X/Y. Redraw recomputes it
/// completely on every call, so moving or rotating the record only needs another Redraw.
/// </summary>
public class DKWeiche : AbstractWeiche
{
    //Gleise
    private readonly Line _gleisA;
    /// <summary>
    /// These are short 6-pixel segments at either side of the tongue area. BlinkTimer toggles their
    /// visibility, and the flank protection flags can force their stroke to green.
    /// </summary>
    private readonly Line _verschlussmelderA;
    private readonly Line _verschlussmelderC;
    /// <summary>
    /// The tongues lie on the straight run by default. RedrawNormal moves a tongue onto a diagonal
    /// when the matching _umgestellt flag is set.
    /// </summary>
    private readonly Line _weichenzungeA;
    private readonly Line _weichenzungeC;
    /// <summary>
    /// The branch legs. Their position depends on Rotation: at 0, B rises above the left end and D
    /// drops below the right end, and at 180 the two are mirrored.
    /// </summary>
    private readonly Line _gleisAbzweigB;
    private readonly Line _gleisAbzweigD;
    private readonly Line _gleisC;

    //Label
    private readonly WeicheLabel _labelA;
    /// <summary>
    /// _labelA shows the record's Name plus "AB", and _labelB shows the Name plus "CD". Each
    /// reports the same half as the click area on its side.
    /// </summary>
    private readonly WeicheLabel _labelB;


    //Klick
    private readonly Polygon _klickBereichOben, _klickBereichUnten;

    //Runtime
    private bool _umgestelltA, _umgestelltC;

    /// <summary>
    /// These are selection outlines drawn 5 pixels either side of the route the switch currently
    /// sets. They are visible only while Auswahl is not AuswahlStatus.Nicht.
    /// </summary>
    private readonly Polyline _ausgewaehltOben, _ausgewaehltUnten;
    /// <summary>
    /// These are white frame polylines beside the tongues. They are shown unless the record's
    /// KeinRahmenA or KeinRahmenC flag is true.
    /// </summary>
    private readonly Polyline _schutzA, _schutzC;

    //Childs
    private readonly DKWeicheCD _child;

    //Gesperrte
    private readonly Polyline _gleisWeichenzungeOben, _gleisWeichenzungeUnten;
    /// <summary>
    /// These are the upper and lower copies of each base line, used by RedrawGesperrt to draw the
    /// blocked look as yellow double lines.
    /// </summary>
    private readonly Line _gleisAOben, _gleisAUnten;
    private readonly Line _gleisAbzweigBOben, _gleisAbzweigBUnten;
    private readonly Line _gleisAbzweigDOben, _gleisAbzweigDUnten;
    private readonly Line _gleisCOben, _gleisCUnten;

    //Nachbarn
    public GleisInterface? NachbarAbzweigB, NachbarAbzweigD;

    /// <summary>
    /// These are runtime flags per half. The flank flags stop blinking and colour the
    /// verschlussmelder green, and the umstellenGesperrt flags give the labels a red background.
    /// Every setter redraws right away.
    /// </summary>
    private bool _flankenschutzAb, _flankenschutzCd, _umstellenGesperrtAb, _umstellenGesperrtCd;

    /// <summary>
    /// This overload only passes the record to the base. It creates no canvas shapes, so every
    /// shape field stays null; only the longer constructor prepares the element for drawing.
    /// </summary>
    public DKWeiche(Record record) : base(record)
    {
    }

    /// <summary>
    /// Creates every shape once, adds it to Canvas and wires the events. Later redraws only move
    /// and recolour these same objects. At equal ZIndex, shapes added later draw over earlier ones,
    /// so the frames and selection outlines sit over the track lines and the blocked overlay is
    /// added last.
    /// </summary>
    public DKWeiche(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null,
        ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
    {
        // The track shapes are 2 pixels thick. The Aliased edge mode turns off anti-aliasing, so
        // the thin lines land on whole pixels instead of smearing across two.
        _gleisA = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisA);
        RenderOptions.SetEdgeMode(_gleisA, EdgeMode.Aliased);

        _verschlussmelderA = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_verschlussmelderA);
        RenderOptions.SetEdgeMode(_verschlussmelderA, EdgeMode.Aliased);
        // Each tick flips a verschlussmelder between Visible and Hidden, unless the flank
        // protection flag for that half is set. RedrawNormal makes both visible before it starts
        // the timer, so a protected half stays lit while an unprotected one blinks.
        BlinkTimer.Tick += (s, e) =>
        {
            if (_flankenschutzAb == false)
            {
                _verschlussmelderA.Visibility = _verschlussmelderA.Visibility == Visibility.Visible
                    ? Visibility.Hidden
                    : Visibility.Visible;
            }

            if (_flankenschutzCd == false)
            {
                _verschlussmelderC.Visibility = _verschlussmelderC.Visibility == Visibility.Visible
                    ? Visibility.Hidden
                    : Visibility.Visible;
            }
        };

        _verschlussmelderC = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_verschlussmelderC);
        RenderOptions.SetEdgeMode(_verschlussmelderC, EdgeMode.Aliased);

        _weichenzungeA = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_weichenzungeA);
        RenderOptions.SetEdgeMode(_weichenzungeA, EdgeMode.Aliased);

        _weichenzungeC = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_weichenzungeC);
        RenderOptions.SetEdgeMode(_weichenzungeC, EdgeMode.Aliased);

        _gleisAbzweigD = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigD);
        RenderOptions.SetEdgeMode(_gleisAbzweigD, EdgeMode.Aliased);

        _gleisAbzweigB = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigB);
        RenderOptions.SetEdgeMode(_gleisAbzweigB, EdgeMode.Aliased);

        _gleisC = new Line { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisC);
        RenderOptions.SetEdgeMode(_gleisC, EdgeMode.Aliased);

        //Labels
        _labelA = new WeicheLabel(Canvas);
        _labelB = new WeicheLabel(Canvas);

        // The frames get a fixed white stroke here; RedrawNormal only sets their points and
        // visibility.
        _schutzA = new Polyline
            { Stroke = Brushes.White, StrokeThickness = 2 };
        Canvas.Children.Add(_schutzA);
        RenderOptions.SetEdgeMode(_schutzA, EdgeMode.Aliased);

        _schutzC = new Polyline
            { Stroke = Brushes.White, StrokeThickness = 2 };
        Canvas.Children.Add(_schutzC);
        RenderOptions.SetEdgeMode(_schutzC, EdgeMode.Aliased);

        // The selection outlines get no stroke here. RedrawAusgewaehlt assigns green or blue each
        // time it shows them.
        _ausgewaehltOben = new Polyline { StrokeThickness = 2 };
        Canvas.Children.Add(_ausgewaehltOben);
        RenderOptions.SetEdgeMode(_ausgewaehltOben, EdgeMode.Aliased);
        _ausgewaehltUnten = new Polyline { StrokeThickness = 2 };
        Canvas.Children.Add(_ausgewaehltUnten);
        RenderOptions.SetEdgeMode(_ausgewaehltUnten, EdgeMode.Aliased);

        // A Transparent fill, unlike a null fill, makes the polygon hit-testable in WPF. So the
        // invisible area still receives clicks and shows the hand cursor.
        _klickBereichOben = new Polygon { Fill = Brushes.Transparent, Cursor = Cursors.Hand };
        Canvas.Children.Add(_klickBereichOben);
        RenderOptions.SetEdgeMode(_klickBereichOben, EdgeMode.Aliased);
        // ZIndex 100 lifts both click polygons above the track and label shapes, so they get the
        // mouse events first wherever they overlap.
        _klickBereichOben.SetValue(Panel.ZIndexProperty, 100);
        _klickBereichUnten = new Polygon { Fill = Brushes.Transparent, Cursor = Cursors.Hand };
        Canvas.Children.Add(_klickBereichUnten);
        RenderOptions.SetEdgeMode(_klickBereichUnten, EdgeMode.Aliased);
        _klickBereichUnten.SetValue(Panel.ZIndexProperty, 100);

        // The child gets the same lupe, canvas, record and callbacks, and is told that this object
        // is its parent. It is the element that the lower click area and label B pass to the
        // callbacks.
        _child = new DKWeicheCD(lupe, canvas, record, lcb, rcb);
        _child.SetParent(this);

        // Handlers are attached only when a callback exists at construction time. The lambdas pass
        // this or _child as the element, so the receiver can tell which half was clicked.
        if (LeftClickCallback != null)
        {
            _klickBereichOben.MouseLeftButtonUp += (s, e) => { LeftClickCallback(this, s, e); };
            _klickBereichUnten.MouseLeftButtonUp += (s, e) => { LeftClickCallback(_child, s, e); };
            _labelA.MouseLeftButtonUp = (s, e) => { LeftClickCallback(this, s, e); };
            _labelB.MouseLeftButtonUp = (s, e) => { LeftClickCallback(_child, s, e); };
        }

        // The right-click wiring for the two click areas matches the left-click wiring:
        // the upper area reports this and the lower area reports _child. The labels report the
        // same element for both buttons.
        if (RightClickCallback != null)
        {
            _klickBereichOben.MouseRightButtonUp += (s, e) => { RightClickCallback(this, s, e); };
            _klickBereichUnten.MouseRightButtonUp += (s, e) => { RightClickCallback(_child, s, e); };
            _labelA.MouseRightButtonUp = (s, e) => { RightClickCallback(this, s, e); };
            _labelB.MouseRightButtonUp = (s, e) => { RightClickCallback(_child, s, e); };
        }

        // The umgestellt state is read from the record only here. After this the two fields drive
        // all drawing, and the edit form handler, the context menu and the Set methods change the
        // fields directly.
        _umgestelltA = record.GetBoolValue("UmgestelltA");
        _umgestelltC = record.GetBoolValue("UmgestelltC");

        //Gesperrt
        _gleisWeichenzungeOben = new Polyline() { StrokeThickness = 2 };
        // The blocked overlay is created last, so it draws above the base lines it stands in for.
        // It stays hidden until RedrawGesperrt shows it.
        Canvas.Children.Add(_gleisWeichenzungeOben);
        RenderOptions.SetEdgeMode(_gleisWeichenzungeOben, EdgeMode.Aliased);

        _gleisWeichenzungeUnten = new Polyline() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisWeichenzungeUnten);
        RenderOptions.SetEdgeMode(_gleisWeichenzungeUnten, EdgeMode.Aliased);

        _gleisAOben = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAOben);
        RenderOptions.SetEdgeMode(_gleisAOben, EdgeMode.Aliased);

        _gleisAUnten = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAUnten);
        RenderOptions.SetEdgeMode(_gleisAUnten, EdgeMode.Aliased);

        _gleisAbzweigBOben = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigBOben);
        RenderOptions.SetEdgeMode(_gleisAbzweigBOben, EdgeMode.Aliased);

        _gleisAbzweigBUnten = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigBUnten);
        RenderOptions.SetEdgeMode(_gleisAbzweigBUnten, EdgeMode.Aliased);

        _gleisAbzweigDOben = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigDOben);
        RenderOptions.SetEdgeMode(_gleisAbzweigDOben, EdgeMode.Aliased);

        _gleisAbzweigDUnten = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisAbzweigDUnten);
        RenderOptions.SetEdgeMode(_gleisAbzweigDUnten, EdgeMode.Aliased);

        _gleisCOben = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisCOben);
        RenderOptions.SetEdgeMode(_gleisCOben, EdgeMode.Aliased);

        _gleisCUnten = new Line() { StrokeThickness = 2 };
        Canvas.Children.Add(_gleisCUnten);
        RenderOptions.SetEdgeMode(_gleisCUnten, EdgeMode.Aliased);
    }

    /// <summary>
    /// The order matters. RedrawNormal positions the base lines and hides the overlay.
    /// RedrawGesperrt then copies those positions and swaps the visibility. The selection outlines
    /// read the same positions last.
    /// </summary>
    public override void Redraw()
    {
        RedrawNormal();
        if (Sperrtext != "")
            RedrawGesperrt();
        if (Auswahl != AuswahlStatus.Nicht)
            RedrawAusgewaehlt();
        else
            _ausgewaehltOben.Visibility = _ausgewaehltUnten.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Chooses the outline points from the four umgestellt combinations; exactly one if-block
    /// matches and replaces Points. The colour is green for AuswahlStatus.Fahrstrasse and blue for
    /// any other selected state. Any Rotation other than 0 uses the 180 layout.
    /// </summary>
    private void RedrawAusgewaehlt()
    {
        _ausgewaehltOben.Visibility = _ausgewaehltUnten.Visibility = Visibility.Visible;
        var ausgewaehltColor = this.Auswahl == AuswahlStatus.Fahrstrasse ? Brushes.Green : Brushes.Blue;
        _ausgewaehltUnten.Stroke = ausgewaehltColor;
        _ausgewaehltOben.Stroke = ausgewaehltColor;
        if (Rotation == 0)
        {
            // With both halves umgestellt, the outlines run diagonally from branch B to branch D.
            // At Rotation 0 the upper one goes from (x+17, y-18) to (x+45, y+10), and the lower
            // one from (x+5, y-14) to (x+39, y+20).
            if (_umgestelltA == true && _umgestelltC == true)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisAbzweigB.X1 + 8 - 4, _gleisAbzweigB.Y1 - 4));
                punktListTemp.Add(new Point(_gleisAbzweigD.X1 + 8, _gleisAbzweigD.Y1));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisAbzweigB.X1 - 8, _gleisAbzweigB.Y1));
                punktListTemp2.Add(new Point(_gleisAbzweigD.X1 - 8 + 10, _gleisAbzweigD.Y1 + 10));
                _ausgewaehltUnten.Points = punktListTemp2;
            }

            // Here B is connected to C. At Rotation 0 the upper outline starts at (x+17, y-18)
            // near the start of branch B, bends at (x+30, y-5) and ends at (x+56, y-5), the right
            // end of _gleisC.
            if (_umgestelltA == true && _umgestelltC == false)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisAbzweigB.X1 + 8 - 4, _gleisAbzweigB.Y1 - 4));
                punktListTemp.Add(new Point(_gleisC.X2 - 26, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisC.X2, _gleisA.Y1 - 5));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisAbzweigB.X1 - 8, _gleisAbzweigB.Y1));
                punktListTemp2.Add(new Point(_gleisC.X2 - 32, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisC.X2, _gleisA.Y1 + 5));
                _ausgewaehltUnten.Points = punktListTemp2;
            }

            // Here A is connected to D. The outlines run straight along y±5 from x and then turn
            // down to the start of branch D, reversing the previous case.
            if (_umgestelltA == false && _umgestelltC == true)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisA.X1, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisA.X1 + 30, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisAbzweigD.X1 + 8, _gleisAbzweigD.Y1));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisA.X1, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisA.X1 + 24, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisAbzweigD.X1 - 8 + 10, _gleisAbzweigD.Y1 + 10));
                _ausgewaehltUnten.Points = punktListTemp2;
            }

            // Neither half is umgestellt, so the outlines are two straight lines from (x, y-5) to
            // (x+56, y-5) and from (x, y+5) to (x+56, y+5).
            if (_umgestelltA == false && _umgestelltC == false)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisA.X1, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisC.X2, _gleisA.Y1 - 5));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisA.X1, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisC.X2, _gleisA.Y1 + 5));
                _ausgewaehltUnten.Points = punktListTemp2;
            }
        }
        else //180
        {
            // The 180 layout mirrors the vertical direction. It uses the end point of
            // _gleisAbzweigD (X2/Y2) because at this rotation D rises from y-9 to y-15.
            if (_umgestelltA == true && _umgestelltC == true)
            {
                {
                    var punktListTemp = new PointCollection();
                    punktListTemp.Add(new Point(_gleisAbzweigB.X1 - 7, _gleisAbzweigB.Y1));
                    punktListTemp.Add(new Point(_gleisAbzweigD.X2 - 7 + 3, _gleisAbzweigD.Y2 - 3));
                    _ausgewaehltOben.Points = punktListTemp;

                    var punktListTemp2 = new PointCollection();
                    punktListTemp2.Add(new Point(_gleisAbzweigB.X1 + 7 - 3, _gleisAbzweigB.Y1 + 3));
                    punktListTemp2.Add(new Point(_gleisAbzweigD.X2 + 7, _gleisAbzweigD.Y2));
                    _ausgewaehltUnten.Points = punktListTemp2;
                }
            }

            if (_umgestelltA == true && _umgestelltC == false)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisAbzweigB.X1 - 7, _gleisAbzweigB.Y1));
                punktListTemp.Add(new Point(_gleisC.X2 - 31, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisC.X2, _gleisA.Y1 - 5));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisAbzweigB.X1 + 7 - 3, _gleisAbzweigB.Y1 + 3));
                punktListTemp2.Add(new Point(_gleisC.X2 - 27, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisC.X2, _gleisA.Y1 + 5));
                _ausgewaehltUnten.Points = punktListTemp2;
            }

            if (_umgestelltA == false && _umgestelltC == true)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisA.X1, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisA.X1 + 25, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisAbzweigD.X2 - 7 + 3, _gleisAbzweigD.Y2 - 3));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisA.X1, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisA.X1 + 29, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisAbzweigD.X2 + 7, _gleisAbzweigD.Y2));
                _ausgewaehltUnten.Points = punktListTemp2;
            }

            if (_umgestelltA == false && _umgestelltC == false)
            {
                var punktListTemp = new PointCollection();
                punktListTemp.Add(new Point(_gleisA.X1, _gleisA.Y1 - 5));
                punktListTemp.Add(new Point(_gleisC.X2, _gleisA.Y1 - 5));
                _ausgewaehltOben.Points = punktListTemp;

                var punktListTemp2 = new PointCollection();
                punktListTemp2.Add(new Point(_gleisA.X1, _gleisA.Y1 + 5));
                punktListTemp2.Add(new Point(_gleisC.X2, _gleisA.Y1 + 5));
                _ausgewaehltUnten.Points = punktListTemp2;
            }
        }
    }

    /// <summary>
    /// Replaces the base track lines with yellow double lines. It copies coordinates from the base
    /// lines, so it must run after RedrawNormal in the same Redraw. The offsets do not depend on
    /// Rotation. The straight pieces shift 2 pixels up and down, and the diagonal branches shift
    /// sideways by a few pixels.
    /// </summary>
    private void RedrawGesperrt()
    {
        //Gleis A oben/unten setzen
        _gleisAOben.X1 = _gleisA.X1;
        _gleisAOben.X2 = _gleisA.X2;
        _gleisAOben.Y1 = _gleisA.Y1 - 2;
        _gleisAOben.Y2 = _gleisA.Y2 - 2;

        _gleisAUnten.X1 = _gleisA.X1;
        _gleisAUnten.X2 = _gleisA.X2;
        _gleisAUnten.Y1 = _gleisA.Y1 + 2;
        _gleisAUnten.Y2 = _gleisA.Y2 + 2;

        //Gleis Abzweig B oben/unten setzen
        _gleisAbzweigBOben.X1 = _gleisAbzweigB.X1 - 4;
        _gleisAbzweigBOben.X2 = _gleisAbzweigB.X2 - 4;
        _gleisAbzweigBOben.Y1 = _gleisAbzweigB.Y1;
        _gleisAbzweigBOben.Y2 = _gleisAbzweigB.Y2;

        _gleisAbzweigBUnten.X1 = _gleisAbzweigB.X1;
        _gleisAbzweigBUnten.X2 = _gleisAbzweigB.X2;
        _gleisAbzweigBUnten.Y1 = _gleisAbzweigB.Y1 - 2;
        _gleisAbzweigBUnten.Y2 = _gleisAbzweigB.Y2 - 2;

        //Gleis Abzweig D oben/unten setzen
        _gleisAbzweigDOben.X1 = _gleisAbzweigD.X1 + 2;
        _gleisAbzweigDOben.X2 = _gleisAbzweigD.X2 + 2;
        _gleisAbzweigDOben.Y1 = _gleisAbzweigD.Y1;
        _gleisAbzweigDOben.Y2 = _gleisAbzweigD.Y2;

        _gleisAbzweigDUnten.X1 = _gleisAbzweigD.X1 - 3;
        _gleisAbzweigDUnten.X2 = _gleisAbzweigD.X2 - 3;
        _gleisAbzweigDUnten.Y1 = _gleisAbzweigD.Y1 + 1;
        _gleisAbzweigDUnten.Y2 = _gleisAbzweigD.Y2 + 1;

        //Gleis C oben/unten setzen
        _gleisCOben.X1 = _gleisC.X1;
        _gleisCOben.X2 = _gleisC.X2;
        _gleisCOben.Y1 = _gleisC.Y1 - 2;
        _gleisCOben.Y2 = _gleisC.Y2 - 2;

        _gleisCUnten.X1 = _gleisC.X1;
        _gleisCUnten.X2 = _gleisC.X2;
        _gleisCUnten.Y1 = _gleisC.Y1 + 2;
        _gleisCUnten.Y2 = _gleisC.Y2 + 2;

        // Every overlay shape is yellow whatever the Status is, so the blocked look replaces the
        // status colours of the track.
        _gleisAOben.Stroke = _gleisAUnten.Stroke = _gleisAbzweigBOben.Stroke = _gleisAbzweigBUnten.Stroke =
            _gleisAbzweigDOben.Stroke =
                _gleisAbzweigDUnten.Stroke = _gleisCOben.Stroke = _gleisCUnten.Stroke =
                    _gleisWeichenzungeOben.Stroke = _gleisWeichenzungeUnten.Stroke = Brushes.Yellow;
        _gleisAOben.Visibility = _gleisAUnten.Visibility = _gleisAbzweigBOben.Visibility =
            _gleisAbzweigBUnten.Visibility =
                _gleisAbzweigDOben.Visibility = _gleisAbzweigDUnten.Visibility =
                    _gleisCOben.Visibility = _gleisCUnten.Visibility =
                        _gleisWeichenzungeOben.Visibility = _gleisWeichenzungeUnten.Visibility = Visibility.Visible;
        // Hiding the base lines leaves only the overlay. The two verschlussmelder lines are not in
        // this list, so they keep their status colour and blinking.
        _gleisA.Visibility = _gleisAbzweigB.Visibility = _weichenzungeA.Visibility = _weichenzungeC.Visibility =
            _gleisAbzweigD.Visibility = _gleisC.Visibility = Visibility.Hidden;

        // The two tongue polylines join the overlay pieces along the route that is set. Each one
        // connects an upper piece with an upper piece and a lower one with a lower one, so the
        // double line stays continuous through the tongue area.
        if (_umgestelltA == true && _umgestelltC == true)
        {
            _gleisWeichenzungeOben.Points = new PointCollection()
            {
                new Point(_gleisAbzweigBUnten.X2, _gleisAbzweigBUnten.Y2),
                new Point(_gleisAbzweigDOben.X1, _gleisAbzweigDOben.Y1)
            };
            _gleisWeichenzungeUnten.Points = new PointCollection()
            {
                new Point(_gleisAbzweigBOben.X2, _gleisAbzweigBOben.Y2),
                new Point(_gleisAbzweigDUnten.X1, _gleisAbzweigDUnten.Y1)
            };
        }

        // This connects B to C. At Rotation 0 the upper polyline runs from the end of the lower B
        // copy at (x+20, y-9) to (x+27, y-2), and then along y-2 to (x+37, y-2), 10 pixels before
        // _gleisCOben starts.
        if (_umgestelltA == true && _umgestelltC == false)
        {
            _gleisWeichenzungeOben.Points = new PointCollection()
            {
                new Point(_gleisAbzweigBUnten.X2, _gleisAbzweigBUnten.Y2),
                new Point(_gleisAbzweigBUnten.X2 + 7, _gleisAbzweigBUnten.Y2 + 7),
                new Point(_gleisCOben.X1 - 10, _gleisCOben.Y1)
            };
            _gleisWeichenzungeUnten.Points = new PointCollection()
            {
                new Point(_gleisAbzweigBOben.X2, _gleisAbzweigBOben.Y2),
                new Point(_gleisAbzweigBOben.X2 + 9, _gleisAbzweigBOben.Y2 + 9),
                new Point(_gleisCUnten.X1 - 10, _gleisCUnten.Y1)
            };
        }

        if (_umgestelltA == false && _umgestelltC == true)
        {
            _gleisWeichenzungeOben.Points = new PointCollection()
            {
                new Point(_verschlussmelderA.X2 + 2, _verschlussmelderA.Y2 - 2),
                new Point(_verschlussmelderA.X2 + 16, _verschlussmelderA.Y2 - 2),
                new Point(_gleisAbzweigDOben.X1, _gleisAbzweigDOben.Y1)
            };
            _gleisWeichenzungeUnten.Points = new PointCollection()
            {
                new Point(_verschlussmelderA.X2 + 2, _verschlussmelderA.Y2 + 2),
                new Point(_verschlussmelderA.X2 + 2 + 12, _verschlussmelderA.Y2 + 2),
                new Point(_gleisAbzweigDUnten.X1, _gleisAbzweigDUnten.Y1)
            };
        }

        // With neither half umgestellt, the tongues are straight: from (x+13, y-2) to (x+37, y-2),
        // and the same at y+2. This bridges the gap between the two verschlussmelder lines.
        if (_umgestelltA == false && _umgestelltC == false)
        {
            _gleisWeichenzungeOben.Points = new PointCollection()
            {
                new Point(_verschlussmelderA.X2 + 2, _verschlussmelderA.Y2 - 2),
                new Point(_verschlussmelderC.X1 - 2, _verschlussmelderC.Y1 - 2),
            };
            _gleisWeichenzungeUnten.Points = new PointCollection()
            {
                new Point(_verschlussmelderA.X2 + 2, _verschlussmelderA.Y2 + 2),
                new Point(_verschlussmelderC.X1 - 2, _verschlussmelderC.Y1 + 2),
            };
        }
    }

    private void RedrawNormal()
    {
        // Record X and Y are raster cells. Multiplying by AbstractLupe.RasterSize gives canvas
        // pixels, so X = 3 puts the left end at x = 3 × RasterSize.
        var x = Record.GetNumberValue("X") * AbstractLupe.RasterSize;
        var y = Record.GetNumberValue("Y") * AbstractLupe.RasterSize;

        // Every redraw first hides the overlay and shows the base lines. Clearing Sperrtext
        // therefore brings back the normal picture on the next Redraw without any extra reset.
        _gleisAOben.Visibility = _gleisAUnten.Visibility = _gleisAbzweigBOben.Visibility =
            _gleisAbzweigBUnten.Visibility =
                _gleisAbzweigDOben.Visibility = _gleisAbzweigDUnten.Visibility =
                    _gleisCOben.Visibility = _gleisCUnten.Visibility =
                        _gleisWeichenzungeOben.Visibility = _gleisWeichenzungeUnten.Visibility = Visibility.Hidden;
        _gleisA.Visibility = _gleisAbzweigB.Visibility = _weichenzungeA.Visibility = _weichenzungeC.Visibility =
            _gleisAbzweigD.Visibility = _gleisC.Visibility = Visibility.Visible;

        // The straight run lays out as _gleisA from x to x+3, _verschlussmelderA from x+5 to x+11,
        // _weichenzungeA from x+13 to x+25, _weichenzungeC from x+25 to x+37, _verschlussmelderC
        // from x+39 to x+45, and _gleisC from x+47 to x+56, all at height y. The pieces are 2
        // pixels apart, except where the two tongues meet.
        _gleisA.X1 = x;
        _gleisA.X2 = _gleisA.X1 + 3;
        _gleisA.Y1 = y;
        _gleisA.Y2 = _gleisA.Y1;

        _verschlussmelderA.X1 = _gleisA.X2 + 2;
        _verschlussmelderA.X2 = _verschlussmelderA.X1 + 6;
        _verschlussmelderA.Y1 = _verschlussmelderA.Y2 = _gleisA.Y1;

        _weichenzungeA.X1 = _verschlussmelderA.X2 + 2;
        _weichenzungeA.X2 = _weichenzungeA.X1 + 12;
        _weichenzungeA.Y1 = _weichenzungeA.Y2 = _gleisA.Y1;

        _weichenzungeC.X1 = _verschlussmelderA.X2 + 14;
        _weichenzungeC.X2 = _weichenzungeC.X1 + 12;
        _weichenzungeC.Y1 = _weichenzungeC.Y2 = _gleisA.Y1;

        _verschlussmelderC.X1 = _verschlussmelderA.X2 + 28;
        _verschlussmelderC.X2 = _verschlussmelderC.X1 + 6;
        _verschlussmelderC.Y1 = _verschlussmelderC.Y2 = _gleisA.Y1;

        _gleisC.X1 = _verschlussmelderC.X2 + 2;
        _gleisC.X2 = _gleisC.X1 + 9;
        _gleisC.Y1 = _gleisC.Y2 = _gleisA.Y1;

        // Two 56-by-20 hit areas meet at the track line y, and their width covers the whole
        // straight run. A click above the line goes to this object, and a click below it goes to
        // _child.
        _klickBereichOben.Points = new PointCollection
        {
            new Point(x, y - 20),
            new Point(x, y),
            new Point(x + 56, y),
            new Point(x + 56, y - 20)
        };
        _klickBereichUnten.Points = new PointCollection
        {
            new Point(x, y),
            new Point(x, y + 20),
            new Point(x + 56, y + 20),
            new Point(x + 56, y)
        };

        // At Rotation 0, B runs from (x+13, y-14) to (x+20, y-7) and D from (x+37, y+10) to (x+42,
        // y+15). At 180, B runs from (x+13, y+14) to (x+18, y+9) and D from (x+36, y-9) to (x+42,
        // y-15). For any other Rotation neither branch is moved.
        if (Rotation == 0)
        {
            _gleisAbzweigB.X1 = _gleisA.X1 - 1 + 14;
            _gleisAbzweigB.X2 = _gleisAbzweigB.X1 + 14 - 7;
            _gleisAbzweigB.Y1 = _gleisA.Y1 - 14;
            _gleisAbzweigB.Y2 = _gleisAbzweigB.Y1 + 14 - 7;

            _gleisAbzweigD.X1 = _gleisA.X1 + 14 + 9 + 14;
            _gleisAbzweigD.X2 = _gleisAbzweigD.X1 + 5;
            _gleisAbzweigD.Y1 = _gleisA.Y1 + 10;
            _gleisAbzweigD.Y2 = _gleisAbzweigD.Y1 + 5;
        }
        else if (Rotation == 180)
        {
            _gleisAbzweigD.X1 = _gleisA.X1 + 28 + 8;
            _gleisAbzweigD.X2 = _gleisAbzweigD.X1 + 14 - 8;
            _gleisAbzweigD.Y1 = _gleisA.Y1 - 9;
            _gleisAbzweigD.Y2 = _gleisAbzweigD.Y1 - 14 + 8;

            _gleisAbzweigB.X1 = _gleisA.X2 + 14 - 4;
            _gleisAbzweigB.X2 = _gleisAbzweigB.X1 + 14 - 9;
            _gleisAbzweigB.Y1 = _gleisA.Y2 + 14;
            _gleisAbzweigB.Y2 = _gleisAbzweigB.Y1 - 14 + 9;
        }

        // Label A is anchored at (x, y-12) above the left end. Label B is anchored at (x+50, y+12)
        // below the right end. The 180 case swaps the two vertical offsets so the labels stay on
        // the side away from the branches.
        if (Rotation == 0)
        {
            _labelA.Float = Graphics.TextFloat.Right;
            _labelA.Text = Record.GetTextValue("Name") + "AB";
            _labelA.X1 = _verschlussmelderA.X1 - 5;
            _labelA.Y1 = _verschlussmelderA.Y1 - 12;

            _labelB.Float = Graphics.TextFloat.Left;
            _labelB.Text = Record.GetTextValue("Name") + "CD";
            _labelB.X1 = _verschlussmelderA.X1 + 45;
            _labelB.Y1 = _verschlussmelderA.Y1 + 12;
        }
        else if (Rotation == 180)
        {
            _labelA.Float = Graphics.TextFloat.Right;
            _labelA.Text = Record.GetTextValue("Name") + "AB";
            _labelA.X1 = _verschlussmelderA.X1 - 5;
            _labelA.Y1 = _verschlussmelderA.Y1 + 12;

            _labelB.Float = Graphics.TextFloat.Left;
            _labelB.Text = Record.GetTextValue("Name") + "CD";
            _labelB.X1 = _verschlussmelderA.X1 + 45;
            _labelB.Y1 = _verschlussmelderA.Y1 - 12;
        }

        // A red background marks that switching is blocked for the AB half. The text colour then
        // becomes white, or green when Status is FahrstrasseVerschlossen or Belegt. Without the
        // block the text is yellow, or green only for FahrstrasseVerschlossen.
        _labelA.Background = _umstellenGesperrtAb ? Brushes.Red : Brushes.Transparent;

        if (_umstellenGesperrtAb)
        {
            _labelA.Foreground = (Status != GleisStatus.FahrstrasseVerschlossen && Status != GleisStatus.Belegt)
                ? Brushes.White
                : Brushes.Green;
        }
        else
        {
            _labelA.Foreground = Status != GleisStatus.FahrstrasseVerschlossen ? Brushes.Yellow : Brushes.Green;
        }

        // Label B follows the same rule driven by _umstellenGesperrtCd. Both labels read the one
        // shared Status.
        _labelB.Background = _umstellenGesperrtCd ? Brushes.Red : Brushes.Transparent;

        if (_umstellenGesperrtCd)
        {
            _labelB.Foreground = (Status != GleisStatus.FahrstrasseVerschlossen && Status != GleisStatus.Belegt)
                ? Brushes.White
                : Brushes.Green;
        }
        else
        {
            _labelB.Foreground = Status != GleisStatus.FahrstrasseVerschlossen ? Brushes.Yellow : Brushes.Green;
        }

        // Both frames are hidden first and shown again only when the record's KeinRahmen flag is
        // false. Unlike the branch layout, any Rotation other than 0 takes the mirrored points. At
        // Rotation 0, frame A runs from (x+12, y+8) to (x+32, y+18).
        _schutzC.Visibility = _schutzA.Visibility = Visibility.Hidden;
        if (Rotation == 0)
        {
            if (!Record.GetBoolValue("KeinRahmenA"))
            {
                _schutzA.Visibility = Visibility.Visible;
                _schutzA.Points = new PointCollection()
                {
                    new Point(x + 12, y + 8),
                    new Point(x + 12 + 10, y + 8),
                    new Point(x + 12 + 20, y + 8 + 10),
                };
            }

            if (!Record.GetBoolValue("KeinRahmenC"))
            {
                _schutzC.Visibility = Visibility.Visible;
                _schutzC.Points = new PointCollection()
                {
                    new Point(x + 22, y - 19),
                    new Point(x + 22 + 10, y - 9),
                    new Point(x + 22 + 20, y - 9),
                };
            }
        }
        else
        {
            if (!Record.GetBoolValue("KeinRahmenA"))
            {
                _schutzA.Visibility = Visibility.Visible;
                _schutzA.Points = new PointCollection()
                {
                    new Point(x + 14, y - 7),
                    new Point(x + 14 + 10, y - 7),
                    new Point(x + 14 + 20, y - 7 - 10),
                };
            }

            if (!Record.GetBoolValue("KeinRahmenC"))
            {
                _schutzC.Visibility = Visibility.Visible;
                _schutzC.Points = new PointCollection()
                {
                    new Point(x + 19, y + 17),
                    new Point(x + 19 + 10, y + 7),
                    new Point(x + 19 + 20, y + 7),
                };
            }
        }

        // The timer is stopped on every redraw and restarted only in the Rangierstrasse and
        // FahrstrasseUnverschlossen branches below. Both lock indicators are made visible again
        // here, so every other status shows them steadily.
        BlinkTimer.Stop();
        _verschlussmelderA.Visibility = _verschlussmelderC.Visibility = Visibility.Visible;
        switch (Status)
        {
            case GleisStatus.Frei:
                // When the track is free, the leg in use is yellow and the unused leg is white.
                // For A, a reversed switch turns track A white and branch B yellow; for C, it
                // turns track C white and branch D yellow.
                _gleisA.Stroke = _umgestelltA ? Brushes.White : Brushes.Yellow;
                _verschlussmelderA.Stroke = Brushes.White;
                _verschlussmelderC.Stroke = Brushes.White;
                _weichenzungeA.Stroke = Brushes.Yellow;
                _weichenzungeC.Stroke = Brushes.Yellow;
                _gleisAbzweigD.Stroke = _umgestelltC ? Brushes.Yellow : Brushes.White;
                _gleisAbzweigB.Stroke = _umgestelltA ? Brushes.Yellow : Brushes.White;
                _gleisC.Stroke = _umgestelltC ? Brushes.White : Brushes.Yellow;
                break;
            // When occupied, the leg in use turns red and the unused leg turns white. The
            // verschlussmelder of a half shows green when that half is umgestellt and red
            // otherwise.
            case GleisStatus.Belegt:
                _gleisA.Stroke = _umgestelltA ? Brushes.White : Brushes.Red;
                _verschlussmelderA.Stroke = _umgestelltA ? Brushes.Green : Brushes.Red;
                _gleisAbzweigB.Stroke = _umgestelltA ? Brushes.Red : Brushes.White;
                _weichenzungeA.Stroke = Brushes.Red;
                _weichenzungeC.Stroke = Brushes.Red;
                _gleisAbzweigD.Stroke = _umgestelltC ? Brushes.Red : Brushes.White;
                _verschlussmelderC.Stroke = _umgestelltC ? Brushes.Green : Brushes.Red;
                _gleisC.Stroke = _umgestelltC ? Brushes.White : Brushes.Red;
                break;
            // A shunting route is drawn blue on the legs in use and starts the blink. An
            // umgestellt half shows a white verschlussmelder instead of blue.
            case GleisStatus.Rangierstrasse:
                _gleisA.Stroke = _umgestelltA ? Brushes.White : Brushes.Blue;
                _verschlussmelderA.Stroke = _umgestelltA ? Brushes.White : Brushes.Blue;
                _gleisAbzweigB.Stroke = _umgestelltA ? Brushes.Blue : Brushes.White;
                _weichenzungeA.Stroke = Brushes.Blue;
                _weichenzungeC.Stroke = Brushes.Blue;
                _gleisAbzweigD.Stroke = _umgestelltC ? Brushes.Blue : Brushes.White;
                _verschlussmelderC.Stroke = _umgestelltC ? Brushes.White : Brushes.Blue;
                _gleisC.Stroke = _umgestelltC ? Brushes.White : Brushes.Blue;
                BlinkTimer.Start();
                break;
            case GleisStatus.FahrstrasseUnverschlossen:
                _gleisA.Stroke = _umgestelltA ? Brushes.White : Brushes.Green;
                _verschlussmelderA.Stroke = _umgestelltA ? Brushes.White : Brushes.Green;
                _gleisAbzweigB.Stroke = _umgestelltA ? Brushes.Green : Brushes.White;
                _weichenzungeA.Stroke = Brushes.Green;
                _weichenzungeC.Stroke = Brushes.Green;
                _gleisAbzweigD.Stroke = _umgestelltC ? Brushes.Green : Brushes.White;
                _verschlussmelderC.Stroke = _umgestelltC ? Brushes.White : Brushes.Green;
                _gleisC.Stroke = _umgestelltC ? Brushes.White : Brushes.Green;
                BlinkTimer.Start();
                break;
            // A locked route uses the same colours as an unlocked one but does not start the
            // timer, so both verschlussmelder stay steadily visible.
            case GleisStatus.FahrstrasseVerschlossen:
                _gleisA.Stroke = _umgestelltA ? Brushes.White : Brushes.Green;
                _verschlussmelderA.Stroke = _umgestelltA ? Brushes.White : Brushes.Green;
                _gleisAbzweigB.Stroke = _umgestelltA ? Brushes.Green : Brushes.White;
                _weichenzungeA.Stroke = Brushes.Green;
                _weichenzungeC.Stroke = Brushes.Green;
                _gleisAbzweigD.Stroke = _umgestelltC ? Brushes.Green : Brushes.White;
                _verschlussmelderC.Stroke = _umgestelltC ? Brushes.White : Brushes.Green;
                _gleisC.Stroke = _umgestelltC ? Brushes.White : Brushes.Green;
                break;
            // Any Status without its own case, such as Unbekannt, paints every base line white.
            default:
                _gleisA.Stroke = _verschlussmelderA.Stroke = _verschlussmelderC.Stroke = _weichenzungeA.Stroke =
                    _weichenzungeC.Stroke =
                        _gleisAbzweigD.Stroke = _gleisAbzweigB.Stroke = _gleisC.Stroke = Brushes.White;
                break;
        }

        // This runs after the switch so that it overrides the colour just set. In
        // FahrstrasseUnverschlossen or FahrstrasseVerschlossen the indicator is green even when
        // the half is umgestellt. With _flankenschutzAb set it is also green in Frei and
        // Unbekannt. Belegt and Rangierstrasse keep the switch colour.
        if ((_flankenschutzAb == true &&
             (Status == GleisStatus.Frei || Status == GleisStatus.FahrstrasseUnverschlossen ||
              Status == GleisStatus.Unbekannt)) ||
            Status == GleisStatus.FahrstrasseVerschlossen || Status == GleisStatus.FahrstrasseUnverschlossen)
            _verschlussmelderA.Stroke = Brushes.Green;

        // This is the same rule for the CD half. It depends only on _flankenschutzCd and never on
        // the AB flag.
        if ((_flankenschutzCd == true &&
             (Status == GleisStatus.Frei || Status == GleisStatus.FahrstrasseUnverschlossen ||
              Status == GleisStatus.Unbekannt)) ||
            Status == GleisStatus.FahrstrasseVerschlossen || Status == GleisStatus.FahrstrasseUnverschlossen)
            _verschlussmelderC.Stroke = Brushes.Green;

        // This overrides the straight position set earlier in this method, so the order must stay.
        // At Rotation 0 the tongue runs from (x+20, y-7), the end of branch B, down to (x+27, y)
        // on the straight run.
        if (_umgestelltA)
        {
            if (Rotation == 0)
            {
                _weichenzungeA.X1 = _gleisA.X1 + 6 + 14;
                _weichenzungeA.X2 = _weichenzungeA.X1 + 14 - 7;
                _weichenzungeA.Y1 = _gleisA.Y1 - 14 + 7;
                _weichenzungeA.Y2 = _weichenzungeA.Y1 + 14 - 7;
            }
            else if (Rotation == 180)
            {
                _weichenzungeA.X1 = _gleisA.X2 + 14;
                _weichenzungeA.X2 = _weichenzungeA.X1 + 14 - 4;
                _weichenzungeA.Y1 = _gleisA.Y2 + 14 - 4;
                _weichenzungeA.Y2 = _weichenzungeA.Y1 - 14 + 4;
            }
        }

        // At Rotation 0 the C tongue runs from (x+27, y) down to (x+37, y+10), the start of branch
        // D. At 180 it rises from (x+27, y) to (x+36, y-9), the start of the mirrored D.
        if (_umgestelltC)
        {
            if (Rotation == 0)
            {
                _weichenzungeC.X2 = _gleisAbzweigD.X1;
                _weichenzungeC.X1 = _weichenzungeC.X2 - 10;
                _weichenzungeC.Y2 = _gleisAbzweigD.Y1;
                _weichenzungeC.Y1 = _weichenzungeC.Y2 - 10;
            }
            else if (Rotation == 180)
            {
                _weichenzungeC.X2 = _gleisA.X1 + 42 - 6;
                _weichenzungeC.X1 = _weichenzungeC.X2 - 9;
                _weichenzungeC.Y2 = _gleisA.Y1 - 14 + 5;
                _weichenzungeC.Y1 = _weichenzungeC.Y2 + 9;
            }
        }
    }

    /// <summary>
    /// Adds two entries that toggle _umgestelltA and _umgestelltC and redraw at once. They change
    /// only the fields, not the Record, so the edit form checkboxes keep their own values.
    /// </summary>
    public override void UpdateBearbeitenContextMenue(ContextMenu contextMenu)
    {
        base.UpdateBearbeitenContextMenue(contextMenu);

        var umgestelltAMenu = new MenuItem { Header = "Umstellen A" };
        umgestelltAMenu.Click += (s, e) =>
        {
            _umgestelltA = !_umgestelltA;
            Redraw();
        };
        contextMenu.Items.Add(umgestelltAMenu);

        var umgestelltBMenu = new MenuItem { Header = "Umstellen B" };
        umgestelltBMenu.Click += (s, e) =>
        {
            _umgestelltC = !_umgestelltC;
            Redraw();
        };
        contextMenu.Items.Add(umgestelltBMenu);
    }

    /// <summary>
    /// This removes the base shapes, the click areas, the protection frames, the selection
    /// outlines, the blocked overlay and both labels from the canvas.
    /// </summary>
    public override void Remove()
    {
        Canvas.Children.Remove(_gleisA);
        Canvas.Children.Remove(_verschlussmelderA);
        Canvas.Children.Remove(_verschlussmelderC);
        Canvas.Children.Remove(_weichenzungeA);
        Canvas.Children.Remove(_weichenzungeC);
        Canvas.Children.Remove(_gleisAbzweigB);
        Canvas.Children.Remove(_gleisAbzweigD);
        Canvas.Children.Remove(_gleisC);
        Canvas.Children.Remove(_klickBereichOben);
        Canvas.Children.Remove(_klickBereichUnten);
        Canvas.Children.Remove(_schutzA);
        Canvas.Children.Remove(_schutzC);
        Canvas.Children.Remove(_ausgewaehltOben);
        Canvas.Children.Remove(_ausgewaehltUnten);
        Canvas.Children.Remove(_gleisWeichenzungeOben);
        Canvas.Children.Remove(_gleisWeichenzungeUnten);
        Canvas.Children.Remove(_gleisAOben);
        Canvas.Children.Remove(_gleisAUnten);
        Canvas.Children.Remove(_gleisAbzweigBOben);
        Canvas.Children.Remove(_gleisAbzweigBUnten);
        Canvas.Children.Remove(_gleisAbzweigDOben);
        Canvas.Children.Remove(_gleisAbzweigDUnten);
        Canvas.Children.Remove(_gleisCOben);
        Canvas.Children.Remove(_gleisCUnten);
        _labelA.Remove();
        _labelB.Remove();
    }

    /// <summary>
    /// Every field of the form calls SettingsCheckbox_Click, so each change redraws at once.
    /// KeinRahmenA and KeinRahmenC take effect because RedrawNormal reads them from the record on
    /// every call.
    /// </summary>
    public override StackPanel ShowEditForm(Record record)
    {
        var parent = base.ShowEditForm(record);
        FormFieldBuilder.AddComboxBoxBereich(parent, record, SettingsCheckbox_Click);
        FormFieldBuilder.AddTextBox(parent, record, "Name", "Name", SettingsCheckbox_Click);
        FormFieldBuilder.AddCheckBox(parent, record, "UmgestelltA", "Umgestellt A", SettingsCheckbox_Click);
        FormFieldBuilder.AddCheckBox(parent, record, "UmgestelltC", "Umgestellt C", SettingsCheckbox_Click);
        FormFieldBuilder.AddCheckBox(parent, record, "KeinRahmenA", "Kein Rahmen A", SettingsCheckbox_Click);
        FormFieldBuilder.AddCheckBox(parent, record, "KeinRahmenC", "Kein Rahmen C", SettingsCheckbox_Click);
        return parent;
    }

    /// <summary>
    /// The Name values compared here are the record keys passed to AddCheckBox. The handler is also
    /// registered for the text box and the combo box; for those senders it only redraws.
    /// </summary>
    protected void SettingsCheckbox_Click(object sender, Record record)
    {
        // Senders other than a CheckBox only trigger a redraw, which picks up Name and Bereich
        // through the record.
        if (sender is not CheckBox chkbox)
        {
            Redraw();
            return;
        }
        // The umgestellt flags are cached in fields, so the checkbox value has to be copied there
        // before redrawing. Reading .Value on a null IsChecked throws, so this depends on a
        // two-state checkbox.
        if (chkbox.Name == "UmgestelltA")
        {
            _umgestelltA = chkbox.IsChecked!.Value;
        }

        if (chkbox.Name == "UmgestelltC")
        {
            _umgestelltC = chkbox.IsChecked!.Value;
        }

        Redraw();
    }
//#############################
//#####    Koordinaten    #####
//#############################
    public override ValueTuple<int?, int?> GetKoordinatenEingang()
    {
        // The entry cell is the record's own cell (X, Y). The exit cell is four cells further
        // right at (X+4, Y), matching the far end of the straight run.
        var x = GetRecord().GetNumberValue("X");
        var y = GetRecord().GetNumberValue("Y");
        return CalcRasterPosition(x, y);
    }

    public override ValueTuple<int?, int?> GetKoordinatenAusgang()
    {
        var x = GetRecord().GetNumberValue("X");
        var y = GetRecord().GetNumberValue("Y");
        return CalcRasterPosition(x + 4, y);
    }

    /// <summary>
    /// Branch B's connection cell lies one cell right of the origin and one cell up at Rotation 0
    /// or one cell down at 180. Any other Rotation returns (0, 0) without calling
    /// CalcRasterPosition.
    /// </summary>
    protected ValueTuple<int?, int?> getKoordinatenAbzweigB()
    {
        var x = GetRecord().GetNumberValue("X");
        var y = GetRecord().GetNumberValue("Y");
        switch (Rotation)
        {
            case 0:
                return CalcRasterPosition(x + 1, y - 1);
            case 180:
                return CalcRasterPosition(x + 1, y + 1);
        }

        return (0, 0);
    }

    /// <summary>
    /// Branch D's connection cell is at X+3, one row below at Rotation 0 and one row above at 180.
    /// Other rotations return (0, 0).
    /// </summary>
    protected ValueTuple<int?, int?> getKoordinatenAbzweigD()
    {
        var x = GetRecord().GetNumberValue("X");
        var y = GetRecord().GetNumberValue("Y");
        switch (Rotation)
        {
            case 0:
                return CalcRasterPosition(x + 3, y + 1);
            case 180:
                return CalcRasterPosition(x + 3, y - 1);
        }

        return (0, 0);
    }

    /// <summary>
    /// After the base entries, this registers both branch cells with the lupe. Each entry gets a
    /// setter and a getter for the matching Nachbar field, so another element found at that cell
    /// can fill or read it.
    /// </summary>
    public override void UpdateKoordinaten(bool debug = false)
    {
        base.UpdateKoordinaten(debug);
        Lupe?.AddGleisToKoordinatenListe(getKoordinatenAbzweigB(),
            new GleisEntry(
                this, (GleisInterface gleis) => { NachbarAbzweigB = gleis; },
                () => NachbarAbzweigB));
        Lupe?.AddGleisToKoordinatenListe(getKoordinatenAbzweigD(),
            new GleisEntry(
                this, (GleisInterface gleis) => { NachbarAbzweigD = gleis; },
                () => NachbarAbzweigD));
    }

    /// <summary>
    /// Clearing both branch neighbours is needed because UpdateNachbarn only looks up fields that
    /// are still null.
    /// </summary>
    public override void ResetNachbarn(bool debug = false)
    {
        base.ResetNachbarn(debug);
        NachbarAbzweigB = null;
        NachbarAbzweigD = null;
    }

    /// <summary>
    /// A neighbour is looked up only while its field is null. On a match, callback.Set(this) hands
    /// this element to the other side and its Gleis becomes the neighbour. Without a Lupe, or with
    /// no entry at the cell, the field stays null.
    /// </summary>
    public override void UpdateNachbarn(bool debug = false)
    {
        base.UpdateNachbarn(debug);
        if (NachbarAbzweigB == null)
        {
            var callback = Lupe?.GetGleisCallbackByPosition(getKoordinatenAbzweigB(), this);
            if (callback != null)
            {
                callback.Set(this);
                NachbarAbzweigB = callback.Gleis;
            }
        }

        if (NachbarAbzweigD == null)
        {
            var callback = Lupe?.GetGleisCallbackByPosition(getKoordinatenAbzweigD(), this);
            if (callback != null)
            {
                callback.Set(this);
                NachbarAbzweigD = callback.Gleis;
            }
        }
    }

    /// <summary>
    /// With Bereich and Name both set, the name is the Bereich record's Nummer, then "W", the Name
    /// and "AB"; Nummer "12" with Name "5" gives "12W5AB". If that record fails to load, the null
    /// Nummer concatenates as empty, giving "W5AB".
    /// </summary>
    public override async Task<string> GetElementName(bool useIdWhenEmpty = false)
    {
        if (Record.GetTextValue("Bereich") != "" && Record.GetTextValue("Name") != "")
        {
            var record = await Database.LoadRecord("Bereich", Record.GetTextValue("Bereich"));
            return record?.GetTextValue("Nummer") + "W" + Record.GetTextValue("Name") + "AB";
        }

        // The fallback combines Typ and Id, such as "DKWeiche#7AB" for Typ "DKWeiche" and Id 7.
        // Without the flag the result is an empty string.
        if (useIdWhenEmpty)
        {
            return Record.Typ + "#" + Record.Id + "AB";
        }

        return "";
    }


    /// <summary>
    /// Adds the two umgestellt and two verschlossen checkboxes to the base route form. Each one
    /// calls the given callback, which may be null.
    /// </summary>
    public override StackPanel GetFahrwegForm(Record record, Action<object, Record>? callback = null)
    {
        var parent = base.GetFahrwegForm(record, callback);
        FormFieldBuilder.AddCheckBox(parent, record, "UmgestelltA", "Umgestellt A", callback);
        FormFieldBuilder.AddCheckBox(parent, record, "UmgestelltC", "Umgestellt C", callback);
        FormFieldBuilder.AddCheckBox(parent, record, "VerschlossenA", "Verschlossen A", callback);
        FormFieldBuilder.AddCheckBox(parent, record, "VerschlossenC", "Verschlossen C", callback);
        return parent;
    }

    /// <summary>
    /// Sets the AB half's umgestellt state and redraws, which moves tongue A, recolours the legs
    /// and updates the selection and blocked overlays.
    /// </summary>
    public void SetUmgestellt(bool umgestellt)
    {
        Debug.WriteLine("SetUmgestelltAB " + umgestellt, Record);
        _umgestelltA = umgestellt;
        Redraw();
    }

    public void SetUmgestelltCD(bool umgestellt)
    {
        Debug.WriteLine("SetUmgestelltCD " + umgestellt, Record);
        _umgestelltC = umgestellt;
        Redraw();
    }

    /// <summary>
    /// Flank protection for AB stops verschlussmelder A from blinking and, in the statuses checked
    /// in RedrawNormal, turns its stroke green.
    /// </summary>
    public void SetFlankenschutz(bool flankenschutz)
    {
        Debug.WriteLine("SetFlankenschutzCAB " + flankenschutz, Record);
        _flankenschutzAb = flankenschutz;
        Redraw();
    }

    /// <summary>
    /// This is the CD counterpart and acts only on verschlussmelder C.
    /// </summary>
    public void SetFlankenschutzCD(bool flankenschutz)
    {
        this._flankenschutzCd = flankenschutz;
        Redraw();
    }

    /// <summary>
    /// Blocking the switch for AB changes only label A's background and text colour on the next
    /// Redraw; the track geometry stays the same.
    /// </summary>
    public void SetUmstellenGesperrt(bool gesperrt)
    {
        _umstellenGesperrtAb = gesperrt;
        Redraw();
    }

    public void SetUmstellenGesperrtCD(bool gesperrt)
    {
        _umstellenGesperrtCd = gesperrt;
        Redraw();
    }
}
