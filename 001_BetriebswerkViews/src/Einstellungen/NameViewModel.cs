using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen;

/// <summary>
/// One row of a lookup list whose records hold only a Name (HerstellerModell, Fahrzeughalter,
/// Inhaltstyp).
/// </summary>
public class NameViewModel : AbstractViewModel
{
    public NameViewModel(Record record) : base(record)
    {
    }

    public string Name
    {
        get => GetPropertyText(nameof(Name));
        set => SetProperty(value);
    }
}
