/*
 * Edits one schedule element (SElement) taken from the properties window: linking mode, repetition
 * interval and limit, extra repetition times, link to a parent element and per-user rights.
 * Page_Loaded fetches the element and calls metParams, which copies its fields into the controls
 * and sends its video files to the Medialooks window. Handlers write control values back into the
 * element, then call updateParams, which rebuilds the element's argument, refreshes the scheduler
 * and reloads the controls through metParams. Times are minutes from midnight, values above 1440
 * meaning the next day, shown as times on 1 January 1900.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Xml.Serialization;
using Microsoft.Win32;
using Microsoft.Windows.Controls;
using System.ServiceProcess;
using System.Net.Sockets;

namespace QuaviZo.sources
{
	/// <summary>
	/// Interaction logic for PropertiesSE.xaml
	/// </summary>
	public partial class PropertiesSE : CustomPage
	{
		private App myApp;
		public static Boolean BooleanTrue = true;
		public static Boolean BooleanFalse = false;
		/// <summary>
		/// Holds the two time-of-day values on the repetition tab, the interval (MDate1) and the
		/// end limit (MDate2); the page is its own DataContext.
		/// </summary>
		public myBool Dates { get; set; }

		/// <summary>
		/// Static, so the last selected tab is shared by every instance and restored the next time
		/// the page loads.
		/// </summary>
		private static int selIndex = 0;

		/// <summary>
		/// Read-only dependency property: SE is set through the key from within this assembly,
		/// while bindings read it through SEProperty.
		/// </summary>
		private static readonly DependencyPropertyKey SEPropertyKey = DependencyProperty.RegisterReadOnly("SE", typeof(SElement), typeof(PropertiesSE), new UIPropertyMetadata(null));
		public SElement SE
		{
			get { return (SElement)GetValue(SEProperty); }
			internal set { SetValue(SEPropertyKey, value); }
		}
		public static readonly DependencyProperty SEProperty = SEPropertyKey.DependencyProperty;

		/// <summary>
		/// Rows of the extra repetition times grid; rebuilt from SE.repet by metParams, emptied by
		/// clickClear and read back by clickApply.
		/// </summary>
		List<dataGridHours> l = new List<dataGridHours>();

		/// <summary>
		/// Stays 0 until Page_Loaded has restored the tab, so selection changes raised before that
		/// do not overwrite selIndex.
		/// </summary>
		public int modeRun = 0;

		public PropertiesSE()
		{
			modeRun = 0;
			Dates = new myBool();
			InitializeComponent();
			myApp = System.Windows.Application.Current as App;
			if (myApp.modeNORVANIX2)
			{
				tabProperties2.Visibility = Visibility.Hidden;
				tabProperties3.Visibility = Visibility.Hidden;
			}
			DataContext = this;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			myApp.getWMainPage(this, new EventArgs());
			// If the properties window holds something other than an SElement, SE becomes null and
			// metParams skips the form fields.
			SE = myApp.wTELREVEXProperties.objectEcranParam as SElement;
			myTabControl.SelectedIndex = selIndex;
			modeRun = 1;
			metParams();
		}

		private void metParams()
		{
			if (SE != null)
			{
				try
				{
					ScheduleLevels sl = myApp.sll[myApp.selectedScheduleLevel];
					// The second tab is only enabled for schedule levels other than 0.
					if (sl.level == 0)
					{
						tabProperties2.IsEnabled = false;
					}
					else
					{
						tabProperties2.IsEnabled = true;
					}

					// lie holds the counter of the linked parent element, 0 when unlinked; it
					// decides which of Connect or Disconnect shows and which state message
					// appears.
					if (SE.lie == 0)
					{
						Connect.Visibility = Visibility.Visible;
						Disconnect.Visibility = Visibility.Hidden;
						State.Text = myApp.TELREVEX.getMessage(211);
					}
					else
					{
						Connect.Visibility = Visibility.Hidden;
						Disconnect.Visibility = Visibility.Visible;
						State.Text = myApp.TELREVEX.getMessage(212);
					}

					// modeLiaison 1 to 6 checks P2 to P7; 0 and any other value fall back to P1.
					switch (SE.modeLiaison)
					{
						default:
							P1.IsChecked = true;
							break;
						case 1:
							P2.IsChecked = true;
							break;
						case 2:
							P3.IsChecked = true;
							break;
						case 3:
							P4.IsChecked = true;
							break;
						case 4:
							P5.IsChecked = true;
							break;
						case 5:
							P6.IsChecked = true;
							break;
						case 6:
							P7.IsChecked = true;
							break;
					}
					Num.Text = SE.numModeLiaison.ToString();

					DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
					// toutesles is the interval in minutes, e.g. 90 shows as 01:30; 0 shows as
					// 00:00.
					if (SE.toutesles != 0)
					{
						Dates.MDate1 = new DateTime(1900, 1, 1, SE.toutesles / 60, SE.toutesles % 60, 0);
					}
					else
					{
						Dates.MDate1 = dt;
					}
					// jusqua may pass 1440 to mean the next day, e.g. 1560 shows as 02:00.
					if (SE.jusqua != 0)
					{
						if (SE.jusqua > 1440)
						{
							Dates.MDate2 = new DateTime(1900, 1, 1, (SE.jusqua - 1440) / 60, (SE.jusqua - 1440) % 60, 0);
						}
						else
						{
							Dates.MDate2 = new DateTime(1900, 1, 1, SE.jusqua / 60, SE.jusqua % 60, 0);
						}
					}
					else
					{
						Dates.MDate2 = dt;
					}

					l = new List<dataGridHours>();
					if (SE.repet != null && SE.repet.Count > 0)
					{
						dataGridHours t;
						for (int ct = 0; ct < SE.repet.Count; ct++)
						{
							t = new dataGridHours();
							// Same next-day unfolding as jusqua: 1500 becomes 60 minutes, that is
							// 01:00.
							if (SE.repet[ct] > 1440)
							{
								t.Hour = SE.repet[ct] - 1440;
							}
							else
							{
								t.Hour = SE.repet[ct];
							}
							l.Add(t);
						}
					}

					// ItemsSource is cleared first so the grid re-reads a list that raises no
					// change notifications.
					maDataGrid.ItemsSource = null;
					maDataGrid.ItemsSource = l;

					listUser.ItemsSource = null;
					listUser.ItemsSource = SE.seRightL;

				}
				catch (Exception err1)
				{
					myApp.TELREVEXMessageBox(err1.Message.ToString() + " 27");
				}
			}

			// Video files are only sent when the Medialooks window exists, i.e. its handle is
			// non-zero.
			if (myApp.W1 != null && myApp.W1.hwndMedialooks != 0)
			{
				if (SE != null && SE._seil != null && SE._seil.Count > 0)
				{
					List<medialooksExchangeLigne> ll = new List<medialooksExchangeLigne>();
					for (int i = 0; i < SE._seil.Count; i++)
					{
						// An error on one item is swallowed so the remaining items are still
						// collected.
						try
						{
							switch (SE._seil[i].typeSEI)
							{
								case 1: // video
									medialooksExchangeLigne mel = putFiles(SE._seil[i], 1, SE._seil[i].CompteurSEI, 0);
									if (mel != null) ll.Add(mel);
									break;

								// A group adds one line per item, loading its items on first use;
								// each line carries the group's counter and the item's position in
								// the group.
								case 2: // groupe
									if (myApp.sgl.ContainsKey(SE._seil[i].MediaItemID))
									{
										ScheduleGroups sg = myApp.sgl[SE._seil[i].MediaItemID];
										if (!sg.loaded) myApp.readAllSEItemOfScheduleGroup(sg);
										if (sg._seil.Count > 0)
										{
											for (int j = 0; j < sg._seil.Count; j++)
											{
												medialooksExchangeLigne ml = putFiles(sg._seil[j], 2, sg.compteur, j);
												if (ml != null) ll.Add(ml);
											}
										}
									}
									break;
							}
						}
						catch { }
					}
					// The list is sent even if every item was skipped, with type 4 and the
					// element's counter.
					myApp.W1.setFilesMedialooks(ll, 4, SE.CompteurSE);
				}
			}
		}

		/// <summary>
		/// In/out points cannot be changed on this element: whatever Medialooks reports, only a
		/// warning is shown and nothing is stored.
		/// </summary>
		public void updatePEPSFromMedialooks(medialooksExchange gp)
		{
			// Les points d'entrée et de sortie n'existent pas pour les TimeBlocks
			System.Windows.MessageBox.Show("you cannot modify inPoint or outPoint from TimeBlock. Please modify them from video properties or group properties");
		}

		/// <summary>
		/// Builds a line only for media items of type 1, otherwise returns null. In/out points come
		/// from the SEItem when either is non-zero, else from the media item when either of its
		/// values is non-zero.
		/// </summary>
		public medialooksExchangeLigne putFiles(SEItem se, int type, int compteur, int place)
		{
			medialooksExchangeLigne ml = null;
			MediaItems mli = myApp.mil[se.MediaItemID];
			if (mli.type == 1)
			{
				ml = new medialooksExchangeLigne();
				ml.filename = myApp.getFullName(mli.compteur, false, false);
				ml.type = type;
				ml.compteur = compteur;
				ml.place = place;
				if (se._var1 != 0 || se._var2 != 0) // a priori ce n'est jamais le cas pour un groupe
				{
					ml.pe = se._var1;
					ml.ps = se._var2;
				}
				else
				{
					if (mli.var1 != 0 || mli.var2 != 0)
					{
						ml.pe = mli.var1;
						ml.ps = mli.var2;
					}
				}
			}
			return ml;
		}

		/// <summary>
		/// The argument is rebuilt before the scheduler redraws, and metParams then reloads the
		/// controls from the updated element.
		/// </summary>
		private void updateParams()
		{
			SE.faitArgument();
			if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(true);
			metParams();
		}

		private void startTimeLBD(object sender, MouseButtonEventArgs e)
		{
			AskOneTime w2 = new AskOneTime(myApp.TELREVEX.getMessage(408), SE.StartTime, false, false);
			w2.Owner = System.Windows.Application.Current.MainWindow;
			w2.ShowDialog();
			if (w2.com == 1)
			{
				Boolean passer = true;
				// When the new start is at or after the current end, the end moves to keep the old
				// duration, capped at the end of the day; e.g. 10:00-10:30 with new start 11:00
				// gives 11:00-11:30.
				if (w2.res >= SE._EndTime)
				{
					// on recalcule l'endtime comme s'il suivait au plus proche le starttime
					SE.firstOldStartTime = SE._StartTime;
					SE.firstOldEndTime = SE._EndTime;
					TimeSpan ts = SE._EndTime.Subtract(SE._StartTime);
					SE.EndTime = w2.res.Add(ts);
					if (SE.EndTime > myApp.heureFinJournee())
					{
						SE.EndTime = myApp.heureFinJournee();
					}
					SE.StartTime = w2.res;
				}

				// passer is always true, so the start is written here in every case, then the
				// scheduler validates and redraws.
				if (passer)
				{
					SE.firstOldStartTime = SE._StartTime;
					SE.firstOldEndTime = SE._EndTime;
					SE.StartTime = w2.res;
					if (myApp.W1.MyScheduler != null)
					{
						myApp.W1.MyScheduler.valideSE();
						myApp.W1.MyScheduler.updateSchedulerElements(true);
					}
				}
			}
		}

		private void endTimeLBD(object sender, MouseButtonEventArgs e)
		{
			AskOneTime w2 = new AskOneTime(myApp.TELREVEX.getMessage(408), SE.EndTime, false, true);
			w2.Owner = System.Windows.Application.Current.MainWindow;
			w2.ShowDialog();
			if (w2.com == 1)
			{
				// An end at or before the start is refused with message 1139; an accepted end is
				// capped at the end of the day.
				if (w2.res > SE._StartTime)
				{
					// on refuse de rentrer un endtime inferieur au starttime
					SE.firstOldStartTime = SE._StartTime;
					SE.firstOldEndTime = SE._EndTime;
					SE.EndTime = w2.res;
					if (SE.EndTime > myApp.heureFinJournee())
					{
						SE.EndTime = myApp.heureFinJournee();
					}
					if (myApp.W1.MyScheduler != null)
					{
						myApp.W1.MyScheduler.valideSE();
						myApp.W1.MyScheduler.updateSchedulerElements(true);
					}
				}
				else
				{
					myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(1139));
				}
			}
		}

		private void OnCycleMode(object sender, RoutedEventArgs e)
		{
			if (SE != null)
			{
				if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(true);
			}
		}

		private void OnRealSize(object sender, RoutedEventArgs e)
		{
			if (SE != null)
			{
				if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(true);
			}
		}

		private void OnSizeChanged(object sender, RoutedEventArgs e)
		{
			if (SE != null)
			{
				// While cycle mode is on, a size change forces the cycle option back on and
				// size-to-content off before the update.
				if (SE.modeCycle1)
				{
					modeCycleYes.IsChecked = true;
					sizeToContent.IsChecked = false;
					updateParams();
				}
				else 
				{
					updateParams();
				}
			}
		}

		private void clickApply(object sender, RoutedEventArgs e)
		{
			// If several buttons were checked the last one wins; unparsable Num text keeps the old
			// numModeLiaison.
			if (P1.IsChecked == true) SE.modeLiaison = 0;
			if (P2.IsChecked == true) SE.modeLiaison = 1;
			if (P3.IsChecked == true) SE.modeLiaison = 2;
			if (P4.IsChecked == true) SE.modeLiaison = 3;
			if (P5.IsChecked == true) SE.modeLiaison = 4;
			if (P6.IsChecked == true) SE.modeLiaison = 5;
			if (P7.IsChecked == true) SE.modeLiaison = 6;
			int numLiaison;
			if (Int32.TryParse(Num.Text, out numLiaison)) SE.numModeLiaison = numLiaison;

			// gestion du toutes les
			int val = 0;
			int val1 = 0;
			DateTime dt1 = Dates.MDate1;
			val = dt1.Hour;
			val1 = dt1.Minute;
			// The interval becomes minutes; one shorter than the element's duration is refused
			// with message 419 and reset to 0, e.g. 00:20 for a 30-minute element.
			if (val != 0 || val1 != 0)
			{
				val = val * 60 + val1;
			}
			else
			{
				val = 0;
			}
			if (val != 0)
			{
				TimeSpan ts = SE._EndTime.Subtract(SE._StartTime);
				if (val < ts.TotalMinutes)
				{
					// forcement en dessous de la durée d'un evenement
					myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(419));
					Dates.MDate1 = new DateTime(1900, 1, 1, 0, 0, 0);
					val = 0;
				}
			}
			SE.toutesles = val;

			// le jusqu a bien forcement après le toutes les
			if (SE.toutesles != 0)
			{
				// The limit applies only with an interval; hours up to startHour count as the next
				// day and the result is capped at startHour + nbHours. With startHour 6 and
				// nbHours 20, 02:30 gives 1590, capped to 1560, shown as 02:00.
				dt1 = Dates.MDate2;
				val = dt1.Hour;
				val1 = dt1.Minute;
				if (val != 0 || val1 != 0)
				{
					if (val <= ScheduleSettings.startHour)
					{
						val = val + 24;
					}
					val = val * 60 + val1;
					int val_maxi = (int)(ScheduleSettings.startHour + ScheduleSettings.nbHours) * 60;
					if (val > val_maxi)
					{
						val = val_maxi;
					}
					SE.jusqua = val;

					if (SE.jusqua > 1440)
					{
						Dates.MDate2 = new DateTime(1900, 1, 1, (SE.jusqua - 1440) / 60, (SE.jusqua - 1440) % 60, 0);
					}
					else
					{
						Dates.MDate2 = new DateTime(1900, 1, 1, SE.jusqua / 60, SE.jusqua % 60, 0);
					}
				}
				else
				{
					// With no limit given it defaults to the end of the schedule day, shown modulo
					// 24 hours.
					SE.jusqua = (int)(ScheduleSettings.startHour + ScheduleSettings.nbHours) * 60;
					Dates.MDate2 = new DateTime(1900, 1, 1, (int)(ScheduleSettings.startHour + ScheduleSettings.nbHours) % 24, 0, 0);
				}
			}
			else
			{
				SE.jusqua = 0;
				Dates.MDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
			}

			// gestion des repets
			SE.repet = new List<int>();
			// Zero rows are dropped and times before startHour move to the next day; with
			// startHour 6, 120 (02:00) is stored as 1560.
			if (l.Count > 0)
			{
				for (int cl = 0; cl < l.Count; cl++)
				{
					int valeurT = l[cl].Hour;
					if (valeurT != 0)
					{
						if (valeurT < ScheduleSettings.startHour * 60)
						{
							valeurT = valeurT + 1440;
						}
						SE.repet.Add(valeurT);
					}
				}
			}

		
			updateParams();
		}

		private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (modeRun == 1)
			{
				selIndex = myTabControl.SelectedIndex;
			}
		}

		private void clickConnect(object sender, RoutedEventArgs e)
		{
			int cs = 0;
			// The parent is looked up in the schedule before the selected one, so with no
			// scheduler or selSchedule 0 nothing is linked and lie is reset.
			if (myApp.W1.MyScheduler != null) cs = myApp.W1.MyScheduler.selSchedule;
			if (cs > 0 && SE != null)
			{
				SElement p = myApp.chercheSElementPourHeritage(SE, cs - 1);
				if (p != null)
				{
					SE.lie = p.CompteurSE;
					SE._StartTime = p._StartTime;
					SE._EndTime = p._EndTime;

					SE.toutesles = p.toutesles;
					SE.jusqua = p.jusqua;
					// Times, interval, limit and repetitions are copied from the parent; repet now
					// refers to the parent's own list object.
					SE.repet = p.repet;

					Connect.Visibility = Visibility.Hidden;
					Disconnect.Visibility = Visibility.Visible;
					State.Text = myApp.TELREVEX.getMessage(212);

					updateParams();
				}
			}
			else
			{
				SE.lie = 0;
			}
		}

		private void clickDisConnect(object sender, RoutedEventArgs e)
		{
			SE.lie = 0;
			Connect.Visibility = Visibility.Visible;
			Disconnect.Visibility = Visibility.Hidden;
			State.Text = myApp.TELREVEX.getMessage(211);
			updateParams();
		}

		private void endTimeLBD1(object sender, MouseButtonEventArgs e)
		{
			AskOneTime w2 = new AskOneTime(myApp.TELREVEX.getMessage(408), Dates.MDate2, true, true);
			w2.Owner = System.Windows.Application.Current.MainWindow;
			w2.ShowDialog();
			if (w2.com == 1)
			{
				// Only the displayed value changes; SE gets it when Apply is pressed.
				Dates.MDate2 = new DateTime(1900, 1, 1, w2.res.Hour, w2.res.Minute, 0);
			}
		}

		private void startTimeLBD1(object sender, MouseButtonEventArgs e)
		{
			AskOneTime w2 = new AskOneTime(myApp.TELREVEX.getMessage(408), Dates.MDate1, true, false);
			w2.Owner = System.Windows.Application.Current.MainWindow;
			w2.ShowDialog();
			if (w2.com == 1)
			{
				Dates.MDate1 = new DateTime(1900, 1, 1, w2.res.Hour, w2.res.Minute, 0);
			}
		}

		private void clickClear(object sender, RoutedEventArgs e)
		{
			// Only the grid is emptied; SE.repet keeps its values until Apply rebuilds it from the
			// empty list.
			l = new List<dataGridHours>();
			maDataGrid.ItemsSource = l;
		}

		private void clickClear1(object sender, RoutedEventArgs e)
		{
			DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
			Dates.MDate1 = dt;
			Dates.MDate2 = dt;
		}

		private void clickAddUser(object sender, RoutedEventArgs e)
		{
			int idUser = 0;
			// The current user's counter, 0 if none, goes to the chooser; a returned com of 0 adds
			// nothing, otherwise a right of 0 is added for that user.
			if (myApp.myTELREVEXUser != null) idUser = myApp.myTELREVEXUser.Compteur;
			choixUsers w2 = new choixUsers(idUser);
			w2.Owner = System.Windows.Application.Current.MainWindow;
			w2.ShowDialog();
			if (w2.com != 0)
			{
				SElementRights seUtil = new SElementRights();
				seUtil._userID = w2.com;
				seUtil._right = 0;
				SE._seRightL.Add(seUtil);

				listUser.ItemsSource = null;
				listUser.ItemsSource = SE.seRightL;
			}
		}

		private void ClickDelete(object sender, RoutedEventArgs e)
		{
			if (listUser.SelectedItem != null)
			{
				SElementRights seUtil = listUser.SelectedItem as SElementRights;
				// Entries with user ID 0 are never removed here.
				if (seUtil._userID != 0)
				{
					SE.seRightL.Remove(seUtil);

					listUser.ItemsSource = null;
					listUser.ItemsSource = SE.seRightL;
				}
			}
		}

		private void ClickDeleteAll(object sender, RoutedEventArgs e)
		{
			// The new list is not bound, so the list box stays empty until metParams binds
			// SE.seRightL again.
			listUser.ItemsSource = null;
			SE._seRightL = new List<SElementRights>();
		}
	}
}
