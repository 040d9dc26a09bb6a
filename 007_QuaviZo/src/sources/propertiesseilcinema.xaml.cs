/*
 * Edits the properties of one media item, optionally reached through a schedule item, and writes
 * the edits back to the application. Page_Loaded resolves the item from
 * myApp.wTVTProperties.objectEcranParam, keeps a serialized snapshot in oldMei, and decodes the
 * item's condSEI string into the time pickers, date inputs, weekday boxes and calendar.
 * updateParams does the reverse: it rebuilds condSEI from the controls, compares the item with the
 * snapshot, asks for authorisation, saves, and refreshes the tree and scheduler. The tab index is
 * shared across instances, and modeRun keeps it from being recorded until loading is done.
 * demarrePPT looks for a slide viewer and opens the item's file with it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Windows.Controls;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Interop;
using System.Globalization;
using CheckBox = System.Windows.Controls.CheckBox;
using SelectedDatesCollection = Microsoft.Windows.Controls.SelectedDatesCollection;


namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour PropertiesSEILCinema.xaml
    /// </summary>
    public partial class PropertiesSEILCinema : CustomPage
    {
        private App myApp;

        /// <summary>
        /// Win32 call that converts a path to its short form. demarrePPT uses it so the file can be
        /// passed as a one-piece command-line argument even when the long path contains spaces.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
           [MarshalAs(UnmanagedType.LPTStr)]
         string path,
           [MarshalAs(UnmanagedType.LPTStr)]
         StringBuilder shortPath,
           int shortPathLength);

        [DllImport("BraraLinDLL1.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr chercheHandle(string source);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);


        /// <summary>
        /// Timecode objects that the XAML binds to through DataContext = this. duration holds the
        /// schedule item's duration and its one-time flag in myBool. duration1 and duration3 carry
        /// the media item's two republish flags. duration2 is only reset on load.
        /// </summary>
        public timecode duration
        {
            get;
            set;
        }
        public timecode duration1
        {
            get;
            set;
        }
        public timecode duration2
        {
            get;
            set;
        }
        public timecode duration3
        {
            get;
            set;
        }
        public timecode startTime
        {
            get;
            set;
        }
        public timecode endTime
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the media item's compteur. It is reset to 0 on load and refreshed after each save.
        /// </summary>
        public timecode ID
        {
            get;
            set;
        }

        /// <summary>
        /// 0 until Page_Loaded finishes, then 1. mySelectionChanged records the tab index only when
        /// this is 1.
        /// </summary>
        public int modeRun = 0;
        public SEItem sei;
        public MediaItems mei;
        /// <summary>
        /// Serialized text of mei and the object rebuilt from it. updateParams compares mei against
        /// this snapshot and restores from it when authorisation is refused.
        /// </summary>
        public string oldMeiS = "";
        public MediaItems oldMei = null;
        /// <summary>
        /// Title shown when the page loaded (title, or name when the title is empty). updateParams
        /// calls changeNode only when mei.title differs from it.
        /// </summary>
        public string oldTitle = "";
        /// <summary>
        /// Path from getFullName(compteur, false, false). demarrePPT opens this file unless the
        /// server mode makes it fetch a local copy.
        /// </summary>
        public string filename = null;
        /// <summary>
        /// Static, so the last selected tab is restored the next time any instance of this page
        /// loads.
        /// </summary>
        private static int selIndex;
        public VignetteEmissionListe vl = new VignetteEmissionListe();

        public PropertiesSEILCinema()
        {




            modeRun = 0;

            InitializeComponent();
            myApp = Application.Current as App;

            duration = new timecode();
            duration1 = new timecode();
            duration2 = new timecode();
            duration3 = new timecode();

            startTime = new timecode();
            endTime = new timecode();
            ID = new timecode();

            // Binding the page to itself lets the XAML reach the timecode properties above.
            this.DataContext = this;
            // A logged-in user who has any one of rights 40, 42, 49, 50, 52 or 53 set to nonzero
            // loses three of the tabs.
            if ((myApp.myTVTUser != null) && ((myApp.myTVTUser.R.rights[40] != 0) || (myApp.myTVTUser.R.rights[42] != 0) || (myApp.myTVTUser.R.rights[49] != 0) || (myApp.myTVTUser.R.rights[50] != 0) || (myApp.myTVTUser.R.rights[52] != 0) || (myApp.myTVTUser.R.rights[53] != 0)))
            {
                tabProperties2.Visibility = Visibility.Collapsed;
                tabProperties4.Visibility = Visibility.Collapsed;
                tabProperties5.Visibility = Visibility.Collapsed;
            }
            // The two sync buttons stay visible only when no user is logged in, or when
            // masterAdmin is true.
            if ((myApp.myTVTUser != null) && (myApp.masterAdmin != true))
            {
                syncButton.Visibility = Visibility.Collapsed;
                syncButton1.Visibility = Visibility.Collapsed;
            }

        }

        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {

            // Drops the application's reference held in wPropertiesSEILPPT when the page unloads.
            myApp.wPropertiesSEILPPT = null;
        }

        /// <summary>
        /// Refreshes the bound timecodes from the schedule item when there is one, with end = start
        /// + duration. Otherwise it copies only the media item's duration, which requires mei to be
        /// set.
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
                duration.TC = mei.duration;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            myApp.getWMainPage(this, new EventArgs());

            // Everything is cleared first so nothing from a previously shown item survives if the
            // new one is missing or fails to parse.
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            // The parameter is either a schedule item, whose media item is looked up in myApp.mil
            // by MediaItemID, or a media item given directly. Any other type leaves both sei and
            // mei null.
            sei = (myApp.wTVTProperties.objectEcranParam as SEItem);
            if (sei != null)
            {
                mei = myApp.mil[sei.MediaItemID];
            }
            else
                mei = (myApp.wTVTProperties.objectEcranParam as MediaItems);

            if (mei != null)
            {
                // The snapshot is rebuilt from serialized text rather than by assigning mei, so
                // later edits to mei can be detected and undone against it.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);


                ID.TC = mei.compteur;
            }


            duration.TC = 0;
            duration.myBool = false;
            duration1.myBool = false;
            duration2.myBool = false;
            duration3.myBool = false;

            startTime.TC = 0;
            endTime.TC = 0;


            m_Title.Text = "";
            Description.Text = "";
            m_filename.Text = "";



            // Same derivation as updateDuree. For example, a start of 100 and a duration of 50
            // give an end of 150.
            if (sei != null)
            {
                startTime.TC = sei.startTime;
                duration.TC = sei.duration;

                endTime.TC = startTime.TC + duration.TC;

                duration.myBool = sei._uneFois;
            }
            else if (mei != null)
                duration.TC = mei.duration;

            // Pickers, date inputs, calendar and weekday boxes are emptied before decoding
            // condSEI, because each field is set only when its entry is present.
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
                    myApp.openIDParameters(1, 1, mei.compteur, 8);


                    // The republish flags go into the bound timecodes so the checkboxes show them;
                    // OnlyOnceClick1 and OnlyOnceClick3 copy them back.
                    duration1.myBool = mei._mustRePublish;

                    duration3.myBool = mei._mustRePublish1;

                    // When the title is null or empty, the name is shown instead, and that shown
                    // text becomes oldTitle.
                    if ((mei.title == null) || (mei.title == ""))
                        videoName.Text = mei.name;
                    else
                        videoName.Text = mei.title;
                    oldTitle = videoName.Text;

                    filename = myApp.getFullName(mei.compteur, false, false);

                    m_Title.Text = mei.title;
                    Description.Text = mei.description;
                    m_filename.Text = filename;




                    // Bit 2 of var4 drives the audience checkbox; updateParams writes the same bit
                    // back.
                    bool bb = myApp.getBitFromValue(mei.var4, 2);

                    if (bb == true)
                        audienceCheckBox.IsChecked = true;
                    else
                        audienceCheckBox.IsChecked = false;


                    // condSEI entries are read in a fixed order: st:, et:, sd:, ed:, jj:, then
                    // calendar dates. Each prefixed entry is optional, and i moves on only when
                    // the expected prefix matches. This keeps the order that updateParams writes.
                    int n = myApp.getNumberOfArgument(mei.condSEI);
                    if (n > 0)
                    {
                        DateTime dattim;
                        int i = 0;
                        string s1, s0;
                        string s = myApp.getSubArgument(mei.condSEI, i, n);


                        // st: carries minutes since midnight. For example, st:570 gives hour
                        // 570/60 = 9 and minute 570%60 = 30, so 09:30 today. An entry of 3
                        // characters or fewer, such as a bare prefix, is skipped.
                        if (s.Length > 3)
                        {
                            s1 = s.Substring(0, 3);
                            if (s1 == "st:")
                            {
                                s0 = s.Substring(3);
                                int b = Int32.Parse(s0);
                                dattim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, b / 60, b % 60, 0);
                                TimeStart.Value = dattim;

                                i++;
                            }
                        }

                        // et: uses the same minutes-since-midnight encoding as st: and fills the
                        // end time picker.
                        s = myApp.getSubArgument(mei.condSEI, i, n);
                        if (s.Length > 3)
                        {
                            s1 = s.Substring(0, 3);
                            if (s1 == "et:")
                            {
                                s0 = s.Substring(3);
                                int b = Int32.Parse(s0);
                                dattim = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, b / 60, b % 60, 0);
                                TimeEnd.Value = dattim;

                                i++;
                            }
                        }

                        // Dates use the fr-FR pattern d/M/yyyy. This also accepts the two-digit
                        // dd/MM/yyyy form that updateParams writes.
                        s = myApp.getSubArgument(mei.condSEI, i, n);
                        if (s.Length > 3)
                        {
                            s1 = s.Substring(0, 3);
                            if (s1 == "sd:")
                            {
                                s0 = s.Substring(3);
                                CultureInfo provider = new CultureInfo("fr-FR");

                                dattim = DateTime.ParseExact(s0, "d/M/yyyy", provider);
                                dateTimeInputStart.Value = dattim;
                                i++;
                            }
                        }


                        s = myApp.getSubArgument(mei.condSEI, i, n);
                        if (s.Length > 3)
                        {
                            s1 = s.Substring(0, 3);
                            if (s1 == "ed:")
                            {
                                s0 = s.Substring(3);
                                CultureInfo provider = new CultureInfo("fr-FR");

                                dattim = DateTime.ParseExact(s0, "d/M/yyyy", provider);
                                dateTimeInputEnd.Value = dattim;
                                i++;
                            }
                        }

                        s = myApp.getSubArgument(mei.condSEI, i, n);
                        if (s.Length > 3)
                        {
                            s1 = s.Substring(0, 3);
                            // jj: is the weekday bitmask. Positions 1 to 6 map to cs1 to cs6 and
                            // position 0 maps to cs7, mirroring the encoding in updateParams.
                            if (s1 == "jj:")
                            {
                                s0 = s.Substring(3);
                                int b = 0;
                                // A value that cannot be parsed leaves b at 0, so every weekday
                                // box stays unchecked instead of aborting the load.
                                try
                                {
                                    b = Int32.Parse(s0);
                                }
                                catch
                                {
                                }

                                bool a = myApp.getBitFromValue(b, 1);
                                cs1.IsChecked = a;
                                a = myApp.getBitFromValue(b, 2);
                                cs2.IsChecked = a;
                                a = myApp.getBitFromValue(b, 3);
                                cs3.IsChecked = a;
                                a = myApp.getBitFromValue(b, 4);
                                cs4.IsChecked = a;
                                a = myApp.getBitFromValue(b, 5);
                                cs5.IsChecked = a;
                                a = myApp.getBitFromValue(b, 6);
                                cs6.IsChecked = a;
                                a = myApp.getBitFromValue(b, 0);
                                cs7.IsChecked = a;


                                i++;
                            }
                        }







                        // dattim is reset here so the calendar decoding starts from now, not from
                        // a date parsed above.
                        SelectedDatesCollection aSelectedDates = myCalendar.SelectedDates;
                        dattim = DateTime.Now;
                        DateTime lastDate = DateTime.Now;

                        for (int j = i; j < n; j++)
                        {
                            s = myApp.getSubArgument(mei.condSEI, j, n);
                            if (s != "")
                            {
                                // A plain entry selects that date. An entry starting with '-'
                                // closes a run that began at the previous plain date.
                                if (s[0] != '-')
                                {
                                    CultureInfo provider = new CultureInfo("fr-FR");
                                    dattim = DateTime.ParseExact(s, "d/M/yyyy", provider);
                                    aSelectedDates.Add(dattim);
                                }
                                else
                                {
                                    // The '-' date is exclusive. After 5/3/2024 and then
                                    // -8/3/2024, p = 0 is skipped because 5/3 was already added,
                                    // 6/3 and 7/3 are added, and the loop stops at 8/3. The loop
                                    // adds at most 364 days.
                                    s = s.Substring(1);
                                    CultureInfo provider = new CultureInfo("fr-FR");
                                    lastDate = DateTime.ParseExact(s, "d/M/yyyy", provider);
                                    for (int p = 0; p < 365; p++)
                                    {
                                        DateTime loclast = dattim.AddDays(p);
                                        if (loclast == lastDate)
                                            break;

                                        if (p != 0)
                                            aSelectedDates.Add(loclast);
                                    }
                                }
                            }

                        }


                    }
                }
                // This is inside the try, so if parsing fails the user list is not bound for this
                // load.
                listUser.ItemsSource = mei.slRightL;
            }
            catch (System.Exception err)
            {
                // A parse failure only records the message in myApp.errorC. Controls decoded
                // before the failure keep their values.
                myApp.errorC = "Exception:" + err.Message.ToString();
            }


            // Tab index 4 is never restored for a logged-in user.
            if ((myApp.myTVTUser != null) && (selIndex == 4)) //don't display admin if myTVTUser.
                selIndex = 0;

            // Set before modeRun becomes 1, so this selection change is not recorded back into
            // selIndex.
            myTabControl.SelectedIndex = selIndex;

            modeRun = 1;

            try
            {
                // Survey settings are loaded from the file named by getFullName(compteur, true,
                // false). Any failure, including a null mei, is ignored, and the survey list is
                // left as it was.
                string fName = myApp.getFullName(mei.compteur, true, false);
                string s1 = myApp.loadFile(fName, 1, true, 1);



                TVTAwesomiumParams b2 = new TVTAwesomiumParams();
                b2 = b2.loadFromString(s1);
                // A failed load, or a load without a survey, gets an empty Survey so the code
                // below can read guid and issues.
                if (b2 == null)
                {

                    b2 = new TVTAwesomiumParams();
                    b2.survey = new Survey();
                }
                else
                    if (b2.survey == null)
                    b2.survey = new Survey();
                // An empty guid gets a new one. Only the part after the last '-' of
                // Guid.ToString() is kept, which is the final group of 12 hex characters.
                if (b2.survey.guid == "")
                {
                    Guid guid = Guid.NewGuid();
                    string s3 = guid.ToString();
                    int f = s3.LastIndexOf('-');
                    if (f != -1)
                    {
                        s3 = s3.Substring(f + 1);
                    }
                    b2.survey.guid = s3;

                }

                // Issues are listed with a 1-based number, for example "1- " followed by the first
                // issue's name.
                if (b2.survey.issues.Count > 0)
                {
                    List<string> l = new List<string>();
                    for (int i = 0; i < b2.survey.issues.Count; i++)
                    {
                        int num = (int)(i + 1);
                        TVIssue b3 = b2.survey.issues[i];
                        l.Add(num.ToString() + "- " + b3.name);
                    }
                    surveyList.ItemsSource = l;
                }



            }
            catch
            {
            }

            // If the cinema window is already open, it is reloaded with this item's id.
            if (myApp.wCinemaWindow != null)
            {
                myApp.wCinemaWindow.loadXMLFormID(mei.compteur);
            }

        }

        /// <summary>
        /// Copies the bound republish flag onto mei only. Nothing is saved until updateParams
        /// detects the change.
        /// </summary>
        private void OnlyOnceClick1(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                Boolean b = duration1.myBool;

                if (mei._mustRePublish != b)
                {
                    mei._mustRePublish = b;
                }
            }
        }

        /// <summary>
        /// Same as OnlyOnceClick1, for the second republish flag.
        /// </summary>
        private void OnlyOnceClick3(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                Boolean b = duration3.myBool;

                if (mei._mustRePublish1 != b)
                {
                    mei._mustRePublish1 = b;
                }
            }
        }

        /// <summary>
        /// Looks for the viewer under three Office folders in turn, checking ProgramFiles before
        /// ProgramFiles(x86) for each folder. The first path that exists wins.
        /// </summary>
        private void demarrePPT()
        {
            string s0 = System.Environment.GetEnvironmentVariable("ProgramFiles");
            string s1 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");

            string s2 = "Microsoft Office\\Office12\\PPTVIEW.EXE1";
            string s3 = null;

            if (s0 != null)
            {
                s3 = s0 + "\\" + s2;
                if (myApp.TVT.isFileExist(s3) == true)
                {
                }
                else
                    s3 = null;
            }

            if ((s3 == null) && (s1 != null))
            {
                s3 = s1 + "\\" + s2;
                if (myApp.TVT.isFileExist(s3) == true)
                {
                }
                else
                    s3 = null;
            }
            if (s3 == null)
            {
                s2 = "Microsoft Office\\Office15\\PPTVIEW.EXE";
                if (s0 != null)
                {
                    s3 = s0 + "\\" + s2;
                    if (myApp.TVT.isFileExist(s3) == true)
                    {
                    }
                    else
                        s3 = null;
                }

                if ((s3 == null) && (s1 != null))
                {
                    s3 = s1 + "\\" + s2;
                    if (myApp.TVT.isFileExist(s3) == true)
                    {
                    }
                    else
                        s3 = null;
                }
            }
            if (s3 == null)
            {
                //office 2010
                s2 = "Microsoft Office\\Office14\\PPTVIEW.EXE";
                if (s0 != null)
                {
                    s3 = s0 + "\\" + s2;
                    if (myApp.TVT.isFileExist(s3) == true)
                    {
                    }
                    else
                        s3 = null;
                }

                if ((s3 == null) && (s1 != null))
                {
                    s3 = s1 + "\\" + s2;
                    if (myApp.TVT.isFileExist(s3) == true)
                    {
                    }
                    else
                        s3 = null;
                }
            }

            // No candidate found: message 410 is shown and nothing is launched.
            if (s3 == null)
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(410));
                return;
            }
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = s3;

            String F = filename;

            // In server modes other than 0 and 3, the file is first downloaded by compteur using
            // the main window's handle. The viewer then opens the copy under the local user
            // directory's videos folder instead of filename.
            if (myApp.TVT.modeServer != 0 && myApp.TVT.modeServer != 3)
            {
                if (mei != null && mei.compteur != 0)
                {
                    HwndSource hwndSource = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                    MediaItems m = mei;
                    myApp.downloadFichierDepuisServer(m.compteur, (int)hwndSource.Handle);
                    F = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(m.compteur, true, false);
                }

            }


            // The return value is not checked. The argument is whatever the 255-character buffer
            // holds after the call.
            StringBuilder shortPath = new StringBuilder(255);
            GetShortPathName(F, shortPath, shortPath.Capacity);

            psi.Arguments = shortPath.ToString();
            Process pr = null;

            // The process handle is released right after start; the viewer keeps running
            // independently of this page.
            psi.UseShellExecute = true;
            pr = Process.Start(psi);
            pr.Close();
            pr.Dispose();
            pr = null;
        }

        /// <summary>
        /// Writes the controls back into mei and rebuilds condSEI in the same order Page_Loaded
        /// decodes it. Each entry is appended with a leading comma, and the first comma is removed
        /// at the end.
        /// </summary>
        public void updateParams()
        {
            CultureInfo provider = new CultureInfo("fr-FR");
            if (mei != null)
            {
                // Title, description and the audience bit are applied to mei before the
                // comparison, so the comparison with the snapshot sees these edits too.
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;

                bool b = false;
                if (audienceCheckBox.IsChecked == true) b = true;
                mei.var4 = myApp.setValueFromBit(mei.var4, 2, b);
                mei.faitArgument();

            }
            string ss = "";

            // Times are stored as minutes since midnight. For example, 18:00 becomes 18*60 + 0 =
            // 1080, written as et:1080 for the end picker.
            if (TimeStart.Value != null)
            {
                DateTime dat = (DateTime)TimeStart.Value;

                int num = dat.Hour * 60 + dat.Minute;
                ss = ss + ",st:" + num.ToString();

            }
            if (TimeEnd.Value != null)
            {
                DateTime dat = (DateTime)TimeEnd.Value;

                int num = dat.Hour * 60 + dat.Minute;
                ss = ss + ",et:" + num.ToString();


            }
            // Dates are written as dd/MM/yyyy with fr-FR, for example sd:05/03/2024.
            if (dateTimeInputStart.Value != null)
            {
                DateTime dat = (DateTime)dateTimeInputStart.Value;
                String sss = dat.ToString("dd/MM/yyyy", provider);

                ss = ss + ",sd:" + sss;
            }

            if (dateTimeInputEnd.Value != null)
            {
                DateTime dat = (DateTime)dateTimeInputEnd.Value;
                String sss = dat.ToString("dd/MM/yyyy", provider);

                ss = ss + ",ed:" + sss;
            }

            // Each checked weekday box sets its bit. jj: is written only when at least one box is
            // checked.
            int b1 = 0;
            if (cs1.IsChecked == true) b1 = myApp.setValueFromBit(b1, 1, true);
            if (cs2.IsChecked == true) b1 = myApp.setValueFromBit(b1, 2, true);
            if (cs3.IsChecked == true) b1 = myApp.setValueFromBit(b1, 3, true);
            if (cs4.IsChecked == true) b1 = myApp.setValueFromBit(b1, 4, true);
            if (cs5.IsChecked == true) b1 = myApp.setValueFromBit(b1, 5, true);
            if (cs6.IsChecked == true) b1 = myApp.setValueFromBit(b1, 6, true);
            if (cs7.IsChecked == true) b1 = myApp.setValueFromBit(b1, 0, true);


            if (b1 != 0)
            {
                ss = ss + ",jj:" + b1.ToString();
            }






            // Runs of consecutive calendar dates are compressed. Each run is written as its first
            // date followed by '-' and the day after its last date. Runs are recognised only when
            // the collection lists dates in ascending order.
            SelectedDatesCollection bSelectedDates = myCalendar.SelectedDates;
            if (bSelectedDates != null)
            {
                DateTime firstDate = DateTime.Now;

                // The sentinel start date means the first selected date always opens a new run.
                DateTime lastDate1 = new DateTime(2000, 1, 1);

                int count1 = bSelectedDates.Count;
                int c1 = 1;

                for (int i = 0; i < count1; i++)
                {
                    firstDate = lastDate1;
                    if (bSelectedDates[i] != firstDate)
                    {

                        // c1 counts the days in the current run, so lastDate1 + c1 is the date
                        // that would extend it. For example, with 5/3, 6/3 and 7/3 selected, c1
                        // reaches 3.
                        firstDate = lastDate1.AddDays(c1);
                        if (bSelectedDates[i] != firstDate)
                        {
                            lastDate1 = bSelectedDates[i];

                            if (c1 != 1)
                            {
                                String sss2 = firstDate.ToString("dd/MM/yyyy", provider);
                                ss = ss + ",-" + sss2;
                            }
                            String sss1 = lastDate1.ToString("dd/MM/yyyy", provider);
                            ss = ss + "," + sss1;
                            c1 = 1;
                        }
                        else
                        {
                            c1++;
                        }
                    }
                }
                // Closes a run still open after the loop. For the 5/3 to 7/3 example this appends
                // -08/03/2024, giving 05/03/2024,-08/03/2024.
                if (c1 != 1)
                {
                    firstDate = lastDate1.AddDays(c1);
                    String sss3 = firstDate.ToString("dd/MM/yyyy", provider);
                    ss = ss + ",-" + sss3;
                }
            }







            // needC marks a condSEI change, which needs the scheduler elements refreshed.
            bool needC = false;
            if (ss != "")
                ss = ss.Substring(1); // remove the first ','

            if (mei != null)
            {
                // Without a media item, the rebuilt string is discarded.
                if (ss != mei.condSEI)
                {
                    mei.condSEI = null;
                    mei.condSEI = ss;

                    needC = true;
                }

             
                // Only a media item that differs from the snapshot is authorised and saved.
                if (mei.compare(oldMei) == false)
                {
                    // If authorisation is refused, nothing is saved and the scheduler is not
                    // refreshed. mei gets its saved values back from the snapshot.
                    if (myApp.autoriseMediaItems(mei, false) == false)
                    {
                        mei.takeBackEdits(oldMei);
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }


                    // Marks the item as changed and hands it to the application's update.
                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);


                    // The tree node is refreshed only when the title differs from the one shown at
                    // load. An item with no title but a nonempty name therefore also triggers
                    // this.
                    if (mei.title != oldTitle)
                    {
                        myApp.W1.changeNode(mei);
                    }

                    // A schedule item is refreshed from the saved media item.
                    if (sei != null) myApp.updateSEFromSEItem(sei);


                    // The snapshot is taken again after saving, so the next apply compares against
                    // the saved state.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
                    ID.TC = mei.compteur;
                    oldTitle = videoName.Text;
                }
            }
            // Reached only after a successful save or when nothing else differed. A refused
            // authorisation returns before this.
            if (needC)
            {
                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
        }

        /// <summary>
        /// Remembers the tab the user picks, but only after loading has set modeRun to 1.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }
        }
        #region ToolBarButtons

        private void clickUpdate(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Needs authorisation with the flag set to true; when it is refused, updateMedia is not
        /// called.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (myApp.autoriseMediaItems(mei, true) == false) return;
            myApp.updateMedia(mei);
        }

        /// <summary>
        /// Opens the cinema window, then loads this item's id into it if the window exists.
        /// </summary>
        private void clickEdit(object sender, RoutedEventArgs e)
        {
            if ((mei != null))
            {
                myApp.openCinemaWindow(true, true);
                if (myApp.wCinemaWindow != null)
                {
                    myApp.wCinemaWindow.loadXMLFormID(mei.compteur);
                }
            }
        }

        /// <summary>
        /// Saves, then refreshes the grid. MasterMode 0 uses code 18. Any other mode uses code 19
        /// and also updates the schedule group. The refresh runs even if updateParams returned
        /// early.
        /// </summary>
        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();
            switch (ScheduleSettings.MasterMode)
            {
                case 0:
                    myApp.W1.updateGrille(1, false, 18);
                    break;
                default:
                    myApp.W1.updateGrille(1, false, 19);
                    myApp.updateScheduleGroup(false);
                    break;
            }
        }
        /// <summary>
        /// Clears the time, date and calendar conditions and saves at once. The weekday boxes are
        /// left as they are, so their jj: entry survives.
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
        /// Unlike the republish flags, the one-time flag is applied to the schedule item and pushed
        /// to the scheduler immediately.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (sei != null)
            {
                Boolean b = duration.myBool;

                if (sei.uneFois != b)
                {
                    sei.uneFois = b;
                }

                sei.faitArgument();

                if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSEItem(sei);
            }
        }
        /// <summary>
        /// The chooser gets the logged-in user's compteur, or 0 when nobody is logged in.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int UIDD = 0;

            if (myApp.myTVTUser != null) UIDD = myApp.myTVTUser.Compteur;

            choixUsers editWindow = new choixUsers(UIDD);


            editWindow.Owner = Application.Current.MainWindow;
            editWindow.ShowDialog();
            // A nonzero com is the chosen user's id. The user is added with right 0, and
            // ItemsSource is reset to null so the list rereads a plain List, which raises no
            // change notifications.
            if (editWindow.com != 0)
            {
                SElementRights sp = new SElementRights();
                sp._userID = editWindow.com;
                sp._right = 0;
                mei._slRightL.Add(sp);
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }

        }

        /// <summary>
        /// Entries whose user id is 0 cannot be removed.
        /// </summary>
        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights zz = listUser.SelectedItem as SElementRights;

                if (zz._userID != 0)
                {

                    mei.slRightL.Remove(zz);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }
        }

        /// <summary>
        /// Replaces the rights list with an empty one. The list view stays unbound until the page
        /// loads again.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;

            mei._slRightL = new List<SElementRights>();
        }

        /// <summary>
        /// A logged-in user whose flag bit 0 is clear and who has right 5 set to nonzero gets
        /// message 490 instead of the preview.
        /// </summary>
        private void clickPreview(object sender, RoutedEventArgs e)
        {
            if ((myApp.myTVTUser != null) && ((myApp.myTVTUser.flag & 1) == 0))
            {
                if (myApp.myTVTUser.R.rights[5] != 0)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
            }
            demarrePPT();
        }

        /// <summary>
        /// Selects the item in the load-on-demand view and switches the main window to its
        /// tabProperties2 tab.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null) myApp.W1.myLoadOnDemand.myselectItem(mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
        }

        /// <summary>
        /// Mouse-event entry point that saves the same way as clickApply, without refreshing the
        /// grid.
        /// </summary>
        private void clickApply1(object sender, System.Windows.Input.MouseEventArgs e)
        {
            updateParams();
        }

        private void surveyList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
    #endregion
