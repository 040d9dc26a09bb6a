/*
 * Shows and edits the properties of one media item, reached either directly or through a schedule
 * entry that points to it, and writes the changes back to the application. Page_Loaded picks the
 * item from the application's current properties target and keeps a serialized snapshot of it. It
 * then fills the fields, decoding the time, date, day-flag and calendar conditions from the
 * comma-separated condSEI string. updateParams does the reverse: it copies the fields into the
 * item and re-encodes condSEI. Only when the serialized form differs from the snapshot does it
 * check write access, save and take a new snapshot. Apply, clear, file choice and the duration
 * dialog all end in updateParams, so Page_Loaded must run first to set mei and the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using QuaviZo.sources;

namespace QuaviZo.sources
{
    public partial class PropertiesSEILMeteo : CustomPage
    {
        /// <summary>
        /// Application object cast from Application.Current; every handler goes through it for
        /// rights, messages, lookups and saving.
        /// </summary>
        private App myApp;

        /// <summary>
        /// Duration shown on the page; its myBool also carries the schedule entry's one-time flag,
        /// which OnlyOnceClick copies back.
        /// </summary>
        public timecode duration
        {
            get;
            set;
        }

        /// <summary>
        /// Start of the schedule entry; stays 0 when the page edits a media item directly.
        /// </summary>
        public timecode startTime
        {
            get;
            set;
        }

        /// <summary>
        /// Always derived as startTime plus duration, in both updateDuree and Page_Loaded.
        /// </summary>
        public timecode endTime
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the media item's compteur once an item is loaded; reset to 0 at each load.
        /// </summary>
        public newThumb ID
        {
            get;
            set;
        }

        /// <summary>
        /// Static, so the selected tab carries over to the next instance of this page; written only
        /// while modeRun is 1.
        /// </summary>
        private static int selIndex = 0;
        /// <summary>
        /// Schedule entry being shown, or null when the properties target is a media item itself.
        /// </summary>
        public SEItem sei = null;
        /// <summary>
        /// Media item being edited; either looked up from sei.MediaItemID or taken straight from
        /// the properties target.
        /// </summary>
        public MediaItems mei = null;
        /// <summary>
        /// Deserialized copy of oldMeiS, used to take edits back when write access is refused.
        /// </summary>
        public MediaItems oldMei = null;

        /// <summary>
        /// 0 while the page is built and first loaded, 1 afterwards; mySelectionChanged ignores tab
        /// changes until it becomes 1.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// Serialized form of mei as last loaded or saved; updateParams saves only when the current
        /// serialization differs from it.
        /// </summary>
        public string oldMeiS = "";
        /// <summary>
        /// Displayed name at load or last save; updateParams compares mei.title against it to
        /// decide whether the tree node needs renaming.
        /// </summary>
        public string oldTitle = "";
        public string filename = null;         // Nom du fichier de l'élément

        public VignetteEmissionListe vl = new VignetteEmissionListe();

        [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr chercheHandle(string source);

        /// <summary>
        /// Win32 PostMessage queues a message for the given window and returns without waiting for
        /// it to be handled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(
            IntPtr hWnd,      // handle to destination window 
            int wMsg,//Contient le numéro du message à envoyer.
            IntPtr wParam, // additional information 
            IntPtr lParam  // additional information 
            );

         
        /// <summary>
        /// Builds the page, makes itself the binding source for the timecode properties, and hides
        /// controls according to the logged-in user.
        /// </summary>
        public PropertiesSEILMeteo()
        {
            modeRun = 0;
            this.InitializeComponent();
            myApp = Application.Current as App;
            
            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();

            this.DataContext = this;

            // If a user is logged in and any of these six rights entries is non-zero, three of the
            // property tabs are collapsed.
            if (myApp.myTVTUser != null &&
                (myApp.myTVTUser.R.rights[40] != 0 || myApp.myTVTUser.R.rights[42] != 0 ||
                myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 ||
                myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                this.tabProperties2.Visibility = Visibility.Collapsed;
                this.tabProperties4.Visibility = Visibility.Collapsed;
                this.tabProperties5.Visibility = Visibility.Collapsed;
            }

            // The sync buttons stay visible only when no user is logged in or the user is the
            // master admin.
            if (myApp.myTVTUser == null || myApp.masterAdmin == true)
            {
            }
            else
            {
                syncButton.Visibility = Visibility.Collapsed;
                syncButton1.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes the shown times from the current schedule entry, or only the duration from the
        /// media item when there is no entry; in that case mei must not be null.
        /// </summary>
        public void updateDuree()
        {
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                // Example: start 3600 and duration 900 give an end of 4500, in whatever unit
                // timecode.TC uses.
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
            }
            else
            {
                duration.TC = mei.duration;
            }
        }

        /// <summary>
        /// Runs at each load of the page: resolves the target, snapshots it, clears every field and
        /// then refills them from the item, before restoring the tab.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);

            // All state from a previous target is cleared first, so nothing carries over when sei
            // and mei both end up null.
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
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
                // Serialize then deserialize gives a separate copy of the item as loaded, which
                // later serves as the baseline for change detection and for taking edits back.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);

                // ID
                ID.TC = mei.compteur;
            }

            duration.TC = 0;
            duration.myBool = false;
            startTime.TC = 0;
            endTime.TC = 0;

            m_Title.Text = "";
            Description.Text = "";
            m_filename.Text = "";
            // Same values as updateDuree, set here after the reset so that a missing sei leaves
            // start and end at 0.
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
            }
            else if (mei != null)
            {
                duration.TC = mei.duration;
            }
            
            // Condition controls are emptied before decoding so that any condition missing from
            // condSEI shows as unset.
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

            try
            {
                if (mei != null)
                {
                    myApp.openIDParameters(1, 1, mei.compteur,10);
                    // The displayed name falls back to the item's name when it has no title.
                    if (mei.title == null || mei.title == "")
                    {
                        videoName.Text = mei.name;
                    }
                    else
                    {
                        videoName.Text = mei.title;
                    }
                    oldTitle = videoName.Text;
                    // Nom du fichier
                    filename = myApp.getFullName(mei.compteur, false, false);
                    m_Title.Text = mei.title;
                    Description.Text = mei.description;
                    m_filename.Text = filename;
                    // Bits 2 and 3 of var4 drive the two audience check boxes; updateParams writes
                    // them back to the same bits.
                    bool b = myApp.getBitFromValue(mei.var4, 2);
                    if (b) audienceCheckBox.IsChecked = true;
                    else audienceCheckBox.IsChecked = false;
                    b = myApp.getBitFromValue(mei.var4, 3);
                    if (b) audienceCheckBox1.IsChecked = true;
                    else audienceCheckBox1.IsChecked = false;

                    // condSEI holds optional prefixed arguments in the fixed order st, et, sd, ed,
                    // jj, followed by calendar dates; i counts the prefixed arguments consumed, so
                    // each prefix is only looked for at the next position.
                    int numberArgs = myApp.getNumberOfArgument(mei.condSEI);
                    if (numberArgs > 0)
                    {
                        DateTime d;
                        int i = 0;
                        string s0;
                        string s1 = myApp.getSubArgument(mei.condSEI, i, numberArgs);
                        if (s1.Length > 3)
                        {
                            s0 = s1.Substring(0, 3);
                            if (s0 == "st:")
                            {
                                s0 = s1.Substring(3);
                                int mm = Int32.Parse(s0);
                                // The value is minutes from midnight laid onto today's date; for
                                // example 480 gives 8 h 0 min. A value of 1440 or more makes the
                                // DateTime constructor throw, and the outer catch stops the
                                // decoding.
                                d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, mm / 60, mm % 60, 0);
                                TimeStart.Value = d;
                                i++;
                            }
                        }
                        s1 = myApp.getSubArgument(mei.condSEI, i, numberArgs);
                        if (s1.Length > 3)
                        {
                            s0 = s1.Substring(0, 3);
                            if (s0 == "et:")
                            {
                                s0 = s1.Substring(3);
                                int mm = Int32.Parse(s0);
                                d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, mm / 60, mm % 60, 0);
                                TimeEnd.Value = d;
                                i++;
                            }
                        }
                        s1 = myApp.getSubArgument(mei.condSEI, i, numberArgs);
                        if (s1.Length > 3)
                        {
                            s0 = s1.Substring(0, 3);
                            if (s0 == "sd:")
                            {
                                s0 = s1.Substring(3);
                                // The "d/M/yyyy" pattern also reads the zero-padded "dd/MM/yyyy"
                                // text that updateParams writes.
                                CultureInfo c = new CultureInfo("fr-FR");
                                d = DateTime.ParseExact(s0, "d/M/yyyy", c);
                                dateTimeInputStart.Value = d;
                                i++;
                            }
                        }
                        s1 = myApp.getSubArgument(mei.condSEI, i, numberArgs);
                        if (s1.Length > 3)
                        {
                            s0 = s1.Substring(0, 3);
                            if (s0 == "ed:")
                            {
                                s0 = s1.Substring(3);
                                CultureInfo c = new CultureInfo("fr-FR");
                                d = DateTime.ParseExact(s0, "d/M/yyyy", c);
                                dateTimeInputEnd.Value = d;
                                i++;
                            }
                        }
                        s1 = myApp.getSubArgument(mei.condSEI, i, numberArgs);
                        if (s1.Length > 3)
                        {
                            s0 = s1.Substring(0, 3);
                            // The day flags use bits 1 to 6 for cs1 to cs6 and bit 0 for cs7, the
                            // same mapping updateParams uses to encode them.
                            if (s0 == "jj:")
                            {
                                s0 = s1.Substring(3);
                                int s = 0;
                                try
                                {
                                    s = Int32.Parse(s0);
                                }
                                catch { }
                                b = myApp.getBitFromValue(s, 1);
                                cs1.IsChecked = b;
                                b = myApp.getBitFromValue(s, 2);
                                cs2.IsChecked = b;
                                b = myApp.getBitFromValue(s, 3);
                                cs3.IsChecked = b;
                                b = myApp.getBitFromValue(s, 4);
                                cs4.IsChecked = b;
                                b = myApp.getBitFromValue(s, 5);
                                cs5.IsChecked = b;
                                b = myApp.getBitFromValue(s, 6);
                                cs6.IsChecked = b;
                                b = myApp.getBitFromValue(s, 0);
                                cs7.IsChecked = b;
                                i++;
                            }
                        }
                        // The remaining arguments are calendar dates: a plain date is selected and
                        // becomes the start d, and "-date" selects every following day up to that
                        // end, which is left out.
                        Microsoft.Windows.Controls.SelectedDatesCollection d3 = myCalendar.SelectedDates;
                        d = DateTime.Now;
                        DateTime d4 = DateTime.Now;
                        for (int n = i; n < numberArgs; n++)
                        {
                            s1 = myApp.getSubArgument(mei.condSEI, n, numberArgs);
                            if (s1 != "")
                            {
                                if (s1[0] == '-')
                                {
                                    s1 = s1.Substring(1);
                                    CultureInfo c = new CultureInfo("fr-FR");
                                    d4 = DateTime.ParseExact(s1, "d/M/yyyy", c);
                                    // Example: after "10/3/2024", the entry "-13/3/2024" adds 11/3
                                    // and 12/3, then stops at 13/3; j = 0 is skipped because the
                                    // start was already added. The walk covers at most 365 days
                                    // from d.
                                    for (int j=0;j<365;j++)
                                    {
                                        DateTime d5 = d.AddDays(j);
                                        if (d5 == d4) break;
                                        if (j!=0) d3.Add(d5);
                                    }
                                }
                                else
                                {
                                    CultureInfo c = new CultureInfo("fr-FR");
                                    d = DateTime.ParseExact(s1, "d/M/yyyy", c);
                                    d3.Add(d);
                                }
                            }
                        }
                    }
                }
                // The rights list is bound directly to the item's list, so the add and delete
                // handlers change mei in place.
                listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception excepError)
            {
                // Any parse or lookup failure is only recorded in errorC; the fields filled before
                // the failure keep their values.
                myApp.errorC = "Exception:" + excepError.Message.ToString();
            }

            if (myApp.myTVTUser != null)
            {
                // With a user logged in, a stored tab index of 4 is not restored and the first tab
                // is used instead.
                if (selIndex == 4) selIndex = 0;
            }
            myTabControl.SelectedIndex = selIndex;
            modeRun = 1;

            // dpseilm is a one-shot request: it is cleared before the duration dialog opens, so
            // the next load does not open it again.
            if (myApp.dpseilm)
            {
                myApp.dpseilm = false;
                clickSetDuration1();
            }
        }

        /// <summary>
        /// Copies the page fields into mei and rebuilds condSEI. It saves only if the serialized
        /// item changed and the user may write to it, and refreshes the scheduler only when condSEI
        /// itself changed.
        /// </summary>
        public void updateParams()
        {
            CultureInfo c = new CultureInfo("fr-FR");
            string condSEI;
            int flags;
            Microsoft.Windows.Controls.SelectedDatesCollection d;
            bool update;                    // Mise à jour de l'élémment

            if (mei != null)
            {
                ID.TC = 0;
                ID.TC = mei.compteur;
                

                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;
                bool b = false;
                if (audienceCheckBox.IsChecked == true) b = true;
                // The audience boxes go back into bits 2 and 3 of var4; the other bits of var4 are
                // left as they are.
                mei.var4 = myApp.setValueFromBit(mei.var4, 2,b);
                b = false;
                if (audienceCheckBox1.IsChecked == true) b = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 3, b);
                mei.faitArgument();
            }

            condSEI = "";
            // Times are stored as minutes from midnight; for example 14:30 becomes ",st:870".
            if (TimeStart.Value != null)
            {
                DateTime dt = TimeStart.Value.Value;
                int m = dt.Hour * 60 + dt.Minute;
                condSEI += ",st:" + m;
            }
            if (TimeEnd.Value != null)
            {
                DateTime dt = TimeEnd.Value.Value;
                int m = dt.Hour * 60 + dt.Minute;
                condSEI += ",et:" + m;
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime dt = dateTimeInputStart.Value.Value;
                // Dates are written zero-padded in the French day/month/year order that
                // Page_Loaded parses.
                String sd = dt.ToString("dd/MM/yyyy", c);
                condSEI += ",sd:"+sd;
            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime dt = dateTimeInputEnd.Value.Value;
                String sd = dt.ToString("dd/MM/yyyy", c);
                condSEI += ",ed:" + sd;
            }
            flags = 0;
            if (cs1.IsChecked != null && cs1.IsChecked == true) flags = myApp.setValueFromBit(flags, 1, true);
            if (cs2.IsChecked != null && cs2.IsChecked == true) flags = myApp.setValueFromBit(flags, 2, true);
            if (cs3.IsChecked != null && cs3.IsChecked == true) flags = myApp.setValueFromBit(flags, 3, true);
            if (cs4.IsChecked != null && cs4.IsChecked == true) flags = myApp.setValueFromBit(flags, 4, true);
            if (cs5.IsChecked != null && cs5.IsChecked == true) flags = myApp.setValueFromBit(flags, 5, true);
            if (cs6.IsChecked != null && cs6.IsChecked == true) flags = myApp.setValueFromBit(flags, 6, true);
            if (cs7.IsChecked != null && cs7.IsChecked == true) flags = myApp.setValueFromBit(flags, 0, true);
            // The jj argument is written only when at least one day box is checked, so all boxes
            // unchecked and no jj argument mean the same thing.
            if (flags != 0)
            {
                condSEI += ",jj:" + flags;
            }
            // Selected dates are compressed into runs: fd is the start of the current run and inc
            // counts its days. A run is written as its start followed by "-" and the day after its
            // last day. Runs are found only between entries that follow each other in the
            // collection's order.
            d = myCalendar.SelectedDates;
            if (d != null)
            {
                // A fixed first value for fd makes the first selected date start a run, which is
                // written as a plain date because inc is 1.
                DateTime fd = new DateTime(2000,1,1);
                int count = d.Count;
                int inc = 1;
                for (int n = 0; n < count; n++)
                {
                    DateTime d5 = fd;
                    // A date equal to the current run start adds nothing.
                    if (d[n] != d5)
                    {
                        // Example: 10/3, 11/3, 12/3 and 20/3 give ",10/03/yyyy"; inc then grows to
                        // 3; at 20/3, ",-13/03/yyyy,20/03/yyyy" is written.
                        d5 = fd.AddDays(inc);
                        if (d[n] != d5)
                        {
                            fd = d[n];
                            // inc above 1 means the previous run held several days, so its
                            // exclusive end d5 is written before the new start fd; the plain-date
                            // branch writes only the new start when the previous date stood alone.
                            if (inc != 1)
                            {
                                string d6 = d5.ToString("dd/MM/yyyy", c);
                                condSEI += ",-" + d6;
                                condSEI += "," + fd.ToString("dd/MM/yyyy", c);
                            }
                            else
                            {
                                string d6 = fd.ToString("dd/MM/yyyy", c);
                                condSEI += "," + d6;
                            }
                            inc = 1;
                        }
                        else
                        {
                            inc++;
                        }
                    }
                }
                // Closes a run still open after the last date; a single last date needs no end
                // entry.
                if (inc != 1)
                {
                    DateTime d5 = fd.AddDays(inc);
                    string d6 = d5.ToString("dd/MM/yyyy", c);
                    condSEI += ",-" + d6;
                }
            }
            update = false;
            // Drops the leading comma that each argument carries, so the string matches the form
            // Page_Loaded reads.
            if (condSEI != "") condSEI = condSEI.Substring(1);
            if (mei != null)
            {
                // update tracks only a change of condSEI, which alone triggers the scheduler
                // refresh below; other field changes are caught by the serialized comparison.
                if (condSEI != mei.condSEI)
                {
                    mei.condSEI = null;
                    mei.condSEI = condSEI;
                    update = true;
                }
                // Serialized comparison with the snapshot catches any edit, including those made
                // by the file, duration and rights handlers before this call.
                string s = myApp.TVT.SerializeObject(mei);
                if (s != oldMeiS)
                {
                    if (!myApp.autoriseMediaItems(mei, false))
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        // The edits are taken back from the snapshot, so mei stays as last saved;
                        // the page still shows them, so the next apply tries again.
                        mei.takeBackEdits(oldMei);
                        return; // Pas de droits d'accès en écriture...
                    }
                    // The change flag is set before updateModifsMediaItems is called.
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);

                    if (mei.title != oldTitle)
                    {
                        myApp.W1.changeNode(mei);
                    }
                    // A schedule entry that shows this item is brought up to date as well.
                    if (sei != null) myApp.updateSEFromSEItem(sei);
                    // The new snapshot makes the next apply a no-op until something else changes,
                    // and gives the restore step a fresh baseline.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);

                    // ID
                    ID.TC = mei.compteur;

                    oldTitle = videoName.Text;
                }
            }
            if (update)
            {
                if (myApp.W1 != null && myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
        }

        /// <summary>
        /// Remembers the chosen tab in the static selIndex once loading has finished, so the next
        /// page instance opens on it.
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
        /// Lets the user pick a new file for the item under the designs directory and maps its
        /// folder path onto the media item levels.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (!myApp.autoriseMediaItems(mei, true)) return;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = myApp.TVT.getMessage(141);
            ofd.DefaultExt = ".*";
            ofd.InitialDirectory = myApp.TVT.BraraLinDir + "\\designs\\";
            ofd.Filter = myApp.TVT.getMessage(142);
            if (ofd.ShowDialog() == true)
            {
                // Only files inside the designs directory are used; the prefix test ignores case,
                // and other choices are dropped without a message.
                if (ofd.FileName.StartsWith(ofd.InitialDirectory, StringComparison.CurrentCultureIgnoreCase))
                {
                    int p = ofd.InitialDirectory.Length;
                    string fname = ofd.FileName.Substring(p);
                    // mil starts at the level returned for (1, 0) and moves one folder down for
                    // each leading folder name that chercheMediaItemsLevel resolves to a non-zero
                    // level.
                    int mil = myApp.chercheMediaItemID(1, 0);
                    // Example: "a\b\c.xml" with both folders known leaves mil at the level of b
                    // and fname as "c.xml". If a folder is unknown, the loop stops and fname keeps
                    // the rest of the path, such as "b\c.xml".
                    while (fname.Length > 0)
                    {
                        p = fname.IndexOf('/');
                        if (p == -1)
                        {
                            p = fname.IndexOf('\\');
                        }
                        if (p == -1)
                        {
                            break;
                        }

                        string dirname;
                        dirname = fname.Substring(0, p);
                        int idx = myApp.chercheMediaItemsLevel(dirname);
                        if (idx == 0)
                        {
                            break;
                        }
                        mil = idx;
                        fname = fname.Substring(p + 1);
                    }
                    if (mei != null)
                    {

                        mei.level = mil;
                        mei.name = fname;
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
                        // Duration is set to 0 before createLowResFile and read back from mei
                        // afterwards for the display.
                        mei.duration = 0;
                        myApp.createLowResFile(mei, false, true);

                        duration.TC = 0;
                        duration.TC = mei.duration;

                        // ID
                        ID.TC = 0;
                        ID.TC = mei.compteur;
                        // Persists the new level, name and duration through the normal save path,
                        // including the access check.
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
        /// Opens the page editor for the item after checking write access. For users without bit 0
        /// of flag, a non-zero rights entry 8 blocks it with message 490.
        /// </summary>
        public void clickEdit(int numeroPage)
        {
            if (!myApp.autoriseMediaItems(mei, true)) return;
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
                // An edit window already open is brought to the front before the item is opened in
                // it.
                if (myApp.wPageEditWindow != null) myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);
                myApp.openPageEdit(1, "", true, mei.compteur, false);
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Clears the time, date and calendar conditions and saves at once; the day check boxes are
        /// left as they are.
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
        /// Copies the one-time flag to the schedule entry and updates it in the scheduler; it does
        /// nothing when the page edits a media item directly.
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
        /// Adds the user chosen in the dialog to the item's rights list with right 0; a result of 0
        /// from the dialog means nothing was chosen.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int u = 0;
            if (myApp.myTVTUser != null) u = myApp.myTVTUser.Compteur;
            choixUsers cu = new choixUsers(u);
            cu.Owner = Application.Current.MainWindow;
            cu.ShowDialog();
            if (cu.com != 0)
            {
                SElementRights er = new SElementRights();
                er._userID = cu.com;
                er._right = 0;
                mei._slRightL.Add(er);
                // Resetting ItemsSource to null first makes the list show the new entry, since
                // List<T> raises no change notifications.
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }
        }
        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights er = listUser.SelectedItem as SElementRights;
                // Entries with user ID 0 are never removed.
                if (er._userID != 0)
                {
                    mei.slRightL.Remove(er);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }
        }

        /// <summary>
        /// Replaces the rights list with an empty one and leaves the list view unbound until the
        /// next load.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();

        }

        /// <summary>
        /// Builds a one-hour schedule holding only this item, saves it to the preview schedule file
        /// and starts the player on it. Users without bit 0 of flag are refused when rights entry 5
        /// is non-zero.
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

            int u = 0;

            String sn = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";
            if (mei != null)
            {
                Schedule s = new Schedule();
                SElement se = new SElement();
                // The single element starts on 1 January 1900 at the configured start hour and
                // lasts one hour.
                se._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                se._EndTime = se._StartTime.AddHours(1);
                SEItem s1 = new SEItem();
                s1.MediaItemID = mei.compteur;
                se.seil.Add(s1);
                s.sel.Add(se);
                myApp.faitListHB(s, 0, true);

                // The schedule file is rewritten only when faitListHB produced hB; the player is
                // started either way.
                if (s != null && s.hB != null)
                {
                    List<TVTSInfoFile> infoFileL = new List<TVTSInfoFile>();
                    BraraLinSchedule ts = myApp.converti(s.hB, 1, se._StartTime, ref infoFileL, 0);
                    ts.save(sn);
                }
                ProcessStartInfo pStartPreview = new ProcessStartInfo();
                pStartPreview.FileName = "player.exe";

                // Spaces in both paths are replaced by '¤' so that each path stays a single token
                // in the space-separated argument line.
                sn = sn.Replace(' ', '¤');
                String on = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                on = on.Replace(' ', '¤');
                // The argument line is "50", the user value u (always 0 here), "0", the schedule
                // path and the options path.
                pStartPreview.Arguments = "50 " + u.ToString() + " 0 " + sn + " " + on;
                pStartPreview.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";
                Process myProcess = null;
                pStartPreview.UseShellExecute = true;
                myProcess = Process.Start(pStartPreview);
                // Closing the Process object only frees this side's handle; the started player
                // keeps running.
                myProcess.Close();
                myProcess.Dispose();
                myProcess = null;
            }
        }

        /// <summary>
        /// Selects the item in the main window's on-demand tree and switches the main window to its
        /// tabProperties2 tab.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null) myApp.W1.myLoadOnDemand1.myselectItem(mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
        }

        /// <summary>
        /// A mouse event also saves, through the same path as the Apply button.
        /// </summary>
        private void clickApply1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Opens the properties dialog for the item; a non-zero com means it was confirmed, and the
        /// item is then saved.
        /// </summary>
        public void clickSetDuration1()
        {
            if (mei != null)
            {
                int oldDuration = mei.duration;
                PropertiesSEILMeteoProp rb = new PropertiesSEILMeteoProp(mei);
                rb.Owner = Application.Current.MainWindow;
                rb.ShowDialog();
                if (rb.com != 0)
                {
                    // The shown times are refreshed only when the dialog changed the duration;
                    // updateParams then persists every change made in the dialog.
                    if (mei.duration != oldDuration)
                    {
                        updateDuree();
                    }
                    updateParams();
                }
            }
        }

        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            clickSetDuration1();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {

            }
        }
    }
}
