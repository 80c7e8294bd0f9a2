/*
 * Holds one keyed value of a Record, with a type tag taken from the string constants and, for
 * relations, the name of the target record type. Each constructor picks the tag from its
 * argument's type. Setting Value raises PropertyChanged, and LazyCell listens to that to drop its
 * cached related record.
 */
using System.ComponentModel;

namespace Shared.Database;

public class Cell : INotifyPropertyChanged
{
    public const string Text = "Text";
    public const string Number = "Number";
    public const string Boolean = "Boolean";
    public const string DateTime = "DateTime";
    public const string Relation = "Relation";
    private object _value;

    public object Value
    {
        get => _value;
        set
        {
            _value = value;
            OnPropertyChanged("Value");
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        // The handler is copied first, so a subscriber removed between the null check and the call
        // cannot cause a null invocation.
        PropertyChangedEventHandler? handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }

    public string Key { get; set; }
    public string Type { get; set; }
    public string Target { get; set; }

    public Cell()
    {
    }

    public Cell(string key, string value)
    {
        Value = value;
        Key = key;
        Type = Text;
    }

    public Cell(string key, int value)
    {
        // The number is stored as text, so 42 becomes "42". GetTextValue returns only string
        // values, and GetNumberValue parses that text.
        Value = value.ToString();
        Key = key;
        Type = Number;
    }

    public Cell(string key, bool value)
    {
        Value = value;
        Key = key;
        Type = Boolean;
    }

    public Cell(string key, Record value)
    {
        // Value keeps the Record object itself, while Record.SetValue(string, Record) stores only
        // the related Id.
        Value = value;
        Key = key;
        Type = Relation;
        Target = value.Typ;
    }

    public Cell(string key, string value, string target)
    {
        Value = value;
        Key = key;
        Target = target;
        Type = Relation;
    }

    public Cell(string key, string type, object value, string target)
    {
        Value = value;
        Key = key;
        Target = target;
        Type = type;
    }
}
