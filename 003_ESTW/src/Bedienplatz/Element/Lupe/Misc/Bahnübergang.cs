/*
 * Draws a level crossing as a track section with two short vertical road bars centred above and
 * below it. The bars are coloured from the status given to SetBüStatus, which redraws at once.
 * Remove takes the bars off the canvas after the track, and SendZustand sends a BÜSTATUS message
 * after the track's own state.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.UZ;
using Shared.Database;

namespace ESTW.Bedienplatz.Element.Lupe.Misc
{
    /// <summary>
    /// Level crossing on a track: the track section with a bar above and below it for the road,
    /// white while off, yellow while switched on, red while permanently on. Elements with the
    /// same Name form one crossing in the BÜController.
    /// </summary>
    public class Bahnübergang : Gleis.Gleis
    {
        private readonly Line _schrankeOben;
        private readonly Line _schrankeUnten;
        private BÜStatus _büStatus = BÜStatus.Aus;

        public Bahnübergang(Record record) : base(record)
        {
        }

        public Bahnübergang(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            _schrankeOben = AddLinie();
            _schrankeUnten = AddLinie();
        }

        public void SetBüStatus(BÜStatus status)
        {
            _büStatus = status;
            Redraw();
        }

        public override void Redraw()
        {
            base.Redraw();
            // The bars sit at the horizontal middle of the track line; X1=20 and X2=60 give 40.
            var x = (Linie.X1 + Linie.X2) / 2;
            var farbe = _büStatus switch
            {
                BÜStatus.Ein => Brushes.Yellow,
                BÜStatus.DauerEin => Brushes.Red,
                _ => Brushes.White,
            };
            // Both bars are 6 px long and keep 4 px from the track's start height Y1; with Y1=100
            // the upper bar spans 90–96 and the lower one 104–110.
            foreach (var (schranke, y) in new[] { (_schrankeOben, Linie.Y1 - 10), (_schrankeUnten, Linie.Y1 + 4) })
            {
                schranke.X1 = schranke.X2 = x;
                schranke.Y1 = y;
                schranke.Y2 = y + 6;
                schranke.Stroke = farbe;
            }
        }

        public override void Remove()
        {
            base.Remove();
            Canvas.Children.Remove(_schrankeOben);
            Canvas.Children.Remove(_schrankeUnten);
        }

        public override async void SendZustand(ReceiverCollection receiver, Record aktuellerZustand)
        {
            base.SendZustand(receiver, aktuellerZustand);
            // The number sent is the BüStatus value of the given state record (0 when absent), not
            // the status last drawn.
            receiver.Send("BÜSTATUS " + await GetElementName(false) + " " + aktuellerZustand.GetNumberValue("BüStatus", 0));
        }
    }
}
