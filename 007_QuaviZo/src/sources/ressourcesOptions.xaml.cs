/*
 * Edits the resources of a room, or of a building when no room is given. With a room, Liste1 holds
 * the room's own resources and Liste2 the building's, which is hidden while bit 1 of room.Flags2
 * (the interditHeritage box) is set. Selecting a row in Liste1 first writes the previous row's
 * edits back through putModifs and then loads the new row into the edit fields. Only type 1 has
 * editable fields. OK saves the flag bit and adds the room's id once to myApp.mustSaveRessources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.XtraRichEdit.Fields;
using DevExpress.Xpf;

namespace QuaviZo.sources {
	/// <summary>
	/// Logique d'interaction pour RessourcesOptions.xaml
	/// </summary>
	public partial class ressourcesOptions : Window {
		public App myApp;
		public int com = 0;

		ressource curGroup = null;
		public Room room = null;
		public Batiment bat = null;
		public bool doitUpdaterRessources = false;

		public ressourcesOptions(Batiment bat1, Room r1) {
			myApp = System.Windows.Application.Current as App;
			room = r1;
			bat = bat1;
			doitUpdaterRessources = false;
			// The resource types are loaded once and shared through myApp.rtm. An empty file
			// leaves rtm null.
			if (myApp.rtm == null) {
				string s = myApp.loadFile("misc\\Ressources\\ressourcesTypes.xml", 0, false, 1);
				if (s != null && s != "") {
					myApp.rtm = new ressourceTypeMaster();
					myApp.rtm = myApp.rtm.loadFromString(s);
				}
			}
			InitializeComponent();
			this.Title = "Ressources";
			this.DataContext = this;
			if (room != null) {
				// Missing lists are created here so that later Add and Remove calls have a list to
				// act on. When a room is given, bat must also be set, since its list is read too.
				if (room.ressources == null) room.ressources = new List<ressource>();
				myApp.metRT(room.ressources);
				Liste1.ItemsSource = room.ressources;
				if (bat.ressources == null) bat.ressources = new List<ressource>();
				myApp.metRT(bat.ressources);
				Liste2.ItemsSource = bat.ressources;
				bool oldVal = myApp.getBitFromValue(room.Flags2, 1);
				if (oldVal == true) {
					interditHeritage.IsChecked = true;
					Liste2L.Visibility = Visibility.Hidden;
					Liste2.Visibility = Visibility.Hidden;
				} else {
					interditHeritage.IsChecked = false;
				}
			} else {
				if (bat1.ressources == null) bat1.ressources = new List<ressource>();
				myApp.metRT(bat1.ressources);
				Liste1.ItemsSource = bat1.ressources;
				Liste2L.Visibility = Visibility.Hidden;
				Liste2.Visibility = Visibility.Hidden;
				interditHeritage.Visibility = Visibility.Hidden;
			}

		}

		private void clickCancel(object sender, RoutedEventArgs e) {
			Close();
		}

		public void putModifs() {
			// Only type 1 resources copy the three text fields back. Once a resource's modifs is
			// set, the owning room or, with no room, the building is marked as modified.
			if (curGroup != null) {
				switch (curGroup.Type) {
				case 1:
					if (curGroup.Name != taskName.Text) { curGroup.Name = taskName.Text; curGroup.modifs = true; }
					if (curGroup.Param1 != taskName1.Text) { curGroup.Param1 = taskName1.Text; curGroup.modifs = true; }
					if (curGroup.Param2 != taskName2.Text) { curGroup.Param2 = taskName2.Text; curGroup.modifs = true; }
					tabVideoProj.Visibility = Visibility.Visible;
					taskName.Text = curGroup.Name;
					taskName1.Text = curGroup.Param1;
					taskName2.Text = curGroup.Param2;
					break;
				case 2:
				case 3:
				case 4:
				default:
					break;
				}
				if (curGroup.modifs == true) {
					doitUpdaterRessources = true;
					if (room != null) room.modifs = true; else bat.modifs = true; // batiment
				}
			}
		}

		void clickOK() {
			putModifs();
			if (room != null) {
				bool val = false;
				// An unchecked or undetermined box both count as false.
				if (interditHeritage.IsChecked == true) val = true;
				bool oldVal = myApp.getBitFromValue(room.Flags2, 1);
				if (oldVal != val) {
					room.Flags2 = myApp.setValueFromBit(room.Flags2, 1, val);
					room.modifs = true;
					doitUpdaterRessources = true;
				}
			}
			if (doitUpdaterRessources == true) {
				if (room != null) {
					if (myApp.mustSaveRessources == null) {
						myApp.mustSaveRessources = new List<int>();
					}
					// found stays true unless room.id is already in the list, so each room id is
					// queued at most once. A building edited without a room queues nothing here;
					// only its modifs flag records the change.
					bool found = true;
					if (myApp.mustSaveRessources.Count > 0) {
						for (int i = 0; i < myApp.mustSaveRessources.Count; i++) {
							if (myApp.mustSaveRessources[i] == room.id) {
								found = false;
								break;
							}
						}
					}
					if (found) myApp.mustSaveRessources.Add(room.id);
				} else {
				}
			}
		}

		private void clickOK(object sender, RoutedEventArgs e) {
			clickOK();
			Close();
		}

		private void CheckBoxChanged(object sender, RoutedEventArgs e) {
			if (room != null) {
				if (interditHeritage.IsChecked != null && interditHeritage.IsChecked == true) {
					Liste2L.Visibility = Visibility.Hidden;
					Liste2.Visibility = Visibility.Hidden;
				} else {
					Liste2L.Visibility = Visibility.Visible;
					Liste2.Visibility = Visibility.Visible;
				}
			}
		}

		private void Nouevau1_Click(object sender, RoutedEventArgs e) {
			// Saves pending edits before the list is rebound, because clearing ItemsSource drops
			// the current selection.
			putModifs();
			AskOneRessourcesType w = new AskOneRessourcesType(myApp.rtm);
			w.Owner = Application.Current.MainWindow;
			w.ShowDialog();
			if (w.com != null) {
				doitUpdaterRessources = true;
				ressource r = new ressource();
				// Id 0 marks a resource not yet stored. Delete1_Click records only nonzero ids in
				// bat.deletedRessources, so new resources leave no trace there. rt gets a copy of
				// the chosen type, not the shared instance.
				r.id = 0;
				r.Type = w.com.rType;
				r.rt = w.com.copy();
				Liste1.ItemsSource = null;
				Liste1.Focus();
				if (room != null) {
					room.modifs = true;
					room.ressources.Add(r);
					Liste1.ItemsSource = room.ressources;
				} else { //batiment
					bat.modifs = true;
					bat.ressources.Add(r);
					Liste1.ItemsSource = bat.ressources;
				}
				Liste1.SelectedItem = r;
				Liste1.ScrollIntoView(Liste1.SelectedItem);
			}
		}

		private void Delete1_Click(object sender, RoutedEventArgs e) {
			ressource r = Liste1.SelectedItem as ressource;
			if (r != null) {
				int index = Liste1.Items.IndexOf(r);
				// curGroup is cleared first so that the selection change caused by rebinding
				// cannot write the edit fields into the removed resource. bat is needed even in
				// room mode for deletedRessources.
				curGroup = null;
				doitUpdaterRessources = true;
				if (room != null) {
					room.ressources.Remove(r);
				} else { //batiment
					bat.ressources.Remove(r);
				}
				if (r.id != 0) {
					bat.deletedRessources.Add(r.id);
				}
				Liste1.ItemsSource = null;
				if (room != null) {
					Liste1.ItemsSource = room.ressources;
					Liste1.Focus();
					int ll = room.ressources.Count;
					// Keeps the same position after a delete. For example, deleting index 2 of 5
					// selects the item that followed it. Deleting index 4 of 5 leaves 4 items, so
					// the new last item at index 3 is selected.
					if (ll > 0) {
						if (ll > index)
							Liste1.SelectedItem = room.ressources[index];
						else
							Liste1.SelectedItem = room.ressources[ll - 1];
					}
				} else {
					Liste1.ItemsSource = bat.ressources;
					Liste1.Focus();
					int ll = bat.ressources.Count;
					if (ll > 0) {
						if (ll > index)
							Liste1.SelectedItem = bat.ressources[index];
						else
							Liste1.SelectedItem = bat.ressources[ll - 1];
					}
				}
			}
		}

		private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			putModifs();
			ressource r = Liste1.SelectedItem as ressource;
			clearVisibility();
			if (r != null) {
				curGroup = r;
				ID.Text = curGroup.id.ToString();
				typeID.Text = curGroup.Type.ToString();
				// Types 2, 3, 4 and any others only show the default tab, with nothing to edit.
				switch (curGroup.Type) {
				case 1:
					tabVideoProj.Visibility = Visibility.Visible;
					taskName.Text = curGroup.Name;
					taskName1.Text = curGroup.Param1;
					taskName2.Text = curGroup.Param2;
					break;
				case 2:
				case 3:
				case 4:
				default:
					tabDefault.Visibility = Visibility.Visible;
					break;
				}
			} else {
				curGroup = null;
				taskName.Text = "";
				ID.Text = "";
				typeID.Text = "";
				tabDefault.Visibility = Visibility.Visible;
			}
		}

		public void clearVisibility() {
			tabDefault.Visibility = Visibility.Collapsed;
			tabVideoProj.Visibility = Visibility.Collapsed;
		}

		private void clickTaskName(object sender, RoutedEventArgs e) {
			// The chosen media's full name goes into taskName1 (Param1). It reaches the resource
			// only when putModifs next runs.
			int maxLevel = myApp.getStartingLevel(1);
			AskOneMedia2 w = new AskOneMedia2(myApp.TVT.getMessage(1701), 1, maxLevel, false, false);
			w.Owner = Application.Current.MainWindow;
			w.ShowDialog();
			if (w.com != 0) {
				taskName1.Text = myApp.getFullName(w.res, true, false);
			}
		}
	}
}
