namespace Betriebswerk
{
    public partial class App : Shared.BaseApplication
    {
    }
}
