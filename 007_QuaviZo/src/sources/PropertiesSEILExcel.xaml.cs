/*
 * Edits the properties of a media item or a scheduled item. Page_Loaded takes the object from
 * wTVTProperties.objectEcranParam and, for an SEItem, looks up its media item in myApp.mil by
 * MediaItemID. A serialized snapshot of that media item lets updateParams detect edits and roll
 * them back when autoriseMediaItems refuses them. The schedule condition string condSEI is decoded
 * into the time, date, weekday and calendar controls on load, and updateParams encodes it again;
 * clickApply, clickClear and clickApply1 call updateParams. Other handlers open the item's file
 * through the shell (downloading it first in server mode), launch a viewer for preview, and edit
 * the duration and the per-user rights list.
 */
using DevComponents.WpfEditors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace QuaviZo.sources
{
	/// <summary>
	///     Logique d'interaction pour PropertiesSEILExcel.xaml
	/// </summary>
	public partial class PropertiesSEILExcel : CustomPage
    {
        private App myApp;
        /// <summary>
        /// Static, so the chosen tab index is shared by every instance of the page and restored on
        /// each load. Only mySelectionChanged writes it, and only while modeRun is 1.
        /// </summary>
        private static int selIndex;
        /// <summary>
        /// Set in Page_Loaded when the edited object is a scheduled item. It is null when a media
        /// item was opened directly, and then the start and end timecodes stay zero.
        /// </summary>
        public SEItem sei;
        public MediaItems mei;
        /// <summary>
        /// Before-edit copy of mei, rebuilt from its serialized text in oldMeiS. updateParams
        /// compares mei against it and passes it to takeBackEdits to undo a refused change, then
        /// refreshes both after a successful save.
        /// </summary>
        public MediaItems oldMei;

        /// <summary>
        /// Win32 call that writes the 8.3 short form of a path into the buffer. demarrePPT uses it
        /// so the viewer receives an argument without spaces.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string path, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

        [DllImport("BraraLinDLL1.dll", EntryPoint = "chercheHandle", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr chercheHandle(string source);

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public timecode duration { get; set; }
        public timecode duration2 { get; set; }
        public timecode startTime { get; set; }
        public timecode endTime { get; set; }
        public timecode ID { get; set; }
        /// <summary>
        /// Stays 0 until the end of the first Page_Loaded. While it is 0, mySelectionChanged
        /// ignores tab changes, so setup does not overwrite selIndex.
        /// </summary>
        public int modeRun = 0;
        public string oldMeiS = "";
        /// <summary>
        /// The title shown when the page loaded or was last saved. updateParams renames the tree
        /// node through changeNode only when mei.title differs from it.
        /// </summary>
        public string oldTitle = "";
        /// <summary>
        /// Full file name from getFullName. It is displayed in m_filename and used as the preview
        /// path when the server-mode download does not apply.
        /// </summary>
        public string filename = null;
        public VignetteEmissionListe vl = new VignetteEmissionListe();

        public PropertiesSEILExcel()
        {
            modeRun = 0;
            InitializeComponent();
            myApp = Application.Current as App;

            duration = new timecode();
            duration2 = new timecode();
            startTime = new timecode();
            endTime = new timecode();
            ID = new timecode();
            DataContext = this;
            // If any of these rights entries is nonzero, three of the tabs are hidden. A null user
            // skips the check entirely.
            if (myApp.myTVTUser != null &&
                (myApp.myTVTUser.R.rights[40] != 0 || myApp.myTVTUser.R.rights[42] != 0 ||
                    myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                tabProperties2.Visibility = Visibility.Collapsed;
                tabProperties4.Visibility = Visibility.Collapsed;
                tabProperties5.Visibility = Visibility.Collapsed;
            }
            // The sync buttons stay visible when no user is logged in or when masterAdmin is set.
            if (myApp.myTVTUser!=null && !myApp.masterAdmin)
            {
                syncButton.Visibility = Visibility.Collapsed;
                syncButton1.Visibility = Visibility.Collapsed;
            }
        }
        private void Page_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Clears the application's reference to this page when the page unloads.
            myApp.wPropertiesSEILPPT = null;
        }

        /// <summary>
        /// For a scheduled item, the end time is start plus duration (start 60000 and duration
        /// 30000 give 90000) and the once flag is copied. Otherwise only the media duration is
        /// shown.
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
            // All per-object state is reset before objectEcranParam is read, so nothing carries
            // over from an earlier load of this instance.
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;
            // An SEItem is resolved to its media item through myApp.mil by MediaItemID. Any other
            // object is tried as a MediaItems directly.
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
                // The snapshot is built from mei's serialized text and kept in both forms, so
                // later edits to mei can be compared against it.
                oldMeiS = myApp.TVT.SerializeObject(mei);
                oldMei = new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);

                ID.TC = mei.compteur;
            }
            // Every control is cleared before being filled, so an object with no condition string
            // leaves them all empty.
            duration.TC = 0;
            duration.myBool = false;
            duration2.myBool = false;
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
					myApp.openIDParameters(1, 1, mei.compteur, 8);
					// Title
					if (mei.title == null || mei.title == "")
					{
						videoName.Text = mei.name;
					}
					else
					{
						videoName.Text = mei.title;
					}
					oldTitle = videoName.Text;
					filename = myApp.getFullName(mei.compteur);
					m_Title.Text = mei.title;
					Description.Text = mei.description;
					m_filename.Text = filename;

					// condSEI is a comma-separated list in a fixed order: optional st:, et:, sd:,
					// ed: and jj: entries, then calendar dates, where a leading '-' marks the
					// exclusive end of a run. updateParams writes the entries in the same order.
					int n = myApp.getNumberOfArgument(mei.condSEI);
					if (n > 0)
					{
						// i advances only when the expected prefix matches, so each optional entry
						// is looked for at the current position. For example, with only a jj:
						// entry present, all five checks look at index 0.
						int i = 0;
						DateTime DT;
						string s;
						string s1;
						string nouvo;

						nouvo = myApp.getSubArgument(mei.condSEI, i, n);
						// A length over 3 requires at least one character after the three-letter
						// prefix.
						if (nouvo.Length > 3)
						{
							s = nouvo.Substring(0, 3);
							if (s == "st:")
							{
								s1 = nouvo.Substring(3);
								// The stored value is minutes since midnight. 510 gives 510/60 = 8
								// hours and 510%60 = 30 minutes, so 08:30 today. A non-numeric
								// value throws here, and the outer catch ends all further parsing.
								int val = Int32.Parse(s1);
								DT = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,val / 60,val % 60, 0);
								TimeStart.Value = DT;
								i++;
							}
						}
						nouvo = myApp.getSubArgument(mei.condSEI, i, n);
						if (nouvo.Length > 3)
						{
							s = nouvo.Substring(0, 3);
							if (s == "et:")
							{
								s1 = nouvo.Substring(3);
								int val = Int32.Parse(s1);
								DT = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, val / 60, val % 60, 0);
								TimeEnd.Value = DT;
								i++;
							}
						}
						nouvo = myApp.getSubArgument(mei.condSEI, i, n);
						if (nouvo.Length > 3)
						{
							s = nouvo.Substring(0, 3);
							if (s == "sd:")
							{
								s1 = nouvo.Substring(3);
								var provider = new CultureInfo("fr-FR");
								// Day/month/year with the French culture. The pattern also accepts
								// the zero-padded dd/MM/yyyy text that updateParams writes.
								DT = DateTime.ParseExact(s1, "d/M/yyyy", provider);
								dateTimeInputStart.Value = DT;
								i++;
							}
						}
						nouvo = myApp.getSubArgument(mei.condSEI, i, n);
						if (nouvo.Length > 3)
						{
							s = nouvo.Substring(0, 3);
							if (s == "ed:")
							{
								s1 = nouvo.Substring(3);
								var provider = new CultureInfo("fr-FR");
								DT = DateTime.ParseExact(s1, "d/M/yyyy", provider);
								dateTimeInputEnd.Value = DT;
								i++;
							}
						}
						nouvo = myApp.getSubArgument(mei.condSEI, i, n);
						if (nouvo.Length > 3)
						{
							s = nouvo.Substring(0, 3);
							if (s == "jj:")
							{
								s1 = nouvo.Substring(3);
								// Unlike the time entries, a bad weekday value is swallowed and
								// leaves val at 0, which unchecks every box.
								int val = 0;
								try
								{
									val = Int32.Parse(s1);
								}
								catch
								{ }

								// cs1 to cs6 map to bit positions 1 to 6 and cs7 to position 0,
								// the same positions updateParams uses when setting them.
								bool res1 = myApp.getBitFromValue(val, 1);
								cs1.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 2);
								cs2.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 3);
								cs3.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 4);
								cs4.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 5);
								cs5.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 6);
								cs6.IsChecked = res1;
								res1 = myApp.getBitFromValue(val, 0);
								cs7.IsChecked = res1;


								i++;
							}
						}
						Microsoft.Windows.Controls.SelectedDatesCollection c = myCalendar.SelectedDates;
						// DT1 holds the last plain date added and anchors the next '-' entry. Dt3
						// holds that entry's end date.
						DateTime DT1 = DateTime.Now;
						DateTime Dt3 = DateTime.Now;

						for (int j = i; j < n; j++)
						{
							nouvo = myApp.getSubArgument(mei.condSEI, j, n);
							if (nouvo != "")
							{
								// A '-' entry fills the days after the anchor up to, but not
								// including, its own date. Anchor day 10 with '-13' adds days 11
								// and 12 (k = 1 and 2) and stops at k = 3. k = 0 is skipped
								// because the anchor is already selected, and at most 364 days are
								// added if the end is never reached.
								if (nouvo[0] == '-')
								{
									nouvo = nouvo.Substring(1);
									var provider = new CultureInfo("fr-FR");

									Dt3 = DateTime.ParseExact(nouvo, "d/M/yyyy", provider);
									for (int k = 0; k < 365; k++)
									{
										DateTime Dt4 = DT1.AddDays(k);
										if (Dt4 == Dt3)
											break;
										if (k != 0)
											c.Add(Dt4);
									}
								}
								else
								{
									var provider = new CultureInfo("fr-FR");
									DT1 = DateTime.ParseExact(nouvo, "d/M/yyyy", provider);
									c.Add(DT1);
								}
							}
						}
					}
				}
				// With mei null this dereference throws, and the catch below records the message
				// in myApp.errorC.
				listUser.ItemsSource = mei.slRightL;
            }
            catch (Exception errorM)
            {
                myApp.errorC = @"Exception:" + errorM.Message.ToString();
            }
            // For a logged-in user, tab 4 is not restored and the page opens on tab 0 instead.
            if (myApp.myTVTUser != null)
            {
                if (selIndex == 4)
                {
                    selIndex = 0;
                }
            }
            // Set before modeRun becomes 1, so the resulting selection change is not written back
            // to selIndex.
            myTabControl.SelectedIndex = selIndex;
            modeRun = 1;
        }

		/// <summary>
		/// Looks for the viewer executable in three installation folders in turn, trying
		/// ProgramFiles before ProgramFiles(x86) for each. It keeps the first path that exists;
		/// every failed probe resets file to null so the next block runs.
		/// </summary>
		private void demarrePPT()
		{
			String programfiles = Environment.GetEnvironmentVariable("ProgramFiles");
			String programfilesx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			String part2 = @"Microsoft Office\Office12\PPTVIEW.EXE1";
			string file = null;
			if (programfiles != null)
			{
				file = programfiles + @"\" + part2;
				if (myApp.TVT.isFileExist(file)) { }
				else
					file = null;
			}
			if (file == null)
			{
				if (programfilesx86 != null)
				{
					file = programfilesx86 + @"\" + part2;
					if (myApp.TVT.isFileExist(file)) { }
					else
						file = null;
				}

			}
			if (file == null)
			{
				{
					part2 = @"Microsoft Office\Office15\PPTVIEW.EXE";
					if (programfiles != null)
					{
						file = programfiles + @"\" + part2;
						if (myApp.TVT.isFileExist(file)) { }
						else
							file = null;
					}
					if (file == null)
					{
						if (programfilesx86 != null)
						{
							file = programfilesx86 + @"\" + part2;
							if (myApp.TVT.isFileExist(file)) { }
							else
								file = null;
						}
					}
				}
			}
			if (file == null)
			{
				{
					part2 = @"Microsoft Office\Office14\PPTVIEW.EXE";
					if (programfiles != null)
					{
						file = programfiles + @"\" + part2;
						if (myApp.TVT.isFileExist(file)) { }
						else
							file = null;
					}
					if (file == null)
					{
						if (programfilesx86 != null)
						{
							file = programfilesx86 + @"\" + part2;
							if (myApp.TVT.isFileExist(file)) { }
							else
								file = null;
						}
					}
				}
			}
			// When no candidate exists, getMessage(410) is called and nothing is launched.
			if (file == null)
			{
				myApp.TVT.getMessage(410);
				return;
			}
			ProcessStartInfo start = new ProcessStartInfo();
			start.FileName = file;
			string path = filename;
			// In server modes other than 0 and 3, the file is first downloaded by its counter,
			// passing the main window handle. The local copy under the user directory is then
			// opened instead of filename.
			if (myApp.TVT.modeServer != 0 && myApp.TVT.modeServer != 3)
			{
				if (mei != null && mei.compteur != 0)
				{
					HwndSource hwndSource = PresentationSource.FromVisual(Application.Current.MainWindow) as HwndSource;
					myApp.downloadFichierDepuisServer(mei.compteur, (int)hwndSource.Handle);
					path = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(mei.compteur, true);
				}
			}
			// The short form keeps the path a single argument even when it contains spaces. The
			// buffer holds up to 255 characters.
			StringBuilder shortPath = new StringBuilder(255);
			GetShortPathName(path, shortPath, shortPath.Capacity);
			start.Arguments = shortPath.ToString();
			Process pProcess = null;
			// Only the process handle is released; the launched viewer keeps running.
			start.UseShellExecute = true;
			pProcess = Process.Start(start);
			pProcess.Close();
			pProcess.Dispose();
			pProcess = null;
		}

        /// <summary>
        /// Writes the title, description and the controls' schedule conditions back into mei. It
        /// saves only if something changed and the change is authorised, and it refreshes the
        /// scheduler when the condition string differs.
        /// </summary>
        public	void updateParams()
        {
            CultureInfo provider = new CultureInfo("fr-FR");

            if (mei != null)
            {
                // paramSEI is reset and faitArgument runs here, before condSEI receives its new
                // value further down.
                mei.paramSEI = "";
                mei.title = m_Title.Text;
                mei.description = Description.Text;
				mei.faitArgument();
            }
            // Every piece is appended with a leading comma, and the first comma is stripped once
            // the string is complete.
            string nouvo = "";
            if (TimeStart.Value != null)
            {
                DateTime DT = TimeStart.Value.Value;
                // The time of day becomes minutes since midnight, so 08:30 gives 8*60+30 = 510,
                // the inverse of the decoding in Page_Loaded.
                int a = DT.Hour * 60 + DT.Minute;
                nouvo = nouvo + ",st:" + a.ToString();
            }
            if (TimeEnd.Value != null)
            {
                DateTime DT = TimeEnd.Value.Value;
                int a = DT.Hour * 60 + DT.Minute;
                nouvo = nouvo + ",et:" + a.ToString();
            }
            if (dateTimeInputStart.Value != null)
            {
                DateTime Dt3 = dateTimeInputStart.Value.Value;
                string a = Dt3.ToString("dd/MM/yyyy", provider);
                nouvo = nouvo + ",sd:" + a;
            }
            if (dateTimeInputEnd.Value != null)
            {
                DateTime Dt3 = dateTimeInputEnd.Value.Value;
                string a = Dt3.ToString("dd/MM/yyyy", provider);
                nouvo = nouvo + ",ed:" + a;
            }
            // The weekday boxes become a bitmask. When none is checked, val stays 0 and no jj:
            // entry is written.
            int val = 0;
            if (cs1.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 1, true);
            if (cs2.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 2, true);
            if (cs3.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 3, true);
            if (cs4.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 4, true);
            if (cs5.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 5, true);
            if (cs6.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 6, true);
            if (cs7.IsChecked.GetValueOrDefault())
                val = myApp.setValueFromBit(val, 0, true);

            if (val != 0)
            {
                nouvo = nouvo + ",jj:" + val.ToString();
            }
            Microsoft.Windows.Controls.SelectedDatesCollection c = myCalendar.SelectedDates;
            if (c != null)
            {
                // Calendar selections are compressed into runs. Dt1 is the start of the current
                // run and begins at a fixed date, so the first selection never matches it. nbr is
                // the run length so far, and a date equal to Dt1 is a duplicate and ignored.
                DateTime Dt1 = new DateTime(2000, 1, 1);
                DateTime Dt2, Dt3;
                int n = c.Count;
                int nbr = 1;
                for (int i = 0; i < n; i++)
                {
                    Dt2 = Dt1;
                    if (c[i] != Dt2)
                    {
                        // A date at Dt1+nbr extends the run; any other date closes it, and a
                        // closed run longer than one day is written as '-' plus its exclusive end.
                        // Days 10, 11, 12, 20 give ',10', then nbr 2 and 3, then at day 20 Dt2 =
                        // 10+3 = 13, so ',-13,20' is appended. Runs are only detected between
                        // neighbours in collection order.
                        Dt2 = Dt1.AddDays(nbr);
                        if (c[i] != Dt2)
                        {
                            Dt1 = c[i];
                            if (nbr != 1)
                            {
                                Dt3 = Dt2;
                                string a = Dt3.ToString("dd/MM/yyyy", provider);
                                nouvo = nouvo + ",-" + a;
                                a = Dt1.ToString("dd/MM/yyyy", provider);
                                nouvo = nouvo + "," + a;
                            }
                            else
                            {
                                Dt3 = Dt1;
                                string a = Dt3.ToString("dd/MM/yyyy", provider);
                                nouvo = nouvo + "," + a;
                            }
                            nbr = 1;
                        }
                        else
                        {
                            nbr++;
                        }
                    }
                }
                // Closes a run that is still open after the last date; for example, days 10 and 11
                // end with ',-12'.
                if (nbr != 1)
                {
                    Dt2 = Dt1.AddDays(nbr);
                    {
                        Dt3 = Dt2;
                        string a = Dt3.ToString("dd/MM/yyyy", provider);
                        nouvo = nouvo + ",-" + a;
                    }
                }

            }
            bool updateSched = false;

            if (nouvo != "")
                nouvo = nouvo.Substring(1);
            if (mei != null)
            {
                // updateSched records that the scheduler needs a refresh. The refusal path below
                // returns before that refresh happens.
                if (nouvo != mei.condSEI)
                {
                    mei.condSEI = null;

                    mei.condSEI = nouvo;
                    updateSched = true;
                }
                // Nothing is saved unless mei now differs from the snapshot taken at load or at
                // the last save.
                if (mei.compare(oldMei) == false)
                {
                    //Verifie si aucun changements ne sera refusé
                    if (myApp.autoriseMediaItems(mei, false) == false)
                    {
                        // A refused change is undone from the snapshot and a message box is shown.
                        mei.takeBackEdits(oldMei);
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }
                    // After saving, the tree node is renamed only for a new title and the owning
                    // scheduled item is updated when there is one. The snapshot, ID and oldTitle
                    // are then refreshed so the next comparison starts from the saved state.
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

                    ID.TC = mei.compteur;
                    oldTitle = videoName.Text;
                }
            }
            // Scheduler elements are rebuilt only if the condition string changed and both W1 and
            // its scheduler exist.
            if (updateSched)
            {
                if (myApp.W1 != null && myApp.W1.MyScheduler != null)
                    myApp.W1.MyScheduler.updateSchedulerElements(false);
            }
       }

        /// <summary>
        /// Remembers the selected tab in the static selIndex, but only once loading has finished.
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
        /// Returns early when autoriseMediaItems refuses mei; otherwise it passes mei to
        /// updateMedia.
        /// </summary>
        private void clickChoisir(object sender, RoutedEventArgs e)
        {
            if (myApp.autoriseMediaItems(mei, true) == false)
                return;
            myApp.updateMedia(mei);
        }
        /// <summary>
        /// Gets a local copy of the item's file and opens it with the shell. In server mode the
        /// file is downloaded from the server URL; locally it must already exist under the videos
        /// folder. excelCurrentFilename and excelCurrentID record which file is open.
        /// </summary>
        private void clickEdit(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                try
                {
                    bool res = false; 
                    if (myApp.TVT.modeServer != 0)
                    {
                        // The server URL uses forward slashes and %20 for spaces, so 'a b\c.x'
                        // becomes 'a%20b/c.x'.
                        String part11 = myApp.getFullName(mei.compteur, true);
                        String part2 = myApp.TVT.tvt.tvto.bufSX[10];// server URL
                        part2 = part2 + "/videos/" + part11;
                        part2 = part2.Replace('\\', '/');
                        part2 = part2.Replace(" ", "%20");
                        String URL = myApp.TVT.BraraLinLocalDirectory + "\\videos\\" + part11;
                        URL = URL.Replace('/', '\\');
                        // Any earlier local copy is deleted first, and a failed delete is ignored.
                        if (File.Exists(URL))
                        {
                            try
                            {
                                File.Delete(URL);
                            }
                            catch
                            {
                            }
                        }
                        myApp.TVT.creeTousDirectory(URL);
                        try
                        {
                            // The credentials come from the options and are decrypted here. A
                            // failed download is only logged and leaves res false, so nothing is
                            // opened.
                            myWebClient myw = new myWebClient(myApp.cer, myApp.decryptString(myApp.myTVTOptions.serviceUser), myApp.decryptString(myApp.myTVTOptions.servicePassword));
                            myw.DownloadFile(part2, URL);
                            res = true;
                        }
                        catch (Exception ex)
                        {
                            myApp.TVT.AjouteDebug("ERROR cannot download " + part2 + ". please verify IIS config or rights on BraraLin directory or connection credentials. error=" + ex.Message);
                        }
                        // These are recorded even when the download failed.
                        myApp.excelCurrentFilename = URL;
                        myApp.excelCurrentID = mei.Compteur;
                    }
                    else
                    {
                        String URL = myApp.getFullName(mei.compteur, true);
                        URL = myApp.TVT.BraraLinDir + "\\videos\\" + URL;
                        URL = URL.Replace('/', '\\');
                        if (File.Exists(URL))
                        {
                            myApp.excelCurrentFilename = URL;
                            myApp.excelCurrentID = mei.Compteur;
                            res = true;
                        }
                    }
                    if (res)
                    {
                        // The handle of W1's window is written as decimal text to
                        // temp\excelHandle.txt beside the file, replacing any earlier content,
                        // before the file is opened. Write errors are ignored.
                        string path = Path.GetDirectoryName(myApp.excelCurrentFilename);
                        path += "\\temp\\excelHandle.txt";
                        myApp.TVT.creeTousDirectory(path);


                        HwndSource hwndSource = PresentationSource.FromVisual(myApp.W1) as HwndSource;

                        try
                        {
                            StreamWriter SW = new StreamWriter(path, false, Encoding.Default);
                            SW.Write(hwndSource.Handle.ToString());
                            SW.Close();
                            SW.Dispose();
                        }
                        catch
                        {
                        }
                        // With UseShellExecute, the file opens in whatever application is
                        // associated with its extension.
                        Process.Start(new ProcessStartInfo(myApp.excelCurrentFilename) { UseShellExecute = true });
                    }
                }
                catch (Exception exc)
                {
                    myApp.TVT.AjouteDebug("PropertiesSEILExcel Exception:" + exc.Message.ToString());

                }
            }
        }
        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            // The duration is edited in seconds: TC 30000 is shown as 30, and an answer of 45
            // stores 45*1000 = 45000. Integer division drops any fraction of a second.
            string res = (duration.TC / 1000).ToString();
            AskOneString ask = new AskOneString(myApp.TVT.getMessage(1169), myApp.TVT.getMessage(1168), res);
            ask.Owner = Application.Current.MainWindow;
            ask.ShowDialog();
            if (ask.com == 1)
            {
                if (ask.res != null)
                {
                    if (ask.res != "")
                    {
                        try
                        {
                            // Non-numeric input throws, and the empty catch leaves both duration
                            // and mei unchanged.
                            duration.TC = Int32.Parse(ask.res) * 1000;

                            if (mei != null)
                            {
                                mei.duration = duration.TC;
                                mei.faitArgument();
                                mei.change = true;
                                myApp.updateModifsMediaItems(mei, true, true);

                                myApp.W1.changeNode(mei);
                            }
                        }
                        catch
                        {
                        }
                    }

                }
            }

        }
        /// <summary>
        /// Saves through updateParams, then refreshes the grid with arguments chosen by
        /// ScheduleSettings.MasterMode. Modes other than 0 also update the schedule group.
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
        /// Clears the times, the date range and the calendar, then saves at once. The weekday boxes
        /// are left as they are, so a jj: entry survives.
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
        /// Copies the once flag held in duration.myBool onto the scheduled item, rebuilds its
        /// argument and pushes it to the scheduler. Nothing happens for a bare media item.
        /// </summary>
        private void OnlyOnceClick(object sender, RoutedEventArgs e)
        {
            if (sei != null)
            {
                bool val = duration.myBool;
                if (sei.uneFois != val)
                {
                    sei.uneFois = val;
                }
                sei.faitArgument();
                if (myApp.W1 != null && myApp.W1.MyScheduler != null)
                    myApp.W1.MyScheduler.updateSEItem(sei);

            }

        }
        /// <summary>
        /// The dialog receives the current user's counter (0 without a user) and returns the chosen
        /// user id in com, where 0 means none. The new entry gets right 0.
        /// </summary>
        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int ID1 = 0;
            if (myApp.myTVTUser != null)
                ID1 = myApp.myTVTUser.Compteur;
            choixUsers ask = new choixUsers(ID1);
            ask.Owner = Application.Current.MainWindow;
            ask.ShowDialog();
            if (ask.com != 0)
            {
                SElementRights A = new SElementRights();
                A._userID = ask.com;
                A._right = 0;
                mei._slRightL.Add(A);

                // Setting ItemsSource to null and back forces a rebind, so the added entry
                // appears.
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;
            }

        }
        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights se = listUser.SelectedItem as SElementRights;
                // Entries whose user id is 0 cannot be removed.
                if (se._userID != 0)
                {
                    mei.slRightL.Remove(se);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }

        }
        /// <summary>
        /// Replaces the whole rights list with an empty one. The list control is left unbound
        /// rather than pointed at the new list.
        /// </summary>
        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            mei._slRightL = new List<SElementRights>();
        }

        private void clickPreview(object sender, RoutedEventArgs e)
        {
            // The rights check applies only to a logged-in user whose flag bit 0 is clear. For
            // that user, a nonzero rights[5] blocks the preview with a message.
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
            demarrePPT();
        }

        /// <summary>
        /// Selects mei in W1's load-on-demand view, when there is one, and switches W1 to its
        /// tabProperties2 tab.
        /// </summary>
        private void clicksync(object sender, RoutedEventArgs e)
        {
            if (mei != null)
                myApp.W1.myLoadOnDemand.myselectItem(mei);
            myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
        }

        /// <summary>
        /// Mouse-event variant that saves through updateParams without the grid refresh that
        /// clickApply does.
        /// </summary>
        private void clickApply1(object sender, MouseEventArgs e)
        {
            updateParams();
        }
    }
}
