using System;
using System.Collections.Generic;
using System.Linq;
using QuaviZo.sources;
using System.Windows;
using System.Windows.Interop;
using DevExpress.Xpf.Ribbon;

namespace QuaviZo
{
    /// <summary>
    /// The main window's start: App.W1, the ribbon commands, the Win32 message hook (WndProc), then the
    /// connection to the database or the server, and the head-less job of the command line.
    /// </summary>
    public partial class Window1 : DXRibbonWindow
    {
        private static readonly DependencyPropertyKey UserNamePropertyKey = DependencyProperty.RegisterReadOnly("UserName", typeof(string), typeof(Window1), new PropertyMetadata(""));
        public static readonly DependencyProperty UserNameProperty = UserNamePropertyKey.DependencyProperty;

        /// <summary>1 while a connection is being made (ConnectDisconnect, ConnectAs).</summary>
        private int sce = 0;
        public int hwndMedialooks = 0;
        public bool readyToUpdateSize = false;
        public bool doitOpening = false;
        public System.Windows.Threading.DispatcherTimer messageTimerForPublish;
        public SchedulerCanvas MyScheduler;
        private System.ComponentModel.BackgroundWorker myBackgroundWorker;
        private System.Windows.Threading.DispatcherTimer messageTimerBackground;
        private ScreenCaptureDoIt ScreenCaptureDoItW;

        /// <summary>Window1.xaml sets no event in a style, so no style part is connected.</summary>
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
        }

        public Window1()
        {
            myApp = Application.Current as App;
            myApp.W1 = this;
            InitializeComponent();
            InitializeRibbonCommands();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (loaded) return;
            loaded = true;
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            // the first thing the window does is connect, as ConnectDisconnect does
            if (sce == 0)
            {
                sce = 1;
                try { databaseConnect(0); }
                finally { sce = 0; }
            }
            if (myApp.commandLineMode != 0 && myApp.SEMode.Connect) myApp.executeCommand();
        }

        /// <summary>
        /// Signs in (mode 0), or signs in as the user App.loagAsUser (mode 1, ConnectAs), through the login window
        /// of the connection mode. The session (TVTSession: the users and the options row the login window checks, the
        /// media items, schedule levels and playlists) is read first, from the database or, in client-server mode, from
        /// the server; on success its lists are loaded and the window shows them.
        /// </summary>
        public void databaseConnect(int mode)
        {
            masterTVTClass TVT = myApp.TVT;
            TVTSession session = null;
            if (TVT.modeServer == 1) session = myApp.loadSessionFromServer();
            else
            {
                // the local database of the options (executeConfig: typeDB) and the session of the options' company
                string source = TVT.BraraLinLocalDirectory + @"\prive\QuaviZo." + TVT.extDB;
                if (TVT.typeDB == 2)
                {
                    source = myApp.decryptString(myApp.myTVTOptions.sqlName);
                    TVT.sqlOptions = myApp.decryptString(myApp.myTVTOptions.sqlOptions);
                    TVT.sqlPrefix = myApp.myTVTOptions.sqlPrefix;
                }
                try
                {
                    TVT.tvtEVW = new BraraLinLocalDatabase(TVT, source, "TVTS");
                    session = TVT.tvtEVW.getSessionSQL(myApp.decryptString(myApp.myTVTOptions.serverCompany));
                }
                catch (Exception e)
                {
                    TVT.AjouteDebug("databaseConnect " + source + " error: " + e.Message);
                }
            }
            (session ?? new TVTSession()).apply(TVT);
            int com;
            if (myApp.nouveauModeConnexion != 0 || myApp.modeFenlezo == 1 || myApp.commandLineMode != 0 || mode == 1)
            {
                sources.EcranDatabaseAuthentification2 auth = new sources.EcranDatabaseAuthentification2();
                auth.Owner = this;
                auth.ShowDialog();
                com = auth.com;
            }
            else
            {
                sources.EcranDatabaseAuthentification auth = new sources.EcranDatabaseAuthentification();
                auth.Owner = this;
                auth.ShowDialog();
                com = auth.com;
            }
            if (com != 1) return;
            myApp.SEMode.Connect = true;
            UserName = myApp.myTVTUser != null ? myApp.myTVTUser.Name : "";
            myApp.fabriquePaletteCouleur();
            myApp.sll = (session?.levels ?? new List<ScheduleLevels>()).ToDictionary(l => l.compteur);
            myApp.sgl = (session?.groups ?? new List<ScheduleGroups>()).ToDictionary(g => g.compteur);
            initListes();
            updateGrille(0, true, 0);
            myApp.showMenu(0);
            if (myApp.myTVTOptions.startEVW) myApp.connectToEveryWhere();
        }

