using System.Collections.Generic;
using QuaviZo.sources;

namespace DorvoMex.Models
{
    /// <summary>A player as the device page shows and saves it (getDevice, saveDevice).</summary>
    public class deviceProperties
    {
        public int counterID;
        public string PCName = "";
        public string machineCode = "";
        public int type;
        public int company_ID;
        public string Description = "";
        public int MaintenanceType;
        public string MaintenanceLogin = "";
        public string MaintenancePassword = "";
        public string MaintenanceName = "";
        public string S1 = "", S2 = "", S3 = "", S4 = "", S5 = "", S6 = "";
        public int level;
        public string levelName = "";
        public int present;
        public int doNotSendAlarm;
        public int picture;
        public int flag1;
        public string IP = "";
        public string infoIP = "";
        public string lat = "";
        public string lon = "";
        public int RDPHeight;
        public int RDPWidth;
        public string Kasa1 = "", Kasa2 = "", Kasa3 = "";
        public string MAC = "";
        public int freeSpace;
        public int alarm;
        public string ipLocal = "";
        public int licencePb;
        public string var0 = "", var1 = "", var2 = "";
        public string infos = "";
        public bool checkboxMessageFlag;
        public bool checkboxState1, checkboxState2, checkboxState3, checkboxState4;
        public string selectedDevices = "";
    }

    /// <summary>The kinds of player (BraraLinResponseComputersEVW.type).</summary>
    public static class BraraLinDevice
    {
        public enum TypeDevice { WINDOWS = 0, ANDROID = 1, BROWSER = 2, RASPBERRY = 3, WEB_TV_PERMANENTE = 4, REMOTE_PLAYBACK = 5, SOLARIS = 6, LG = 7, HUAWEI = 8 }
    }

    /// <summary>A command the web client sends to players (everyWhereSendCom): the players' ids and the command with its arguments ("039¤RAZ").</summary>
    public class everyWhereCommand
    {
        public List<int> ids = new List<int>();
        public string command = "";
    }

    /// <summary>What became of a command: "OK" or the error, and the players it was sent to.</summary>
    public class everyWhereResult
    {
        public string result = "";
        public int count;
    }

    /// <summary>The pictures of a feed's cache (picturesList.xml): the last number handed out and which source each number holds.</summary>
    public class seLogerPictures
    {
        public int max;
        public List<slFieldP> slFieldps = new List<slFieldP>();

        public seLogerPictures load(string filename) { return xmlSerial.load<seLogerPictures>(filename); }
        public bool save(string filename) { return xmlSerial.save(this, filename); }
    }

    /// <summary>One cached picture: its number (pictures\dcfile{num}.jpg) and the URL it came from.</summary>
    public class slFieldP
    {
        public int num;
        public string original = "";
    }

    /// <summary>A feed written for the players (recordset.xml).</summary>
    public class TVTRSSFeed2
    {
        public List<TVTRSSElt2> Items = new List<TVTRSSElt2>();

        public bool write(string filename) { return xmlSerial.save(this, filename); }
    }

    public class TVTRSSElt2
    {
        public string Title = "";
        public string PubDate = "";
        public string Enclosure = "";
        public string fromName = "";
        public string fromScreenName = "";
        public string fromPicture = "";
    }

    /// <summary>The keys of the Twitter account the feeds are read with (TVTTwitterParams.xml).</summary>
    public class TVTTwitterParams
    {
        public string consumerKey = "";
        public string consumerSecret = "";
        public string accessToken = "";
        public string accessTokenSecret = "";

        public TVTTwitterParams load(string filename) { return xmlSerial.load<TVTTwitterParams>(filename); }
    }

    /// <summary>The proxy the server's downloads go through (prive\proxy.xml).</summary>
    public class proxyBraraLin
    {
        public string proxyURL = "";
        public int proxyPort;
        public string user = "";
        public string password = "";

        public proxyBraraLin load(string filename) { return xmlSerial.load<proxyBraraLin>(filename); }
    }

    /// <summary>
    /// The ids of the fentavan customer's folders, levels and users in this cloud's database. Each
    /// installation has its own: they are read from fentavanInfo.xml in the application folder of
    /// the settings (one element per field, e.g. &lt;playlistSalonId&gt;12&lt;/playlistSalonId&gt;).
    /// </summary>
    public class fentavanInfo
    {
        public int headScheduleLevelId;
        public int playlistSalonId;
        public int genericPlaylistSalonId;
        public int mediaSalonId;
        public int gallevioSalonScheduleLevelId;
        public int fiducialSalonScheduleLevelId;
        public int ralbenexSalonScheduleLevelId;
        public int gallevioMarquesUserId;
        public int fiducialMarquesUserId;
        public int ralbenexMarquesUserId;

        public fentavanInfo()
        {
            string f = System.IO.Path.Combine(DorvoMexSettings.current.applicationDir, "fentavanInfo.xml");
            if (!System.IO.File.Exists(f)) return;
            foreach (System.Xml.Linq.XElement e in System.Xml.Linq.XDocument.Load(f).Root.Elements())
            {
                System.Reflection.FieldInfo fi = typeof(fentavanInfo).GetField(e.Name.LocalName);
                if (fi != null && int.TryParse(e.Value, out int id)) fi.SetValue(this, id);
            }
        }
    }

    /// <summary>One salon of the fentavan spreadsheet: its supplier, brand, playlist, player and contacts.</summary>
    public class fentavanExchange
    {
        public string fournisseur = "";
        public string marque = "";
        public string playlistLevel = "";
        public string playlistName = "";
        public string nomDiffuseur = "";
        public string codeSalon = "";
        public string email = "";
        public string telephone = "";
        public string animateur = "";
        public string coordinateur = "";
        public string domaine = "";
        public string sage = "";
        public string url = "";
    }

    /// <summary>A data table as the web editor sends it: the fields of its file (misc\Databases\{name}.xml) with their records.</summary>
    public class TelrevexAngTable
    {
        public List<myXMLField> fields = new List<myXMLField>();
    }

    /// <summary>One property of a media or playlist directory: its name and value as text.</summary>
    public class TelrevexMediaProperties
    {
        public string name = "";
        public string value = "";
    }

    /// <summary>The properties of the media or directory id to write.</summary>
    public class TelrevexMediaPropertiesSave
    {
        public int id;
        public List<TelrevexMediaProperties> properties = new List<TelrevexMediaProperties>();
    }

    /// <summary>
    /// A media item, directory, group, schedule level or user as the web client lists it; thumbnail
    /// is the picture as a base64 PNG, or its TELREVEXCloud: name when base64 was not asked.
    /// </summary>
    public class TelrevexAngMediaItem
    {
        public int id;
        public int level;
        public int type;
        public int dirType;
        public string name = "";
        public string title = "";
        public string fullName = "";
        public int duration;
        public string created = "";
        public string lastModified = "";
        public string thumbnail = "";
    }
}
