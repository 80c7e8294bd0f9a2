namespace Shared.Settings
{
    /// <summary>
    /// Form.Helper for settings forms: every field is bound to "Settings[key]", the SettingsStore of
    /// the settings window or setup dialog, and so reads and writes the ini value of that key.
    /// </summary>
    public class FormHelper : Shared.Form.Helper
    {
        private static FormHelper _instance;

        public static new FormHelper GetInstance()
        {
            return _instance ??= new FormHelper();
        }

        public override string GetBindingProperty(string bindingProperty)
        {
            return $"Settings[{bindingProperty}]";
        }
    }
}
