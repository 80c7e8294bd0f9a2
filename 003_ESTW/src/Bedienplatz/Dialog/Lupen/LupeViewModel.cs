/*
 * Wraps a database Record as a bindable view model, with Name and Kuerzel reading and writing the
 * record's text fields directly. Setters raise PropertyChanged only when the new text differs from
 * the stored one, and getRecord returns that same record so the edits can be saved.
 */
using System.ComponentModel;
using Shared.Database;

namespace ESTW.Bedienplatz.Dialog.Lupen;

public class LupeViewModel : INotifyPropertyChanged
{
    // Record mit allen Datenwerten
    private Record Record;

    // Konstruktor
    public LupeViewModel(Record record)
    {
        Record = record;
    }

    // ViewBindings für alle Werte
    
    public string Name
    {
        get => Record.GetTextValue("Name");
        set { if (Record.GetTextValue("Name") != value) { Record.SetValue("Name", value); OnPropertyChanged("Name"); }}
    }
    
    public string Kuerzel
    {
        get => Record.GetTextValue("Kuerzel");
        set { if (Record.GetTextValue("Kuerzel") != value) { Record.SetValue("Kuerzel", value); OnPropertyChanged("Kuerzel"); }}
    }
    

    // PropertyChanged Event
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public Record getRecord()
    {
       return Record; 
    }
}
