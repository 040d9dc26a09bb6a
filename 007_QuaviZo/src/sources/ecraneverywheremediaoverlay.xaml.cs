/*
 * Shows a dialog for choosing one media item and sending overlay commands about it to the sessions
 * passed in by the caller. The chosen media id and its level are kept on the App object, so the
 * choice is restored the next time the window opens. Preload, show and clear each fill a
 * GeneralParams with a command number and values, then pass it to sendGeneralCommand. That method
 * serializes the object to Base64 and, depending on the app's send mode, either schedules it as a
 * job or sends it at once through a dialog.
 */
using System.Collections.Generic;
using System.Windows;
using System;
using System.Windows.Controls;
using System.IO;
using System.Globalization;
using System.Text;
using DevExpress.Mvvm.UI.Native;

namespace QuaviZo.sources
{
    public partial class EcranEveryWhereMediaOverlay : Window
    {
        /// <summary>
        /// Shared application object; it holds the current media selection, so the selection
        /// outlives this window.
        /// </summary>
        public App myApp;
        public int com = 0;

        /// <summary>
        /// Session data and ids supplied by the caller are forwarded unchanged, either to the job
        /// or to the send dialog.
        /// </summary>
        private List<everyWhereDatas> evSel = null;
        private List<int> idSel = null;


