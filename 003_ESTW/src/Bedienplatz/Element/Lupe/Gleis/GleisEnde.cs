using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    /// <summary>
    /// Buffer stop: one grid cell of track with a bar across its closed end. Rotation 0 and 90
    /// connect at X/Y and end right or below; 180 and 270 connect at the far cell and end at X/Y.
    /// The closed end has no neighbour.
    /// </summary>
    public class GleisEnde : Gleis
    {
        private readonly Line _prellbock;

        public GleisEnde(Record record) : base(record)
        {
        }

        public GleisEnde(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            _prellbock = AddLinie();
        }

        protected override (int X, int Y) GetEndpunkt()
        {
            int x = Record.GetNumberValue("X", 0);
            int y = Record.GetNumberValue("Y", 0);
            return Rotation is 90 or 270 ? (x, y + 1) : (x + 1, y);
        }

        public override (int?, int?) GetKoordinatenEingang()
        {
            var (x, y) = Rotation is 180 or 270 ? GetEndpunkt() : (Record.GetNumberValue("X", 0), Record.GetNumberValue("Y", 0));
            return CalcRasterPosition(x, y);
        }

        public override (int?, int?) GetKoordinatenAusgang()
        {
            return (null, null);
        }

        public override void Redraw()
        {
            base.Redraw();
            var (x, y) = Rotation is 180 or 270 ? (Record.GetNumberValue("X", 0), Record.GetNumberValue("Y", 0)) : GetEndpunkt();
            bool senkrecht = Rotation is 90 or 270;
            _prellbock.X1 = x * AbstractLupe.RasterSize - (senkrecht ? 5 : 0);
            _prellbock.X2 = x * AbstractLupe.RasterSize + (senkrecht ? 5 : 0);
            _prellbock.Y1 = y * AbstractLupe.RasterSize - (senkrecht ? 0 : 5);
            _prellbock.Y2 = y * AbstractLupe.RasterSize + (senkrecht ? 0 : 5);
            _prellbock.Stroke = Linie.Stroke;
        }

        public override void Remove()
        {
            base.Remove();
            Canvas.Children.Remove(_prellbock);
        }
    }
}
