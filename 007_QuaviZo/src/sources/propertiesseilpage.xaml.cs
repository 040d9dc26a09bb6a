/*
 * Shows and edits the properties of one media item, reached either directly or through a scheduled
 * entry (SEItem) that points to it. Page_Loaded takes the object from
 * myApp.wTVTProperties.objectEcranParam and resolves the media item. It keeps a serialized
 * snapshot of that item and fills the controls, turning the item's condSEI string back into time,
 * date, weekday and calendar selections. updateParams rebuilds that string from the controls, then
 * decides by comparing with the snapshot whether anything changed. A change is saved and pushed to
 * the tree and scheduler, or rolled back when the item may not be modified. The remaining handlers
 * pick a new source file, open the editor, build and launch a one-hour preview, and edit the
 * per-user rights list. Page_Loaded must run before the others because it sets mei, sei and the
 * snapshot they rely on.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

using System.Windows;
using System.Windows.Controls;
using System.Management;

using System.IO.Ports;

using System.Runtime.InteropServices;
using System.Xml.Serialization;

using System.Diagnostics;

using ICSharpCode.SharpZipLib.Zip;


namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour PropertiesSEILPage.xaml
    /// </summary>
    public partial class PropertiesSEILPage : CustomPage
    {
        /// <summary>
        /// Hides the inherited member of the same name; cast from Application.Current once in the
        /// constructor and used by every method here.
        /// </summary>
        new App myApp;

        [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr chercheHandle(string source);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// These four values are bound through DataContext = this, so setting their TC property is
        /// what updates the displayed timecodes.
        /// </summary>
        public timecode duration { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }
        public newThumb ID { get; set; }

        /// <summary>
        /// Static, so the last selected tab survives from one instance or load of the page to the
        /// next; it is only recorded once modeRun is 1.
        /// </summary>
        static int selIndex = 0;

        /// <summary>
        /// The scheduled entry being shown, or null when the page was opened directly on a media
        /// item.
        /// </summary>
        public SEItem sei = null;
        public MediaItems mei = null;

        /// <summary>
        /// Independent copy of mei made by a serialize/deserialize round trip; it is used to
        /// restore the fields when saving is refused.
        /// </summary>
        public MediaItems oldMei = null;
        /// <summary>
        /// 0 while the page is being built or loaded, 1 afterwards, so selection events raised by
        /// the load itself do not overwrite selIndex.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// Serialized form of mei as last loaded or saved; updateParams compares against it to
        /// detect any edit.
        /// </summary>
        public string oldMeiS = "";
        /// <summary>
        /// Displayed name at load or last save; when the title differs from it, changeNode is
        /// called on save.
        /// </summary>
        public string oldTitle = "";


        public string filename = null;

        /// <summary>
        /// Hides three tabs when any of the six listed rights entries is nonzero, and hides both
        /// sync buttons for a logged-in user who is not master admin; with no user logged in,
        /// nothing is hidden.
        /// </summary>
        public PropertiesSEILPage()
        {
            modeRun = 0;
            InitializeComponent();

            myApp = System.Windows.Application.Current as App;

            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();
            DataContext = this;
            if (myApp.myTVTUser != null)
            {
                if (myApp.myTVTUser.R.rights[40] != 0 || myApp.myTVTUser.R.rights[42] != 0 || myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0)
                {
                    tabProperties2.Visibility = System.Windows.Visibility.Hidden;
                    tabProperties4.Visibility = System.Windows.Visibility.Hidden;
                    tabProperties5.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            if (myApp.myTVTUser != null && myApp.masterAdmin == false)
            {
                syncButton.Visibility = System.Windows.Visibility.Hidden;
                syncButton1.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Refreshes the bound timecodes from the current item. With sei set, the end is start plus
        /// duration, for example start 100 and duration 50 give end 150. Without sei, only the
        /// media item's duration is read, so mei must be set.
        /// </summary>
        public void updateDuree()
        {
            if(sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = (startTime.TC + duration.TC);
                duration.myBool = sei._uneFois;
            }
            else
            {
                duration.TC = mei.duration;
            }

        }

        /// <summary>
        /// Resets every field and control first, so nothing from a previously shown item remains,
        /// then loads the new item and finally sets modeRun to 1.
        /// </summary>
        private void
        Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            bool nonRestricted = true;
            // Only when checkAdmin returns true does the editD button stay visible.
            if (myApp.checkAdmin() == true)
            {
                nonRestricted = false;
            }

            if (nonRestricted) editD.Visibility = Visibility.Hidden;

            // An SEItem is resolved to its media item through myApp.mil by MediaItemID; any other
            // object is taken as a MediaItems itself, and anything else leaves mei null.
            sei = myApp.wTVTProperties.objectEcranParam as SEItem;
            if (sei != null)
            {
                mei = myApp.mil[sei.MediaItemID];
            }
            else
            {
                mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
            }
            if (mei != null)
            {
                // The snapshot must be taken before any control is filled, because updateParams
                // treats any difference from it as a user edit.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                ID.TC = mei.compteur;
                myApp.openPageEdit(1, "", true, mei.compteur, true);
            }

            // Default values for the case where neither sei nor mei is set.
            duration.TC = 0; duration.myBool = false;
            startTime.TC = 0;
            endTime.TC = 0;
            m_Title.Text = "";
            Description.Text = "";
            m_filename.Text = "";

            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = (startTime.TC + duration.TC);
                duration.myBool = sei._uneFois;
            }
            else if (mei != null)
            {
                // With no SEItem, only the media item's own duration is shown.
                duration.TC = mei.duration;
            }

            TimeStart.Value = null;
            TimeEnd.Value = null;
            dateTimeInputStart.Value = null;
            dateTimeInputEnd.Value = null;
            myCalendar.SelectedDates.Clear();
            cs1.IsChecked = false;
            cs2.IsChecked = false;
            cs3.IsChecked = false;
            cs4.IsChecked = false;
            cs5.IsChecked = false;
            cs6.IsChecked = false;
            cs7.IsChecked = false;

            // Any exception in the block below is stored in myApp.errorC instead of being raised.
            // The fields after the failing point, including the rights list, are then left unset.
            try
            {
                if (mei != null)
                {
                    myApp.openIDParameters(1, 1, (int)mei.compteur, 10);
                    if (mei.title == null || mei.title == "")
                    {
                        videoName.Text = mei.name;
                    }
                    else
                    {
                        videoName.Text = mei.title;
                    }
                    oldTitle = videoName.Text;

                    filename = myApp.getFullName(mei.compteur, false, false);

                    m_Title.Text = mei.title;
                    Description.Text = mei.description;
                    m_filename.Text = filename;

                    // Bits 2 and 3 of var4 drive the two audience boxes; updateParams writes them
                    // back to the same bits.
                    bool boolValue = myApp.getBitFromValue(mei.var4, 2);
                    if (boolValue == true) audienceCheckBox.IsChecked = true;
                    else audienceCheckBox.IsChecked = false;

                    boolValue = myApp.getBitFromValue(mei.var4, 3);
                    if (boolValue == true) audienceCheckBox1.IsChecked = true;
                    else audienceCheckBox1.IsChecked = false;

                    // condSEI is read as an ordered series of optional fields: st:, et:, sd:, ed:,
                    // jj:, then calendar dates. i only advances when a field's prefix matches, so
                    // a missing field lets the next one be tried at the same position. A field out
                    // of this order is not recognised as its own kind.
                    int nArg = myApp.getNumberOfArgument(mei.condSEI);
                    if (nArg > 0)
                    {
                        DateTime a;
                        int i = 0;
                        string s;
                        string s1;
                        // The Length > 3 test requires at least one character after the
                        // three-character prefix.
                        string s2 = myApp.getSubArgument(mei.condSEI, i, nArg);
                        if (s2.Length > 3)
                        {
                            s = s2.Substring(0, 3);
                            if (s == "st:")
                            {
                                s1 = s2.Substring(3);
                                int r2 = int.Parse(s1);
                                // The stored value is minutes since midnight on today's date, for
                                // example st:615 gives 10:15. A value of 1440 or more gives an
                                // hour above 23, which throws and is caught below.
                                a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, r2 / 60, r2 % 60, 0);
                                TimeStart.Value = a;
                                i++;
                            }
                        }
                        s2 = myApp.getSubArgument(mei.condSEI, i, nArg);
                        if (s2.Length > 3)
                        {
                            s = s2.Substring(0, 3);
                            if (s == "et:")
                            {
                                s1 = s2.Substring(3);
                                int r2 = int.Parse(s1);
                                a = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, r2 / 60, r2 % 60, 0);
                                TimeEnd.Value = a;
                                i++;
                            }
                        }
                        s2 = myApp.getSubArgument(mei.condSEI, i, nArg);
                        if (s2.Length > 3)
                        {
                            s = s2.Substring(0, 3);
                            if (s == "sd:")
                            {
                                s1 = s2.Substring(3);
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                // Dates are parsed with d/M/yyyy, which also accepts the two-digit
                                // dd/MM/yyyy form that updateParams writes.
                                a = DateTime.ParseExact(s1, "d/M/yyyy", culture);
                                dateTimeInputStart.Value = a;
                                i++;
                            }
                        }
                        s2 = myApp.getSubArgument(mei.condSEI, i, nArg);
                        if (s2.Length > 3)
                        {
                            s = s2.Substring(0, 3);
                            if (s == "ed:")
                            {
                                s1 = s2.Substring(3);
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                a = DateTime.ParseExact(s1, "d/M/yyyy", culture);
                                dateTimeInputEnd.Value = a;
                                i++;
                            }
                        }

                        s2 = myApp.getSubArgument(mei.condSEI, i, nArg);
                        if (s2.Length > 3)
                        {
                            s = s2.Substring(0, 3);
                            if (s == "jj:")
                            {
                                s1 = s2.Substring(3);
                                int r2 = 0;
                                // A non-numeric jj value is ignored, leaving r2 at 0 so every
                                // weekday box ends up unchecked.
                                try
                                {
                                    r2 = int.Parse(s1);
                                }
                                catch
                                {
                                }
                                // Bits 1 to 6 map to cs1..cs6 and bit 0 to cs7; for example jj:3
                                // sets bits 0 and 1, checking cs7 and cs1.
                                boolValue = myApp.getBitFromValue(r2, 1);
                                cs1.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 2);
                                cs2.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 3);
                                cs3.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 4);
                                cs4.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 5);
                                cs5.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 6);
                                cs6.IsChecked = boolValue;

                                boolValue = myApp.getBitFromValue(r2, 0);
                                cs7.IsChecked = boolValue;

                                i++;
                            }
                        }
                        Microsoft.Windows.Controls.SelectedDatesCollection sDates = myCalendar.SelectedDates;
                        DateTime firstDate = DateTime.Now, prevDate = DateTime.Now;
                        // Each remaining field is either a plain date, which is selected and
                        // starts a run, or a dash-prefixed date that closes the run.
                        for (int k = i; k < nArg; ++k)
                        {
                            s2 = myApp.getSubArgument(mei.condSEI, k, nArg);
                            if (s2 != "")
                            {
                                if (s2[0] == '-')
                                {
                                    s2 = s2.Substring(1);
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    prevDate = DateTime.ParseExact(s2, "d/M/yyyy", culture);
                                    // The closing date is exclusive. With firstDate D and -D+3,
                                    // the days D+1 and D+2 are added, since D was already added
                                    // and the loop stops on reaching D+3. The loop covers at most
                                    // 365 days.
                                    for (int kk = 0; kk < 365; ++kk)
                                    {
                                        DateTime d = firstDate.AddDays(kk);
                                        if (d == prevDate)
                                        {
                                            break;
                                        }
                                        if(kk != 0) sDates.Add(d);
                                    }
                                }
                                else
                                {
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    firstDate = DateTime.ParseExact(s2, "d/M/yyyy", culture);
                                    sDates.Add(firstDate);
                                }
                            }
                        }
                    }

                }
                // Runs for every mei, not only when condSEI has fields; it sits inside the try, so
                // a null mei ends here in the catch.
                listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception x)
            {
                myApp.errorC = "Exception:" + x.Message.ToString();
            }
            // A saved tab index of 4 is not restored while a user is logged in; the page opens on
            // the first tab instead.
            if (myApp.myTVTUser != null && selIndex == 4)
            {
                selIndex = 0;
            }
            myTabControl.SelectedIndex = selIndex;

            modeRun = 1;
        }

        /// <summary>
        /// Writes the controls back into mei and rebuilds condSEI in the order Page_Loaded reads
        /// it. It saves only when the serialized item differs from the snapshot, and refreshes the
        /// scheduler only when condSEI itself changed.
        /// </summary>
        public void updateParams()
        {
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
            if (mei != null)
            {
                // paramSEI is cleared before faitArgument is called on the item.
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;

                bool bl = false;
                if (audienceCheckBox.IsChecked == true) bl = true;
                // setValueFromBit sets or clears one bit of var4, leaving the others as they are.
                mei.var4 = myApp.setValueFromBit(mei.var4, 2, bl);
                bl = false;
                if (audienceCheckBox1.IsChecked == true) bl = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 3, bl);
                mei.faitArgument();
            }

            // Each field is appended with a leading comma; the first comma is removed once all
            // fields are added.
            string s = "";

            if (TimeStart.Value != null)
            {
                DateTime value2 = (DateTime)TimeStart.Value;
                // Stored as minutes since midnight, for example 10:15 gives 615, matching what
                // Page_Loaded divides back by 60.
                int r2 = value2.Hour * 60 + value2.Minute;
                s = s + ",st:" + r2;
            }
            if (TimeEnd.Value != null)
            {
                DateTime value2 = (DateTime)TimeEnd.Value;
                int r2 = value2.Hour * 60 + value2.Minute;
                s = s + ",et:" + r2;
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime value2 = (DateTime)dateTimeInputStart.Value;
                string ss = value2.ToString("dd/MM/yyyy", culture);
                s = s + ",sd:" + ss;
            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime value2 = (DateTime)dateTimeInputEnd.Value;
                string ss = value2.ToString("dd/MM/yyyy", culture);
                s = s + ",ed:" + ss;
            }
            // Weekday mask, using the same bit mapping as Page_Loaded; when no box is checked the
            // jj field is left out entirely.
            int w = 0;
            if (cs1.IsChecked == true) w = myApp.setValueFromBit(w, 1, true);
            if (cs2.IsChecked == true) w = myApp.setValueFromBit(w, 2, true);
            if (cs3.IsChecked == true) w = myApp.setValueFromBit(w, 3, true);
            if (cs4.IsChecked == true) w = myApp.setValueFromBit(w, 4, true);
            if (cs5.IsChecked == true) w = myApp.setValueFromBit(w, 5, true);
            if (cs6.IsChecked == true) w = myApp.setValueFromBit(w, 6, true);
            if (cs7.IsChecked == true) w = myApp.setValueFromBit(w, 0, true);
            if (w != 0)
            {
                s = s + ",jj:" + w;
            }

            // Compresses the calendar selection into runs: a plain date starts a run, and -date
            // gives the day after its last day. For D, D+1, D+2 and D+6 it writes D,-D+3,D+6. This
            // relies on SelectedDates returning dates in ascending order; otherwise runs are split
            // into single dates.
            Microsoft.Windows.Controls.SelectedDatesCollection sDates = myCalendar.SelectedDates;
            if (sDates != null)
            {
                // The sentinel start date only makes the first selected date always open a new
                // run.
                DateTime firstDate = new DateTime(2000, 1, 1), prevDate = new DateTime(2000, 1, 1);
                int nDate = sDates.Count;
                int n = 1;
                for (int i = 0; i < nDate; ++i)
                {
                    prevDate = firstDate;

                    // A repeat of the run's first date is skipped; a date equal to firstDate plus
                    // n extends the run.
                    if (sDates[i] != prevDate)
                    {
                        prevDate = firstDate.AddDays(n);
                        if (sDates[i] != prevDate)
                        {
                            firstDate = sDates[i];
                            // When the previous run has more than one day, it is closed with the
                            // day after its end before the new start is written.
                            if (n != 1)
                            {
                                string ss = prevDate.ToString("dd/MM/yyyy", culture);
                                s = s + ",-" + ss + "," + firstDate.ToString("dd/MM/yyyy", culture);
                            }
                            else
                            {
                                string ss = firstDate.ToString("dd/MM/yyyy", culture);
                                s = s + "," + ss;
                            }
                            n = 1;
                        }
                        else
                        {
                            n = n + 1;
                        }
                    }
                }
                // Closes a run still open after the last date, in the same way as inside the loop.
                if (n != 1)
                {
                    prevDate = firstDate.AddDays(n);
                    string ss = prevDate.ToString("dd/MM/yyyy", culture);
                    s = s + ",-" + ss;
                }
            }
            bool bCtrl = false;

            // Removes the leading comma; an empty result means no condition at all.
            if (s != "") s = s.Substring(1);

            if (mei != null)
            {
                // bCtrl remembers that the schedule condition itself changed, which is what later
                // triggers the scheduler refresh.
                if (s != mei.condSEI)
                {
                    mei.condSEI = null;
                    mei.condSEI = s;
                    bCtrl = true;
                }

                // The comparison covers every serialized field, so a title, flag or condition edit
                // each counts as a change.
                string str = myApp.TVT.SerializeObject(mei);
                if (str != oldMeiS)
                {
                    // If the item may not be modified, the edited fields are put back from the
                    // snapshot; nothing is saved nor pushed to the schedule.
                    if (myApp.autoriseMediaItems(mei, false) == false)
                    {
                        mei.takeBackEdits(oldMei);
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }
                    // The order matters: the item is saved first, then the tree node is renamed if
                    // needed, then the scheduled entry is updated.
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);

                    if (mei.title != oldTitle)
                    {
                        myApp.W1.changeNode(mei);
                    }

                    if (sei != null) myApp.updateSEFromSEItem(sei);

                    // The snapshot and title are refreshed after a save, so a second apply without
                    // new edits saves nothing.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                    ID.TC = mei.compteur;
                    oldTitle = videoName.Text;
                }
            }
            // Reached only when the save was not refused, because the refusal path returns
            // earlier.
            if (bCtrl)
            {
                if (myApp.W1 != null && myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements();
            }

        }

        /// <summary>
        /// Records the chosen tab only after loading has finished, so the reset of the tab control
        /// during Page_Loaded is not saved.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }
        }
        private void clickUpdate(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick a file under the designs directory and repoints the media item at it;
        /// a file outside that directory is ignored.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (myApp.autoriseMediaItems(mei) == false) return;
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = myApp.TVT.getMessage(141);
            dialog.DefaultExt = ".*"; // Default file extension
            dialog.InitialDirectory = myApp.TVT.BraraLinDir + "\\designs\\";
            dialog.Filter = myApp.TVT.getMessage(142); // Filter files by extension
            if (dialog.ShowDialog() == true)
            {
                // The folders of the relative path are walked one by one, and each known folder
                // name becomes the item's level. For a\b\clip with a and b known, the level is
                // that of b and the name is clip. At the first unknown folder the walk stops and
                // the rest of the path, folders included, becomes the name.
                if (dialog.FileName.StartsWith(dialog.InitialDirectory, StringComparison.CurrentCultureIgnoreCase))
                {
                    int n = dialog.InitialDirectory.Length;
                    string s1 = dialog.FileName.Substring(n);
                    int ML = myApp.chercheMediaItemID(1, 0);
                    while (s1.Length > 0)
                    {
                        n = s1.IndexOf('/');
                        if (n == -1)
                        {
                            n = s1.IndexOf('\\');
                        }
                        if (n == -1)
                        {
                            break;
                        }
                        string s2 = s1.Substring(0, n);
                        int r = myApp.chercheMediaItemsLevel(s2);
                        if (r == 0)
                        {
                            break;
                        }
                        ML = r;
                        s1 = s1.Substring(n + 1);
                    }
                    if (mei != null)
                    {
                        mei.level = ML;
                        mei.name = s1;
                        mei.title = m_Title.Text;
                        if (mei.title == null || mei.title == "")
                        {
                            videoName.Text = mei.name;
                        }
                        else
                        {
                            videoName.Text = mei.title;
                        }
                        filename = myApp.getFullName(mei.compteur, false, false);
                        m_filename.Text = filename;
                        // Duration is zeroed before createLowResFile and read back after it, so
                        // the displayed value is whatever that call left in mei.
                        mei.duration = 0;
                        myApp.createLowResFile(mei, false, true);
                        duration.TC = 0;
                        duration.TC = mei.duration;
                        ID.TC = 0;
                        ID.TC = mei.compteur;

                        // Saves immediately, through the same path as the Apply button.
                        updateParams();

                    }
                }
            }
        }
        private void clickEdit(object sender, RoutedEventArgs e)
        {
            clickEdit(0);
        }


        /// <summary>
        /// Opens the item in the page editor. It is refused when the item is not authorised, or
        /// when a logged-in user without flag bit 0 has a nonzero rights entry 8.
        /// </summary>
        public void clickEdit(int numeroPage)
        {
            if (myApp.autoriseMediaItems(mei) == false) return;
            if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 0)
            {
                if (myApp.myTVTUser.R.rights[8] != 0)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
            }

            if (mei != null)
            {
                // Brings the existing editor window to the front before opening the item in it.
                if (myApp.wPageEditWindow != null) myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);
                myApp.openPageEdit(1, "", true, mei.compteur, false);
            }
        }
        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
        }
        /// <summary>
        /// Clears the time window, date range and calendar and saves at once; the weekday boxes are
        /// left as they are, so a jj field can remain.
        /// </summary>
        private void clickClear(object sender, RoutedEventArgs e)
        {
            TimeStart.Value = null;
            TimeEnd.Value = null;
            dateTimeInputStart.Value = null;
            dateTimeInputEnd.Value = null;
            myCalendar.SelectedDates.Clear();
            updateParams();
        }
        /// <summary>
        /// Copies the bound checkbox value into the scheduled entry, then pushes that entry to the
        /// scheduler; this does nothing when the page was opened on a media item alone.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (sei != null)
            {
                sei._uneFois = duration.myBool;
                sei.faitArgument();
                if (myApp.W1 != null && myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSEItem(sei);
            }
        }

        /// <summary>
        /// Adds the user chosen in the dialog with right 0; a result of 0 means no choice and
        /// nothing is added. The list is changed in memory only, and no save is made here.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int userID = 0;
            if (myApp.myTVTUser != null) userID = myApp.myTVTUser.Compteur;
            choixUsers myW = new choixUsers(userID);
            myW.Owner = System.Windows.Application.Current.MainWindow;

            myW.ShowDialog();
            if (myW.com != 0)
            {
                SElementRights erl = new SElementRights();
                erl._userID = myW.com;
                erl._right = 0;
                mei._slRightL.Add(erl);

                // A List raises no change notification, so the source is set to null and back to
                // make the list re-read it.
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }
        }

        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights er = listUser.SelectedItem as SElementRights;
                // Entries with user ID 0 cannot be removed one by one.
                if (er._userID != 0)
                {
                    mei.slRightL.Remove(er);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }

            }
        }

        /// <summary>
        /// Replaces the whole rights list, entries with user ID 0 included, and leaves the list
        /// control unbound and empty.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();
        }
        /// <summary>
        /// Builds a one-hour schedule holding only this media item, saves it as an XML file, and
        /// starts player.exe on it. If an editor process is already running, the preview is
        /// delegated to it instead.
        /// </summary>
        private void clickPreview(object sender, RoutedEventArgs e)
        {
            if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 0)
            {
                if (myApp.myTVTUser.R.rights[5] != 0)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
            }

            int userID = 0;
            if (mei != null)
            {
                if (myApp.wPageEdit != null && myApp.wPageEdit.myProcess != null)
                {
                  myApp.wPageEdit.clickPreview1();
                  return;
                }
                // Default output path; in server mode it is replaced by the local user directory
                // below.
                string fileName = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";
                Schedule sch = new Schedule();

                SElement se = new SElement();

                // Starts at ScheduleSettings.startHour on a fixed 1900-01-01 date and lasts one
                // hour.
                se._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                se._EndTime = se._StartTime.AddHours(1);
                SEItem si1 = new SEItem();
                si1.MediaItemID = mei.compteur;
                si1.typeSEI = 4;
                se.seil.Add(si1);
                sch.sel.Add(se);

                // faitListHB is expected to fill sch.hB; when it stays null, no file is written,
                // yet the player below is still started with fileName.
                myApp.faitListHB(sch, 0, true);

                if (sch != null && sch.hB != null)
                {
                    List<TVTSInfoFile> tvtsIFl = new List<TVTSInfoFile>();
                    BraraLinSchedule tvtSchedule = myApp.converti(sch.hB, 1, se._StartTime, ref tvtsIFl);
                    if (myApp.TVT.modeServer == 1)
                    {
                        fileName = myApp.TVT.BraraLinLocalUserDirectory + "\\schedules\\previewQuaviZo.xml";
                        tvtSchedule.save(fileName);
                        if (tvtsIFl != null && tvtsIFl.Count > 0)
                        {
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                            // In server mode the files the schedule uses are fetched first, with a
                            // wait cursor; if that fails, no preview is started.
                            bool bRet = myApp.getListeFichiersUtilisesParUnSchedule(tvtsIFl, 9);
                            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                            if (bRet == false) return;
                        }
                    }
                    else
                    {
                        tvtSchedule.save(fileName);
                    }
                }

                ProcessStartInfo psinfoPreview = new ProcessStartInfo();
                psinfoPreview.FileName = "player.exe";
                // The player's arguments are separated by spaces, so spaces in both paths are
                // replaced with '¤'.
                fileName = fileName.Replace(' ', '¤');

                // Chemin des options utilisateur (OPTION2)
                string strFileNameOptions = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";

                // Remplacement des espaces par '¤'
                strFileNameOptions = strFileNameOptions.Replace(' ', '¤');
                // Lancement du player avec la commande adéquate (P50 le 26/09/2006) : seule méthode qui permettait de tout mettre en UTF-8 !
                psinfoPreview.Arguments = "50" + " " + userID.ToString() + " " + "0" + " " + fileName + " " + strFileNameOptions;
                psinfoPreview.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";
                Process procPreview = null;
                psinfoPreview.UseShellExecute = true;
                // The handle is closed and disposed at once; the player keeps running on its own
                // and is not waited for.
                procPreview = Process.Start(psinfoPreview);
                procPreview.Close();
                procPreview.Dispose();
                procPreview = null;

            }
        }

        /// <summary>
        /// Passes the item to myLoadOnDemand3.myselectItem when there is one, then switches the tab
        /// control to tabProperties5 in either case.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null) myApp.W1.myLoadOnDemand3.myselectItem ( mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties5;
        }

        /// <summary>
        /// Mouse-event variant of Apply, with the same save path.
        /// </summary>
        private void clickApply1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Opens the design used by this item's template. The template file is loaded from the
        /// local user directory in server mode, otherwise from the main directory. Its design path
        /// is then resolved to a media item ID relative to the matching designs folder.
        /// </summary>
        private void editD_Click(object sender, RoutedEventArgs e)
        {
            string fullName;
            TVTTemplateDef td = new TVTTemplateDef();
            string dir = "";
            if (mei == null) return;
            fullName = myApp.getFullName(mei.compteur, true, false);
            if(myApp.TVT.modeServer == 1)
            {
                fullName = myApp.TVT.BraraLinLocalUserDirectory + "\\" + fullName;
                td = td.load(fullName, myApp.TVT.BraraLinLocalUserDirectory);
                dir = myApp.TVT.BraraLinLocalUserDirectory + "\\designs\\";
            }
            else
            {
                fullName = myApp.TVT.BraraLinDir + "\\" + fullName;
                td = td.load(fullName, myApp.TVT.BraraLinDir);
                dir = myApp.TVT.BraraLinDir + "\\designs\\";
            }
            if (td == null)
            {
                myApp.TVTMessageBox("error template is null!");
                return;
            }
            // Only a design stored under that designs folder is handled; any other path returns
            // without action.
            fullName = td.design;

            if (myApp.stringStartWith(fullName, dir))
            {
                fullName = fullName.Substring(dir.Length);
                // An ID of 0 means no media item was found for the name, and nothing is opened.
                int tmplid = myApp.creeIDFromName(fullName, 0, false, true, true);
                if (tmplid != 0)
                {
                    MediaItems m = myApp.mil[tmplid];
                    if (myApp.autoriseMediaItems(m) == false) return;
                    // The same permission checks as clickEdit, applied to the design item rather
                    // than to mei.
                    if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 0)
                    {
                        if (myApp.myTVTUser.R.rights[8] != 0)
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                            return;
                        }
                    }
                    myApp.handleDoubleClick(m);
                }
            }
            

        }
    }
}
