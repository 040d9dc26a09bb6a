using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// The engine held in App.TVT: the messages by id of the chosen language, the debug log, XML
    /// serialization of objects to and from strings and files, the BraraLin directories, the file
    /// helpers, and the local data (tvt) and the database access object (tvtEVW).
    /// </summary>
    public class masterTVTClass
    {
        /// <summary>Values of TVTOptions.modeServer and of modeServer: 1 works through the BraraLin web service.</summary>
        public static class BraraLin_mode_server
        {
            public const int NO_SERVER = 0;
            public const int CLIENT_SERVER_MODE = 1;
            public const int FIREBIRD_SERVER = 2;
            public const int SQLSERVER_SERVER = 3;
        }

        public enum MEDIAITEM_TYPE { TVT_MEDIA_STANDARD = 0, TVT_MEDIA_VIDEO = 1, TVT_MEDIA_PICTURE = 2 }

        public enum MEDIAITEM_DIRECTORY { TVT_STANDARD = 0, TVT_SPECIAL = 1 }

        public enum copyOrMoveOrCutMode { COPYITEM = 0, MOVEITEM = 1, CUTITEM = 2 }

        public enum logType { ADDSCHEDULE = 0, DELETESCHEDULE = 1, DUPLICATE = 2 }

        public string BraraLinDir = "c:\\braralin";
        public string BraraLinLocalDirectory = "c:\\braralin";
        public string BraraLinLocalTempDirectory = "c:\\braralin";
        public string BraraLinLocalUserDirectory = "c:\\braralin";
        public string VideosDir = "c:\\braralin\\videos";

        public int modeServer = BraraLin_mode_server.NO_SERVER;
        public int typeDB = 0;
        public string extDB = "mdb";
        public string sqlOptions = "";
        public string sqlPrefix = "";
        public int myCompanyID = 0;
        public string selectedCompaniesLevel = "";
        public int IDMachine = 0;
        public bool traceDuration = false;

        public TVTDatas tvt = new TVTDatas();
        public BraraLinLocalDatabase tvtEVW;
        public TVTBufOptions userOptions = new TVTBufOptions();

        /// <summary>The debug log: one line a call, dated, appended to this file.</summary>
        public string debugFile = "c:\\braralin\\log.txt";

        private Dictionary<int, string> messages = new Dictionary<int, string>();

        /// <summary>
        /// Loads the messages of a language file: &lt;messages&gt;&lt;message id="N"&gt;text&lt;/message&gt;...
        /// Each message found replaces the one of the same id; a missing file leaves the list as it is.
        /// </summary>
        public void chargeMessage(string filename)
        {
            try
            {
                if (!File.Exists(filename)) { AjouteDebug("chargeMessage: " + filename + " not found"); return; }
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                foreach (XmlNode n in doc.SelectNodes("//message"))
                {
                    if (n.Attributes?["id"] != null && int.TryParse(n.Attributes["id"].Value, out int id))
                        messages[id] = n.InnerText;
                }
            }
            catch (Exception e)
            {
                AjouteDebug("chargeMessage " + filename + " error: " + e.Message);
            }
        }

        /// <summary>The message of this id in the loaded language, "" when there is none.</summary>
        public string getMessage(int id)
        {
            return messages.TryGetValue(id, out string s) ? s : "";
        }

        public void AjouteDebug(string mes)
        {
            try
            {
                using (StreamWriter sw = File.AppendText(debugFile))
                    sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
            }
            catch
            {
            }
        }

        public bool isFileExist(string filename)
        {
            try { return !string.IsNullOrEmpty(filename) && File.Exists(filename); }
            catch { return false; }
        }

        /// <summary>Creates every directory of a file path (the part before the last separator).</summary>
        public void creeTousDirectory(string path)
        {
            try
            {
                int i = path.LastIndexOfAny(new char[] { '\\', '/' });
                if (i > 0) Directory.CreateDirectory(path.Substring(0, i));
            }
            catch (Exception e)
            {
                AjouteDebug("creeTousDirectory " + path + " error: " + e.Message);
            }
        }

        /// <summary>Empties a directory: its files, and its sub-directories as well when recursive.</summary>
        public void deleteDirectory(string path, bool recursive)
        {
            try
            {
                if (!Directory.Exists(path)) return;
                foreach (string f in Directory.GetFiles(path)) { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); }
                if (recursive)
                    foreach (string d in Directory.GetDirectories(path)) Directory.Delete(d, true);
            }
            catch (Exception e)
            {
                AjouteDebug("deleteDirectory " + path + " error: " + e.Message);
            }
        }

        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                AjouteDebug("DirectoryCopy: " + sourceDirName + " not found");
                return;
            }
            Directory.CreateDirectory(destDirName);
            foreach (FileInfo file in dir.GetFiles())
                file.CopyTo(Path.Combine(destDirName, file.Name), true);
            if (copySubDirs)
                foreach (DirectoryInfo subdir in dir.GetDirectories())
                    DirectoryCopy(subdir.FullName, Path.Combine(destDirName, subdir.Name), true);
        }

        public void copyVideoFile(string fromFile, string toFile)
        {
            try
            {
                creeTousDirectory(toFile);
                File.Copy(fromFile, toFile, true);
            }
            catch (Exception e)
            {
                AjouteDebug("copyVideoFile " + fromFile + " -> " + toFile + " error: " + e.Message);
            }
        }

        /// <summary>The media type of a file from its extension: video, picture, or standard.</summary>
        public int retourneTypeMedia(string filename)
        {
            switch (Path.GetExtension(filename ?? "").ToLowerInvariant())
            {
                case ".avi": case ".mp4": case ".mpg": case ".mpeg": case ".wmv": case ".mov": case ".mkv": case ".flv": case ".m4v": case ".ts":
                    return (int)MEDIAITEM_TYPE.TVT_MEDIA_VIDEO;
                case ".jpg": case ".jpeg": case ".png": case ".bmp": case ".gif": case ".tif": case ".tiff":
                    return (int)MEDIAITEM_TYPE.TVT_MEDIA_PICTURE;
                default:
                    return (int)MEDIAITEM_TYPE.TVT_MEDIA_STANDARD;
            }
        }

        public string SerializeObject(object obj)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                using (StringWriter sw = new StringWriter())
                {
                    xs.Serialize(sw, obj);
                    return sw.ToString();
                }
            }
            catch (Exception e)
            {
                AjouteDebug("SerializeObject error: " + e.Message);
                return null;
            }
        }

        public void SerializeObject(object obj, string filename)
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
                    xs.Serialize(sw, obj);
            }
            catch (Exception e)
            {
                AjouteDebug("SerializeObject " + filename + " error: " + e.Message);
            }
        }

        /// <summary>Reads an object of obj's type from an XML string; on failure obj is returned as it was.</summary>
        public T DeserializeObjectString<T>(string xml, T obj)
        {
            try
            {
                return Deserialize<T>(new StringReader(xml));
            }
            catch (Exception e)
            {
                AjouteDebug("DeserializeObjectString error: " + e.Message);
                return obj;
            }
        }

        private static T Deserialize<T>(TextReader reader)
        {
            using (reader)
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }

        /// <summary>Reads an object of obj's type from an XML string; null when the string is not one.</summary>
        public T DeserializeObjectStringOrNull<T>(string xml, T obj) where T : class
        {
            try
            {
                return Deserialize<T>(new StringReader(xml));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Reads an object of obj's type from an XML file; on failure obj is returned as it was.</summary>
        public T DeserializeObject<T>(string filename, T obj)
        {
            try
            {
                return Deserialize<T>(new StreamReader(filename));
            }
            catch (Exception e)
            {
                AjouteDebug("DeserializeObject " + filename + " error: " + e.Message);
                return obj;
            }
        }

        /// <summary>The medias of a list by their id (compteur); a later one replaces an earlier of the same id.</summary>
        public Dictionary<int, MediaItems> getMediaItems(List<MediaItems> list, TVTUser user)
        {
            Dictionary<int, MediaItems> d = new Dictionary<int, MediaItems>();
            if (list != null)
                foreach (MediaItems m in list)
                    if (m != null) d[m.compteur] = m;
            return d;
        }

        /// <summary>Compresses a string as the BraraLin server reads it: its UTF-8 length, then the BZip2 bytes.</summary>
        public byte[] zipString(string sBuffer)
        {
            if (string.IsNullOrEmpty(sBuffer)) return null;
            return zipBytes(Encoding.UTF8.GetBytes(sBuffer));
        }

        /// <summary>Compresses the bytes of a file the same way: their length, then the BZip2 bytes.</summary>
        public byte[] zipBytes(byte[] bytesBuffer)
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (BinaryWriter w = new BinaryWriter(m, Encoding.UTF8, true))
                    w.Write(bytesBuffer.Length);
                using (ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream bz2 = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(m))
                {
                    bz2.IsStreamOwner = false;
                    bz2.Write(bytesBuffer, 0, bytesBuffer.Length);
                }
                return m.ToArray();
            }
        }

        public string unzipString(byte[] compbytes)
        {
            if (compbytes == null || compbytes.Length == 0) return null;
            try
            {
                using (MemoryStream m = new MemoryStream(compbytes))
                {
                    int bytesLength;
                    using (BinaryReader r = new BinaryReader(m, Encoding.UTF8, true))
                        bytesLength = r.ReadInt32();
                    using (ICSharpCode.SharpZipLib.BZip2.BZip2InputStream bz2 = new ICSharpCode.SharpZipLib.BZip2.BZip2InputStream(m))
                    {
                        byte[] bytesBuffer = new byte[bytesLength];
                        int read = 0, n;
                        while (read < bytesLength && (n = bz2.Read(bytesBuffer, read, bytesLength - read)) > 0) read += n;
                        return Encoding.UTF8.GetString(bytesBuffer, 0, read);
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug("unzipString error: " + e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// The same engine under its second name (App.TELREVEX): App.TVT and App.TELREVEX hold one
    /// instance of this class; telrevex and telrevexEVW are tvt and tvtEVW.
    /// </summary>
    public class masterTELREVEXClass : masterTVTClass
    {
        public TVTDatas telrevex { get { return tvt; } set { tvt = value; } }
        public BraraLinLocalDatabase telrevexEVW { get { return tvtEVW; } set { tvtEVW = value; } }
    }

    /// <summary>
    /// The data the engine keeps loaded (App.TVT.tvt): the database options, the users, the medias,
    /// the schedules shown (sl) and those of the master levels (slMaster), the jobs, the messages,
    /// the languages, and the fields, lists and categories of the information sheets.
    /// </summary>
    public class TVTDatas
    {
        public TVTBufOptions tvto = new TVTBufOptions();
        public List<TVTUser> TVTUserL = new List<TVTUser>();
        public List<TVTUser> TELREVEXUserL { get { return TVTUserL; } set { TVTUserL = value; } }
        public List<MediaItems> list_mil = new List<MediaItems>();
        public List<Schedule> sl = new List<Schedule>();
        public List<List<Schedule>> slMaster = new List<List<Schedule>>();
        public List<ScheduledJobs> list_jobs = new List<ScheduledJobs>();
        public List<TELREVEXMessage> list_tvmpl = new List<TELREVEXMessage>();
        public TVTLangues list_langues = new TVTLangues();
        public List<Champs> m_nomsChamps = new List<Champs>();
        public List<RensListeDef> m_RensListeDef = new List<RensListeDef>();
        public List<rensCategory> m_rensCategory = new List<rensCategory>();
    }

    /// <summary>The languages of the multi-language texts: ldi[0] is the main one.</summary>
    public class TVTLangues
    {
        public List<TVTLangue> ldi = new List<TVTLangue>();
    }

    public class TVTLangue
    {
        public int compteur = 0;
        public string name = "";
        public string extension = "";
    }
}
