namespace Shared.Form
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class to hold input elements in a layer control with an according label
    /// </summary>
    public class GridItem
    {
        /// <summary>
        /// These are fields, so WPF bindings cannot target them.
        /// </summary>
        public Grid Grid;
        public UIElement Element;
        public Label Label;
    }
}
