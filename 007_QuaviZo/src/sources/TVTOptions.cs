/*
 * Holds the program's settings as plain fields with no logic. TVTOptions is what is saved, and
 * TVTOptionsSecure carries the fourteen secret settings that are serialized and encrypted into
 * TVTOptions.encrypted. Each TVTOptionsSecure field has a TVTOptions field of the same name, so
 * the two classes pair up by field name.
 */
namespace QuaviZo.sources
{
    /// <summary>
    /// The program's options, saved in prive\QuaviZoOptions.xml (App.loadConfig/saveConfig).
    /// The secrets are kept, encrypted, in "encrypted" (a TVTOptionsSecure, App.gereDecryptTVTOptions).
    /// modeServer takes the values of masterTVTClass.BraraLin_mode_server.
    /// </summary>
    public class TVTOptions
    {
        /// <summary>
        /// Holds a serialized, encrypted TVTOptionsSecure, and is empty by default.
        /// </summary>
        public string encrypted = "";
        public int modeServer = 0;
        public int typeBase = 0;
        public int langue = 0;
        public string theme = "";
        public string user = "";
        public string password = "";
        public bool remembered = false;
        public int autoConnect = 0;
        /// <summary>
        /// serverURL has no secure counterpart, while serverCompany and serverPassword do.
        /// </summary>
        public string serverURL = "";
        public string serverCompany = "";
        public string serverPassword = "";
        public string sqlName = "";
        public string sqlOptions = "";
        public string sqlPrefix = "";
        public string serviceUser = "";
        public string servicePassword = "";
        /// <summary>
        /// defaultProxyUse and proxyUse are two separate switches. proxyName and proxyPort have no
        /// secure counterpart, while proxyUser and proxyPassword do.
        /// </summary>
        public bool defaultProxyUse = false;
        public bool proxyUse = false;
        public string proxyName = "";
        public string proxyPort = "";
        public string proxyUser = "";
        public string proxyPassword = "";
        public string EVWserverURL = "";
        public string EVWserverCompany = "";
        public string EVWserverPassword = "";
        public int EVWautoConnect = 0;
        public int EVWType = 0;
        public int EVWMaintenanceType = 0;
        public bool EVWDoubleClick = false;
        /// <summary>
        /// Of the VNC, TeamViewer and Chunk settings, only the passwords have secure counterparts;
        /// the directories, the port and the chunk number do not.
        /// </summary>
        public string EVWVNCDir = "";
        public string EVWVNCPort = "";
        public string EVWVNCPassword = "";
        public string EVWTeamViewerDir = "";
        public string EVWTeamViewerPassword = "";
        public string EVWChromeDir = "";
        public string EVWChunkVNCDir = "";
        public string EVWChunkNumber = "";
        public string EVWChunkPassword = "";
        public int RDPWidth = 0;
        public int RDPHeight = 0;
        public bool startEVW = false;
        public bool startEVW1 = false;
        public bool startEVW2 = false;
    }

    /// <summary>The secret options of TVTOptions, serialized then encrypted into TVTOptions.encrypted.</summary>
    public class TVTOptionsSecure
    {
        /// <summary>
        /// Each field here has the same name and string type as a TVTOptions field, and each
        /// defaults to empty.
        /// </summary>
        public string serverPassword = "";
        public string serverCompany = "";
        public string EVWserverPassword = "";
        public string EVWserverCompany = "";
        public string EVWVNCPassword = "";
        public string EVWTeamViewerPassword = "";
        public string EVWChunkPassword = "";
        public string proxyUser = "";
        public string proxyPassword = "";
        public string serviceUser = "";
        public string servicePassword = "";
        /// <summary>
        /// The sql settings are kept here beside the credentials, so they are part of the encrypted
        /// form too.
        /// </summary>
        public string sqlName = "";
        public string sqlOptions = "";
        public string sqlPrefix = "";
    }

    /// <summary>The layout options, saved in prive\QuaviZoLayoutOptions.xml.</summary>
    public class TVTLayoutOptions
    {
    }
}
