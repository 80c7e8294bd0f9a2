/*
 * Supplies the module's lazily created singleton and its fixed module name, and passes the
 * explicit settings-form interface call on to the base class.
 */
using System.Windows.Controls;
using Shared;
using Shared.Settings;


namespace Betriebswerk
{
    public class BetriebswerkModule : AbstractBaseModule, IModuleSettingsBase
    {
        /// <summary>
        /// The first call creates the module in the inherited _instance field; later calls cast and
        /// return that same object.
        /// </summary>
        public static new BetriebswerkModule GetInstance()
        {
            if (_instance == null)
            {
                _instance = new BetriebswerkModule();
            }
            return (BetriebswerkModule)_instance;
        }


        public override string GetModuleName()
        {
            return "General_Betriebswerk";
        }


        void IModuleSettingsBase.AddSettingsForm(ISettingsManager manager, StackPanel stackPanel)
        {
            base.AddSettingsForm(manager, stackPanel);
        }
    }
}
