/*
 * Empty driving template declared on DrivingInterface, with no members of its own.
 */
namespace Betriebswerk.Templates.Driving
{
    public class ViessmannStopfexpressStopfen : DrivingInterface
    {
    }
}
