using System.IO;
using System.Windows.Media.Imaging;

namespace SyraRia.WLO
{
    /// <summary>
    /// Website icons for the manager's lists. The only WPF-typed member of SyraRia.Common's WLO:
    /// the touch control never calls it.
    /// </summary>
    public static class QLIconData
    {
        /// <summary>The image in the bytes (any format WPF decodes); null when there are none or they are no image.</summary>
        public static BitmapImage ExtractBitmapFromByteStream(byte[] abImage)
        {
            if (abImage == null || abImage.Length == 0)
                return null;
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(abImage);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (System.Exception)
            {
                // Bytes that are no image show no icon.
                return null;
            }
        }
    }
}
