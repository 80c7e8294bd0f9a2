/*
 * Holds a typed record: Typ, an Id, a ParentId taken from the Id or set directly, and a list of
 * Cells found by key through a linear scan where the first match wins. Typed SetValue overloads
 * update that first cell in place or append a new one, while getters read a cell's string value
 * and parse it. Most members lock _valuesLock around the list. Changes to existing keys raise
 * "Item[...]" notifications for bindings to the indexer.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Shared.Database;

public class Record : INotifyPropertyChanged
{
    public string Typ;
    public string Id = "";
    public string ParentId = "";
    public List<Cell> Values {get; set;} = new();
    private readonly object _valuesLock = new();

    public Record() {}
    public Record(string typ) {
        Typ = typ;
    }

    public Record(string typ, string id, IEnumerable<Cell> values = null)
    {
        Typ = typ;
        Id = id;
        // The id "7_12" gives ParentId "7". An id without '_', or one starting with it, keeps
        // ParentId "".
        if (id.IndexOf('_') > 0)
        {
            ParentId = id.Substring(0, id.IndexOf('_'));
        }
        if (values != null)
        {
            lock (_valuesLock)
            {
                Values = new List<Cell>(values);
            }
        }
    }

    public Record SetValues(Record record)
    {
        lock (_valuesLock)
        {
            // Each cell is copied into a new plain Cell and appended even when its key already
            // exists, so lookups then find the older cell first. Copies of LazyCells lose lazy
            // loading.
            record.Values.ForEach(v =>
            {
                Values.Add(new Cell(v.Key, v.Type, v.Value, v.Target));
            });
        }
        return this;
    }
    
    public Record AddValue(Cell cell)
    {
        lock (_valuesLock)
        {
            Values.Add(cell);
        }
        return this;
    }

    public string GetTextValue(string key, string defaultValue = "")
    {
        lock (_valuesLock)
        {
            // The key "Id" returns the record id instead of a cell, which lets sorting use it.
            if (key == "Id")
                return Id;
            foreach (var cell in Values)
            {
                if (cell.Key == key)
                {
                    // Only string values count. A cell holding a bool object or a Record reads as
                    // "", not as the default.
                    return cell.Value is string rS ? rS : "";
                }
            }

            return defaultValue;
        }
    }

    public int GetNumberValue(string key, int defaultValue = 0)
    {
        // For "Id" the record id itself is parsed: "42" gives 42, while "7_12" fails both parses
        // and returns the default.
        if (key == "Id" && int.TryParse(GetTextValue(key), out var num))
            return num;
        if (int.TryParse(GetTextValue(key), out num))
        {
            return num;
        }
        return defaultValue;
    }

    public bool GetBoolValue(string key, bool defaultValue = false)
    {
        // bool.TryParse ignores case, so "True" and "true" parse, but "1" gives the default.
        if (bool.TryParse(GetTextValue(key), out var result))
        {
            return result;
        }
        return defaultValue;
    }

    public Record GetRelationValue(string key)
    {
        foreach (Cell cell in Values)
        {
            if (cell.Key == key)
            {
                // Only the first cell with the key is checked. It resolves only if it is a
                // LazyCell, as ParseRecord creates, so relations set through SetValue return null
                // until the record is reloaded.
                if (cell.Value != null && cell.Target != null && cell.Type == Cell.Relation && cell is LazyCell lazyCell)
                {
                    return lazyCell.LazyValue;
                }
                break;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Each SetValue overload raises item notifications only when it updates an existing cell.
    /// Appending a new cell raises none.
    /// </summary>
    public Record SetValue(string key, bool value)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    // Bools are stored as "True"/"False" text, which ParseRecord keeps on reload.
                    cell.Value = value.ToString();
                    cell.Type = Cell.Boolean;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value.ToString(), Type = Cell.Boolean });
        }
        return this;
    }
    
    public Record SetValue(string key, string value)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    cell.Value = value;
                    cell.Type = Cell.Text;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value, Type = Cell.Text });
        }
        return this;
    }
    
    public Record SetValue(string key, int value)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    cell.Value = value.ToString();
                    cell.Type = Cell.Number;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value.ToString(), Type = Cell.Number });
        }
        return this;
    }
    
    public Record SetValue(string key, System.DateTime value)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    // The timestamp is stored as fixed-format text. ParseRecord brings it back as
                    // a Text cell.
                    cell.Value = value.ToString("yyyy-MM-dd HH:mm:ss");
                    cell.Type = Cell.DateTime;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value.ToString("yyyy-MM-dd HH:mm:ss"), Type = Cell.DateTime });
        }
        return this;
    }
    
    public Record SetValue(string key, object value, string target)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    // The object is stored as given. GetTextValue sees it only when it is a
                    // string.
                    cell.Value = value;
                    cell.Target = target;
                    cell.Type = Cell.Relation;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value, Type = Cell.Relation, Target = target });
        }
        return this;
    }
    
    public Record SetValue(Cell cell)
    {
        lock (_valuesLock)
        {
            foreach (Cell mycell in Values)
            {
                if (mycell.Key == cell.Key)
                {
                    mycell.Type = cell.Type;
                    mycell.Target = cell.Target;
                    mycell.Key = cell.Key;
                    mycell.Value = cell.Value;
                    OnItemChanged(cell.Key);
                    return this;
                }
            }
            // A new Cell is appended, so later changes to the passed cell do not reach this
            // record.
            Values.Add(new Cell { Key = cell.Key, Value = cell.Value, Type = cell.Type, Target = cell.Target });
        }
        return this;
    }
    
    public Record SetValue(string key, Record value)
    {
        lock (_valuesLock)
        {
            foreach (Cell cell in Values)
            {
                if (cell.Key == key)
                {
                    // Only the related record's Id and Typ are stored. Passing null clears both
                    // but keeps a Relation cell.
                    cell.Value = value != null ? value.Id : null;
                    cell.Target = value != null ? value.Typ : null;
                    cell.Type = Cell.Relation;
                    OnItemChanged(key);
                    return this;
                }
            }
            Values.Add(new Cell { Key = key, Value = value != null ? value.Id : null, Target = value != null ? value.Typ : null, Type = Cell.Relation });
        }
        return this;
    }
    
    public Record RemoveValue(string key)
    {
        lock (_valuesLock)
        {
            // Only the first cell with the key is removed, and no notification is raised.
            for (int j = 0; j < Values.Count; j++)
            {
                if (Values[j].Key == key)
                {
                    Values.RemoveAt(j);
                    return this;
                }
            }
        }
        return this;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }

    private void OnItemChanged(string key)
    {
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            // Raises both the per-key name and "Item[]", which covers bindings to a specific index
            // and to the indexer as a whole.
            handler(this, new PropertyChangedEventArgs("Item[" + key + "]"));
            handler(this, new PropertyChangedEventArgs("Item[]"));
        }
    }

    public string this[string key]
    {
        get => GetTextValue(key);
        set
        {
            // For an existing key, SetValue has already raised these notifications, so they fire
            // twice. For a new key, only this line raises them.
            SetValue(key, value);
            OnItemChanged(key);
        }
    }
}
