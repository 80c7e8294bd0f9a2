/*
 * Draws a railway switch on a WPF Canvas as a set of aliased Line and Polyline shapes, a
 * WeicheLabel and a transparent click polygon, and keeps the drawing in step with track status,
 * selection, locking and the switch position. The constructor creates every shape once and adds it
 * to the Canvas. Redraw then takes one of three paths: the blocked double-line drawing when
 * Sperrtext is non-empty, the normal drawing, or the normal drawing with a selection outline on
 * top. The blocked and selection drawings both take their coordinates from the base lines that
 * RedrawNormal last positioned. Private flags (_umgestellt, _ausgewaehlt_umgestellt,
 * _flankenschutz, _umstellen_gesperrt, _umstellen_vorgemerkt) are changed by the public setters
 * and read during redraw and neighbour search. Besides the entry and exit neighbours handled
 * through the base class, the switch links a third neighbour on the branch side, found by grid
 * cell, and GetNachbarn follows either the straight exit or that branch neighbour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using ESTW.UZ;
using Shared;
using Shared.Database;
using Color = System.Windows.Media.Color;
using Debug = ESTW.Tool.Debug;
using Line = System.Windows.Shapes.Line;
using Point = System.Windows.Point;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    /// <summary>
    /// In every rotation the main line is drawn horizontally; 0 and 180 place the entry segment at
    /// the grid origin, 90 and 270 mirror the order so the end segment sits there, and the rotation
    /// mainly decides where the diagonal branch line goes.
    /// </summary>
    public class Weiche : AbstractWeiche, WeicheInterface, GleisInterface
    {
        
        /// <summary>
        /// The six base segments below are positioned only in RedrawNormal; the offset and
        /// selection shapes copy their coordinates.
        /// </summary>
        private readonly Line _gleisAnfang;
        /// <summary>
        /// Short segment between entry and tongue; BlinkTimer toggles its visibility while the
        /// route is unlocked and flank protection is off.
        /// </summary>
        private readonly Line _verschlussmelder;
        private readonly Line _weichenzunge;
        private readonly Line _gleisAbzweig;
        private readonly Line _gleisEnde;
        private readonly Line _grenzzeichenAbzweig;
        private readonly WeicheLabel _label;
        /// <summary>
        /// Transparent hit area that receives the mouse clicks for the whole symbol; its corner
        /// points are set in Redraw.
        /// </summary>
        private readonly Polygon _klickBereich;
        /// <summary>
        /// Drawn switch position; starts from the record's VorzugslageUmgestellt value and is
        /// changed by the edit menu, the settings checkbox and SetUmgestellt.
        /// </summary>
        private  bool _umgestellt;

        /// <summary>
        /// Selection outline, drawn 5 pixels above and below the selected leg by RedrawAusgewaehlt.
        /// </summary>
        private readonly Polyline _ausgewaehltOben;
        private readonly Polyline _ausgewaehltUnten;
        
        private readonly Line _gleisAnfangOben;
        private readonly Line _gleisAnfangUnten;
        private readonly Line _gleisEndeOben;
        private readonly Line _gleisEndeUnten;
        private readonly Line _gleisWeichenzungeOben;
        private readonly Line _gleisWeichenzungeUnten;
        private readonly Line _gleisAbzweigOben;
        private readonly Line _gleisAbzweigUnten;
        /// <summary>
        /// Neighbour on the branch side; filled through the callback registered in
        /// UpdateKoordinaten or directly in UpdateNachbarn, and cleared by ResetNachbarn.
        /// </summary>
        private GleisInterface? _nachbarAbzweig;
        /// <summary>
        /// Which leg a selection follows: true means the branch. Set by SetAusgewaehlt option 1 and
        /// by SetUmgestellt, and compared with _umgestellt to colour the tongue.
        /// </summary>
        private bool _ausgewaehlt_umgestellt;
        /// <summary>
        /// AuswahlStatus.Nicht means no selection outline is drawn.
        /// </summary>
        protected Status.AuswahlStatus AusgewaehltStatus;
        /// <summary>
        /// When set, the blink handler leaves the Verschlussmelder as it is and RedrawNormal may
        /// colour it green.
        /// </summary>
        private bool _flankenschutz;
        /// <summary>
        /// When set, RedrawNormal gives the label a red background.
        /// </summary>
        private bool _umstellen_gesperrt;
        /// <summary>
        /// Set by SetStatus when its option is 1; it makes UmgestelltDarstellen true even while
        /// _umgestellt is false.
        /// </summary>
        private bool _umstellen_vorgemerkt = false;

        /// <summary>
        /// Only hands the record to the base class; no shapes are created, so every readonly shape
        /// field stays null on an instance built this way.
        /// </summary>
        public Weiche(Record record) : base(record)
        {
        }

        /// <summary>
        /// Every shape gets StrokeThickness 2 and aliased edges so the thin lines land on whole
        /// pixels, and is added to the Canvas right after creation.
        /// </summary>
        public Weiche(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb= null, ElementRightClickCallback? rcb=null) : base(lupe, canvas, record, lcb, rcb)
        {
            _gleisAnfang = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAnfang);
            RenderOptions.SetEdgeMode(_gleisAnfang, EdgeMode.Aliased);

            _verschlussmelder = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_verschlussmelder);
            RenderOptions.SetEdgeMode(_verschlussmelder, EdgeMode.Aliased);

            // Each timer tick flips the Verschlussmelder between Visible and Hidden; with flank
            // protection on, the tick changes nothing, so the segment keeps whatever visibility it
            // had.
            BlinkTimer.Tick += (s, e) =>
            {
                if (!this._flankenschutz)
                {
                    this._verschlussmelder.Visibility = this._verschlussmelder.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
                }
            };
            
            _weichenzunge = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_weichenzunge);
            RenderOptions.SetEdgeMode(_weichenzunge, EdgeMode.Aliased);
            
            _gleisAbzweig = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAbzweig);
            RenderOptions.SetEdgeMode(_gleisAbzweig, EdgeMode.Aliased);
            
            _gleisEnde = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisEnde);
            RenderOptions.SetEdgeMode(_gleisEnde, EdgeMode.Aliased);
            
            _grenzzeichenAbzweig = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_grenzzeichenAbzweig);
            RenderOptions.SetEdgeMode(_grenzzeichenAbzweig, EdgeMode.Aliased);
            
            _label = new WeicheLabel(Canvas);
            
            // A Transparent fill, unlike a null fill, makes the whole polygon area hit-testable,
            // so clicks between the thin lines still register.
            _klickBereich = new Polygon
            {
                Fill = Brushes.Transparent,
                Cursor = Cursors.Hand,
            };
            Canvas.Children.Add(_klickBereich);
            RenderOptions.SetEdgeMode(_klickBereich, EdgeMode.Aliased);
            // Z index 100 lifts the hit area above the track lines, which keep the default index
            // 0, so the lines do not swallow the clicks.
            Panel.SetZIndex(_klickBereich,100);

            #region Ausgewählt + Umgestellt (Geo-Gleis)

            _gleisAnfangOben = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAnfangOben);
            RenderOptions.SetEdgeMode(_gleisAnfangOben, EdgeMode.Aliased);
            
            _gleisAnfangUnten = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAnfangUnten);
            RenderOptions.SetEdgeMode(_gleisAnfangUnten, EdgeMode.Aliased);
            
            _gleisEndeOben = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisEndeOben);
            RenderOptions.SetEdgeMode(_gleisEndeOben, EdgeMode.Aliased);
            
            _gleisEndeUnten = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisEndeUnten);
            RenderOptions.SetEdgeMode(_gleisEndeUnten, EdgeMode.Aliased);
            
            _gleisWeichenzungeOben = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisWeichenzungeOben);
            RenderOptions.SetEdgeMode(_gleisWeichenzungeOben, EdgeMode.Aliased);
            
            _gleisWeichenzungeUnten = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisWeichenzungeUnten);
            RenderOptions.SetEdgeMode(_gleisWeichenzungeUnten, EdgeMode.Aliased);
            
            _gleisAbzweigOben = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAbzweigOben);
            RenderOptions.SetEdgeMode(_gleisAbzweigOben, EdgeMode.Aliased);
            
            _gleisAbzweigUnten = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(_gleisAbzweigUnten);
            RenderOptions.SetEdgeMode(_gleisAbzweigUnten, EdgeMode.Aliased);

            _ausgewaehltOben = new Polyline { StrokeThickness = 2 };
            Canvas.Children.Add(_ausgewaehltOben);
            RenderOptions.SetEdgeMode(_ausgewaehltOben, EdgeMode.Aliased);
            
            _ausgewaehltUnten = new Polyline { StrokeThickness = 2 };
            Canvas.Children.Add(_ausgewaehltUnten);
            RenderOptions.SetEdgeMode(_ausgewaehltUnten, EdgeMode.Aliased);

            #endregion
            
            
            
            // Handlers are attached only if a callback is set at construction time; the attached
            // handler reads the callback property again on each click.
            if (LeftClickCallback != null)
            {
                _klickBereich.MouseLeftButtonUp += (s, e) =>
                {
                    LeftClickCallback.Invoke(this, s, e);
                };
            }
            if (RightClickCallback != null)
            {
                _klickBereich.MouseRightButtonUp += (s, e) =>
                {
                    RightClickCallback.Invoke(this, s, e);
                };
            }
            // The starting position comes from the record; the record default for a missing key is
            // whatever GetBoolValue returns.
            _umgestellt = record.GetBoolValue("VorzugslageUmgestellt");
        }

        /// <summary>
        /// A non-empty Sperrtext wins over selection, so a blocked switch shows no selection
        /// outline. RedrawNormal must run before RedrawAusgewaehlt because the outline reads the
        /// segment coordinates it sets.
        /// </summary>
        public override void Redraw()
        {
            if (Sperrtext != "")
            {
                RedrawGesperrt();
            }
            else if (AusgewaehltStatus != AuswahlStatus.Nicht)
            {
                RedrawNormal();
                RedrawAusgewaehlt();
            }
            else
            {
                RedrawNormal();
            }

            // Grid cell times RasterSize gives pixels; missing X or Y count as cell 0.
            int x = Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize;
            int y = Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize;
            // The hit rectangle is 28 pixels wide, the same width as the drawn symbol, and reaches
            // 20 pixels above and below the main line; for cell (3, 2) it spans x from
            // 3*RasterSize to 3*RasterSize+28 and y from 2*RasterSize-20 to 2*RasterSize+20, in
            // every rotation.
            _klickBereich.Points = new PointCollection(
            [
                new Point(x, y - 20),
                new Point(x, y + 20),
                new Point(x + 28, y + 20),
                new Point(x + 28, y - 20)
            ]);
        }

        /// <summary>
        /// Green outline for AuswahlStatus.Fahrstrasse, blue for any other non-Nicht status. With
        /// the straight leg selected the outline is two straight lines; with the branch selected it
        /// is two three-point polylines that bend from the entry toward the branch line, using
        /// hand-tuned pixel offsets per rotation.
        /// </summary>
        private void RedrawAusgewaehlt()
        {
            _ausgewaehltOben.Visibility=_ausgewaehltUnten.Visibility = Visibility.Visible;
            _ausgewaehltOben.Stroke=_ausgewaehltUnten.Stroke = AusgewaehltStatus == AuswahlStatus.Fahrstrasse ? Brushes.Green : Brushes.Blue;
            var d = 5.0;
            
            if (!_ausgewaehlt_umgestellt)
            {
                // For 0 and 180 the entry segment is on the left, so the outline runs from the
                // entry's X1 to the end's X2. Example: entry at x0=42, y0=28 puts the end at
                // 67..70, so the upper line goes (42,23)-(70,23) and the lower one
                // (42,33)-(70,33).
                if(Rotation == 0 || Rotation == 180)
                {
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 - d),
                        new Point(_gleisEnde.X2, _gleisEnde.Y2 - d),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 + d),
                        new Point(_gleisEnde.X2, _gleisEnde.Y2 + d),
                    ];
                }
                else
                {
                    // For 90 and 270 the end segment is at the origin and the entry is on the
                    // right, so the outline runs from the entry's X2 back to the end's X1.
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 - d),
                        new Point(_gleisEnde.X1, _gleisEnde.Y1 - d),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 + d),
                        new Point(_gleisEnde.X1, _gleisEnde.Y1 + d),
                    ];
                }
            }
            else
            {
                // Branch outline: any Rotation other than 0, 90, 180 or 270 matches none of these
                // blocks and leaves the previous points in place.
                if (Rotation == 0)
                {
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 - d),
                        new Point(_gleisAnfang.X1 + 16, _gleisAnfang.Y1 - d),
                        new Point(_gleisAbzweig.X2 + 8, (_gleisAbzweig.Y2)),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 + d),
                        new Point(_gleisAnfang.X1 + 10, _gleisAnfang.Y1 + d),
                        new Point(_gleisAbzweig.X2 - 3, _gleisAbzweig.Y2 + d),
                    ];
                }
                if (Rotation == 90)
                {
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAbzweig.X1 + 7, _gleisAbzweig.Y1 - 1),
                        new Point(_gleisAnfang.X2 - 12, _gleisAnfang.Y2 - d),
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 - d),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAbzweig.X1 - 8, _gleisAbzweig.Y1 ),
                        new Point(_gleisAnfang.X2 - 18, _gleisAnfang.Y2 + d),
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 + d),
                    ];
                }
                if (Rotation == 180)
                {
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 - d),
                        new Point(_gleisAnfang.X1 + 11, _gleisAnfang.Y1 - d),
                        new Point(_gleisAbzweig.X2 - 2, _gleisAbzweig.Y2 - d),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAnfang.X1, _gleisAnfang.Y1 + d),
                        new Point(_gleisAnfang.X1 + 15, _gleisAnfang.Y1 + d),
                        new Point(_gleisAbzweig.X2 + 7, _gleisAbzweig.Y2),
                    ];
                }
                if (Rotation == 270)
                {
                    _ausgewaehltOben.Points =
                    [
                        new Point(_gleisAbzweig.X1 - 7, _gleisAbzweig.Y1),
                        new Point(_gleisAnfang.X2 - 17, _gleisAnfang.Y2 - d),
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 - d),
                    ];
                    _ausgewaehltUnten.Points =
                    [
                        new Point(_gleisAbzweig.X1 + 2, _gleisAbzweig.Y1 + d),
                        new Point(_gleisAnfang.X2 - 13, _gleisAnfang.Y2 + d),
                        new Point(_gleisAnfang.X2, _gleisAnfang.Y2 + d),
                    ];
                }
            }
        }
        

        /// <summary>
        /// Hides the single base lines and shows the eight offset lines instead. The entry and
        /// tongue pairs are yellow, and of the two legs the one matching _umgestellt is yellow and
        /// the other white.
        /// </summary>
        private void RedrawGesperrt()
        {
            _gleisAnfang.Visibility =_grenzzeichenAbzweig.Visibility= _gleisAbzweig.Visibility=_gleisEnde.Visibility=_weichenzunge.Visibility=_gleisAnfang.Visibility=Visibility.Hidden;
            
            _gleisAnfangOben.Visibility=
                _gleisAnfangUnten.Visibility=
                    _gleisWeichenzungeOben.Visibility=
                        _gleisWeichenzungeUnten.Visibility=
                            _gleisAbzweigOben.Visibility=_gleisAbzweigUnten.Visibility=
                                _gleisEndeOben.Visibility=
                                    _gleisEndeUnten.Visibility=Visibility.Visible;
            
            _gleisAnfangOben.Stroke= 
                _gleisAnfangUnten.Stroke=
                    _gleisWeichenzungeOben.Stroke=
                        _gleisWeichenzungeUnten.Stroke=Brushes.Yellow;

            _gleisEndeOben.Stroke=
                _gleisEndeUnten.Stroke=
                    _umgestellt ? Brushes.White : Brushes.Yellow;

            _gleisAbzweigOben.Stroke=
                _gleisAbzweigUnten.Stroke=
                    _umgestellt ? Brushes.Yellow : Brushes.White;
            
            #region FSK/SKA
            
                // Entry and end pairs are copies of the base segment shifted 2 pixels up and down;
                // the base lines are horizontal in all rotations, so a vertical shift is enough.
                _gleisAnfangOben.X1 = _gleisAnfang.X1;
                _gleisAnfangOben.X2 = _gleisAnfang.X2;
                _gleisAnfangOben.Y1 = _gleisAnfang.Y1 - 2;
                _gleisAnfangOben.Y2 = _gleisAnfang.Y2 - 2;
            
                _gleisAnfangUnten.X1 = _gleisAnfang.X1;
                _gleisAnfangUnten.X2 = _gleisAnfang.X2;
                _gleisAnfangUnten.Y1 = _gleisAnfang.Y1 + 2;
                _gleisAnfangUnten.Y2 = _gleisAnfang.Y2 + 2;
            
                // The branch line is diagonal, so its pair is shifted sideways and vertically by
                // small per-rotation amounts to sit on either side of it.
                if(Rotation == 0)
                {
                    _gleisAbzweigOben.X1 = _gleisAbzweig.X1 + 2;
                    _gleisAbzweigOben.X2 = _gleisAbzweig.X2 + 2;
                    _gleisAbzweigOben.Y1 = _gleisAbzweig.Y1;
                    _gleisAbzweigOben.Y2 = _gleisAbzweig.Y2;
                    _gleisAbzweigUnten.X1 = _gleisAbzweig.X1 - 4 + 3;
                    _gleisAbzweigUnten.Y1 = _gleisAbzweig.Y1 + 3;
                    _gleisAbzweigUnten.X2 = _gleisAbzweig.X2 - 3;
                    _gleisAbzweigUnten.Y2 = _gleisAbzweig.Y2 + 1;
                }
                else if (Rotation == 90)
                {
                    _gleisAbzweigOben.X1 = _gleisAbzweig.X1 + 2;
                    _gleisAbzweigOben.Y1 = _gleisAbzweig.Y1;
                    _gleisAbzweigOben.X2 = _gleisAbzweig.X2 + 2 - 3;
                    _gleisAbzweigOben.Y2 = _gleisAbzweig.Y2 - 3;
                    _gleisAbzweigUnten.X1 = _gleisAbzweig.X1 - 4;
                    _gleisAbzweigUnten.Y1 = _gleisAbzweig.Y1;
                    _gleisAbzweigUnten.X2 = _gleisAbzweig.X2 - 4;
                    _gleisAbzweigUnten.Y2 = _gleisAbzweig.Y2;
                }
                else if(Rotation == 180)
                {
                    _gleisAbzweigOben.X1 = _gleisAbzweig.X1 + 4;
                    _gleisAbzweigOben.Y1 = _gleisAbzweig.Y1;
                    _gleisAbzweigOben.X2 = _gleisAbzweig.X2 + 4;
                    _gleisAbzweigOben.Y2 = _gleisAbzweig.Y2;
                    _gleisAbzweigUnten.X1 = _gleisAbzweig.X1 - 2 + 3;
                    _gleisAbzweigUnten.Y1 = _gleisAbzweig.Y1 - 3;
                    _gleisAbzweigUnten.X2 = _gleisAbzweig.X2 - 2 + 2;
                    _gleisAbzweigUnten.Y2 = _gleisAbzweig.Y2 - 2;
                }
                else if(Rotation == 270)
                {
                    _gleisAbzweigOben.X1 = _gleisAbzweig.X1 + 4-3;
                    _gleisAbzweigOben.Y1 = _gleisAbzweig.Y1 + 3;
                    _gleisAbzweigOben.X2 = _gleisAbzweig.X2 + 4-3;
                    _gleisAbzweigOben.Y2 = _gleisAbzweig.Y2 + 3;
                    _gleisAbzweigUnten.X1 = _gleisAbzweig.X1 - 2;
                    _gleisAbzweigUnten.X2 = _gleisAbzweig.X2 - 2;
                    _gleisAbzweigUnten.Y1 = _gleisAbzweig.Y1;
                    _gleisAbzweigUnten.Y2 = _gleisAbzweig.Y2;
                }
                
                _gleisEndeOben.X1 = _gleisEnde.X1;
                _gleisEndeOben.X2 = _gleisEnde.X2;
                _gleisEndeOben.Y1 = _gleisEnde.Y1 - 2;
                _gleisEndeOben.Y2 = _gleisEnde.Y2 - 2;
            
                _gleisEndeUnten.X1 = _gleisEnde.X1;
                _gleisEndeUnten.X2 = _gleisEnde.X2;
                _gleisEndeUnten.Y1 = _gleisEnde.Y1 + 2;
                _gleisEndeUnten.Y2 = _gleisEnde.Y2 + 2;

                // Basic position: the tongue pair is a horizontal 12-pixel (11 for 90 and 270)
                // double line, 4 pixels apart, placed where RedrawNormal puts the tongue.
                if(!_umgestellt)
                {
                    if (Rotation == 0 || Rotation == 180)
                    {
                        _gleisWeichenzungeOben.X1 = (_verschlussmelder.X2+2);
                        _gleisWeichenzungeOben.X2 = (_gleisWeichenzungeOben.X1+12);
                        _gleisWeichenzungeOben.Y1 = (_verschlussmelder.Y1-2);
                        _gleisWeichenzungeOben.Y2 = (_gleisWeichenzungeOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_gleisWeichenzungeOben.X1);
                        _gleisWeichenzungeUnten.X2 = (_gleisWeichenzungeOben.X2);
                        _gleisWeichenzungeUnten.Y1 = (_gleisWeichenzungeOben.Y1 + 4);
                        _gleisWeichenzungeUnten.Y2 = (_gleisWeichenzungeUnten.Y1);
                    }else if(Rotation == 90 || Rotation == 270)
                    {
                        // For 90 and 270 the tongue starts at the end segment, matching the
                        // mirrored order in RedrawNormal.
                        _gleisWeichenzungeOben.X1 = (_gleisEnde.X2);
                        _gleisWeichenzungeOben.X2 = (_gleisWeichenzungeOben.X1+11);
                        _gleisWeichenzungeOben.Y1 = (_gleisEnde.Y1-2);
                        _gleisWeichenzungeOben.Y2 = (_gleisWeichenzungeOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_gleisWeichenzungeOben.X1);
                        _gleisWeichenzungeUnten.X2 = (_gleisWeichenzungeOben.X2);
                        _gleisWeichenzungeUnten.Y1 = (_gleisWeichenzungeOben.Y1 + 4);
                        _gleisWeichenzungeUnten.Y2 = (_gleisWeichenzungeUnten.Y1);
                    }
                }
                else
                {
                    // Reversed position: the tongue pair runs diagonally from beside the
                    // Verschlussmelder to the start of the matching branch offset line, so the
                    // branch pair above must already be positioned.
                    if (Rotation == 0)
                    {
                        _gleisWeichenzungeOben.X1 = (_verschlussmelder.X2+2);
                        _gleisWeichenzungeOben.X2 = (_gleisAbzweigOben.X1);
                        _gleisWeichenzungeOben.Y1 = (_verschlussmelder.Y1-2);
                        _gleisWeichenzungeOben.Y2 = (_gleisAbzweigOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_verschlussmelder.X2);
                        _gleisWeichenzungeUnten.X2 = (_gleisAbzweigUnten.X1);
                        _gleisWeichenzungeUnten.Y1 = (_verschlussmelder.Y1+2);
                        _gleisWeichenzungeUnten.Y2 = (_gleisAbzweigUnten.Y1);
                    }else if(Rotation == 90)
                    {
                        _gleisWeichenzungeOben.X1 = (_verschlussmelder.X1 - 3);
                        _gleisWeichenzungeOben.X2 = (_gleisAbzweigOben.X1);
                        _gleisWeichenzungeOben.Y1 = (_verschlussmelder.Y1-2);
                        _gleisWeichenzungeOben.Y2 = (_gleisAbzweigOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_verschlussmelder.X1 - 5);
                        _gleisWeichenzungeUnten.X2 = (_gleisAbzweigUnten.X1);
                        _gleisWeichenzungeUnten.Y1 = (_verschlussmelder.Y1+2);
                        _gleisWeichenzungeUnten.Y2 = (_gleisAbzweigUnten.Y1);
                    }else if(Rotation == 180)
                    {
                        _gleisWeichenzungeOben.X1 = (_verschlussmelder.X2 + 4);
                        _gleisWeichenzungeOben.Y1 = (_verschlussmelder.Y1 + 2);
                        _gleisWeichenzungeOben.X2 = (_gleisAbzweigOben.X1);
                        _gleisWeichenzungeOben.Y2 = (_gleisAbzweigOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_verschlussmelder.X2 + 2);
                        _gleisWeichenzungeUnten.Y1 = (_verschlussmelder.Y1 - 2);
                        _gleisWeichenzungeUnten.X2 = (_gleisAbzweigUnten.X1);
                        _gleisWeichenzungeUnten.Y2 = (_gleisAbzweigUnten.Y1);
                    }else if(Rotation == 270)
                    {
                        _gleisWeichenzungeOben.X1 = (_verschlussmelder.X1 - 3 + 2);
                        _gleisWeichenzungeOben.Y1 = (_verschlussmelder.Y1 + 2);
                        _gleisWeichenzungeOben.X2 = (_gleisAbzweigOben.X1);
                        _gleisWeichenzungeOben.Y2 = (_gleisAbzweigOben.Y1);
                        
                        _gleisWeichenzungeUnten.X1 = (_verschlussmelder.X1 - 1 - 2 + 1);
                        _gleisWeichenzungeUnten.Y1 = (_verschlussmelder.Y1 - 2 - 1);
                        _gleisWeichenzungeUnten.X2 = (_gleisAbzweigUnten.X1);
                        _gleisWeichenzungeUnten.Y2 = (_gleisAbzweigUnten.Y1);
                    }
                }
            
            #endregion
        }

        /// <summary>
        /// Lays out all base segments from the record's grid cell, places and colours the label,
        /// and colours the segments from Status. A Rotation other than 0, 90, 180 or 270 leaves
        /// every segment where it was.
        /// </summary>
        private void RedrawNormal()
        {
            _grenzzeichenAbzweig.Visibility =
                _gleisAnfang.Visibility =
                    _gleisEnde.Visibility =
                        _gleisAbzweig.Visibility =
                            _weichenzunge.Visibility =
                                _verschlussmelder.Visibility = Visibility.Visible;

            // Hides the blocked double lines and the selection outline; Redraw shows the outline
            // again afterwards if a selection is active.
            _gleisAnfangOben.Visibility =
                _gleisAnfangUnten.Visibility =
                    _gleisWeichenzungeOben.Visibility =
                        _gleisWeichenzungeUnten.Visibility =
                            _gleisAbzweigOben.Visibility = 
                                _gleisAbzweigUnten.Visibility =
                                    _gleisEndeOben.Visibility =
                                        _gleisEndeUnten.Visibility = Visibility.Hidden;
            
            _ausgewaehltOben.Visibility = _ausgewaehltUnten.Visibility = Visibility.Hidden;

            if(Rotation == 0 || Rotation == 180)
            {
                // Left-to-right layout from x0 = X*RasterSize: entry x0..x0+3, Verschlussmelder
                // x0+5..x0+11, tongue x0+13..x0+25, end x0+25..x0+28.
                _gleisAnfang.X1 = (Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize);
                _gleisAnfang.X2 = (_gleisAnfang.X1+3);
                _gleisAnfang.Y1 = (Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize);
                _gleisAnfang.Y2 = (_gleisAnfang.Y1);

                _verschlussmelder.X1 = (_gleisAnfang.X2+2);
                _verschlussmelder.X2 = (_verschlussmelder.X1+6);
                _verschlussmelder.Y1 = _verschlussmelder.Y2 = _gleisAnfang.Y1;
                
                _weichenzunge.X1 = (_verschlussmelder.X2 + 2);
                _weichenzunge.X2 = (_weichenzunge.X1 + 12);
                _weichenzunge.Y1 = _verschlussmelder.Y1;
                _weichenzunge.Y2 = (_weichenzunge.Y1);

                _gleisEnde.X1 = (_verschlussmelder.X2 + 14);
                _gleisEnde.X2 = (_gleisEnde.X1+3);
                _gleisEnde.Y1 = _verschlussmelder.Y1;
                _gleisEnde.Y2 = _gleisEnde.Y1;
            }
            else if (Rotation == 90 || Rotation == 270)
            {
                // Mirrored layout from x0: end x0..x0+3, tongue x0+3..x0+14, Verschlussmelder
                // x0+16..x0+22, entry x0+24..x0+28, so both layouts are 28 pixels wide.
                _gleisEnde.X1 = (Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize);
                _gleisEnde.X2 = (_gleisEnde.X1+3);
                _gleisEnde.Y1 = (Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize);
                _gleisEnde.Y2 = (_gleisEnde.Y1);

                _weichenzunge.X1 = (_gleisEnde.X2);
                _weichenzunge.X2 = (_weichenzunge.X1+11);
                _weichenzunge.Y1 = _gleisEnde.Y1;
                _weichenzunge.Y2 = (_weichenzunge.Y1);

                _verschlussmelder.X1 = (_gleisEnde.X2 + 13);
                _verschlussmelder.X2 = (_verschlussmelder.X1+6);
                _verschlussmelder.Y1 = _verschlussmelder.Y2 = _gleisEnde.Y1;
                
                _gleisAnfang.X1 = (_verschlussmelder.X2 + 2);
                _gleisAnfang.X2 = (_gleisAnfang.X1 + 4);
                _gleisAnfang.Y1 = _gleisEnde.Y1;
                _gleisAnfang.Y2 = (_gleisAnfang.Y1);
            }

            // The label sits 14 pixels above the Verschlussmelder by default in 0 and 180 and
            // below it by default in 90 and 270; LabelGetauscht swaps the side in both cases.
            if (((Rotation == 0 || Rotation == 180) && !Record.GetBoolValue("LabelGetauscht"))
                || ((Rotation == 90 || Rotation == 270) && Record.GetBoolValue("LabelGetauscht")))
            {
                _label.X1 = _verschlussmelder.X1;
                _label.Y1 = _verschlussmelder.Y1 - 14;
                _label.Text = Record.GetTextValue("Name");
            }else if (((Rotation == 0 || Rotation == 180) && Record.GetBoolValue("LabelGetauscht")) ||
                      ((Rotation == 90 || Rotation == 270) && !Record.GetBoolValue("LabelGetauscht")))
            {
                _label.X1 = _verschlussmelder.X1;
                _label.Y1 = _verschlussmelder.Y1 + 14;
                _label.Text = Record.GetTextValue("Name");
            }

            // With switching locked: red background and white text, green text when the status is
            // FahrstrasseVerschlossen or Belegt. Otherwise transparent background and yellow text,
            // green for FahrstrasseVerschlossen.
            _label.Background = _umstellen_gesperrt ? Brushes.Red : Brushes.Transparent;
            _label.Foreground = (_umstellen_gesperrt ?
                (this.Status != GleisStatus.FahrstrasseVerschlossen && this.Status != GleisStatus.Belegt ? Brushes.White : Brushes.Green) :
                (this.Status != GleisStatus.FahrstrasseVerschlossen ? Brushes.Yellow : Brushes.Green));
            
            // Diagonal branch line per rotation. For 0 it starts at (x0+23, y0+10) and runs 5
            // pixels right and down; for 180 it starts at (x0+22, y0-9) and rises to (x0+28,
            // y0-15); for 90 and 270 it sits left of the origin, above or below the line.
            if (Rotation == 0)
            {
                _gleisAbzweig.X1 = (_gleisAnfang.X1 + 14 + 9);
                _gleisAbzweig.X2 = (_gleisAbzweig.X1 + 5);
                _gleisAbzweig.Y1 = (_gleisAnfang.Y1 + 10);
                _gleisAbzweig.Y2 = (_gleisAbzweig.Y1 + 5);
            }else if (Rotation == 90)
            {
                _gleisAbzweig.X1 = (_gleisEnde.X1 - 1);
                _gleisAbzweig.X2 = (_gleisAbzweig.X1 + 14 - 7);
                _gleisAbzweig.Y1 = (_gleisEnde.Y1 - 14);
                _gleisAbzweig.Y2 = (_gleisAbzweig.Y1 + 14 - 7);
            } else if (Rotation == 180)
            {
                _gleisAbzweig.X1 = (_gleisAnfang.X1 + 14 + 8);
                _gleisAbzweig.X2 = (_gleisAbzweig.X1 + 14 - 8);
                _gleisAbzweig.Y1 = (_gleisAnfang.Y1 - 9);
                _gleisAbzweig.Y2 = (_gleisAbzweig.Y1 - 14 + 8);
            }else if (Rotation == 270)
            {
                _gleisAbzweig.X1 = (_gleisEnde.X2 - 4);
                _gleisAbzweig.X2 = (_gleisAbzweig.X1 + 14 - 9);
                _gleisAbzweig.Y1 = (_gleisEnde.Y2 + 14);
                _gleisAbzweig.Y2 = (_gleisAbzweig.Y1 - 14 + 9);
            }
            // Hidden first so a cleared GrenzzeichenAbzweig flag removes the mark; when shown it
            // is a 6-pixel horizontal tick at the outer end of the branch line.
            _grenzzeichenAbzweig.Visibility = Visibility.Hidden;
            if (Record.GetBoolValue("GrenzzeichenAbzweig"))
            {
                _grenzzeichenAbzweig.Visibility = Visibility.Visible;
                if (Rotation == 0)
                {
                    _grenzzeichenAbzweig.X1 = (_gleisAbzweig.X2);
                    _grenzzeichenAbzweig.X2 = (_grenzzeichenAbzweig.X1 + 6);
                    _grenzzeichenAbzweig.Y1 = (_gleisAbzweig.Y2 - 1);
                    _grenzzeichenAbzweig.Y2 = (_grenzzeichenAbzweig.Y1);
                }else if (Rotation == 90)
                {
                    _grenzzeichenAbzweig.X1 = (_gleisAbzweig.X1);
                    _grenzzeichenAbzweig.X2 = (_grenzzeichenAbzweig.X1 + 6);
                    _grenzzeichenAbzweig.Y1 = (_gleisAbzweig.Y1);
                    _grenzzeichenAbzweig.Y2 = (_grenzzeichenAbzweig.Y1);
                } else if (Rotation == 180)
                {
                    _grenzzeichenAbzweig.X1 = (_gleisAbzweig.X2);
                    _grenzzeichenAbzweig.X2 = (_grenzzeichenAbzweig.X1 + 6);
                    _grenzzeichenAbzweig.Y1 = (_gleisAbzweig.Y2);
                    _grenzzeichenAbzweig.Y2 = (_grenzzeichenAbzweig.Y1);
                }else if (Rotation == 270)
                {
                    _grenzzeichenAbzweig.X1 = (_gleisAbzweig.X1);
                    _grenzzeichenAbzweig.X2 = (_grenzzeichenAbzweig.X1 + 6);
                    _grenzzeichenAbzweig.Y1 = (_gleisAbzweig.Y1);
                    _grenzzeichenAbzweig.Y2 = (_grenzzeichenAbzweig.Y1);
                }
            }

            // color_a is the status colour for the legs in use and color_b the white used for the
            // inactive leg.
            Brush? color_a = null;
            Brush color_b = Brushes.White;
        
            // Reset on every redraw: the Verschlussmelder goes back to white and blinking stops,
            // so a blink left over from an earlier status ends here.
            _verschlussmelder.Stroke = Brushes.White;
            BlinkTimer.Stop();

            // Any status not listed, such as Unbekannt, draws the track white.
            switch (this.Status)
            {
                case GleisStatus.Frei:
                    color_a = Brushes.Yellow;
                    break;
                case GleisStatus.Belegt:
                    color_a = Brushes.Red;
                    _verschlussmelder.Stroke = Brushes.Red;
                    break;
                case GleisStatus.Rangierstrasse:
                    color_a = Brushes.Blue;
                    _verschlussmelder.Stroke = Brushes.Blue;
                    break;
                case GleisStatus.FahrstrasseUnverschlossen:
                    color_a = Brushes.Green;
                    BlinkTimer.Start();
                    break;
                case GleisStatus.FahrstrasseVerschlossen:
                    color_a = Brushes.Green;
                    break;
                default:
                    color_a = Brushes.White;
                    break;
            }

            {
                _gleisAnfang.Stroke = color_a;
                // The tongue turns white when the drawn position and the selected leg differ, for
                // example _umgestellt true with a straight-leg selection.
                _weichenzunge.Stroke = (_umgestellt != _ausgewaehlt_umgestellt) ? color_b : color_a;
                // When UmgestelltDarstellen is true the branch line and its mark take the status
                // colour and the straight end turns white; otherwise the other way round.
                _gleisAbzweig.Stroke = UmgestelltDarstellen() ? color_a : color_b;
                _gleisEnde.Stroke = UmgestelltDarstellen() ? color_b : color_a;
                _grenzzeichenAbzweig.Stroke = UmgestelltDarstellen() ? color_a : color_b;
                
                if(Rotation == 90 || Rotation == 270)
                {
                    _gleisAnfang.Stroke = color_a;
                    _gleisEnde.Stroke = UmgestelltDarstellen() ? color_b : color_a;
                }else
                {
                    _gleisAnfang.Stroke = color_a;
                    _gleisEnde.Stroke = UmgestelltDarstellen() ? color_b : color_a;
                }
            }

            if (this.Status == GleisStatus.FahrstrasseUnverschlossen)
            {
                BlinkTimer.Start();
            }

            // && binds tighter than ||, so the Verschlussmelder turns green for any route status
            // (locked or unlocked) and, with flank protection on, also for Frei and Unbekannt;
            // Belegt and Rangierstrasse without a route keep their red or blue.
            if (_flankenschutz
                && (this.Status is GleisStatus.Frei or GleisStatus.FahrstrasseUnverschlossen or GleisStatus.Unbekannt)
                || this.Status is GleisStatus.FahrstrasseVerschlossen or GleisStatus.FahrstrasseUnverschlossen)
            {
                _verschlussmelder.Stroke = Brushes.Green;
            }

            // The tongue keeps the straight position laid out above unless _umgestellt is set; a
            // pending switch alone recolours the legs but does not move the tongue.
            if(!_umgestellt)
            {
                return;
            }
            
            // The tongue is moved to end where the branch line starts, so the two form one
            // continuous diagonal. Example for 0: branch start (x0+23, y0+10) gives a tongue from
            // (x0+14, y0+1) to (x0+23, y0+10).
            if(Rotation == 0)
            {
                _weichenzunge.X2 = _gleisAbzweig.X1;
                _weichenzunge.X1 = (_weichenzunge.X2 - 9);
                _weichenzunge.Y2 = _gleisAbzweig.Y1;
                _weichenzunge.Y1 = (_weichenzunge.Y2 - 9);
            }
            else if (Rotation == 90)
            {
                _weichenzunge.X1 = (_gleisEnde.X1 + 6);
                _weichenzunge.X2 = (_weichenzunge.X1 + 14 - 6);
                _weichenzunge.Y1 = (_gleisEnde.Y1 - 14 + 7);
                _weichenzunge.Y2 = (_weichenzunge.Y1 + 14 - 6);
            }
            else if (Rotation == 180)
            {
                _weichenzunge.X2 = _gleisAbzweig.X1;
                _weichenzunge.X1 = (_weichenzunge.X2 - 9);
                _weichenzunge.Y2 = _gleisAbzweig.Y1;
                _weichenzunge.Y1 = (_weichenzunge.Y2 + 9);
            }
            else if (Rotation == 270)
            {
                _weichenzunge.X1 = (_gleisEnde.X2 + 1);
                _weichenzunge.X2 = (_weichenzunge.X1 + 14 - 4);
                _weichenzunge.Y1 = (_gleisEnde.Y2 + 14 - 5);
                _weichenzunge.Y2 = (_weichenzunge.Y1 - 14 + 4);
            }
        }

        /// <summary>
        /// The Umstellen entry flips only the in-memory flag; no redraw is called here, so the
        /// change appears at the next Redraw.
        /// </summary>
        public override void UpdateBearbeitenContextMenue(ContextMenu contextMenu)
        {
            base.UpdateBearbeitenContextMenue(contextMenu);
            var umstellCbox = new MenuItem 
            {
                Header = "Umstellen",
            };
            umstellCbox.Click += (s, e) =>
            {
                this._umgestellt = !_umgestellt; 
            };
            contextMenu.Items.Add(umstellCbox);
        }

        /// <summary>
        /// Adds the switch commands to the base menu in a fixed order: the WU item, the FPÜ
        /// submenu, the Merker menu and the Andere submenu.
        /// </summary>
        public override async Task<ContextMenu?> GetBedienenContextMenü()
        {
            var menu = await base.GetBedienenContextMenü();
            
            menu.Items.Add(GetContextMenüItem("WU"));
            
            menu.Items.Add(GetSubContextMenü("FPÜ", new List<MenuItemModel>
            {
                new ("GHU"),
                new ("THU"),
                new ("FHU"),
            }));
            
            // Merker
            menu.Items.Add(GetMerkerMenü());
            
            // Andere
            menu.Items.Add(GetSubContextMenü("Andere", [
                new ("WUS"),
                new ("WUE"),
                new ("WHU"),
                new ("AWU"),
                new ("FAE"),
                new ("FHAE")
            ]));
            
            return menu;
        }

        /// <summary>
        /// Removes all 17 shapes the constructor added to the Canvas; the label removes its own
        /// parts through WeicheLabel.Remove.
        /// </summary>
        public override void Remove()
        {
            Canvas.Children.Remove(_gleisAnfang);
            Canvas.Children.Remove(_verschlussmelder);
            Canvas.Children.Remove(_weichenzunge);
            Canvas.Children.Remove(_gleisAbzweig);
            Canvas.Children.Remove(_gleisEnde);
            Canvas.Children.Remove(_klickBereich);
            Canvas.Children.Remove(_grenzzeichenAbzweig);
            Canvas.Children.Remove(_ausgewaehltOben);
            Canvas.Children.Remove(_ausgewaehltUnten);
            Canvas.Children.Remove(_gleisAnfangOben);
            Canvas.Children.Remove(_gleisAnfangUnten);
            Canvas.Children.Remove(_gleisEndeOben);
            Canvas.Children.Remove(_gleisEndeUnten);
            Canvas.Children.Remove(_gleisWeichenzungeOben);
            Canvas.Children.Remove(_gleisWeichenzungeUnten);
            Canvas.Children.Remove(_gleisAbzweigOben);
            Canvas.Children.Remove(_gleisAbzweigUnten);

            _label.Remove();
        }

        /// <summary>
        /// Each field added here reports its changes to SettingsCheckbox_Click, which redraws the
        /// switch.
        /// </summary>
        public override StackPanel? ShowEditForm(Record record)
        {
            var x = base.ShowEditForm(record);
            x.AddComboxBoxBereich(record, SettingsCheckbox_Click);
            x.AddTextBox(record, "Name", "Name", SettingsCheckbox_Click);
            x.AddCheckBox(record, "VorzugslageUmgestellt", "Vorzugslage umgestellt", SettingsCheckbox_Click);
            x.AddCheckBox(record, "GrenzzeichenAbzweig", "Grenzzeichen am Abzweig", SettingsCheckbox_Click);
            x.AddCheckBox(record, "LabelGetauscht", "Label tauschen", SettingsCheckbox_Click);
            return x;
        }

        protected void SettingsCheckbox_Click(object sender, Record? record)
        {
            // Only the preferred-position box on magnifier records changes the drawn position
            // directly. Every other edit, also of the name box and the area list, just triggers a
            // redraw.
            if (sender is CheckBox cb && cb.Name == "VorzugslageUmgestellt" && record?.Typ == "Lupenelement")
            {
                this._umgestellt = cb.IsChecked!.Value;
            }
            Redraw();
        }

        /// <summary>
        /// The entry cell is the record cell itself and does not depend on Rotation; in 90 and 270
        /// RedrawNormal draws the end segment on this cell.
        /// </summary>
        public override (int?, int?) GetKoordinatenEingang()
        {
            int x = GetRecord().GetNumberValue("X", 0);
            var y = GetRecord().GetNumberValue("Y", 0);
            return this.CalcRasterPosition(x, y);
        }
        
        /// <summary>
        /// The exit cell is two grid cells to the right of the record cell, matching the 28-pixel
        /// symbol width.
        /// </summary>
        public override (int?, int?) GetKoordinatenAusgang()
        {
            int x = GetRecord().GetNumberValue("X", 0);
            var y = GetRecord().GetNumberValue("Y", 0);
            return this.CalcRasterPosition(x+2, y);
        }

        // X/Y der Weiche, Tangente (abzweig)
        private (int? x, int? y) GetKoordinatenAbzweig()
        {
            // Branch cell per rotation: 0 gives (x+2, y+1), 90 gives (x, y-1), 180 gives (x+2,
            // y-1) and 270 gives (x, y+1), on the same side as the diagonal drawn by RedrawNormal.
            int x = GetRecord().GetNumberValue("X", 0);
            var y = GetRecord().GetNumberValue("Y", 0);

            switch (Rotation)
            {
                case 0:
                    return this.CalcRasterPosition(x+2, y+1);
                case 90:
                    return this.CalcRasterPosition(x, y-1);
                case 180:
                    return this.CalcRasterPosition(x+2, y-1);
                case 270:
                    return this.CalcRasterPosition(x, y+1);
                default:
                    // For an unknown rotation the message is logged and (0, 0) is returned as the
                    // cell.
                    Debug.WriteLine("Weiche Unknown Rotation " + Rotation + " for UpdateKoordinaten (" + Record.Id +  ")");
                    break;
            }
            
            return (0,0);
        }


        /// <summary>
        /// With GrenzzeichenAbzweig set, the branch cell is not registered, so no track can link to
        /// this switch through its branch.
        /// </summary>
        public override void UpdateKoordinaten(bool debug=false)
        {
            base.UpdateKoordinaten(debug);
            if (!Record.GetBoolValue("GrenzzeichenAbzweig"))
            {
                // The entry pairs a setter and a getter for _nachbarAbzweig, so whoever resolves
                // the cell can store itself as the branch neighbour.
                Lupe?.AddGleisToKoordinatenListe(GetKoordinatenAbzweig(), new (this, gleis => _nachbarAbzweig=gleis, () => _nachbarAbzweig));
            }
        }
        

        /// <summary>
        /// Clears the branch neighbour along with the neighbours the base class resets.
        /// </summary>
        public override void ResetNachbarn(bool debug=false)
        {
            base.ResetNachbarn(debug);
            _nachbarAbzweig = null;
        }

        /// <summary>
        /// Looks up the track registered on the branch cell, calls Set(this) on the found entry and
        /// keeps its Gleis as the branch neighbour; nothing is searched when GrenzzeichenAbzweig is
        /// set.
        /// </summary>
        public override void UpdateNachbarn(bool debug=false)
        {
            base.UpdateNachbarn(debug);
            this._nachbarAbzweig = null;
            if (this._nachbarAbzweig == null && !Record.GetBoolValue("GrenzzeichenAbzweig"))
            {
                var gleisCb = Lupe?.GetGleisCallbackByPosition(GetKoordinatenAbzweig(), this);
                if(gleisCb != null)
                {
                    gleisCb.Set(this);
                    this._nachbarAbzweig = gleisCb.Gleis;
                    return;
                }

                // A missing branch neighbour is only logged when debug is requested.
                if (debug)
                {
                    Debug.WriteLine("Abzweig not Found on : " + GetKoordinatenAbzweig().x + "/" + GetKoordinatenAbzweig().y);
                }
            }
        }

        /// <summary>
        /// Example: Bereich record with Nummer "12" and Name "5" gives "12W5". If the Bereich
        /// record is not found, the null part joins as an empty string and the result is "W5".
        /// </summary>
        public override async Task<string?> GetElementName(bool useIdWhenEmpty=false)
        {
            if(Record.GetTextValue("Bereich") != "" && Record.GetTextValue("Name") != "")
            {
                var bereichRecord = await Shared.Database.Database.LoadRecord("Bereich", Record.GetTextValue("Bereich"), false);

                return bereichRecord?.GetTextValue("Nummer") + "W" + Record.GetTextValue("Name");
            }
            // Without Bereich or Name, the fallback is Typ#Id when asked for, else an empty
            // string.
            if(useIdWhenEmpty)
            {
                return Record.Typ + "#" + Record.Id;
            }

            return "";
        }
        
        /// <summary>
        /// Adds the route-specific fields; the Umgestellt and Flankenschutz key names are the same
        /// ones SendZustand reads from the state record.
        /// </summary>
        public override StackPanel? GetFahrwegForm(Record record, Action<object, Record?>? callback = null)
        {
            var x = base.GetFahrwegForm(record, callback);

            x.AddCheckBox(record, "Umgestellt", "Umgestellt", callback);
            x.AddCheckBox(record, "Flankenschutz", "Flankenschutz", callback);
            AddSelectElementBox(x, record, "AuflöseElementFlankenschutz", "Auflöseelement Flankenschutz");
            return x;
        }

        /// <summary>
        /// Collects connected tracks into the shared list tmp, starting with this switch itself.
        /// The InList check before adding the branch neighbour keeps the recursion from entering a
        /// track already collected.
        /// </summary>
        public override List<GleisInterface> GetNachbarn(List<GleisInterface>? tmp=null, bool fuerAusgeawehlt=false)
        {
            tmp ??= new();
            if(!InList(tmp, this))
            {
                tmp.Add(this);
            }

            if (Rotation == 0 || Rotation == 180)
            {
                this.AddEingang(tmp, fuerAusgeawehlt);

                // With fuerAusgeawehlt the selected leg decides whether the straight exit is
                // followed. Without it the drawn position decides. The entry side is always added,
                // and the branch neighbour is added when the straight exit is not followed.
                if (!this._ausgewaehlt_umgestellt && fuerAusgeawehlt || !UmgestelltDarstellen() && !fuerAusgeawehlt)
                {
                    this.AddAusgang(tmp, fuerAusgeawehlt);
                }
                else if (_nachbarAbzweig != null && !InList(tmp, _nachbarAbzweig))
                {
                    tmp.Add(_nachbarAbzweig);
                    _nachbarAbzweig.GetNachbarn(tmp, fuerAusgeawehlt);
                }
            }
            else
            {
                // Mirrored orientations swap the roles: the exit side is always followed, and the
                // entry side or the branch neighbour is chosen by the same rule.
                this.AddAusgang(tmp, fuerAusgeawehlt);
                 
                if (!this._ausgewaehlt_umgestellt && fuerAusgeawehlt || !UmgestelltDarstellen() && !fuerAusgeawehlt)
                {
                    this.AddEingang(tmp, fuerAusgeawehlt);
                }
                else if (_nachbarAbzweig != null && !InList(tmp, _nachbarAbzweig))
                {
                    tmp.Add(_nachbarAbzweig);
                    _nachbarAbzweig.GetNachbarn(tmp, fuerAusgeawehlt);
                }
            }
            
            return tmp;
        }

        /// <summary>
        /// The collected list begins with this switch, so ApplyAusgewaehlt is also called on it
        /// after its own redraw.
        /// </summary>
        private void _setAusgewaehlt(Status.AuswahlStatus auswahlStatus)
        {
            this.AusgewaehltStatus = auswahlStatus;
            this.Redraw();

            var nachbarn = GetNachbarn(fuerAusgeawehlt: true);
            foreach (var n in nachbarn)
            {
                n.ApplyAusgewaehlt(auswahlStatus);
            }
        }
        
        /// <summary>
        /// The old selection is cleared while _ausgewaehlt_umgestellt still names the old leg, so
        /// the neighbours along that leg are reset; setting the flag first would clear the new leg
        /// instead. Option 1 selects the branch leg, any other value the straight leg.
        /// </summary>
        public override void SetAusgewaehlt(Status.AuswahlStatus auswahlStatus, int option=0)
        {
            //Ausgewählte löschen
            this._setAusgewaehlt(AuswahlStatus.Nicht);
            this._ausgewaehlt_umgestellt = option == 1;
            
            //Ausgewählte anwenden
            this._setAusgewaehlt(auswahlStatus);
        }

        /// <summary>
        /// The status is switched to Unbekannt and back around the position change. Both SetStatus
        /// calls go through the override below with option 0, so a pending switch mark is cleared
        /// as well.
        /// </summary>
        public void SetUmgestellt(bool umgestellt)
        {
            var s = this.Status;
            this.SetStatus(GleisStatus.Unbekannt);
            
            this._ausgewaehlt_umgestellt = this._umgestellt = umgestellt;
            
            this.SetStatus(s);
        }

        /// <summary>
        /// Stores the flag and redraws at once.
        /// </summary>
        public void SetFlankenschutz(bool flankenschutz)
        {
            this._flankenschutz = flankenschutz;
            this.Redraw();
        }

        /// <summary>
        /// Stores the flag and redraws so the label colours follow.
        /// </summary>
        public void SetUmstellenGesperrt(bool gesperrt)
        {
            this._umstellen_gesperrt = gesperrt;
            this.Redraw();
        }

        /// <summary>
        /// Option 1 marks a pending switch, any other option clears it; the flag is set before
        /// base.SetStatus runs.
        /// </summary>
        public override void SetStatus(GleisStatus status, int option=0)
        {
            this._umstellen_vorgemerkt = option == 1;
            base.SetStatus(status, option);
        }
        
        /// <summary>
        /// The three terms cover every case except both flags false, so the result equals
        /// _umgestellt || _umstellen_vorgemerkt; for example, not switched but pending gives true.
        /// </summary>
        private bool UmgestelltDarstellen()
        {
            return (!(_umgestellt) && (_umstellen_vorgemerkt)) || ((_umgestellt) && (_umstellen_vorgemerkt)) || ((_umgestellt) && !(_umstellen_vorgemerkt));
        }

        public override async void SendZustand(ReceiverCollection receiver, Record aktuellerZustand)
        {
            // With useIdWhenEmpty false, a switch without Bereich or Name sends an empty element
            // name.
            var elementName = await GetElementName(false);
            // Three messages are sent in this order. Flankenschutz and Umgestellt (the position the
            // UZ set) are sent as 1 or 0.
            receiver.Send("STATUS " + elementName + " " + aktuellerZustand.GetTextValue("FahrtrasseZustand"));
            receiver.Send("WFS " + elementName + " " + (aktuellerZustand.GetBoolValue("Flankenschutz") ? "1" : "0"));
            // A missing Umgestellt value counts as false and is sent as 0.
            receiver.Send("WU " + elementName + " " + (aktuellerZustand.GetBoolValue("Umgestellt", false) ? "1" : "0"));
        }
    }
}
