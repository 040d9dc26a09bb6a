/*
 * A WPF login window that collects a user name and password, fills them in from remembered options
 * or from a per-cloud credentials XML file, and checks them on a background thread. Pressing OK or
 * Return does not check anything directly. It starts a 100 ms DispatcherTimer, and the timer's
 * tick clears the app's user state, hides the form behind a progress display, copies the fields
 * into userName and myApp.userPassword, and runs a BackgroundWorker that calls
 * myApp.valideCredentials. The completion handler runs back on the UI thread and reads admin and
 * group. A value of 2 connects as master admin, 1 looks the user up in the TVT user list, and
 * anything else shows an error and restores the form. On success, the remembered options and the
 * per-cloud file are updated and com is set to 1 before the window closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace QuaviZo.sources
{

    public partial class EcranDatabaseAuthentification2 : Window
    {
        /// <summary>
        /// Result read by the caller after the window closes: it stays 0 unless a login succeeded,
        /// in which case it is 1.
        /// </summary>
        public int com = 0;
        /// <summary>
        /// Passed to valideCredentials as the Windows-mode flag; it is set when the first window
        /// pre-fills the OS account name, and cleared when each attempt completes.
        /// </summary>
        public bool modeWindows = false;
        /// <summary>
        /// Set when the credentials came from loagAsUser, so that a successful login does not write
        /// them to the per-cloud file.
        /// </summary>
        public bool doNotSave = false;
        public App myApp;
        /// <summary>
        /// Also serves as a guard: while it is non-null, clickOK starts nothing new, and it is
        /// reset to null only on a failed attempt.
        /// </summary>
        private DispatcherTimer messageTimer = null;
        /// <summary>
        /// Replaced by a fresh worker on every attempt in messageTimer_Tick.
        /// </summary>
        private BackgroundWorker bgwDownloader = new BackgroundWorker();


        /// <summary>
        /// group, admin and userName pass data between the UI thread and the worker: userName is
        /// copied from the text box before the worker starts, and admin and group are written by
        /// DoWork and read in RunWorkerCompleted.
        /// </summary>
        private string group = "";
        private int admin = 0;
        private string userName = "";

        public EcranDatabaseAuthentification2()
        {
            myApp = System.Windows.Application.Current as App;

            InitializeComponent();
            
            if (ScheduleSettings.name != "")
            {
                this.Title = ScheduleSettings.name ;
            }
            else {
                this.Title = myApp.TVT.getMessage(62); 
            }
            doNotSave = false;
            // Pre-filling is skipped when a login-as user is pending; Window_Loaded fills and
            // submits that case.
            if (myApp.loagAsUser == "")
            {
                // The 0x4000000 bit of nouveauModeConnexionSouvenir enables the remember check
                // box; without it, the box is hidden and nothing is restored.
                if ((myApp.nouveauModeConnexionSouvenir & 0x4000000) == 0x4000000)
                {
                    if (myApp.myTVTOptions.remembered == true)
                    {
                        Souvenir.IsChecked = true;
                        NameTVT.Text = myApp.myTVTOptions.user;
                        // The stored password is kept encrypted and is decrypted only to fill the
                        // password box.
                        if (myApp.myTVTOptions.password != "")
                            Password.Password = everyWhereDatabase.CryptorEngine.TVTDecrypt(myApp.myTVTOptions.password);
                        ButtonOK.Focus();
                    }
                }
                else
                {
                    Souvenir.Visibility = Visibility.Hidden;
                }
                // Runs after the remembered options, so a matching per-cloud entry overwrites the
                // user and password just restored.
                chargePourDorrera();


            }

            // In command-line mode, a form that already holds both fields logs in at once.
            if (myApp.commandLineMode != 0 && Password.Password != "" && NameTVT.Text != "")
                clickOK();
            else if (myApp.nouveauModeConnexion == 2 || myApp.modeFenlezo == 1)
            {
                // firstTime is used up once: the first window in Windows or modeFenlezo mode uses
                // the OS account name with an empty password and sets modeWindows, so that
                // Window_Loaded submits it.
                if (myApp.firstTime == true)
                {
                    myApp.firstTime = false;
                    NameTVT.Text = Environment.UserName;
                    Password.Password = "";
                    modeWindows = true;
                }
            }

        }
        public void mShow()
        {
            T1.Visibility = Visibility.Visible;
            T2.Visibility = Visibility.Visible;
            NameTVT.Visibility = Visibility.Visible;
            Password.Visibility = Visibility.Visible;
            ButtonOK.Visibility = Visibility.Visible;
            ButtonCancel.Visibility = Visibility.Visible;
            progress.Visibility = Visibility.Hidden;
            T3.Visibility = Visibility.Hidden;



        }
        public void mHide()
        {
            T1.Visibility = Visibility.Hidden;
            T2.Visibility = Visibility.Hidden;
            NameTVT.Visibility = Visibility.Hidden;
            Password.Visibility = Visibility.Hidden;
            Souvenir.Visibility = Visibility.Hidden;
            ButtonOK.Visibility = Visibility.Hidden;
            ButtonCancel.Visibility = Visibility.Hidden;
            progress.Visibility = Visibility.Visible;
            T3.Visibility = Visibility.Visible;
            ChoisirServer.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Reads prive\bonRetablissement.xml under the local directory only when it exists and a
        /// schedule name is set; a null load falls back to an empty list, and the first entry whose
        /// cloud equals ScheduleSettings.name fills both fields.
        /// </summary>
        public void chargePourDorrera()
        {
            string fichierDorrera = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
            if (File.Exists(fichierDorrera) && ScheduleSettings.name!= "")
            {
                ChoisirServer.Visibility = Visibility.Visible;
                HeadDorreraCredentials logons = new HeadDorreraCredentials();


                logons = logons.load(fichierDorrera);
                if (logons == null) logons = new HeadDorreraCredentials();
                if (logons.credentials.Count > 0) { 
                    for (int i = 0; i < logons.credentials.Count; i++)
                    {
                        DorreraCredential tc = logons.credentials[i];

                        if (tc.cloud == ScheduleSettings.name)
                        {
                            NameTVT.Text = tc.user;
                            if (tc.password != "") { 
                                Password.Password = everyWhereDatabase.CryptorEngine.TVTDecrypt(tc.password);
                                                            }
                            ButtonOK.Focus();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling calls remember(false), which clears stored credentials in every branch of
        /// remember instead of keeping them.
        /// </summary>
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            remember(false);
            Close();
        }

        /// <summary>
        /// Return in the name box logs in at once for "guest", compared case-insensitively, and
        /// otherwise moves focus to the password box.
        /// </summary>
        private void textboxKeyDown1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                    if (String.Compare(NameTVT.Text, "guest", StringComparison.OrdinalIgnoreCase) == 0)
                        clickOK();
                    else
                        Password.Focus();
                
            }
        }

        private void textboxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                clickOK();
            }
        }
        /// <summary>
        /// The window is closed before the app is asked to change server, so no result is read from
        /// it afterwards.
        /// </summary>
        private void clickChoisirServeur(object sender, RoutedEventArgs e)
        {
            this.Close();


            myApp.changerServeur("");

        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
        }

        /// <summary>
        /// With the remember bit set, credentials are stored only when fl is true and the box is
        /// checked, and every other case clears them; saveConfig runs on every call in that branch.
        /// Without the bit, saved values are cleared, and saved, only if some remain.
        /// </summary>
        public void remember(bool fl)
        {
            if ((myApp.nouveauModeConnexionSouvenir & 0x4000000) == 0x4000000)
            {
                if (Souvenir.IsChecked == true)
                {
                    if (fl == true)
                    {
                        myApp.myTVTOptions.user = NameTVT.Text;
                        if (Password.Password != "")
                            myApp.myTVTOptions.password = everyWhereDatabase.CryptorEngine.TVTEncrypt(Password.Password);
                        else
                            myApp.myTVTOptions.password = "";
                        myApp.myTVTOptions.remembered = true;
                    }
                    else
                    {
                        myApp.myTVTOptions.user = "";
                        myApp.myTVTOptions.password = "";
                        myApp.myTVTOptions.remembered = false;
                    }
                }
                else
                {
                    myApp.myTVTOptions.user = "";
                    myApp.myTVTOptions.password = "";
                    myApp.myTVTOptions.remembered = false;
                }
                myApp.saveConfig();
            }
            else
            {
                if (myApp.myTVTOptions.user != "" || myApp.myTVTOptions.password != "")
                {
                    myApp.myTVTOptions.user = "";
                    myApp.myTVTOptions.password = "";
                    myApp.myTVTOptions.remembered = false;
                    myApp.saveConfig();
                }
            }
        }
        /// <summary>
        /// Only acts if the file already exists. Every entry for the current cloud is updated and
        /// the file is rewritten only when its user or encrypted password differs. found stays true
        /// only when no entry matched, and then a new entry is appended. For example, an entry for
        /// cloud A with user x, logged in as y under A, is rewritten once; under cloud B, a new
        /// entry is added.
        /// </summary>
        public void sauvePourDorrera()
        {
            string fichierDorrera = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
            if (File.Exists(fichierDorrera) && ScheduleSettings.name != "")
            {
                HeadDorreraCredentials logons = new HeadDorreraCredentials();


                logons = logons.load(fichierDorrera);
                if (logons == null) logons = new HeadDorreraCredentials();
                bool found = true;
                string hisPass= everyWhereDatabase.CryptorEngine.TVTEncrypt(Password.Password);
                if (logons.credentials.Count > 0)
                {
                    for (int i = 0; i < logons.credentials.Count; i++)
                    {
                        DorreraCredential tc = logons.credentials[i];

                        if (tc.cloud == ScheduleSettings.name)
                        {
                            if (NameTVT.Text != tc.user || hisPass != tc.password)
                            {
                                tc.user = NameTVT.Text;
                                tc.password = hisPass;
                                logons.write(fichierDorrera);
                            }
                            found = false;
                        }
                    }
                }
                if (found == true)
                {
                    DorreraCredential newlog = new DorreraCredential();
                    newlog.user = NameTVT.Text;
                    newlog.password = hisPass;
                    newlog.cloud = ScheduleSettings.name;
                    logons.credentials.Add(newlog);
                    logons.write(fichierDorrera);
                }
            }
        }
        /// <summary>
        /// Repeated clicks while a check is running are ignored because the timer already exists;
        /// the real work happens in messageTimer_Tick about 100 ms later on the UI thread.
        /// </summary>
        private void clickOK()
        {
            if (messageTimer == null)
            {
                messageTimer = new DispatcherTimer();
                messageTimer.Tick += new EventHandler(messageTimer_Tick);
                messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                messageTimer.Start();
            }


        }
        private void bgwDownloader_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {


            modeWindows = false;
            // When valideCredentials returns a group, the typed name is kept as originalUserName
            // while the user-list lookup below uses the group.
            if (group != "") myApp.originalUserName = NameTVT.Text;
            if (admin == 2)
            {
                // A master-admin login turns modeFenlezo 2 back to 0; other values are left as
                // they are.
                if (myApp.modeFenlezo == 2)
                    myApp.modeFenlezo = 0;
                myApp.masterAdmin = true;
                com = 1;
                remember(true);
                myApp.sayIAmConnected();
                if (!doNotSave)
                    sauvePourDorrera();
                this.Close();

            }
            else
            {
                if (admin == 1)
                {
                    if (myApp.TVT.tvt != null && myApp.TVT.tvt.TVTUserL != null)
                    {
                        string lookupName = NameTVT.Text;
                        if (group != "")
                        {
                            lookupName = group;
                        }
                        // The first case-insensitive name match wins; bit 2 of its flag also
                        // grants masterAdmin, and configureUserFinal gets the list index.
                        for (int i = 0; i < myApp.TVT.tvt.TVTUserL.Count; i++)
                        {

                            if (String.Compare(lookupName, myApp.TVT.tvt.TVTUserL[i].Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                myApp.myTVTUser = myApp.TVT.tvt.TVTUserL[i];
                                bool flagi = (bool)myApp.getBitFromValue(myApp.myTVTUser.flag, 2);
                                if (flagi) myApp.masterAdmin = true;
                                myApp.configureUserFinal(i);
                                remember(true);
                                myApp.sayIAmConnected();
                                com = 1;
                                if (!doNotSave) { 
                                    sauvePourDorrera();
                                }
                                Close();
                                return;
                            }
                        }

                    }
                }
                // Reached when admin is neither 1 nor 2, when the user list is missing, or when no
                // name matched; the password is cleared and the timer dropped, so the next OK
                // starts a new attempt.
                myApp.TVTMessageBox(myApp.TVT.getMessage(63));

                Password.Password = (string)"";
                mShow();
                messageTimer = null;
            }
        }
        private void bgwDownloader_DoUpload(object sender, DoWorkEventArgs e)
        {

            // Runs on the worker thread, so it reads the copied userName and myApp.userPassword
            // rather than the controls; group is filled by reference.
            admin = myApp.valideCredentials(userName, myApp.userPassword, modeWindows, ref group);

        }
        /// <summary>
        /// Stopping first makes each timer fire once. The app's user state is reset before the
        /// check, so a failed attempt leaves no previous user connected.
        /// </summary>
        void messageTimer_Tick(object sender, EventArgs e)
        {
            messageTimer.Stop();

            myApp.user = 0;
            myApp.userGroup = 0;
            myApp.masterAdmin = false;
            myApp.myTVTUser = null;
            mHide();
            if (!myApp.firstTime)
            { 
                if (myApp.nouveauModeConnexion == 2 || myApp.modeFenlezo == 1)
                {
                    // After the first window, an empty password in Windows or modeFenlezo mode
                    // falls back to the Windows account name.
                    if (NameTVT.Text != Environment.UserName)
                    {
                        if (Password.Password == "")
                            NameTVT.Text = Environment.UserName;
                    }
                }

            }
            myApp.originalUserName = "";

            // Copied here on the UI thread because the worker must not read WPF controls.
            userName = NameTVT.Text;
            myApp.userPassword = Password.Password;


            // A new worker per attempt means handlers are attached to each worker only once.
            bgwDownloader = new BackgroundWorker();
            bgwDownloader.WorkerReportsProgress = true;
            bgwDownloader.WorkerSupportsCancellation = true;
            bgwDownloader.DoWork += new DoWorkEventHandler(bgwDownloader_DoUpload);
            bgwDownloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwDownloader_RunWorkerCompleted);
            bgwDownloader.RunWorkerAsync();

        }

        private void NameTVT_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Up to three triggers may call clickOK: an existing prive\wallConfig.txt, modeWindows,
        /// and a pending loagAsUser. Only the first one starts a check, because of the timer guard.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string fichierDorrera = myApp.TVT.BraraLinLocalDirectory + "\\prive\\wallConfig.txt";
            if (System.IO.File.Exists(fichierDorrera))
            {
                clickOK();
            }
            if (modeWindows == true)
                clickOK();
            if (myApp.loagAsUser != "")
            {
                NameTVT.Text = myApp.loagAsUser;
                Password.Password = myApp.loagAsPassword;
                // loagAsUser is cleared so that it is used once; its credentials are submitted
                // but, with doNotSave set, not written to the per-cloud file.
                myApp.loagAsUser = "";
                doNotSave = true;
                clickOK();
            }
        }
    }
}
