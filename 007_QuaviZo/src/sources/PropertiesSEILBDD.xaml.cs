/*
 * Edits one media item's properties and its schedule condition string, then saves them.
 * Page_Loaded picks the target from myApp.wTVTProperties.objectEcranParam: either an SEItem, whose
 * MediaItemID looks up the item in myApp.mil, or a MediaItems directly. It keeps a serialized
 * snapshot and a rebuilt copy, then fills the controls, parsing condSEI into time pickers, date
 * pickers, weekday checkboxes and calendar dates. updateParams does the reverse: it writes the
 * controls back, rebuilds condSEI, and compares the result with the snapshot. Only when something
 * differs does it check permission, then either commit or roll back. The static selIndex keeps the
 * chosen tab across page instances, and modeRun controls when that index may be recorded.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviZo.sources;
using Microsoft.Win32;
using Newtonsoft.Json;
using DevExpress.Xpf.Core;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.IO.Compression;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using Google.Apis.Services;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using System.Security.AccessControl;

namespace QuaviZo.sources
{
    /// <summary>
    /// Interaction logic for PropertiesSEILBDD.xaml
    /// </summary>
    public partial class PropertiesSEILBDD : CustomPage
    {
        /// <summary>
        /// modeRun is 0 until Page_Loaded finishes, so tab changes raised while the page is being
        /// built are not recorded. The four timecode objects are created before DataContext is set
        /// to the page, so the bindings in the XAML find non-null objects. For a logged-in user
        /// with a nonzero value at any of the listed rights indexes, three tabs are hidden.
        /// Logged-in users who are not masterAdmin lose both sync buttons. With no user (myTVTUser
        /// null), nothing is hidden.
        /// </summary>
        public PropertiesSEILBDD()
        {
            modeRun = 0;
            InitializeComponent();
            myApp = Application.Current as App;
            duration = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new newThumb();
            this.DataContext = this;
            if (myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[40] != 0 || myApp.myTVTUser.R.rights[42] != 0
                || myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                tabProperties2.Visibility = Visibility.Collapsed;
                tabProperties4.Visibility = Visibility.Collapsed;
                tabProperties5.Visibility = Visibility.Collapsed;
            }
            if (myApp.myTVTUser != null && !myApp.masterAdmin)
            {
                syncButton.Visibility = Visibility.Collapsed;
                syncButton1.Visibility = Visibility.Collapsed;
            }
        }

        [DllImport("BraraLinDLL1.dll", CallingConvention = CallingConvention.Cdecl, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern System.IntPtr chercheHandle(String source);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(
            IntPtr hWnd,      // handle to destination window
            int wMsg,         // message
            IntPtr wParam,  // first message parameter
            IntPtr lParam   // second message parameter
        );
        public timecode duration { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }
        public newThumb ID { get; set; }
        private App myApp;

        /// <summary>
        /// Set to 1 at the end of Page_Loaded. Before that, mySelectionChanged ignores tab changes,
        /// including the initial selection set during InitializeComponent, which would otherwise
        /// overwrite the remembered selIndex.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// Static, so the last tab chosen on any instance of this page is restored on the next
        /// load.
        /// </summary>
        private static int selIndex = 0;
        public SEItem sei = null;
        public MediaItems mei = null;
        /// <summary>
        /// oldMei is a copy rebuilt from the serialized snapshot oldMeiS. updateParams compares
        /// against oldMeiS to detect edits and passes oldMei to takeBackEdits when permission is
        /// refused.
        /// </summary>
        public MediaItems oldMei = null;
        public string oldMeiS = "";
        /// <summary>
        /// Holds the title text displayed when the snapshot was taken. updateParams calls
        /// changeNode only when mei.title differs from it.
        /// </summary>
        public string oldTitle = "";
        public string filename = null;
        public VignetteEmissionListe vl = new VignetteEmissionListe();

        /// <summary>
        /// With a scheduled item, the start time and duration come from sei and the end time is
        /// their sum. For example, a start of 100 and a duration of 50 give an end of 150. Without
        /// sei, only the duration is taken from mei, and the start and end times keep their current
        /// values.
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
                duration.TC = mei.duration;
            }

        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, EventArgs.Empty);
            // Page_Loaded can run again on the same page, so the fields from the previous target
            // are reset before the new one is read.
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            // The properties target is either a schedule entry (SEItem) or a media item. For an
            // entry, the media item is looked up through its MediaItemID.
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
                // The snapshot is taken before any control is filled. Later edits are therefore
                // measured against the stored state of the item, not against the state of the
                // screen.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                ID.TC = mei.compteur;
            }
            // All display values and condition controls are cleared first. Parts that are missing
            // from condSEI, or never reached because an exception occurs, then show as empty
            // instead of keeping the previous item's values.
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
                duration.myBool = sei._uneFois;
            }
            else if (mei != null)
            {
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
            try
            {
                if (mei != null)
                {
                    myApp.openIDParameters(1, 1, mei.compteur, 10);
                    // An empty or null title falls back to the item name for the header text.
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
                    // The raw ID line is shown only when no user is logged in. For example,
                    // compteur 12 and masterLevel 3 give "ID=12;3".
                    if (myApp.myTVTUser == null)
                    {
                        myID.Text = "ID=" + mei.compteur.ToString() + ";" + mei.masterLevel.ToString();
                    }
                    m_Title.Text = mei.title;
                    Description.Text = mei.description;
                    m_filename.Text = filename;


                    // Bits 2 and 3 of var4 drive the two audience checkboxes. updateParams writes
                    // them back at the same positions through setValueFromBit.
                    bool chk = myApp.getBitFromValue(mei.var4, 2);
                    if (chk)
                        audienceCheckBox.IsChecked = true;
                    else
                        audienceCheckBox.IsChecked = false;
                    chk = myApp.getBitFromValue(mei.var4, 3);
                    if (chk)
                        audienceCheckBox1.IsChecked = true;
                    else
                        audienceCheckBox1.IsChecked = false;

                    // SEI
                    int numberPart = myApp.getNumberOfArgument(mei.condSEI);
                    // condSEI holds the parts written by updateParams in a fixed order: st, et,
                    // sd, ed, jj, then calendar dates. compteurPart advances only when the
                    // expected prefix matches, so an absent part is skipped and the next check
                    // reads the same index. For example, with "st:480,jj:2", st matches at index
                    // 0; et, sd and ed all read "jj:2" and fail; jj matches; compteurPart then
                    // reaches 2, which equals numberPart, so no dates are read.
                    if (numberPart > 0)
                    {
                        DateTime d;
                        int compteurPart = 0;
                        string c, s;
                        string subs = myApp.getSubArgument(mei.condSEI, compteurPart, numberPart);
                        // The length check requires at least one character after the
                        // three-character prefix.
                        if (subs.Length > 3)
                        {
                            c = subs.Substring(0, 3);
                            if (c == "st:")
                            {
                                s = subs.Substring(3);
                                // The value is minutes since midnight. For example, 480 gives 8:00
                                // and 870 gives 14:30. A value of 1440 or more, or text that is
                                // not a number, throws. The outer catch then stops all later
                                // parsing.
                                int t = int.Parse(s);
                                // Today's date only carries the time. updateParams keeps just the
                                // hours and minutes.
                                d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, t / 60, t % 60, 0);
                                TimeStart.Value = d;
                                compteurPart++;
                            }
                        }
                        subs = myApp.getSubArgument(mei.condSEI, compteurPart, numberPart);
                        if (subs.Length > 3)
                        {
                            c = subs.Substring(0, 3);
                            if (c == "et:")
                            {
                                s = subs.Substring(3);
                                int t = int.Parse(s);
                                d = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, t / 60, t % 60, 0);
                                TimeEnd.Value = d;
                                compteurPart++;
                            }
                        }
                        subs = myApp.getSubArgument(mei.condSEI, compteurPart, numberPart);
                        if (subs.Length > 3)
                        {
                            c = subs.Substring(0, 3);
                            if (c == "sd:")
                            {
                                s = subs.Substring(3);
                                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                // The escaped slashes are literal, so this pattern matches the
                                // same text as "d/M/yyyy" used below. Single d and M accept one-
                                // or two-digit values, which covers the dd/MM/yyyy text written by
                                // updateParams.
                                d = DateTime.ParseExact(s, @"d\/M\/yyyy", provider);
                                dateTimeInputStart.Value = d;
                                compteurPart++;
                            }
                        }
                        subs = myApp.getSubArgument(mei.condSEI, compteurPart, numberPart);
                        if (subs.Length > 3)
                        {
                            c = subs.Substring(0, 3);
                            if (c == "ed:")
                            {
                                s = subs.Substring(3);
                                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("fr-FR");
                                d = DateTime.ParseExact(s, "d/M/yyyy", provider);

                                dateTimeInputEnd.Value = d;
                                compteurPart++;
                            }
                        }
                        subs = myApp.getSubArgument(mei.condSEI, compteurPart, numberPart);
                        if (subs.Length > 3)
                        {
                            c = subs.Substring(0, 3);
                            if (c == "jj:")
                            {
                                s = subs.Substring(3);
                                // If the weekday mask does not parse, v stays 0 and all seven day
                                // boxes are cleared.
                                int v = 0;
                                try
                                {
                                    v = int.Parse(s);
                                }
                                catch { };
                                // cs1 to cs6 read bits 1 to 6 and cs7 reads bit 0, mirroring the
                                // bits that updateParams sets.
                                bool b = myApp.getBitFromValue(v, 1);
                                cs1.IsChecked = b;
                                b = myApp.getBitFromValue(v, 2);
                                cs2.IsChecked = b;
                                b = myApp.getBitFromValue(v, 3);
                                cs3.IsChecked = b;
                                b = myApp.getBitFromValue(v, 4);
                                cs4.IsChecked = b;
                                b = myApp.getBitFromValue(v, 5);
                                cs5.IsChecked = b;
                                b = myApp.getBitFromValue(v, 6);
                                cs6.IsChecked = b;
                                b = myApp.getBitFromValue(v, 0);
                                cs7.IsChecked = b;
                                compteurPart++;
                            }
                        }

                        // Each remaining part is a date. A plain date selects that day and becomes
                        // d6, the start of a run. A date with a leading '-' is the exclusive end
                        // of that run: the days after d6 are added until the dash date is reached.
                        // For example, "D,-(D+3)" selects D, D+1 and D+2. Index 0 is skipped
                        // because d6 was already added. The loop stops after 364 extra days even
                        // if the end date is never reached.
                        Microsoft.Windows.Controls.SelectedDatesCollection selDates = myCalendar.SelectedDates;
                        DateTime d6 = DateTime.Now;
                        DateTime d7 = DateTime.Now;
                        for (int count5 = compteurPart; count5 < numberPart; count5++)
                        {
                            s = myApp.getSubArgument(mei.condSEI, count5, numberPart);
                            if (s != "")
                            {
                                if (s[0] == '-')
                                {
                                    s = s.Substring(1);
                                    System.Globalization.CultureInfo provider2 = new System.Globalization.CultureInfo("fr-FR");
                                    d7 = DateTime.ParseExact(s, "d/M/yyyy", provider2);
                                    for (int count6 = 0; count6 < 365; count6++)
                                    {
                                        DateTime d8 = d6.AddDays(count6);
                                        if (d8 == d7)
                                            break;
                                        if (count6!=0)
                                            selDates.Add(d8);
                                    }
                                }
                                else
                                {
                                    System.Globalization.CultureInfo provider2 = new System.Globalization.CultureInfo("fr-FR");
                                    d6 = DateTime.ParseExact(s, "d/M/yyyy", provider2);
                                    selDates.Add(d6);
                                }

                            }
                        }
                    }
                }
                listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception ederr)
            {
                // Any parse or lookup exception stops the filling at that point. The message is
                // only stored in myApp.errorC, and the later controls keep their cleared values.
                myApp.errorC = "Exception:" + ederr.Message.ToString();
            }
            // For logged-in users, a remembered tab index of 4 is reset to the first tab instead
            // of being restored.
            if (myApp.myTVTUser != null && selIndex == 4)
            {
                selIndex = 0;
            }
            myTabControl.SelectedIndex = selIndex;
            modeRun = 1;
        }

        /// <summary>
        /// Rebuilds condSEI from the controls and saves the item only if its serialized form
        /// differs from the snapshot. Unchanged items skip both the permission check and the save.
        /// Applying twice in a row saves at most once, because the snapshot is refreshed after each
        /// save.
        /// </summary>
        public void updateParams()
        {
            System.Globalization.CultureInfo myCI = new System.Globalization.CultureInfo("fr-FR");
            string paramsCommande;
            int paramsJours;
            Microsoft.Windows.Controls.SelectedDatesCollection sdc;
            bool hasChanged;
            if (mei != null)
            {
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;
                bool chk = false;
                if (audienceCheckBox.IsChecked.GetValueOrDefault())
                    chk = true;
                // Writes the audience checkboxes back into bits 2 and 3 of var4, the same bits
                // Page_Loaded reads.
                mei.var4 = myApp.setValueFromBit(mei.var4, 2, chk);
                chk = false;
                if (audienceCheckBox1.IsChecked.GetValueOrDefault())
                    chk = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 3, chk);
                mei.faitArgument();
            }

            // Each part is appended with a leading comma, and the first comma is stripped before
            // comparing. For example, 08:00 to 14:30 with no dates becomes "st:480,et:870".
            paramsCommande = "";
            if (TimeStart.Value != null)
            {
                DateTime d = (DateTime)TimeStart.Value;
                // Stored as minutes since midnight, so 14:30 becomes 870.
                int tmp = d.Hour * 60 + d.Minute;
                paramsCommande = paramsCommande + ",st:" + tmp.ToString();
            }
            if (TimeEnd.Value != null)
            {
                DateTime d = (DateTime)TimeEnd.Value;
                int tmp = d.Hour * 60 + d.Minute;
                paramsCommande = paramsCommande + ",et:" + tmp.ToString();
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime d = (DateTime)dateTimeInputStart.Value;
                // Dates are written as dd/MM/yyyy under fr-FR, which the d/M/yyyy patterns in
                // Page_Loaded read back.
                string s = d.ToString("dd/MM/yyyy", myCI);
                paramsCommande = paramsCommande + ",sd:" + s;

            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime d = (DateTime)dateTimeInputEnd.Value;
                string s = d.ToString("dd/MM/yyyy", myCI);
                paramsCommande = paramsCommande + ",ed:" + s;

            }
            // This builds the weekday mask. When no box is checked, the jj part is left out
            // entirely, and Page_Loaded then leaves all boxes cleared.
            paramsJours = 0;
            if (cs1.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 1, true);
            if (cs2.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 2, true);
            if (cs3.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 3, true);
            if (cs4.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 4, true);
            if (cs5.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 5, true);
            if (cs6.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 6, true);
            if (cs7.IsChecked.GetValueOrDefault())
                paramsJours = myApp.setValueFromBit(paramsJours, 0, true);
            if (paramsJours != 0)
            {
                paramsCommande = paramsCommande + ",jj:" + paramsJours.ToString();
            }
            // Consecutive selected days, in the order SelectedDates returns them, are compressed
            // into runs. The first day of a run is written plainly; if the run is longer than one
            // day, "-" plus the day after its end follows. For D, D+1 and D+2: D starts a run and
            // writes ",D"; D+1 and D+2 match lastDate plus nbDays, so nbDays grows to 3; the
            // closing step writes ",-(D+3)".
            sdc = myCalendar.SelectedDates;
            if (sdc != null)
            {
                // lastDate starts at a sentinel so the first selected day never matches it, or its
                // successor, and always starts a run.
                DateTime lastDate = new DateTime(2000, 1, 1);
                DateTime nextDate;
                int count = sdc.Count;
                int nbDays = 1;
                for (int l = 0; l < count; l++)
                {
                    nextDate = lastDate;
                    // A day equal to the current run start is skipped, so a repeat of that day
                    // writes nothing.
                    if (sdc[l] != nextDate)
                    {
                        // nextDate is computed from the previous run before lastDate moves. It is
                        // therefore the exclusive end written for that run when a gap starts a new
                        // one.
                        nextDate = lastDate.AddDays(nbDays);
                        if (sdc[l] != nextDate)
                        {
                            lastDate = sdc[l];
                            if (nbDays != 1)
                            {
                                string s = nextDate.ToString("dd/MM/yyyy", myCI);
                                paramsCommande = paramsCommande + ",-" + s;
                                s = lastDate.ToString("dd/MM/yyyy", myCI);
                                paramsCommande = paramsCommande + "," + s;
                            }
                            else
                            {
                                string s = lastDate.ToString("dd/MM/yyyy", myCI);
                                paramsCommande = paramsCommande + "," + s;
                            }
                            nbDays = 1;
                        }
                        else
                        {
                            nbDays++;
                        }
                    }
                }
                // Closes the last run, which the loop never closes because no gap follows it.
                if (nbDays != 1)
                {
                    nextDate = lastDate.AddDays(nbDays);
                    string s = nextDate.ToString("dd/MM/yyyy", myCI);
                    paramsCommande = paramsCommande + ",-" + s;
                }
            }
            hasChanged = false;
            if (paramsCommande != "") paramsCommande = paramsCommande.Substring(1);
            if (mei != null)
            {
                // hasChanged tracks only condSEI. Edits to the title or bits alone save the item
                // but do not refresh the scheduler at the end.
                if (paramsCommande != mei.condSEI)
                {
                    mei.condSEI = null;
                    mei.condSEI = paramsCommande;
                    hasChanged = true;
                }
                string condS = myApp.TVT.SerializeObject(mei);
                if (condS != oldMeiS)
                {
                    // If the edit is refused, the fields already overwritten on mei are restored
                    // from oldMei. The return skips the save and the scheduler refresh, even when
                    // condSEI changed.
                    if (!myApp.autoriseMediaItems(mei, false))
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        if (oldMei != null)
                        {
                            mei.takeBackEdits(oldMei);
                        }
                        return;
                    }
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei,true,false);
                    if (mei.title != oldTitle)
                    {
                        myApp.W1.changeNode(mei);
                    }
                    // For a scheduled entry, the owning schedule element is also updated from the
                    // SEItem.
                    if (sei != null)
                        myApp.updateSEFromSEItem(sei);
                    // The snapshot and its rebuilt copy are refreshed, so the next comparison and
                    // any later rollback use the state just saved.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                    ID.TC = mei.compteur;
                    oldTitle = videoName.Text;

                }
            }
            if (hasChanged)
            {
                if (myApp.W1 != null && myApp.W1.MyScheduler != null)
                    myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
        }

        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun == 1)
            {
                // The tab index is recorded only after loading has finished (modeRun 1), so
                // restoring the index in Page_Loaded does not count as a user choice.
                selIndex = myTabControl.SelectedIndex;
            }
        }

        private void clickUpdate(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The chosen file must lie under the designs folder; any other file is ignored without a
        /// message. Each folder in the relative path is looked up with chercheMediaItemsLevel. A
        /// nonzero result becomes the level, and 0 stops the walk, leaving the rest of the path as
        /// the name. For example, "news\sport\clip.mp4" with both folders known gives name
        /// "clip.mp4". If "sport" is unknown, the name is "sport\clip.mp4" at the level of "news".
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (!myApp.autoriseMediaItems(mei,true ))
                return;
            var dialog = new OpenFileDialog();
            dialog.Title = myApp.TVT.getMessage(141);
            dialog.DefaultExt = ".*";
            dialog.InitialDirectory = myApp.TVT.BraraLinDir + "\\designs\\";
            dialog.Filter = myApp.TVT.getMessage(142);
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                if (dialog.FileName.StartsWith(dialog.InitialDirectory, StringComparison.CurrentCultureIgnoreCase))
                {
                    int pos = dialog.InitialDirectory.Length;
                    string name = dialog.FileName.Substring(pos);
                    int level = myApp.chercheMediaItemID(1, 0);
                    // The walk splits on '/' when present, otherwise on '\'. It ends at the last
                    // segment, which contains no separator.
                    while (name.Length > 0)
                    {
                        pos = name.IndexOf('/');
                        if (pos == -1)
                        {
                            pos = name.IndexOf('\\');
                        }
                        if (pos == -1)
                            break;
                        string s2 = name.Substring(0, pos);
                        int l = myApp.chercheMediaItemsLevel(s2);
                        if (l == 0)
                            break;
                        else
                            level = l;
                        name = name.Substring(pos + 1);
                    }
                    if (mei != null)
                    {
                       
                        mei.level = level;
                        mei.name = name;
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

                        // The duration is zeroed and then read back from mei after
                        // createLowResFile, so the display shows whatever value that call leaves.
                        mei.duration = 0;


                        myApp.createLowResFile(mei, false, true);
                        duration.TC = 0;
                        duration.TC = mei.duration;
                        ID.TC = 0;
                        ID.TC = mei.compteur;
                        // Because the name and level changed, the serialized form differs from the
                        // snapshot, so updateParams runs the permission check and saves.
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
        /// For logged-in users without bit 0 of flag set, a nonzero rights[8] blocks editing and
        /// shows message 490. An editor panel that is already open is activated in the dock before
        /// openPageEdit is called with the item's compteur.
        /// </summary>
        public void clickEdit(int numeroPage)
        {
            if (!myApp.autoriseMediaItems(mei, true))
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
                if (myApp.wPageEditWindow != null)
                    myApp.W1.DemoDockContainer.DockController.Activate(myApp.wPageEditWindow);
                myApp.openPageEdit(1, "", true, mei.compteur, false);
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Clears the times, date range and calendar, then saves at once. The weekday boxes are
        /// left unchanged, so a jj part survives.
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
        /// Copies duration.myBool, which Page_Loaded set from sei._uneFois, back to the entry. It
        /// then rebuilds the entry's argument and refreshes that entry in the scheduler, bypassing
        /// updateParams and its permission check.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (sei != null)
            {
                sei._uneFois = duration.myBool;
                sei.faitArgument();
                if (myApp.W1 != null && myApp.W1.MyScheduler != null)
                    myApp.W1.MyScheduler.updateSEItem(sei);
            }
        }


        /// <summary>
        /// The current user's Compteur, or 0 with no user, is passed to the picker. A nonzero com
        /// is the chosen user, who is added with right 0. The entry is added through _slRightL, and
        /// the list is then rebound to slRightL. Setting ItemsSource to null first forces the
        /// ListBox to reread the list. The change is stored only when updateParams later finds the
        /// serialized item changed.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
              int n=0;
              if (myApp.myTVTUser != null)
                n = myApp.myTVTUser.Compteur;
            choixUsers c = new choixUsers(n);
            c.Owner = Application.Current.MainWindow;
            c.ShowDialog();

            if (c.com != 0)
            {
                SElementRights sr = new SElementRights();
                sr._userID = c.com;
                sr._right = 0;
                mei._slRightL.Add(sr);
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }
        }
        /// <summary>
        /// Entries with _userID 0 cannot be removed. After a removal, the list is rebound so the
        /// ListBox shows the change.
        /// </summary>
        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights sr = listUser.SelectedItem as SElementRights;
                if (sr._userID != 0)
                {
                    mei.slRightL.Remove(sr);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;

                }
            }
        }
        /// <summary>
        /// Unbinds the list and replaces it with a new empty one. It is not rebound here, so the
        /// ListBox stays empty until the next load.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();
        }

        /// <summary>
        /// For logged-in users without bit 0 of flag set, a nonzero rights[5] blocks the preview.
        /// Otherwise a one-entry schedule is built: one hour starting at
        /// ScheduleSettings.startHour, holding just this item. It is converted and saved as
        /// previewQuaviZo.xml, and player.exe is started on that file. If no hB list is produced,
        /// the save is skipped, but the player is still launched on whatever file already exists.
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

            int offset = 0;
            string filename = myApp.TVT.BraraLinDir + "\\schedules\\previewQuaviZo.xml";
            if (mei != null)
            {
                Schedule schedule = new Schedule();
                SElement SE = new SElement();
                SE._StartTime = new DateTime(1900, 1, 1, ScheduleSettings.startHour, 0, 0);
                    SE._EndTime = SE._StartTime.AddHours(1);
                    SEItem SEI = new SEItem();
                SEI.MediaItemID = mei.compteur;
                SE.seil.Add(SEI);
                schedule.sel.Add(SE);
                myApp.faitListHB(schedule, 0, true);
                if (schedule != null && schedule.hB != null)
                {
                    List<TVTSInfoFile> aSave = new List<TVTSInfoFile>();
                    BraraLinSchedule tvs = myApp.converti(schedule.hB, 1, SE._StartTime, ref aSave, 0);
                    
                    tvs.save(filename);
                }
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "player.exe";
                // Spaces in both paths become '¤', so the argument string splits into exactly five
                // space-separated words: "50", the offset, "0", the schedule file and the options
                // file.
                filename = filename.Replace(' ', '¤');
                string paramFile = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                paramFile = paramFile.Replace(' ', '¤');
                startInfo.Arguments = "50 " + offset.ToString() + " 0 " + filename + " " + paramFile;
                startInfo.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";
                Process p = null;
                startInfo.UseShellExecute = true;
                p = Process.Start(startInfo);
                // Close and Dispose release only this process object; the started player keeps
                // running.
                p.Close();
                p.Dispose();
                p = null;
            }
            
        }

        /// <summary>
        /// Selects the item in the W1 load-on-demand view, opens the BDD window, and switches the
        /// main tab control to tabProperties8.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null)
                myApp.W1.myLoadOnDemand4.myselectItem(mei);
            myApp.openBDDWindow(true, false);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties8;
        }

        /// <summary>
        /// Same as Apply, but bound to a mouse event.
        /// </summary>
        private void clickApply1(object sender, MouseEventArgs e)
        {
            updateParams();
        }

        /// <summary>
        /// Opens the BDD window and, if it now exists, loads the form for this item's compteur.
        /// </summary>
        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                myApp.openBDDWindow(true,true);
                if (myApp.wBDDWindow != null)
                {
                    myApp.wBDDWindow.loadXMLFormID(mei.compteur);
                }
            }
        }
    }
}
