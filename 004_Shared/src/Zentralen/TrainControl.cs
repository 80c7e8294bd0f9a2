/*
 * Holds one IZentrale reference, assigned through SetZentrale after parameterless construction.
 */
namespace Shared.Zentralen
{
    public class TrainControl
    {
        private IZentrale _zentrale;

        public TrainControl()
        {
        }

        public void SetZentrale(IZentrale zentrale)
        {
            _zentrale = zentrale;
        }


    }
}
