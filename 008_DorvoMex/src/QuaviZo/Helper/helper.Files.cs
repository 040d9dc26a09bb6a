using System;
using System.IO;
using System.Text;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        /// <summary>
        /// Writes content to a file, as QuaviZo's App.saveFile does: a relative name is under the
        /// engine's root of mode (1 the user's folder, 2 the local folder, else BraraLinDir), its
        /// folders are created; encoding 1 is UTF-8.
        /// </summary>
        public void saveFile(string name, int mode, string content, int encoding)
        {
            try
            {
                string root = mode == 1 ? TELREVEX.BraraLinLocalUserDirectory : mode == 2 ? TELREVEX.BraraLinLocalDirectory : TELREVEX.BraraLinDir;
                string fn = Path.IsPathRooted(name) ? name : root + "\\" + name;
                TELREVEX.creeTousDirectory(fn);
                if (encoding == 1) File.WriteAllText(fn, content, Encoding.UTF8);
                else File.WriteAllText(fn, content);
            }
            catch (Exception e)
            {
                TELREVEX.AjouteDebug("saveFile " + name + " error: " + e.Message);
            }
        }
    }
}
