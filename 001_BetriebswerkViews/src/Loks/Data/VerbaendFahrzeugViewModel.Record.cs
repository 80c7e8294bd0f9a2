using Shared.Database;


namespace Betriebswerk.Views.Loks.Data;


public partial class VerbaendFahrzeugViewModel
{
    /// <summary>
    /// One vehicle of a formation: the row reads address and name from the Lok record.
    /// </summary>
    public VerbaendFahrzeugViewModel(Record lok) : base(lok)
    {
        _lok = lok;
    }
}
