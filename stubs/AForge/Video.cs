// Stand-in for AForge.Video (not served by NuGet here): the frame event of a video source.
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        /// <summary>
        /// Valid only during the event: the source disposes the frame afterwards.
        /// </summary>
        public Bitmap Frame { get; }
    }
}
