/*
 * Exposes a Zugverband record's Name for the Verbaende grid through the base view model.
 */
using Shared.Views;


namespace Betriebswerk.Views.Loks.Data;


public class VerbaendeViewModel(Shared.Database.Record record) : AbstractViewModel(record)
{
    public string Name
    {
        get => GetPropertyText();
        set => SetProperty(value);
    }
}
