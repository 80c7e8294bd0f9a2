/*
 * Declares the storage contract: text records addressed by a type name and record id, per-type id
 * counters, a version string, named instances, backups keyed by version, a settings form, and Init
 * and Shutdown calls that receive the startup logger. Data operations are asynchronous. The
 * Filesystem driver implements this contract with one file per record.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Database.Driver
{
    public interface IDatabaseDriver
    {
        Task<string> GetRecord(string typ, string recordId);

        Task<bool> RecordExists(string typ, string recordId);

        Task<bool> WriteRecord(string typ, string recordId, string content);

        Task<bool> DeleteRecord(string typ, string recordId);

        Task<Dictionary<string, string>> LoadRecords(string typ, string parent = "");

        Task<List<string>> GetTypes();

        Task<int> GetNextId(string typ);

        Task<bool> SetVersion(string version);

        Task<string> GetVersion();

        void AddSettingsForm(Shared.Settings.ISettingsManager manager, System.Windows.Controls.StackPanel stackPanel);

        Task<List<string>> GetInstances();
        Task<bool> AddInstances(string name);

        Task<bool> CreateBackup(string version);
        Task<bool> RestoreBackup(string currentVersion, string oldVersion);
        Task Init(Shared.Views.ApplicationLoader.IApplicationLogger logger);

        Task Shutdown(Shared.Views.ApplicationLoader.IApplicationLogger logger);
    }
}
