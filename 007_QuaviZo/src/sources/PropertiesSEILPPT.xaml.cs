/*
 * Property page that shows a media item, or an SEItem together with the media item it points to,
 * and writes edits back. Page_Loaded takes the object from the properties window and stores a
 * serialized copy in oldMei. It then decodes the comma-separated condSEI string into time pickers,
 * date pickers, weekday boxes and calendar selections. updateParams encodes those controls back
 * into the same string, in the same order. When mei no longer matches oldMei, it checks access,
 * saves, refreshes the tree and the scheduler, and takes a new snapshot. Other handlers open the
 * file or its pages in outside programs, edit the per-user rights list and toggle flags on the
 * items.
 */
using DevComponents.WpfEditors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviZo.sources;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;

namespace QuaviZo.sources
{
	public partial class PropertiesSEILPPT : CustomPage
	{
		App myApp = App.Current as App;
		/// <summary>
		/// Static, so the last chosen tab carries over to the next instance of this page;
		/// mySelectionChanged writes it and Page_Loaded restores it.
		/// </summary>
		private static int selIndex;

		/// <summary>
		/// Used in demarrePPT to turn the file path into its short form before it is passed as the
		/// viewer's command-line argument.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern int GetShortPathName([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string path, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] StringBuilder shortPath, int shortPathLength);

