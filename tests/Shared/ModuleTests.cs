using Shared;
using Shared.Database.Driver;
using Xunit;

namespace Tests.Shared
{
    [Collection("Database")]
    public class ModuleTests
    {
        [Fact]
        public void SetupDialogFindsTheDatabaseSetupAndTheDrivers()
        {
            // SetupDialog: IModuleSetup classes under "Shared", created back from their short names.
            var setups = ModuleHelper.GetModules(typeof(IModuleSetup).FullName, "Shared");
            Assert.Equal(new[] { "Views.Setup.DatabaseSetup" }, setups);
            Assert.IsAssignableFrom<IModuleSetup>(Activator.CreateInstance(ModuleHelper.GetModuleInstance("Shared", setups[0])));
            Assert.Empty(ModuleHelper.GetModules(typeof(IModuleSetup).FullName, "Shared.Database"));

            // The driver dropdown of the database setup, and the driver the chosen name gives.
            var drivers = ModuleHelper.GetModules(typeof(IDatabaseDriver).FullName, Helper.Namespace);
            Assert.Contains("Filesystem.Filesystem", drivers);
            Assert.IsType<global::Shared.Database.Driver.Filesystem.Filesystem>(Helper.GetDriverInstance(drivers[0]));
            Assert.Null(ModuleHelper.GetModuleInstance("Shared", "Fehlt"));
        }
    }
}
