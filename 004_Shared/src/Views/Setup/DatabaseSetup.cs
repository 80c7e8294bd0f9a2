using System.Windows;
using System.Windows.Controls;
using Shared.Database.Driver;
using Shared.Settings;

namespace Shared.Views.Setup
{
    /// <summary>
    /// The database part of the first-run setup: the driver (DatabaseDriver), the driver's own
    /// fields (e.g. DatabasePath) and the instance, chosen or created with ChooseInstance.
    /// </summary>
    public class DatabaseSetup : IModuleSetup
    {
        public string GetModuleName()
        {
            return "Database";
        }

        public string GetModuleTitle()
        {
            return "Datenbank";
        }

        public void AddSetupForm(ISettingsManager manager, StackPanel stackPanel)
        {
            stackPanel.Children.Add(new Label { Content = GetModuleTitle(), FontWeight = FontWeights.Bold });

            List<string> drivers = ModuleHelper.GetModules(typeof(IDatabaseDriver).FullName, Helper.Namespace);
            ComboBox driver = FormHelper.GetInstance().AddDropdownField(stackPanel, "Datenbank-Treiber:", "DatabaseDriver", drivers);
            var driverPanel = new StackPanel();
            stackPanel.Children.Add(driverPanel);
            void ShowDriverForm()
            {
                driverPanel.Children.Clear();
                Helper.GetDriverInstance(driver.SelectedValue as string)?.AddSettingsForm(manager, driverPanel);
            }
            driver.SelectionChanged += (_, _) => ShowDriverForm();
            ShowDriverForm();

            // ChooseInstance writes "Instance" and calls manager.InitModules, which rebuilds this form. It
            // lists the instances of the chosen driver, so it opens only once a driver is chosen.
            var instance = new TextBox { IsReadOnly = true };
            instance.SetBinding(TextBox.TextProperty, FormHelper.GetInstance().GetBindingProperty("Instance"));
            FormHelper.GetInstance().AddUIElementWithCallbackButton(stackPanel, "Instanz:", instance, "Auswählen ...",
                _ => { if (Helper.GetDriverInstance() != null) ChooseInstance.Show(manager); });
        }
    }
}
