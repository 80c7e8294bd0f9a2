/*
 * Wraps one work-step record and exposes its Name field as text for binding.
 */
using Shared.Database;
using Shared.Views;

namespace Betriebswerk.Views.Einstellungen;

public class ArbeitsschritteViewModel : AbstractViewModel
{
    public ArbeitsschritteViewModel(Record record) : base(record)
    {
    }
    
    public string Name
    {
        get => GetPropertyText(nameof(Name));
        set => SetProperty(value);
    }
}
