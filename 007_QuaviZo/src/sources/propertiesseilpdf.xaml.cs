/*
 * Backs a properties page for a media item, reached either directly or through a schedule entry
 * whose media item is looked up by ID. Page_Loaded resets the page, takes a serialized snapshot of
 * the item, and decodes the item's condition string (times of day, date bounds, a weekday mask,
 * and calendar dates and ranges) into the controls. updateParams encodes the controls back into
 * that string in the same order and compares the serialized item with the snapshot. Only when the
 * item has changed and the user may modify it does it push the change out and take a fresh
 * snapshot. The other handlers pick a file, open an editor or an external player, edit the access
 * list and set per-item PDF options, and most of the handlers that change the item end by calling
 * updateParams.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour PropertiesSEILPDF.xaml
    /// </summary>
    public partial class PropertiesSEILPDF : CustomPage
    {
        App myApp;
        /// <summary>
        /// Static, so the chosen tab is remembered across instances of this page; Page_Loaded
        /// reapplies it, and mySelectionChanged writes it only after loading has finished.
        /// </summary>
        static int selIndex;
        public SEItem sei;
        public MediaItems mei;
        /// <summary>
        /// Object rebuilt from oldMeiS; updateParams hands it to takeBackEdits when the user is not
        /// allowed to modify the item.
        /// </summary>
        public MediaItems oldMei;
        public timecode duration { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }
        public newThumb ID { get; set; }
        /// <summary>
        /// 0 while the page is loading and 1 afterwards; mySelectionChanged ignores tab changes
        /// while it is 0, so selecting the tab during loading does not overwrite selIndex.
        /// </summary>
        public int modeRun=0;
        /// <summary>
        /// Serialized form of mei taken at load or after the last pushed change; updateParams
        /// compares the current serialization against it to decide whether anything changed.
        /// </summary>
        public string oldMeiS = "";
        /// <summary>
        /// Text shown in videoName at load or after the last pushed change: the title, or the name
        /// when the title is empty. A title that differs from it makes updateParams rename the tree
        /// node.
        /// </summary>
        public string oldTitle = "";
        [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr chercheHandle(string source);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public string filename = null;

        public VignetteEmissionListe vl = new VignetteEmissionListe();

        public PropertiesSEILPDF()
        {
            modeRun = 0;
            InitializeComponent();
            myApp = Application.Current as App;
            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();
            // The page is its own data context, so the bindings resolve against the duration,
            // startTime, endTime and ID objects; these are created just above, before binding
            // happens.
            this.DataContext = this;
            if (myApp.myTVTUser != null)
            {
                // If any one of these six right slots is nonzero, three property tabs are hidden;
                // without a logged-in user no check is made.
                if (myApp.myTVTUser.R.rights[40] != 0 ||
                    myApp.myTVTUser.R.rights[42] != 0 ||
                    myApp.myTVTUser.R.rights[49] != 0 ||
                    myApp.myTVTUser.R.rights[50] != 0 ||
                    myApp.myTVTUser.R.rights[52] != 0 ||
                    myApp.myTVTUser.R.rights[53] != 0 )
                {
                    this.tabProperties2.Visibility = Visibility.Collapsed;
                    this.tabProperties4.Visibility = Visibility.Collapsed;
                    this.tabProperties5.Visibility = Visibility.Collapsed;
                }
            }
            // The sync buttons stay visible when no user is logged in or when the master admin is
            // active.
            if( (myApp.myTVTUser!=null) && !myApp.masterAdmin )
            {
                this.syncButton.Visibility = Visibility.Collapsed;
                this.syncButton1.Visibility = Visibility.Collapsed;
            }

        }
        public void updateDuree()
        {
            // Copies the timing from the schedule entry, with the end time derived as start plus
            // duration; without an entry, only the duration is taken from the media item.
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
            }
            else
            {
               duration.TC = mei.duration;
            }
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            // State is reset on every load rather than only in the constructor, so that values
            // from an earlier load do not carry over.
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            // A schedule entry yields its media item through the mil lookup by MediaItemID; any
            // other object is taken as a media item itself, and anything else leaves both sei and
            // mei null.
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
                // The serialized string is the reference for change detection in updateParams, and
                // oldMei, rebuilt from it, is what edits are rolled back to.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                ID.TC = mei.compteur;
            }
            duration.TC = 0;
            duration.myBool = false;
            startTime.TC = 0;
            endTime.TC = 0;
            this.m_Title.Text = "";
            this.Description.Text = "";
            this.m_filename.Text = "";
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;
                endTime.TC = startTime.TC + duration.TC;
                duration.myBool = sei._uneFois;
            }
            else if (mei != null)
            {
                // Skipped when neither a schedule entry nor a media item is given; this line is
                // outside the try block.
                duration.TC = mei.duration;
            }
            // All condition controls are cleared before decoding, so fields that are absent from
            // condSEI show as empty rather than keeping earlier values.
            this.TimeStart.Value = null;
            this.TimeEnd.Value = null;
            this.dateTimeInputStart.Value = null;
            this.dateTimeInputEnd.Value = null;
            this.myCalendar.SelectedDates.Clear();
            cs1.IsChecked = false;
            cs2.IsChecked = false;
            cs3.IsChecked = false;
            cs4.IsChecked = false;
            cs5.IsChecked = false;
            cs6.IsChecked = false;
            cs7.IsChecked = false;
            try
            {
                if (mei!=null)
                {
                    myApp.openIDParameters(1, 1, mei.compteur, 10);
                    // An empty title falls back to the file name for the displayed caption;
                    // clickChoisir applies the same rule.
                    if ( mei.title == null || mei.title == "")
                    {
                        this.videoName.Text = mei.name;
                    }
                    else
                    {
                        this.videoName.Text = mei.title;
                    }
                    this.oldTitle = videoName.Text;
                    this.filename = myApp.getFullName(mei.compteur, false, false );
                    this.m_Title.Text = mei.title;
                    this.Description.Text = mei.description;
                    this.m_filename.Text = filename;
                    bool t;
                    // Bits 2 and 3 of var4 drive the two audience checkboxes; updateParams writes
                    // them back to the same bit positions.
                    t = myApp.getBitFromValue(mei.var4, 2);
                    if (t)
                        audienceCheckBox.IsChecked = true;
                    else
                        audienceCheckBox.IsChecked = false;
                    t = myApp.getBitFromValue(mei.var4, 3);
                    if (t)
                        audienceCheckBox1.IsChecked = true;
                    else
                        audienceCheckBox1.IsChecked = false;
                    // Sub-arguments are read in the fixed order st, et, sd, ed, jj, then calendar
                    // dates. Each prefix is tested at the current index i, which advances only on
                    // a match, so absent fields are simply skipped. Fields in a different order
                    // fall through to the date loop, where parsing them throws into the catch
                    // below.
                    int n = myApp.getNumberOfArgument(mei.condSEI);

                    if (n > 0)
                    {
                        string v;
                        string v2;
                        DateTime k;
                        int i = 0;
                        string subarg = myApp.getSubArgument(mei.condSEI, i, n);
                        if (subarg.Length > 3)
                        {
                            v = subarg.Substring(0, 3);
                            if (v == "st:")
                            {
                                v2 = subarg.Substring(3);
                                // The value is minutes since midnight, as written by updateParams.
                                // For example, st:570 gives 570/60 = 9 and 570%60 = 30, that is
                                // 09:30 on today's date. A non-numeric value, or one giving an
                                // hour of 24 or more, throws and abandons the rest of the loading.
                                int v3 = Int32.Parse(v2);
                                k = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, v3 / 60, v3 % 60, 0);

                                TimeStart.Value = k;

                                i++;
                            }

                        }
                        subarg = myApp.getSubArgument(mei.condSEI, i, n);
                        if (subarg.Length > 3)
                        {
                            v = subarg.Substring(0, 3);
                            if (v == "et:")
                            {
                                v2 = subarg.Substring(3);
                                int v3 = Int32.Parse(v2);
                                k = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, v3 / 60, v3 % 60, 0);

                                TimeEnd.Value = k;

                                i++;
                            }

                        }
                        subarg = myApp.getSubArgument(mei.condSEI, i, n);
                        if (subarg.Length > 3)
                        {
                            v = subarg.Substring(0, 3);
                            if (v == "sd:")
                            {
                                v2 = subarg.Substring(3);
                                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                                // The day/month/year pattern with single-letter fields also
                                // accepts the zero-padded dd/MM/yyyy text that updateParams
                                // writes.
                                k = DateTime.ParseExact(v2, @"d\/M\/yyyy", ci);

                                this.dateTimeInputStart.Value = k;

                                i++;
                            }

                        }
                        subarg = myApp.getSubArgument(mei.condSEI, i, n);
                        if (subarg.Length > 3)
                        {
                            v = subarg.Substring(0, 3);
                            if (v == "ed:")
                            {
                                v2 = subarg.Substring(3);
                                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                                k = DateTime.ParseExact(v2, @"d\/M\/yyyy", ci);

                                this.dateTimeInputEnd.Value = k;

                                i++;
                            }

                        }

                        subarg = myApp.getSubArgument(mei.condSEI, i, n);
                        if (subarg.Length > 3)
                        {
                            v = subarg.Substring(0, 3);
                            if (v == "jj:")
                            {
                                v2 = subarg.Substring(3);
                                int d = 0;
                                // An unparsable mask leaves d at 0, so every weekday box ends up
                                // unchecked instead of the load failing.
                                try
                                {
                                    d = Int32.Parse(v2);
                                }
                                catch { }

                                // cs1 to cs6 map to bit positions 1 to 6 and cs7 to position 0;
                                // updateParams sets the same positions.
                                t = myApp.getBitFromValue(d, 1);
                                cs1.IsChecked = t;
                                t = myApp.getBitFromValue(d, 2);
                                cs2.IsChecked = t;
                                t = myApp.getBitFromValue(d, 3);
                                cs3.IsChecked = t;
                                t = myApp.getBitFromValue(d, 4);
                                cs4.IsChecked = t;
                                t = myApp.getBitFromValue(d, 5);
                                cs5.IsChecked = t;
                                t = myApp.getBitFromValue(d, 6);
                                cs6.IsChecked = t;
                                t = myApp.getBitFromValue(d, 0);
                                cs7.IsChecked = t;
                                i++;
                            }

                        }

                        Microsoft.Windows.Controls.SelectedDatesCollection sdc;
                        sdc = myCalendar.SelectedDates;

                        DateTime prev = DateTime.Now;
                        DateTime prev2 = DateTime.Now;

                        // The remaining entries are calendar dates. A plain date selects that day
                        // and becomes prev; an entry starting with '-' closes a range begun at
                        // prev.
                        for (int n2 = i; n2 < n; n2++)
                        {
                            string subarg2 = myApp.getSubArgument(mei.condSEI, n2, n);
                            if (subarg2 != "")
                            {
                                if (subarg2[0] == '-')
                                {
                                    subarg2 = subarg2.Substring(1);
                                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                                    prev2 = DateTime.ParseExact(subarg2, @"d\/M\/yyyy", ci);


                                    // The range end is exclusive and j = 0 is skipped because prev
                                    // was already added. So a date D followed by -E selects D, D+1
                                    // and so on up to E-1, capped at 365 days after D.
                                    for (int j = 0; j < 365; j++)
                                    {
                                        DateTime toAdd = prev.AddDays(j);
                                        if (toAdd == prev2)
                                            break;
                                        if( j!=0 )
                                            sdc.Add(toAdd);
                                    }
                                }

                                else
                                {
                                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
                                    prev = DateTime.ParseExact(subarg2, @"d\/M\/yyyy", ci);
                                    sdc.Add(prev);
                                }
                            }
                        
                        }


                    }
                }
                // The access list is bound even when condSEI has no arguments; an exception
                // earlier in the block skips this binding.
                listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception ex)
            {
                // Loading errors are only recorded in errorC; the page still opens with whatever
                // was decoded before the failure.
                myApp.errorC = "Exception:" + ex.Message.ToString();
            }
            if (myApp.myTVTUser != null)
            {
                // When a user is logged in, a remembered tab index of 4 is replaced by the first
                // tab.
                if (selIndex == 4)
                {
                    selIndex = 0;
                }
            }
            myTabControl.SelectedIndex = selIndex;
            modeRun = 1;

        }
        public void updateParams()
        {
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("fr-FR");
            if (mei != null)
            {
                // paramSEI is emptied and faitArgument rebuilds the item's argument from the new
                // field values before the serialized comparison below.
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;

                bool v = false;
                if (audienceCheckBox.IsChecked == true)
                    v = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 2, v);
                v = false;
                if (audienceCheckBox1.IsChecked == true)
                    v = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 3, v);

                mei.faitArgument();
            }
            // Each field is appended with a leading comma in the order that Page_Loaded reads
            // them, and the first comma is stripped afterwards. For example, a start of 09:30 with
            // no other field gives ",st:570", which becomes "st:570".
            string cond = "";
            if (TimeStart.Value != null)
            {
                DateTime count = (DateTime)TimeStart.Value;
                // Only the hour and minute are kept, as minutes since midnight; the date part of
                // the time pickers is dropped.
                int n = count.Hour * 60 + count.Minute;
                cond += ",st:" + n;
            }
            if (TimeEnd.Value != null)
            {
                DateTime count;
                count = (DateTime)TimeEnd.Value;
                int n = count.Hour * 60 + count.Minute;
                cond += ",et:" + n;
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime count = (DateTime)dateTimeInputStart.Value;
                string date = count.ToString("dd/MM/yyyy", ci);
                cond += ",sd:" + date;
            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime count;
                count = (DateTime)dateTimeInputEnd.Value;
                string date = count.ToString("dd/MM/yyyy", ci);
                cond += ",ed:" + date;
            }
            // The weekday mask is written only when at least one box is checked, so an all-clear
            // mask leaves no jj field.
            int dw = 0;
            if (cs1.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 1, true);
            if (cs2.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 2, true);
            if (cs3.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 3, true);
            if (cs4.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 4, true);
            if (cs5.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 5, true);
            if (cs6.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 6, true);
            if (cs7.IsChecked == true)
                dw = myApp.setValueFromBit(dw, 0, true);
            if (dw != 0)
            {
                cond += ",jj:" + dw;
            }
            Microsoft.Windows.Controls.SelectedDatesCollection sdc;
            sdc = myCalendar.SelectedDates;
            // Consecutive selected days are compressed into runs. prev holds the start of the
            // current run and u the offset to the next expected day. Selecting D, D+1, D+2 and
            // then a non-adjacent F produces ",D,-(D+3),F", where the '-' entry is the exclusive
            // end that the loader expects. Only days that follow each other in the collection's
            // order merge into a run.
            if (sdc != null)
            {
                DateTime prev = new DateTime(2000, 1, 1);
                DateTime toAdd;
                int n = sdc.Count;
                int u = 1;
                for (int i = 0; i < n; i++)
                {
                    toAdd = prev;

                    // A date equal to prev is skipped, so repeated entries are written once.
                    if (sdc[i] != toAdd)
                    {
                        toAdd = prev.AddDays(u);
                        if (sdc[i] != toAdd)
                        {
                            prev = sdc[i];
                            if (u == 1)
                            {
                                string date = prev.ToString("dd/MM/yyyy", ci);
                                cond += "," + date;
                            }
                            else
                            {
                                string date = toAdd.ToString("dd/MM/yyyy", ci);
                                cond += ",-" + date;
                                date = prev.ToString("dd/MM/yyyy", ci);
                                cond += "," + date;
                            }
                            u = 1;
                        }
                        else
                            u++;
                    }
                }
                // A run still open after the last date is closed with its exclusive end, prev plus
                // u.
                if (u != 1)
                {
                    toAdd = prev.AddDays(u);
                    string date = toAdd.ToString("dd/MM/yyyy", ci);
                    cond += ",-" + date;
                }
            }
            bool forceref = false;
            // Removes the leading comma left by the first appended field.
            if( cond!="")
                cond = cond.Substring(1);
            if (mei!=null)
            {
                // forceref records that the schedule conditions changed, so the scheduler view is
                // refreshed at the end.
                if (cond != mei.condSEI)
                {
                    mei.condSEI = null;
                    mei.condSEI = cond;
                    forceref = true;
                }
                // Change detection compares whole serialized strings, so any field change,
                // including title, description or audience bits, counts as a change.
                string str = myApp.TVT.SerializeObject(mei);
                if (str != oldMeiS)
                {
                    // If the user is not allowed to modify the item, the edits are taken back from
                    // the snapshot and not propagated, and the snapshot is not refreshed.
                    if (!myApp.autoriseMediaItems(mei, false))
                    {
                        mei.takeBackEdits(oldMei);
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }
                    // The item is flagged and registered as modified, the tree node is renamed
                    // when the title differs from the last shown caption, and the schedule entry,
                    // if any, is refreshed from the item.
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);
                    if (mei.title != this.oldTitle)
                    {
                        myApp.W1.changeNode( mei);
                    }
                    if(sei!=null )
                        myApp.updateSEFromSEItem(sei);
                    // A new snapshot is taken so that the next call only sees edits made after
                    // this one.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                    ID.TC = mei.compteur;
                    this.oldTitle = videoName.Text;
                }
            }
            // The scheduler refresh runs only when condSEI changed; the refused-edit path returns
            // earlier and skips it.
            if (forceref)
            {
                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null))
                    myApp.W1.MyScheduler.updateSchedulerElements(false);
            }

        }

        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab changes raised during loading are ignored so that they cannot replace the
            // remembered index.
            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }
        }

        private void clickUpdate(object sender, RoutedEventArgs e)
        {
            
        }

        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            // Leaves without opening the dialog when the user may not modify the item.
            if (!myApp.autoriseMediaItems(mei, true))
                return;

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = myApp.TVT.getMessage(141);
            dlg.DefaultExt = ".*";
            dlg.InitialDirectory = myApp.TVT.BraraLinDir + "\\designs\\";
            dlg.Filter = myApp.TVT.getMessage(142);
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // Only files under the designs folder are accepted; any other choice is ignored
                // without a message.
                if (dlg.FileName.StartsWith(dlg.InitialDirectory, StringComparison.CurrentCultureIgnoreCase ))
                {
                    int n = dlg.InitialDirectory.Length;
                    string filename2 = dlg.FileName.Substring(n);
                    int level = myApp.chercheMediaItemID(1, 0);
                    // The relative path is walked one folder at a time, each folder name being
                    // resolved to a level, and the walk stops at the first name that resolves to
                    // 0. For example, a\b\x.pdf with both folders known gives the level of b and
                    // the name x.pdf. If b is unknown, it gives the level of a and the name
                    // b\x.pdf.
                    while (filename2.Length > 0)
                    {
                        n = filename2.IndexOf('/');
                        if (n == -1)
                        {
                            n = filename2.IndexOf('\\');
                        }
                        if (n == -1)
                        {
                            break;
                        }
                        string repertoire = filename2.Substring(0, n);
                        int level2 = myApp.chercheMediaItemsLevel(repertoire);
                        if (level2 == 0)
                            break;
                        level = level2;
                        filename2 = filename2.Substring(n + 1);
                    }
                    if (mei!=null)
                    {
                        mei.level = level;
                        mei.name = filename2;
                        mei.title = this.m_Title.Text;
                        if (mei.title == null || mei.title == "")
                        {
                            this.videoName.Text = mei.name;
                        }
                        else
                        {
                            this.videoName.Text = mei.title;
                        }
                        this.filename = myApp.getFullName(mei.compteur, false, false);
                        this.m_filename.Text = filename;
                        // The duration is zeroed before createLowResFile and read back afterwards;
                        // the bound duration and ID then show the item's values after that call.
                        mei.duration = 0;
                        myApp.createLowResFile(mei, false, true);

                        this.duration.TC = 0;
                        this.duration.TC = mei.duration;
                        this.ID.TC = 0;
                        this.ID.TC = mei.compteur;

                        // Saves through the normal path, so the change goes through the same
                        // permission check and snapshot comparison.
                        updateParams();

                    }
                }
            }

        }

        private void clickEdit(object sender, RoutedEventArgs e)
        {
            clickEdit(0);
        }

        public void clickEdit( int numeroPage)
        {
            // Editing is refused when the user may not modify the item. It is also refused when
            // flag bit 0 is clear and right slot 8 is nonzero.
            if (!myApp.autoriseMediaItems(mei, true))
                return;
            if (myApp.myTVTUser != null)
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[8] != 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;
                    }
                }
            if (mei != null)
            {
                // An existing edit window is brought to the front in its docking container before
                // openPageEdit is called for this item.
                if (myApp.wPageEditWindow != null)
                    this.myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);
                myApp.openPageEdit(1, "", true, mei.compteur, false);
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            // The explicit apply button and clickApply1 both save through updateParams.
            updateParams();
        }

        private void clickClear(object sender, RoutedEventArgs e)
        {
            // Clears the times, the date bounds and the calendar, but not the weekday boxes, so an
            // existing jj mask is kept by the save that follows.
            this.TimeStart.Value = null;
            this.TimeEnd.Value = null;
            this.dateTimeInputStart.Value = null;
            this.dateTimeInputEnd.Value = null;
            this.myCalendar.SelectedDates.Clear();
            updateParams();
        }

        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            // Only applies to a schedule entry. The only-once flag held in duration.myBool is
            // copied to the entry, its argument is rebuilt, and the scheduler is told to update
            // that entry.
            if (sei != null)
            {
                sei._uneFois = duration.myBool;
                sei.faitArgument();

                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null))
                    myApp.W1.MyScheduler.updateSEItem(sei);
            }
        }

        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current user's counter, or 0 when nobody is logged in; a
            // returned com of 0 adds nothing.
            int com2 = 0;
            if (myApp.myTVTUser != null)
            {
                com2 = myApp.myTVTUser.Compteur;
            }

            choixUsers mb = new choixUsers(com2);
            mb.Owner = Application.Current.MainWindow;
            mb.ShowDialog();
            if (mb.com != 0)
            {
                SElementRights ser = new SElementRights();
                ser._userID = mb.com;
                ser._right = 0;
                // New entries start with right 0. The list is unbound and rebound so that the
                // control shows the changed List, which raises no change notifications.
                mei._slRightL.Add(ser);
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;

            }

        }

        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights ser = listUser.SelectedItem as SElementRights;
                // Entries whose _userID is 0 are never removed by this button.
                if (ser._userID != 0)
                {
                    mei.slRightL.Remove(ser);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }
        }

        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            // The control is left unbound after the list is replaced, so it shows an empty list.
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();

        }

        private void clickPreview(object sender, RoutedEventArgs e)
        {
            // Same gate as clickEdit, but on right slot 5.
            if (myApp.myTVTUser != null)
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[5] != 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;
                    }
                }

            int ecran2 = 0;

            string filemp2 = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";

            if (mei != null)
            {
                // A one-element, one-hour schedule containing only this item is built at
                // ScheduleSettings.startHour on a fixed day. It is converted and saved to
                // previewQuaviZo.xml, which the player is given below.
                Schedule ps = new Schedule();
                SElement sE = new SElement();
                sE._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                sE._EndTime = sE._StartTime.AddHours(1);
                SEItem seI = new SEItem();
                seI.MediaItemID = mei.compteur;
                sE.seil.Add(seI);
                ps.sel.Add(sE);
                myApp.faitListHB(ps, 0, true);
                if((ps!=null) && ( ps.hB!=null))
                {
                    List<TVTSInfoFile> ltvs = new List<TVTSInfoFile>();
                    BraraLinSchedule tv3 = myApp.converti(ps.hB, 1, sE._StartTime, ref ltvs, 0);
                    tv3.save(filemp2);
                }
     

                System.Diagnostics.ProcessStartInfo procStartInfo =
                     new System.Diagnostics.ProcessStartInfo("player.exe");

                // The arguments are space-separated, so spaces inside both paths are replaced with
                // '¤', keeping each path as a single argument.
                filemp2 = filemp2.Replace(' ', '¤');
                string opp = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                opp = opp.Replace(' ', '¤');
                procStartInfo.Arguments = "50 " + ecran2.ToString() + " 0 " + filemp2 + " " + opp;

                procStartInfo.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";

                System.Diagnostics.Process proc = null;
                procStartInfo.UseShellExecute = true;
                // The player is started with the arguments "50 0 0 <schedule file> <options file>"
                // and not waited on; its process handle is released straight away.
                proc = System.Diagnostics.Process.Start(procStartInfo);

                proc.Close();
                proc.Dispose();
                proc = null;
            }
        }

        private void clicksync(object sender, RoutedEventArgs e)
        {
            // Selects this item in the main window's tree, when there is one, and then switches
            // the main tab control to tabProperties2.
            if (mei != null)
                myApp.W1.myLoadOnDemand1.myselectItem(mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;

        }
        private void clickApply1(object sender, MouseEventArgs e)
        {
            updateParams();
        }

        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            if( mei!=null)
            {
                // The duration is remembered so that the bound timecodes are refreshed only when
                // the dialog changed it.
                int d2 = mei.duration;
                PropertiesSEILPDFProp rpv = new PropertiesSEILPDFProp(mei, mei._customProp);
                rpv.Owner = Application.Current.MainWindow;
                rpv.ShowDialog();
                // A nonzero com means the dialog was confirmed; its result text replaces the
                // item's custom properties.
                if (rpv.com != 0)
                {
                    if (mei.duration != d2)
                    {
                        updateDuree();
                    }
                   
                    mei._customProp = rpv.res;
                    string fullPath = myApp.getFullName(mei.compteur, true, false);
                    string directoryName = System.IO.Path.GetDirectoryName(fullPath);
                    string filename = "";
                    // The settings are written as <name>_pdfprop.txt in a temp folder beside the
                    // file, or in a relative temp folder when the full name has no directory.
                    if (directoryName == "")
                        filename = "temp\\" + System.IO.Path.GetFileNameWithoutExtension(fullPath) + "_pdfprop.txt";
                    else
                        filename = directoryName + "\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(fullPath) + "_pdfprop.txt";
                    myApp.saveFile(filename, 1, rpv.res, 0);
                    filename = directoryName + "\\temp\\" + System.IO.Path.GetFileName(fullPath);
                    // Images already generated for this file are removed, first through
                    // deleteFileW with the *.png pattern and then in the local private temp folder
                    // below.
                    myApp.deleteFileW(filename, 1, "*.png");
                    string fullPath_local = myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp\\" + System.IO.Path.GetFileNameWithoutExtension(fullPath);

                    // Local images are numbered from 001 to 199, for example doc001.png and
                    // doc002.png. Deletion stops at the first missing number, and a file that
                    // cannot be deleted is skipped silently.
                    for (int i = 1; i < 200; i++)
                    {
                        filename = (fullPath_local + string.Format("{0:D3}.png", i));
                        myApp.TVT.AjouteDebug("efface:" + filename);
                        if (System.IO.File.Exists(filename))
                        {
                            try
                            {
                                System.IO.File.Delete(filename);
                            }
                            catch
                            {
                            }
                        }
                        else
                            break;
                    }
                    // Saves the item so that a changed duration or other edits go through the
                    // usual change detection.
                    updateParams();
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                string fileToOpen;

                // In server mode 1, the file is opened from a local copy under the user's videos
                // folder. When regardeSiDoitChargerMedia returns false, a transfer into that path
                // is queued and nothing is opened on this click.
                if (myApp.TVT.modeServer == 1)
                {

                    fileToOpen = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(mei.compteur, true, false);
                    bool dataStreaming = myApp.regardeSiDoitChargerMedia(mei.compteur);
                    if (!dataStreaming)
                    {
                        transferClass tr = new transferClass();
                        tr._sourceFilename = myApp.getFullName(mei.compteur, true, false);
                        tr._destFilename = fileToOpen;
                        tr._mode = 0;
                        tr._afaire = 4;
                        tr._status = 0;
                        tr._typeSource = 1; 

                        List<transferClass> ltr = new List<transferClass>();
                        ltr.Add(tr);
                        myApp.openTransferWindow(ltr);
                        return;
                    }
                }
                else
                {
                    fileToOpen = myApp.getFullName(mei.compteur, false, false);
                }

                // A missing file only produces a message box; otherwise the file is opened by the
                // shell with its associated program.
                if (!System.IO.File.Exists(fileToOpen))
                {
                    MessageBox.Show("File doesn't exist! " + fileToOpen);
                }
                else
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fileToOpen) { UseShellExecute = true });
            }
        }

    }
}
