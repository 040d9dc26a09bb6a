using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The parameters of a web page, stream or navigator media (an .xml beside the media), of the
    /// commands exchanged with the players and the server: com is the command, var1..var8 and
    /// command1..command10 its values, error the answer's error. type 0 is a web page whose var1 may
    /// be one of the NAVIGATORDESIGN* kinds (a survey or weather page showing a design).
    /// </summary>
    public class TVTAwesomiumParams
    {
        public const int NAVIGATORDESIGNPLAYERSURVEY = 20;
        public const int NAVIGATORDESIGNPLAYERMASTERMETEO = 21;
        public const int NAVIGATORDESIGNPLAYERSLAVEMETEO = 22;

        public int com = 0;
        public int type = 0;
        public int authType = 0;
        public string engineType = "";
        public string error = "";
        public int var1 = 0;
        public int var2 = 0;
        public int var3 = 0;
        public int var4 = 0;
        public int var5 = 0;
        public int var6 = 0;
        public int var7 = 0;
        public int var8 = 0;
        public string command1 = "";
        public string command2 = "";
        public string command3 = "";
        public string command4 = "";
        public string command5 = "";
        public string command6 = "";
        public string command7 = "";
        public string command8 = "";
        public string command9 = "";
        public string command10 = "";
        public List<ytDownloadedFile> ytFiles = new List<ytDownloadedFile>();
        public Survey survey = null;
        /// <summary>The cinemas of a cinema listing page (type 0, var1 4).</summary>
        public List<Cinema> cinemas = null;

        public TVTAwesomiumParams load(string filename) { return xmlSerial.load<TVTAwesomiumParams>(filename); }
        public TVTAwesomiumParams loadFromString(string xml) { return xmlSerial.loadFromString<TVTAwesomiumParams>(xml); }
        public void write(string filename) { xmlSerial.save(this, filename); }
        public string saveMyXMLToString() { return xmlSerial.saveToString(this); }
    }

    /// <summary>The same parameters under their second name.</summary>
    public class TELREVEXAwesomiumParams : TVTAwesomiumParams
    {
        public new TELREVEXAwesomiumParams load(string filename) { return xmlSerial.load<TELREVEXAwesomiumParams>(filename); }
        public new TELREVEXAwesomiumParams loadFromString(string xml) { return xmlSerial.loadFromString<TELREVEXAwesomiumParams>(xml); }
    }

    /// <summary>
    /// One quality of a YouTube video kept for a stream media: _status 0 to download, 1 asked to the
    /// server, 2 downloaded, 3 downloading, 4 failed. _downloadUrl is kept HTML-encoded.
    /// </summary>
    public class ytDownloadedFile
    {
        public string _name = "";
        public string _filename = "";
        public string _downloadUrl = "";
        public string _extension = "";
        public int _status = 0;
        /// <summary>1 this quality is played once downloaded, 2 it is played as it stands (streamed).</summary>
        public int _diffusion = 0;

        [System.Xml.Serialization.XmlIgnore] public string name { get { return _name; } set { _name = value; } }
    }

    /// <summary>A download asked to the server: the parallel lists of media names, files and URLs.</summary>
    public class TVTSYoutubeDownload
    {
        public List<string> name = new List<string>();
        public List<string> filename = new List<string>();
        public List<string> url = new List<string>();
    }

    /// <summary>One quality offered for a YouTube video, checked or not in the choice list.</summary>
    public class YouTubeVideoQuality
    {
        public string name = "";
        public string DownloadUrl = "";
        public string Extention = "";
        public bool _myChecked = false;
    }
}
