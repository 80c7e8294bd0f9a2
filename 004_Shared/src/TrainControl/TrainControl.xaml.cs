/*
 * Shows one unit of a train as a WPF user control whose labels and lamp rectangles are bound to
 * the given TrainUnit, so the view follows the unit through data binding. Direction labels go
 * through the Fahrtrichtung converter; headlamps and front lights use a white brush converter and
 * back lights a red one. Routed-event handlers flip the whole train's direction or ask the train
 * to split at a position derived from the unit's number and facing.
 */
using Shared.TrainControl.RollingStock;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Shared.TrainControl
{
    /// <summary>
    /// Interaktionslogik für TrainControl.xaml
    /// </summary>
    public partial class TrainControl : UserControl
    {
        /// <summary>
        /// The bindings read from DataContext, which is set to this same object once in the
        /// constructor, so assigning a different unit to this field later does not rebind the view.
        /// </summary>
        public TrainUnit TrainUnit;

        public TrainControl(TrainUnit trainUnit)
        {
            this.TrainUnit = trainUnit;
            // InitializeComponent must run before the SetBinding calls below, because it creates
            // the named elements such as Adresse and Headlamp_Left that they target.
            InitializeComponent();

            DataContext = TrainUnit;

            Adresse.SetBinding(ContentProperty, new Binding("Adresse") { Mode = BindingMode.TwoWay });
            Zugnummer.SetBinding(ContentProperty, new Binding("TrainNummer") { Mode = BindingMode.TwoWay });
            UnitNummer.SetBinding(ContentProperty, new Binding("UnitNummer") { Mode = BindingMode.TwoWay });
            // Vorwaerts shows the direction of the whole train the unit belongs to, while
            // OwnVorwaerts below shows the unit's own facing.
            Vorwaerts.SetBinding(ContentProperty, new Binding("Train.Vorwaerts") { Mode = BindingMode.OneWay, Converter = new Converter.Fahrtrichtung() });
            OwnVorwaerts.SetBinding(ContentProperty, new Binding("Vorwaerts") { Mode = BindingMode.OneWay, Converter = new Converter.Fahrtrichtung() });
            Kmh.SetBinding(ContentProperty, new Binding("Kmh") { Mode = BindingMode.TwoWay });
            Fahrstufe.SetBinding(ContentProperty, new Binding("Fahrstufe") { Mode = BindingMode.TwoWay });

            Headlamp_Left.SetBinding(Rectangle.FillProperty, new Binding("Headlamp_Left") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushWhite() });
            Headlamp_Right.SetBinding(Rectangle.FillProperty, new Binding("Headlamp_Right") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushWhite() });
            Frontlight_Left.SetBinding(Rectangle.FillProperty, new Binding("Frontlight_Left") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushWhite() });
            Frontlight_Right.SetBinding(Rectangle.FillProperty, new Binding("Frontlight_Right") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushWhite() });
            Backlight_Left.SetBinding(Rectangle.FillProperty, new Binding("Backlight_Left") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushRed() });
            Backlight_Right.SetBinding(Rectangle.FillProperty, new Binding("Backlight_Right") { Mode = BindingMode.TwoWay, Converter = new Converter.BoolToBrushRed() });
        }

        private void InverseDirection(object sender, RoutedEventArgs e)
        {
            this.TrainUnit.Train.Vorwaerts = !this.TrainUnit.Train.Vorwaerts;            
        }

        /// <summary>
        /// A forward-facing unit passes its own number as the split position; a backward-facing
        /// unit passes the number one lower. Unit 1 facing backward does nothing. Example: unit 3
        /// facing backward passes 2.
        /// </summary>
        private void SplitTrainLinks(object sender, RoutedEventArgs e)
        {
            if (TrainUnit.Vorwaerts)
            {
                TrainUnit.Train.TrenneNachPosition(TrainUnit.UnitNummer);
            }
            else if (TrainUnit.UnitNummer > 1)
            {
                TrainUnit.Train.TrenneNachPosition(this.TrainUnit.UnitNummer - 1);
            }
            
        }

        /// <summary>
        /// Mirror of SplitTrainLinks: forward units pass their number minus one (unit 1 does
        /// nothing), backward units pass their own number.
        /// </summary>
        private void SplitTrainRechts(object sender, RoutedEventArgs e)
        {
            if (TrainUnit.Vorwaerts && this.TrainUnit.UnitNummer > 1)
            {
                this.TrainUnit.Train.TrenneNachPosition(this.TrainUnit.UnitNummer - 1);
            }
            else if (!TrainUnit.Vorwaerts)
            {
                TrainUnit.Train.TrenneNachPosition(TrainUnit.UnitNummer);
            }
        }
    }

    /// <summary>
    /// Filled by TrainHelper.BerechneBeschleunigung and BerechneBremsweg: GesamtStreckeMm is the
    /// distance in millimetres, and FahrstufenDauer maps each speed step to the milliseconds spent
    /// on it.
    /// </summary>
    public class BeschleunigungsErgebnis
    {
        public int GesamtStreckeMm { get; set; }
        public Dictionary<int, int> FahrstufenDauer { get; set; } = new();
    }
}
