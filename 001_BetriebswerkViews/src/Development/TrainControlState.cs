/*
 * Lists the six phases that TrainController moves between while driving toward a speed or a stop
 * point.
 */
namespace Betriebswerk.Views.Development
{
    public enum TrainControlState
    {
        Idle = 0,
        Accelerating = 1,
        Cruising = 2,
        Approaching = 3,
        BrakingToStop = 4,
        Stopped = 5
    }
}
