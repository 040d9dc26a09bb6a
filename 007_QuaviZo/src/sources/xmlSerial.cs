using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The XML reading and writing behind the load/save/write/loadFromString/saveToString methods of
    /// the settings classes: XmlSerializer of the class, null when a file or string cannot be read.
    /// </summary>
    public static class xmlSerial
    {
        public static T load<T>(string filename) where T : class
        {
            try
            {
                using (StreamReader sr = new StreamReader(filename))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
            }
            catch
            {
                return null;
            }
        }

        public static T loadFromString<T>(string xml) where T : class
        {
            try
            {
                using (StringReader sr = new StringReader(xml))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(sr);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Writes the object to the file (UTF-8), creating its directory; false when it cannot.</summary>
        public static bool save(object o, string filename)
        {
            try
            {
                string dir = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
                    new XmlSerializer(o.GetType()).Serialize(sw, o);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string saveToString(object o)
        {
            using (StringWriter sw = new StringWriter())
            {
                new XmlSerializer(o.GetType()).Serialize(sw, o);
                return sw.ToString();
            }
        }
    }
}
