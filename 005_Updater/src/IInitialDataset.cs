using Shared.Database;

namespace Updater;

/// <summary>
/// Predefined records of one record type, imported after each database migration. Implementations
/// live in a namespace under Updater.Datasets; records need fixed ids.
/// </summary>
public interface IInitialDataset
{
    List<Record> GetDataset();

    string GetRecordType();
}
