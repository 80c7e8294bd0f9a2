using Shared;

namespace Betriebswerk.Views.Einstellungen
{
    /// <summary>
    /// Base of the Betriebswerk settings modules (tabs of the settings window). It keeps its own
    /// instance field, apart from AbstractBaseModule's, which holds the BetriebswerkModule.
    /// </summary>
    public abstract class AbstractModule : IModule
    {
        protected static AbstractModule _instance;

        public abstract string GetModuleName();

        public abstract string GetModuleTitle();
    }
}