		[System.Runtime.InteropServices.DllImport("BraraLinDLL1.dll", EntryPoint = "chercheHandle", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private static extern IntPtr chercheHandle(string source);

		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);


		public timecode duration { get; set; }
		public timecode duration1 { get; set; }
		public timecode duration2 { get; set; }
		public timecode duration3 { get; set; }
		public timecode startTime { get; set; }
		public timecode endTime { get; set; }
		public newThumb ID { get; set; }
		/// <summary>
		/// Set only when the properties window holds an SEItem; mei is then looked up from it, so
		/// both are set together.
		/// </summary>
		public SEItem sei;
		public MediaItems mei;
		/// <summary>
		/// 0 while the constructor and Page_Loaded fill the controls, 1 afterwards;
		/// mySelectionChanged ignores tab changes while it is 0.
		/// </summary>
		public int modeRun = 0;
		/// <summary>
		/// Serialized snapshot of mei as loaded or last saved; deserializing it gives oldMei, a
		/// separate copy that updateParams compares against and uses to undo edits.
		/// </summary>
		public string oldMeiS="";
		public MediaItems oldMei;
		/// <summary>
		/// Title shown when loaded or last saved; updateParams refreshes the tree node only when
		/// mei.title differs from it.
		/// </summary>
		public string oldTitle = "";
		/// <summary>
		/// Full path from getFullName, shown in m_filename and used as the file to open when the
		/// app is not in server mode.
		/// </summary>
		public string filename = null;
		public VignetteEmissionListe vl = new VignetteEmissionListe();

		public PropertiesSEILPPT()
		{
			modeRun = 0;

			InitializeComponent();

			myApp = App.Current as App;

			duration = new timecode();
			duration1 = new timecode();
			duration2 = new timecode();
			duration3 = new timecode();
			startTime = new timecode();
			endTime = new timecode();
			ID = new newThumb();
			
			// Lets the XAML bindings reach the timecode properties above.
			DataContext = this;

			if (myApp.myTVTUser != null)
			{
				// If any of these rights entries is non-zero, the three tabs are collapsed; a user
				// with all of them at zero sees every tab.
				if ((myApp.myTVTUser.R.rights[40] != 0)
					|| (myApp.myTVTUser.R.rights[42] != 0)
					|| (myApp.myTVTUser.R.rights[49] != 0)
					|| (myApp.myTVTUser.R.rights[50] != 0)
					|| (myApp.myTVTUser.R.rights[52] != 0)
					|| (myApp.myTVTUser.R.rights[53] != 0))
				{
					tabProperties2.Visibility = Visibility.Collapsed;
					tabProperties4.Visibility = Visibility.Collapsed;
					tabProperties5.Visibility = Visibility.Collapsed;
				}
			}
		
			if (myApp.myTVTUser != null)
			{
				// The sync button stays visible only for the master admin, or when no user is
				// logged in.
				if (!myApp.masterAdmin)
				{
					syncButton.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void Page_UnLoaded(object sender, RoutedEventArgs e)
		{
			// Drops the app's reference so a closed page is not reached through
			// wPropertiesSEILPPT.
			myApp.wPropertiesSEILPPT = null;
		}

		/// <summary>
		/// Refreshes the duration fields. With an SEItem, endTime is start plus duration, e.g.
		/// start 100 and duration 50 give 150. Without one, only duration is set from mei, which
		/// must then be non-null.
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

		public void afficheVignette()
		{
			vl._m_VignetteEmission = myApp.getPPTVignettes(ID.TC);
			// Setting the source to null first makes the list box reread the collection even when
			// the same instance is assigned again.
			vignetteListBox.ItemsSource = null;
			vignetteListBox.ItemsSource = vl._m_VignetteEmission;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			myApp.getWMainPage(this, EventArgs.Empty);

			// Clears the previous item's state so nothing from an earlier load survives if the new
			// object is neither an SEItem nor a MediaItems.
			oldMeiS = "";
			mei = null;
			oldMei = null;
			oldTitle = null;

            ID.TC = 0;

            // Les propri√©t√©s pour tout le monde : 
			// r√©cup√©ration du SEI
			sei = myApp.wTVTProperties.objectEcranParam as SEItem;
			if (sei!=null)
			{				
				// The SEItem holds only a MediaItemID; the media item itself comes from the app's
				// mil lookup.
				mei = myApp.mil[sei.MediaItemID];
			}
			else
			{				
				mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
			}

			if (mei != null)
			{
				// A serialize/deserialize round trip yields an independent copy, so later edits to
				// mei do not show up in oldMei.
				oldMeiS = myApp.TVT.SerializeObject(mei);
				oldMei = new MediaItems();
				oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);

				ID.TC = mei.compteur;
                afficheVignette();
                // Remplissage des onglets
			}


			// All timecodes and flags are reset before being refilled, so a missing sei or mei
			// leaves them at zero or false.
			duration.TC = 0;
			duration.myBool = false;

			duration1.myBool = false;
			duration2.myBool = false;
			duration3.myBool = false;

			startTime.TC = 0;
			endTime.TC = 0;

			// play out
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
				// Skipped when neither sei nor a media item is found.
				duration.TC = mei.duration;
			}


			// Planning controls are cleared first; only arguments found in condSEI below set them
			// again.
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

					// UV feature
					duration1.myBool = mei._mustRePublish;
					duration3.myBool = mei._mustRePublish1;

					// The page heading falls back to the file name when no title is set.
					if (((mei.title == null) || (mei.title == "")))
					{
						this.videoName.Text = mei.name;
					}
					else
					{
						this.videoName.Text = mei.title;
					}

					oldTitle = this.videoName.Text;
					filename = myApp.getFullName(mei.compteur, false, false);

					m_Title.Text = mei.title;
					Description.Text = mei.description;
					m_filename.Text = filename;

					// Bits 2 and 3 of var4 drive the two audience boxes; updateParams writes them
					// back with the same bit numbers.
					bool bb = myApp.getBitFromValue(mei.var4, 2);
					if (bb) audienceCheckBox.IsChecked = true;
					else audienceCheckBox.IsChecked = false;

					bb = myApp.getBitFromValue(mei.var4, 3);
					if (bb) audienceCheckBox1.IsChecked = true;
					else audienceCheckBox1.IsChecked = false;

					// Planning depuis 1.8.4
					int nbArg = myApp.getNumberOfArgument(mei.condSEI);
					// Arguments are read in a fixed order: st, et, sd, ed, jj, then calendar
					// dates. curArg moves on only when the expected prefix matches, so a missing
					// one is skipped and the next prefix is tried at the same position.
					int curArg = 0;
					if (nbArg > 0)
					{
						bool bbb;
						DateTime dt; 
						String arg;
						String arg0;
						String arg1;

						arg = myApp.getSubArgument(mei.condSEI, curArg, nbArg);
						// An argument must be longer than its three-character prefix; a bare "st:"
						// is not taken as a start time.
						if (arg.Length > 3)
						{
							arg0 = arg.Substring(0, 3);
							if (arg0 == "st:")
							{
								arg1 = arg.Substring(3);
								int mTime = Int32.Parse(arg1);
								// The value is minutes since midnight on today's date; e.g. 845
								// gives 845/60 = 14 and 845%60 = 5, so 14:05. A non-numeric value
								// throws into the catch below, and the remaining steps are
								// skipped.
								dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, mTime / 60, mTime % 60, 0);
								TimeStart.Value = dt;
								curArg++;
							}
						}

						arg = myApp.getSubArgument(mei.condSEI, curArg, nbArg);
						if (arg.Length > 3)
						{
							arg0 = arg.Substring(0, 3);
							if (arg0 == "et:")
							{
								arg1 = arg.Substring(3);
								int mTime = Int32.Parse(arg1);
								dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, mTime / 60, mTime % 60, 0);
								TimeEnd.Value = dt;
								curArg++;
							}
						}

						arg = myApp.getSubArgument(mei.condSEI, curArg, nbArg);
						if (arg.Length > 3)
						{
							arg0 = arg.Substring(0, 3);
							if (arg0 == "sd:")
							{
								arg1 = arg.Substring(3);
								CultureInfo ci = new CultureInfo("fr-FR");
								// Dates are stored day first; the "d/M/yyyy" pattern also reads
								// the two-digit "dd/MM/yyyy" form that updateParams writes.
								dt = DateTime.ParseExact(arg1, "d/M/yyyy", ci);
								dateTimeInputStart.Value = dt;
								curArg++;
							}
						}

						arg = myApp.getSubArgument(mei.condSEI, curArg, nbArg);
						if (arg.Length > 3)
						{
							arg0 = arg.Substring(0, 3);
							if (arg0 == "ed:")
							{
								arg1 = arg.Substring(3);
								CultureInfo ci = new CultureInfo("fr-FR");
								dt = DateTime.ParseExact(arg1, "d/M/yyyy", ci);
								dateTimeInputEnd.Value = dt;
								curArg++;
							}
						}

						arg = myApp.getSubArgument(mei.condSEI, curArg, nbArg);
						if (arg.Length > 3)
						{
							arg0 = arg.Substring(0, 3);
							if (arg0 == "jj:")
							{
								arg1 = arg.Substring(3);

								// A non-numeric weekday value leaves t at 0, so every day box ends
								// up unchecked.
								int t = 0;
								try
								{
									t = Int32.Parse(arg1);
								}
								catch { }

								bbb = myApp.getBitFromValue(t, 1);
								cs1.IsChecked = bbb;

								bbb = myApp.getBitFromValue(t, 2);
								cs2.IsChecked = bbb;

								bbb = myApp.getBitFromValue(t, 3);
								cs3.IsChecked = bbb;

								bbb = myApp.getBitFromValue(t, 4);
								cs4.IsChecked = bbb;

								bbb = myApp.getBitFromValue(t, 5);
								cs5.IsChecked = bbb;

								bbb = myApp.getBitFromValue(t, 6);
								cs6.IsChecked = bbb;

								// cs7 is bit 0 and cs1 to cs6 are bits 1 to 6; updateParams uses
								// the same mapping.
								bbb = myApp.getBitFromValue(t, 0);
								cs7.IsChecked = bbb;


								curArg++;
							}
						}

						Microsoft.Windows.Controls.SelectedDatesCollection sdc = myCalendar.SelectedDates;
						DateTime start = DateTime.Now;
						DateTime stop = DateTime.Now;

						// Remaining arguments are calendar dates. A plain date selects that day
						// and becomes the range start. A "-date" marks the day after a run that
						// began at the last plain date.
						for (int i = curArg; i < nbArg; i++)
						{
							arg = myApp.getSubArgument(mei.condSEI, i, nbArg);
							if (arg != "")
							{
								if (arg[0] == '-')
								{
									arg = arg.Substring(1);
									CultureInfo ci = new CultureInfo("fr-FR");
									stop = DateTime.ParseExact(arg, "d/M/yyyy", ci);

									// Adds the days strictly between start and stop. E.g.
									// "03/05/2024,-06/05/2024" selects the 3rd from the plain
									// date, then the 4th and 5th here; the 6th hits stop and ends
									// the loop. A run is capped at 365 days.
									for (int j = 0; j < 365; j++)
									{
										DateTime dt1 = start.AddDays(j);
										if (dt1 == stop) break;
										if (j != 0)  sdc.Add(dt1);
									}
								}
								else
								{
									CultureInfo ci = new CultureInfo("fr-FR");
									start = DateTime.ParseExact(arg, "d/M/yyyy", ci);
									sdc.Add(start);
								}
							}
						}
					}
				}

