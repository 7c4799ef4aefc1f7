using System.Drawing;
using System.IO;

namespace TELTATRO.AppKit
{
    /// <summary>
    /// The images that ship beside the program, in its Images folder as &lt;name&gt;.png.
    /// </summary>
    public class ExternalImageManager
    {
        public static ExternalImageManager Shared { get; } = new ExternalImageManager();

        /// <summary>
        /// The image named <paramref name="name"/>, or null when there is none.
        /// </summary>
        public Image GetImage(string name)
        {
            string path = Path.Combine(System.AppContext.BaseDirectory, "Images", name + ".png");
            return File.Exists(path) ? Image.FromFile(path) : null;
        }
    }
}
