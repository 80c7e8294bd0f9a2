/*
 * Shows a Lok record's Id as Adresse and its Name for a vehicles grid.
 */
using Shared.Database;
using Shared.Views;


namespace Betriebswerk.Views.Loks.Data;


public partial class VerbaendFahrzeugViewModel : AbstractViewModel
{
    private Record _lok;

    public string Adresse => _lok.Id;

    public string Name => _lok.GetTextValue("Name");
}
