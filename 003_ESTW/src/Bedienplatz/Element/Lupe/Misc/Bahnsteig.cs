/*
 * Draws a platform on the canvas as a white, aliased line of open rectangles, with a transparent
 * polygon over the same strip that takes the clicks. The constructor creates both shapes, adds
 * them to the canvas and wires the click callbacks once. Redraw reads X, Y and Laenge from the
 * record and rebuilds both point lists from scratch. Remove takes both shapes off the canvas, and
 * the edit form adds a text box for Laenge.
 */
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Element.Lupe.Misc
{
    public class Bahnsteig : AbstractLupeElement
    {
        private readonly Polyline _linie;
        private readonly Polygon _klickBereich;

        public Bahnsteig(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this._linie = new Polyline()
            {
                Stroke = Brushes.White,
                StrokeThickness = 1,
                SnapsToDevicePixels = true,
            };
            this.Canvas.Children.Add(this._linie);
            RenderOptions.SetEdgeMode(this._linie, EdgeMode.Aliased);

            this._klickBereich = new Polygon
            {
                Fill = Brushes.Transparent,
                Cursor = System.Windows.Input.Cursors.Hand,
                SnapsToDevicePixels = true,
            };
            this.Canvas.Children.Add(this._klickBereich);
            RenderOptions.SetEdgeMode(this._klickBereich, EdgeMode.Aliased);

            if (this.LeftClickCallback is not null)
                this._klickBereich.MouseLeftButtonDown += (s, e) => this.LeftClickCallback.Invoke(this, s, e);
            if (this.RightClickCallback is not null)
                this._klickBereich.MouseRightButtonDown += (s, e) => this.RightClickCallback.Invoke(this, s, e);
        }

        public override void Redraw()
        {
            // Shifting every line point by half a pixel puts the 1-pixel stroke on pixel centres,
            // so the aliased edges stay one pixel wide.
            double offset = 0.5;

            int x = this.Record.GetNumberValue("X", 0) * AbstractLupe.RasterSize;
            int y = this.Record.GetNumberValue("Y", 0) * AbstractLupe.RasterSize;
            // Laenge counts how many segments are drawn and defaults to 2 when the record has no
            // value.
            int längeInA = this.Record.GetNumberValue("Laenge", 2);

            int y1 = y - 4;
            // At rotation 180 the strip extends 6 upward from y1; at any other rotation it extends
            // 6 downward.
            int y2 = this.Rotation == 180 ? y1 - 6 : y1 + 6;

            this._klickBereich.Points = [
                new(x, y1),
                new(x, y2),
                new(x + AbstractLupe.RasterSize * längeInA, y2),
                new(x + AbstractLupe.RasterSize * längeInA, y1),
            ];

            // The list is cleared first because Redraw runs again on every change, and new points
            // would otherwise be appended to the old outline.
            this._linie.Points = [];
            for (int i = 0; i < längeInA; i++)
            {
                // Each segment is an open rectangle 7 wide, and neighbouring segments share a
                // vertical edge. For Laenge 2 and x 0 the points are 0.5 up, 0.5 down, 7.5 down,
                // 7.5 up, then 7.5 up, 7.5 down, 14.5 down, 14.5 up.
                var xi = x + i * 7 + offset;

                this._linie.Points.Add(new(xi, y1 + offset));
                this._linie.Points.Add(new(xi, y2 + offset));
                this._linie.Points.Add(new(xi + 7, y2 + offset));
                this._linie.Points.Add(new(xi + 7, y1 + offset));
            }
        }

        public override void Remove()
        {
            this.Canvas?.Children.Remove(this._linie);
            this.Canvas?.Children.Remove(this._klickBereich);
        }

        public override StackPanel? ShowEditForm(Record record)
        {
            var p = base.ShowEditForm(record)!;
            FormFieldBuilder.AddTextBox(p, this.Record, "Laenge", "Länge", this.EditFormChanged);
            return p;
        }

        public override bool AllowDuplicateItems() => true;
    }
}
