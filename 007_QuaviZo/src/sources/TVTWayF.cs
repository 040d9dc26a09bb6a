using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A way-finding plan: the background and mask pictures (in the videos folder), its size, the
    /// size of the marks and the marks placed on it (pointWS). Stored as XML text in the media's
    /// file; the icons (pictos) and the marks' images are made by the window and not stored.
    /// </summary>
    public class TVTWayF
    {
        public string bitmapFilename = "";
        public string maskFilename = "";
        public double Width = 1920;
        public double Height = 1080;
        public int sizePointX = 32;
        public int sizePointY = 32;
        public int Thickness = 1;
        public List<pointW> pointWS = new List<pointW>();

        [XmlIgnore] public List<BitmapImage> pictos = new List<BitmapImage>();

        /// <summary>The plan read from its XML text, or null when the text is not one.</summary>
        public TVTWayF loadFromString(string xml)
        {
            try
            {
                return braraLinXml.fromString<TVTWayF>(xml);
            }
            catch
            {
                return null;
            }
        }

        public string saveMyXMLToString()
        {
            return braraLinXml.toString(this);
        }
    }

    /// <summary>A mark on the plan: its place (dx, dy) and its icon type (1-based index in pictos).</summary>
    public class pointW
    {
        public int dx = 0;
        public int dy = 0;
        public int type = 1;
        [XmlIgnore] public Image im = null;
    }
}
