using System.IO;
using System.Windows.Media.Imaging;

namespace WpfModBox.Common
{
    public class BitmapHelper
    {
        /// <summary>
        /// Loads the whole image and closes the file, so its folder can be deleted afterwards.
        /// </summary>
        public static BitmapImage FileToBitmapImage(string path)
        {
            BitmapImage image = new BitmapImage();
            using (FileStream stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
