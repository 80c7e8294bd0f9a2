/*
 * Shows sensor states as rectangles named "Status" plus the sensor name, filled red when occupied,
 * yellow otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Shared.Form
{
    /// <summary>
    /// Interaction logic for SensorStatusControl.xaml
    /// </summary>
    public partial class SensorStatusControl : UserControl
    {
        public SensorStatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An unknown name gives null from FindName, so setting Fill then throws.
        /// </summary>
        public void SetSensorStatus(string name, bool belegt)
        {
            ((Rectangle)FindName("Status" + name)).Fill = belegt ? Brushes.Red : Brushes.Yellow;
        }
    }
}
