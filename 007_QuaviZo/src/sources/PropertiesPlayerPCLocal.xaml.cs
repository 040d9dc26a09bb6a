/*
 * A WPF settings page for one player-PC schedule level. On load it takes the index in
 * objectEcranParam, picks that level from the application's list, and fills the name, IP address,
 * port and "compte" checkbox. Apply writes back only the values that changed and notifies the
 * application. Three buttons act on the same level: a maintenance command through an XML file and
 * a helper executable, sending a published schedule, and a reset command. Each of these buttons is
 * refused when modeServer is 1, and each relies on Page_Loaded having set SL.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


namespace QuaviZo.sources
{ 
    public partial class PropertiesPlayerPCLocal : CustomPage
    {
        App myApp;
        /// <summary>
        /// Static, so a new instance of this page reopens on the tab last chosen.
        /// </summary>
        static int selIndex;

        /// <summary>
        /// Stays 0 until Page_Loaded has restored the tab, so selection events raised while the
        /// page is built or restored don't overwrite selIndex.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// Null until loading succeeds; updateParams checks this, but the button handlers use SL
        /// directly.
        /// </summary>
        public ScheduleLevels SL = null;

        public PropertiesPlayerPCLocal()
        {
            modeRun = 0;

            InitializeComponent();

            myApp = System.Windows.Application.Current as App;
            this.DataContext = this;
        }

        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);

            myTabControl.SelectedIndex = selIndex;

            modeRun = 1;
            // Any failure here is swallowed, such as a non-int parameter or an index outside the
            // list, and the remaining controls keep their defaults.
            try
            {
                int i = (int)myApp.wTELREVEXProperties.objectEcranParam;
                SL = myApp.sll[i];

                name.Text = SL.name;

                IPAddress.Text = SL.prendParamPlayerPC("adresseIP");

                IPPort.Text = SL.prendParamPlayerPC("m_port");

                String f = SL.prendParamPlayerPC("compte");
                // Only the exact string "1" checks the box; any other stored value clears it.
                if (f == "1") doNot.IsChecked = true; else doNot.IsChecked = false;

            }
            catch
            {
            }

        }

        /// <summary>
        /// Compares each control with the stored value and writes only differences. pp marks a
        /// rename and pp2 any other change; either one triggers a single ScheduleLevelsUpdate, and
        /// only a rename rebuilds the level list in W1.
        /// </summary>
        public void updateParams()
        {
            bool pp = false;
            bool pp2 = false;
            if (SL != null)
            {
                if (name.Text != SL.name)
                { 
                    // Called before SL.name is replaced, so it receives the level still holding
                    // its old name.
                    myApp.PlayerPCRename(SL, name.Text);
                    SL.name = name.Text;
                    SL.metParamPlayerPC("name", name.Text);
                    pp = true;
                }

                if (IPAddress.Text != SL.prendParamPlayerPC("adresseIP"))
                {
                    SL.metParamPlayerPC("adresseIP", IPAddress.Text);
                    pp2 = true;
                }
                if (IPPort.Text != SL.prendParamPlayerPC("m_port"))
                {
                    SL.metParamPlayerPC("m_port", IPPort.Text);
                    pp2 = true;
                }

                String f = SL.prendParamPlayerPC("compte");
                bool ff = false;
                if (f == "1") ff = true;
                if (doNot.IsChecked != ff)
                {
                    // Unchecked is stored as an empty string rather than "0", which the load rule
                    // reads back as unchecked.
                    if (doNot.IsChecked == true) SL.metParamPlayerPC("compte", "1"); else SL.metParamPlayerPC("compte", ""); 
                    pp2 = true;
                }


                if (pp2 || pp)
                {
                    myApp.ScheduleLevelsUpdate(SL);
                }

            }
            // Outside the null check, but pp can only be set when SL is not null.
            if (pp)
            {
                myApp.W1.initScheduleLevelsList(1, true, 0);
            }
        }

        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }

        }

        private void clickApply(object sender, System.Windows.RoutedEventArgs e)
        {
            updateParams();
        }

        private void clickMaintenance(object sender, System.Windows.RoutedEventArgs e)
        {
            if (myApp.TELREVEX.modeServer == 1) 
            {
                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(884));
                return;
            }

            // Built from the level's current name, so it follows a rename only after it has been
            // applied.
            String cheminDst = myApp.TELREVEX.BraraLinDir + "\\prive\\Distants\\" + SL.name + ".dst";

            
            EcranCommandParams EC = new EcranCommandParams();
            EC.typeCommande = 2;
            EC.nomDiffuseur = cheminDst;
            System.Windows.Interop.HwndSource hwndSource = System.Windows.PresentationSource.FromVisual(myApp.W1) as System.Windows.Interop.HwndSource;
            // The main window handle is passed as an int, parsed from its string form.
            EC.hwnd = int.Parse(hwndSource.Handle.ToString());
            // Written before the process is started below.
            EC.write(myApp.TELREVEX.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");

            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
            info.FileName = "QuaviZoCommand.exe";
            cheminDst = myApp.TELREVEX.BraraLinLocalDirectory + "\\prive";
            info.WorkingDirectory = cheminDst;
            info.UseShellExecute = true;
            System.Diagnostics.Process ps = System.Diagnostics.Process.Start(info);

            // Only releases this process handle; it does not wait for the command to finish.
            if (ps != null)
            {
                ps.Close();
                ps.Dispose();
                ps = null;
            }

        }

        private void clickSendSchedule(object sender, System.Windows.RoutedEventArgs e)
        {
            if (myApp.TELREVEX.modeServer == 1)
            {
                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(884));
                return;
            }
            
            int iqa = 0;
            // Holding Control alone while clicking sets iqa to 1, which is passed on to the send
            // dialog.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // cas qa = 1
                iqa = 1;
            }

            myApp.W1.SchedulePublish_ExecutedForLocal(2);

            // 0 means no column is selected and nothing more happens; otherwise column n maps to
            // date index n-1, so column 3 uses getDateSchedule(2).
            int currentColonne = myApp.W1.getColonneSelectionnee();
            if (currentColonne != 0)
            {
                DateTime du = myApp.getDateSchedule(currentColonne - 1);
                String nomSchedule = null;
                List<TVTSInfoFile> mesfiles = new List<TVTSInfoFile>();
                String fichierLog = "";
                nomSchedule = myApp.publish(du, myApp.selectedScheduleLevel, myApp.selectedScheduleLevel, false, ref mesfiles, true, 0, 0, ref fichierLog);

                // A null or empty result means publishing produced nothing, so message 173 is
                // shown instead of the dialog.
                if ((nomSchedule == null) || (nomSchedule == ""))
                {
                    myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(173));
                    return;
                }

                sendScheduleToPlayerPC msc = new sendScheduleToPlayerPC(myApp.TELREVEX.getMessage(282), du, 1, myApp.selectedScheduleLevel, SL, iqa, 0);
                msc.Owner = System.Windows.Application.Current.MainWindow;
                msc.ShowDialog();
            }
            
        }

        private void clickResetSchedule(object sender, System.Windows.RoutedEventArgs e)
        {
            if (myApp.TELREVEX.modeServer == 1)
            {
                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(884));
                return;
            }
            

            // Opens a modal dialog owned by the main window, with SL as its target.
            sendCommandToPlayerPC msc = new sendCommandToPlayerPC(myApp.TELREVEX.getMessage(687), SL, 1);
            msc.Owner = System.Windows.Application.Current.MainWindow;
            msc.ShowDialog();
        }
    }
}
