/*
 * Gives static access to one IDatabaseDriver for the whole program. Initialize picks the driver
 * from the "DatabaseDriver" setting and must run before any other call, because _driver stays null
 * until then. Saving serializes a record's cells as an indented JSON array, keyed by type and id.
 * Loading parses that JSON back into a Record, and relation cells become LazyCells that load their
 * target on first access. Bulk loads can filter the parsed records, then sort them by a text or
 * numeric key.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Shared.Database.Driver;
using Shared.Settings;
using Shared.Views.ApplicationLoader;

namespace Shared.Database;

public class Database : IOnStartupInitializationComponent
{
    /// <summary>
    /// This driver is shared by every static method and replaced only by Initialize.
    /// </summary>
    private static IDatabaseDriver _driver;
    /// <summary>
    /// Allows one holder at a time around id assignment. A semaphore is used instead of lock
    /// because the guarded section awaits the driver.
    /// </summary>
    private static readonly SemaphoreSlim _newIdLock = new SemaphoreSlim(1, 1);
    public static readonly string ASC = "ASC";
    public static readonly string DESC = "DESC";
    public const string Numeric = "Numeric";
    public const string Text = "Text";
    
    public async Task Initialize(IApplicationLogger logger)
    {
        // Re-initializing first shuts down the previous driver before replacing it.
        if (_driver != null)
        {
            await _driver.Shutdown(logger);
        }
        _driver = Helper.GetDriverInstance(IniParser.GetString("DatabaseDriver"));
        await _driver.Init(logger);
    }

    public async Task Shutdown(IApplicationLogger logger)
    {
        await _driver.Shutdown(logger);
    }

    // Prüft, ob ein Datensatz vorhanden ist
    public static async Task<bool> RecordExists(string typ, string recordId)
    {
        return await _driver.RecordExists(typ, recordId);
    }

    // Schreibeine Datensatz
    private static async Task WriteRecord(string typ, string recordId, Cell[] values)
    {
        // The Key, Type, Target and Value properties of each cell go into the JSON. The constants
        // and the event do not.
        var json = JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true });
        await _driver.WriteRecord(typ, recordId, json);
    }

    // Liefert eine neue ID für einen Typ
    private static async Task<string> GetNewId(Record record)
    {
        var prefix = "";
        if (!string.IsNullOrEmpty(record.ParentId))
        {
            // A child record's id carries its parent's id as a prefix. With ParentId "7" and next
            // id "12" the result is "7_12", which Record's constructor splits back at the first
            // '_'.
            prefix = record.ParentId + "_";
        }
        return prefix + (await _driver.GetNextId(record.Typ));
    }
    
    // Speichert einen Datensatz
    public static async Task SaveRecord(Record record)
    {
        // An empty Id marks a record that was never saved and needs an id first.
        if (record.Id == "")
        {
            await _newIdLock.WaitAsync();
            try
            {
                // The check is repeated after taking the semaphore, because another call saving
                // the same record may have set the id while this one waited.
                if (record.Id == "")
                {
                    record.Id = await GetNewId(record);
                }
            }
            finally
            {
                _newIdLock.Release();
            }
        }
        Console.WriteLine("SaveRecord: " + record.Typ + " " + record.Id);
        // Values is copied to an array before serializing.
        await WriteRecord(record.Typ, record.Id, record.Values.ToArray());
    }
   
    // Löscht einen Datensatz
    public static async Task DeleteRecord(Record record)
    {
        // A record without an id was never written, so there is nothing to delete.
        if (record.Id != "")
        {
            await _driver.DeleteRecord(record.Typ, record.Id);
        }
    }
    
    // Löscht einen Datensatz
    public static async Task<bool> DeleteRecord(string typ, string recordId)
    {
        return await _driver.DeleteRecord(typ, recordId);
    }

    // Liefert alle vorhandenen Datentypen
    public static async Task<List<string>> GetTypes()
    {
        return await _driver.GetTypes();
    }

    // Liefert einen Datensatz aus als String (ser. JSON)
    public static async Task<string> LoadRawRecord(string typ, string recordId)
    {
        return await _driver.GetRecord(typ, recordId);
    }
        
    // Speichert einen Datensatz als String (ser. JSON)
    public static async Task<bool> SaveRawRecord(string typ, string recordId, string content)
    {
        return await _driver.WriteRecord(typ, recordId, content);
    }
    
    // Liefert alle Datensatzen eines Typs
    public static async Task<Dictionary<string, string>> LoadRawRecords(string typ)
    {
        // An empty parent asks the driver for the records of the type without a parent
        // restriction.
        return await _driver.LoadRecords(typ, "");
    }

    // Dekodiert aus einem JSON einen Datensatz
    private static Record ParseRecord(string typ, string recordId, string recordContent)
    {
        // The Record constructor derives ParentId from the id before any cells are added.
        var record = new Record(typ, recordId);
        try
        {
            // Value is an object, so it deserializes as a JsonElement, and each branch below turns
            // it into a string or int before storing.
            var values = JsonSerializer.Deserialize<List<Cell>>(recordContent, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value.Type == Cell.Relation)
                    {
                        // A relation's Value becomes the related id as a string, or stays null.
                        // LazyCell loads the related record only when LazyValue is first read.
                        record.Values.Add(new LazyCell
                        {
                            Target = value.Target,
                            Value = value.Value?.ToString(),
                            Key = value.Key,
                            Type = Cell.Relation
                        });
                    }
                    else
                    {
                        // "12" becomes a Number cell holding "12". An unparseable number such as
                        // "abc" falls to the last branch and comes back typed Text.
                        if(value.Type == Cell.Number && int.TryParse(value.Value.ToString(), out int val)){
                            record.Values.Add(new Cell(value.Key, val));
                        } else if(value.Type == Cell.Boolean) {
                            // Kept as text like Record.SetValue writes it, so GetBoolValue parses "True" and "true".
                            record.Values.Add(new Cell { Key = value.Key, Value = value.Value.ToString(), Type = Cell.Boolean });
                        } else {
                            // DateTime and Text cells both end up here, so reloaded DateTime cells
                            // carry the Text type while keeping their string.
                            record.Values.Add(new Cell(value.Key, value.Value.ToString()));
                        }
                    }
                }
            }
        }
        catch (Exception) {}
        // When parsing throws, for example on empty content or a null Value, the catch keeps the
        // cells added so far and the record is returned with them, possibly with none.
        return record;
    }

    // Lädt einen Datensatz
    public static async Task<Record> LoadRecord(string typ, string recordId, bool nullWhenNotFound = false)
    {
        var content = await _driver.GetRecord(typ, recordId);
        if (nullWhenNotFound)
        {
            // The null return happens only when the caller asks for it. Otherwise missing content
            // yields an empty record with the requested id.
            if (content == null || content == "")
            {
                return null;
            }
        }
        return ParseRecord(typ, recordId, content ?? "");
    }

    // Sortiert ein Dictionary zu einem Sort und Order auf Basis von Text
    private static Dictionary<string, Record> ReturnSortedText(Dictionary<string, Record> records, string sort = null, string order = null)
    {
        // Only the exact value "ASC" sorts ascending, and null or anything else sorts descending.
        // The result is re-keyed by position ("0", "1", …), so record ids are no longer the keys
        // and must be read from each Record.
        return (order == ASC ? records.OrderBy(r => r.Value.GetTextValue(sort)).ToList() : records.OrderByDescending(r => r.Value.GetTextValue(sort)).ToList())
            .Select((record, index) => new { Index = index.ToString(), record.Value })
            .ToDictionary(x => x.Index, x => x.Value);
    }

    // Sortiert ein Dictionary zu einem Sort und Order auf Basis von Zahlen
    private static Dictionary<string, Record> ReturnSortedNumeric(Dictionary<string, Record> records, string sort = null, string order = null)
    {
        // Missing or non-numeric values count as 0 here, and "9" sorts before "10", whereas the
        // text sort compares strings.
        return (order == ASC ? records.OrderBy(r => r.Value.GetNumberValue(sort)).ToList() : records.OrderByDescending(r => r.Value.GetNumberValue(sort)).ToList())
            .Select((record, index) => new { Index = index.ToString(), record.Value })
            .ToDictionary(x => x.Index, x => x.Value);
    }

    // Sortiert ein Dictionary zu einem Sort und Order
    public static Dictionary<string, Record> ReturnSorted(Dictionary<string, Record> records, string sort = null, string order = null, string sortType = null)
    {
        // A null or unknown sortType returns the input dictionary unchanged, still keyed by record
        // id.
        return sortType switch
        {
            Text => ReturnSortedText(records, sort, order),
            Numeric => ReturnSortedNumeric(records, sort, order),
            _ => records
        };
    }
    
    // Lädt alle vorhanden Datensätze
    public static async Task<Dictionary<string, Record>> LoadRecords(string typ, Func<Record, bool> filter = null, string sort = null, string order = null, string sorttype = null)
    {
        var recordsReturn = new Dictionary<string, Record>();
        var recordItems = await _driver.LoadRecords(typ, "");
        foreach (var recordId in recordItems.Keys)
        {
            var record = ParseRecord(typ, recordId, recordItems[recordId]);
            // The filter sees fully parsed records and runs before sorting.
            if (filter == null || filter(record))
            {
                recordsReturn[recordId] = record;
            }
        }
        return ReturnSorted(recordsReturn, sort, order, sorttype);
    }

    // Lädt Datensetzte eines Parent
    public static async Task<Dictionary<string, Record>> LoadRecordsForParent(string typ, string parent = "", string sort = null, string order = null, string sortType = null)
    {
        var recordsReturn = new Dictionary<string, Record>();
        // The driver restricts the records to the given parent.
        var records = await _driver.LoadRecords(typ, parent);
        foreach (var recordId in records.Keys)
        {
            recordsReturn[recordId] = ParseRecord(typ, recordId, records[recordId]);
        }
        return ReturnSorted(recordsReturn, sort, order, sortType);
    }

    public static Version ParseSimple(string input)
    {
        // The input "v1.2.3+abc" is parsed as 1.2.3. Every leading 'v' and everything from the
        // first '+' on are dropped, and Version.Parse throws on anything left that is not a
        // version.
        return Version.Parse(input.TrimStart('v').Split('+')[0]);
    }

    /// <summary>
    /// Null for an instance that holds no version yet (a new one holds its name until the Updater
    /// sets a version; a folder without instance file holds none).
    /// </summary>
    public static async Task<Version> GetVersion()
    {
        // The trimming is the same as in ParseSimple, but TryParse turns a null or unparseable
        // driver value into null instead of throwing.
        return Version.TryParse((await _driver.GetVersion())?.TrimStart('v').Split('+')[0], out Version version) ? version : null;
    }

    public static async Task SetVersion(Version version)
    {
        // Version.ToString writes only the components that are set, so 1.2.3 is stored as "1.2.3".
        await _driver.SetVersion(version.ToString());
    }

    public static async Task CreateBackup(Version version)
    {
        await _driver.CreateBackup(version.ToString());
    }

    public static async Task RestoreBackup(Version currentVersion, Version oldVersion)
    {
        await _driver.RestoreBackup(currentVersion.ToString(), oldVersion.ToString());
    }

}
