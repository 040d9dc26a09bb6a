using System;
using System.IO;
using System.Net;
using System.Windows;

namespace QuaviZo
{
    /// <summary>
    /// QuaviZo's start (App.xaml): the command line, the engine, the options, then the main window Window1.
    /// </summary>
    public partial class App : Application
    {
        public Window1 W1;
        public int commandLineMode = 0;
        public string commandLineArg = "";
        public string commandLineArg1 = "";
        public string commandLineArg2 = "";
        public bool newCloud = false;
        public string newCloudLicence = "";
        public bool updateCloud = false;
        public int mustSetLangue = 0;
        public int modeFenlezo = 0;
        public int modeNouveau = 0;
        public int limitedVersion = 0;
        public bool modeFrench2 = false;
        public bool doitImportDatabase = false;
        public bool firstTime = true;
        public int nouveauModeConnexion = 0;
        public int nouveauModeConnexionSouvenir = 0;
        public string QuaviZoVersionNumber = "";
        public WebProxy myProxy;
        public sources.TVTOptions myTVTOptions;
        public sources.TVTLayoutOptions myTVTLayoutOptions;
        public sources.myBool SEMode = new sources.myBool();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // the program's own files (languages\, prive\ defaults) are read relative to its folder
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            commandLine cl = commandLine.parse(e.Args);
            commandLineMode = cl.mode;
            commandLineArg = cl.arg;
            commandLineArg1 = cl.arg1;
            commandLineArg2 = cl.arg2;
            newCloud = cl.newCloud;
            newCloudLicence = cl.licence;
            QuaviZoVersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            TELREVEX = new sources.masterTELREVEXClass();
            TVT = TELREVEX;
            double dx = SystemParameters.WorkArea.Width / 2 - 200;
            double dy = SystemParameters.WorkArea.Height / 2 - 150;

            if (cl.demo >= 0) startDemo(0, cl.demo);
            string startup = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/')) + @"\prive\QuaviZoConfigStartup";
            if (testeConfig())
            {
                initApp(0);
                Window1 w = new Window1();
                if (myTVTOptions.theme != "") DevExpress.Xpf.Core.ThemeManager.SetThemeName(w, myTVTOptions.theme);
                w.Show();
                MainWindow = w;
            }
            else if (Directory.Exists(startup))
            {
                // a cloud installation: the server chosen gives the options, then ChoixCloudFirstTime opens Window1
                new sources.ChoixCloudFirstTime().ShowDialog();
            }
            else
            {
                sources.ChoixLangue choixLangue = new sources.ChoixLangue(dx, dy);
                choixLangue.ShowDialog();
                // startNormal's dialogs are owned by the main window, which must be shown and open (a window created
                // while there is none would become the main window and its own owner): an empty window stands as it
                // until Window1 replaces it
                Window owner = new Window { WindowStyle = WindowStyle.None, ShowInTaskbar = false, Width = 0, Height = 0, Left = dx, Top = dy };
                owner.Show();
                MainWindow = owner;
                if (choixLangue.com != 0) startNormal(choixLangue.com, dx, dy);
                owner.Close();
            }
            // the program lives as long as its main window; with none (set-up cancelled) it ends here
            if (MainWindow is Window1) ShutdownMode = ShutdownMode.OnMainWindowClose;
            else Shutdown();
        }

        /// <summary>
        /// Loads the options (the defaults shipped in the program's prive folder on a first run) and the messages
        /// of the language (1 English, 2 French, 3 German; 0 the language of the options).
        /// </summary>
        public void initApp(int langue)
        {
            if (TVT == null)
            {
                TELREVEX = new sources.masterTELREVEXClass();
                TVT = TELREVEX;
            }
            foreach (string f in new[] { "QuaviZoOptions.xml", "QuaviZoLayoutOptions.xml" })
            {
                string to = TVT.BraraLinLocalTempDirectory + @"\prive\" + f;
                string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prive", f);
                if (!TVT.isFileExist(to) && File.Exists(shipped))
                {
                    TVT.creeTousDirectory(to);
                    File.Copy(shipped, to);
                }
            }
            loadConfig(langue);
        }
    }
}
