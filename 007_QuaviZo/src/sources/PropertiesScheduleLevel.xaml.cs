/*
 * A WPF page for viewing and editing the properties of one schedule level. Page_Loaded sets which
 * tabs are visible and restores the last tab, then calls metParam, which copies the level picked
 * by objectEcranParam from myApp.sll into the controls. updateParams works the other way: it
 * writes the controls back into that level, passes it to the application's update calls and
 * refreshes the left tree or the grid when needed. Most dialog buttons pass the level to a modal
 * window and call updateParams when it reports a change. The start and end group ids in mid and
 * mid2 reach the level only when updateParams runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data.OleDb;
using System.IO;
using DevExpress.Xpf.Diagram;
using DevExpress.Xpf.Diagram.Native;
using DevExpress.Diagram.Core;
using System.Windows.Threading;
using DevExpress;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Summary;
using DevExpress.Xpf;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Editors.Themes;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid.Printing;
using DevExpress.Xpf.Grid.TreeList;
using System.Net.Http;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media.Animation;
using QuaviZo;
using WebSocket4Net;

namespace QuaviZo.sources
{
	/// <summary>
	/// Логика взаимодействия для PropertiesScheduleLevel.xaml
	/// </summary>
	public partial class PropertiesScheduleLevel : CustomPage
	{
		/// <summary>
		/// The running App, taken from Application.Current in the constructor; every handler uses
		/// it for lookups, dialogs and saving.
		/// </summary>
		App myApp;

		/// <summary>
		/// Holds the start hour in MDate1 and the end hour in MDate2. The page is its own
		/// DataContext, so bindings in the markup resolve against this property.
		/// </summary>
		public myBool Dates
		{
			get;
			set;
		}

		/// <summary>
		/// Stays 0 until Page_Loaded finishes, so tab selection changes raised while the page is
		/// being built are not written to selIndex.
		/// </summary>
		public int modeRun = 0;
		/// <summary>
		/// Group id for the start zone (Zone1) and, in mid2, for the end zone (Zone2). 0 means no
		/// group; they are copied to groupeDemarrage and groupeFin only in updateParams.
		/// </summary>
		public int mid = 0;
		public int mid2 = 0;

		/// <summary>
		/// The level being edited, taken from myApp.sll by metParam. Dialogs and updateParams
		/// change this object directly; clickMisc returns when it is still null.
		/// </summary>
		public ScheduleLevels SL = null;

		/// <summary>
		/// The start and end hours as metParam loaded them; updateParams compares the edited hours
		/// with these to decide whether the grid must be reloaded.
		/// </summary>
		private DateTime dt1;
		private DateTime dt3;

		public PropertiesScheduleLevel()
		{
			// With modeRun at 0, tab changes raised by InitializeComponent are not stored as the
			// remembered tab.
			modeRun = 0;
			Dates = new myBool();
			InitializeComponent();

			myApp = System.Windows.Application.Current as App;
			this.DataContext = this;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			myApp.getWMainPage(this, EventArgs.Empty);

			// When a user is logged in, a remembered tab index of 3 is reset to the first tab.
			if (myApp.myTVTUser != null && selIndex == 3)
			{
				selIndex = 0;
			}

			myTabControl.SelectedIndex = selIndex;

			// The Advanced tab shows when weveryWhereWindow exists or when
			// prive\bonRetablissement.xml is present. modeNORVANIX2 then hides it again, along
			// with the Inheritance and Publishing tabs.
			if (myApp.weveryWhereWindow == null)
			{
				string fn = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
				if (File.Exists(fn))
				{
					tabProperties5.Visibility = Visibility.Visible;
				}
				else
				{
					tabProperties5.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				tabProperties5.Visibility = Visibility.Visible;
			}

			if (myApp.modeNORVANIX2)
			{
				tabProperties1.Visibility = Visibility.Hidden;
				tabProperties3.Visibility = Visibility.Hidden;
				tabProperties5.Visibility = Visibility.Hidden;
			}

			// The admin tab is only ever made visible here, for a logged-in user whose adminUser
			// right is nonzero; no code on this page hides it.
			if ((myApp.myTVTUser != null) && (myApp.myTVTUser.R.rights[(int)(UserRightType.adminUser)] != 0))
				tabProperties4.Visibility = Visibility.Visible;

			// From here on, mySelectionChanged stores each tab change in selIndex.
			modeRun = 1;

			metParam();
		}
		/// <summary>
		/// Static, so the last chosen tab is shared by every instance and survives when the page is
		/// created again.
		/// </summary>
		private static int selIndex = 0;


		/// <summary>
		/// Copies the selected level into the controls. objectEcranParam is used as the key into
		/// myApp.sll. Any exception ends the copy at that point with no message, so later controls
		/// keep their previous values.
		/// </summary>
		public void metParam()
		{
			try
			{
				int idx = (int)myApp.wTVTProperties.objectEcranParam;
				SL = myApp.sll[idx];

				myLicences.Visibility = Visibility.Hidden;
				// The licence button is shown when the level is its own licence master, or when
				// the prive\bonRetablissement.xml file exists.
				int idm = myApp.chercheSiScheduleLevelMaitreAUneLicence(SL.compteur);

				if (idm == SL.compteur)
				{
					myLicences.Visibility = Visibility.Visible;
				}
				else
				{
					string fn = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
					if (File.Exists(fn))
					{
						myLicences.Visibility = Visibility.Visible;
					}
				}



				myID.Text = "ID=" + SL.compteur.ToString();

				// masterMode 1 selects modeGrille2, 2 selects modeGrille3 and any other value
				// selects modeGrille1. updateParams repeats this mapping when it forces the
				// parent's mode.
				switch (SL.masterMode)
				{
					case 1:
						modeGrille1.IsChecked = false;
						modeGrille2.IsChecked = true;
						modeGrille3.IsChecked = false;
						break;
					case 2:
						modeGrille1.IsChecked = false;
						modeGrille2.IsChecked = false;
						modeGrille3.IsChecked = true;
						break;
					default:
						modeGrille1.IsChecked = true;
						modeGrille2.IsChecked = false;
						modeGrille3.IsChecked = false;
						break;
				}

				// A top level (level 0) cannot change inheritance but can edit its hours. A sub
				// level can change inheritance; when it inherits (heritage 0), the hour controls
				// are locked and its timeSlot is copied from the parent, sll[SL.level].
				if (SL.level == 0)
				{
					noH.IsEnabled = false;
					yesH.IsEnabled = false;
					T1.IsEnabled = false;
					T2.IsEnabled = false;
					numLevel.IsEnabled = false;

					L1.IsEnabled = true;
					L2.IsEnabled = true;
					startTime.IsEnabled = true;
					end.IsEnabled = true;
				}
				else
				{
					noH.IsEnabled = true;
					yesH.IsEnabled = true;
					T1.IsEnabled = true;
					T2.IsEnabled = true;
					numLevel.IsEnabled = true;

					if (SL.heritage == 0 && SL.level!=0)
					{
						L1.IsEnabled = false;
						L2.IsEnabled = false;
						startTime.IsEnabled = false;
						end.IsEnabled = false;


						if (SL.level != 0)
						{
							ScheduleLevels sl1 = myApp.sll[SL.level];
							SL.timeSlot = sl1.timeSlot;
						}
					}
					else
					{
						L1.IsEnabled = true;
						L2.IsEnabled = true;
						startTime.IsEnabled = true;
						end.IsEnabled = true;
					}

				}

				// heritage 1 checks noH and heritage 0 checks yesH; any other value leaves both
				// radio buttons as they were.
				if (SL.heritage == 1)
					noH.IsChecked = true;
				if (SL.heritage == 0)
					yesH.IsChecked = true;
				numLevel.Text = SL.numLevel.ToString();

				if (SL.viewMode == 0) noH1.IsChecked = true;
				if (SL.viewMode == 1) yesH1.IsChecked = true;

				// publishMode is a bit set: 1, 2, 4, 8, 512, 1024, 2048, 4096, 8192 and 16384 each
				// map to one control. updateParams rebuilds publishMode from only these bits, so
				// any other bit is cleared when the level is saved.
				if ((SL.publishMode & 1) == 1) yesH2.IsChecked = true;
				else noH2.IsChecked = true;

				if ((SL.publishMode & 2) == 2) TVSlide.IsChecked = true;
				else TVSlide.IsChecked = false;

				if ((SL.publishMode & 4) == 4) checkBoxSamsung.IsChecked = true;
				else checkBoxSamsung.IsChecked = false;

				if ((SL.publishMode & 8) == 8) checkBoxHTML5.IsChecked = true;
				else checkBoxHTML5.IsChecked = false;

				if ((SL.publishMode & 512) == 512) TVSlide2.IsChecked = true;
				else TVSlide2.IsChecked = false;

				if ((SL.publishMode & 1024) == 1024) checkBoxCrypt.IsChecked = true;
				else checkBoxCrypt.IsChecked = false;

				if ((SL.publishMode & 2048) == 2048) newWindowMode.IsChecked = true;
				else newWindowMode.IsChecked = false;

				if ((SL.publishMode & 4096) == 4096) startTimeCannot.IsChecked = true;
				else startTimeCannot.IsChecked = false;

				if ((SL.publishMode & 8192) == 8192) notConcerned.IsChecked = true;
				else notConcerned.IsChecked = false;

				if ((SL.publishMode & 16384) == 16384) switchoff.IsChecked = true;
				else switchoff.IsChecked = false;

				name.Text = SL.name;

				// Values above 6 are reset to 1 before being used as the combo index. Index 6 is
				// the mode that shows the recurrence button.
				if (SL.publishEvery > 6) SL.publishEvery = 1;
				comboBoxRepublier.SelectedIndex = SL.publishEvery;

				if (SL.publishEvery == 6)
				{
					recurrenceMode.Visibility = Visibility.Visible;
				}
				else
				{
					recurrenceMode.Visibility = Visibility.Hidden;
				}



				if (SL.ChangeOnlyAfterEndOfCycle != 0)
					checkBox1.IsChecked = true;
				else checkBox1.IsChecked = false;

				if (SL.upperLevelWarn != 0) checkBoxWarn.IsChecked = true;
				else checkBoxWarn.IsChecked = false;

				// timeSlot stores the start hour doubled in its low byte and the end hour in the
				// bits from 65536 up. 1310737 decodes to (1310737 & 0xff)/2 = 17/2 = 8 and
				// 1310737/65536 = 20. A value of 0 decodes to 3h to 3h.
				int nhd, nhf;

				int ts = SL.timeSlot;
				if (ts == 0)
				{
					nhd = 3;
					nhf = 3;
				}
				else
				{
					nhd = (ts & 0xff) / 2;
					nhf = (ts / 0x10000);
				}

				// Only the Hour part of these 1900-01-01 values is used; updateParams reads back
				// only .Hour.
				dt1 = new DateTime(1900, 1, 1, nhd, 0, 0);
				Dates.MDate1 = dt1;
				dt3 = new DateTime(1900, 1, 1, nhf, 0, 0);
				Dates.MDate2 = dt3;

				listUser.ItemsSource = SL.slRightL;
				listUser1.ItemsSource = SL.slMail;

				// A stored group id that is no longer in myApp.sgl is reset to 0, so the next
				// updateParams writes 0 instead of the old id.
				mid = SL.groupeDemarrage;
				if (mid != 0)
				{
					if (myApp.sgl.ContainsKey(mid))
					{
						Zone1.Text = myApp.sgl[mid].name;
					}
					else
					{
						mid = 0;
						Zone1.Text = "";
					}
				}
				else
				{
					Zone1.Text = "";
				}

				mid2 = SL.groupeFin;
				if (mid2 != 0)
				{
					if (myApp.sgl.ContainsKey(mid2))
					{
						Zone2.Text = myApp.sgl[mid2].name;
					}
					else
					{
						mid2 = 0;
						Zone2.Text = "";
					}
				}
				else
				{
					Zone2.Text = "";
				}


				// Only bit 1 of flags has a control; updateParams rebuilds flags from zero.
				if ((SL.flags & 1) == 1) audienceCheckBox1.IsChecked = true;
				else audienceCheckBox1.IsChecked = false;
				

			}
			catch
			{

			}
		}

		/// <summary>
		/// Writes every control back into SL. When autoriseScheduleParameters refuses, metParam
		/// reloads the controls so the edits are dropped. modif records changes to inheritance,
		/// master mode, view mode or hours, and causes a grid reload. modif2, set when the master
		/// mode changes to 0 or 2, also forces a full refresh.
		/// </summary>
		public void updateParams()
		{
			if (myApp.autoriseScheduleParameters() == false)
			{
				//appel à metParam() pour remettre les paramètres comme ils étaient.
				metParam();
				return;
			}

			bool modif = false;
			bool modif2 = false;

			// v holds each field's previous value in turn, so a change can be detected after the
			// field has been rebuilt from the controls.
			int v = SL.heritage;
			SL.heritage = 0;
			if (noH.IsChecked == true) SL.heritage = 1;
			if (yesH.IsChecked == true) SL.heritage = 0;
			if (v != SL.heritage) modif = true;

			v = SL.masterMode;
			SL.masterMode = 0;

			if (modeGrille2.IsChecked == true) SL.masterMode = 1;
			if (modeGrille3.IsChecked == true) SL.masterMode = 2;

			// An inheriting sub level must use its parent's master mode unless bit AI_GERER_GRILLE
			// is set in bufVX[3]. If the user chose another mode, message 1321 is shown, and the
			// mode and radio buttons are reset to the parent's.
			if (SL.level != 0 && SL.heritage == 0)
			{
				//on n'a pas le droit de changer cette valeur!
				if ((myApp.TVT.tvt.tvto.bufVX[3] & (int)(ActionsInterdites.AI_GERER_GRILLE)) == (int)(ActionsInterdites.AI_GERER_GRILLE))
				{
					
				}
				else
				{
					if (SL.masterMode != myApp.sll[SL.level].masterMode)
					{
						myApp.TVTMessageBox(myApp.TVT.getMessage(1321));
					}
					SL.masterMode = myApp.sll[SL.level].masterMode;

					switch (SL.masterMode)
					{
						case 1:
							modeGrille1.IsChecked = false;
							modeGrille2.IsChecked = true;
							modeGrille3.IsChecked = false;
							break;
						case 2:
							modeGrille1.IsChecked = false;
							modeGrille2.IsChecked = false;
							modeGrille3.IsChecked = true;
							break;
						default:
							modeGrille1.IsChecked = true;
							modeGrille2.IsChecked = false;
							modeGrille3.IsChecked = false;
							break;
					}
				}
			}



			// A changed master mode asks whether to clear the published data
			// (RAZPublishedScheduleLevel). Either answer counts as a modification.
			if (v != SL.masterMode)
			{
				MessageBoxResult rep = myApp.TVTMessageBox(myApp.TVT.getMessage(688), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);

				if (rep == MessageBoxResult.Yes)
				{
					myApp.RAZPublishedScheduleLevel(SL);
				}

				modif = true;

				if (SL.masterMode == 0 || SL.masterMode == 2)
				{
					modif2 = true;
				}
			}

			v = SL.viewMode;
			SL.viewMode = 0;
			if (noH1.IsChecked == true) SL.viewMode = 0;
			if (yesH1.IsChecked == true) SL.viewMode = 1;
			if (v != SL.viewMode) modif = true;

			// Keeps the old 2048 bit, so the end of the method can tell whether the
			// evWLevelParameter record must be rewritten.
			int od = (SL.publishMode & 2048);


			SL.publishMode = 0;
			int np = 0;
			if (yesH2.IsChecked == true) np = 1;
			if (TVSlide.IsChecked == true) np = np + 2;
			if (checkBoxSamsung.IsChecked == true) np = np + 4;
			if (checkBoxHTML5.IsChecked == true) np = np + 8;
			if (TVSlide2.IsChecked == true) np = np + 512;
			if (checkBoxCrypt.IsChecked == true) np = np + 1024;
			if (newWindowMode.IsChecked == true) np = np + 2048;
			if (startTimeCannot.IsChecked == true) np = np + 4096;
			if (notConcerned.IsChecked == true) np = np + 8192;
			if (switchoff.IsChecked == true) np = np + 16384;

			SL.flags = 0;
			if (audienceCheckBox1.IsChecked == true)
			{
				SL.flags = SL.flags + 1;
			}


			// The previous cycle flag, compared at the end for the same reason as od.
			int ncoc = SL.ChangeOnlyAfterEndOfCycle;
			if (checkBox1.IsChecked == true) SL.ChangeOnlyAfterEndOfCycle = 1;
			else SL.ChangeOnlyAfterEndOfCycle = 0;


			// npl is always 0 here, so publishMode is exactly the sum of the checked boxes.
			int npl = 0;
			SL.publishMode = np + npl;

			// If the level number box is not an integer, the stored level number is kept and the
			// box is reset to show it.
			int nl;
			if (int.TryParse(numLevel.Text, out nl)) SL.numLevel = nl;
			else numLevel.Text = SL.numLevel.ToString();

			if (checkBoxWarn.IsChecked == true)
			{
				SL.upperLevelWarn = 1;
			}
			else SL.upperLevelWarn = 0;

			DateTime dt;
			int nmd, nmf;
			// A difference from the loaded hours sets modif; only the hour is kept.
			dt = Dates.MDate1;
			if (dt != dt1) modif = true;
			nmd = dt.Hour;
			dt = Dates.MDate2;
			if (dt != dt3) modif = true;
			nmf = dt.Hour;

			// Encodes the hours the way metParam decodes them: start 8 and end 20 give 1 + 16 +
			// 1310720 = 1310737.
			int ts = 1;
			ts = ts + nmd * 2 + nmf * 65536;
			SL.timeSlot = ts;

			// For an inheriting sub level, the encoded hours are then replaced by the parent's
			// timeSlot, so edited hours are not kept.
			if (SL.heritage == 0 && SL.level != 0)
			{
				//on n'a pas le droit de changer cette valeur!
				L1.IsEnabled = false;
				L2.IsEnabled = false;
				startTime.IsEnabled = false;
				end.IsEnabled = false;

				if (SL.level != 0)
				{
					ScheduleLevels sl = myApp.sll[SL.level];
					SL.timeSlot= sl.timeSlot;
				}

			}
			else
			{
				L1.IsEnabled = true;
				L2.IsEnabled = true;
				startTime.IsEnabled = true;
				end.IsEnabled = true;
			}

			// A renamed level triggers a rebuild of the left tree after the save.
			bool namemodif = false;
			if (name.Text != SL.name)
			{
				SL.name = name.Text;
				namemodif = true;
			}


			// No selection counts as index 0. Leaving mode 6 deletes any recurring publish job and
			// clears its id.
			int n = comboBoxRepublier.SelectedIndex;
			if (n == -1) n = 0;
			if (n != SL.publishEvery)
			{
				SL.publishEvery = n;

				if (n != 6)
				{
					if(SL.publishJobID!=0)
					{
						myApp.deleteJob(SL.publishJobID, true);
						SL.publishJobID = 0;
					}
				}
			}



			// The only place the dropped or cleared zone groups reach the level.
			SL.groupeDemarrage = mid;
			SL.groupeFin = mid2;

			// These calls run only after every field of SL has been written, so each of them sees
			// the complete edited level.
			SL.faitArgument();

			myApp.updateSLLElt(SL.compteur, true);

			myApp.ScheduleLevelsUpdate(SL);
			myApp.verifieHeritageScheduleLevel(SL.compteur);

			if (namemodif)
			{
				//realise l'arborescence de gauche.
				myApp.W1.initScheduleLevelsList(1, true, 0);
			}

			// With modif the grid is reloaded; with modif2, MaxDayNumber is set to 7 before the
			// reload. Otherwise only the scheduler elements are refreshed, and only if a scheduler
			// exists.
			if (modif)
			{
				if (modif2)
				{
					//force le refresh complet.
					ScheduleSettings.MaxDayNumber = 7;
				}
				myApp.W1.regardeModif(1, false);			//vérifie s'il faut maj l'arbo de gauche
				myApp.W1.updateGrille(0, true, 19);				//recharge la grille.

			}
			else
			{
				if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(true);
			}

			// The evWLevelParameter record is loaded and saved only when the cycle flag or bit
			// 2048 changed. doNotBreakCycle mirrors ChangeOnlyAfterEndOfCycle, and
			// downloadFromMedias is 1 exactly when bit 2048 is set.
			if (SL.ChangeOnlyAfterEndOfCycle != ncoc || od != (SL.publishMode & 2048))
			{
				//on modifie ces propriétés que si ces données ont changé
				evWLevelParameter ep = myApp.loadEvWLevelParameter(SL.compteur);
				ep.doNotBreakCycle = SL.ChangeOnlyAfterEndOfCycle;
				if ((SL.publishMode & 2048) != 0) ep.downloadFromMedias = 1;
				else ep.downloadFromMedias = 0;
				myApp.saveEvWLevelParameter(ep, SL.compteur);
			}
		}



		/// <summary>
		/// Remembers the chosen tab, but only once Page_Loaded has finished.
		/// </summary>
		private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (modeRun == 1)
			{
				selIndex = myTabControl.SelectedIndex;
			}
		}



		/// <summary>
		/// Edits the recurring publish job. It reuses the job stored in publishJobID, or creates
		/// one when that id is 0 or the lookup returns null. Type, level and name are set again
		/// each time. After the dialog returns com 1, the job is saved; for a new job, its compteur
		/// is stored in publishJobID and updateParams saves the level.
		/// </summary>
		private void ClickRecurrence(object sender, RoutedEventArgs e)
		{
			bool newJob = false;
			ScheduledJobs sj = null;

			if (SL.publishJobID != 0)
			{
				sj = (ScheduledJobs)myApp.getJob(SL.publishJobID);
				if (sj == null)
				{
					SL.publishJobID = 0;
					sj = new ScheduledJobs();
					newJob = true;
				}
			}
			else
			{
				sj = new ScheduledJobs();
				newJob = true;
			}

			if (sj == null)
			{
				sj = new ScheduledJobs();
				newJob = true;
			}
			sj.type = (int)(ScheduledJobTypes.SJ_PUBLISH_SCHEDULE_LEVEL);
			sj.level = SL.compteur;
			sj.name = "Schedule Level " + SL.fullName;
			ChoixConditionJob cj = new ChoixConditionJob(sj);
			cj.Owner = Application.Current.MainWindow;
			cj.ShowDialog();
			if (cj.com == 1)
			{
				myApp.updateOrCreateJob(sj, false);
				if (newJob)
				{
					SL.publishJobID = sj.compteur;
					updateParams();
				}
			}
		}


		/// <summary>
		/// The misc dialog starts from the level's two database level values; on com 1 they are
		/// written back and the level is saved.
		/// </summary>
		private void clickMisc(object sender, RoutedEventArgs e)
		{
			if (SL == null) return;

			MiscSettings mp = new MiscSettings(SL.databaseLevelForEverwhereSite, SL.databaseLevelForEmergency);
			mp.Owner = Application.Current.MainWindow;
			mp.ShowDialog();
			if (mp.com == 1)
			{
				SL.databaseLevelForEverwhereSite = mp.iptv;
				SL.databaseLevelForEmergency = mp.emergency;
				updateParams();
			}
		}


		private void clickStructure(object sender, RoutedEventArgs e)
		{
			myApp.afficheHeritage(); return;
		}

		private void clickApply(object sender, RoutedEventArgs e)
		{
			updateParams();
		}

	/// <summary>
	/// When the level is its own licence master, the licence dialog opens, and mustAddLevel is
	/// handled before modif. Otherwise, when the file exists and the user confirms, licence is set
	/// to 1 and saved before the dialog opens, so the dialog sees the level with its licence.
	/// </summary>
	private void clickLicence(object sender, RoutedEventArgs e)
		{
			int idm = myApp.chercheSiScheduleLevelMaitreAUneLicence(SL.compteur);
			if (idm == SL.compteur)
			{
				specificLicences Rp = new specificLicences(SL.compteur);
				Rp.Owner = Application.Current.MainWindow;
				Rp.ShowDialog();

				if (Rp.mustAddLevel)
				{
					myApp.procedurePourVisioScreenAjouteSousNiveau(SL.compteur);
				}
				else
				{
					if (Rp.modif)
					{
						updateParams();
						myApp.SayLicencesHaveChanged();
					}
				}
			}
			else
			{
				if (idm == 0 || idm != SL.compteur)
				{

					string fn = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
					if (File.Exists(fn))
					{
						MessageBoxResult mmbr = myApp.TVTMessageBox("Do you really want to set licence rights for this schedule level?", "Dorrera admin", MessageBoxButton.YesNo);

						if (mmbr == MessageBoxResult.Yes)
						{
							//for a Sub TV Schedule Level, must force!
							SL.licence = 1;
							updateParams();

							specificLicences Rp = new specificLicences(SL.compteur);
							Rp.Owner = Application.Current.MainWindow;
							Rp.ShowDialog();
							if (Rp.modif)
							{
								updateParams();
								myApp.SayLicencesHaveChanged();
							}
						}
						else
						{
							System.Windows.MessageBox.Show("thanks to click on this button! It makes me happy!!");
						}
					}
					else
					{
						System.Windows.MessageBox.Show("must not occur!");
					}
				}
				else
				{
					System.Windows.MessageBox.Show("please select schedule Level " + myApp.sll[idm].fullName + " to view licence datas");
				}
			}
		}


		/// <summary>
		/// Any nonzero com from the options dialog saves the level; the dialog works on SL itself.
		/// </summary>
		private void clickSettings(object sender, RoutedEventArgs e)
		{
			specificOptions11 sp = new specificOptions11(SL);
			sp.Owner = Application.Current.MainWindow;
			sp.ShowDialog();

			if (sp.com != 0)
			{
				updateParams();
			}
		}


		private void clickWeb(object sender, RoutedEventArgs e)
		{
			System.Windows.MessageBox.Show(myApp.TVT.getMessage(2382));
		}

		/// <summary>
		/// Saves first when this partial sum differs from publishMode. Bits 1, 4096, 8192 and 16384
		/// are not added, so any of them being set also causes the save. The TVSlide box then
		/// decides which of two option dialogs opens.
		/// </summary>
		private void clickSettings1(object sender, RoutedEventArgs e)
		{
			int np = 0;
			if (TVSlide.IsChecked == true) np = np + 2;
			if (checkBoxSamsung.IsChecked == true) np = np + 4;
			if (checkBoxHTML5.IsChecked == true) np = np + 8;
			if (TVSlide2.IsChecked == true) np = np + 512;
			if (checkBoxCrypt.IsChecked == true) np = np + 1024;
			if (newWindowMode.IsChecked == true) np = np + 2048;
			if (SL.publishMode != np)
			{
				updateParams();
			}



			if (TVSlide.IsChecked == true)
			{
				specificOptions11da sp = new specificOptions11da(SL);
				sp.Owner = Application.Current.MainWindow;
				sp.ShowDialog();
				return;
			}
			else
			{
				specificOptions11d sp = new specificOptions11d(SL);
				sp.Owner = Application.Current.MainWindow;
				sp.ShowDialog();
				return;
			}
		}


		/// <summary>
		/// Asks for the end hour (the start hour in startTimeLBD). On com 1 only the hour is kept,
		/// and updateParams saves it at once.
		/// </summary>
		private void endLBD(object sender, MouseButtonEventArgs e)
		{
			AskOneHour aoh = new AskOneHour(myApp.TVT.getMessage(408), Dates.MDate2, true, true);
			aoh.Owner = Application.Current.MainWindow;
			aoh.ShowDialog();
			if (aoh.com == 1)
			{
				Dates.MDate2 = new DateTime(1900, 1, 1, aoh.res.Hour, 0, 0);
				updateParams();
			}
		}




		private void startTimeLBD(object sender, MouseButtonEventArgs e)
		{
			AskOneHour aoh = new AskOneHour(myApp.TVT.getMessage(408), Dates.MDate1,true, false);
			aoh.Owner = Application.Current.MainWindow;
			aoh.ShowDialog();
			if (aoh.com == 1)
			{
				Dates.MDate1 = new DateTime(1900, 1, 1, aoh.res.Hour, 0, 0);
				updateParams();
			}
		}


		/// <summary>
		/// Passes the current user's Compteur, or 0 with no user. A nonzero com is the chosen user
		/// id; it is added with right 0. Resetting ItemsSource makes the list redraw, since a List
		/// does not report additions to the view.
		/// </summary>
		private void clickAddUser(object sender, RoutedEventArgs e)
		{
			int id = 0;
			if (myApp.myTVTUser != null) id = myApp.myTVTUser.Compteur;

			choixUsers cu = new choixUsers(id);
			cu.Owner = Application.Current.MainWindow;
			cu.ShowDialog();
			if (cu.com != 0)
			{
				SElementRights er = new SElementRights();
				er._userID = cu.com;
				er._right = 0;
				SL._slRightL.Add(er);
				listUser.ItemsSource = null;
				listUser.ItemsSource = SL.slRightL;
			}
		}



		/// <summary>
		/// Entries with _userID 0 are not removed.
		/// </summary>
		private void ClickDelete(object sender, RoutedEventArgs e)
		{
			if (listUser.SelectedItem != null)
			{
				SElementRights er = listUser.SelectedItem as SElementRights;
				if (er._userID != 0)
				{
					SL.slRightL.Remove(er);
					listUser.ItemsSource = null;
					listUser.ItemsSource = SL.slRightL;
				}
			}
		}

		/// <summary>
		/// Replaces the rights list and leaves the list empty on screen. The new list reaches
		/// storage only through a later updateParams.
		/// </summary>
		private void ClickDeleteAll(object sender, RoutedEventArgs e)
		{
			listUser.ItemsSource = null;
			SL._slRightL = new List<SElementRights>();
		}

		/// <summary>
		/// Clears the published data of this level without asking first.
		/// </summary>
		private void ClearPublished(object sender, RoutedEventArgs e)
		{
			myApp.RAZPublishedScheduleLevel(SL);
			System.Windows.MessageBox.Show("ok");
		}

		/// <summary>
		/// Same as clickAddUser, but for the mail list slMail shown in listUser1.
		/// </summary>
		private void clickAddUser1(object sender, RoutedEventArgs e)
		{
			int id = 0;
			if (myApp.myTVTUser != null) id = myApp.myTVTUser.Compteur;

			choixUsers cu = new choixUsers(id);
			cu.Owner = Application.Current.MainWindow;
			cu.ShowDialog();
			if (cu.com != 0)
			{
				SElementRights er = new SElementRights();
				er._userID = cu.com;
				er._right = 0;
				SL._slMail.Add(er);
				listUser1.ItemsSource = null;
				listUser1.ItemsSource = SL.slMail;
			}
		}



		private void ClickDelete1(object sender, RoutedEventArgs e)
		{
			if (listUser1.SelectedItem != null)
			{
				SElementRights er = listUser1.SelectedItem as SElementRights;
				if (er._userID != 0)
				{
					SL.slMail.Remove(er);
					listUser1.ItemsSource = null;
					listUser1.ItemsSource = SL.slMail;
				}
			}
		}

		private void ClickDeleteAll1(object sender, RoutedEventArgs e)
		{
			listUser1.ItemsSource = null;
			SL._slMail = new List<SElementRights>();
		}

		/// <summary>
		/// Accepts every drop effect, so either zone can receive a drop.
		/// </summary>
		public void OnDragOver(object sender, DragEventArgs e)
		{
			e.Effects = System.Windows.DragDropEffects.All;
			e.Handled = true;
		}



		/// <summary>
		/// Reads the dropped data first as a serialized string and otherwise as a
		/// myDragAndDropClass object. Only a group drag with a non-empty id list is used: its first
		/// id becomes mid, and any other ids are ignored. DropZone2 does the same for mid2.
		/// </summary>
		private void DropZone1(object sender, System.Windows.DragEventArgs e)
		{
			myDragAndDropClass dd = null;
			if (e.Data.GetDataPresent(System.Windows.DataFormats.Serializable))
			{
				string xmlText = e.Data.GetData(System.Windows.DataFormats.Serializable) as string;
				if (xmlText != null)
				{
					dd = new myDragAndDropClass();
					dd = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(xmlText, dd);
				}
			}

			if (dd == null)
			{
				dd = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
			}



			if (dd != null)
			{
				switch (dd.type)
				{


					case (int)myDragAndDropTypes.GROUPE_GROUPES:
						myFirstDragObject mf = dd.mf;
						if (mf != null && mf.type != -1 && mf.id != null && mf.id.Count > 0)
						{
							if (mf.type == (int)myFirstDragTypes.MF_TYPE_GROUPE)
							{
								mid = mf.id[0];
								Zone1.Text = myApp.sgl[mf.id[0]].name;
							}
						}
						break;

					default:
						break;
				}
			}
		}

		private void DropZone2(object sender, System.Windows.DragEventArgs e)
		{
			myDragAndDropClass dd = null;
			if (e.Data.GetDataPresent(System.Windows.DataFormats.Serializable))
			{
				string xmlText = e.Data.GetData(System.Windows.DataFormats.Serializable) as string;
				if (xmlText != null)
				{
					dd = new myDragAndDropClass();
					dd = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(xmlText, dd);
				}
			}

			if (dd == null)
			{
				dd = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
			}



			if (dd != null)
			{
				switch (dd.type)
				{


					case (int)myDragAndDropTypes.GROUPE_GROUPES:
						myFirstDragObject mf = dd.mf;
						if (mf != null && mf.type != -1 && mf.id != null && mf.id.Count > 0)
						{
							if (mf.type == (int)myFirstDragTypes.MF_TYPE_GROUPE)
							{
								mid2 = mf.id[0];
								Zone2.Text = myApp.sgl[mf.id[0]].name;
							}
						}
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Ctrl-click clears the zone. A plain click shows the group if it still exists and
		/// otherwise clears the stale id. e may be null, so the method can be called without a
		/// mouse event.
		/// </summary>
		private void zone1Click(object sender, MouseButtonEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				Zone1.Text = "";
				mid = 0;
			}
			else
			{
				if (mid != 0)
				{
					if (myApp.sgl.ContainsKey(mid))
					{
						myApp.montreGroup(mid, true);
					}
					else
					{
						mid = 0;
						Zone1.Text = "";
					}
				}
			}
			if(e!=null)e.Handled = true;
		}

		private void zone2Click(object sender, MouseButtonEventArgs e)
		{
			if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
			{
				Zone2.Text = "";
				mid2 = 0;
			}
			else
			{
				if (mid2 != 0)
				{
					if (myApp.sgl.ContainsKey(mid2))
					{
						myApp.montreGroup(mid2, true);
					}
					else
					{
						mid2 = 0;
						Zone2.Text = "";
					}
				}
			}
			if (e != null) e.Handled = true;
		}

		/// <summary>
		/// Opens the download rules for this level by id and full name; the dialog result is not
		/// used on this page.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			downloadRules dr = new downloadRules(SL.compteur, myApp.getFullScheduleLevelName(SL.compteur, ""));
			dr.Owner = Application.Current.MainWindow;
			dr.ShowDialog();
			if (dr.com != 0)
			{
			}
		}

		/// <summary>
		/// On com 1, both IPTV values are stored and saved, notifyBDDChange is called with the
		/// level id as a string, and message 1774 is shown.
		/// </summary>
		private void Button_Click2(object sender, RoutedEventArgs e)
		{
			IPTVSettings ip = new IPTVSettings(SL.iptv, SL.iptvDir);
			ip.Owner = Application.Current.MainWindow;
			ip.ShowDialog();
			if (ip.com == 1)
			{
				SL.iptv = ip.iptv;
				SL.iptvDir = ip.iptvDir;
				updateParams();
				string ss = SL.compteur.ToString();
				myApp.notifyBDDChange(ss);
				myApp.TVTMessageBox(myApp.TVT.getMessage(1774));
			}
		}



		private void Button_Click3(object sender, RoutedEventArgs e)
		{
			specificOptions9 sp = new specificOptions9(SL);
			sp.Owner = Application.Current.MainWindow;
			sp.ShowDialog();

			if (sp.com != 0)
			{
				updateParams();
			}
		}

		/// <summary>
		/// Shows or hides the recurrence button as the selection changes, the same way as metParam;
		/// the value is saved only by updateParams.
		/// </summary>
		private void comboBoxRepublier_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (comboBoxRepublier.SelectedIndex == 6)
			{
				recurrenceMode.Visibility = Visibility.Visible;
			}
			else
			{
				recurrenceMode.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// On a nonzero result, saves and notifies the change in the same way as Button_Click2.
		/// </summary>
		private void Button_Click1(object sender, RoutedEventArgs e)
		{
			controleEcran ce = new controleEcran(SL);
			ce.Owner = Application.Current.MainWindow;
			ce.ShowDialog();

			if (ce.com != 0)
			{
				updateParams();
				string ss = SL.compteur.ToString();
				myApp.notifyBDDChange(ss);
				myApp.TVTMessageBox(myApp.TVT.getMessage(1774));
			}
		}
	}
}
