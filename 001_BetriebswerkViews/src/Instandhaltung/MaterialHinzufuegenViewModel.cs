/*
 * Binds one item record for the picker grid. Lagerort and Beschreibung are read from and written
 * to the record. Gegenstand and Menge are plain properties that the record does not store.
 */
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Instandhaltung;

public class MaterialHinzufuegenViewModel : AbstractViewModel
{
    public MaterialHinzufuegenViewModel(Record record) : base(record)
    {
    }

    /// <summary>
    /// Returns the wrapped record's Id, so it does not change when properties are set.
    /// </summary>
    public string EinlagerungId => Record.Id;
    
    public string Lagerort
    {
        get => GetPropertyText(nameof(Lagerort));
        set => SetProperty(value);
    }

    public string Beschreibung
    {
        get => GetPropertyText(nameof(Beschreibung));
        set => SetProperty(value);
    }
    
    public Record Gegenstand { get; set; }
    
    public int Menge { get; set; }
}