        public EcranEveryWhereMediaOverlay(List<int> idSel1, List<everyWhereDatas> evSel1)
        {
            myApp = Application.Current as App;
            idSel = idSel1;
            evSel = evSel1;

            InitializeComponent();

            this.Title = myApp.TELREVEX.getMessage(947);
            monImage.Tag = 0;
            // The default image stays in place until a stored media id replaces it below.
            monImage.Source = myApp.biDefaultGroup;

            // Zero means no media has been chosen yet; any other id restores that media's image
            // and file name.
            if (myApp.dashboardMediaID != 0)
            {
                monImage.Source = myApp.GetBitmap("", myApp.dashboardMediaID, 1);
                string name = myApp.getFullName(myApp.dashboardMediaID, true, false);
                // Only the file-name part of the full path is displayed.
                mediaName.Text = Path.GetFileName(name);
            }
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void clickOK()
        {
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {		
            clickOK();
            Close();
        }  

        private void askOneMediaClick(object sender, RoutedEventArgs e)
        {
            int startingLevelId = 0;
            // Browsing starts at the level of the last chosen media, or at the app's starting
            // level when none was chosen.
            if (myApp.dashboardMediaLevelID != 0)
            {
                startingLevelId = myApp.dashboardMediaLevelID;
            }
            else
            {
                startingLevelId = myApp.getStartingLevel(1);
            }
            AskOneMedia2 w = new AskOneMedia2(myApp.TELREVEX.getMessage(1701), 1, startingLevelId, false, false);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            // A nonzero com means the user confirmed a choice, and w.res holds the chosen item's
            // id.
            if (w.com != 0)
            {
                int levelId = 0;
                // For an entry whose dirType is 0, its level is stored; otherwise the chosen id
                // itself is stored as the level, and the next browse opens there.
                if (myApp.mil[w.res].dirType == 0) levelId = myApp.mil[w.res].level;
                else levelId = w.res;
                myApp.dashboardMediaLevelID = levelId;
                myApp.dashboardMediaID = w.res;

                monImage.Source = myApp.GetBitmap("", w.res, 1);
                string name = myApp.getFullName(myApp.dashboardMediaID, true, false);
                mediaName.Text = Path.GetFileName(name);
            }

        }

        private void preloadClick(object sender, RoutedEventArgs e)
        {
            // Nothing is sent while no media is chosen.
            if (myApp.dashboardMediaID == 0) return;
            string s = myApp.getFullName(myApp.dashboardMediaID, true, false);
            DateTime d = DateTime.Now;
            // The server's last-modified info gates the send: when it returns null, no command
            // goes out.
            TVTSInfoFile fi = myApp.getLastModifiedFromServer(s, 1);
            if (fi != null)
            {
                d = fi.date;
                s = myApp.getFullName(myApp.dashboardMediaID, false, false);
                // The second form of the name is sent with backslashes turned into slashes and
                // spaces into %20, so a\b c.mp4 becomes a/b%20c.mp4.
                s = s.Replace('\\', '/');
                s = s.Replace(" ", "%20");

                CultureInfo provider = new CultureInfo("fr-FR");
                // The date is written day/month/year with the fr-FR culture, followed by the time
                // in the current culture's long time format.
                string dateDeb = fi.date.ToString("dd/MM/yyyy", provider) + " " + fi.date.ToLongTimeString();

                GeneralParams gp = new GeneralParams();
                gp.command1 = s;
                gp.command2 = myApp.getFullName(myApp.dashboardMediaID, true, false);
                gp.command3 = dateDeb;
                gp.com = 10;
                string text = "";
                // The label is used only for the job name; a failed lookup leaves it empty rather
                // than stopping the send.
                try
                {
                    text = "overlay preload " + myApp.mil[myApp.dashboardMediaID].name;
                }
                catch
                {
                }

                sendGeneralCommand(gp, text);
            }
        }

        private void showClick(object sender, RoutedEventArgs e)
        {
            // Each box that is empty or does not hold an integer yields 0 silently.
            int zone = 0;
            try
            {
                zone = int.Parse(numVLCT.Text);
            }
            catch
            {
            }

            int dx1 = 0;
            try
            {
                dx1 = int.Parse(dxT.Text);
            }
            catch
            {
            }

            int dy1 = 0;
            try
            {
                dy1 = int.Parse(dyT.Text);
            }
            catch
            {
            }

            int dx2 = 0;
            try
            {
                dx2 = int.Parse(txT.Text);
            }
            catch
            {
            }

            int dy2 = 0;
            try
            {
                dy2 = int.Parse(tyT.Text);
            }
            catch
            {
            }

            int mute = 0;
            if (muteB.IsChecked == true)
                mute = 1;

            GeneralParams gp = new GeneralParams();
            gp.var1 = zone;
            gp.var2 = dx1;
            gp.var3 = dy1;
            gp.var4 = dx2;
            gp.var5 = dy2;
            gp.var6 = mute;

            // This check comes after the fields are read, so with no media chosen nothing is sent.
            if (myApp.dashboardMediaID == 0) return;
            string text = "";
            try
            {
                text = "overlay zone:" + zone.ToString() + " show " + myApp.mil[myApp.dashboardMediaID].name;
            }
            catch
            {
            }

            string s = myApp.getFullName(myApp.dashboardMediaID, true, false);
            DateTime d = DateTime.Now;
            TVTSInfoFile fi = myApp.getLastModifiedFromServer(s, 1);
            if (fi != null)
            {
                d = fi.date;
                s = myApp.getFullName(myApp.dashboardMediaID, false, false);
                s = s.Replace('\\', '/');
                s = s.Replace(" ", "%20");

                CultureInfo provider = new CultureInfo("fr-FR");
                string dateDeb = fi.date.ToString("dd/MM/yyyy", provider) + " " + fi.date.ToLongTimeString();

                gp.command1 = s;
                gp.command2 = myApp.getFullName(myApp.dashboardMediaID, true, false);
                gp.command3 = dateDeb;
                // The command carries the same fields as preload, plus the zone, both offset pairs
                // and the mute flag in var1 to var6.
                gp.com = 11;

                sendGeneralCommand(gp, text);
            }
        }

        private void clearClick(object sender, RoutedEventArgs e)
        {
            // Clear needs only the zone; no media or server check is made.
            GeneralParams gp = new GeneralParams();
            gp.com = 12;
            int zone = 0;
            try
            {
                zone = int.Parse(numVLCT.Text);
            }
            catch
            {
            }

            gp.var1 = zone;
            sendGeneralCommand(gp, "clear zone " + zone.ToString());
        }

        private void sendGeneralCommand(GeneralParams gp, string name)
        {
            try
            {
                // The object is serialized, encoded as UTF-8, then Base64-encoded, and a fixed
                // prefix is added to form the command string.
                byte[] b = System.Text.Encoding.UTF8.GetBytes(myApp.TELREVEX.SerializeObject(gp));
                string bObjectSerialized = System.Convert.ToBase64String(b);
                string s = "068¤" + bObjectSerialized;

                // Send mode 1 schedules the command as a job once the user sets its conditions;
                // any other mode sends it at once through a dialog.
                if (myApp.SEMode.evwSendMode == 1)
                {
                    //create a job
                    ScheduledJobs d = new ScheduledJobs();
                    d.name = name;
                    d.type = 4;
                    d.id = 0;

                    ChoixConditionJob w2 = new ChoixConditionJob(d);
                    w2.Owner = Application.Current.MainWindow;
                    w2.ShowDialog();
                    // The job is stored only when the condition dialog returns com 1; otherwise
                    // nothing is saved.
                    if (w2.com == 1)
                    {
                        
                        d.sessionIDs = idSel;
                        d.Param4 = s;
                        if (myApp.myTELREVEXUser != null)
                        {
                            d.user = myApp.myTELREVEXUser.Compteur;
                        }
                        // The job is saved through the app and also added to the in-memory job
                        // list, then any open planned-jobs window is refreshed.
                        myApp.updateOrCreateJob(d, false);
                        myApp.TELREVEX.telrevex.list_jobs.Add(d);

                        if (myApp.wEveryWherePlannedWindows != null)
                        {
                            myApp.wEveryWherePlannedWindows.update(true);
                        }
                        MessageBox.Show("job sent!");
                    }
                }
                else
                {
                    // In direct mode the app's own numeric id is prefixed to the command.
                    s = "1!" + myApp.myNumID.ToString() + "!" + s;
                    AskOneCommandEVW w = new AskOneCommandEVW(myApp.TELREVEX.getMessage(17), myApp.TELREVEX.getMessage(1220), idSel, ref evSel, s, false, false, 0);
                    w.Owner = Application.Current.MainWindow;
                    w.ShowDialog();
                    MessageBox.Show("command sent!");
                }
            }
            catch (Exception e)
            {
                // Any failure in serializing, in the dialogs or in saving ends in this single
                // error message.
                myApp.TELREVEXMessageBox("Sending command error:" + e.Message.ToString());
            }
        }
    }
}