				listUser.ItemsSource = mei.slRightL;

			}
			catch (Exception esp)
			{
				myApp.errorC = "Exception:" + esp.Message.ToString();
			}


			if (myApp.myTVTUser != null)
			{
				// When a user is logged in, a remembered tab index of 4 is replaced by the first
				// tab.
				if (selIndex == 4) selIndex = 0;
			}

			myTabControl.SelectedIndex = selIndex;
			
			myApp.wTVTProperties.subT.Content = myApp.TVT.getMessage(1190);

			// From here on, tab changes made by the user are remembered in selIndex.
			modeRun = 1;
		}

		private void OnlyOnceClick1(object sender, RoutedEventArgs e)
		{
			if (mei != null)
			{
				bool bo = duration1.myBool;
				// Copies the checkbox state bound to duration1 onto the media item's flag.
				if (mei._mustRePublish != bo)
				{
					mei._mustRePublish = bo;
				}
			}
		}

		private void OnlyOnceClick3(object sender, RoutedEventArgs e)
		{
			if (mei != null)
			{
				bool bo = duration3.myBool;
				if (mei._mustRePublish1 != bo)
				{
					mei._mustRePublish1 = bo;
				}
			}
		}

		private void demarrePPT()
		{
			// Looks for the viewer under Program Files, then Program Files (x86), trying the
			// Office12 folder, then Office15, then Office14. The first existing path wins.
			String programFiles = System.Environment.GetEnvironmentVariable("ProgramFiles");
			String programFiles12 = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
			String pptPath = @"Microsoft Office\Office12\PPTVIEW.EXE1";
			String castPath = null;

			if (programFiles != null)
			{
				castPath = programFiles + @"\" + pptPath;
				if (myApp.TVT.isFileExist(castPath))
				{
				}
				else castPath = null;
			}

			if ((castPath == null) && (programFiles12 != null))
			{
				castPath = programFiles12 + @"\" + pptPath;
				if (myApp.TVT.isFileExist(castPath))
				{
				}
				else castPath = null;
			}

			if (castPath == null)
			{
				pptPath = @"Microsoft Office\Office15\PPTVIEW.EXE";
				if (programFiles != null)
				{
					castPath = programFiles + @"\" + pptPath;
					if (myApp.TVT.isFileExist(castPath))
					{
					}
					else castPath = null;
				}

				if ((castPath == null) && (programFiles12 != null))
				{
					castPath = programFiles12 + @"\" + pptPath;
					if (myApp.TVT.isFileExist(castPath))
					{
					}
					else castPath = null;
				}

			}

			if (castPath == null)
			{
				pptPath = @"Microsoft Office\Office14\PPTVIEW.EXE";
				if (programFiles != null)
				{
					castPath = programFiles + @"\" + pptPath;
					if (myApp.TVT.isFileExist(castPath))
					{
					}
					else castPath = null;
				}

				if ((castPath == null) && (programFiles12 != null))
				{
					castPath = programFiles12 + @"\" + pptPath;
					if (myApp.TVT.isFileExist(castPath))
					{
					}
					else castPath = null;
				}
			}
			
			// With no viewer found, nothing is started.
			if (castPath == null)
			{
                myApp.TVT.getMessage(410);
			}
			else
			{
				ProcessStartInfo psInfo = new ProcessStartInfo();
				psInfo.FileName = castPath;
				String fn = filename;
                // Except in modeServer 0 and 3, the file is first downloaded using the main window
                // handle, and the local copy under the user directory is opened instead of
                // filename.
                if ((myApp.TVT.modeServer != 0) && (myApp.TVT.modeServer != 3))
                {
                    if (mei != null)
                    {
                        if (mei.compteur != 0)
                        {
                            System.Windows.Interop.HwndSource pdFichier = (System.Windows.PresentationSource.FromVisual(App.Current.MainWindow)) as System.Windows.Interop.HwndSource;
                            // Update du fichier si en mode server
                            myApp.downloadFichierDepuisServer(mei.compteur, (int)pdFichier.Handle);
                            // Une fois mis √† jour en mode server, on prend le fichier local
                            fn = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(mei.compteur, true, false);
                        }
                    }
                }

                // The short path goes to the viewer as its only argument. If GetShortPathName
                // fails, the buffer stays empty and the viewer starts with no file.
                StringBuilder shortPath = new StringBuilder(255);
				GetShortPathName(fn, shortPath, shortPath.Capacity);
				psInfo.Arguments = shortPath.ToString();

				Process proc = null;
				// The process handle is released right away; the viewer keeps running on its own.
				psInfo.UseShellExecute = true;
				proc = Process.Start(psInfo);
				proc.Close();
				proc.Dispose();
				proc = null;
			}

		}
		
		public void updateParams()
		{

			var ci = new CultureInfo("fr-FR");
			DateTime dt;
			int t;
			Microsoft.Windows.Controls.SelectedDatesCollection  sdc;

			// Construction des param√®tres 
			if (mei != null)
			{
				// Copies the edited text fields and audience bits into mei before comparing it
				// with the snapshot.
				mei.paramSEI = "";
				mei.title = m_Title.Text;
				mei.description = Description.Text;

				bool bb = false;
				if (audienceCheckBox.IsChecked == true) bb = true;
				mei.var4 = myApp.setValueFromBit(mei.var4, 2, bb);
				bb = false;
				if (audienceCheckBox1.IsChecked == true) bb = true;
				mei.var4 = myApp.setValueFromBit(mei.var4, 3, bb);
				mei.faitArgument();
			}


			// paramMEISEL = duration, argument en minutes
			String paramMEISEL = "";

			// Times are stored as minutes since midnight, e.g. 09:30 gives 9*60+30 = 570 and the
			// argument ",st:570".
			if (TimeStart.Value.HasValue)
			{
				dt = TimeStart.Value.Value;
				int tt = dt.Hour * 60 + dt.Minute; // en minutes
				paramMEISEL = paramMEISEL + ",st:" + tt.ToString();
			}

			if (TimeEnd.Value.HasValue)
			{
				dt = TimeEnd.Value.Value;
				int tt = dt.Hour * 60 + dt.Minute; // en minutes
				paramMEISEL = paramMEISEL + ",et:" + tt.ToString();
			}

			// Date arguments are written as dd/MM/yyyy in the French culture, matching the parser
			// in Page_Loaded.
			if (dateTimeInputStart.Value.HasValue)
			{
				dt = dateTimeInputStart.Value.Value;
				String st = dt.ToString("dd/MM/yyyy", ci);
				paramMEISEL = paramMEISEL + ",sd:" + st;
			}

			if (dateTimeInputEnd.Value.HasValue)
			{
				dt = dateTimeInputEnd.Value.Value;
				String st = dt.ToString("dd/MM/yyyy", ci);
				paramMEISEL = paramMEISEL + ",ed:" + st;
			}

			// Builds the weekday bit mask from the seven boxes; with none checked, no jj argument
			// is written.
			t = 0;
			if (cs1.IsChecked == true) t = myApp.setValueFromBit(t, 1, true);
			if (cs2.IsChecked == true) t = myApp.setValueFromBit(t, 2, true);
			if (cs3.IsChecked == true) t = myApp.setValueFromBit(t, 3, true);
			if (cs4.IsChecked == true) t = myApp.setValueFromBit(t, 4, true);
			if (cs5.IsChecked == true) t = myApp.setValueFromBit(t, 5, true);
			if (cs6.IsChecked == true) t = myApp.setValueFromBit(t, 6, true);
			if (cs7.IsChecked == true) t = myApp.setValueFromBit(t, 0, true);

			if (t != 0)
			{
				paramMEISEL = paramMEISEL + ",jj:" + t.ToString();
			}

			// Gestion du calendrier 
			sdc = myCalendar.SelectedDates;
			// Collapses runs of consecutive selected dates into "start,-dayAfterEnd". E.g. 3rd,
			// 4th, 5th and 10th encode as "03/..,-06/..,10/..". Only dates that follow one another
			// in the collection's order count as a run.
			if (sdc != null)
			{
				// A sentinel start far in the past, so the first selected date never matches start
				// or start plus one day.
				DateTime start = new DateTime(2000, 1, 1);
				DateTime stop;
				int max = sdc.Count;
				int j = 1;
				for (int i = 0; i < max; i++)
				{
					stop = start;
					// A date equal to start is skipped, so a repeat of the run's first day adds
					// nothing.
					if (sdc[i] != stop)
					{
						stop = start.AddDays(j);
						if (sdc[i] != stop)
						{
							start = sdc[i];
							if (j != 1)
							{
								String st1 = stop.ToString("dd/MM/yyyy", ci);
								paramMEISEL = paramMEISEL + ",-" + st1;
								paramMEISEL = paramMEISEL + "," + start.ToString("dd/MM/yyyy", ci);
							}
							else
							{
								String st1 = start.ToString("dd/MM/yyyy", ci);
								paramMEISEL = paramMEISEL + "," + st1;
							}
							j = 1;
						}
						else
						{
							j++;
						}
					}
				}
				// Closes a run still open after the last date by writing its day-after marker.
				if (j != 1)
				{
					stop = start.AddDays(j);
					String st1 = stop.ToString("dd/MM/yyyy", ci);
					paramMEISEL = paramMEISEL + ",-" + st1;
				}
			}

			Boolean updateS = false;
			// Every argument was appended with a leading comma; removing the first one gives the
			// stored form.
			if (paramMEISEL != "") paramMEISEL = paramMEISEL.Substring(1);
			if (mei != null)
			{
				// updateS records a change to the planning string so the scheduler is refreshed at
				// the end.
				if (paramMEISEL != mei.condSEI)
				{
					mei.condSEI = null;
					mei.condSEI = paramMEISEL;
					updateS = true;
				}

				if (!mei.compare(oldMei))
				{
					// On v√©rifie l'acc√®s du param√®tre
					if (!myApp.autoriseMediaItems(mei, false))
					{
						// Access refused: edits are taken back from oldMei, a message is shown,
						// and the method returns before the scheduler refresh.
						mei.takeBackEdits(oldMei);
						myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
						return;
					}
					// Marks the item changed before it is saved through updateModifsMediaItems.
					mei.change = true;
					myApp.updateModifsMediaItems(mei, true, false);
					// The tree node is rebuilt only when the title differs from the one last
					// loaded or saved.
					if (mei.title != oldTitle)
					{
						myApp.W1.changeNode(mei);
					}
					if (sei != null) myApp.updateSEFromSEItem(sei);
					// The snapshot is taken again, so the next call compares against what was just
					// saved.
					oldMeiS = myApp.TVT.SerializeObject(mei);
					oldMei = new MediaItems();
					oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);
					ID.TC = mei.compteur;
					oldTitle = this.videoName.Text;
				}
			}
			if (updateS)
			{
				if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSchedulerElements(false);
			}
		}


		private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Tab changes made while the page is loading are not remembered.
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
			// Opens the media item through updateMedia only when autoriseMediaItems passes.
			if (!myApp.autoriseMediaItems(mei, true)) return;
			myApp.updateMedia(mei);
		}

		private void clickEdit(object sender, RoutedEventArgs e)
		{
			String fn = filename;
			// Uses the same server-mode download and local path as demarrePPT, then opens the file
			// with its associated program.
			if ((myApp.TVT.modeServer != 0) && (myApp.TVT.modeServer != 3))
			{
				if (mei != null)
				{
					if (mei.compteur != 0)
					{
						System.Windows.Interop.HwndSource pdFichier = (System.Windows.PresentationSource.FromVisual(App.Current.MainWindow)) as System.Windows.Interop.HwndSource;
						// Update du fichier si en mode server
						myApp.downloadFichierDepuisServer(mei.compteur, (int)pdFichier.Handle);
						// Une fois mis √† jour en mode server, on prend le fichier local
						fn = myApp.TVT.BraraLinLocalUserDirectory + "\\videos\\" + myApp.getFullName(mei.compteur, true, false);
					}
				}
			}

			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(fn) { UseShellExecute = true });
		}

		private void clickEdit(int numeroPage)
		{
			if (!myApp.autoriseMediaItems(mei, true)) return;

			if (myApp.myTVTUser != null)
			{
				// Users with bit 0 of flag set skip the rights check; for others, a non-zero
				// rights[8] blocks page editing with message 490.
				if ((myApp.myTVTUser.flag & 0x1) == 0)
				{
					if (myApp.myTVTUser.R.rights[8] != 0)
					{
						myApp.TVTMessageBox(myApp.TVT.getMessage(490));
						return;
					}
				}
			}
			
			// numeroPage comes from the double-clicked thumbnail in ldd.
			myApp.handleDoubleClick(mei, numeroPage);
		}

		
		private void clickApply(object sender, RoutedEventArgs e)
		{
			updateParams();

			// MasterMode 0 refreshes the grid only. Any other value refreshes it with a different
			// code and also updates the schedule group.
			switch (QuaviZo.sources.ScheduleSettings.MasterMode)
			{
				case 0:
					// mode maitre uniquement
					myApp.W1.updateGrille(1, false, 18);
					break;
				default:
					myApp.W1.updateGrille(1, false, 19);
					myApp.updateScheduleGroup(false);
					break;
			}
			
		}

		private void clickClear(object sender, RoutedEventArgs e)
		{
			// Clears times, dates and calendar but not the weekday boxes, so a jj argument can
			// remain after updateParams.
			TimeStart.Value = null;
			TimeEnd.Value = null;
			dateTimeInputStart.Value = null;
			dateTimeInputEnd.Value= null;
			myCalendar.SelectedDates.Clear();
			updateParams();
		}

		private void OnlyOnceClick(object sender, RoutedEventArgs e)
		{
			if (sei != null)
			{
				// Writes the bound checkbox state to the SEItem, rebuilds its argument string and
				// pushes the item to the scheduler when one exists.
				bool bo = duration.myBool;
				if (sei.uneFois != bo)
				{
					sei.uneFois = bo;
				}
				sei.faitArgument();
				if ((myApp.W1 != null) && (myApp.W1.MyScheduler != null)) myApp.W1.MyScheduler.updateSEItem(sei);
			}
		}

		private void clickAddUser(object sender, RoutedEventArgs e)
		{
			int userid = 0;

			if (myApp.myTVTUser != null) userid = myApp.myTVTUser.Compteur;

			choixUsers ecID = new choixUsers(userid);
			ecID.Owner = System.Windows.Application.Current.MainWindow;
			ecID.ShowDialog();

			// A non-zero com is the user picked in the dialog; that user is added with right 0 and
			// the list is rebound so the new entry shows.
			if (ecID.com != 0)
			{
				SElementRights seR = new SElementRights();
				seR._userID = ecID.com;
				seR._right = 0;
				mei._slRightL.Add(seR);

				listUser.ItemsSource = null;
				listUser.ItemsSource = mei.slRightL;
			}
		}


		private void ClickDelete(object sender, RoutedEventArgs e)
		{
			if (listUser.SelectedItem != null)
			{
				SElementRights t = listUser.SelectedItem as SElementRights;
				// Entries with _userID 0 cannot be removed here.
				if (t._userID != 0)
				{
					mei.slRightL.Remove(t);
					listUser.ItemsSource = null;
					listUser.ItemsSource = mei.slRightL;
				}
			}
		}

		private void ClickDeleteAll(object sender, RoutedEventArgs e)
		{
			listUser.ItemsSource = null;
			// Replaces the rights list with an empty one; the list view keeps no source until the
			// page loads again.
			mei._slRightL = new List<SElementRights>();
		}

		private void clickPreview(object sender, RoutedEventArgs e)
		{
			if (myApp.myTVTUser != null)
			{
				// Same rights check as page editing, but against rights[5].
				if ((myApp.myTVTUser.flag & 0x1) == 0)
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

		private void ldd(object sender, MouseButtonEventArgs  e)
		{
			VignetteEmission tt = vignetteListBox.SelectedItem as VignetteEmission;
			if (tt != null)
			{
				// Double-clicking a thumbnail opens that page of the item, subject to the checks
				// in clickEdit.
				clickEdit(tt._numeroPage);
			}
		}

		private void clicksync(object sender, RoutedEventArgs e)
		{
			// selectionne Ce MediaItem dans syncro
			if (mei != null)
				 myApp.W1.myLoadOnDemand.myselectItem(mei);

			// After selecting the item in the load-on-demand view, the main window switches to its
			// tabProperties2 tab.
			myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
			// puis sauter √† l'onglet sync
		}

		private void clickApply1(object sender, MouseEventArgs e)
		{
			// Mouse-event version of the apply action; it saves through updateParams but does not
			// refresh the grid.
			updateParams();
		}

	}
}
