using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.View.Lupe;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Gleis
{
    /// <summary>
    /// Track section on the border between two areas, drawn as a track with a white tick across
    /// each end. The UZ frees it when a train left it to either side.
    /// </summary>
    public class UebergangsGleis : Gleis
    {
        private readonly Line _anfang;
        private readonly Line _ende;

        public UebergangsGleis(Record record) : base(record)
        {
        }

        public UebergangsGleis(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            _anfang = AddLinie();
            _ende = AddLinie();
        }

        public override void Redraw()
        {
            base.Redraw();
            SetzeStrich(_anfang, Linie.X1, Linie.Y1);
            SetzeStrich(_ende, Linie.X2, Linie.Y2);
        }

        private void SetzeStrich(Line strich, double x, double y)
        {
            // Across the line: vertical on horizontal and diagonal tracks, horizontal on vertical ones.
            bool senkrecht = Rotation == 90;
            strich.X1 = x - (senkrecht ? 4 : 0);
            strich.X2 = x + (senkrecht ? 4 : 0);
            strich.Y1 = y - (senkrecht ? 0 : 4);
            strich.Y2 = y + (senkrecht ? 0 : 4);
            strich.Stroke = Brushes.White;
        }

        public override void Remove()
        {
            base.Remove();
            Canvas.Children.Remove(_anfang);
            Canvas.Children.Remove(_ende);
        }
    }
}
