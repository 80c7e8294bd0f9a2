using Shared.Views.ApplicationLoader;

namespace Updater.Upgrades;

/// <summary>
/// A database migration to one suite version. Implementations are named after that version,
/// e.g. v1_2_0 for 1.2.0, and work on the database of the namespace being migrated.
/// </summary>
public interface IUpgrade
{
    Task Upgrade(IApplicationLogger logger);
}
