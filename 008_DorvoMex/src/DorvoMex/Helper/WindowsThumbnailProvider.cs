using System.Drawing;
using System.IO;

namespace DorvoMex.Helper
{
    public enum ThumbnailOptions
    {
        None = 0,
    }

    /// <summary>
    /// The thumbnails of the media files: where they are kept (the temp folder beside the file) and
    /// a picture scaled down to fit a box. Pictures only: System.Drawing runs on Windows.
    /// </summary>
    public static class WindowsThumbnailProvider
    {
        /// <summary>The thumbnail of a file: {dir}\temp\{name}_{ext}.png.</summary>
        public static string getVignetteVideoTempName(string fileName)
        {
            string ext = Path.GetExtension(fileName).TrimStart('.');
            return Path.GetDirectoryName(fileName) + @"\temp\" + Path.GetFileNameWithoutExtension(fileName) + "_" + ext + ".png";
        }

        /// <summary>The thumbnail of a directory: {parent}\temp\{name}.png.</summary>
        public static string getVignetteVideoDirTempName(string fileName)
        {
            string dir = fileName.TrimEnd('\\');
            return Path.GetDirectoryName(dir) + @"\temp\" + Path.GetFileName(dir) + ".png";
        }

        /// <summary>The picture of the file scaled down to fit width x height, its proportions kept.</summary>
        public static Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            using (Image image = Image.FromFile(fileName))
            {
                double scale = System.Math.Min(1.0, System.Math.Min((double)width / image.Width, (double)height / image.Height));
                return new Bitmap(image, System.Math.Max(1, (int)(image.Width * scale)), System.Math.Max(1, (int)(image.Height * scale)));
            }
        }
    }
}
