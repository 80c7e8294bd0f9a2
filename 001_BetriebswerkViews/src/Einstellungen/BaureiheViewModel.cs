using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen;

/// <summary>
/// One class ("Baureihe") row. HerstellerModell holds the Id of a HerstellerModell record; the
/// grid shows that record's Name.
/// </summary>
public class BaureiheViewModel : AbstractViewModel
{
    public BaureiheViewModel(Record record) : base(record)
    {
    }

    public string Name
    {
        get => GetPropertyText(nameof(Name));
        set => SetProperty(value);
    }

    public string HerstellerModellName
    {
        get
        {
            string id = Record.GetTextValue("HerstellerModell", "");
            if (id == "") return "";
            // Loaded off the UI thread's context, as LazyCell loads a relation.
            Record hersteller = Task.Run(() => Database.LoadRecord("HerstellerModell", id, true)).GetAwaiter().GetResult();
            return hersteller?.GetTextValue("Name", "") ?? "";
        }
    }
}
