/*
 * Wraps one order record as a display row, exposing its Lok, short description, status and
 * timestamps as text. Lok is read straight from the wrapped record under the key Lok; the other
 * properties go through GetPropertyText, with the property name as the key.
 */
using Shared.Views;

namespace Betriebswerk.Views.Instandhaltung;

using Shared;
using Shared.Database;

public class InstandhaltungAuftraegeViewModel : AbstractViewModel
{
    public InstandhaltungAuftraegeViewModel(Record record) : base(record)
    {
        auftrag = record;
    }

    public string Lok
    {
        get => auftrag.GetTextValue("Lok");
        set => SetProperty(value);
    }

    public string KurzBeschreibung
    {
        get => GetPropertyText(nameof(KurzBeschreibung));
        set => SetProperty(value);
    }

    public string Status
    {
        get => GetPropertyText(nameof(Status));
        set => SetProperty(value);
    }

    public string Created
    {
        get => GetPropertyText(nameof(Created));
        set => SetProperty(value);
    }

    public string LastUpdate
    {
        get => GetPropertyText(nameof(LastUpdate));
        set => SetProperty(value);
    }

    private Record auftrag;
}
