/*
 * Edits the properties of one media item in a WPF page, whether it was opened on the item itself
 * or on a schedule entry that points to it. The edited fields are title, description, file,
 * duration, the audience flag, per-user rights and a comma-separated scheduling-condition string
 * (condSEI). Page_Loaded finds the item, keeps a serialized snapshot of it and decodes condSEI
 * into the time, date, weekday and calendar controls. updateParams encodes those controls back
 * into condSEI and compares a fresh serialization with the snapshot to decide whether to save.
 * Most buttons end by calling updateParams, which persists the changes and refreshes the scheduler
 * and tree. The last selected tab is kept in a static field, so every instance of the page shares
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Documents.Serialization;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Threading;
using System.Runtime;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour PropertiesSEILURL.xaml
    /// </summary>
    public partial class PropertiesSEILURL : CustomPage
    {
        /// <summary>
        /// Taken from Application.Current with an "as" cast, so it is null if the running
        /// application is not an App.
        /// </summary>
        private App myApp;

        /// <summary>
        /// Shared by all instances. Page_Loaded restores the tab from it, and mySelectionChanged
        /// updates it only after loading has finished (modeRun == 1).
        /// </summary>
        private static int selIndex=0;

        /// <summary>
        /// Native entry point in BraraLinDLL1.dll, called with cdecl and given its string as
        /// UTF-16.
        /// </summary>
        [DllImport("BraraLinDLL1.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern IntPtr chercheHandle(string source);
        /// <summary>
        /// Win32 PostMessage queues a message to a window's thread and returns without waiting for
        /// it to be handled.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Bound from XAML through DataContext = this. clickSetDuration shows duration.TC divided
        /// by 1000 and stores input times 1000, so that dialog treats duration.TC as milliseconds.
        /// </summary>
        public timecode duration { get; set; }
        public timecode startTime { get; set; }

        public timecode endTime { get; set; }

        /// <summary>
        /// ID.TC holds the item's compteur. Setting it to 0 and then back is how the thumbnail is
        /// made to reload.
        /// </summary>
        public newThumb ID { get; set; }

        /// <summary>
        /// Set only when the page was opened on a schedule entry. In that case mei is looked up
        /// from the entry's MediaItemID.
        /// </summary>
        public SEItem sei;
        public MediaItems mei;
        /// <summary>
        /// A deep copy made by a serialize/deserialize round trip. takeBackEdits restores fields
        /// from it when updateParams is refused.
        /// </summary>
        public MediaItems oldMei;
        /// <summary>
        /// Stays 0 while the controls are being filled, so tab SelectionChanged events raised
        /// during setup do not overwrite selIndex.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// The serialized form of mei at load time or at the last save. updateParams saves only
        /// when a new serialization differs from it.
        /// </summary>
        public string oldMeiS="";
        /// <summary>
        /// The displayed name at load or save, which is the name when the title is empty. A change
        /// of mei.title against it triggers changeNode.
        /// </summary>
        public string oldTitle = "";

        public VignetteEmissionListe vl = new VignetteEmissionListe();

        public string filename = null;
        /// <summary>
        /// A one-shot timer created by each ChangeThumb call. Its tick stops it and restores the
        /// values that ChangeThumb cleared.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer timerForPageEdit;

        public PropertiesSEILURL()
        {
            modeRun = 0;
            InitializeComponent();
            myApp = Application.Current as App;

            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();

            // Makes this page's own properties (duration, startTime, endTime, ID) the binding
            // source for the XAML.
            this.DataContext = this;

            // When a user is logged in and any of rights 40, 42, 49, 50, 52 or 53 is nonzero,
            // three tabs are hidden. With no logged-in user, nothing is hidden.
            if (myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[40] != 0 || myApp.myTVTUser.R.rights[42] != 0 ||
                myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                tabProperties2.Visibility = Visibility.Collapsed;
                tabProperties4.Visibility = Visibility.Collapsed;
                tabProperties5.Visibility = Visibility.Collapsed;
            }
            // The sync buttons stay visible only for masterAdmin, or when no user is logged in.
            if (myApp.myTVTUser != null && !myApp.masterAdmin)
            {
                syncButton.Visibility = Visibility.Collapsed;
                syncButton1.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes the bound timecodes from the schedule entry if there is one, and otherwise
        /// from the media item. endTime is startTime plus duration, for example 1000 + 5000 gives
        /// 6000. When sei is null, mei must be set.
        /// </summary>
        public void updateDuree()
        {
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
            }
            else
            {
                duration.TC = (int)mei.duration;
            }
        }

        /// <summary>
        /// Reinitialises everything because the page instance is reused. Previous item state and
        /// every condition control are cleared before the new item is read.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            // The object to edit comes from the properties window. A schedule entry is resolved to
            // its media item through myApp.mil. Any other object is used only if it is a
            // MediaItems, otherwise mei stays null.
            sei = myApp.wTVTProperties.objectEcranParam as SEItem;
            if (sei != null)
            {
                mei = myApp.mil[(int)(sei.MediaItemID)];
            }
            else
            {
                mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
            }
            if (mei != null)
            {
                // Takes the snapshot before any control is filled, so updateParams can detect
                // edits by comparing serializations.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                ID.TC = (int)mei.compteur;
            }
            duration.TC = 0;
            duration.myBool = false;
            startTime.TC = 0;
            endTime.TC = 0;
            m_Title.Text = "";
            Description.Text = "";
            m_filename.Text = "";
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool=sei._uneFois;
            }
            else if (mei != null)
            {
                duration.TC = (int)mei.duration;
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
                    idT.Text = "ID="+mei.compteur.ToString();

                    // Bit 2 of var4 holds the audience flag. updateParams writes the same bit
                    // back.
                    bool result = myApp.getBitFromValue(mei.var4, 2);
                    if (result == true)
                        this.audienceCheckBox.IsChecked = true;
                    else
                        this.audienceCheckBox.IsChecked = false;

                    // condSEI is decoded by position, in the order updateParams writes it:
                    // optional st:, et:, sd:, ed: and jj:, then calendar dates. Each prefix is
                    // tested only at the current index, so a field out of this order is not
                    // recognised. An int.Parse or ParseExact failure jumps to the outer catch,
                    // which leaves the rest of the controls as reset.
                    int total = myApp.getNumberOfArgument(mei.condSEI);
                    if (total > 0)
                    {
                        DateTime newDate;
                        int current = 0;
                        string myStr;
                        string myStr2;

                        string subMyStr = myApp.getSubArgument(mei.condSEI, current, total);
                        // An entry must be longer than its three-character prefix. A bare "st:" is
                        // not consumed and is tested against the next prefix.
                        if (subMyStr.Length > 3)
                        {
                            myStr = subMyStr.Substring(0, 3);
                            if (myStr == "st:")
                            {
                                myStr2 = subMyStr.Substring(3);
                                // The value is minutes since midnight. For example "st:615" gives
                                // 615/60 = 10 hours and 615%60 = 15 minutes, which is 10:15 today.
                                int value = int.Parse(myStr2);
                                newDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value / 60, value % 60, 0);
                                TimeStart.Value= newDate;
                                current++;
                            }
                        }
                        subMyStr = myApp.getSubArgument(mei.condSEI, current, total);
                        if (subMyStr.Length > 3)
                        {
                            myStr = subMyStr.Substring(0, 3);
                            if (myStr == "et:")
                            {
                                myStr2 = subMyStr.Substring(3);
                                int value = int.Parse(myStr2);
                                newDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, value / 60, value % 60, 0);
                                TimeEnd.Value = newDate;
                                current++;
                            }
                        }
                        subMyStr = myApp.getSubArgument(mei.condSEI, current, total);
                        if (subMyStr.Length > 3)
                        {
                            myStr = subMyStr.Substring(0, 3);
                            if (myStr == "sd:")
                            {
                                myStr2 = subMyStr.Substring(3);
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                // updateParams writes dd/MM/yyyy. The d/M/yyyy pattern also parses
                                // those zero-padded values.
                                newDate = DateTime.ParseExact(myStr2, "d/M/yyyy", culture);
                                dateTimeInputStart.Value = newDate;
                                current++;
                            }
                        }
                        subMyStr = myApp.getSubArgument(mei.condSEI, current, total);
                        if (subMyStr.Length > 3)
                        {
                            myStr = subMyStr.Substring(0, 3);
                            if (myStr == "ed:")
                            {
                                myStr2 = subMyStr.Substring(3);
                                System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                newDate = DateTime.ParseExact(myStr2, "d/M/yyyy", culture);
                                dateTimeInputEnd.Value = newDate;
                                current++;
                            }
                        }
                        subMyStr = myApp.getSubArgument(mei.condSEI, current, total);
                        if (subMyStr.Length > 3)
                        {
                            myStr = subMyStr.Substring(0, 3);
                            if (myStr == "jj:")
                            {
                                // This is a weekday bitmask. Bits 1 to 6 map to cs1 to cs6 and bit
                                // 0 maps to cs7. A value that fails to parse leaves 0, which
                                // clears every box.
                                myStr2 = subMyStr.Substring(3);
                                int myInt = 0;
                                try
                                {
                                    myInt = int.Parse(myStr2);
                                }
                                catch
                                {
                                }
                                result = myApp.getBitFromValue(myInt, 1);
                                cs1.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 2);
                                cs2.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 3);
                                cs3.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 4);
                                cs4.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 5);
                                cs5.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 6);
                                cs6.IsChecked = result;
                                result = myApp.getBitFromValue(myInt, 0);
                                cs7.IsChecked = result;
                                current++;
                            }
                        }
                        // Every remaining entry is a calendar date. A plain date selects that day.
                        // A "-" date ends a run and fills the days strictly between the previous
                        // plain date and it. For example, D followed by -D+3 selects D, D+1 and
                        // D+2.
                        Microsoft.Windows.Controls.SelectedDatesCollection scd = myCalendar.SelectedDates;
                        DateTime newDate2 = DateTime.Now;
                        DateTime maxDate = DateTime.Now;
                        for (int i = current; i < total; i++)
                        {
                            subMyStr = myApp.getSubArgument(mei.condSEI, i, total);

                            if (subMyStr != "")
                            {
                                if (subMyStr[0] == '-')
                                {
                                    subMyStr = subMyStr.Substring(1);
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    maxDate = DateTime.ParseExact(subMyStr, "d/M/yyyy", culture);
                                    // Fills at most 364 days after newDate2. j == 0 is skipped
                                    // because the starting date was already added, and the loop
                                    // stops as soon as it reaches the end date, which is
                                    // exclusive.
                                    for (int j = 0; j < 365; j++)
                                    {
                                        DateTime nnd = newDate2.AddDays(j);
                                        if (nnd == maxDate) break;

                                        if (j != 0)
                                        scd.Add(nnd);
                                    }

                                }
                                else
                                {
                                    System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
                                    newDate2 = DateTime.ParseExact(subMyStr, "d/M/yyyy", culture);
                                    scd.Add(newDate2);
                                }
                            }
                        }
                    }
                }
                // The rights list is bound directly to the item's list, so add and delete act on
                // mei without a copy.
                listUser.ItemsSource = mei.slRightL;

            }
            catch (Exception err)
            {
                // Parse errors are only recorded in myApp.errorC. The page still opens with
                // whatever was filled before the failure.
                myApp.errorC = "Exception:" + err.Message.ToString();
            }

            // When a user is logged in, tab index 4 is not restored and the page falls back to the
            // first tab.
            if (myApp.myTVTUser != null && selIndex == 4)
                selIndex=0;
            this.myTabControl.SelectedIndex = selIndex;
            modeRun = 1;
        }

        /// <summary>
        /// Copies the controls back into mei, rebuilds condSEI in the format Page_Loaded reads, and
        /// saves only when the serialized item differs from the snapshot. Every fragment is
        /// appended with a leading comma, which is stripped at the end.
        /// </summary>
        public void updateParams()
        {
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("fr-FR");
            string myStr = "";
            if (mei != null)
            {
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = this.Description.Text;
                
                bool bb = false;
                if (audienceCheckBox.IsChecked == true)
                    bb = true;
                // Writes bit 2 of var4 from the audience checkbox, then rebuilds the item's
                // argument data with faitArgument.
                mei.var4 = myApp.setValueFromBit(mei.var4, 2, bb);
                mei.faitArgument();
            }
            if (TimeStart.Value != null)
            {
                DateTime myDate = TimeStart.Value.Value;
                // Stores the time as minutes since midnight. For example, 10:15 gives 10*60+15 =
                // 615, written as ",st:615".
                int minutes = myDate.Hour * 60+myDate.Minute;
                myStr = myStr + ",st:" + minutes.ToString();
            }
            if (TimeEnd.Value != null)
            {
                DateTime myDate = TimeEnd.Value.Value;
                int minutes = myDate.Hour * 60 + myDate.Minute;
                myStr = myStr + ",et:" + minutes.ToString();
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime myDate = dateTimeInputStart.Value.Value;
                string myStr2 = myDate.ToString("dd/MM/yyyy", culture);
                myStr = myStr + ",sd:" + myStr2;
            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime myDate = dateTimeInputEnd.Value.Value;
                string myStr2 = myDate.ToString("dd/MM/yyyy", culture);
                myStr = myStr + ",ed:" + myStr2;
            }
            // Rebuilds the weekday mask with the same bit mapping as the decoder. It is written
            // only when nonzero, because an absent jj entry already decodes as all days unchecked.
            int jj = 0;
            if (cs1.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 1, true);
            if (cs2.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 2, true);
            if (cs3.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 3, true);
            if (cs4.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 4, true);
            if (cs5.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 5, true);
            if (cs6.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 6, true);
            if (cs7.IsChecked == true)
                jj = myApp.setValueFromBit(jj, 0, true);
            if (jj != 0)
            {
                myStr += ",jj:" + jj.ToString();
            }
            
            // Compresses consecutive selected days into "start,-end" pairs, where end is the day
            // after the run. For example, D, D+1, D+2, E produces "D,-D+3,E". Runs are detected
            // only between neighbouring entries in the collection's order.
            Microsoft.Windows.Controls.SelectedDatesCollection scd = myCalendar.SelectedDates;
            if (scd != null)
            {
                // A sentinel start date, so the first selected date always begins a new run.
                DateTime newDate = new DateTime(2000, 1, 1);
                DateTime newDate3 = newDate;
                int count = scd.Count;
                int cpt = 1;
                for (int i = 0; i < count; i++)
                {
                    newDate3 = newDate;
                    // A date equal to the current run start is skipped as a duplicate.
                    if (scd[i] != newDate3)
                    {
                        newDate3 = newDate.AddDays(cpt);
                        // A date one day past the current run extends it by incrementing cpt. Any
                        // other date closes the run and starts a new one.
                        if (scd[i] != newDate3)
                        {
                            newDate = scd[i];
                            if (cpt != 1)
                            {
                                string myStr2 = newDate3.ToString("dd/MM/yyyy", culture);
                                myStr += ",-" + myStr2;
                                myStr += "," + newDate.ToString("dd/MM/yyyy", culture);
                            }
                            else
                            {
                                string myStr2 = newDate.ToString("dd/MM/yyyy", culture);
                                myStr += "," + myStr2;
                            }
                            cpt = 1;
                        }
                        else
                        {
                            cpt++;
                        }
                    }
                }
                // Closes a run that is still open after the last date. A single trailing day needs
                // no end marker.
                if (cpt != 1)
                {
                    newDate3 = newDate.AddDays(cpt);
                    string myStr2 = newDate3.ToString("dd/MM/yyyy", culture);
                    myStr += ",-" + myStr2;
                }
            }

            bool changeSeiParams = false;
            if (myStr != "") myStr = myStr.Substring(1);
            if (mei != null)
            {
                    // A condition change is noted separately, because it also requires a scheduler
                    // refresh at the end.
                    if (myStr != mei.condSEI)
                    {
                        mei.condSEI = null;
                        mei.condSEI = myStr;
                        changeSeiParams = true;
                    }
                string newMeiS = myApp.TVT.SerializeObject(mei);
                if (newMeiS != oldMeiS)
                {
                    // On refusal the edited fields are put back from the snapshot, and the
                    // scheduler refresh below is skipped.
                    if (myApp.autoriseMediaItems(mei, false) == false)
                    {
                        mei.takeBackEdits(oldMei);
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }

                    // The save path: mark the item changed, store it, update the tree node if the
                    // title changed, and push the item into the schedule entry if there is one. It
                    // then takes a new snapshot so later calls compare against the saved state.
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);
                    if (mei.title != oldTitle)
                    {
                        myApp.W1.changeNode(mei);
                    }
                    if (sei != null)
                        myApp.updateSEFromSEItem(sei);
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                    ID.TC = (int)mei.compteur;
                    oldTitle = videoName.Text;
                }
            }
            if (changeSeiParams)
            {
                if (myApp.W1 != null && myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
        }

        /// <summary>
        /// Stops itself first, so it runs once per ChangeThumb. It reloads ID and the name, and
        /// reloads the duration only when no schedule entry is being edited. It displays mei.name,
        /// not the title.
        /// </summary>
        private void timerForPageEdit_Tick(object sender, EventArgs e)
        {
            timerForPageEdit.Stop();
            ID.TC = (int)mei.compteur;
            videoName.Text = mei.name;
            if (sei != null)
            {
            }
            else
            {
                duration.TC = (int)mei.duration;
            }
        }

        /// <summary>
        /// Clears ID (and the duration when there is no schedule entry). A 500 ms timer at
        /// SystemIdle priority then restores them, so the bindings see a change and reload.
        /// </summary>
        public void ChangeThumb()
        {
            ID.TC = 0;
            if (sei != null)
            {
            }
            else
            {
                duration.TC = 0;
            }
            timerForPageEdit = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.SystemIdle, this.Dispatcher);
            timerForPageEdit.Tick += new EventHandler(timerForPageEdit_Tick);
            timerForPageEdit.Interval = TimeSpan.FromMilliseconds(500);
            timerForPageEdit.Start();
        }

        /// <summary>
        /// Remembers the user's tab choice across page instances, but only once loading has
        /// finished.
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
        /// Lets the user pick a file under BraraLinDir\designs\ and reattaches the item to it. A
        /// file outside that folder is ignored.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (myApp.autoriseMediaItems(mei, true) == false)
                return;
            OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = myApp.TVT.getMessage(141);
            dlg.DefaultExt = ".*";
            dlg.InitialDirectory = myApp.TVT.BraraLinDir + "\\designs\\";
            dlg.Filter = myApp.TVT.getMessage(142);

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                if (dlg.FileName.StartsWith(dlg.InitialDirectory, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Walks the relative path one folder at a time, looking each folder name up
                    // with chercheMediaItemsLevel. It stops at the first unknown folder, so for
                    // example a\b\clip with "a" unknown leaves the level at the root and the name
                    // as "a\b\clip".
                    int y = dlg.InitialDirectory.Length;
                    string xRef = dlg.FileName.Substring(y);
                    int parent = myApp.chercheMediaItemID(1, 0);
                    while (xRef.Length > 0)
                    {
                        y = xRef.IndexOf('/');
                        if (y == -1)
                        {
                            y = xRef.IndexOf('\\');
                        }
                        if (y == -1)
                        {
                            break;
                        }
                        string dname = xRef.Substring(0, y);
                        int id = myApp.chercheMediaItemsLevel(dname);
                        if (id == 0)
                        {
                            break;
                        }
                        parent = id;
                        xRef = xRef.Substring(y + 1);
                    }

                    if (mei != null)
                    {
                        mei.level = parent;
                        mei.name = xRef;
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
                        idT.Text = "ID="+mei.compteur.ToString();
                        // The duration is zeroed before the low-resolution file is created. The
                        // bound timecode is set to 0 and then to mei.duration, so that an
                        // unchanged value is still refreshed.
                        mei.duration = 0;
                        myApp.createLowResFile(mei, false, true);
                        duration.TC = 0;
                        duration.TC = (int)mei.duration;
                        ID.TC = 0;
                        ID.TC = (int)mei.compteur; // force Thumbnail reload
                        // Saves through the usual path, including the authorisation check.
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
        /// Users whose flag bit 0 is clear are refused with message 490 when right 8 is set. If the
        /// page-edit dock window already exists, it is activated before openPageEdit is called with
        /// this item's compteur.
        /// </summary>
        public void clickEdit(int numeroPage)
        {
            if (myApp.autoriseMediaItems(mei, true) == false)
                return;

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
                if (myApp.wPageEditWindow != null) myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);

                myApp.openPageEdit(1, "", true, mei.compteur, false);
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
            return;
        }

        /// <summary>
        /// Clears only the time, date and calendar conditions and then saves. The weekday
        /// checkboxes keep their state.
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
        /// Applies only to schedule entries. It copies the "only once" flag bound to
        /// duration.myBool into the entry, rebuilds its arguments and refreshes it in the
        /// scheduler.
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
        /// The dialog is given the current user's Compteur, or 0 when no user is logged in. A
        /// nonzero com is the chosen user, who is added with right 0. The change is stored only
        /// when updateParams next finds the serialization changed.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int monComp = 0;
            if (myApp.myTVTUser != null) monComp = myApp.myTVTUser.Compteur;
            choixUsers ch = new choixUsers(monComp);
            ch.Owner = Application.Current.MainWindow;
            ch.ShowDialog();
            if (ch.com != 0)
            {
                SElementRights seir = new SElementRights();
                seir._userID = ch.com;
                seir._right = 0;
                mei._slRightL.Add(seir);
                // The binding is reset to null and then reassigned so the list shows the new
                // entry, because List<T> raises no change notifications.
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }
        }
        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights seir = listUser.SelectedItem as SElementRights;

                // Entries whose user ID is 0 cannot be removed this way.
                if (seir._userID != 0)
                {
                    mei.slRightL.Remove(seir);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }
        }
        /// <summary>
        /// Replaces the list with an empty one and leaves the view unbound until the page next
        /// loads.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();
        }

        /// <summary>
        /// Right 5 blocks preview for users whose flag bit 0 is clear. The item is wrapped in a
        /// temporary schedule, converted and saved to schedules\previewQuaviZo.xml, then played by
        /// starting player.exe.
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
            int confID = 0;
            string previewFileName = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";
            if (mei != null)
            {
                Schedule mysc = new Schedule();
                SElement se1 = new SElement();
                // The preview is a one-hour schedule on 1900-01-01 starting at
                // ScheduleSettings.startHour, holding only this item.
                se1._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                se1._EndTime = se1._StartTime.AddHours(1);
                SEItem sei1 = new SEItem();
                sei1.MediaItemID = mei.compteur;
                se1.seil.Add(sei1);
                mysc.sel.Add(se1);
                myApp.faitListHB(mysc, 0, true);

                if (mysc != null && mysc.hB != null)
                {
                    List<TVTSInfoFile> infoList = new List<TVTSInfoFile>();
                    BraraLinSchedule tvs = myApp.converti(mysc.hB, 1, se1._StartTime, ref infoList, 0);
                    tvs.save(previewFileName);
                }

                System.Diagnostics.ProcessStartInfo oInfo = new System.Diagnostics.ProcessStartInfo();
                oInfo.FileName = "player.exe";
                // Spaces in both paths are replaced so that each path stays a single
                // space-separated argument.
                previewFileName = previewFileName.Replace(' ', '¤');
                string filenameOptions = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                filenameOptions = filenameOptions.Replace(' ', '¤');
                oInfo.Arguments = "50" + " " + confID.ToString() + " " + "0" + " " + previewFileName + " " + filenameOptions;
                oInfo.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";
                System.Diagnostics.Process playerProcess = null;
                oInfo.UseShellExecute = true;
                playerProcess = System.Diagnostics.Process.Start(oInfo);
                // Only the process handle is released. The player keeps running independently.
                playerProcess.Close();
                playerProcess.Dispose();
                playerProcess = null;
            }
        }

        /// <summary>
        /// Selects the item in the main window's tree when there is one, then switches the main
        /// window to its properties tab.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null)
                myApp.W1.myLoadOnDemand1.myselectItem(mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
        }

        private void clickApply1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Asks for the duration in whole seconds, prefilled with duration.TC/1000 (integer
        /// division, so 90500 shows as 90). The value is multiplied by 1000 and saved immediately.
        /// Input that is not an integer is ignored by the empty catch.
        /// </summary>
        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            string startupPath = duration.TC/1000 +"";
            AskOneString askOneString = new AskOneString(myApp.TVT.getMessage(1169), myApp.TVT.getMessage(1168), startupPath);
            askOneString.Owner = Application.Current.MainWindow;
            askOneString.ShowDialog();
            if (askOneString.com == 1)
            {
                if (askOneString.res != null && askOneString.res != "")
                {
                    try
                    {
                        int d = int.Parse(askOneString.res);
                        duration.TC = d * 1000;
                        if (mei != null)
                        {
                            // This saves outside updateParams, so oldMeiS still holds the earlier
                            // duration and the next updateParams will treat the item as changed.
                            mei.duration = (int)duration.TC;
                            mei.faitArgument();
                            mei.change = true;
                            myApp.updateModifsMediaItems(mei, true, false);
                            myApp.W1.changeNode(mei);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Passes the current item, which may be null, to editAwesomium.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            myApp.editAwesomium(mei);
        }

    }


}
