/*
 * Wraps a Lok record for the Loks grid, exposing its Name and LastUpdate fields as text and its Id
 * as the numeric Adresse.
 */
using Shared.Views;


namespace Betriebswerk.Views.Loks.Data;


public class LoksViewModel(Shared.Database.Record record) : AbstractViewModel(record)
{
    public string Name
    {
        get => GetPropertyText();
        set => SetProperty(value);
    }

    public int Adresse
    {
        // The address is the record Id.
        get => GetPropertyNumber("Id");
        set => SetProperty(value);
    }

    public string LastUpdate
    {
        get => GetPropertyText();
        set => SetProperty(value);
    }
}
