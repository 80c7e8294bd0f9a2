/*
 * Shows a single line of text on a Canvas and anchors it at an X/Y point according to its Float
 * setting. Each property setter copies colours, size and text into the inner TextBlock. Placement
 * is computed only in the TextBlock's SizeChanged handler, once the rendered width is known. That
 * handler also reports the new width to an optional callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ESTW.Bedienplatz.Element.Lupe.Graphics {
	public class Text : UserControl {
		private readonly Canvas _container;
		private readonly TextBlock _textBlock;

		private SolidColorBrush _foreground = Brushes.Yellow;
		private SolidColorBrush _background = Brushes.Black;
		private int _fontsize = 14;
		private string _value = "?";
		private TextFloat _float = TextFloat.Left;
		private int _x = 0;
		private int _y = 0;
		private Action<double>? _widthChange = null;


		public SolidColorBrush Foreground {
			get => _foreground;
			set {
				_foreground = value;
				// Redraw copies only colours, size and text into the TextBlock; position is
				// handled separately when the block's size changes.
				this.Redraw();
			}
		}

		public SolidColorBrush Background {
			get => _background;
			set {
				_background = value;
				this.Redraw();
			}
		}

		public int Fontsize {
			get => _fontsize;
			set {
				_fontsize = value;
				this.Redraw();
			}
		}

		public string Value {
			get => _value;
			set {
				_value = value;
				this.Redraw();
			}
		}

		public TextFloat Float {
			get => _float;
			set {
				_float = value;
				this.Redraw();
			}
		}

		public int X {
			get => _x;
			set {
				_x = value;
				this.Redraw();
			}
		}

		public int Y {
			get => _y;
			set {
				_y = value;
				this.Redraw();
			}
		}

		public Action<double>? WidthChange {
			get => _widthChange;
			set { _widthChange = value; }
		}

		public Text() {
			_container = new Canvas();
			Content = _container;

			_textBlock = new TextBlock() {
				FontFamily = App.FontFamily,
				Margin = new Thickness(0, 0, 0, 0),
			};
			_textBlock.SizeChanged += CallBackResize;
			_container.Children.Add(_textBlock);
			this.Redraw();
		}

		/// <summary>
		/// Uses the rendered width to anchor the text. Example with X=100 and width 40: Left gives
		/// left edge 100, Center gives 80, Right gives 60. The Canvas attached properties are set
		/// on this control, so its parent must be a Canvas for them to take effect.
		/// </summary>
		private void CallBackResize(object sender, RoutedEventArgs e) {
			if (sender != _textBlock) return;
			Canvas.SetLeft(this, _x);
			Canvas.SetTop(this, _y);
			switch (_float) {
				case TextFloat.Center:
					Canvas.SetLeft(this, _x - _textBlock.ActualWidth / 2);
					break;
				case TextFloat.Right:
					Canvas.SetLeft(this, _x - _textBlock.ActualWidth);
					break;
				default:
					Canvas.SetLeft(this, _x);
					break;
			}

			// Called after positioning, so a listener can lay out other elements next to the text
			// using its current width.
			_widthChange?.Invoke(_textBlock.ActualWidth);
		}

		private void Redraw() {
			_textBlock.Foreground = this.Foreground;
			_textBlock.Background = this.Background;
			_textBlock.FontSize = this.Fontsize;
			_textBlock.Text = this.Value;
		}

	}
}