        /// <summary>Closes the session; the ribbon returns to the home page with nothing loaded.</summary>
        public void databaseDisConnect(bool fl)
        {
            if (!myApp.SEMode.Connect) return;
            closecapture(false);
            myApp.SEMode.Connect = false;
            myApp.myTVTUser = null;
            myApp.masterAdmin = false;
            myApp.user = 0;
            myApp.userGroup = 0;
            UserName = "";
            if (fl) MenuPrincipal.IsSelected = true;
        }

        private void myBackgroundWorkerClose()
        {
            if (myBackgroundWorker != null && myBackgroundWorker.IsBusy) myBackgroundWorker.CancelAsync();
            myBackgroundWorker = null;
        }

        private void messageTimerBackgroundClose()
        {
            if (messageTimerBackground != null) messageTimerBackground.Stop();
            messageTimerBackground = null;
        }

        /// <summary>Puts the panels back in the layout the program starts with.</summary>
        public void defaultPositions()
        {
            myApp.showMenu(0);
            MenuPrincipal.IsSelected = true;
        }

        /// <summary>The Medialooks player has quit: it is no longer the preview player (hwndMedialooks is 0).</summary>
        private void closeMedialooks()
        {
            myApp.TVT.AjouteDebug("closeMedialooks");
        }

        public void startTimerForPublish()
        {
            messageTimerForPublish = new System.Windows.Threading.DispatcherTimer();
            messageTimerForPublish.Interval = TimeSpan.FromMinutes(1);
            messageTimerForPublish.Tick += (s, a) =>
            {
                messageTimerForPublish.Stop();
                SchedulePublish_Executed(this, null);
            };
            messageTimerForPublish.Start();
        }

        /// <summary>The media tree of a media type: 0 designs, 1 videos, 3 commands, 4 e-design, 5 databases.</summary>
        private LoadOnDemandDemoControl tree(int type)
        {
            switch (type)
            {
                case 1: return myLoadOnDemand1;
                case 3: return myLoadOnDemand2;
                case 4: return myLoadOnDemand3;
                case 5: return myLoadOnDemand4;
                default: return myLoadOnDemand;
            }
        }

        /// <summary>Loads the session's lists and fills the trees of the window with them.</summary>
        public void initListes()
        {
            myApp.mil = myApp.TVT.getMediaItems(myApp.TVT.tvt.list_mil, myApp.myTVTUser);
            myApp.chargeApplicationsMessages();
            myApp.tvmpl = myApp.getMMessages(myApp.TVT.tvt.list_tvmpl);
            foreach (int type in new[] { 0, 1, 3, 4, 5 }) tree(type).initControl(type, 0);
            myScheduleGroupsControl.initControl();
            myApplicationsControl.initControl();
            myMMessagesControl.initControl(myApp.wDashMessagesWindow ?? (myApp.wDashMessagesWindow = new DashMessagesWindow()));
            initScheduleLevelsList(0, true, 0);
        }

        /// <summary>Rebuilds the sites tree and selects the level chosen (App.selectedScheduleLevel); fl also redraws the schedule.</summary>
        public void initScheduleLevelsList(int mode, bool fl, int appel)
        {
            myScheduleLevelsControl.initControl();
            if (myApp.selectedScheduleLevel != 0) myScheduleLevelsControl.myselectItem(myApp.selectedScheduleLevel);
            if (fl && mode != 0) updateGrille(0, true, appel);
        }

        /// <summary>Shows a media item changed elsewhere (its name, its thumbnail) in its tree.</summary>
        public void changeNode(MediaItems mi)
        {
            if (mi != null) tree(mi.type).myUpdateItem(mi);
        }

        /// <summary>Adds a new media item (or folder) under its folder in its tree.</summary>
        public void createNode(MediaItems mi)
        {
            if (mi == null || !myApp.mil.ContainsKey(mi.level)) return;
            object parent = myApp.mil[mi.level]._tvivm;
            if (parent == null) return;
            if (mi.dirType == 0) tree(mi.type).addElement(parent, mi.compteur);
            else tree(mi.type).addNode(parent, mi.compteur);
        }

