using System;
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

        public Window1()
        {
            myApp = Application.Current as App;
            myApp.W1 = this;
            InitializeComponent();
            // the media trees: 0 designs, 1 videos, 3 commands, 4 e-design, 5 databases (App.setMediaItemsTree types)
            myLoadOnDemand1.mode = 1;
            myLoadOnDemand2.mode = 3;
            myLoadOnDemand3.mode = 4;
            myLoadOnDemand4.mode = 5;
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
                databaseConnect(0);
                sce = 0;
            }
            if (myApp.commandLineMode != 0 && myApp.SEMode.Connect) myApp.executeCommand();
        }

        /// <summary>
        /// Signs in (mode 0), or signs in as the user App.loagAsUser (mode 1, ConnectAs), through the login window
        /// of the connection mode; on success the session's lists are loaded and the window shows them.
        /// </summary>
        public void databaseConnect(int mode)
        {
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
    }
}
