using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen;

/// <summary>
/// One vehicle group: its name and the address range Start..Ende its vehicles take.
/// </summary>
public class GruppenViewModel : AbstractViewModel
{
    public GruppenViewModel(Record record) : base(record)
    {
    }

    public string Name
    {
        get => GetPropertyText(nameof(Name));
        set => SetProperty(value);
    }

    public int Start
    {
        get => GetPropertyNumber(nameof(Start));
        set => SetProperty(value);
    }

    public int Ende
    {
        get => GetPropertyNumber(nameof(Ende));
        set => SetProperty(value);
    }
}
