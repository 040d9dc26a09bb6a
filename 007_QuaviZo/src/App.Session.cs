using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// The App members that the program's files use and no piece held: the open panels and windows, the session,
    /// the selections, and the helpers of the session (rights, sign-in, files through the server, messages, licence).
    /// </summary>
    public partial class App : Application
    {
        public enum propertyTypes { normal, bypass }

        private static readonly Type ttOffsetTable = typeof(TT_OFFSET_TABLE);
        private static readonly Type ttNTHeader = typeof(TT_NAME_TABLE_HEADER);
        private static readonly Type ttNMRecord = typeof(TT_NAME_RECORD);

        public sources.TVTUser myTVTUser;
        /// <summary>The licence registration server (DashLicencesWindow): on this machine, the stand-in stubs/LicenceServer, which refuses.</summary>
        public string licenceServerURL = "http://localhost:5091/basetvt/Licences/Enreg";
        /// <summary>The options under their second name.</summary>
        public TVTOptions myTELREVEXOptions { get { return myTVTOptions; } set { myTVTOptions = value; } }
        /// <summary>The properties panel under its second name.</summary>
        public TELREVEXProperties wTVTProperties { get { return wTELREVEXProperties; } set { wTELREVEXProperties = value; } }
        public everyWhereWindow weveryWhereWindow;
        public Dictionary<int, TELREVEXDashboard> tvapl;
        public ScheduleGroupsUndo SGroupsUndo;
        public Dictionary<int, TELREVEXMessage> tvmpl;
        public questionWindow wQuestionWindow;
        public BDDWindow wBDDWindow;
        public DashboardWindow wDashboardWindow;
        public bool masterAdmin;
        public PropertiesSEILVideo wPropertiesSEILVideo;
        public int selectedApplication;
        public int selectedMMessage;
        public IDParameters wIDParameters;
        public int selectedScheduleGroups;
        public List<BraraLinResponseComputersEVW> listeComputers;
        public PageEditWindow wPageEditWindow;
        public IPTVConfig config = new IPTVConfig();
        public Window2 Window2W;
        public scheduleGroupParameters wscheduleGroupParameters;
        public cinemaWindow wCinemaWindow;
        public WayFindingWindow wWayFindingWindow;
        public int connectedEVW;
        public TELREVEXProperties wTELREVEXProperties;
        public bool nePasAfficherLesProprietes;
        public List<RechercheElementInfo> rechercheElementInfoList = new List<RechercheElementInfo>();
        public PageEdit wPageEdit;
        public IDParametersWindow wIDParametersWindow;
        public schedulerWindow wschedulerWindow;
        public int dashboardMediaID;
        public everyWherePlannedWindows wEveryWherePlannedWindows;
        public PropertiesSEILCommandeMZStart wPropertiesSEILCommandeMZStart;
        public PropertiesSEILCommandeMZBackStart wPropertiesSEILCommandeMZBackStart;
        public PropertiesSEILPPT wPropertiesSEILPPT;
        public int levelForLogo;
        public List<string> scheduleList = new List<string>();
        public PropertiesSEILImage wPropertiesSEILImage;
        public PropertiesSEILPDF wPropertiesSEILPDF;
        public PropertiesSEILMeteo wPropertiesSEILMeteo;
        public PropertiesSEILRSS wPropertiesSEILRSS;
        public PropertiesSEILURL wPropertiesSEILURL;
        public messageUWindow wmessageUWindow;
        public dorvimexWindow wbnpWindow;
        public timeBlockWindow wtimeBlockWindow;
        public int userGroup = 0;
        public int user = 0;
        public int dashBoardValue1;
        public PropertiesSEILBDD wPropertiesSEILBDD;
        public redmineWindow wredmineWindow;
        public ContainerForDatabase wContainerForDatabase;
        public ContainerForGroups wContainerForGroups;
        public jobEncodeWindow wjobEncodeWindow;
        public myBool barreTempsVisiblity = new myBool();
        public string errorC = "";
        public List<int> mustSaveRessources;
        public PropertiesSEILDesign wPropertiesSEILDesign;
        public PropertiesSEILQuestion wPropertiesSEILQuestion;
        public PropertiesSEILCinema wPropertiesSEILCinema;
        public PropertiesSEILExcel wPropertiesSEILExcel;
        public PropertiesSEILPage wPropertiesSEILPage;
        public LoopWindow wLoopWindow;
        public userActiveWindow wuserActiveWindow;
        public static List<TVTSlideExport> lTVTSlideExport;
        public bool doNotUpdate;
        public searchWindow1 wSearchWindow1;
        public List<string> listeElements;
        public int myNumID;
        public string dashBoardValueS1;
        public string directoryQuaviZo = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        public PropertiesSEILDirectory wPropertiesSEILDirectory;
        public PropertiesPlayerPC wPropertiesPlayerPC;
        public TVTRSS tvtRss;
        public int scheduleGroupParametersID;
        public bool arreteDeTester;
        public myRTFWindow wmyRTFWindow;
        public string loagAsUser = "";
        public int dashboardMediaLevelID;
        public int dashBoardValue;
        public DashWallWindowOrange wDashWallWindowOrange;
        public DashWallWindow wDashWallWindow;
        public TransferWindow wTransferWindow;
        public logFileEditor wLogFileEditor;
        public PropertiesSEILCommande wPropertiesSEILCommande;
        public PropertiesSEILCommandeOVMZStart wPropertiesSEILCommandeOVMZStart;
        public PropertiesSEILXMLCommand wPropertiesSEILXMLCommand;
        public PropertiesScheduleLevel wPropertiesScheduleLevel;
        public everyWhereService.everyWhereServiceClient oserviceEVW;
        public System.Windows.Threading.DispatcherTimer timerForPageEdit;
        public bool doNotSelectGroupTab;
        public DashBDDWindow wDashBDDWindow;
        public ressourceTypeMaster rtm;
        public PropertiesSEILGroupe wPropertiesSEILGroupe;
        public PropertiesSEILXMLCommand2 wPropertiesSEILXMLCommand2;
        public PropertiesSchedule wPropertiesSchedule;
        public PropertiesWFNode wPropertiesWFNode;
        public string customImportDir = "";
        public string serviceName = "";
        public PageEditNothing wPageEditNothing;
        public List<TVTSInfoFile> specialEDesign = new List<TVTSInfoFile>();
        public IDRensManagement wIDRensManagementWindow;
        public int dashBoardValue2;
        public ScheduleUndo SUndo;
        public int connectedWS;
        public string loagAsPassword = "";
        public bool neSelectionnePasRibbon;
        public Visibility visibilityForSearchWindow = Visibility.Visible;
        public int dashBoardID;
        public int dashAdminID;
        public string excelCurrentFilename;
        public string answerWebSocket1;
        public bool doitGenererImages;
        public string userPassword = "";
        public IDParametersNothing wIDParametersNothing;
        public int mediasDatabasesCountO;
        public int mediasDatabasesCount;
        public int numForPageEdit;
        public int idForPageEdit;
        public bool flForPageEdit;
        public string nameForPageEdit;
        public Size FloatSize;
        public Point FloatLocation;
        public string httpsUser = "";
        public int excelCurrentID;
        public List<RechercheElementInfoPreset> RechercheElementInfoPresetList;
        public DasheDesignWindow wDasheDesignWindow;
        public DashIPTVChannelsWindow wDashIPTVChannelsWindow;
        public DashIPTVChannelGroupsWindow wDashIPTVChannelGroupsWindow;
        public DashIPTVChannelTarrifsWindow wDashIPTVChannelTarrifsWindow;
        public DashLocationsWindow wDashLocationsWindow;
        public DashConfigurationWindow wDashConfigurationWindow;
        public DashIPTVRadiosWindow wDashIPTVRadiosWindow;
        public DashEveryWhereWindow wDashEveryWhereWindow;
        public DashMessagesWindow wDashMessagesWindow;
        public DashAdministrationWindow wDashAdministrationWindow;
        public string dashBoardValueS3;
        public DashSDISWindow wDashSDISWindow;
        public DashRSSWindow wDashRSSWindow;
        public DashGroupWindow wDashGroupWindow;
        public DashBookingWindow wDashBookingWindow;
        public DashLicencesWindow wDashLicencesWindow;
        public DashZonesWindow wDashZonesWindow;
        public DashEHPADCommandDevices wDashEHPADCommandDevices;
        public DashPlaylistManager wDashPlaylistManager;
        public DashIrregularWallWindow wDashIrregularWallWindow;
        public DashBookingWindowV2 wDashBookingWindowV2;
        public DashIPTVDrmsWindow wDashIPTVDrmsWindow;
        public StreamEdit wStreamEdit;
        public bool mustDeleteAndroidTemp;
        public int idForIDParameters;
        public PropertiesNothing wPropertiesNothing;
        public PropertiesSE wPropertiesSE;
        public PropertiesPlayerPCLocal wPropertiesPlayerPCLocal;
        public Dictionary<int, CompaniesLevels> cll;
        public searchWindow1 wSearchWindow;
        public string httpsPassword = "";
        public int selectedForSelection;
        public int keysize = 256;
        public string originalUserName = "";
        public string dashboardTitle;
        public string dashBoardValueS2;
        public string mustLoadTemplateWall = "";
        public bool modeNORVANIX2;
        public bool dpseilm;
        public int modeOmniware;
        public bool exportOnServer;
        public bool mustUpdateAll;
        public bool doNotLoadVign;
        public string currentIPTVConfig = "";
        public int changesDetected;
        public int modePasteSpecial;
        public bool mustDisconnect;
        public int numDeviceForPreviewAndroid;
        public BitmapImage biclear;
        public BitmapImage biquitter;
        public List<SolidColorBrush> QuaviZoColors;
        public MainDashboard wMainDashboard;
        public int dashBoardValue3;
        public int dashBoardValue4;
        public X509Certificate2 cer;
        public ImageSource biDefaultGroup;
        public IPTVConfig oldConfig;

        public void AjouteDebugPart(string s)
        {
            TVT.AjouteDebug(s);
        }

        public MessageBoxResult TVTMessageBox(string message)
        {
            return TVTMessageBox(message, TVT.getMessage(17), 1);
        }

        /// <summary>The AskYesNo modes: 0 Yes/No, 1 OK, 2 Yes/No/Cancel.</summary>
        public MessageBoxResult TVTMessageBox(string message, string title, MessageBoxButton button)
        {
            return TVTMessageBox(message, title, button == MessageBoxButton.OK ? 1 : button == MessageBoxButton.YesNo ? 0 : 2);
        }

        public MessageBoxResult TELREVEXMessageBox(string message)
        {
            return TVTMessageBox(message);
        }

        public MessageBoxResult TELREVEXMessageBox(string message, string title)
        {
            return TVTMessageBox(message, title, 0);
        }

        public MessageBoxResult TELREVEXMessageBox(string message, string title, MessageBoxButton button)
        {
            return TVTMessageBox(message, title, button);
        }

        public bool IsWinVistaOrHigher()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        public bool stringStartWith(string s, string start)
        {
            return s != null && start != null && s.StartsWith(start, StringComparison.OrdinalIgnoreCase);
        }

        public BitmapImage getBitmapImage(string filename)
        {
            try
            {
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.UriSource = new Uri(filename, UriKind.RelativeOrAbsolute);
                bi.EndInit();
                return bi;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getBitmapImage " + filename + " error: " + e.Message);
                return null;
            }
        }

        /// <summary>True for the master administrator, or a user with the admin flag (bit 1).</summary>
        public bool checkAdmin()
        {
            return masterAdmin || (myTVTUser != null && (myTVTUser.flag & 1) == 1);
        }

        /// <summary>
        /// Whether the user signed in holds right num (the administrators hold them all); when refused and
        /// message is true, says so (message 490).
        /// </summary>
        public bool autorise(int num, bool message)
        {
            if (checkAdmin()) return true;
            if (myTVTUser != null && num >= 0 && num < myTVTUser.R.rights.Length && myTVTUser.R.rights[num] != 0) return true;
            if (message) TVTMessageBox(TVT.getMessage(490));
            return false;
        }

        /// <summary>
        /// The first folder the user may see in the media tree of a media type (1 videos, 5 databases, 0, 2 and 4 the designs
        /// and e-designs): the user's starting folder, or the type's root folder where that is 0 (from the root).
        /// </summary>
        public int getStartingLevel(int type)
        {
            int level = ownStartingLevel(type);
            return level != 0 ? level : chercheMediaItemID(1, type);
        }

        /// <summary>The user's starting folder of a media type; 0, the whole tree, for the administrators and the types with none.</summary>
        private int ownStartingLevel(int type)
        {
            if (myTVTUser == null || masterAdmin) return 0;
            switch (type)
            {
                case 1: return myTVTUser.startingLevelVideos;
                case 5: return myTVTUser.startingLevelDatabase;
                case 0:
                case 2:
                case 4: return myTVTUser.startingLevelDesigns;
                default: return 0;
            }
        }

        /// <summary>A starting level of the user (its field), 0 for the administrators.</summary>
        private int startingLevelOf(Func<TVTUser, int> field)
        {
            return myTVTUser == null || masterAdmin ? 0 : field(myTVTUser);
        }

        /// <summary>
        /// Checks a sign-in: 2 for the master account (tvto.bufSX[0], its password hash in bufSX[1]), 1 for a user of
        /// TVTUserL whose password matches (a Windows sign-in, modeWindows, is the account the system already checked),
        /// 0 otherwise. group stays empty: the users are looked up by their own name. A sign-in as another user (ConnectAs)
        /// hands on the user's stored password (loagAsPassword: its hash, or its info on SQL Server): it passes once.
        /// </summary>
        public int valideCredentials(string userName, string password, bool modeWindows, ref string group)
        {
            group = "";
            bool logAs = loagAsPassword != "" && password == loagAsPassword;
            loagAsPassword = "";
            if (userName == null || userName == "") return 0;
            string master = TVT.tvt.tvto.bufSX[0];
            if (master != null && string.Compare(userName, master, StringComparison.OrdinalIgnoreCase) == 0)
                return verifieHash(password ?? "", TVT.tvt.tvto.bufSX[1] ?? "") ? 2 : 0;
            foreach (TVTUser u in TVT.tvt.TVTUserL)
            {
                if (string.Compare(userName, u.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return (modeWindows || (logAs && (password == u.password || password == u.info)) || verifieHash(password ?? "", u.password ?? "")) ? 1 : 0;
            }
            return 0;
        }

        /// <summary>Signs the user of TVTUserL in when the password matches.</summary>
        public bool configureUser(string userName, string password)
        {
            for (int i = 0; i < TVT.tvt.TVTUserL.Count; i++)
            {
                TVTUser u = TVT.tvt.TVTUserL[i];
                if (string.Compare(userName, u.Name, StringComparison.OrdinalIgnoreCase) == 0 && verifieHash(password ?? "", u.password ?? ""))
                {
                    myTVTUser = u;
                    configureUserFinal(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>The session of user i of TVTUserL: its id and its group (flag bit 1 is the admin group).</summary>
        public void configureUserFinal(int i)
        {
            myTVTUser = TVT.tvt.TVTUserL[i];
            user = myTVTUser.Compteur;
            userGroup = (myTVTUser.flag & 1) == 1 ? 1 : 0;
        }

        public void initBraraLinResponseByte(ref BraraLinService.BraraLinResponseByte r)
        {
            r.res = null;
            r.error = null;
            r.s1 = r.s2 = r.s3 = r.s4 = r.s5 = "";
            r.v1 = r.v2 = r.v3 = r.v4 = 0;
        }

        public void initBraraLinResponseByte1<T>(ref T r) where T : sources.BraraLinResponseByte1
        {
            r.res = null;
            r.error = null;
            r.s1 = r.s2 = r.s3 = r.s4 = r.s5 = r.s6 = r.s7 = r.s8 = "";
            r.v1 = r.v2 = r.v3 = r.v4 = r.v5 = r.v6 = r.v7 = r.v8 = 0;
        }

        /// <summary>A command of the QuaviZo server (client-server mode); a failed call comes back with its error set.</summary>
        public BraraLinService.BraraLinResponseByte generic(int com, BraraLinService.BraraLinResponseByte request)
        {
            try
            {
                return new BraraLinService.BraraLinServiceClient(myTVTOptions.serverURL).generic(com, request);
            }
            catch (Exception e)
            {
                BraraLinService.BraraLinResponseByte r = new BraraLinService.BraraLinResponseByte();
                r.error = e.Message;
                return r;
            }
        }

        /// <summary>mode 0 BraraLinDir, 1 the user directory, 2 the local directory: where a relative name is.</summary>
        private string racine(int mode)
        {
            return mode == 1 ? TVT.BraraLinLocalUserDirectory : mode == 2 ? TVT.BraraLinLocalDirectory : TVT.BraraLinDir;
        }

        /// <summary>
        /// The text of a file: a relative name is under the root of mode (racine), and is asked of the server in
        /// client-server mode (command 63, v1 2). "" when there is none; fl logs it. encoding 1 is UTF-8.
        /// </summary>
        public string loadFile(string name, int mode = 0, bool fl = true, int encoding = 0)
        {
            try
            {
                if (TVT.modeServer == 1 && !Path.IsPathRooted(name))
                {
                    BraraLinService.BraraLinResponseByte t = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref t);
                    t.s1 = name;
                    t.v1 = 2;
                    BraraLinService.BraraLinResponseByte tr = generic(63, t);
                    if (tr.error == null && tr.res != null) return TVT.unzipString(tr.res);
                    if (fl) TVT.AjouteDebug("loadFile " + name + ": " + tr.error);
                    return "";
                }
                string fn = Path.IsPathRooted(name) ? name : racine(mode) + "\\" + name;
                if (File.Exists(fn)) return encoding == 1 ? File.ReadAllText(fn, System.Text.Encoding.UTF8) : File.ReadAllText(fn);
                if (fl) TVT.AjouteDebug("loadFile " + fn + " not found");
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("loadFile " + name + " error: " + e.Message);
            }
            return "";
        }

        /// <summary>Writes a file where loadFile reads it (the server: command 63, v1 1).</summary>
        public void saveFile(string name, int mode, string content, int encoding)
        {
            try
            {
                if (TVT.modeServer == 1 && !Path.IsPathRooted(name))
                {
                    BraraLinService.BraraLinResponseByte t = new BraraLinService.BraraLinResponseByte();
                    initBraraLinResponseByte(ref t);
                    t.s1 = name;
                    t.v1 = 1;
                    t.res = TVT.zipString(content);
                    BraraLinService.BraraLinResponseByte tr = generic(63, t);
                    if (tr.error != null) TVT.AjouteDebug("saveFile " + name + ": " + tr.error);
                    return;
                }
                string fn = Path.IsPathRooted(name) ? name : racine(mode) + "\\" + name;
                TVT.creeTousDirectory(fn);
                if (encoding == 1) File.WriteAllText(fn, content, System.Text.Encoding.UTF8);
                else File.WriteAllText(fn, content);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("saveFile " + name + " error: " + e.Message);
            }
        }

        /// <summary>
        /// Connects to the EveryWhere server of the options (EVWserverURL): the client (connectedEVW and
        /// SEMode.EveryWhereConnect when it answers), then the list of its players (listeComputers).
        /// </summary>
        public void connectToEveryWhere()
        {
            if (myTVTOptions == null || myTVTOptions.EVWserverURL == "")
            {
                TVTMessageBox(TVT.getMessage(1247));
                return;
            }
            oserviceEVW = new everyWhereService.everyWhereServiceClient(myTVTOptions.EVWserverURL);
            try
            {
                sources.BraraLinResponse r = oserviceEVW.genericMethod(29, 0, 0, "", "");
                connectedEVW = (r != null && r.error == null) ? 1 : 0;
            }
            catch (Exception e)
            {
                connectedEVW = 0;
                TVT.AjouteDebug("connectToEveryWhere error: " + e.Message);
            }
            SEMode.EveryWhereConnect = connectedEVW == 1;
            if (connectedEVW == 0) return;
            sayIAmConnected();
            // the players (the database's Computers), as the server's own helper reads them
            if (TVT.tvtEVW != null) listeComputers = TVT.tvtEVW.getComputersSQL(0);
        }

        /// <summary>Tells the EveryWhere server this station is signed in (its client log, command 29).</summary>
        public void sayIAmConnected()
        {
            if (oserviceEVW == null) return;
            try
            {
                oserviceEVW.genericMethod(29, user, 0, Environment.MachineName, myTVTUser != null ? myTVTUser.Name : "");
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("sayIAmConnected error: " + e.Message);
            }
        }

        /// <summary>
        /// Reads a licence key made by the key window (matruWindow): name, var1..var3, s1..s3 and their hash, encrypted.
        /// False, and nothing read, when the key does not decrypt or its hash does not match.
        /// </summary>
        public bool extraitMatru(string key, ref string name, ref string var1, ref string var2, ref string var3, ref string s1, ref string s2, ref string s3)
        {
            try
            {
                if (key == null || key == "") return false;
                string tab = everyWhereDatabase.CryptorEngine.Decrypt(key, true);
                string[] p = tab.Split(',');
                if (p.Length != 8) return false;
                string signed = string.Join(",", p, 0, 7);
                UInt32 hash = 0;
                foreach (char c in signed) hash += c;
                if (p[7] != hash.ToString()) return false;
                name = p[0]; var1 = p[1]; var2 = p[2]; var3 = p[3]; s1 = p[4]; s2 = p[5]; s3 = p[6];
                return true;
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("extraitMatru error: " + e.Message);
                return false;
            }
        }

        /// <summary>Keeps the licence key entered for this installation (ScheduleSettings.key); it is read back by extraitMatru.</summary>
        public void matru(string name, string key, int mode)
        {
            ScheduleSettings.key = key;
            ScheduleSettings.name = name;
            string n = "", v1 = "", v2 = "", v3 = "", s1 = "", s2 = "", s3 = "";
            if (!extraitMatru(key, ref n, ref v1, ref v2, ref v3, ref s1, ref s2, ref s3))
                TVT.AjouteDebug("matru: the key of " + name + " is not valid");
        }

        /// <summary>The program's version as a number: major * 4096 + minor * 256 + build (e.g. "2.9.20").</summary>
        public int getBraraLinVersion1(string version)
        {
            try
            {
                string[] p = version.Trim().Split('.');
                return int.Parse(p[0]) * 4096 + (p.Length > 1 ? int.Parse(p[1]) * 256 : 0) + (p.Length > 2 ? int.Parse(p[2]) : 0);
            }
            catch
            {
                return 0;
            }
        }

        public int getBraraLinVersion()
        {
            return getBraraLinVersion1(QuaviZoVersionNumber);
        }

        /// <summary>The version written in the version file downloaded from the update server (its first line).</summary>
        public int getBraraLinVersionOnServer(string filename)
        {
            try
            {
                return getBraraLinVersion1(File.ReadAllLines(filename)[0]);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>Opens the head dashboard (Window2 with MainDashboard) on the dashboard compteur; the main window hides.</summary>
        public void openHeadDashboard(int compteur)
        {
            dashBoardID = compteur;
            if (Window2W == null)
            {
                Window2W = new Window2();
                // closed (not hidden by tile 107): the main window comes back unless it is closed itself (the program ends),
                // and the next opening makes a new one
                Window2W.Closed += (s, e) => { Window2W = null; if (PresentationSource.FromVisual(W1) != null) W1.Show(); };
            }
            Window2W.myFrame.Navigate(new MainDashboard());
            W1.Hide();
            Window2W.Show();
        }

        /// <summary>Builds the pull-mode synchronisation package of the publications (doSynchroPullMode) and shows its report.</summary>
        public void Synchronize()
        {
            report = "";
            doSynchroPullMode(true, "");
            TVTMessageBox(report);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>A time of the schedule's day: seconds from its midnight (the schedule times are on 1900-01-01).</summary>
        public DateTime creeDate(int seconds)
        {
            return new DateTime(1900, 1, 1).AddSeconds(seconds);
        }

        /// <summary>Whether a moved start (or end, isEnd) stays in the schedule's day.</summary>
        public bool verifieDate(DateTime d, bool isEnd)
        {
            DateTime day = new DateTime(1900, 1, 1);
            return d >= day && (isEnd ? d <= day.AddDays(1) : d < day.AddDays(1));
        }

        public string retourneDate(DateTime dt)
        {
            return dt.ToString("D", System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        public BraraLinResponseComputersEVW getComputerFromId(int id)
        {
            if (listeComputers == null) return null;
            return listeComputers.Find(c => c.counterID == id);
        }

        public string getComputerNameFromId(int id)
        {
            BraraLinResponseComputersEVW c = getComputerFromId(id);
            return c != null ? c.PCName : id.ToString();
        }

        /// <summary>Whether schedule level is startingLevel or under it (App.sll, by parent level).</summary>
        public bool verifieSiLevelDansStartingLevel(int level, int startingLevel)
        {
            if (startingLevel == 0) return true;
            for (int l = level, n = 0; l != 0 && sll != null && n < 1000; n++)
            {
                if (l == startingLevel) return true;
                if (!sll.ContainsKey(l)) return false;
                l = sll[l].level;
            }
            return false;
        }

        /// <summary>The folder selected in the media tree of a media type (0 designs, 1 videos, 3 commands, 4 e-design, 5 databases).</summary>
        public int getSelectedLevel(int type)
        {
            LoadOnDemandDemoControl t = type == 1 ? W1.myLoadOnDemand1 : type == 3 ? W1.myLoadOnDemand2 : type == 4 ? W1.myLoadOnDemand3 : type == 5 ? W1.myLoadOnDemand4 : W1.myLoadOnDemand;
            int id = t.selMediaItems;
            if (id != 0 && mil.ContainsKey(id) && mil[id].dirType == 0) id = mil[id].level;
            return id;
        }

        /// <summary>A name usable as a folder or file name; otherwise false, and said when message is true.</summary>
        public bool valideNomDirectory(string name, bool message)
        {
            bool ok = !string.IsNullOrWhiteSpace(name) && Path.GetFileName(name).IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
            if (!ok && message) TVTMessageBox(TVT.getMessage(1137));
            return ok;
        }

        public void ajouteAListeElements(string s)
        {
            if (listeElements == null) listeElements = new List<string>();
            if (!listeElements.Exists(x => x.Equals(s, StringComparison.InvariantCultureIgnoreCase))) listeElements.Add(s);
        }

        /// <summary>A user's options; the station's (tvto) for user 0 and for the users that have none of their own.</summary>
        public TVTBufOptions chargeUserOptions(int userID)
        {
            return TVT.tvt.tvto;
        }

        /// <summary>The CRC-32 of a file's bytes, in hexadecimal ("" when it cannot be read).</summary>
        public string getFileCRC(string filename)
        {
            try
            {
                ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                crc.Update(File.ReadAllBytes(filename));
                return crc.Value.ToString("X8");
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("getFileCRC " + filename + " error: " + e.Message);
                return "";
            }
        }

        public string computeMD5(string s)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLowerInvariant();
        }

        public string EncodeTo64(string s)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s ?? ""));
        }

        public void tryToWrite(string filename, string content, System.Text.Encoding encoding)
        {
            try
            {
                TVT.creeTousDirectory(filename);
                File.WriteAllText(filename, content, encoding);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("tryToWrite " + filename + " error: " + e.Message);
            }
        }

        /// <summary>Zips file as entryName into zipName, beside the file; deleteSource removes the file after.</summary>
        public void createZip(string file, string entryName, string zipName, bool deleteSource)
        {
            string zip = Path.Combine(Path.GetDirectoryName(file), zipName);
            using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream z = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
            {
                z.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(entryName));
                byte[] b = File.ReadAllBytes(file);
                z.Write(b, 0, b.Length);
                z.CloseEntry();
            }
            if (deleteSource) File.Delete(file);
        }

        /// <summary>Zips the files into dest, each under its path relative to racine (or its name when keepPaths is false).</summary>
        public void CompressZipFileWithRacine(string dest, List<string> files, string racine, bool keepPaths)
        {
            TVT.creeTousDirectory(dest);
            using (ICSharpCode.SharpZipLib.Zip.ZipOutputStream z = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(dest)))
            {
                foreach (string f in files)
                {
                    if (!File.Exists(f)) continue;
                    string name = keepPaths && f.StartsWith(racine, StringComparison.OrdinalIgnoreCase) ? f.Substring(racine.Length).TrimStart('\\', '/') : Path.GetFileName(f);
                    z.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name.Replace('\\', '/')));
                    byte[] b = File.ReadAllBytes(f);
                    z.Write(b, 0, b.Length);
                    z.CloseEntry();
                }
            }
        }

        /// <summary>Starts another QuaviZo program of the installation (BraraLinLocalDirectory\name\name.exe).</summary>
        public void lanceLancer(string name)
        {
            string exe = TVT.BraraLinLocalDirectory + "\\" + name + "\\" + name + ".exe";
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("lanceLancer " + exe + " error: " + e.Message);
            }
        }

        /// <summary>Runs prive\bat (BraraLinLocalDirectory) once for each player id given, the id as its argument.</summary>
        public void executeBat(List<int> ids, string bat)
        {
            string fn = TVT.BraraLinLocalDirectory + "\\prive\\" + bat;
            foreach (int id in ids)
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fn, id.ToString()) { UseShellExecute = true });
                }
                catch (Exception e)
                {
                    TVT.AjouteDebug("executeBat " + fn + " error: " + e.Message);
                }
            }
        }

        /// <summary>Opens a log or report file in its program.</summary>
        public void openLogfile(string filename, bool wait)
        {
            try
            {
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filename) { UseShellExecute = true });
                if (wait && p != null) p.WaitForExit();
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("openLogfile " + filename + " error: " + e.Message);
            }
        }

        /// <summary>Whether this station is the EveryWhere server (the server's address is this machine).</summary>
        public bool jeSuisLeServeur()
        {
            try
            {
                string host = new Uri(myTVTOptions.EVWserverURL).Host;
                return host == "localhost" || host == "127.0.0.1" || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        public void creeDirectories(string dir)
        {
            Directory.CreateDirectory(TVT.BraraLinDir + "\\" + dir);
        }

        /// <summary>The schedule at index i of a schedule list (null out of range).</summary>
        public Schedule getSID(ref List<Schedule> sl, int i)
        {
            return sl != null && i >= 0 && i < sl.Count ? sl[i] : null;
        }

        /// <summary>
        /// The colours of the media categories (QuaviZoColors, 46): category c is bufVX[12 + c] below 16 and bufVX1[c - 16]
        /// after, as 0xAARRGGBB; the default palette is set first when none is.
        /// </summary>
        public void fabriquePaletteCouleur()
        {
            if (TVT.tvt.tvto.bufVX[12] == 0) fabriquePaletteCouleurParDefaut();
            QuaviZoColors = new List<SolidColorBrush>();
            for (int c = 0; c < 46; c++)
            {
                uint v = (uint)(c < 16 ? TVT.tvt.tvto.bufVX[12 + c] : TVT.tvt.tvto.bufVX1[c - 16]);
                QuaviZoColors.Add(new SolidColorBrush(Color.FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v)));
            }
        }

        /// <summary>Saves a media item's changes in the database; refresh also shows them in its tree.</summary>
        public void updateModifsMediaItems(MediaItems mi, bool save = true, bool refresh = false)
        {
            if (mi == null) return;
            if (save && TVT.tvtEVW != null) TVT.tvtEVW.updateModifsMediaItems(mi, user);
            mi.change = false;
            if (refresh && W1 != null) W1.changeNode(mi);
        }

        /// <summary>Moves a schedule level under another (its parent, level).</summary>
        public void updateSLLElt(int compteur, bool save)
        {
            if (sll == null || !sll.ContainsKey(compteur)) return;
            if (save && TVT.tvtEVW != null) TVT.tvtEVW.updateSLLEltSQL(compteur, sll[compteur].level);
        }

        /// <summary>
        /// Whether the user may change an element holding a rights list: the administrators always; otherwise the list
        /// must be empty or name the user. When refused and message is true, says so (message 490).
        /// </summary>
        private bool autoriseListe(List<SElementRights> rights, bool message)
        {
            if (checkAdmin()) return true;
            if (rights == null || rights.Count == 0 || rights.Exists(r => r._userID == user)) return true;
            if (message) TVTMessageBox(TVT.getMessage(490));
            return false;
        }

        /// <summary>A media item may be changed by the user: its rights list, and it lies under the user's starting folder of its kind.</summary>
        public bool autoriseMediaItems(MediaItems mi, bool message = true)
        {
            if (mi == null) return false;
            if (!autoriseListe(mi.slRightL, message)) return false;
            int start = ownStartingLevel(mi.type);
            if (start != 0 && mil != null && !dansArbre(mi.compteur, start, id => mil.ContainsKey(id) ? mil[id].level : 0))
            {
                if (message) TVTMessageBox(TVT.getMessage(490));
                return false;
            }
            return true;
        }

        /// <summary>True when media item id is refused to the user (see autoriseMediaItems): the callers then stop.</summary>
        public bool autoriseMediaElement(int id)
        {
            return mil == null || !mil.ContainsKey(id) || !autoriseMediaItems(mil[id], true);
        }

        /// <summary>Whether the user may use media item id (autoriseMediaItems, without a message).</summary>
        public bool regardeSiMediaElementAutorise(int id)
        {
            return mil != null && mil.ContainsKey(id) && autoriseMediaItems(mil[id], false);
        }

        /// <summary>
        /// Playlists: mode 0 their tree (create, rename, delete: refused to the users restricted to playlists, rights 49, 50,
        /// 52, 53), mode 1 their content; a playlist must lie under the user's starting playlist folder.
        /// </summary>
        public bool autoriseScheduleGroups(int mode, ScheduleGroups sg)
        {
            if (checkAdmin()) return true;
            if (mode == 0 && myTVTUser != null && (myTVTUser.R.rights[49] != 0 || myTVTUser.R.rights[50] != 0 || myTVTUser.R.rights[52] != 0 || myTVTUser.R.rights[53] != 0))
            {
                TVTMessageBox(TVT.getMessage(490));
                return false;
            }
            int start = startingLevelOf(u => u.startingLevelGroups);
            if (sg != null && start != 0 && sgl != null && !dansArbre(sg.compteur, start, id => sgl.ContainsKey(id) ? sgl[id].level : 0))
            {
                TVTMessageBox(TVT.getMessage(2320));
                return false;
            }
            return true;
        }

        /// <summary>A schedule element may be changed by the user: its rights list (mode 1 says so when refused).</summary>
        public bool autoriseSElement(int mode, SElement se)
        {
            return se == null ? checkAdmin() || myTVTUser == null : autoriseListe(se._seRightL, mode == 1);
        }

        /// <summary>Dashboards: under the user's starting dashboard folder.</summary>
        public bool autoriseApplications(int mode, TELREVEXDashboard d)
        {
            int start = startingLevelOf(u => u.startingLevelDashboard);
            if (checkAdmin() || d == null || start == 0 || tvapl == null || dansArbre(d.compteur, start, id => tvapl.ContainsKey(id) ? tvapl[id].level : 0)) return true;
            TVTMessageBox(TVT.getMessage(490));
            return false;
        }

        /// <summary>Messages: under the user's starting message folder.</summary>
        public bool autoriseMMessages(int mode, TELREVEXMessage m)
        {
            int start = startingLevelOf(u => u.startingLevelMessage);
            if (checkAdmin() || m == null || start == 0 || tvmpl == null || dansArbre(m.compteur, start, id => tvmpl.ContainsKey(id) ? tvmpl[id].level : 0)) return true;
            TVTMessageBox(TVT.getMessage(490));
            return false;
        }

        /// <summary>Whether the schedule levels' settings may be changed here (the administrators, or right 16).</summary>
        public bool autoriseScheduleParameters()
        {
            return autorise(16, false);
        }

        /// <summary>Whether id is start or lies under it, going up by parent.</summary>
        private static bool dansArbre(int id, int start, Func<int, int> parent)
        {
            for (int n = 0; id != 0 && n < 1000; n++)
            {
                if (id == start) return true;
                id = parent(id);
            }
            return false;
        }

        private WebSocket4Net.WebSocket webSocket;

        /// <summary>
        /// Opens the web socket of the players' commands (url; "" the EveryWhere server's address): connectedWS 1 while it
        /// opens, 2 once open, 0 closed; each message received is kept in answerWebSocket1.
        /// </summary>
        public void startWebSocket(string url)
        {
            try
            {
                if (url == "") url = myTVTOptions.EVWserverURL.Replace("https://", "wss://").Replace("http://", "ws://");
                webSocket = new WebSocket4Net.WebSocket(url);
                webSocket.Opened += (s, e) => connectedWS = 2;
                webSocket.Closed += (s, e) => connectedWS = 0;
                webSocket.Error += (s, e) => { connectedWS = 0; TVT.AjouteDebug("webSocket error: " + e.Exception.Message); };
                webSocket.MessageReceived += (s, e) => answerWebSocket1 = e.Message;
                connectedWS = 1;
                webSocket.Open();
            }
            catch (Exception e)
            {
                connectedWS = 0;
                TVT.AjouteDebug("startWebSocket error: " + e.Message);
            }
        }

        public void endWebSocket()
        {
            if (webSocket != null) webSocket.Close();
            webSocket = null;
            connectedWS = 0;
        }

        public void wsSendMsg(commandWS cws)
        {
            if (webSocket != null && connectedWS == 2) webSocket.Send(TVT.SerializeObject(cws));
        }

        /// <summary>Sends a command to EveryWhere players (their ids) through the server (its general command, 20).</summary>
        public void sendEVWMessage(List<int> ids, string message)
        {
            if (oserviceEVW == null) connectToEveryWhere();
            if (oserviceEVW == null) return;
            foreach (int id in ids)
            {
                try
                {
                    sources.BraraLinResponse r = oserviceEVW.genericMethod(20, id, 0, message, "");
                    if (r != null && r.error != null) TVT.AjouteDebug("sendEVWMessage " + id + ": " + r.error);
                }
                catch (Exception e)
                {
                    TVT.AjouteDebug("sendEVWMessage error: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The kind of a media file, as the property pages and the publication tell them apart: 0 picture, 3 web page,
        /// 4 stream, 5 PDF, 6 Kiss stream, 7 PowerPoint, 8 survey, 9 cinema, 10 Excel, 11 weather,
        /// 12 RSS, 1 any other (a video). A parameter file (.xml) is known by its subtype (defaut).
        /// </summary>
        public int trouveType(string name, string defaut)
        {
            switch (defaut ?? "")
            {
                case "url": case "mapbox": case "sharepoint": return 3;
                case "stream": return 4;
                case "kiss": return 6;
                case "question": return 8;
                case "cinema": return 9;
                case "meteo": return 11;
                case "rss": return 12;
            }
            switch (System.IO.Path.GetExtension(name ?? "").ToLowerInvariant())
            {
                case ".pdf": return (int)mediaType.PDF;
                case ".ppt": case ".pptx": case ".pps": case ".ppsx": return (int)mediaType.PPT;
                case ".xls": case ".xlsx": case ".xlsm": return 10;
            }
            return TVT.retourneTypeMedia(name) == (int)masterTVTClass.MEDIAITEM_TYPE.TVT_MEDIA_PICTURE ? 0 : 1;
        }

        /// <summary>Whether a video is encrypted when it is encoded: the station's option (bit 2 of bufVX[9]), for videos.</summary>
        public bool chercheSiDoitCrypterVideo(int id)
        {
            return getBitFromValue(TVT.tvt.tvto.bufVX[9], 2) && mil != null && mil.ContainsKey(id) && mil[id].type == 1;
        }

        /// <summary>Opens a media item: an e-design in the page editor, a design in the designer, any other in its own program.</summary>
        public void handleDoubleClick(MediaItems mi, int mode = 0)
        {
            if (mi == null) return;
            if (mi.type == 4) openPageEdit(1, "", true, mi.compteur, false);
            else if (mi.type == 0) startCompo(getFullName(mi.compteur), 0);
            else openLogfile(getFullName(mi.compteur), false);
        }

        /// <summary>Tells the EveryWhere server that the licences changed, so it reloads them (its command 31).</summary>
        public void SayLicencesHaveChanged()
        {
            if (oserviceEVW == null) return;
            try
            {
                oserviceEVW.genericMethod(31, 0, 0, "", "");
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("SayLicencesHaveChanged error: " + e.Message);
            }
        }

        /// <summary>Installs an update package: it is unpacked into QuaviZoUpdate (beside the program's folder), whose updater then replaces the program, which ends.</summary>
        public void MAJVersion(string zip)
        {
            try
            {
                string dir = TVT.BraraLinLocalDirectory + "\\QuaviZoUpdate";
                new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(zip, dir, null);
                lanceLancer("QuaviZoUpdate");
                Shutdown();
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("MAJVersion " + zip + " error: " + e.Message);
                TVTMessageBox(e.Message);
            }
        }

        /// <summary>The jobs file (prive\jobs.xml under BraraLinDir; on the server in client-server mode, through loadFile).</summary>
        private const string jobsFile = "prive\\jobs.xml";

        /// <summary>Loads the jobs (encodings, planned commands ...) into TVT.tvt.list_jobs.</summary>
        public void getScheduledJobsList()
        {
            string xml = loadFile(jobsFile, 0, false, 1);
            List<ScheduledJobs> l = xml == "" ? null : TVT.DeserializeObjectStringOrNull(xml, new List<ScheduledJobs>());
            TVT.tvt.list_jobs = l ?? new List<ScheduledJobs>();
            foreach (ScheduledJobs j in TVT.tvt.list_jobs) j.metArgument();
        }

        private void saveJobs()
        {
            saveFile(jobsFile, 0, TVT.SerializeObject(TVT.tvt.list_jobs), 1);
        }

        public ScheduledJobs getJob(int compteur)
        {
            return TVT.tvt.list_jobs.Find(j => j.compteur == compteur);
        }

        /// <summary>Saves a job: a new one (compteur 0) gets the next number; reload reads the list back after.</summary>
        public void updateOrCreateJob(ScheduledJobs job, bool reload)
        {
            job.faitArgument();
            int i = TVT.tvt.list_jobs.FindIndex(j => j.compteur == job.compteur && job.compteur != 0);
            if (i >= 0) TVT.tvt.list_jobs[i] = job;
            else
            {
                job.compteur = TVT.tvt.list_jobs.Count == 0 ? 1 : TVT.tvt.list_jobs.Max(j => j.compteur) + 1;
                TVT.tvt.list_jobs.Add(job);
            }
            job.modified = false;
            saveJobs();
            if (reload) getScheduledJobsList();
        }

        public void deleteJob(int compteur, bool reload)
        {
            TVT.tvt.list_jobs.RemoveAll(j => j.compteur == compteur);
            saveJobs();
            if (reload) getScheduledJobsList();
        }

        /// <summary>
        /// Queues the encoding of a media file (type 1 jobs, shown by the encoding window): the media item (level), the
        /// file (name), its thumbnail and source folder (Param4), the options (id: 1 keep, 2 encrypt) and crypt.
        /// </summary>
        public void createNewJob(int miID, string filename, string thumbnail, int options, string sourceDir, int crypt)
        {
            getScheduledJobsList();
            ScheduledJobs job = new ScheduledJobs();
            job.type = 1;
            job.name = filename;
            job.level = miID;
            job.id = options;
            job.recurType = crypt;
            job.user = user;
            job.Param4 = (thumbnail ?? "") + "|" + (sourceDir ?? "");
            updateOrCreateJob(job, false);
        }

        /// <summary>Creates a schedule level under parent (in the database, then in sll); its key, 0 when it fails.</summary>
        public int ScheduleLevelsAddSubLevel(int parent, string name, string paramSL, int masterLevel)
        {
            if (TVT.tvtEVW == null) return 0;
            int id = TVT.tvtEVW.ScheduleLevelsAddSubLevelSQL(TVT.myCompanyID, parent, name, paramSL, masterLevel);
            if (id == 0) return 0;
            ScheduleLevels sl = new ScheduleLevels();
            sl.compteur = id;
            sl.level = parent;
            sl.name = name;
            sl.paramSL = paramSL;
            sl.masterLevel = masterLevel;
            sl.company_ID = TVT.selectedCompaniesLevel;
            sl.putArgument();
            if (sll != null) sll[id] = sl;
            return id;
        }

        /// <summary>Saves a schedule level's name, settings and master level.</summary>
        public void ScheduleLevelsUpdate(ScheduleLevels sl)
        {
            sl.faitArgument();
            if (TVT.tvtEVW != null) TVT.tvtEVW.ScheduleLevelsUpdateSQL(sl, user);
            if (sll != null) sll[sl.compteur] = sl;
        }

        /// <summary>Clears what was published for a schedule level (its schedules folder), so that the next publication makes it all again.</summary>
        public void RAZPublishedScheduleLevel(ScheduleLevels sl)
        {
            string dir = TVT.BraraLinDir + "\\schedules\\" + sl.fullName;
            if (Directory.Exists(dir)) TVT.deleteDirectory(dir, true);
        }

        /// <summary>The level that holds the licence of schedule level id: itself or its nearest parent with one (0 when none has).</summary>
        public int chercheSiScheduleLevelMaitreAUneLicence(int id)
        {
            for (int n = 0; id != 0 && sll != null && sll.ContainsKey(id) && n < 1000; n++)
            {
                if (sll[id].licence != 0) return id;
                id = sll[id].level;
            }
            return 0;
        }

        /// <summary>The licences of a schedule level (prive\licences\ID{level}.xml, through loadFile).</summary>
        public List<TVTLicenceItem> getTVTLicencesItemList(int level)
        {
            string xml = loadFile("prive\\licences\\ID" + level + ".xml", 0, false, 1);
            List<TVTLicenceItem> l = xml == "" ? null : TVT.DeserializeObjectStringOrNull(xml, new List<TVTLicenceItem>());
            return l ?? new List<TVTLicenceItem>();
        }

        public void LicencesItemUpdateAll(ref TVTLicence licences)
        {
            saveFile("prive\\licences\\ID" + licences.level + ".xml", 0, TVT.SerializeObject(licences.ldi), 1);
        }

        /// <summary>Whether a licence number (its digits, dashes aside) is already in the list.</summary>
        public bool chercheSiLicenceExisteDeja(List<TVTLicenceItem> ldi, string numero)
        {
            return ldi != null && ldi.Exists(l => l.name != null && l.name.Replace("-", "") == numero);
        }

        /// <summary>The messages by their id (compteur).</summary>
        public Dictionary<int, TELREVEXMessage> getMMessages(List<TELREVEXMessage> list)
        {
            Dictionary<int, TELREVEXMessage> d = new Dictionary<int, TELREVEXMessage>();
            if (list != null) foreach (TELREVEXMessage m in list) if (m != null) d[m.compteur] = m;
            return d;
        }

        /// <summary>
        /// The schedules of a level for nbDays days from startDay, one a day, with their elements (as getDateSchedule
        /// keys them: mode 1 the permanent schedule of 1900-01-01, mode 2 the weekday, 1900-02-01 Monday to 1900-02-07
        /// Sunday, other modes the date). A day with none gets a new empty schedule, saved when it is changed.
        /// </summary>
        public List<Schedule> chercheSemaine(int scheduleLevel, DateTime startDay, int nbDays, int mode)
        {
            List<Schedule> l = new List<Schedule>();
            System.Data.SqlClient.SqlConnection c = null;
            try
            {
                if (TVT.tvtEVW != null)
                {
                    c = new System.Data.SqlClient.SqlConnection(TVT.tvtEVW.myConnectionString);
                    c.Open();
                }
                for (int col = 0; col < nbDays; col++)
                {
                    DateTime day = mode == 1 ? new DateTime(1900, 1, 1)
                        : mode == 2 ? new DateTime(1900, 2, 1 + ((startDay.Year == 1900 && startDay.Month == 2 ? startDay.Day - 1 : ((int)startDay.DayOfWeek + 6) % 7) + col) % 7)
                        : startDay.Date.AddDays(col);
                    Schedule found = null;
                    if (c != null)
                    {
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT CompteurS, SName, SDay, SDefaultSchedule, SType, SDValid, SLevel, lastModifiedDate FROM Schedules WHERE SLevel=@SLevel AND SDay=@SDay;", c))
                        {
                            cmd.Parameters.Add("@SLevel", System.Data.SqlDbType.Int).Value = scheduleLevel;
                            cmd.Parameters.Add("@SDay", System.Data.SqlDbType.DateTime).Value = day;
                            using (System.Data.SqlClient.SqlDataReader r = cmd.ExecuteReader())
                                if (r.Read()) found = TVT.tvtEVW.readScheduleSQL(r);
                        }
                        if (found != null) TVT.tvtEVW.readAllSElementOfScheduleSQL(ref c, found);
                    }
                    if (found == null)
                    {
                        found = new Schedule();
                        found.SLevel = scheduleLevel;
                        found.SDay = day;
                        found.SName = sll != null && sll.ContainsKey(scheduleLevel) ? sll[scheduleLevel].name : "";
                    }
                    l.Add(found);
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("chercheSemaine error: " + e.Message);
            }
            finally
            {
                if (c != null) c.Close();
            }
            return l;
        }

        /// <summary>
        /// Moves a media item (or, dir, a folder with all it holds) into folder dirID: in the database, and its file or
        /// folder on disk, whose path follows the folders (getFullName). False, and nothing moved, when it fails.
        /// </summary>
        private bool deplaceMediaItem(int id, int dirID, bool dir)
        {
            if (mil == null || !mil.ContainsKey(id) || !mil.ContainsKey(dirID)) return false;
            int oldLevel = mil[id].level;
            string from = getFullName(id);
            mil[id].level = dirID;
            string to = getFullName(id);
            try
            {
                if (TVT.modeServer != 1 && from != to)
                {
                    TVT.creeTousDirectory(to);
                    if (dir && Directory.Exists(from)) Directory.Move(from, to);
                    else if (!dir && File.Exists(from)) File.Move(from, to);
                }
                if (TVT.tvtEVW != null) TVT.tvtEVW.updateMILEltSQL(id, dirID);
                return true;
            }
            catch (Exception e)
            {
                mil[id].level = oldLevel;
                TVT.AjouteDebug("deplaceMediaItem " + from + " error: " + e.Message);
                TVTMessageBox(e.Message);
                return false;
            }
        }

        public bool MediaItemsMove(int id, int dirID)
        {
            return deplaceMediaItem(id, dirID, false);
        }

        public bool MediaItemsMoveDir(int id, int dirID)
        {
            return deplaceMediaItem(id, dirID, true);
        }

        public T FindVisualChild<T>(DependencyObject o) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
            {
                DependencyObject c = VisualTreeHelper.GetChild(o, i);
                if (c is T t) return t;
                T r = FindVisualChild<T>(c);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>Whether a media item is used by a schedule element (it is then kept, and the user told: message 620).</summary>
        public bool verifieSiMediasUtilise(int id)
        {
            if (TVT.tvtEVW == null) return false;
            try
            {
                using (System.Data.SqlClient.SqlConnection c = new System.Data.SqlClient.SqlConnection(TVT.tvtEVW.myConnectionString))
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM ScheduleElementItems WHERE MediaItemID=@MediaItemID;", c))
                {
                    cmd.Parameters.Add("@MediaItemID", System.Data.SqlDbType.Int).Value = id;
                    c.Open();
                    if (Convert.ToInt32(cmd.ExecuteScalar()) == 0) return false;
                }
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("verifieSiMediasUtilise error: " + e.Message);
                return false;
            }
            TVTMessageBox(TVT.getMessage(620));
            return true;
        }
    }
}
