/*
 * Two arrow glyphs for the track view. Pfeil is a white triangle pointing left, with its tip at
 * (0,3) and a 6-pixel base, drawn on a black frame. PfeilMitLinie places a Pfeil and adds a
 * 12-pixel shaft running right from the triangle's base. Both rotate about their top-left origin
 * and accept only quarter turns. Their Fill setters recolour all visible strokes at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ESTW.Bedienplatz.Element.Lupe.Graphics {
	public class Pfeil : UserControl {
		private readonly Polygon _triangle;
		private readonly Canvas _container;

		private readonly RotateTransform _rotateTransform;
		private readonly Rectangle _rahmen;

		private int _currentRotation;

		public Pfeil() {
			_container = new Canvas();
			Content = _container;

			_rotateTransform = new RotateTransform(0, 0, 0);
			_container.RenderTransform = _rotateTransform;

			_rahmen = new Rectangle() {
				Width = 10,
				Height = 12,
				Stroke = Brushes.Black,
				StrokeThickness = 4,
				Fill = Brushes.Black
			};

			// Shifted by -2 so the thick black frame, spanning x -2 to 8 and y -2 to 10, surrounds
			// the 6×6 triangle with a margin.
			Canvas.SetLeft(_rahmen, -2);
			Canvas.SetTop(_rahmen, -2);

			_triangle = new() {
				Stroke = Brushes.White,
				StrokeThickness = 2,
				Fill = Brushes.White,
				Points = new PointCollection {
					new Point(0, 3),
					new Point(6, 6),
					new Point(6, 0),
				}
			};

			_container.Children.Add(_rahmen);
			_container.Children.Add(_triangle);
		}

		public void RotateTo(int degrees) {
			// Only 0, 90, 180 and 270 are accepted; any other value, such as 45 or 360, is ignored
			// and the previous angle stays.
			if (degrees % 90 != 0 || degrees < 0 || degrees >= 360) {
				return;
			}
			_currentRotation = degrees;
			_rotateTransform.Angle = _currentRotation;
		}

		public Brush Fill {
			get => _triangle.Fill;
			// Outline and fill are kept in the same brush so the triangle looks solid in any
			// colour.
			set => _triangle.Fill = _triangle.Stroke = value;
		}

	}

	public class PfeilMitLinie : UserControl {
		private Pfeil? _spitze;
		private Line? _linie;
		private readonly Canvas _container;

		private readonly RotateTransform _rotateTransform;

		private int _currentRotation;

		public PfeilMitLinie() {
			_container = new Canvas();
			Content = _container;

			_rotateTransform = new RotateTransform(0, 0, 0);
			_container.RenderTransform = _rotateTransform;
			CreateTriangle();
			CreateLinie();
		}

		private void CreateTriangle() {
			_spitze = new Pfeil();
			_container.Children.Add(_spitze);
		}

		private void CreateLinie() {
			//line
			_linie = new Line();
			// Starts at the middle of the triangle's base (6,3) and runs 12 pixels right to
			// (18,3), forming the shaft behind the tip.
			_linie.X1 = 6;
			_linie.Y1 = 3;
			_linie.X2 = _linie.X1 + 12;
			_linie.Y2 = _linie.Y1;

			_linie.Stroke = Brushes.White;
			_linie.StrokeThickness = 2;
			_container.Children.Add(_linie);
		}

		public void RotateTo(int degrees) {
			if (degrees % 90 != 0 || degrees < 0 || degrees >= 360) {
				return;
			}
			_currentRotation = degrees;
			_rotateTransform.Angle = _currentRotation;
		}

		public Brush? Fill {
			get => _spitze!.Fill;
			// Tip and shaft always share the brush, so the arrow changes colour as one piece.
			set => _spitze!.Fill = _linie!.Stroke = value;
		}

	}
}
