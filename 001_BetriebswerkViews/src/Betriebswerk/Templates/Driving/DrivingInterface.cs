namespace Betriebswerk.Templates.Driving
{
    /// <summary>
    /// A driving template for a special vehicle; the templates have no members yet.
    /// </summary>
    public interface DrivingInterface
    {
    }
}
