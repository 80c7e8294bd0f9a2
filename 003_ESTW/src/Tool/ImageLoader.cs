/*
 * Loads an image embedded as a manifest resource in the executing assembly, found by the end of
 * its resource name. It returns the image as a frozen bitmap.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ESTW.Tool
{
    public class ImageLoader
    {

        public static ImageSource LoadImage(string dateiname)
        {
            var asm = Assembly.GetExecutingAssembly();
            // The match is a case-insensitive suffix match. The first resource ending in, say,
            // "signal.png" is taken, even if several names match.
            var resourceName = asm.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(dateiname, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
            {
                Debug.WriteLine("Resource " + dateiname + " nicht gefunden.");
            }


            var stream = asm.GetManifestResourceStream(resourceName);

            var img = new BitmapImage();
            img.BeginInit();
            img.StreamSource = stream;
            // OnLoad reads and decodes the whole stream during EndInit. Freeze then makes the
            // image usable from other threads.
            img.CacheOption = BitmapCacheOption.OnLoad;
            img.EndInit();
            img.Freeze(); // optional
            return img;
        }
    }
}
