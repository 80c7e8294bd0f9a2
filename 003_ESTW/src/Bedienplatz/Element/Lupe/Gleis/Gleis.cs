/*
 * Draws a straight track section on a Lupe canvas and keeps its shapes in step with the record and
 * its status. Redraw converts the grid start and the end from GetEndpunkt into pixels at 14 per
 * cell. It then places the status-coloured line, an optional parallel blocking line, two selection
 * lines, the train number and a transparent click polygon, all offset along the line's normal. The
 * entry and exit coordinates come from the same start and end points. Subclasses such as GleisEnde
 * change the far end by overriding GetEndpunkt. Remove takes every shape off the canvas again.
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
using Shared.Database;
using Point = System.Windows.Point;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    /// <summary>
    /// Plain track section: a straight line of "Laenge" grid cells from X/Y, at rotation 0, 45,
    /// 90 or -45, coloured by its status. A blocked section is drawn doubled; a train number is
    /// shown above it.
    /// </summary>
    public class Gleis : AbstractGleis
    {
        protected readonly Line Linie;
        private readonly Line _sperrLinie;
        private readonly Line _ausgewaehltOben;
        private readonly Line _ausgewaehltUnten;
        private readonly TextBlock _zugnummer;
        /// <summary>
        /// A transparent rather than null fill lets the polygon catch mouse clicks, and z-index 100
        /// puts it above the drawn lines.
        /// </summary>
        private readonly Polygon _klickBereich;

        /// <summary>
        /// Creates no shapes, so only the overload with a canvas is ready for Redraw and Remove.
        /// </summary>
        public Gleis(Record record) : base(record)
        {
        }

        public Gleis(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            Linie = AddLinie();
            _sperrLinie = AddLinie();
            _ausgewaehltOben = AddLinie();
            _ausgewaehltUnten = AddLinie();

            _zugnummer = new TextBlock { Foreground = Brushes.White, FontSize = 10 };
            Canvas.Children.Add(_zugnummer);

            _klickBereich = new Polygon { Fill = Brushes.Transparent, Cursor = Cursors.Hand };
            Canvas.Children.Add(_klickBereich);
            Panel.SetZIndex(_klickBereich, 100);

            if (LeftClickCallback != null)
                _klickBereich.MouseLeftButtonUp += (s, e) => LeftClickCallback.Invoke(this, s, e);
            if (RightClickCallback != null)
                _klickBereich.MouseRightButtonUp += (s, e) => RightClickCallback.Invoke(this, s, e);
        }

        protected Line AddLinie()
        {
            var line = new Line { StrokeThickness = 2 };
            Canvas.Children.Add(line);
            // Aliased edges keep the 2-pixel strokes sharp instead of blurring them across pixels.
            RenderOptions.SetEdgeMode(line, EdgeMode.Aliased);
            return line;
        }

        /// <summary>
        /// Falls back to one cell when the record has no length.
        /// </summary>
        protected int Laenge => Record.GetNumberValue("Laenge", 1);

        /// <summary>
        /// Grid cell of the far end, one step of Laenge cells in the drawing direction.
        /// </summary>
        protected virtual (int X, int Y) GetEndpunkt()
        {
            int x = Record.GetNumberValue("X", 0);
            int y = Record.GetNumberValue("Y", 0);
            // Any rotation other than 45, 90 and -45 draws to the right. For example, X=3, Y=5 and
            // Laenge=4 at -45 end at cell (7, 1).
            return Rotation switch
            {
                45 => (x + Laenge, y + Laenge),
                90 => (x, y + Laenge),
                -45 => (x + Laenge, y - Laenge),
                _ => (x + Laenge, y),
            };
        }

        public override (int?, int?) GetKoordinatenEingang()
        {
            return CalcRasterPosition(Record.GetNumberValue("X", 0), Record.GetNumberValue("Y", 0));
        }

        /// <summary>
        /// The exit is the far end from GetEndpunkt, so overriding that method moves the exit too.
        /// </summary>
        public override (int?, int?) GetKoordinatenAusgang()
        {
            var (x, y) = GetEndpunkt();
            return CalcRasterPosition(x, y);
        }

        protected Brush GetStatusFarbe()
        {
            // Any status not listed here draws white.
            return Status switch
            {
                GleisStatus.Frei => Brushes.Yellow,
                GleisStatus.Belegt => Brushes.Red,
                GleisStatus.Rangierstrasse => Brushes.Blue,
                GleisStatus.FahrstrasseUnverschlossen or GleisStatus.FahrstrasseVerschlossen => Brushes.Green,
                _ => Brushes.White,
            };
        }

        public override void Redraw()
        {
            // Pixel ends of the line; the last 2 pixels stay free to mark the joint to the next
            // section.
            var (x1, y1) = (Record.GetNumberValue("X", 0) * 14.0, Record.GetNumberValue("Y", 0) * 14.0);
            var (ex, ey) = GetEndpunkt();
            var (x2, y2) = (ex * 14.0, ey * 14.0);
            // Math.Max keeps the divisor at least 1, so a zero-length section gives a zero
            // direction instead of NaN. Example: X=1, Y=0, Laenge=2 at rotation 0 gives x1=14 and
            // x2=42, so laenge=28. The direction is (1, 0), the normal is (0, 1), and the drawn
            // line stops at x=40.
            var laenge = Math.Max(1, Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)));
            var (dx, dy) = ((x2 - x1) / laenge, (y2 - y1) / laenge);
            // Normal to the line, for the doubled and the selection lines.
            var (nx, ny) = (-dy, dx);

            SetzeLinie(Linie, x1, y1, x2 - 2 * dx, y2 - 2 * dy, 0, nx, ny);
            Linie.Stroke = GetStatusFarbe();

            _sperrLinie.Visibility = Sperrtext != "" ? Visibility.Visible : Visibility.Hidden;
            if (Sperrtext != "")
            {
                SetzeLinie(Linie, x1, y1, x2 - 2 * dx, y2 - 2 * dy, -2, nx, ny);
                SetzeLinie(_sperrLinie, x1, y1, x2 - 2 * dx, y2 - 2 * dy, 2, nx, ny);
                // Copies the colour only after it has been set from the status, so both halves
                // match.
                _sperrLinie.Stroke = Linie.Stroke;
            }

            // Both selection lines run the full length, 5 px either side of the track: green for a
            // route selection and blue for any other selection.
            _ausgewaehltOben.Visibility = _ausgewaehltUnten.Visibility = Auswahl != AuswahlStatus.Nicht ? Visibility.Visible : Visibility.Hidden;
            _ausgewaehltOben.Stroke = _ausgewaehltUnten.Stroke = Auswahl == AuswahlStatus.Fahrstrasse ? Brushes.Green : Brushes.Blue;
            SetzeLinie(_ausgewaehltOben, x1, y1, x2, y2, -5, nx, ny);
            SetzeLinie(_ausgewaehltUnten, x1, y1, x2, y2, 5, nx, ny);

            _zugnummer.Text = Zugnummer;
            Canvas.SetLeft(_zugnummer, Math.Min(x1, x2));
            // The number is anchored at the leftmost x and 18 px above the topmost y of the line,
            // which keeps it clear of the upper selection line.
            Canvas.SetTop(_zugnummer, Math.Min(y1, y2) - 18);

            // A band 12 px wide around the full-length line, so the click target is much wider
            // than the 2-pixel stroke.
            _klickBereich.Points = new PointCollection
            {
                new Point(x1 - 6 * nx, y1 - 6 * ny),
                new Point(x2 - 6 * nx, y2 - 6 * ny),
                new Point(x2 + 6 * nx, y2 + 6 * ny),
                new Point(x1 + 6 * nx, y1 + 6 * ny),
            };
        }

        /// <summary>
        /// Shifts both ends by abstand along the unit normal (nx, ny); negative values shift to the
        /// opposite side.
        /// </summary>
        protected static void SetzeLinie(Line line, double x1, double y1, double x2, double y2, double abstand, double nx, double ny)
        {
            line.X1 = x1 + abstand * nx;
            line.Y1 = y1 + abstand * ny;
            line.X2 = x2 + abstand * nx;
            line.Y2 = y2 + abstand * ny;
        }

        public override void Remove()
        {
            Canvas.Children.Remove(Linie);
            Canvas.Children.Remove(_sperrLinie);
            Canvas.Children.Remove(_ausgewaehltOben);
            Canvas.Children.Remove(_ausgewaehltUnten);
            Canvas.Children.Remove(_zugnummer);
            Canvas.Children.Remove(_klickBereich);
        }

        public override StackPanel ShowEditForm(Record record)
        {
            // Adds this element's own fields to the base form; each edit calls EditFormChanged.
            var p = base.ShowEditForm(record);
            p.AddComboxBoxBereich(record, EditFormChanged);
            p.AddTextBox(record, "Name", "Name", EditFormChanged);
            p.AddTextBox(record, "Laenge", "Länge", EditFormChanged);
            p.AddCheckBox(record, "KeineFreimeldeanlage", "Keine Freimeldeanlage", EditFormChanged);
            p.AddCheckBox(record, "ZugnummerMeldeAnlage", "Zugnummernmeldeanlage", EditFormChanged);
            AddVerebenBox(p, record, "ZustandVererben", "Zustand vererben an");
            return p;
        }

        /// <summary>
        /// async void like its siblings: the name lookup finishes before the status is sent.
        /// </summary>
        public override async void SendZustand(ReceiverCollection receiver, Record aktuellerZustand)
        {
            // Sends one STATUS line with the element name and the FahrtrasseZustand text of the
            // given state record.
            receiver.Send("STATUS " + await GetElementName(false) + " " + aktuellerZustand.GetTextValue("FahrtrasseZustand"));
        }
    }
}
