/*
 * Lists font files by extension and keeps one FreeType face open at a time, every face being
 * created from the single library this instance holds.
 */
using System.Collections.Generic;
using System.IO;

namespace QuaviZo
{
    /// <summary>Reads the font files of a directory with FreeType (SharpFont): the face of the file set last.</summary>
    public class FontService
    {
        private static readonly string[] extensions = { ".ttf", ".otf", ".ttc", ".otc" };
        private readonly SharpFont.Library library = new SharpFont.Library();

        public SharpFont.Face FontFace { get; private set; }

        public List<FileInfo> GetFontFiles(DirectoryInfo directory, bool recursive)
        {
            List<FileInfo> l = new List<FileInfo>();
            foreach (FileInfo f in directory.GetFiles("*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                if (System.Array.IndexOf(extensions, f.Extension.ToLowerInvariant()) >= 0) l.Add(f);
            return l;
        }

        public void SetFont(string filename)
        {
            // The previous face is disposed before the new one replaces it, so only one face is
            // held open.
            FontFace?.Dispose();
            FontFace = new SharpFont.Face(library, filename);
        }
    }
}
