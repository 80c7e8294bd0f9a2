using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen;

/// <summary>
/// One function type for the function-key mapping: Name is the key the decoders use,
/// Beschreibung the label shown, Hinweis a note.
/// </summary>
public class FunktionenViewModel : AbstractViewModel
{
    public FunktionenViewModel(Record record) : base(record)
    {
    }

    public string Name
    {
        get => GetPropertyText(nameof(Name));
        set => SetProperty(value);
    }

    public string Beschreibung
    {
        get => GetPropertyText(nameof(Beschreibung));
        set => SetProperty(value);
    }

    public string Hinweis
    {
        get => GetPropertyText(nameof(Hinweis));
        set => SetProperty(value);
    }
}
