// Stand-in for AForge.Video.DirectShow (not served by NuGet here): no DirectShow device is opened. The one camera it
// lists, "Testbild-Kamera", draws its frames itself (a moving bar, the frame number and the time) on a thread.
using System.Collections;
using System.Drawing;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }

        public string Name { get; }
        public string MonikerString { get; }
    }

    /// <summary>
    /// The devices of a category: for video inputs the drawing test camera.
    /// </summary>
    public class FilterInfoCollection : ReadOnlyCollectionBase
    {
        public const string TestbildMoniker = "@device:stub:testbild";

        /// <summary>
        /// Only the drawing test camera is listed, and only for the video input category, whereas
        /// AForge lists the DirectShow devices installed in any category.
        /// </summary>
        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
                InnerList.Add(new FilterInfo("Testbild-Kamera", TestbildMoniker));
        }

        public FilterInfo this[int index] => (FilterInfo)InnerList[index];
    }

    public class VideoCapabilities
    {
        internal VideoCapabilities(Size frameSize, int averageFrameRate)
        {
            FrameSize = frameSize;
            AverageFrameRate = averageFrameRate;
        }

        public Size FrameSize { get; }
        public int AverageFrameRate { get; }
    }

    public class VideoCaptureDevice
    {
        private Thread _thread;
        private volatile bool _stop;

        public VideoCaptureDevice(string deviceMoniker)
        {
            Source = deviceMoniker;
            // The test camera has fixed formats and any other moniker has none, which makes Start
            // throw, whereas AForge reads the formats from the device.
            VideoCapabilities = deviceMoniker == FilterInfoCollection.TestbildMoniker
                ? [new VideoCapabilities(new Size(640, 480), 15), new VideoCapabilities(new Size(1280, 720), 10)]
                : [];
        }

        public event NewFrameEventHandler NewFrame;

        public string Source { get; }
        public VideoCapabilities[] VideoCapabilities { get; }
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => _thread != null && _thread.IsAlive;

        public void Start()
        {
            if (IsRunning) return;
            if (VideoCapabilities.Length == 0)
                throw new ArgumentException("Kamera nicht gefunden: " + Source);
            _stop = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "Testbild-Kamera" };
            _thread.Start();
        }

        public void SignalToStop() => _stop = true;

        public void WaitForStop()
        {
            _thread?.Join();
            _thread = null;
        }

        private void Run()
        {
            var format = VideoResolution ?? VideoCapabilities[0];
            int width = format.FrameSize.Width, height = format.FrameSize.Height;
            using var font = new Font(FontFamily.GenericSansSerif, height / 16f);
            for (long frameNo = 0; !_stop; frameNo++)
            {
                using (var frame = new Bitmap(width, height))
                {
                    using (var g = Graphics.FromImage(frame))
                    {
                        g.Clear(Color.DimGray);
                        g.FillRectangle(Brushes.Orange, frameNo * 8 % width, 0, width / 10, height);
                        g.DrawString($"Testbild {frameNo}\n{DateTime.Now:HH:mm:ss.fff}", font, Brushes.White, 10, 10);
                    }
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(1000 / Math.Max(1, format.AverageFrameRate));
            }
        }
    }
}
