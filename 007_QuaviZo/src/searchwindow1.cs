/*
 * Lists media items from the application's shared catalogue (myApp.mil) in a DevExpress grid, fed
 * by one of three routes: a simple text search, the whole catalogue when the search box is empty,
 * or a field-based search set up in a dialog. Every route keeps only catalogue entries with type 1
 * and dirType 0 and, when a user is set, only those the app authorises. Each kept entry is wrapped
 * in a RecherchePourDataGrid row, and the rows become the grid's ItemsSource after the columns are
 * rebuilt. For the field search, fabriqueColonnes and metDonneesDansColonne both key each column
 * and row slot by the criterion's index in rechercheElementInfoList. Selecting one row opens its
 * properties, a press followed by a move drags the selected items, and printing or exporting goes
 * through a PrintableControlLink over the table view.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviZo.sources;

namespace QuaviZo
{
	public partial class searchWindow1 : DevExpress.Xpf.Docking.LayoutPanel
	{
		/// <summary>
		/// The running App; the catalogue, the search calls, the criteria list and the helper
		/// methods are all reached through it.
		/// </summary>
		private App myApp;
		/// <summary>
		/// Set by View_PreviewMouseDown when a press qualifies, then read and reset by the next
		/// View_PreviewMouseMove that finds selected rows.
		/// </summary>
		private bool dragStarted = false;
		/// <summary>
		/// Stays false until Loaded, so selection changes raised while the panel is still being
		/// built do not open property windows.
		/// </summary>
		bool canSelect = false;

		/// <summary>
		/// The panel is its own DataContext and starts with an empty grid. The preview mouse and
		/// drag-over handlers are attached to the table view in code here, because dragging starts
		/// from them.
		/// </summary>
		public searchWindow1()
		{
			canSelect = false;
			InitializeComponent();
			myApp = Application.Current as App;
			this.DataContext = this;
			this.AllowDrop = true;
			this.dataGrid1.ItemsSource = null;
			this.view.AllowDrop = true;
			this.view.PreviewMouseDown += new MouseButtonEventHandler(View_PreviewMouseDown);
			this.view.PreviewMouseMove += new MouseEventHandler(View_PreviewMouseMove);
			this.view.DragOver += new DragEventHandler(View_DragOver);
		}

        private void LayoutPanel_Loaded(object sender, RoutedEventArgs e)
        {
			canSelect = true;
        }

        /// <summary>
        /// Clears the app's reference to this panel once it has closed.
        /// </summary>
        private void onClosed(object sender, EventArgs e)
		{
			myApp.wSearchWindow = null;
		}

		/// <summary>
		/// With text in the box, it runs the simple search and shows the matching catalogue items.
		/// With an empty box, it lists every qualifying catalogue item instead. Both branches build
		/// the single name column.
		/// </summary>
		private void clickSearch(object sender, RoutedEventArgs e)
		{
			if (searchBox.Text != null && searchBox.Text != "")
			{
				// Mode 1 is used only when Control is the sole modifier held, because
				// Keyboard.Modifiers must equal Control exactly; Ctrl+Shift still gives 0.
				int filtre = 0;
				if (Keyboard.Modifiers == ModifierKeys.Control)
				{
					//on force la recherche de tout
					filtre = 1;
				}
				List<int> res = myApp.DoSimpleSearch(searchBox.Text, filtre);

				if (res != null && res.Count > 0)
				{
					List<RecherchePourDataGrid> rs = new List<RecherchePourDataGrid>();
					// If an exception stops the loop part way, the catch is silent and the rows
					// built so far are still shown.
					try
					{
						for (int i = 0; i < res.Count; i++)
						{
							int id = res[i];
							// Ids that the search returns but the catalogue does not contain are
							// skipped.
							if (myApp.mil.Keys.Contains(id))
							{
								if (myApp.mil[id].type == 1 && myApp.mil[id].dirType == 0)
								{
									bool couldAdd = true;

									// Without a current user every qualifying item is listed; with
									// one, regardeSiMediaElementAutorise decides for each id.
									if (myApp.myTVTUser != null) 
									{
										couldAdd = myApp.regardeSiMediaElementAutorise(id);
									}
									if (couldAdd)
									{
										RecherchePourDataGrid r = new RecherchePourDataGrid();
										r.initialiseDatas(9);
										r._mi = myApp.mil[id];
										rs.Add(r);
									}
								}
							}
						}
					}
					catch
					{
					}

					// fabriqueColonnesFullSearch resets ItemsSource to null and clears the
					// columns, so it has to run before the new rows are assigned.
					fabriqueColonnesFullSearch();
					this.dataGrid1.ItemsSource = rs;
				}
				else
				{
					this.dataGrid1.ItemsSource = null;
				}
			}
			else
			{
				List<RecherchePourDataGrid> rs = new List<RecherchePourDataGrid>();
				try
				{
					// This threshold counts every catalogue entry, not only the listed ones: 150
					// entries of which 20 qualify still give Collapsed.
					if (myApp.mil.Count > 100)
						myApp.visibilityForSearchWindow = Visibility.Collapsed;
					else
						myApp.visibilityForSearchWindow = Visibility.Visible;
					foreach (int id in myApp.mil.Keys)
					{
						if (myApp.mil[id].type == 1 && myApp.mil[id].dirType == 0)
						{
							bool couldAdd = true;
							if (myApp.myTVTUser != null)
							{
								couldAdd = myApp.regardeSiMediaElementAutorise(id);
							}
							if (couldAdd)
							{
								RecherchePourDataGrid r = new RecherchePourDataGrid();
								r.initialiseDatas(9);
								r._mi = myApp.mil[id];
								rs.Add(r);
							}
						}
					}
				}
				catch
				{
				}

				fabriqueColonnesFullSearch();
				this.dataGrid1.ItemsSource = rs;
			}
		}

		/// <summary>
		/// Builds the XAML text of a DataTemplate whose only element is a TextBox showing fixed
		/// text.
		/// </summary>
		string CreateColumnTemplate() 
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("<DataTemplate ");
			sb.Append("xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' ");
			sb.Append("xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>");

			sb.Append("<TextBox Text='coucou'/>");

			sb.Append("</DataTemplate>");

			return sb.ToString();
		}

        /// <summary>
        /// Rebuilds the grid's columns from the field-search criteria. It empties the source and
        /// the columns first, and leaves no columns when there are no criteria.
        /// </summary>
        private void fabriqueColonnes()
		{
			this.dataGrid1.ItemsSource = null;
			this.dataGrid1.Columns.Clear();

			if (myApp.rechercheElementInfoList == null || myApp.rechercheElementInfoList.Count == 0)
				return;

			// The column changes are batched. EndUpdate sits after the catch, so it still runs
			// when a column setup throws.
			this.dataGrid1.Columns.BeginUpdate();
			try
			{
				GridColumn gc;
				int i;
				bool rajoutNomColonne = false;
				// The first pass checks whether any sorted criterion is already a name criterion
				// (_type 1 or 5). If there is none, a name column is added in front so that
				// results always show their name.
				for (i = 0; i < myApp.rechercheElementInfoList.Count; i++)
				{
					if (myApp.rechercheElementInfoList[i]._sort != 0 && (myApp.rechercheElementInfoList[i]._type == 1 || myApp.rechercheElementInfoList[i]._type == 5))
					{
						rajoutNomColonne = true;
						break;
					}
				}
				if (rajoutNomColonne == false)
				{
					gc = new GridColumn();
					gc.FieldName = "mi.nameAndDuration";
					gc.Width = 150;
					gc.Header = myApp.TVT.getMessage(918);// "Nom";
					gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
					gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
					gc.CellStyle = (Style)FindResource("customCellStyle");
					this.dataGrid1.Columns.Add(gc);
				}

				for (i = 0; i < myApp.rechercheElementInfoList.Count; i++)
				{
					// Criteria with _sort 0 get no column, but the loop index still advances, so a
					// column's binding suffix always equals the criterion's position. For example,
					// the fourth criterion binds to "datas3" even when earlier ones are hidden.
					if (myApp.rechercheElementInfoList[i]._sort != 0)
					{
						switch (myApp.rechercheElementInfoList[i]._type)
						{
							// Types 1 and 5 both produce the same 150-wide name column.
							case 1:
								gc = new GridColumn();
								gc.Width = 150;
								gc.FieldName = "mi.nameAndDuration";
								gc.Header = myApp.TVT.getMessage(918);// "Nom";
								gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
								gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
								gc.CellStyle = (Style)FindResource("customCellStyle");
								this.dataGrid1.Columns.Add(gc);
								break;
							case 2:
								gc = new GridColumn();
								gc.FieldName = "mi.categoryWPF";
								gc.Header = myApp.TVT.getMessage(387);// "Categorie";
								gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
								gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
								gc.CellStyle = (Style)FindResource("customCellStyle");
								this.dataGrid1.Columns.Add(gc);
								break;
							case 3:
								gc = new GridColumn();
								gc.FieldName = "mi.descriptionWPF";
								gc.Header = myApp.TVT.getMessage(154);// "Description";
								gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
								gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
								gc.CellStyle = (Style)FindResource("customCellStyle");
								this.dataGrid1.Columns.Add(gc);
								break;

							case 4:
								gc = new GridColumn();
								gc.Width = 150;
								gc.FieldName = "mi.nameWPF";
								gc.Header = myApp.TVT.getMessage(920);// "Nom du fichier";
								gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
								gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
								gc.CellStyle = (Style)FindResource("customCellStyle");
								this.dataGrid1.Columns.Add(gc);
								break;

							case 5:
								gc = new GridColumn();
								gc.Width = 150;
								gc.FieldName = "mi.nameAndDuration";
								gc.Header = myApp.TVT.getMessage(918);// "Nom";
								gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
								gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
								gc.CellStyle = (Style)FindResource("customCellStyle");
								this.dataGrid1.Columns.Add(gc);
								break;

							// Any other criterion type is a user-defined field; without mChamps it
							// adds no column.
							default:
								if (myApp.rechercheElementInfoList[i].mChamps != null)
								{
									gc = new GridColumn();
									gc.FieldName = "datas" + i.ToString();
									gc.Header = myApp.rechercheElementInfoList[i].mChamps._nomChamp;
									gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
									gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
									gc.CellStyle = (Style)FindResource("customCellStyle");
									int typeChamp = myApp.rechercheElementInfoList[i].mChamps._typeChamp;
									// Single-choice list fields (41–79) and multi-choice list
									// fields (101–139) keep the "datas" binding, because
									// metDonneesDansColonne writes their looked-up names as text
									// into that slot.
									if (typeChamp > 40 && typeChamp < 80)   // 41-51 de champ Liste
									{

									}
									else
									{
										if (typeChamp > 100 && typeChamp < 140) // 101-112 choix multiple de champ Liste
										{

										}
										else
										{
											switch (typeChamp)
											{
												// Dates bind to the row's mdate slot for this index,
												// while 11 and 12 bind directly to the item's
												// created and modified values.
												case 5:
													gc.FieldName = "mdate" + i.ToString();
													break;

												case 11:
													gc.FieldName = "mi.createdWPF";
													break;

												case 12:
													gc.FieldName = "mi.lastModifiedWPF";
													break;

												// Types 8, 9, 10 and 4 keep the default "datas"
												// binding.
												case 8:
												case 9:
												case 10:
													break;

												// Types 2 and 3 bind to the bool slot in a fixed,
												// non-resizable column 60 wide; types 1 and 6 do the
												// same with the numeric slot.
												case 2:
												case 3:
													gc.FieldName = "bool" + i.ToString();
													gc.FixedWidth = true;
													gc.Width = 60;
													gc.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
													break;

												case 1:
												case 6:
													gc.FieldName = "num" + i.ToString();
													gc.FixedWidth = true;
													gc.Width = 60;
													gc.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
													break;
													
												case 4:
													break;
											}
										}
									}
									this.dataGrid1.Columns.Add(gc);
								}
								break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (ex != null && ex.Message != null)
					myApp.TVT.AjouteDebug("fabriqueColonnes error=" + ex.Message);
			}
			this.dataGrid1.Columns.EndUpdate();
		}

		private void fabriqueColonnesFullSearch()
		{
			this.dataGrid1.ItemsSource = null;
			this.dataGrid1.Columns.Clear();
			this.dataGrid1.Columns.BeginUpdate();
			try
			{
				GridColumn  gc = new GridColumn();
				gc.FieldName = "mi.nameAndDuration";
				gc.Header =  myApp.TVT.getMessage(918);// "Nom";
				gc.Width = 300;
				gc.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
				gc.AllowEditing = DevExpress.Utils.DefaultBoolean.False;
				gc.CellStyle = (Style)FindResource("customCellStyle");
				this.dataGrid1.Columns.Add(gc);
			}
			catch (Exception ex)
			{
				if (ex != null && ex.Message != null)
					myApp.TVT.AjouteDebug("fabriqueColonnes error=" + ex.Message);
			}
			this.dataGrid1.Columns.EndUpdate();
		}

		/// <summary>
		/// Copies one search-result column into the numCol slot of a row. The field type of
		/// criterion numCol decides how the value is read; any exception is logged and leaves the
		/// slot partly filled.
		/// </summary>
		private void metDonneesDansColonne(RecherchePourDataGrid r, RechercheElementResColumn col, int numCol)
		{
			try
			{
				if (myApp.rechercheElementInfoList[numCol].mChamps != null)
				{
					int typeChamp = myApp.rechercheElementInfoList[numCol].mChamps._typeChamp;
					// For a single-choice list, valNum holds the counter of the chosen entry, and
					// 0 means no value. Subtracting 41 selects the list definition: type 43 uses
					// m_RensListeDef[2], whose entries are scanned for _compteur equal to valNum
					// so that its _Nom can be written.
					if (typeChamp > 40 && typeChamp < 80)   // 41-51 de champ Liste
					{
						if (col.valNum != 0)
						{
							typeChamp = typeChamp - 41;
							if (typeChamp <= myApp.TVT.tvt.m_RensListeDef.Count)
							{
								RensListeDef rld = myApp.TVT.tvt.m_RensListeDef[typeChamp];
								int count = rld._m_RensListe.Count;
								for (int i = 0; i < count; i++)
								{
									if (rld._m_RensListe[i]._compteur == col.valNum)
									{
										r.datas[numCol] = rld._m_RensListe[i]._Nom;
										break;
									}
								}
							}
						}
					}
					else
					{
						// For a multi-choice list, valString holds semicolon-separated counters,
						// and typeChamp - 101 selects the list definition.
						if (typeChamp > 100 && typeChamp < 140) // 101-112 choix multiple de champ Liste
						{
							if (col.valString != "")
							{
								List<int> ints = new List<int>();
								string s = col.valString;
								// Splits valString on ';'. For example, "4;7" gives [4, 7], and a
								// trailing ';' ends the loop with an empty remainder. A piece that
								// is not a number makes int.Parse throw, which the outer catch
								// logs.
								while (s != null && s != "")
								{
									int ind = s.IndexOf(';', 0);
									if (ind == -1)
									{
										if (s != null && s != "")
										{
											int val = int.Parse(s);
											ints.Add(val);
										}
										break;
									}
									else
									{
										string s1 = s.Substring(0, ind);
										int val = int.Parse(s1);
										ints.Add(val);
										s = s.Substring(ind + 1);
									}
								}
								if (ints.Count > 0)
								{
									typeChamp = typeChamp - 101;
									if (typeChamp <= myApp.TVT.tvt.m_RensListeDef.Count)
									{
										RensListeDef rld = myApp.TVT.tvt.m_RensListeDef[typeChamp];
										int count1 = rld._m_RensListe.Count;
										for (int ib = 0; ib < ints.Count; ib++)
										{
											int val = ints[ib];
											for (int i = 0; i < count1; i++)
											{
												if (rld._m_RensListe[i]._compteur == val)
												{
													// The first matching name is written into the slot
													// when it is an empty string, and later ones are
													// appended with " - ", giving for example "Red -
													// Blue". Counters with no matching entry are
													// ignored.
													if (r.datas[numCol] == "")
														r.datas[numCol] = rld._m_RensListe[i]._Nom;
													else
													{
														r.datas[numCol] = r.datas[numCol] + " - " + rld._m_RensListe[i]._Nom;
													}
													break;
												}
											}
										}
									}
								}
							}
						}
						else
						{
							switch (typeChamp)
							{
								case 5:
									r.mdate[numCol] = col.valDate;
									break;

								// Types 11 and 12 need no value, because their columns bind to the
								// media item itself; 8 to 10 are not filled either.
								case 11:
									break;

								case 12:
									break;

								case 8:
								case 9:
								case 10:
									break;

								// Type 2 gives true when valNum is non-zero; type 3 below is the
								// inverse, giving true when valNum is 0.
								case 2:
									if (col.valNum != 0)
									{
										r.mybool[numCol] = true;
									}
									else
									{
										r.mybool[numCol] = false;
									}
									break;

								case 3:
									if (col.valNum != 0)
									{
										r.mybool[numCol] = false;
									}
									else
									{
										r.mybool[numCol] = true;
									}
									break;

								case 1:
								case 6:
									r.num[numCol] = col.valNum;
									break;

								// Text values are written only when not empty, so the slot keeps
								// its initial value otherwise.
								case 4:
									if (col.valString != "")
									{
										r.datas[numCol] = col.valString;
									}
									break;

								default:
									if (col.valString != "")
									{
										r.datas[numCol]= col.valString;
									}
									break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				if (e != null && e.Message != null)
					myApp.TVT.AjouteDebug("metDonneesDansColonne error=" + e.Message);
			}
		}

        /// <summary>
        /// Runs the field search with the current criteria, rebuilds the columns, and fills each
        /// row's slots from the result columns. Null criteria, no results or a thrown exception all
        /// leave the grid empty.
        /// </summary>
        private void updateSearch()
		{
			if (myApp.rechercheElementInfoList == null)
			{
				this.dataGrid1.ItemsSource = null;
			}
			else
			{
				try
				{
					List<RechercheElementRes> rs = myApp.DoSearch(myApp.rechercheElementInfoList);

					if (rs != null && rs.Count > 0)
					{
						// Unlike the empty-box listing, this threshold counts the search results:
						// 101 results give Collapsed, 100 give Visible.
						if (rs.Count > 100)
							myApp.visibilityForSearchWindow = Visibility.Collapsed;
						else
							myApp.visibilityForSearchWindow = Visibility.Visible;
						// fabriqueColonnes also resets ItemsSource, so it runs before the rows are
						// assigned.
						fabriqueColonnes();

						List<RecherchePourDataGrid> rsout = new List<RecherchePourDataGrid>();
						try
						{
							for (int i = 0; i < rs.Count; i++)
							{
								int id = rs[i].id;
								if (myApp.mil.Keys.Contains(id))
								{
									if (myApp.mil[id].type == 1 && myApp.mil[id].dirType == 0)
									{
										bool couldAdd = true;
										if (myApp.myTVTUser != null)
										{
											couldAdd = myApp.regardeSiMediaElementAutorise(id);
										}
										if (couldAdd)
										{
											RecherchePourDataGrid r = new RecherchePourDataGrid();
											r.initialiseDatas(9);
											r._mi = myApp.mil[id];
											if (rs[i].columns != null)
											{
												// Result columns are read by criterion position j. A
												// columns array shorter than the criteria list
												// throws here, and the silent inner catch then keeps
												// only the rows already built.
												for (int j = 0; j < myApp.rechercheElementInfoList.Count; j++)
												{
													RechercheElementResColumn col = rs[i].columns[j];
													if (col != null)
													{
														metDonneesDansColonne(r, rs[i].columns[j], j);
													}
												}
											}
											rsout.Add(r);
										}
									}
								}
							}
						}
						catch
						{
						}
						this.dataGrid1.ItemsSource = rsout;
					}
					else
					{
						this.dataGrid1.ItemsSource = null;
					}
				}
				catch (Exception e)
				{
					if (e != null && e.Message != null)
						myApp.TVT.AjouteDebug("updateSearch error=" + e.Message);
					this.dataGrid1.ItemsSource = null;
				}
			}
		}
		
		/// <summary>
		/// Opens the field-search dialog modally, seeded with the current criteria. A non-null res
		/// replaces the app's criteria and reruns the search; otherwise the criteria and the grid
		/// stay as they were.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			QuaviZo.sources.FieldSearch1 dlgSearch = new QuaviZo.sources.FieldSearch1();
			dlgSearch.Owner = System.Windows.Application.Current.MainWindow;
			if (myApp.rechercheElementInfoList != null)
				dlgSearch.sourceRes = myApp.rechercheElementInfoList;
			dlgSearch.ShowDialog();
			if (dlgSearch.res != null)
			{
				myApp.rechercheElementInfoList = dlgSearch.res;
				updateSearch();
			}
		}

		/// <summary>
		/// Opens the properties view for one media item, with fixed arguments; nothing happens for
		/// null.
		/// </summary>
		private void showMedia(MediaItems mi)
		{
			if (mi != null)
			{
				myApp.openProperties(4, 1, mi, 116);
			}
		}

		/// <summary>
		/// Opens properties only after Loaded and only when exactly one row is selected. A selected
		/// object that is not a RecherchePourDataGrid causes an exception, which is caught and
		/// logged.
		/// </summary>
		private void dataGrid1_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
		{
			try
			{
				if (canSelect)
				{
					int n = this.view.DataControl.SelectedItems.Count;
					if (n == 1)
					{
						RecherchePourDataGrid r = this.view.DataControl.SelectedItems[0] as RecherchePourDataGrid;
						showMedia(r.mi);
					}
				}
			}
			catch (Exception ex)
			{
				if (ex != null && ex.Message != null)
					myApp.TVT.AjouteDebug("selectionTableView_FocusedRowChanged error=" + ex.Message);
			}
		}

		/// <summary>
		/// Over a grid row, the drop effect is Copy while Ctrl is held and Move otherwise; anywhere
		/// else it is None. The event is always marked handled.
		/// </summary>
		private void View_DragOver(object sender, DragEventArgs e)
		{
			if (this.view.GetRowElementByTreeElement(e.OriginalSource as DependencyObject) == null)
				e.Effects = DragDropEffects.None;
			else
				e.Effects = IsCopyEffect(e) ? DragDropEffects.Copy : DragDropEffects.Move;
			e.Handled = true;
		}

		private bool IsCopyEffect(DragEventArgs e)
		{
			return ((e.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey);
		}

		/// <summary>
		/// The first move after an armed press builds the drag payload from every selected row and
		/// starts the drag. The flag is then reset, even when building the payload throws.
		/// </summary>
		private void View_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragStarted)
			{
				List<int> list = this.view.DataControl.GetSelectedRowHandles().ToList<int>();
				if (list != null && list.Count > 0)
				{
					try
					{
						string firstImageName = "";
						string firstImageLocation = "";
						myDragAndDropClass t = new myDragAndDropClass();
						t.type = 1;
						t.mf = new myFirstDragObject();
						t.mf.name = "";
						t.mf.id = new List<int>();
						t.mf.type = 0;
						for (int i = 0; i < list.Count; i++)
						{
							int j = list[i];
							RecherchePourDataGrid r = (RecherchePourDataGrid)this.dataGrid1.GetRow(j);
							if (r != null)
							{
								MediaItems mi = r._mi;
								// Folder rows (dirType not 0) are left out of the payload.
								if (mi.dirType == 0) //on ne peut pas draguer un dossier
								{
									// The payload name is the first draggable item's counter as
									// text, while id collects the counters of all draggable items
									// in selection order.
									if (t.mf.name == "")
										t.mf.name = mi.compteur.ToString();
									t.mf.id.Add(mi.compteur);
									if (firstImageName == "")
										firstImageName = myApp.getImageName(mi.compteur, mi.type,0);
									if (firstImageLocation == "")
										firstImageLocation = myApp.TVT.BraraLinLocalDirectory + @"\QuaviZo\Images1\DragDropVideo.jpg";
								}
							}
						}
						myApp.myDoDragDrop(dataGrid1, t, firstImageName, firstImageLocation);
					}
                    catch (Exception ex)
                    {
						if (ex != null && ex.Message != null)
							myApp.TVT.AjouteDebug("View_PreviewMouseMove error=" + ex.Message);
					}
					dragStarted = false;
				}
			}
		}

		/// <summary>
		/// Arms a drag only when rows are selected, the press falls below the top 30 pixels and
		/// more than 40 pixels from the grid's right edge, and the source is the TableView itself.
		/// For example, in a 500-wide grid a press at x 470 does not arm, since the limit is 460.
		/// </summary>
		private void View_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				List<int> list = this.view.DataControl.GetSelectedRowHandles().ToList<int>();
				if (list != null && list.Count > 0)
				{
					Point p = e.GetPosition(dataGrid1);
					if (p.Y > 30)
					{
						if (p.X < dataGrid1.ActualWidth-40) 
						{
							if (e.Source.ToString() == "DevExpress.Xpf.Grid.TableView")
							{
								dragStarted = true;
							}
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shows a print preview of the table view with the panel's pageFooterTemplate as the page
		/// footer, owned by the app's W1 window.
		/// </summary>
		private void printClick(object sender, RoutedEventArgs e)
		{
			PrintableControlLink printableControlLink = new PrintableControlLink((TableView)this.dataGrid1.View);
			printableControlLink.PageFooterTemplate = (DataTemplate)this.Resources["pageFooterTemplate"];
			printableControlLink.ShowPrintPreviewDialog(myApp.W1);
		}

		/// <summary>
		/// Asks for a destination file, with xlsx as the extension; a null path means nothing is
		/// exported.
		/// </summary>
		private void exportClick(object sender, RoutedEventArgs e)
		{
			List<string> filter = null;
			string s=myApp.choisirFichier(myApp.TVT.getMessage(923), null, myApp.TVT.getMessage(922), "xlsx", ref filter);
			if(s!=null)
            {
				PrintableControlLink printableControlLink = new PrintableControlLink((TableView)this.dataGrid1.View);
				printableControlLink.ExportToXlsx(s);
			}
		}

		/// <summary>
		/// Reruns the field search with the criteria already stored in the app.
		/// </summary>
		private void updateClick(object sender, RoutedEventArgs e)
		{
			updateSearch();
		}
	}
}