        /// <summary>The day column selected in the schedule (1 to DayNumber), 0 when none is or no schedule is open.</summary>
        public int getColonneSelectionnee()
        {
            return MyScheduler != null ? MyScheduler.getColonneSelectionnee() : 0;
        }

        /// <summary>
        /// Redraws the schedule of the level chosen (App.selectedScheduleLevel) for the days shown
        /// (ScheduleSettings.startDay, DayNumber); mode 1 first rereads the level's settings.
        /// </summary>
        public void updateGrille(int mode, bool fl, int appel)
        {
            if (!myApp.SEMode.Connect || myApp.selectedScheduleLevel == 0) return;
            myApp.AjouteDebugPart("updateGrille mode=" + mode + " appel=" + appel);
            if (mode == 1 && myApp.sll.ContainsKey(myApp.selectedScheduleLevel)) myApp.setScheduleSettingsOptions();
            myApp.TVT.tvt.sl = myApp.chercheSemaine(myApp.selectedScheduleLevel, ScheduleSettings.startDay, ScheduleSettings.DayNumber, ScheduleSettings.MasterMode);
            if (MyScheduler != null) MyScheduler.updateGrid();
        }

        /// <summary>
        /// Saves the schedules shown before they are left (mode 1) or on request; when fl is false the user is asked first.
        /// </summary>
        public void regardeModif(int mode, bool fl)
        {
            if (!myApp.SEMode.Connect || myApp.TVT.tvt.sl == null || myApp.TVT.tvtEVW == null) return;
            if (!fl && myApp.TVTMessageBox(myApp.TVT.getMessage(1617), myApp.TVT.getMessage(17), 0) != MessageBoxResult.Yes) return;
            for (int i = 0; i < myApp.TVT.tvt.sl.Count; i++)
            {
                sources.Schedule s = myApp.TVT.tvt.sl[i];
                myApp.TVT.tvtEVW.updateScheduleOuCreeSQL(ref s, myApp.user);
            }
        }

        /// <summary>Publishes the schedule of the level chosen for the day selected (mode 2: saved for the local player, the preview).</summary>
        public void SchedulePublish_ExecutedForLocal(int mode)
        {
            int colonne = getColonneSelectionnee();
            if (colonne == 0) colonne = 1;
            List<sources.TVTSInfoFile> files = new List<sources.TVTSInfoFile>();
            string second = "";
            regardeModif(1, true);
            string nom = myApp.publish(myApp.getDateSchedule(colonne - 1), myApp.selectedScheduleLevel, myApp.selectedScheduleLevel, mode == 2, ref files, true, 0, 0, ref second);
            if (string.IsNullOrEmpty(nom)) myApp.TVTMessageBox(myApp.TVT.getMessage(173));
        }

        /// <summary>Publishes the day of date dt (place: its column) in the publication mode asked (the command line's job 3).</summary>
        public void SchedulePublishOne(int modePublish, DateTime dt, int place)
        {
            List<sources.TVTSInfoFile> files = new List<sources.TVTSInfoFile>();
            string second = "";
            myApp.report = "";
            string nom = myApp.publish(dt, myApp.selectedScheduleLevel, myApp.selectedScheduleLevel, modePublish == 0, ref files, true, 0, 0, ref second);
            myApp.report += "\r\n" + myApp.TVT.getMessage(1352) + nom;
        }

        /// <summary>
        /// Publishes the level and its sub-levels for nbreWeeks weeks from the first day shown, then makes the players'
        /// files (publishTVSlideLocal); zip, when given, also receives the published files.
        /// </summary>
        public void SchedulePublishAll1(int level, int modePublish, int nbreWeeks, bool addLanguageCode, string zip)
        {
            regardeModif(1, true);
            myApp.report = "";
            if (nbreWeeks < 1) nbreWeeks = 1;
            string filename = "";
            List<string> ls = new List<string>();
            List<sources.TVTSInfoFile> lsTVSlide = new List<sources.TVTSInfoFile>();
            List<sources.TVTSInfoFile> tvtsIL = new List<sources.TVTSInfoFile>();
            for (int w = 0; w < nbreWeeks; w++)
                myApp.publishHead(ScheduleSettings.startDay, level, ref filename, ref ls, ref lsTVSlide, ref tvtsIL, true, 0, w, false, false);
            myApp.publishTVSlideLocal(lsTVSlide);
            if (!string.IsNullOrEmpty(zip))
                myApp.CompressZipFileWithRacine(zip, tvtsIL.ConvertAll(f => f.name), myApp.TVT.BraraLinDir, true);
            if (myApp.commandLineMode == 0) myApp.TVTMessageBox(myApp.report);
        }

