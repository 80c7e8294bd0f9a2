/*
 * Draws a signal-like track element as a 16-pixel black square holding a yellow arrow, covered by
 * a transparent polygon that takes the clicks. The element exposes itself through SignalInterface
 * as capable of a main signal only. Redraw derives all positions from the record's raster X/Y. It
 * outlines the square in green while the element is selected for a route.
 */
using ESTW.Bedienplatz.Element.Lupe.Graphics;
using ESTW.Bedienplatz.Element.Lupe.Signal;
using ESTW.Bedienplatz.Element.Status;
using ESTW.Bedienplatz.View.Lupe;
using ESTW.Tool;
using Shared.Database;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Element.Lupe.Misc {
	public class Zentralblock : AbstractLupeElement, SignalInterface {
		private readonly Pfeil _spitzeA;
		private readonly Polygon _hintergrund;
		private readonly Polygon _klickBereich;

		private bool ErlaubnisAbgegeben = true;

		public Zentralblock(AbstractLupe lupe, Canvas canvas, Record record, ElementLeftClickCallback? lcb = null, ElementRightClickCallback? rcb = null) : base(lupe, canvas, record, lcb, rcb) {
			_spitzeA = new Pfeil();
			Canvas.Children.Add(_spitzeA);
			// Stacking order is background 50, arrow 100, click area 200, so the click polygon
			// lies on top and receives the mouse events.
			Canvas.SetZIndex(_spitzeA, 100);
			RenderOptions.SetEdgeMode(_spitzeA, EdgeMode.Aliased);
			// A Transparent fill still takes part in WPF hit testing, so the invisible polygon
			// catches clicks over the whole square.
			_klickBereich = new Polygon() {
				Fill = Brushes.Transparent,
				SnapsToDevicePixels = true,
				StrokeStartLineCap = PenLineCap.Square,
				StrokeEndLineCap = PenLineCap.Square,
				StrokeLineJoin = PenLineJoin.Miter,
				Stroke = Brushes.Transparent,
				StrokeThickness = 2
			};
			Canvas.Children.Add(_klickBereich);
			Canvas.SetZIndex(_klickBereich, 200);
			_hintergrund = new Polygon() {
				Fill = Brushes.Black,
			};
			Canvas.Children.Add(_hintergrund);
			Canvas.SetZIndex(_hintergrund, 50);

			if (LeftClickCallback != null) {
				_klickBereich.MouseLeftButtonUp += (s, e) => LeftClickCallback(this, s, e);
			}

			if (RightClickCallback != null) {
				_klickBereich.MouseRightButtonUp += (s, e) => RightClickCallback(this, s, e);
			}

		}

		public override void Redraw() {
			// Raster coordinates are scaled to pixels, and y is raised by 3; the square then spans
			// 4 pixels left and up to 12 right and down from this point.
			int xCoordinate = Record.GetNumberValue("X") * AbstractLupe.RasterSize;
			int yCoordinate = Record.GetNumberValue("Y") * AbstractLupe.RasterSize - 3;

			_spitzeA.Fill = Brushes.Yellow;
			_spitzeA.Background = Brushes.Black;

			_klickBereich.Points = new PointCollection {
				new Point(xCoordinate - 4, yCoordinate - 4),
				new Point(xCoordinate + 12, yCoordinate - 4),
				new Point(xCoordinate + 12, yCoordinate + 12),
				new Point(xCoordinate - 4, yCoordinate + 12)
			};

			// The background reuses the click polygon's points, so both always cover the same
			// square.
			_hintergrund.Points = _klickBereich.Points;

			_klickBereich.Stroke = Auswahl == AuswahlStatus.Fahrstrasse ? Brushes.Green : Brushes.Transparent;

			// When set, the arrow is placed at (x+8, y+6) and turned 180° about its own origin.
			// This flips the left-pointing triangle so it points right, with its tip at x+8 and
			// its body spanning x+2 to x+8 and y to y+6.
			if (ErlaubnisAbgegeben) {
				Canvas.SetLeft(_spitzeA, xCoordinate + 8);
				Canvas.SetTop(_spitzeA, yCoordinate + 6);
				_spitzeA.RotateTo(180);
			} else {
				Canvas.SetLeft(_spitzeA, xCoordinate);
				Canvas.SetTop(_spitzeA, yCoordinate);
			}
		}

		public override async Task<string> GetElementName(bool useIdWhenEmpty = false) {
			// Falls back to the record Id when the record has no Name.
			return Record.GetTextValue("Name", Record.Id);
		}

		/// <summary>
		/// Takes all three shapes off the canvas so none of them stays behind after the element is
		/// removed.
		/// </summary>
		public override void Remove() {
			Canvas?.Children.Remove(_spitzeA);
			Canvas?.Children.Remove(_klickBereich);
			Canvas?.Children.Remove(_hintergrund);
		}

		public override StackPanel ShowEditForm(Record record) {
			StackPanel settings = base.ShowEditForm(record);
			// Adds a Name field on top of the base form; edits go through EditFormChanged.
			FormFieldBuilder.AddTextBox(settings, record, "Name", "Name", EditFormChanged);
			return settings;
		}

		public virtual bool KannHauptsignal() {
			return true;
		}

		public bool HatVorsignal() {
			return false;
		}

		public bool KannVorsignal() {
			return false;
		}

		public bool KannSperrsignal() {
			return false;
		}

		public void SetSignalbild(SignalStatus hauptsignalStatus, SignalStatus vorsignalStatus) {
		}

		public void SetStellenGesperrt(bool gesperrt) {
		}
	}
}
