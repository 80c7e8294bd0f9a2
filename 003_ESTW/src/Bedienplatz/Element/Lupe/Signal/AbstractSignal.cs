/*
 * Base class for signal elements on the Lupe canvas. Each signal is made of an image, a name label
 * and a transparent click polygon kept above both. Subclass constructors call LoadImage to set the
 * first picture, its size and rotation, and the click handlers. Their Redraw overrides call this
 * Redraw for position and label, then swap the picture according to HauptsignalStatus and
 * VorsignalStatus, which SetSignalbild sets. Changes in label width rebuild the click area. The
 * class also builds the operator context menu and sends SIGBILD and SS state lines to receivers.
 */
using ESTW.Bedienplatz.Element.Lupe.Graphics;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View;
using ESTW.Bedienplatz.View.Eingabebereich;
using ESTW.UZ;
using Shared.Database;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Element.Lupe.Signal
{
    public abstract class AbstractSignal : AbstractLupeElement
    {
        /// <summary>
        /// Protected so that subclass Redraw overrides can replace Source after base.Redraw has
        /// positioned the image.
        /// </summary>
        protected readonly Image Signal;
        private readonly Text _label;
        private readonly Polygon _klickBereich;

        /// <summary>
        /// Pixel position from the last Redraw, kept so that RedrawKlickbereich can use it when the
        /// label width changes later.
        /// </summary>
        private int _x;
        private int _y;
        protected SignalStatus HauptsignalStatus;
        protected SignalStatus VorsignalStatus;
        /// <summary>
        /// When set, Redraw shows the label in white on red instead of red on transparent.
        /// </summary>
        private bool _stellen_gesperrt = false;

        /// <summary>
        /// Subclasses return false to keep the label hidden; it is still positioned and still
        /// updated.
        /// </summary>
        protected virtual bool LabelZeigen { get { return true; } }

        #region init

        /// <summary>
        /// Creates no canvas shapes; the image, label and click area are assigned only by the
        /// canvas constructor.
        /// </summary>
        public AbstractSignal(Record record) : base(record) { }

        public AbstractSignal(View.Lupe.AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb)
        {
            this.Signal = new();
            this.Canvas.Children.Add(this.Signal);

            this._label = new()
            {
                Foreground = Brushes.Red,
            };
            // The click area is sized from the label's width, so it is rebuilt whenever the label
            // reports a new width for its text.
            this._label.WidthChange += this.RedrawKlickbereich;
            this.Canvas.Children.Add(this._label);

            this._klickBereich = new Polygon
            {
                Fill = Brushes.Transparent,
                Cursor = Cursors.Hand,
            };
            this.Canvas.Children.Add(this._klickBereich);
            // Z-index 100 keeps the transparent polygon above the image and label, so it receives
            // the mouse events.
            Panel.SetZIndex(this._klickBereich, 100);
        }

        /// <summary>
        /// Must be called exactly once, from a subclass constructor, because each call also
        /// attaches another pair of click handlers. Width and Height come from the loaded bitmap,
        /// and the rotation pivots around the image centre.
        /// </summary>
        protected void LoadImage(string dateiname)
        {
            var bs = Tool.ImageLoader.LoadImage(dateiname);
            this.Signal.Source = bs;
            this.Signal.Width = bs.Width;
            this.Signal.Height = bs.Height;

            this.Signal.RenderTransformOrigin = new Point(0.5, 0.5);
            this.Signal.RenderTransform = new RotateTransform(this.Rotation);

            if (this.LeftClickCallback is not null)
                this._klickBereich.MouseLeftButtonUp += (s, e) => this.LeftClickCallback.Invoke(this, s, e);
            if (this.RightClickCallback is not null)
                this._klickBereich.MouseRightButtonUp += (s, e) => this.RightClickCallback.Invoke(this, s, e);
        }

        #endregion

        #region redraw

        public override void Redraw()
        {
            this._x = this.Record.GetNumberValue("X", 0) * View.Lupe.AbstractLupe.RasterSize;
            this._y = this.Record.GetNumberValue("Y", 0) * View.Lupe.AbstractLupe.RasterSize;

            Canvas.SetLeft(this.Signal, this._x);
            // The image sits 5 pixels above the grid line given by Y.
            Canvas.SetTop(this.Signal, this._y - 5);

            this._label.Value = this.Record.GetTextValue("Name", "Neu");
            // At rotation 0 the label is anchored 5 pixels left of the image; the click-area code
            // treats its text as running leftward from X. At other rotations it starts 5 pixels
            // right of the image.
            if (this.Rotation == 0)
            {
                this._label.X = this._x - 5;
                this._label.Y = this._y - 7;
                this._label.Float = TextFloat.Right;
            }
            else
            {
                this._label.X = this._x + (int)this.Signal.Width + 5;
                this._label.Y = this._y - 7;
                this._label.Float = TextFloat.Left;
            }
            this._label.Background = this._stellen_gesperrt ? Brushes.Red : Brushes.Transparent;
            this._label.Foreground = this._stellen_gesperrt ? Brushes.White : Brushes.Red;
            this._label.Visibility = this.LabelZeigen ? Visibility.Visible : Visibility.Hidden;

            // Redraw calls this last, so the selection outline is reapplied after every redraw.
            this.RedrawAusgewaehlt();
        }

        /// <summary>
        /// An unselected element gets no outline, a route selection gets green, and any other
        /// selection state gets blue, each 2 pixels wide.
        /// </summary>
        private void RedrawAusgewaehlt()
        {
            this._klickBereich.StrokeThickness = 2;
            switch (this.Auswahl)
            {
                case AuswahlStatus.Nicht:
                    this._klickBereich.Stroke = Brushes.Transparent;
                    break;
                case AuswahlStatus.Fahrstrasse:
                    this._klickBereich.Stroke = Brushes.Green;
                    break;
                default:
                    this._klickBereich.Stroke = Brushes.Blue;
                    break;
            }
        }

        /// <summary>
        /// Resets the outline to transparent, so a selection colour stays hidden until the next
        /// Redraw. At rotation 0 with label X 65, label width 20 and image width 10, the area runs
        /// from 40 to 87 horizontally and from label Y minus 4 to label Y plus 18 vertically.
        /// </summary>
        private void RedrawKlickbereich(double width)
        {
            this._klickBereich.Stroke = Brushes.Transparent;
            if (this.Rotation == 0)
            {
                this._klickBereich.Points = [
                    new(this._label.X - width - 5, this._label.Y - 4),
                    new(this._label.X + this.Signal.Width + 7 + 5, this._label.Y - 4),
                    new(this._label.X + this.Signal.Width + 7 + 5, this._label.Y + 14 + 4),
                    new(this._label.X - width - 5, this._label.Y + 14 + 4),
                ];
            }
            else
            {
                this._klickBereich.Points = [
                    new(this._x - 5, this._label.Y - 4),
                    new(this._label.X + width + 5, this._label.Y - 4),
                    new(this._label.X + width + 5, this._label.Y + 14 + 4),
                    new(this._x - 5, this._label.Y + 14 + 4),
                ];
            }
        }

        #endregion

        #region remove

        public override void Remove()
        {
            this.Canvas.Children.Remove(this.Signal);
            this.Canvas.Children.Remove(this._label);
            this.Canvas.Children.Remove(this._klickBereich);
        }

        #endregion

        #region element

        /// <summary>
        /// Both states are stored before the Redraw call, which lets the subclass override pick the
        /// matching picture.
        /// </summary>
        public void SetSignalbild(SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus)
        {
            this.HauptsignalStatus = hauptsignalStatus;
            this.VorsignalStatus = vorsignalStatus;
            this.Redraw();
        }

        public override StackPanel? ShowEditForm(Record record)
        {
            var p = base.ShowEditForm(record)!;
            Tool.FormFieldBuilder.AddComboxBoxBereich(p, record, this.EditFormChanged);
            Tool.FormFieldBuilder.AddTextBox(p, record, "Name", "Name", this.EditFormChanged);

            return p;
        }

        public void SetStellenGesperrt(bool gesperrt)
        {
            this._stellen_gesperrt = gesperrt;
            this.Redraw();
        }

        /// <summary>
        /// If both Bereich and Name are set, the result is the area record's Nummer followed by
        /// Name, for example "12" and "A" give "12A". If the area record is not found, the null
        /// prefix adds nothing and only Name is returned. If either field is empty, the result is
        /// Typ#Id when requested, otherwise an empty string.
        /// </summary>
        public override async Task<string> GetElementName(bool useIdWhenEmpty = false)
        {
            if (this.Record.GetTextValue("Bereich", "") != "" && this.Record.GetTextValue("Name", "") != "")
            {
                Record? rec = await Database.LoadRecord("Bereich", this.Record.GetTextValue("Bereich", ""));

                return rec?.GetTextValue("Nummer", "") + this.Record.GetTextValue("Name", "");
            }
            if (useIdWhenEmpty)
                return this.Record.Typ + "#" + this.Record.Id;
            return "";
        }

        #endregion

        #region UZ

        public virtual bool KannHauptsignal() => false;
        public virtual bool HatVorsignal() => false;
        public virtual bool KannVorsignal() => false;
        public virtual bool KannSperrsignal() => false;

        public override async Task<ContextMenu> GetBedienenContextMenü()
        {
            // HaGT is always present. R appears only for non-Sperrsignal types that can act as a
            // shunting signal. D-Weg appears only when the signal can act as a main signal. Andere
            // is always present.
            ContextMenu contextMenu = await base.GetBedienenContextMenü();

            contextMenu.Items.Add(GetContextMenüItem("HaGT"));

            if (this.KannSperrsignal() && this is not SperrSignal)
                contextMenu.Items.Add(GetContextMenüItem("R", _ => EingabebereichValues.GetInstance().SetSignal(this, null, AuswahlStatus.Rangierstrasse)));
            if (this.KannHauptsignal())
            {
                var tmp = new List<MenuItemModel>();

                // The D-Weg records are looked up by the element name. That name is empty when
                // Bereich or Name is missing.
                List<Record> dwege = FeldElementeManager.GetInstance().GetDWege(await this.GetElementName());
                foreach (Record dweg in dwege)
                {
                    // Compares against the first record in the list. The first D-Weg passes a null
                    // name to SetSignal; every later one passes its own Name.
                    var isFirst = dweg == dwege.First();

                    tmp.Add(new(
                        dweg.GetTextValue("Name", ""),
                        _ => EingabebereichValues.GetInstance().SetSignal(_, isFirst ? null : dweg.GetTextValue("Name", ""), null)
                    ));
                }

                contextMenu.Items.Add(GetSubContextMenü("D-Weg", tmp));
            }

            contextMenu.Items.Add(GetSubContextMenü("Andere", [
                    new("SS"),
                    new("SE")
                ]));

            return contextMenu;
        }

        /// <summary>
        /// Because the method is async void, callers cannot wait for the sends. The lines go out
        /// only after the name lookups finish. Missing picture values default to 0, and the SS line
        /// sends 1 if Gesperrt is set, otherwise 0.
        /// </summary>
        public override async void SendZustand(ReceiverCollection receiver, Record aktuellerZustand)
        {
            var hauptsignalZustand = FeldElementeManager.GetInstance().GetFeldelementZustand(await this.GetElementName()).GetNumberValue("HauptSignalbild",0);
            var vorsignalZustand = FeldElementeManager.GetInstance().GetFeldelementZustand(await this.GetElementName()).GetNumberValue("VorSignalbild",0);

            receiver.Send($"SIGBILD {await this.GetElementName()} {hauptsignalZustand} {vorsignalZustand}");
            receiver.Send("SS " + await this.GetElementName() + " " + (FeldElementeManager.GetInstance().GetFeldelementZustand(await this.GetElementName()).GetBoolValue("Gesperrt", false) ? "1":"0"));
        }

        #endregion
    }
}
