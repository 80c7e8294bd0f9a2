/*
 * Pairs a camera's moniker string with a name shown in lists.
 */
namespace Betriebswerk.Views.Lager
{
    public class CameraItem
    {
        public string MonikerString { get; set; }
        public string DisplayName { get; set; }

        public override string ToString() => DisplayName;
    }
}
