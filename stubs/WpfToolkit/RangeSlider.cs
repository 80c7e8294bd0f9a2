// Stand-in for Xceed.Wpf.Toolkit.RangeSlider (the Extended WPF Toolkit is not served here): a small
// working range slider of two thumbs, one slider each, with the members Probefahrt uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// This is built in code as a UserControl holding two Slider controls, whereas the toolkit's
    /// RangeSlider is a templated control with one track, so a template written for the toolkit's
    /// parts does not apply here.
    /// </summary>
    public class RangeSlider : UserControl
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(10.0, OnRangeChanged));
        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(nameof(LowerValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceLowerValue));
        public static readonly DependencyProperty HigherValueProperty = DependencyProperty.Register(nameof(HigherValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceHigherValue));
        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(nameof(TickFrequency), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(1.0));
        public static readonly DependencyProperty TickPlacementProperty = DependencyProperty.Register(nameof(TickPlacement), typeof(TickPlacement), typeof(RangeSlider),
            new FrameworkPropertyMetadata(TickPlacement.None));
        public static readonly DependencyProperty IsSnapToTickEnabledProperty = DependencyProperty.Register(nameof(IsSnapToTickEnabled), typeof(bool), typeof(RangeSlider),
            new FrameworkPropertyMetadata(false));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double LowerValue { get => (double)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public double HigherValue { get => (double)GetValue(HigherValueProperty); set => SetValue(HigherValueProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        public TickPlacement TickPlacement { get => (TickPlacement)GetValue(TickPlacementProperty); set => SetValue(TickPlacementProperty, value); }
        public bool IsSnapToTickEnabled { get => (bool)GetValue(IsSnapToTickEnabledProperty); set => SetValue(IsSnapToTickEnabledProperty, value); }

        public RangeSlider()
        {
            var panel = new StackPanel();
            panel.Children.Add(CreateThumb(LowerValueProperty, TickPlacementProperty));
            panel.Children.Add(CreateThumb(HigherValueProperty, null));
            Content = panel;
        }

        /// <summary>
        /// One slider per value, one above the other so each can be dragged; only the lower one draws the
        /// ticks.
        /// </summary>
        private Slider CreateThumb(DependencyProperty value, DependencyProperty ticks)
        {
            var slider = new Slider { VerticalAlignment = VerticalAlignment.Center };
            Bind(slider, RangeBase.MinimumProperty, MinimumProperty, BindingMode.OneWay);
            Bind(slider, RangeBase.MaximumProperty, MaximumProperty, BindingMode.OneWay);
            Bind(slider, Slider.TickFrequencyProperty, TickFrequencyProperty, BindingMode.OneWay);
            Bind(slider, Slider.IsSnapToTickEnabledProperty, IsSnapToTickEnabledProperty, BindingMode.OneWay);
            if (ticks != null)
            {
                Bind(slider, Slider.TickPlacementProperty, ticks, BindingMode.OneWay);
            }
            Bind(slider, RangeBase.ValueProperty, value, BindingMode.TwoWay);
            return slider;
        }

        private void Bind(Slider slider, DependencyProperty target, DependencyProperty source, BindingMode mode)
        {
            slider.SetBinding(target, new Binding(source.Name) { Source = this, Mode = mode });
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(LowerValueProperty);
            d.CoerceValue(HigherValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(e.Property == LowerValueProperty ? HigherValueProperty : LowerValueProperty);
        }

        /// <summary>
        /// The lower value stays between Minimum and the higher value.
        /// </summary>
        private static object CoerceLowerValue(DependencyObject d, object value)
        {
            var slider = (RangeSlider)d;
            return Math.Max(slider.Minimum, Math.Min((double)value, Math.Min(slider.HigherValue, slider.Maximum)));
        }

        /// <summary>
        /// The higher value stays between the lower value and Maximum.
        /// </summary>
        private static object CoerceHigherValue(DependencyObject d, object value)
        {
            var slider = (RangeSlider)d;
            return Math.Min(slider.Maximum, Math.Max((double)value, Math.Max(slider.LowerValue, slider.Minimum)));
        }
    }
}
