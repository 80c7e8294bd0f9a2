namespace Shared.Form
{
    using Shared.Forms;
    using System.Windows.Controls;

    public class DataItem
    {
        /// <summary>
        /// Id im ComboBox
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Item für ComboBox
        /// </summary>
        public string DisplayValue { get; set; }

        /// <summary>
        /// Pairs a combo box id with its shown text; both may be null.
        /// </summary>
        public DataItem(string id, string displayValue)
        {
            Id = id;
            DisplayValue = displayValue;
        }
    }
}
