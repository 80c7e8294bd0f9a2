using System.Windows.Controls;
using System.Windows.Media;
using Shared.Settings;

namespace Shared
{
    /// <summary>
    /// Module singleton base of the programs (Betriebswerk, DBAdmin, ESTW). Its settings form holds
    /// the suite-wide keys, which SettingsStore writes to section General (Dev, LaengenMassstab).
    /// </summary>
    public abstract class AbstractBaseModule : IModule
    {
        protected static AbstractBaseModule _instance;

        public string Settings_Dev = "Dev";
        public string Settings_Debug = "Debug";
        public string Settings_LaengenMassstab = "LaengenMassstab";

        public static AbstractBaseModule GetInstance()
        {
            return _instance;
        }

        public virtual string GetModuleName()
        {
            return GetType().Name;
        }

        public virtual string GetModuleTitle()
        {
            return "Allgemein";
        }

        public void AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
        {
            FormHelper.GetInstance().AddCheckBoxField(stackPanel, "Entwicklermodus:", Settings_Dev);
            FormHelper.GetInstance().AddCheckBoxField(stackPanel, "Debug-Ausgaben:", Settings_Debug);
            FormHelper.GetInstance().AddDropdownField(stackPanel, "Längenmaßstab 1:", Settings_LaengenMassstab,
                GetMassstaebe().Select(m => m.ToString()).ToList());
        }

        /// <summary>
        /// The usual model railway scales as their length ratio (1:x).
        /// </summary>
        public static DoubleCollection GetMassstaebe()
        {
            return new DoubleCollection { 76, 87, 120, 160, 220, 400 };
        }
    }
}
