using AForge.Video.DirectShow;
using Betriebswerk.Views.Einstellungen;
using Shared.Settings;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Betriebswerk.Views.Lager
{
    /// <summary>
    /// Settings module "Lager": the camera of Erfassen, the label printer that PrintService hands
    /// each label to, and the addresses of the EAN lookup services.
    /// </summary>
    public class LagerModule : AbstractModule, IModuleSettings<LagerModule>
    {
        /// <summary>
        /// The DirectShow moniker of the chosen camera.
        /// </summary>
        public string Settings_Camera = "Camera";

        /// <summary>
        /// The label generator program the print queue starts, and the printer name it is given. These
        /// keys are constants, so PrintService and the EAN providers read them without the settings tab.
        /// </summary>
        public const string Settings_Etikettengenerator = "Etikettengenerator";
        public const string Settings_Etikettendrucker = "Etikettendrucker";

        /// <summary>
        /// Address of each EAN lookup service; "{ean}" in it is replaced by the EAN, else the EAN is
        /// appended.
        /// </summary>
        public const string Settings_EANSeyfried = "EANSeyfried";
        public const string Settings_EANElriwa = "EANElriwa";
        public const string Settings_EANSearch = "EANSearch";

        private static LagerModule _lager;

        public static LagerModule GetInstance()
        {
            return _lager ??= new LagerModule();
        }

        public override string GetModuleName()
        {
            return "Lager";
        }

        public override string GetModuleTitle()
        {
            return "Lager";
        }

        public void AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
        {
            var kamera = new ComboBox
            {
                ItemsSource = new FilterInfoCollection(FilterCategory.VideoInputDevice).Cast<FilterInfo>()
                    .Select(f => new CameraItem { MonikerString = f.MonikerString, DisplayName = f.Name }).ToList(),
                SelectedValuePath = nameof(CameraItem.MonikerString)
            };
            kamera.SetBinding(Selector.SelectedValueProperty, FormHelper.GetInstance().GetBindingProperty(Settings_Camera));
            FormHelper.GetInstance().CreateGridItem(stackPanel, "Kamera:", kamera);

            FormHelper.GetInstance().AddFilePathField(stackPanel, "Etikettengenerator:", Settings_Etikettengenerator, "exe");
            FormHelper.GetInstance().AddTextField(stackPanel, "Etikettendrucker:", Settings_Etikettendrucker);

            FormHelper.GetInstance().AddTextField(stackPanel, "EAN-Abfrage Seyfried:", Settings_EANSeyfried);
            FormHelper.GetInstance().AddTextField(stackPanel, "EAN-Abfrage Elriwa:", Settings_EANElriwa);
            FormHelper.GetInstance().AddTextField(stackPanel, "EAN-Abfrage EAN-Search:", Settings_EANSearch);
        }
    }
}
