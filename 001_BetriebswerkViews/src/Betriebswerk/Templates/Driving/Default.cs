/*
 * Empty driving template declared on DrivingInterface, adding no members of its own.
 */
namespace Betriebswerk.Templates.Driving
{
    public class Default : DrivingInterface
    {
    }
}
