using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// Converts WinForms (GDI+) images for the WPF views.
    /// </summary>
    public class WpfIntegrationController
    {
        /// <summary>
        /// A frozen WPF copy of <paramref name="bitmap"/>; null for null.
        /// </summary>
        public BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }
    }
}
