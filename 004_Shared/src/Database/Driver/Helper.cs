using Shared.Settings;

namespace Shared.Database.Driver
{
    /// <summary>
    /// Driver registry: a driver is named by its type name under Shared.Database.Driver
    /// (e.g. "Filesystem.Filesystem"), by default the "DatabaseDriver" setting.
    /// </summary>
    public static class Helper
    {
        public const string Namespace = "Shared.Database.Driver";

        public static IDatabaseDriver GetDriverInstance(string driverName = null)
        {
            driverName ??= IniParser.GetString("DatabaseDriver");
            if (string.IsNullOrEmpty(driverName)) return null;
            Type type = ModuleHelper.GetModuleInstance(Namespace, driverName);
            return type == null ? null : (IDatabaseDriver)Activator.CreateInstance(type);
        }
    }
}
