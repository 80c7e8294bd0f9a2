using System.Windows;
using System.Windows.Controls;

namespace Shared
{
    /// <summary>
    /// A record edit window with a TabControl named "Tabs": the selected tab is kept in
    /// record["Tab"], so a window reopened on the same record shows the same tab.
    /// </summary>
    public class EditWindow : FormWindow
    {
        public EditWindow(Window owner) : base(owner)
        {
            Loaded += (_, _) =>
            {
                if (FindName("Tabs") is not TabControl tabs || record == null) return;
                tabs.SelectedIndex = Math.Min(record.GetNumberValue("Tab", 0), tabs.Items.Count - 1);
                tabs.SelectionChanged += (s, e) =>
                {
                    if (e.OriginalSource == tabs) record["Tab"] = tabs.SelectedIndex.ToString();
                };
            };
        }

        protected virtual async Task Save()
        {
            await Database.Database.SaveRecord(record);
        }
    }
}