        /// <summary>
        /// The properties window of the schedule of the column selected (its default flag), as the ribbon, a double click
        /// on a day and the Apply button of the schedule's page (page 3, which shows the column) ask for it.
        /// </summary>
        public void ScheduleProperties1()
        {
            int colonne = MyScheduler == null ? 0 : MyScheduler.getColonneSelectionnee();
            if (colonne < 1 || colonne > myApp.TVT.tvt.sl.Count) return;
            sources.SchedulePropertiesW w = new sources.SchedulePropertiesW(myApp.TVT.tvt.sl[colonne - 1]);
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>What was last sent to the Medialooks player: 3 a playlist, 4 a schedule element.</summary>
        private int medialooksMode = 0;

        private string medialooksFile()
        {
            return myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\medialooks.xml";
        }

        /// <summary>
        /// Sends clips to the Medialooks preview player (mode 3 a playlist, 4 a schedule element, id its compteur): they
        /// are written to the exchange file, then announced by message.
        /// </summary>
        public void setFilesMedialooks(List<medialooksExchangeLigne> lines, int mode, int id)
        {
            if (hwndMedialooks == 0) return;
            medialooksExchange gp = new medialooksExchange();
            gp.lignes = lines;
            myApp.TVT.creeTousDirectory(medialooksFile());
            myApp.TVT.SerializeObject(gp, medialooksFile());
            medialooksMode = mode;
            PostMessage((IntPtr)hwndMedialooks, 0x0400 + 117, (IntPtr)mode, (IntPtr)id);
        }

        /// <summary>Previews a playlist in the Medialooks player from its item cur.</summary>
        public void previewGroup(ScheduleGroups sg, int cur)
        {
            if (hwndMedialooks == 0 || sg == null) return;
            if (myApp.wscheduleGroupParameters != null) myApp.wscheduleGroupParameters.putMedialooks();
            PostMessage((IntPtr)hwndMedialooks, 0x0400 + 117, (IntPtr)5, (IntPtr)cur);
        }

        /// <summary>The player wrote its in and out points back to the exchange file: they go to what was sent.</summary>
        private void receiveMessageFromMedialooks()
        {
            medialooksExchange gp = myApp.TVT.DeserializeObject(medialooksFile(), (medialooksExchange)null);
            if (gp == null) return;
            if (medialooksMode == 3 && myApp.wscheduleGroupParameters != null) myApp.wscheduleGroupParameters.updatePEPSFromMedialooks(gp);
            if (medialooksMode == 4 && myApp.wPropertiesSE != null) myApp.wPropertiesSE.updatePEPSFromMedialooks(gp);
        }

        /// <summary>An item of the views was deleted by the zone editor (WndProc M_MLPLAYER+3, 15): the media shown are read again.</summary>
        private void messageFromZone(int mode)
        {
            RibbonCommand_MediaUpdate();
        }

        /// <summary>
        /// The designer received or stopped editing a design (WndProc 12380, value v): the design it names in
        /// QuaviZoDesign.txt goes to the server in client-server mode (when it is a file of the user directory), and
        /// its item is shown again.
        /// </summary>
        private void messageFromDesigner(int mode, int v)
        {
            string f = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoDesign.txt";
            string design = System.IO.File.Exists(f) ? System.IO.File.ReadLines(f, System.Text.Encoding.Default).FirstOrDefault() : null;
            if (string.IsNullOrEmpty(design)) return;
            myApp.TVT.AjouteDebug("messageFromDesigner " + mode + "," + v + ": " + design);
            if (myApp.TVT.modeServer == 1 && design.StartsWith(myApp.TVT.BraraLinLocalUserDirectory, StringComparison.CurrentCultureIgnoreCase))
            {
                myApp.saveDesignToServer(design, 0, 0, 0);
                return;
            }
            int id = myApp.getIDFromName(0, design, false);
            if (id != 0) changeNode(myApp.mil[id]);
        }

        /// <summary>Refreshes the media of the tree shown from its folder on disk (WndProc 9, TemplateC2).</summary>
        private void RibbonCommand_MediaUpdate()
        {
            if (selectedTree() is LoadOnDemandDemoControl t)
                LoadOnDemandDemoControl.LoadOnDemandDemo_UpdateDirectory.Execute(null, t);
        }
    }
}
