using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ESTW.Bedienplatz.View.Eingabebereich.Bedienplatz
{
    /// <summary>
    /// Button with fixed size, font and colours whose enabled look is set directly through
    /// Disabled.
    /// </summary>
    public class NoHoverButton : Button
    {
        /// <summary>
        /// Setter / getter for the enable state.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return !this.IsEnabled;
            }
            // Disabled is the inverse of IsEnabled; the colours are chosen from the resulting
            // IsEnabled, so true gives dark grey on light grey.
            set
            {
                this.IsEnabled = !value;
                if (this.IsEnabled)
                {
                    this.Foreground = Brushes.Black;
                    this.Background = Brushes.Gainsboro;
                }
                else
                {
                    this.Foreground = Brushes.DarkGray;
                    this.Background = Brushes.LightGray;
                }
            }
        }

        public NoHoverButton()
        {
            // Applies the enabled colours at construction; without it the button would keep the
            // default brushes.
            this.Disabled = false;
            this.HorizontalAlignment = HorizontalAlignment.Center;
            this.VerticalAlignment = VerticalAlignment.Center;
            this.FontSize = 16;
            this.FontFamily = App.FontFamily;
            this.FontWeight = FontWeights.Bold;

            // Fixed 130 by 30 with a margin of 10, so one button takes 150 by 50 in layout.
            this.Width = 130;
            this.Height = 30;
            this.Margin = new Thickness(10);
            this.Template = BuildTemplate();

        }

        /// <summary>
        /// Removes the mouse hover fading in and out effect from the button.
        /// </summary>
        /// <returns>Generic / unchanged ControlTemplate</returns>
        private ControlTemplate BuildTemplate()
        {
            // [Source of the generic button control template](https://learn.microsoft.com/en-us/dotnet/desktop/wpf/controls/styles-templates-overview)

            // Create the ControlTemplate for the Button.
            ControlTemplate template = new ControlTemplate(typeof(Button));

            // Create a FrameworkElementFactory for the Border and specify
            // it as the root element for the tree.
            var borderFactory = new FrameworkElementFactory(typeof(Border));

            // Set the SnapsToDevicePixels property of the Border to true
            // to make sure the edges of the border snap to device pixels.
            borderFactory.SetValue(Border.SnapsToDevicePixelsProperty, true);

            // Define the Border bindings
            borderFactory.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            // Each binding uses TemplatedParent so the Border follows the button's own brush,
            // thickness and padding values.
            borderFactory.SetBinding(Border.BorderBrushProperty, new Binding("BorderBrush") { RelativeSource = RelativeSource.TemplatedParent });
            borderFactory.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness") { RelativeSource = RelativeSource.TemplatedParent });
            borderFactory.SetBinding(Border.PaddingProperty, new Binding("Padding") { RelativeSource = RelativeSource.TemplatedParent });

            // Create a FrameworkElementFactory for the ContentPresenter 
            // and define its properties.
            var contentPresenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            // Keeps underscore access keys in the content working.
            contentPresenterFactory.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
            contentPresenterFactory.SetValue(ContentPresenter.SnapsToDevicePixelsProperty, true);

            // Define the ContentPresenter bindings
            contentPresenterFactory.SetBinding(ContentPresenter.ContentProperty, new Binding("Content") { RelativeSource = RelativeSource.TemplatedParent });
            contentPresenterFactory.SetBinding(ContentPresenter.ContentTemplateProperty, new Binding("ContentTemplate") { RelativeSource = RelativeSource.TemplatedParent });
            contentPresenterFactory.SetBinding(ContentPresenter.ContentTemplateSelectorProperty, new Binding("ContentTemplateSelector") { RelativeSource = RelativeSource.TemplatedParent });
            // The presenter's own alignment is bound to the button's content alignment, which
            // places the content inside the border.
            contentPresenterFactory.SetBinding(ContentPresenter.HorizontalAlignmentProperty, new Binding("HorizontalContentAlignment") { RelativeSource = RelativeSource.TemplatedParent });
            contentPresenterFactory.SetBinding(ContentPresenter.VerticalAlignmentProperty, new Binding("VerticalContentAlignment") { RelativeSource = RelativeSource.TemplatedParent });

            // Append the content presenter to the border
            borderFactory.AppendChild(contentPresenterFactory);

            // Set the root element of the template to the border
            template.VisualTree = borderFactory;

            return template;
        }
    }
}
