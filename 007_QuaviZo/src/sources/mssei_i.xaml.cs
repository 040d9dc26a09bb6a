/*
 * A WPF property page that edits one media item, either passed in directly or reached through a
 * scheduled item that points to it. Page_Loaded takes a snapshot of the item as a serialized
 * string plus a deserialized copy, fills the controls, and parses the item's condition string into
 * time pickers, date pickers, weekday boxes and calendar selections. updateParams does the
 * reverse: it rebuilds the condition string from the controls and compares a fresh serialization
 * with the snapshot. If anything changed, it either restores the refused edits or saves them and
 * takes a new snapshot. The static tab index is shared by every instance, and modeRun stops tab
 * changes made while loading from being recorded.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Interop;

using System.IO;

using System.Runtime.InteropServices;
using System.Diagnostics;
using DevComponents.WpfEditors;



namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour mssei_i.xaml
    /// </summary>
    public partial class PropertiesSEILImage : CustomPage
    {
        App myApp;
        public timecode duration { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }
        public newThumb ID { get; set; }
        /// <summary>
        /// Set to 1 as the last step of Page_Loaded, after the saved tab has been restored;
        /// mySelectionChanged records the tab index only when this is 1.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// Static, so every instance of the page shares it and a newly loaded page reopens the last
        /// chosen tab; Page_Loaded turns 4 into 0 when a user is logged in.
        /// </summary>
        static int selIndex = 0;

        /*reference*/
        public SEItem sei = null;
        /// <summary>
        /// The media item being edited, looked up through sei.MediaItemID when a scheduled item was
        /// passed, otherwise taken directly from the passed object.
        /// </summary>
        public MediaItems mei = null;
        /// <summary>
        /// Serialized form of mei, taken at load and after each accepted save; updateParams treats
        /// any difference from a fresh serialization as an edit.
        /// </summary>
        public string oldMeiS = "";
        /// <summary>
        /// A separate object rebuilt from oldMeiS, used as the source of values to restore when a
        /// save is refused.
        /// </summary>
        public MediaItems oldMei = null;
        /// <summary>
        /// Text shown as the video name at load, which is the title or the name when the title is
        /// empty; a different title on save triggers the tree refresh and the title file.
        /// </summary>
        public string oldTitle = "";

        /// <summary>
        /// Full path from getFullName, set in Page_Loaded and used by clickPreview1 and to build
        /// the title file path.
        /// </summary>
        public string filename = null;
        public VignetteEmissionListe vl = new VignetteEmissionListe();

        [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, EntryPoint = "chercheHandle", CallingConvention = CallingConvention.Cdecl)]
        private extern static System.IntPtr chercheHandle(string source);

        [DllImport("user32.dll", CharSet
            = System.Runtime.InteropServices.CharSet.Auto)]

        private static extern int PostMessage(System.IntPtr hWnd, int wMsg, System.IntPtr wParam, System.IntPtr lParam);

        /// <summary>
        /// Sets up the timecode holders before binding, then hides controls according to the
        /// logged-in user's rights.
        /// </summary>
        public PropertiesSEILImage()
        {
            modeRun = 0;

            this.InitializeComponent();

            myApp = Application.Current as App;
            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();

            // Bindings in the markup resolve against this page, so changing duration, startTime,
            // endTime or ID updates what they display.
            this.DataContext = this;

            // If a user is logged in and any of rights 40, 42, 49, 50, 52 or 53 is nonzero, tabs
            // 2, 4 and 5 are hidden; the rights array must hold at least 54 entries.
            if ((myApp.myTVTUser != null) && ((myApp.myTVTUser.R.rights[40] != 0) || (myApp.myTVTUser.R.rights[42] != 0) || (myApp.myTVTUser.R.rights[49] != 0) || (myApp.myTVTUser.R.rights[50] != 0) || (myApp.myTVTUser.R.rights[52] != 0) || (myApp.myTVTUser.R.rights[53] != 0)))
            {
                this.tabProperties2.Visibility = Visibility.Hidden;
                this.tabProperties4.Visibility = Visibility.Hidden;
                this.tabProperties5.Visibility = Visibility.Hidden;
            }


            // With no logged-in user or with a master admin, the sync buttons keep their markup
            // visibility; every other user has them hidden.
            if ((myApp.myTVTUser == null) || (myApp.masterAdmin == true))
            {

            }
            else
            {
                this.syncButton.Visibility = Visibility.Hidden;
                this.syncButton1.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Refreshes the bound times. With a scheduled item, endTime is its start plus its
        /// duration, so a start of 60000 and a duration of 15000 give 75000. Without one, only the
        /// duration is taken from mei, so mei must then be set.
        /// </summary>
        public void updateDuree()
        {
            if (sei != null)
            {
                this.startTime.TC = sei.startTime;
                this.duration.TC = sei.duration;
                this.endTime.TC = this.startTime.TC + this.duration.TC;
                this.duration.myBool = sei._uneFois;

            }
            else
            {
                this.duration.TC = this.mei.duration;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);

            // Clears what a previous item left behind, because the same page instance can be
            // loaded again for a different item.
            this.oldMeiS = "";
            this.mei = null;
            this.oldMei = null;
            this.oldTitle = null;
            this.ID.TC = 0;
            this.idT.Text = "";

            // The shared parameter may be a scheduled item or a media item; the 'as' casts give
            // null for any other type, which leaves mei null.
            this.sei = myApp.wTVTProperties.objectEcranParam as SEItem;
            if (sei != null)
            {
                this.mei = myApp.mil[sei.MediaItemID];
            }
            else
            {
                this.mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
            }
            if (this.mei != null)
            {
                // Snapshot taken before any control is filled, so later comparisons show only the
                // user's edits.
                this.oldMeiS = myApp.TVT.SerializeObject(this.mei);
                this.oldMei = new MediaItems();
                this.oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(this.oldMeiS, this.oldMei);
                this.ID.TC = mei.compteur;
                this.idT.Text = "ID=" + this.mei.compteur.ToString();
            }

            this.duration.TC = 0;
            this.duration.myBool = false;
            this.startTime.TC = 0;
            this.endTime.TC = 0;
            this.m_Title.Text = "";
            this.Description.Text = "";
            this.m_filename.Text = "";

            if (sei != null)
            {
                this.startTime.TC = sei.startTime;
                this.duration.TC = sei.duration;
                this.endTime.TC = this.startTime.TC + this.duration.TC;
                this.duration.myBool = sei._uneFois;
            }
            else if (this.mei != null)
            {
                // Reached with no scheduled item; mei is then whatever media item was passed in,
                // and this is skipped when there is none.
                this.duration.TC = this.mei.duration;
            }


            // Condition controls are reset first, so an item with an empty condition string shows
            // no conditions instead of the previous item's.
            TimeStart.Value = null;
            TimeEnd.Value = null;
            dateTimeInputStart.Value = null;
            dateTimeInputEnd.Value = null;
            this.myCalendar.SelectedDates.Clear();
            this.cs1.IsChecked = false;
            this.cs2.IsChecked = false;
            this.cs3.IsChecked = false;
            this.cs4.IsChecked = false;
            this.cs5.IsChecked = false;
            this.cs6.IsChecked = false;
            this.cs7.IsChecked = false;

            try
            {
                // Everything below runs inside the try, so a malformed condition string stops the
                // filling at that point, and the rights list below it is not bound.
                if (this.mei != null)
                {
                    // The internal counter and master level are shown only when no user is logged
                    // in.
                    if (myApp.myTVTUser == null)
                    {
                        this.myID.Text = "ID=" + this.mei.compteur.ToString() + ";" + this.mei.masterLevel.ToString();

                    }
                    myApp.openIDParameters(1, 1, mei.compteur, 10);

                    if ((mei.title == null) || (mei.title == ""))
                    {
                        this.videoName.Text = mei.name;
                    }
                    else
                    {
                        this.videoName.Text = mei.title;
                    }

                    // Taken from the displayed text, so when the title is empty this holds the
                    // name.
                    this.oldTitle = this.videoName.Text;

                    this.filename = myApp.getFullName(mei.compteur, false, false);
                    this.m_Title.Text = mei.title;
                    this.Description.Text = mei.description;
                    this.m_filename.Text = this.filename;
                    // The size suffix is added only when both dimensions are nonzero.
                    if ((mei.sizex != 0) && (mei.sizey != 0))
                    {
                        this.m_filename.Text += " size=" + mei.sizex.ToString() + "x" + mei.sizey.ToString();
                    }
                    // Bits 2 and 3 of var4 drive the two audience boxes; updateParams writes them
                    // back to the same bits.
                    bool test = myApp.getBitFromValue(mei.var4, 2);
                    if (test == true) audienceCheckBox.IsChecked = true; else audienceCheckBox.IsChecked = false;
                    test = myApp.getBitFromValue(mei.var4, 3);
                    if (test == true) audienceCheckBox1.IsChecked = true; else audienceCheckBox1.IsChecked = false;

#region Conditions Parse
                    // The condition string is a list of arguments. It holds optional prefixed
                    // fields in the fixed order st, et, sd, ed, jj, followed by calendar dates.
                    // Each prefix is tested once at the current position, and the position
                    // advances only on a match, so fields may be missing but must not be
                    // reordered.
                    int argNumber = myApp.getNumberOfArgument(mei.condSEI);
                    if (argNumber > 0)
                    {
                        DateTime d1;
                        int argPosition = 0;
                        string stringToAdd;

                        string testS = myApp.getSubArgument(mei.condSEI, argPosition, argNumber);
                        // Length above 3 requires at least one character after the three-character
                        // prefix.
                        if (testS.Length > 3)
                        {
                            stringToAdd = testS.Substring(0, 3);
                            if (stringToAdd == "st:")
                            {
                                string time = testS.Substring(3);
                                // The value is minutes since midnight: 540 gives hour 540/60 = 9
                                // and minute 540%60 = 0, placed on today's date because only the
                                // time is used. A value of 1440 or more makes the DateTime
                                // constructor throw, which the outer catch records.
                                int total = Int32.Parse(time);
                                d1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, total / 60, total % 60, 0);
                                this.TimeStart.Value = d1;
                                argPosition++;
                            }
                        }

                        testS = myApp.getSubArgument(mei.condSEI, argPosition, argNumber);
                        if (testS.Length > 3)
                        {
                            stringToAdd = testS.Substring(0, 3);
                            if (stringToAdd == "et:")
                            {
                                string time = testS.Substring(3);
                                int total = Int32.Parse(time);
                                d1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, total / 60, total % 60, 0);
                                this.TimeEnd.Value = d1;
                                argPosition++;
                            }
                        }
                        testS = myApp.getSubArgument(mei.condSEI, argPosition, argNumber);
                        if (testS.Length > 3)
                        {
                            stringToAdd = testS.Substring(0, 3);
                            if (stringToAdd == "sd:")
                            {
                                string time = testS.Substring(3);
                                System.Globalization.CultureInfo ContentCulture = new System.Globalization.CultureInfo("fr-FR");
                                // d/M/yyyy with the fr-FR culture reads day first. It also accepts
                                // the zero-padded dd/MM/yyyy text that updateParams writes.
                                d1 = DateTime.ParseExact(time, "d/M/yyyy", ContentCulture);

                                this.dateTimeInputStart.Value = d1;
                                argPosition++;
                            }
                        }

                        testS = myApp.getSubArgument(mei.condSEI, argPosition, argNumber);
                        if (testS.Length > 3)
                        {
                            stringToAdd = testS.Substring(0, 3);
                            if (stringToAdd == "ed:")
                            {
                                string time = testS.Substring(3);
                                System.Globalization.CultureInfo ContentCulture = new System.Globalization.CultureInfo("fr-FR");
                                d1 = DateTime.ParseExact(time, "d/M/yyyy", ContentCulture);

                                this.dateTimeInputEnd.Value = d1;
                                argPosition++;
                            }
                        }


                        testS = myApp.getSubArgument(mei.condSEI, argPosition, argNumber);
                        if (testS.Length > 3)
                        {
                            stringToAdd = testS.Substring(0, 3);
                            if (stringToAdd == "jj:")
                            {
                                string time = testS.Substring(3);
                                // A jj value that does not parse is left at 0, so all weekday
                                // boxes end up unchecked instead of the load being stopped.
                                int total = 0;
                                try
                                {
                                    total = Int32.Parse(time);
                                }
                                catch { }


                                // cs1 to cs6 map to bit indexes 1 to 6 and cs7 to bit 0, the same
                                // mapping updateParams uses when building the mask.
                                bool b = myApp.getBitFromValue(total, 1);
                                this.cs1.IsChecked = b;
                                b = myApp.getBitFromValue(total, 2);
                                this.cs2.IsChecked = b;
                                b = myApp.getBitFromValue(total, 3);
                                this.cs3.IsChecked = b;
                                b = myApp.getBitFromValue(total, 4);
                                this.cs4.IsChecked = b;
                                b = myApp.getBitFromValue(total, 5);
                                this.cs5.IsChecked = b;
                                b = myApp.getBitFromValue(total, 6);
                                this.cs6.IsChecked = b;
                                b = myApp.getBitFromValue(total, 0);
                                this.cs7.IsChecked = b;

                                argPosition++;
                            }
                        }

                        // The remaining arguments are calendar dates. A plain date is selected and
                        // becomes d1. A date prefixed with '-' ends a run that started at d1 and
                        // is exclusive: it adds d1+1 up to the day before it, so "D" followed by
                        // "-(D+3)" selects D, D+1 and D+2. A run covers at most 365 days.
                        Microsoft.Windows.Controls.SelectedDatesCollection s1 = myCalendar.SelectedDates;
                        d1 = DateTime.Now;
                        DateTime d2 = DateTime.Now;
                        for (int i = argPosition; i < argNumber; i++)
                        {
                            testS = myApp.getSubArgument(mei.condSEI, i, argNumber);
                            if (testS != "")
                            {
                                if (testS[0] == '-')
                                {
                                    testS = testS.Substring(1);
                                    System.Globalization.CultureInfo ContentCulture = new System.Globalization.CultureInfo("fr-FR");
                                    d2 = DateTime.ParseExact(testS, "d/M/yyyy", ContentCulture);
                                    for (int j = 0; j < 365; j++)
                                    {
                                        DateTime dt = d1.AddDays(j);
                                        if (dt == d2) break;
                                        if (j != 0) s1.Add(dt);
                                    }

                                }
                                else
                                {
                                    System.Globalization.CultureInfo ContentCulture = new System.Globalization.CultureInfo("fr-FR");
                                    d1 = DateTime.ParseExact(testS, "d/M/yyyy", ContentCulture);

                                    s1.Add(d1);
                                }
                            }

                        }
                    }
#endregion

                }

                // Bound only after the condition parse succeeds. The list is shared with mei, so
                // add and delete operate on the item itself.
                this.listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception er)
            {
                // Load errors are not shown here; only the message is stored in errorC.
                myApp.errorC = "Exception:" + er.Message.ToString();
            }

            // When a user is logged in, tab 4 is never reopened, and the page falls back to tab 0.
            if ((myApp.myTVTUser != null) && (PropertiesSEILImage.selIndex == 4))
            {
                PropertiesSEILImage.selIndex = 0;
            }
            // Runs while modeRun is still 0 on the first load, so the selection handler does not
            // write this value back.
            this.myTabControl.SelectedIndex = PropertiesSEILImage.selIndex;
            modeRun = 1;
        }

        /// <summary>
        /// Copies the edited fields into mei, rebuilds its condition string, and saves only when
        /// the serialized item differs from the snapshot and the change is authorized.
        /// </summary>
        public void updateParams()
        {
            System.Globalization.CultureInfo ContentCulture = new System.Globalization.CultureInfo("fr-FR");

            if (this.mei != null)
            {
                // paramSEI is cleared and then rebuilt by faitArgument after title, description
                // and var4 bits have been taken from the controls.
                this.mei.paramSEI = "";
                this.mei.title = this.m_Title.Text;
                this.mei.description = this.Description.Text;
                bool b1 = false;
                if (audienceCheckBox.IsChecked == true) b1 = true;
                this.mei.var4 = myApp.setValueFromBit(this.mei.var4, 2, b1);
                b1 = false;
                if (audienceCheckBox1.IsChecked == true) b1 = true;
                this.mei.var4 = myApp.setValueFromBit(this.mei.var4, 3, b1);
                this.mei.faitArgument();
            }

            // Each part is appended with a leading comma, which is stripped once at the end. For
            // example, a start of 9:00 and an end of 17:30 give ",st:540,et:1050" and then
            // "st:540,et:1050".
            string finalString;
            finalString = "";

            /*st: TimeStart*/
            if (TimeStart.Value != null)
            {
                DateTime v = (DateTime)TimeStart.Value;
                // Stored as minutes since midnight; seconds are dropped, so 9:00:45 is written as
                // 540.
                int total = v.Hour * 60 + v.Minute;
                finalString += ",st:" + total.ToString();
            }
            /*et: TimeEnd*/
            if (TimeEnd.Value != null)
            {
                DateTime v = TimeEnd.Value.Value;
                int total = v.Hour * 60 + v.Minute;
                finalString += ",et:" + total.ToString();
            }
            /*sd: dateTimeInputStart*/
            if (dateTimeInputStart.Value != null)
            {
                DateTime v = (DateTime)dateTimeInputStart.Value;
                // Written zero-padded with the fr-FR culture, which Page_Loaded reads back with
                // its d/M/yyyy pattern.
                string reste = v.ToString("dd/MM/yyyy", ContentCulture);
                finalString += ",sd:" + reste;
            }

            /*ed: dateTimeInputEnd*/
            if (dateTimeInputEnd.Value != null)
            {
                DateTime v = (DateTime)dateTimeInputEnd.Value;
                string reste = v.ToString("dd/MM/yyyy", ContentCulture);
                finalString += ",ed:" + reste;
            }

            // Weekday mask built with the same bit indexes Page_Loaded reads. It is written only
            // when nonzero, so with no box checked there is no jj field at all.
            int total1 = 0;
            if (cs1.IsChecked == true) total1 = myApp.setValueFromBit(total1, 1, true);
            if (cs2.IsChecked == true) total1 = myApp.setValueFromBit(total1, 2, true);
            if (cs3.IsChecked == true) total1 = myApp.setValueFromBit(total1, 3, true);
            if (cs4.IsChecked == true) total1 = myApp.setValueFromBit(total1, 4, true);
            if (cs5.IsChecked == true) total1 = myApp.setValueFromBit(total1, 5, true);
            if (cs6.IsChecked == true) total1 = myApp.setValueFromBit(total1, 6, true);
            if (cs7.IsChecked == true) total1 = myApp.setValueFromBit(total1, 0, true);

            if (total1 != 0)
            {
                finalString += ",jj:" + total1.ToString();
            }

            // Compresses the calendar selection into runs: a run's first day is written plainly,
            // and the day after its last day is written with a '-' prefix. For example, days D,
            // D+1, D+2, E become ",D,-(D+3),E". Consecutive days are detected only when the
            // collection lists them in ascending order.
            Microsoft.Windows.Controls.SelectedDatesCollection sdc = myCalendar.SelectedDates;
            if (sdc != null)
            {
                // Fixed starting value, so the first selected date normally fails both comparisons
                // and opens a new run.
                DateTime startD = new DateTime(2000, 1, 1);
                DateTime d2;

                int nbDate = sdc.Count;
                int nb1 = 1;
                for (int j = 0; j < nbDate; j++)
                {
                    d2 = startD;
                    // A date equal to the current run start is skipped, so a repeated date adds
                    // nothing.
                    if (sdc[j] != d2)
                    {
                        d2 = startD.AddDays(nb1);
                        // A date equal to startD+nb1 extends the run. Any other date closes the
                        // open run, if it holds more than one day, and starts a new one.
                        if (sdc[j] != d2)
                        {
                            /*mise a jour*/
                            startD = sdc[j];
                            if (nb1 != 1)
                            {
                                string reste = d2.ToString("dd/MM/yyyy", ContentCulture);
                                finalString += ",-" + reste;
                                finalString += "," + startD.ToString("dd/MM/yyyy", ContentCulture);
                            }
                            else
                            {
                                string reste = startD.ToString("dd/MM/yyyy", ContentCulture);
                                finalString += "," + reste;
                            }
                            nb1 = 1;
                        }
                        else
                        {
                            nb1++;
                        }
                    }
                }
                // Closes a run that is still open when the loop ends, writing the exclusive end
                // startD+nb1.
                if (nb1 != 1)
                {
                    d2 = startD.AddDays(nb1);
                    string reste = d2.ToString("dd/MM/yyyy", ContentCulture);
                    finalString += ",-" + reste;
                }

            }
            
            bool sendGnew = false;
            // Drops the leading comma of the first part; an empty result stays empty.
            if(finalString!="")finalString = finalString.Substring(1);
            if (this.mei != null)
            {
                // A changed condition string sets sendGnew, so the scheduler is refreshed at the
                // end, but only if the save is not refused first.
                if (finalString != this.mei.condSEI)
                {
                    this.mei.condSEI = null;
                    this.mei.condSEI = finalString;
                    sendGnew = true;
                }
                // Comparing full serializations also catches edits made outside this method, such
                // as rights entries added or removed through the list buttons.
                string meis = myApp.TVT.SerializeObject(this.mei);
                if (meis != this.oldMeiS)
                {
                    // Edits that are refused here are taken back from the snapshot and not saved,
                    // and the snapshot is not updated.
                    if (myApp.autoriseMediaItems(this.mei, false) == false)
                    {
                        // Only these five fields are restored from the snapshot. The return skips
                        // the save, the snapshot update and the scheduler refresh.
                        this.mei.title = this.oldMei.title;
                        this.mei.description = this.oldMei.description;
                        this.mei.var4 = this.oldMei.var4;
                        this.mei.condSEI = this.oldMei.condSEI;
                        this.mei.paramSEI = this.oldMei.paramSEI;
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }
                    // The item is flagged as changed before it is handed to
                    // updateModifsMediaItems.
                    this.mei.change = true;
                    myApp.updateModifsMediaItems(this.mei, true, false);

                    {
                        if (this.mei.title != this.oldTitle)
                        {
                            // The tree node is refreshed only for a non-empty title.
                            if (this.mei.title != "") myApp.W1.changeNode(this.mei);
                            if (myApp.TVT.modeServer == 0)
                            {
                                try
                                {
                                    string destinationFilename = System.IO.Path.GetDirectoryName(this.filename) + "\\temp\\";
                                    destinationFilename += System.IO.Path.GetFileNameWithoutExtension(this.filename);
                                    destinationFilename += "_title.txt";
                                    StreamWriter sw = new StreamWriter(destinationFilename, false, Encoding.UTF8);
                                    sw.Write(this.mei.title);
                                    sw.Flush();
                                    sw.Close();
                                    sw.Dispose();
                                }
                                catch { }
                            }
                        }
                        
                    }
                    // When the page was opened from a scheduled item, that item is refreshed from
                    // the saved media item as well.
                    if (this.sei != null) myApp.updateSEFromSEItem(this.sei);

                    // The snapshot is reset to the saved state, so the next Apply compares against
                    // what was just saved.
                    this.oldMeiS = myApp.TVT.SerializeObject(this.mei);
                    this.oldMei = new MediaItems();
                    this.oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(this.oldMeiS, this.oldMei);
                    this.ID.TC = mei.compteur;
                    this.oldTitle = this.videoName.Text;
                   
                }
            }
            if (sendGnew == true)
            {
                // Refreshes the scheduler only when the condition string changed and both the main
                // window and its scheduler exist.
                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
        }



        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.modeRun == 1)
            {
                // Stores the tab in the shared static, so the next load of any instance reopens
                // it.
                selIndex = this.myTabControl.SelectedIndex;
            }
        }

        /// <summary>
        /// Opens the media file with the shell's associated program. In server modes other than 0
        /// and 3, it uses the copy in the local user videos folder and requests a download, passing
        /// the main window handle, when that copy is missing.
        /// </summary>
        private void clickPreview1(object sender, RoutedEventArgs e)
        {
            string fil = this.filename;
            if (myApp.TVT.modeServer != 0 && myApp.TVT.modeServer != 3)
            {
                if ((mei != null) && (mei.compteur != 0))
                {
                    fil = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(mei.compteur, true, false);
                    if (!File.Exists(fil))
                    {
                        var source = PresentationSource.FromVisual(Application.Current.MainWindow) as HwndSource;
                        myApp.downloadFichierDepuisServer(mei.compteur, (int)source.Handle);
                    }
                }

            }
            Process.Start(new ProcessStartInfo(fil) { UseShellExecute = true });
        }


        private void clickUpdate(object sender, RoutedEventArgs e)
        {
        }

        private void clickEdit(object sender, RoutedEventArgs e)
        {
            clickEdit(0);
        }

        /// <summary>
        /// Checks media authorization first. A user without bit 0 in flag and with right 8 set gets
        /// message 490. An existing edit window is activated before the editor opens on mei's
        /// counter.
        /// </summary>
        public void clickEdit(int numeroPage)
        {
            if (myApp.autoriseMediaItems(this.mei, true) == false) return;
            if (myApp.myTVTUser != null)
            {
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[8] != 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;

                    }
                }
            }

            if (this.mei != null)
            {
                if (myApp.wPageEditWindow != null) myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);
                myApp.openPageEdit(1, "", true, this.mei.compteur, false);
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Clears the time, date and calendar conditions and saves at once; the weekday boxes are
        /// left as they are, so a jj field survives.
        /// </summary>
        private void clickClear(object sender, RoutedEventArgs e)
        {
            TimeStart.Value = null;
            TimeEnd.Value = null;
            dateTimeInputStart.Value = null;
            dateTimeInputEnd.Value = null;
            this.myCalendar.SelectedDates.Clear();
            updateParams();
        }

        /// <summary>
        /// Copies the bound flag into the scheduled item, rebuilds its arguments and refreshes it
        /// in the scheduler; it does nothing when the page was opened for a bare media item.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (this.sei != null)
            {
                this.sei._uneFois = this.duration.myBool;
                this.sei.faitArgument();
                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSEItem(this.sei);
            }
        }

        /// <summary>
        /// The dialog receives the logged-in user's counter, or 0 with no user. A nonzero result is
        /// the chosen user id, added with right 0 and with no duplicate check. The change is saved
        /// only by a later Apply, through the serialization comparison.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int id_l = 0;
            if (myApp.myTVTUser != null) id_l = myApp.myTVTUser.Compteur;
            choixUsers aC = new choixUsers(id_l);
            aC.Owner = Application.Current.MainWindow;
            aC.ShowDialog();
            if (aC.com != 0)
            {
                SElementRights sel = new SElementRights();
                sel._userID = aC.com;
                sel._right = 0;
                this.mei._slRightL.Add(sel);
                // The list does not raise change notifications, so the source is reset to make the
                // new entry appear.
                this.listUser.ItemsSource = null;
                this.listUser.ItemsSource = this.mei.slRightL;
            }
        }

        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (this.listUser.SelectedItem != null)
            {
                SElementRights sel = this.listUser.SelectedItem as SElementRights;
                // Entries with user id 0 are kept and cannot be removed this way.
                if (sel._userID != 0)
                {
                    this.mei.slRightL.Remove(sel);
                    this.listUser.ItemsSource = null;
                    this.listUser.ItemsSource = this.mei.slRightL;
                }


            }
        }

        /// <summary>
        /// Replaces the rights list with a new empty one and leaves the view unbound, so it stays
        /// empty until the next load.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            this.listUser.ItemsSource = null;
            this.mei._slRightL = new List<SElementRights>();
        }

        /// <summary>
        /// Previews the item in the external player. A user without bit 0 in flag and with right 5
        /// set gets message 490. Otherwise a one-hour schedule holding only this item, starting at
        /// the configured start hour, is converted and saved, then passed to player.exe.
        /// </summary>
        private void clickPreview(object sender, RoutedEventArgs e)
        {
            if (myApp.myTVTUser != null)
            {
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[5] != 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;

                    }
                }
            }
            int wait = 0;

            string a = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";
            if (this.mei != null)
            {
                Schedule s1 = new Schedule();
                SElement se = new SElement();
                se._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                se._EndTime = se._StartTime.AddHours(1);
                SEItem sei1 = new SEItem();
                sei1.MediaItemID = this.mei.compteur;
                se.seil.Add(sei1);
                s1.sel.Add(se);
                myApp.faitListHB(s1, 0, true);

                if ((s1 != null) && (s1.hB != null))
                {
                    List<TVTSInfoFile> listInfoFile = new List<TVTSInfoFile>();

                    BraraLinSchedule tvts = myApp.converti(s1.hB, 1, se._StartTime, ref listInfoFile, 0);
                    tvts.save(a);

                }

                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = "player.exe";
                // Spaces in both paths are replaced with '¤', so each path stays a single
                // space-separated argument on the command line.
                a = a.Replace(' ', '¤');
                string optionsFile = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                optionsFile = optionsFile.Replace(' ', '¤');
                // The arguments are 50, the wait value 0, 0, the schedule file and the options
                // file.
                startInfo.Arguments = "50 " + wait.ToString() + " 0 " + a + " " + optionsFile;
                startInfo.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";

                System.Diagnostics.Process proc;
                proc = null;
                startInfo.UseShellExecute = true;
                proc = System.Diagnostics.Process.Start(startInfo);
                // Close and Dispose release only this process handle; the player keeps running.
                proc.Close();
                proc.Dispose();
                proc = null;
            }
        }

        private void clicksync(object sender, RoutedEventArgs e)
        {
            // Selects the item in the main window's tree and switches to its properties tab; the
            // tab switch also happens when mei is null.
            if (this.mei != null) myApp.W1.myLoadOnDemand1.myselectItem(this.mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;

        }

        /// <summary>
        /// Mouse-event variant of Apply, running the same save path.
        /// </summary>
        private void clickApply1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// The duration is shown in whole seconds and stored in milliseconds. For example, 15500 is
        /// shown as "15" by integer division, and entering "20" stores 20000. Input that does not
        /// parse is ignored. A valid value is saved at once through updateModifsMediaItems instead
        /// of through updateParams.
        /// </summary>
        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            string txt = (this.duration.TC / 1000).ToString();
            AskOneString ai = new AskOneString(myApp.TVT.getMessage(1169), myApp.TVT.getMessage(1168), txt);
            ai.Owner = Application.Current.MainWindow;
            ai.ShowDialog();
            if (ai.com == 1)
            {
                if ((ai.res != null) && (ai.res != ""))
                {
                    try
                    {
                        this.duration.TC = Int32.Parse(ai.res) * 1000;
                        if (this.mei != null)
                        {
                            this.mei.duration = this.duration.TC;
                            this.mei.faitArgument();
                            this.mei.change = true;
                            myApp.updateModifsMediaItems(this.mei, true, true);
                            myApp.W1.changeNode(this.mei);
                        }
                    }
                    catch { }
                }
            }
        }
    }
}
