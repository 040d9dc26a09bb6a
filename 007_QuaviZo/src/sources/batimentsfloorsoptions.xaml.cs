/*
 * Edits the floors of one Batiment and the rooms attached to each floor in a WPF window. Liste1
 * shows b.Floors. Selecting a floor loads its fields into the editor and builds fs, a list of the
 * rooms linked to that floor either through Room.floorID or through a floorIDrf entry, which
 * Liste2 shows. putModifs writes editor changes back to the floor that was selected before; it
 * runs before each floor selection change, before a floor is added and on OK. Every change sets
 * modifs on the changed item and on the building, and moves renumber orders from 1 through
 * refaitOrder or refaitOrder2.
 */
namespace QuaviZo.sources
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.Windows.Controls.Primitives;
	using System.Windows.Media.Animation;
	using System.Data.SqlClient;
	using System.Collections.Generic;
	using System.ComponentModel;


	public partial class batimentsFloorsOptions : Window
	{
		public App myApp;
		public int com = 0;
		/// <summary>
		/// Media indexes picked for the floor's first map, second map and mask. They stay here
		/// until putModifs copies them into curGroup.
		/// </summary>
		public int planID = 0;
		public int planID2 = 0;
		public int planID3 = 0;
		/// <summary>
		/// Floor whose fields the editor shows. It is null when nothing is selected or just after a
		/// deletion, and then putModifs writes nothing.
		/// </summary>
		Floor curGroup = null;
		Batiment b = null;
		/// <summary>
		/// Set while a move button rebinds and reselects Liste1, so Liste1_SelectionChanged neither
		/// flushes nor reloads the editor during the move.
		/// </summary>
		public bool doNot = false;
		/// <summary>
		/// Rooms of curGroup as bound to Liste2, rebuilt by refaitFs. It is null while no floor is
		/// selected.
		/// </summary>
		List<floorRoomDetail> fs = null;



		public batimentsFloorsOptions(Batiment b1)
		{
			myApp = System.Windows.Application.Current as App;
			b = b1;
			InitializeComponent();
			doNot = false;
			this.Title = "Floors";
			this.DataContext = this;
			title.Text = "Floors for " + b.name;
			fs = null;
			// Calls metArgument on every room whose site equals this building's id before any
			// floor or room link is read.
			for (int i = 0; i < b.Rooms.Count; i++)
			{
				if (b.Rooms[i].site == b.id)
				{
					b.Rooms[i].metArgument();
				}
			}
			// An empty list lets the Add, Sort and binding calls below work for a building without
			// floors.
			if (b.Floors == null) b.Floors = new List<Floor>();
			// List.Sort with no comparer uses Floor's own comparison. Liste1 therefore starts in
			// that order, not in the stored order values.
			b.Floors.Sort();
			Liste1.ItemsSource = b.Floors;

		}


		private void clickCancel(object sender, RoutedEventArgs e)
		{
			Close();
		}


		/// <summary>
		/// Copies each editor field into curGroup only when it differs, and marks the floor and the
		/// building per change. A floor the user only viewed stays unmarked.
		/// </summary>
		public void putModifs()
		{
			if (curGroup != null)
			{
				if (curGroup.description != Description.Text)
				{
					curGroup.description = Description.Text;
					curGroup.modifs = true;
					b.modifs = true;
				}
				if (curGroup.planName != floorMapT.Text)
				{
					curGroup.planName = floorMapT.Text;
					curGroup.modifs = true;
					b.modifs = true;
				}
				if (curGroup.planName2 != floorMapT2.Text)
				{
					curGroup.planName2 = floorMapT2.Text;
					curGroup.modifs = true;
					b.modifs = true;
				}

				if (curGroup.planID != planID)
				{
					curGroup.planID = planID;
					curGroup.modifs = true;
					b.modifs = true;
				}
				if (curGroup.planID2 != planID2)
				{
					curGroup.planID2 = planID2;
					curGroup.modifs = true;
					b.modifs = true;
				}
				if (curGroup.planMask != floorMaskT.Text)
				{
					curGroup.planMask = floorMaskT.Text;
					curGroup.modifs = true;
					b.modifs = true;
				}
				if (curGroup.planID3 != planID3)
				{
					curGroup.planID3 = planID3;
					curGroup.modifs = true;
					b.modifs = true;
				}
				// Setting ItemsSource to null and back makes Liste1 redraw so the new name appears
				// in the list.
				if (curGroup.name != name.Text)
				{
					b.modifs = true;
					curGroup.modifs = true;
					curGroup.name = name.Text;
					Liste1.ItemsSource = null;
					Liste1.ItemsSource = b.Floors;
				}
			}

		}

		/// <summary>
		/// Moves the selected floor to the top. The loop finds curGroup's index in b.Floors.
		/// </summary>
		private void clickTop(object sender, RoutedEventArgs e)
		{
			if (Liste1.SelectedItem != null && b != null && b.Floors != null && b.Floors.Count > 1)
			{
				int numG = 0;
				for (; numG < b.Floors.Count; numG++)
				{
					if (curGroup == b.Floors[numG])
					{
						break;
					}
				}
				// Index 0 means the floor is already first, so nothing changes.
				if (numG != 0)
				{
					// Without doNot, the rebind and reselect below would raise SelectionChanged
					// and run putModifs and a reload in the middle of the move.
					doNot = true;
					b.Floors.RemoveAt(numG);
					b.Floors.Insert(0, curGroup);
					// Renumbers every floor by its new position. For floors A, B, C with orders 1,
					// 2, 3, moving C to the top gives C, A, B, and all three get new orders and
					// are marked.
					refaitOrder();
					Liste1.ItemsSource = null;
					Liste1.ItemsSource = b.Floors;
					Liste1.ScrollIntoView(curGroup);
					// Clearing the selection first makes the next assignment register as a change
					// after the rebind.
					Liste1.SelectedItem = null;
					Liste1.SelectedItem = curGroup;
					// The order box is refreshed here because the selection handler was
					// suppressed.
					order.Text = curGroup.order.ToString();
					doNot = false;
				}

			}
		}

		/// <summary>
		/// Moves the selected floor up one place by removing it and inserting it at numG - 1. C at
		/// index 2 of A, B, C gives A, C, B.
		/// </summary>
		private void clickUp(object sender, RoutedEventArgs e)
		{
			if (Liste1.SelectedItem != null && b != null && b.Floors != null && b.Floors.Count > 1)
			{
				int numG = 0;
				for (; numG < b.Floors.Count; numG++)
				{
					if (curGroup == b.Floors[numG])
					{
						break;
					}
				}
				if (numG != 0)
				{
					doNot = true;
					b.Floors.RemoveAt(numG);
					b.Floors.Insert(numG - 1, curGroup);
					refaitOrder();
					Liste1.ItemsSource = null;
					Liste1.ItemsSource = b.Floors;
					Liste1.ScrollIntoView(curGroup);
					Liste1.SelectedItem = null;
					Liste1.SelectedItem = curGroup;
					order.Text = curGroup.order.ToString();
					doNot = false;
				}

			}
		}

		/// <summary>
		/// The check numG &lt; Count - 1 leaves the last floor in place. B at index 1 of A, B, C is
		/// removed, leaving A, C, and then inserted at 2, giving A, C, B.
		/// </summary>
		private void clickDown(object sender, RoutedEventArgs e)
		{
			if (Liste1.SelectedItem != null && b != null && b.Floors != null && b.Floors.Count > 1)
			{
				int numG = 0;
				for (; numG < b.Floors.Count; numG++)
				{
					if (curGroup == b.Floors[numG])
					{
						break;
					}
				}
				if (numG < b.Floors.Count - 1)
				{
					doNot = true;
					b.Floors.RemoveAt(numG);
					b.Floors.Insert(numG + 1, curGroup);
					refaitOrder();
					Liste1.ItemsSource = null;
					Liste1.ItemsSource = b.Floors;
					Liste1.ScrollIntoView(curGroup);
					Liste1.SelectedItem = null;
					Liste1.SelectedItem = curGroup;
					order.Text = curGroup.order.ToString();
					doNot = false;
				}

			}
		}

		/// <summary>
		/// Moves the selected floor to the end by removing it and appending it. refaitOrder then
		/// gives it order n.
		/// </summary>
		private void clickBottom(object sender, RoutedEventArgs e)
		{
			if (Liste1.SelectedItem != null && b != null && b.Floors != null && b.Floors.Count > 1)
			{
				int numG = 0;
				for (; numG < b.Floors.Count; numG++)
				{
					if (curGroup == b.Floors[numG])
					{
						break;
					}
				}
				if (numG < b.Floors.Count - 1)
				{
					doNot = true;
					b.Floors.RemoveAt(numG);
					b.Floors.Add(curGroup);
					refaitOrder();
					Liste1.ItemsSource = null;
					Liste1.ItemsSource = b.Floors;
					Liste1.ScrollIntoView(curGroup);
					Liste1.SelectedItem = null;
					Liste1.SelectedItem = curGroup;
					order.Text = curGroup.order.ToString();
					doNot = false;
				}

			}
		}


		/// <summary>
		/// Flushes the editor into the current floor. It then marks the building modified if any
		/// floor carries modifs or any floor id is queued in deletedFloors. It writes nowhere
		/// beyond these objects.
		/// </summary>
		private void clickOK()
		{
			putModifs();

			if (b.Floors != null && b.Floors.Count > 0)
			{
				for (int x = 0; x < b.Floors.Count; x++)
				{
					if (b.Floors[x].modifs)
					{
						b.modifs = true;
						break;
					}
				}
			}
			if (b.deletedFloors != null && b.deletedFloors.Count > 0)
			{
				b.modifs = true;
			}
		}

		/// <summary>
		/// Cancel only closes the window. Changes that putModifs, the moves or the room buttons
		/// already made stay on the shared objects either way.
		/// </summary>
		private void clickOK(object sender, RoutedEventArgs e)
		{
			clickOK();
			Close();
		}


		/// <summary>
		/// Returns the highest floor order plus one, and 1 for an empty list. Orders 1, 3, 2 give
		/// 4. Because res starts at 0, zero or negative orders never raise the result.
		/// </summary>
		public int getMaxOrder()
		{
			int res = 0;

			if (b.Floors != null && b.Floors.Count > 0)
			{
				for (int i = 0; i < b.Floors.Count; i++)
				{
					if (b.Floors[i].order > res) res = b.Floors[i].order;
				}
			}
			return res + 1;
		}


		/// <summary>
		/// Same rule over fs: a null or empty fs gives 1, and room orders 2 and 5 give 6.
		/// </summary>
		public int getMaxOrder2()
		{
			int res = 0;

			if (fs != null && fs.Count > 0)
			{
				for (int i = 0; i < fs.Count; i++)
				{
					if (fs[i].order > res) res = fs[i].order;
				}
			}
			return res + 1;
		}


		/// <summary>
		/// Gives floors the orders 1..n by list position and marks only the floors whose order
		/// changed. Orders 1, 3, 4 become 1, 2, 3, and only the second and third floors are marked.
		/// </summary>
		public void refaitOrder()
		{
			int x = 1;
			if (b.Floors != null && b.Floors.Count > 0)
			{
				for (int y = 0; y < b.Floors.Count; y++)
				{
					if (b.Floors[y].order != x)
					{
						b.Floors[y].order = x;
						b.Floors[y].modifs = true;
					}
					x++;
				}
			}
		}

		/// <summary>
		/// Renumbers the room list of the current floor from 1. Only a room whose floorOrder, or
		/// whose order in its floorIDrf link to this floor, differs is changed on the Room itself,
		/// and the inner search stops after that first
		/// match.
		/// </summary>
		public void refaitOrder2()
		{
			// Room orders are stored per floor, so nothing can be written without a current floor.
			if (curGroup == null) return;
			int x = 1;
			if (fs != null && fs.Count > 0)
			{
				for (int y = 0; y < fs.Count; y++)
				{
					// Entries that already hold the right number are skipped, so unchanged rooms
					// are not marked.
					if (fs[y].order != x)
					{
						fs[y].order = x;
						for (int z = 0; z < b.Rooms.Count; z++)
						{
							if (b.Rooms[z].id == fs[y].id)
							{
								// A room whose main floorID is another floor belongs here through
								// floorIDrf, so its order for this floor lives in the matching
								// RoomFloor entry.
								if (b.Rooms[z].floorID != curGroup.id)
								{
									if (b.Rooms[z].floorIDrf != null)
									{
										for (int w = 0; w < b.Rooms[z].floorIDrf.Count; w++)
										{
											if (b.Rooms[z].floorIDrf[w].id == curGroup.id && b.Rooms[z].floorIDrf[w].order != x)
											{
												b.Rooms[z].floorIDrf[w].order = x;
												b.Rooms[z].modifs = true;
												b.Rooms[z].faitArgument();
											}
										}
									}
									break;
								}
								// Otherwise this floor is the room's main floor, and the position
								// goes into floorOrder.
								if (b.Rooms[z].floorOrder != x)
								{
									b.Rooms[z].floorOrder = x;
									b.Rooms[z].modifs = true;
									b.Rooms[z].faitArgument();
									break;
								}
							}
						}
					}
					x++;
				}
			}
		}


		/// <summary>
		/// putModifs runs first so pending edits reach the previously selected floor before the
		/// selection moves to the new one.
		/// </summary>
		private void Nouevau1_Click(object sender, RoutedEventArgs e)
		{
			putModifs();
			Floor tg = new Floor();
			tg.name = "New Floor";
			// The new floor is placed after the current highest order. Orders 1, 2, 3 give it 4.
			tg.order = getMaxOrder();
			b.Floors.Add(tg);
			Liste1.ItemsSource = null;
			Liste1.Focus();
			Liste1.ItemsSource = b.Floors;
			// Selecting the new floor raises Liste1_SelectionChanged, which loads it into the
			// editor.
			Liste1.SelectedItem = tg;
			Liste1.ScrollIntoView(Liste1.SelectedItem);
		}

		/// <summary>
		/// Removes the selected floor from b.Floors.
		/// </summary>
		private void Delete1_Click(object sender, RoutedEventArgs e)
		{
			Floor typ0 = Liste1.SelectedItem as Floor;
			if (typ0 != null)
			{
				int orig0 = Liste1.Items.IndexOf(typ0);
				// curGroup is cleared first so the selection change raised by the rebind does not
				// make putModifs write the editor contents into the removed floor.
				curGroup = null;
				b.Floors.Remove(typ0);
				// Only floors with a nonzero id are queued in deletedFloors; a floor with id 0 is
				// dropped without a record.
				if (typ0.id != 0)
				{
					b.deletedFloors.Add(typ0.id);
				}
				Liste1.ItemsSource = null;
				Liste1.ItemsSource = b.Floors;
				Liste1.Focus();
				int l1 = b.Floors.Count;
				// Reselects the floor that now holds the removed one's index, or the last floor if
				// the removed one was last. Deleting index 2 of three floors selects new index 1.
				if (l1 > 0)
				{
					if (l1 > orig0)
					{
						Liste1.SelectedItem = b.Floors[orig0];
					}
					else
					{
						Liste1.SelectedItem = b.Floors[l1 - 1];
					}
				}
			}
		}


		/// <summary>
		/// Rebuilds fs from the building's rooms. It leaves fs empty when no floor is selected or
		/// the floor has id 0.
		/// </summary>
		public void refaitFs()
		{
			fs = new List<floorRoomDetail>();
			if (curGroup == null || curGroup.id == 0) return;
			// A room can appear more than once: once if its floorID matches and once for each
			// floorIDrf entry naming this floor. Each entry takes its order from the link that
			// matched.
			for (int i = 0; i < b.Rooms.Count; i++)
			{
				if (b.Rooms[i].floorID == curGroup.id)
				{
					floorRoomDetail fs1 = new floorRoomDetail();
					fs1.id = b.Rooms[i].id;
					fs1.Name = b.Rooms[i].name;
					fs1.order = b.Rooms[i].floorOrder;
					fs.Add(fs1);
				}
				if (b.Rooms[i].floorIDrf != null && b.Rooms[i].floorIDrf.Count > 0)
				{
					for (int y = 0; y < b.Rooms[i].floorIDrf.Count; y++)
					{
						if (b.Rooms[i].floorIDrf[y].id == curGroup.id)
						{
							floorRoomDetail fs1 = new floorRoomDetail();
							fs1.id = b.Rooms[i].id;
							fs1.Name = b.Rooms[i].name;
							fs1.order = b.Rooms[i].floorIDrf[y].order;
							fs.Add(fs1);
						}
					}
				}

			}
			// Sorts by floorRoomDetail's own comparison, so Liste2 starts in order rather than in
			// room-list order.
			fs.Sort();
		}


		/// <summary>
		/// Returns the name of the floor with this id, or "" when no floor has it.
		/// </summary>
		string getFloorName(int floorID)
		{
			if (b != null && b.Floors != null && b.Floors.Count > 0)
			{
				for (int i = 0; i < b.Floors.Count; i++)
				{
					if (b.Floors[i].id == floorID) return b.Floors[i].name;
				}
			}
			return "";
		}


		/// <summary>
		/// Opens the media picker at the last level used (levelForLogo) if one is set, otherwise at
		/// the app's starting level.
		/// </summary>
		private void chooseMapClick(object sender, RoutedEventArgs e)
		{
			int yui = myApp.getStartingLevel(1);
			if (myApp.levelForLogo != 0) yui = myApp.levelForLogo;
			AskOneMedia2 ss = new AskOneMedia2(myApp.TVT.getMessage(1701), 1, yui, false, false);
			ss.Owner = Application.Current.MainWindow;
			ss.ShowDialog();
			// A nonzero com means a media item was chosen, and res holds its index.
			if (ss.com != 0)
			{
				// Remembers the chosen item's level so the next picker opens there. Any failure in
				// the lookup is ignored and the choice is still applied.
				try
				{
					myApp.levelForLogo = myApp.mil[ss.res].level;
				}
				catch
				{
				}
				int ii = ss.res;
				// Shows the media name and keeps its index in planID. The floor only receives it
				// when putModifs runs.
				floorMapT.Text = myApp.getFullName(ii, true, false);
				planID = ii;
			}
		}


		/// <summary>
		/// Same as chooseMapClick, but fills the second map field and planID2.
		/// </summary>
		private void chooseMapClick2(object sender, RoutedEventArgs e)
		{
			int yui = myApp.getStartingLevel(1);
			if (myApp.levelForLogo != 0) yui = myApp.levelForLogo;
			AskOneMedia2 ss = new AskOneMedia2(myApp.TVT.getMessage(1701), 1, yui, false, false);
			ss.Owner = Application.Current.MainWindow;
			ss.ShowDialog();
			if (ss.com != 0)
			{
				try
				{
					myApp.levelForLogo = myApp.mil[ss.res].level;
				}
				catch
				{
				}
				int ii = ss.res;
				floorMapT2.Text = myApp.getFullName(ii, true, false);
				planID2 = ii;
			}
		}


		/// <summary>
		/// Same as chooseMapClick, but fills the mask field and planID3.
		/// </summary>
		private void chooseMaskClick(object sender, RoutedEventArgs e)
		{
			int yui = myApp.getStartingLevel(1);
			if (myApp.levelForLogo != 0) yui = myApp.levelForLogo;
			AskOneMedia2 ss = new AskOneMedia2(myApp.TVT.getMessage(1701), 1, yui, false, false);
			ss.Owner = Application.Current.MainWindow;
			ss.ShowDialog();
			if (ss.com != 0)
			{
				try
				{
					myApp.levelForLogo = myApp.mil[ss.res].level;
				}
				catch
				{
				}
				int ii = ss.res;
				floorMaskT.Text = myApp.getFullName(ii, true, false);
				planID3 = ii;
			}
		}


		/// <summary>
		/// Attaches a room to the current floor. Room links store floor ids, so a floor still at id
		/// 0 is refused with a message.
		/// </summary>
		private void Nouevau2_Click(object sender, RoutedEventArgs e)
		{
			if (curGroup != null)
			{
				if (curGroup.id == 0)
				{
					MessageBox.Show("you must save your floors before adding rooms to them. (ID is null)");
				}
				else
				{
					floorRoomDetail fs1 = new floorRoomDetail();

					AskOneBookingV2RoomFromBat ss = new AskOneBookingV2RoomFromBat(myApp.TVT.getMessage(2262), b);
					ss.Owner = Application.Current.MainWindow;
					ss.ShowDialog();
					// com is the chosen room id; 0 means the dialog was left without a choice.
					if (ss.com == 0) return;
					fs1.id = ss.com;
					// The new entry goes after the highest order already in fs.
					fs1.order = getMaxOrder2();
					for (int i = 0; i < b.Rooms.Count; i++)
					{
						if (b.Rooms[i].id == ss.com)
						{
							fs1.Name = b.Rooms[i].name;
							if (b.Rooms[i].floorID != 0)
							{
								if (b.Rooms[i].floorID != curGroup.id)
								{
									//si room déjà associé à un étage dit si c'est pas le meme
									string tmps = getFloorName(b.Rooms[i].floorID);
									// If no floor has the room's current floorID, execution falls
									// through to the code below and the room's main floorID is
									// switched to this floor.
									if (tmps == "")
									{

									}
									else
									{
										var res = myApp.TVTMessageBox("room " + fs1.Name + " is associated with floor " + tmps + ". Do you really want to associate this room to floor " + curGroup.name + " ?", myApp.TVT.getMessage(17), 0);
										if (res != MessageBoxResult.Yes)
										{
											return;
										}
										else
										{
											// ajo stays true unless the room already has a
											// floorIDrf link to this floor. This prevents a
											// duplicate link, but the fs entry is added in both
											// cases.
											bool ajo = true;
											if (b.Rooms[i].floorIDrf != null && b.Rooms[i].floorIDrf.Count > 0)
											{
												for (int y = b.Rooms[i].floorIDrf.Count - 1; y >= 0; y--)
												{
													if (b.Rooms[i].floorIDrf[y].id == curGroup.id)
													{
														ajo = false;
													}
												}
											}
											if (ajo)
											{
												if (b.Rooms[i].floorIDrf == null) b.Rooms[i].floorIDrf = new List<RoomFloor>();
												RoomFloor rf = new RoomFloor();
												rf.id = curGroup.id;
												rf.order = fs1.order;
												b.Rooms[i].floorIDrf.Add(rf);
												b.Rooms[i].modifs = true;
												b.Rooms[i].faitArgument();
												curGroup.modifs = true;
												b.modifs = true;
											}
											fs.Add(fs1);
											Liste2.ItemsSource = null;
											Liste2.ItemsSource = fs;
											Liste2.SelectedItem = fs1;
											Liste2.ScrollIntoView(Liste2.SelectedItem);
											return;
										}

									}
								}
							}//si room asociée pas à autre étage

							// Here the room has no floor, an unknown floor or this floor. It
							// becomes the room's main floor with the new order; if it already was,
							// the room is left unchanged but still listed.
							if (b.Rooms[i].floorID != curGroup.id)
							{
								b.Rooms[i].floorID = curGroup.id;
								b.Rooms[i].floorOrder = fs1.order;
								b.Rooms[i].modifs = true;
								b.Rooms[i].faitArgument();
								b.modifs = true;
								curGroup.modifs = true;
							}
							fs.Add(fs1);
							Liste2.ItemsSource = null;
							Liste2.ItemsSource = fs;
							Liste2.SelectedItem = fs1;
							Liste2.ScrollIntoView(Liste2.SelectedItem);
							return;
						}
					}
					// Reached only when no room in b.Rooms has the id the dialog returned.
					MessageBox.Show("cannot add room");
				}
			}
		}

		/// <summary>
		/// Detaches the selected room from the current floor and removes its entry from fs. The
		/// other entries keep their orders, so a gap remains until a move renumbers them.
		/// </summary>
		private void Delete2_Click(object sender, RoutedEventArgs e)
		{
			if (curGroup != null)
			{
				floorRoomDetail typ1 = Liste2.SelectedItem as floorRoomDetail;

				if (typ1 != null)
				{
					int orig0 = Liste2.Items.IndexOf(typ1);
					fs.Remove(typ1);
					if (typ1.id != 0)
					{
						for (int i = 0; i < b.Rooms.Count; i++)
						{
							if (b.Rooms[i].id == typ1.id)
							{
								// If this is the room's main floor, floorID and floorOrder are
								// reset to 0.
								if (b.Rooms[i].floorID == curGroup.id)
								{
									b.Rooms[i].floorID = 0;
									b.Rooms[i].floorOrder = 0;
									b.Rooms[i].modifs = true;
									b.Rooms[i].faitArgument();
									curGroup.modifs = true;
									b.modifs = true;
								}
								else
								{
									if (b.Rooms[i].floorIDrf != null && b.Rooms[i].floorIDrf.Count > 0)
									{
										// Otherwise every floorIDrf entry for this floor is
										// removed. The loop runs backward so RemoveAt does not
										// shift an unvisited entry past the index.
										for (int y = b.Rooms[i].floorIDrf.Count - 1; y >= 0; y--)
										{
											if (b.Rooms[i].floorIDrf[y].id == curGroup.id)
											{
												b.Rooms[i].floorIDrf.RemoveAt(y);
												b.Rooms[i].modifs = true;
												b.Rooms[i].faitArgument();
												curGroup.modifs = true;
												b.modifs = true;
											}
										}
									}
								}
								
							}
						}
					}

					Liste2.ItemsSource = null;
					Liste2.ItemsSource = fs;
					Liste2.Focus();
					// Reselection follows the same rule as Delete1_Click: the same index, or the
					// last entry.
					int l1 = fs.Count;
					if (l1 > 0)
					{
						if (l1 > orig0)
						{
							Liste2.SelectedItem = fs[orig0];
						}
						else
						{
							Liste2.SelectedItem = fs[l1 - 1];
						}
					}
				}
			}
		}

		private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Skipped while a move button rebinds Liste1.
			if (doNot) return;
			// curGroup still points to the previously selected floor here, so its edits are saved
			// before the editor is overwritten.
			putModifs();
			Floor curr = Liste1.SelectedItem as Floor;
			if (curr != null)
			{
				curGroup = curr;
				Description.Text = curGroup.description;
				planID = curGroup.planID;
				planID2 = curGroup.planID2;
				planID3 = curGroup.planID3;
				floorMapT.Text = curGroup.planName;
				floorMapT2.Text = curGroup.planName2;
				floorMaskT.Text = curGroup.planMask;
				name.Text = curGroup.name;
				nameID.Text = curGroup.id.ToString();
				order.Text = curGroup.order.ToString();

				// The room list is rebuilt for each newly selected floor; Liste2 never keeps
				// another floor's rooms.
				refaitFs();
				Liste2.ItemsSource = null;
				Liste2.ItemsSource = fs;

			}
			else
			{
				// With no floor selected, the editor and the picked ids are cleared, and curGroup
				// is null, so a later putModifs writes nothing.
				curGroup = null;
				nameID.Text = ""; order.Text = ""; name.Text = "";
				Description.Text = "";
				fs = null;
				planID = 0; planID2 = 0; planID3 = 0;
				floorMapT.Text = ""; floorMapT2.Text = ""; floorMaskT.Text = "";
				Liste2.ItemsSource = null;
			}
		}

		private void Liste2_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		/// <summary>
		/// Moves the selected room to the top of fs, and refaitOrder2 writes the new positions into
		/// the rooms. No doNot guard is needed because Liste2's selection handler does nothing.
		/// </summary>
		private void clickTop2(object sender, RoutedEventArgs e)
		{
			if (Liste2.SelectedItem != null && b != null && fs != null && fs.Count > 1)
			{
				floorRoomDetail curGroup2 = Liste2.SelectedItem as floorRoomDetail;
				if (curGroup2 == null) return;
				int numG = 0;
				for (; numG < fs.Count; numG++)
				{
					if (curGroup2 == fs[numG])
					{
						break;
					}
				}
				if (numG != 0)
				{
					fs.RemoveAt(numG);
					fs.Insert(0, curGroup2);
					refaitOrder2();
					Liste2.ItemsSource = null;
					Liste2.ItemsSource = fs;
					Liste2.ScrollIntoView(curGroup2);
					Liste2.SelectedItem = null;
					Liste2.SelectedItem = curGroup2;
				}

			}
		}


		/// <summary>
		/// Moves the selected room up one place. Room C at index 2 of A, B, C gives A, C, B, with
		/// C's stored order set to 2 and B's to 3.
		/// </summary>
		private void clickUp2(object sender, RoutedEventArgs e)
		{
			if (Liste2.SelectedItem != null && b != null && fs != null && fs.Count > 1)
			{
				floorRoomDetail curGroup2 = Liste2.SelectedItem as floorRoomDetail;
				if (curGroup2 == null) return;
				int numG = 0;
				for (; numG < fs.Count; numG++)
				{
					if (curGroup2 == fs[numG])
					{
						break;
					}
				}
				if (numG != 0)
				{
					fs.RemoveAt(numG);
					fs.Insert(numG - 1, curGroup2);
					refaitOrder2();
					Liste2.ItemsSource = null;
					Liste2.ItemsSource = fs;
					Liste2.ScrollIntoView(curGroup2);
					Liste2.SelectedItem = null;
					Liste2.SelectedItem = curGroup2;
				}

			}
		}

		/// <summary>
		/// Moves the selected room down one place; the last entry stays where it is.
		/// </summary>
		private void clickDown2(object sender, RoutedEventArgs e)
		{
			if (Liste2.SelectedItem != null && b != null && fs != null && fs.Count > 1)
			{
				floorRoomDetail curGroup2 = Liste2.SelectedItem as floorRoomDetail;
				if (curGroup2 == null) return;
				int numG = 0;
				for (; numG < fs.Count; numG++)
				{
					if (curGroup2 == fs[numG])
					{
						break;
					}
				}
				if (numG < fs.Count - 1)
				{
					fs.RemoveAt(numG);
					fs.Insert(numG + 1, curGroup2);
					refaitOrder2();
					Liste2.ItemsSource = null;
					Liste2.ItemsSource = fs;
					Liste2.ScrollIntoView(curGroup2);
					Liste2.SelectedItem = null;
					Liste2.SelectedItem = curGroup2;
				}

			}
		}

		/// <summary>
		/// Moves the selected room to the end of fs, so refaitOrder2 gives it order n.
		/// </summary>
		private void clickBottom2(object sender, RoutedEventArgs e)
		{
			if (Liste2.SelectedItem != null && b != null && fs != null && fs.Count > 1)
			{
				floorRoomDetail curGroup2 = Liste2.SelectedItem as floorRoomDetail;
				if (curGroup2 == null) return;
				int numG = 0;
				for (; numG < fs.Count; numG++)
				{
					if (curGroup2 == fs[numG])
					{
						break;
					}
				}
				if (numG < fs.Count - 1)
				{
					fs.RemoveAt(numG);
					fs.Add(curGroup2);
					refaitOrder2();
					Liste2.ItemsSource = null;
					Liste2.ItemsSource = fs;
					Liste2.ScrollIntoView(curGroup2);
					Liste2.SelectedItem = null;
					Liste2.SelectedItem = curGroup2;
				}

			}
		}
	}
}
