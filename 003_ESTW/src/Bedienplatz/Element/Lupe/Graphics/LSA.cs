/*
 * Draws a small yellow post symbol from three shapes on a rotatable canvas. A horizontal foot runs
 * from x 2 to 10 at y 0, and a mast rises from its centre at x 6 to y 8. A black-filled 12×12 box
 * starts at the mast's end. Setting Rotation turns the whole group about the foot's centre.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Element.Lupe.Graphics {
	public class LSA : UserControl {
		private readonly Rectangle _rect;
		private readonly Line _mast;
		private readonly Line _fuss;
		private readonly Canvas _container;

		private readonly RotateTransform _rotateTransform;

		private int _rotation;

		public LSA() {

			_container = new Canvas();
			Content = _container;

			// Pivot (6,0) is the mast's base, so rotating keeps the foot centre fixed in place.
			_rotateTransform = new RotateTransform(0, 6, 0);
			_container.RenderTransform = _rotateTransform;

			_fuss = new Line {
				Stroke = Brushes.Yellow,
				StrokeThickness = 2,
				X1 = 2,
				X2 = 10,
				Y1 = 0,
				Y2 = 0
			};
			_container.Children.Add(_fuss);
			RenderOptions.SetEdgeMode(_fuss, EdgeMode.Aliased);
			Panel.SetZIndex(_fuss, 50);

			_mast = new Line {
				Stroke = Brushes.Yellow,
				StrokeThickness = 2,
				X1 = 6,
				X2 = 6,
				Y1 = _fuss.Y1,
				Y2 = _fuss.Y1 + 8
			};
			_container.Children.Add(_mast);
			RenderOptions.SetEdgeMode(_mast, EdgeMode.Aliased);
			Panel.SetZIndex(_mast, 50);

			_rect = new Rectangle {
				Width = 12,
				Height = 12,
				Stroke = Brushes.Yellow,
				StrokeThickness = 1,
				Fill = Brushes.Black
			};
			_container.Children.Add(_rect);
			RenderOptions.SetEdgeMode(_rect, EdgeMode.Aliased);
			Panel.SetZIndex(_rect, 50);

			// Positions the box directly below the mast: top at 8, spanning x 0 to 12 so it is
			// centred on the mast line at x 6.
			Canvas.SetTop(_rect, _mast.Y2);
			Canvas.SetLeft(_rect, 0);
		}
		private void Rotate() {
			_rotateTransform!.Angle = _rotation;
		}

		/// <summary>
		/// Any integer angle in degrees is accepted and applied at once; there is no range check
		/// here.
		/// </summary>
		public int Rotation {
			get => _rotation;
			set {
				_rotation = value;
				Rotate();
			}
		}


	}
}
