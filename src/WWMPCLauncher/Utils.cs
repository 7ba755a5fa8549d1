/*
 * Turns image bytes into a frozen BitmapImage that can be used across threads.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace WWMPCLauncher
{
    public static class Utils
    {
        public static BitmapImage ConvertByteArrayToBitmapImage(byte[] data)
        {
            var image = new BitmapImage();

            using (var stream = new MemoryStream(data))
            {
                image.BeginInit();
                // OnLoad makes EndInit decode the whole stream now, so disposing the MemoryStream
                // afterwards keeps the image.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }

            image.Freeze();
            return image;
        }
    }
}
