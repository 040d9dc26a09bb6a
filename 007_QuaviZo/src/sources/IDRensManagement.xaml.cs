/*
 * A WPF window for editing the field definitions held in myApp.TELREVEX.telrevex.m_nomsChamps:
 * adding, renaming, deleting and reordering fields, and setting each field's type. The selected
 * field is kept in the read-only dependency property mChamps. updateTypeChamp moves a field's
 * typeChamp code to and from the UI state in myB, writing back the outgoing field before it loads
 * the incoming one. initListes takes a serialized snapshot of the list and starts an empty removal
 * list. clickSaveModif serializes the list again, compares it with the deserialized snapshot and
 * sends NEW, MODIFICATION and DELETE entries to the application in one valiseAModifIDRensDef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuaviZo.sources {
    /// <summary>
    /// Logique d'interaction pour IDRensManagement.xaml
    /// </summary>
    /// 
    public partial class IDRensManagement : Window {
        public App myApp;
        /// <summary>
        /// UI state read and written by the type-mapping and reordering code: Selected is the
        /// chosen type option, NumeroListe is the list index used by options 3 and 4, and
        /// myTypeCategory is the category filter, where 0 means no specific category.
        /// </summary>
        public myBoolIDRM myB { get; set; }
        /// <summary>
        /// Holds deleted fields whose _CompteurNomsChamps is nonzero, so that clickSaveModif can
        /// emit DELETE entries for them. Fields with a zero counter are not recorded. initListes
        /// resets this list.
        /// </summary>
        private List<Champs> removeChamps;
        /// <summary>
        /// Serialized copy of m_nomsChamps taken by initListes. clickSaveModif compares a fresh
        /// serialization against it to detect changes and deserializes it to get the old values of
        /// each field.
        /// </summary>
        private string originalChamps;

        /// <summary>
        /// Registered read-only, so outside code can bind to mChampsProperty but only this assembly
        /// can set the value, through the internal setter.
        /// </summary>
        private static readonly DependencyPropertyKey mChampsPropertyKey =
                DependencyProperty.RegisterReadOnly(
                        "mChamps",
                        typeof(Champs),
                        typeof(IDRensManagement),
                        new UIPropertyMetadata());

        public static readonly DependencyProperty mChampsProperty = mChampsPropertyKey.DependencyProperty;

        public Champs mChamps {
            get { return (Champs)GetValue(mChampsProperty); }
            internal set { SetValue(mChampsPropertyKey, value); }
        }

        /// <summary>
        /// myB is created and DataContext is set before InitializeComponent, so both exist when the
        /// XAML is loaded. The ItemsSource assignments must come after InitializeComponent because
        /// typeCat, numeroListe and Liste only exist after that call.
        /// </summary>
        public IDRensManagement() {
            myB = new myBoolIDRM();
            mChamps = null;
            myApp = Application.Current as App;

            DataContext = this;
            InitializeComponent();

            typeCat.ItemsSource = myApp.TELREVEX.telrevex.m_rensCategory;
            typeCat.SelectedIndex = 0;
            myB.myTypeCategory = 0;

            numeroListe.ItemsSource = myApp.TELREVEX.telrevex.m_RensListeDef;
            initListes();
        }

        /// <summary>
        /// Setting ItemsSource to null and then back to the same list makes the ListBox rebuild its
        /// items after the list has been reordered in place. The selection is then restored to
        /// mChamps.
        /// </summary>
        public void update() {
            Liste.ItemsSource = null;
            Liste.ItemsSource = myApp.TELREVEX.telrevex.m_nomsChamps;
            Liste.SelectedItem = mChamps;
        }

        /// <summary>
        /// Writes the current UI type choice back into the outgoing field (mChamps), then makes
        /// newChamps current and loads its type into myB. For options 3 and 4 the code is an offset
        /// plus NumeroListe: Selected 3 with NumeroListe 2 gives typeChamp 43, and Selected 4 with
        /// NumeroListe 0 gives 101. The other options go through a fixed table.
        /// </summary>
        public void updateTypeChamp(Champs newChamps) {
            if (mChamps != null) {
                if (myB.Selected == 3) mChamps.typeChamp = myB.NumeroListe + 41;
                else if (myB.Selected == 4) mChamps.typeChamp = myB.NumeroListe + 101;
                else {
                    switch (myB.Selected) {
                        case 1:
                            mChamps.typeChamp = 1;
                            break;
                        case 2:
                            mChamps.typeChamp = 5;
                            break;
                        case 5:
                            mChamps.typeChamp = 11;
                            break;
                        case 6:
                            mChamps.typeChamp = 12;
                            break;
                        case 7:
                            mChamps.typeChamp = 2;
                            break;
                        case 8:
                            mChamps.typeChamp = 3;
                            break;
                        case 9:
                            mChamps.typeChamp = 4;
                            break;
                        case 10:
                            mChamps.typeChamp = 6;
                            break;
                        default:
                            mChamps.typeChamp = 0;
                            break;
                    }
                }
                // Called on the outgoing field after its type has been written and before the
                // selection changes.
                mChamps.faitArgument();
            }
            // Callers often pass the current selection itself, so the same field is first written
            // from the UI and then reloaded into it.
            mChamps = newChamps;
            if (mChamps != null) {
                // Reverses the offsets: 43 falls in 41..79, which gives Selected 3 and NumeroListe
                // 2. Codes outside both ranges and not in the switch, such as 90 or 150, give
                // Selected 0.
                if (mChamps.typeChamp > 40 && mChamps.typeChamp < 80) {
                    myB.Selected = 3;
                    myB.NumeroListe = mChamps.typeChamp - 41;
                }
                else if (mChamps.typeChamp > 100 && mChamps.typeChamp < 140) {
                    myB.Selected = 4;
                    myB.NumeroListe = mChamps.typeChamp - 101;
                }
                else {
                    switch (mChamps.typeChamp) {
                        case 1:
                            myB.Selected = 1;
                            break;
                        case 2:
                            myB.Selected = 7;
                            break;
                        case 3:
                            myB.Selected = 8;
                            break;
                        case 4:
                            myB.Selected = 9;
                            break;
                        case 5:
                            myB.Selected = 2;
                            break;
                        case 6:
                            myB.Selected = 10;
                            break;
                        case 11:
                            myB.Selected = 5;
                            break;
                        case 12:
                            myB.Selected = 6;
                            break;
                        default:
                            myB.Selected = 0;
                            break;
                    }
                    // Any type that is not list-based has no list index, so NumeroListe is reset.
                    myB.NumeroListe = 0;
                }
            }
            else {
                myB.Selected = 0;
                myB.NumeroListe = 0;
            }
        }

        /// <summary>
        /// Rebinds the list and picks a starting field. With category 0 this is the first field;
        /// otherwise it is the first field whose _typeCategorieID matches the filter. If the list
        /// is empty or nothing matches, cFind stays null and the UI type resets to 0. The snapshot
        /// is taken after updateTypeChamp has written back the previous field, and removeChamps is
        /// cleared, so this also serves as the baseline reset after a save or a category change.
        /// </summary>
        public void initListes() {
            Liste.ItemsSource = null;
            Liste.ItemsSource = myApp.TELREVEX.telrevex.m_nomsChamps;
            Champs cFind = null;
            if (myApp.TELREVEX.telrevex.m_nomsChamps.Count == 0) { 
            }
            else { 
                if (myB.myTypeCategory==0) cFind = myApp.TELREVEX.telrevex.m_nomsChamps[0];
                else {
                    for (int i=0;i<myApp.TELREVEX.telrevex.m_nomsChamps.Count;i++) {
                        if (myApp.TELREVEX.telrevex.m_nomsChamps[i]._typeCategorieID==myB.myTypeCategory) {
                            cFind = myApp.TELREVEX.telrevex.m_nomsChamps[i];
                            break;
                        }
                    }
                }
            }
            updateTypeChamp(cFind);
            if (cFind != null) Liste.SelectedItem = cFind;
            originalChamps = myApp.TELREVEX.SerializeObject(myApp.TELREVEX.telrevex.m_nomsChamps);
            removeChamps = new List<Champs>();
        }

        /// <summary>
        /// Delays entering edit mode after an add: ContainerFromItem returns null until the ListBox
        /// has generated a container for the new item.
        /// </summary>
        System.Windows.Threading.DispatcherTimer messageTimer = null;

        /// <summary>
        /// Appends a field with the default name from message 724 in the current category, makes it
        /// the current field, selects it, and after 200 ms puts its text into edit mode through
        /// messageTimer_Tick2.
        /// </summary>
        private void clickNewListe(object sender, RoutedEventArgs e) {
            Champs cNew = new Champs();
            cNew._nomChamp = myApp.TELREVEX.getMessage(724);
            cNew.typeCategorieID = myB.myTypeCategory;
            myApp.TELREVEX.telrevex.m_nomsChamps.Add(cNew);
            updateTypeChamp(cNew);
            Liste.ItemsSource = null;
            Liste.Focus();
            Liste.ItemsSource = myApp.TELREVEX.telrevex.m_nomsChamps;
            Liste.SelectedItem = cNew;
            Liste.ScrollIntoView(Liste.SelectedItem);

            messageTimer = new System.Windows.Threading.DispatcherTimer();
            messageTimer.Tick += new EventHandler(messageTimer_Tick2);
            messageTimer.Interval = new TimeSpan(0, 0, 0, 0,200);
            messageTimer.Start();
        }

        void messageTimer_Tick2(object sender, EventArgs e) {
            // Stopped on the first tick so that the timer fires only once.
            messageTimer.Stop();
            Champs current = Liste.SelectedItem as Champs;
            if (current != null) setEditMode(current);
        }

        private void clickDeleteListe(object sender, RoutedEventArgs e) {
            Champs current = Liste.SelectedItem as Champs;
            if (current != null) {
                System.Windows.MessageBoxResult resultm = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(726), myApp.TELREVEX.getMessage(17),
                                            System.Windows.MessageBoxButton.YesNo);
                if (resultm == System.Windows.MessageBoxResult.Yes) {
                    // The index is taken before removal so that the selection can move to the item
                    // that takes its place. With 5 items and index 4 deleted, j is 4, which is not
                    // greater than i, so Items[3] (the new last item) is selected.
                    int i = Liste.Items.IndexOf(current);
                    // Only fields that already have a counter need a DELETE entry. A field added
                    // in this session just disappears from the list.
                    if (current._CompteurNomsChamps!=0) removeChamps.Add(current);
                    myApp.TELREVEX.telrevex.m_nomsChamps.Remove(current);
                    Liste.ItemsSource = null;
                    Liste.ItemsSource = myApp.TELREVEX.telrevex.m_nomsChamps;
                    Liste.Focus();
                    int j = myApp.TELREVEX.telrevex.m_nomsChamps.Count;
                    if (j > 0) {
                        if (j > i) Liste.SelectedItem = Liste.Items[i];
                        else Liste.SelectedItem = Liste.Items[j - 1];
                    }
                    // If the list is now empty, SelectedItem is null and the UI type resets to 0.
                    updateTypeChamp(Liste.SelectedItem as Champs);
                }
            }
        }

        private void ListeSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Skips null selections, such as those raised while ItemsSource is reset, and
            // reselection of the current field, so that updateTypeChamp does not run twice for the
            // same field.
            if (Liste.SelectedItem != null && Liste.SelectedItem != mChamps) updateTypeChamp(Liste.SelectedItem as Champs);
        }

        /// <summary>
        /// Walks the item's visual tree: ListBoxItem, then ContentPresenter, then the first child
        /// Grid, then the element named "EditT". Any missing step ends the method silently, so this
        /// depends on the item template keeping that shape. Edit mode is set only if the element
        /// reports IsEditable.
        /// </summary>
        private void setEditMode(Champs current) {
            if (current != null) {
                ListBoxItem itemu = (ListBoxItem)Liste.ItemContainerGenerator.ContainerFromItem(current);
                if (itemu != null) {
                    ContentPresenter myContentPresenter = myApp.FindVisualChild<ContentPresenter>(itemu);
                    if (myContentPresenter != null) {
                        Grid grid = VisualTreeHelper.GetChild(myContentPresenter, 0) as Grid;
                        if (grid != null) {
                            EditableTextBlock ntb = grid.FindName("EditT") as EditableTextBlock;
                            if (ntb != null) {
                                if (ntb.IsEditable) ntb.IsInEditMode = true;
                            }
                        }
                    }
                }
            }
        }

        private void clickEditListe(object sender, EventArgs e) {
            Champs current = Liste.SelectedItem as Champs;
            if (current != null) {
                setEditMode(current);
            }
        }

        /// <summary>
        /// Order matters here. updateTypeChamp first writes the pending UI type into the selected
        /// field, and updateOrder renumbers ordreChamp so that moves show up as changes. Only then
        /// is the list serialized and compared with the snapshot. If the two strings are identical,
        /// nothing is sent and the window just closes.
        /// </summary>
        private void clickSaveModif(object sender, RoutedEventArgs e) {
            string message;
            updateTypeChamp(Liste.SelectedItem as Champs);
            updateOrder();
            string newListe = myApp.TELREVEX.SerializeObject(myApp.TELREVEX.telrevex.m_nomsChamps);
            if (newListe != originalChamps) {
                List<Champs> l = new List<Champs>();
                l = myApp.TELREVEX.DeserializeObjectString(originalChamps, l) as List<Champs>;
                valiseAModifIDRensDef vAIDC = new valiseAModifIDRensDef();
                for (int i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                    Champs c = myApp.TELREVEX.telrevex.m_nomsChamps[i];
                    // Fields with a counter are matched to their snapshot copy by
                    // _CompteurNomsChamps. Fields with a zero counter become NEW entries that
                    // carry their name, order, category and type.
                    if (c._CompteurNomsChamps != 0) {
                        int j = 0;
                        for (j = 0; j < l.Count; j++) {
                            if (l[j]._CompteurNomsChamps == c._CompteurNomsChamps) {
                                compareChamps(c, l[j], ref vAIDC);
                                break;
                            }
                        }
                        if (j > l.Count) {
                            message = "clickSaveModif problème1";
                            myApp.TELREVEX.AjouteDebug(message);
                            MessageBox.Show(message);
                        }
                    }
                    else {
                        //new column
                        valiseAModifIDRens vA = new valiseAModifIDRens();
                        vA.nomsChamp = c._nomChamp;
                        vA.ordreChamp = c._ordreChamp;
                        vA.typeCategorieID = c._typeCategorieID;
                        vA.typeChamp = c._typeChamp;
                        vA.Action = (int)ACTION_CHAMP.NEW;
                        vAIDC.vAL.Add(vA);
                    }
                }
                if (removeChamps.Count > 0) {
                    for (int i = 0; i < removeChamps.Count; i++) {
                        Champs c = removeChamps[i];
                        valiseAModifIDRens vA = new valiseAModifIDRens();
                        vA.CompteurNomsChamps = c._CompteurNomsChamps;
                        vA.typeChamp = c._typeChamp;
                        vA.Action = (int)ACTION_CHAMP.DELETE;
                        vAIDC.vAL.Add(vA);
                    }
                }
                // The application is called only when at least one entry was produced. initListes
                // then takes a new snapshot and clears removeChamps before the window closes.
                if (vAIDC.vAL.Count>0) {
                    myApp.sauveIDRensFieldWindow(vAIDC);
                    myApp.finChangementPourMediaItem(0, (int)modifDefOuMedia.Rens, 0, (int)typeDBAction.Modif);
                    initListes();
                }
            }
            Close();
        }

        /// <summary>
        /// Emits a MODIFICATION entry only if paramSEI, name, order, type or category differ. The
        /// entry carries all the new values plus the old type in oldTypeChamp.
        /// </summary>
        public void compareChamps(Champs newL, Champs oldL, ref valiseAModifIDRensDef va) {
            if (newL.paramSEI != oldL.paramSEI || newL._nomChamp != oldL._nomChamp || newL._ordreChamp != oldL._ordreChamp ||
                newL._typeChamp != oldL._typeChamp || newL._typeCategorieID != oldL._typeCategorieID) {
                valiseAModifIDRens vA = new valiseAModifIDRens();
                vA.CompteurNomsChamps = newL._CompteurNomsChamps;
                vA.nomsChamp = newL._nomChamp;
                vA.ordreChamp = newL._ordreChamp;
                vA.typeCategorieID = newL._typeCategorieID;
                vA.typeChamp = newL._typeChamp;
                vA.paramSEI = newL.paramSEI;
                vA.oldTypeChamp = oldL.typeChamp;
                vA.Action = (int)ACTION_CHAMP.MODIFICATION;
                va.vAL.Add(vA);
            }
        }

        private void onClosed(object sender, EventArgs e) {
        }

        /// <summary>
        /// Stores each field's 1-based position: the third field gets ordreChamp 3.
        /// </summary>
        private void updateOrder() {
            for (int i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                myApp.TELREVEX.telrevex.m_nomsChamps[i].ordreChamp = i + 1;
            }
        }

        /// <summary>
        /// Moves the current field to index 0 of the whole list, regardless of the category filter.
        /// A field already at index 0 is left in place.
        /// </summary>
        private void clickTop(object sender, RoutedEventArgs e) {
            if (Liste.SelectedItem != null) {
                updateTypeChamp(Liste.SelectedItem as Champs);
                int i;
                for (i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                    if (mChamps == myApp.TELREVEX.telrevex.m_nomsChamps[i]) break;
                }
                if (i != 0) {
                    myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                    myApp.TELREVEX.telrevex.m_nomsChamps.Insert(0, mChamps);
                    update();
                    Liste.ScrollIntoView(Liste.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Searches backward for the nearest field that is in category 0 or in the current
        /// category. With filter 0, only category-0 fields count. The moved field is inserted at
        /// that index, just before the match, jumping over any fields of other categories in
        /// between. Example: for [A(cat 0), B(cat 2), C(cat 1)] with filter 1 and C selected, B is
        /// skipped and A matches at 0, giving [C, A, B]. If nothing matches, j ends at -1 and
        /// nothing moves.
        /// </summary>
        private void clickUp(object sender, RoutedEventArgs e) {
            if (Liste.SelectedItem != null) {
                updateTypeChamp(Liste.SelectedItem as Champs);
                int i;
                for (i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                    if (mChamps == myApp.TELREVEX.telrevex.m_nomsChamps[i]) break;
                }
                if (myB.myTypeCategory == 0) {
                    if (i != 0) {
                        int j = i - 1;
                        for (; j >= 0; j--) {
                            if (myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == 0) break;
                        }
                        if (j >= 0) {
                            myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                            myApp.TELREVEX.telrevex.m_nomsChamps.Insert(j, mChamps);
                            update();
                            Liste.ScrollIntoView(Liste.SelectedItem);
                        }
                    }
                } else {
                    if (i != 0) {
                        int j = i - 1;
                        for (; j >= 0; j--) {
                            if (myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == 0 || 
                                        myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == myB.myTypeCategory) break;
                        }
                        if (j >= 0) {
                            myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                            myApp.TELREVEX.telrevex.m_nomsChamps.Insert(j, mChamps);
                            update();
                            Liste.ScrollIntoView(Liste.SelectedItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches forward with the same category rule. After RemoveAt(i) the match shifts down by
        /// one, so Insert(j) puts the moved field right after it. Example: for [A(cat 1), B(cat 2),
        /// C(cat 0)] with filter 1 and A selected, C matches at 2, the list becomes [B, C] and then
        /// [B, C, A]. If nothing matches, the list is not changed but is still refreshed.
        /// </summary>
        private void clickDown(object sender, RoutedEventArgs e) {
            if (Liste.SelectedItem != null) {
                updateTypeChamp(Liste.SelectedItem as Champs);
                int i;
                for (i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                    if (mChamps == myApp.TELREVEX.telrevex.m_nomsChamps[i]) break;
                }
                if (i < myApp.TELREVEX.telrevex.m_nomsChamps.Count - 1) {
                    if (myB.myTypeCategory == 0) {
                        int j = i + 1;
                        for (; j < myApp.TELREVEX.telrevex.m_nomsChamps.Count; j++) {
                            if (myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == 0) break;
                        }
                        if (j < myApp.TELREVEX.telrevex.m_nomsChamps.Count) {
                            if (i < myApp.TELREVEX.telrevex.m_nomsChamps.Count - 1) {
                                myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                                myApp.TELREVEX.telrevex.m_nomsChamps.Insert(j, mChamps);
                            } else {
                                myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                                myApp.TELREVEX.telrevex.m_nomsChamps.Add(mChamps);
                            }
                        }
                    } else {
                        int j = i + 1;
                        for (; j < myApp.TELREVEX.telrevex.m_nomsChamps.Count; j++) {
                            if (myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == 0 ||
                                    myApp.TELREVEX.telrevex.m_nomsChamps[j].typeCategorieID == myB.myTypeCategory) break;
                        }
                        if (j < myApp.TELREVEX.telrevex.m_nomsChamps.Count) {
                            // When the match is the last field, inserting after it is the same as
                            // appending, so Add is used.
                            if (j < myApp.TELREVEX.telrevex.m_nomsChamps.Count - 1) {
                                myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                                myApp.TELREVEX.telrevex.m_nomsChamps.Insert(j, mChamps);
                            } else {
                                myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                                myApp.TELREVEX.telrevex.m_nomsChamps.Add(mChamps);
                            }
                        }
                    }
                    update();
                    Liste.ScrollIntoView(Liste.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Moves the current field to the end of the whole list, regardless of the category filter.
        /// </summary>
        private void clickBottom(object sender, RoutedEventArgs e) {
            if (Liste.SelectedItem != null) {
                updateTypeChamp(Liste.SelectedItem as Champs);
                int i;
                for (i = 0; i < myApp.TELREVEX.telrevex.m_nomsChamps.Count; i++) {
                    if (mChamps == myApp.TELREVEX.telrevex.m_nomsChamps[i]) break;
                }
                if (i < myApp.TELREVEX.telrevex.m_nomsChamps.Count) {
                    myApp.TELREVEX.telrevex.m_nomsChamps.RemoveAt(i);
                    myApp.TELREVEX.telrevex.m_nomsChamps.Add(mChamps);
                    update();
                    Liste.ScrollIntoView(Liste.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Changing the category calls initListes, which picks a new current field, takes a new
        /// snapshot and clears removeChamps.
        /// </summary>
        private void clickCatChanged(object sender, SelectionChangedEventArgs e) {
            rensCategory selCat = typeCat.SelectedItem as rensCategory;
            if (selCat != null) {
                myB.myTypeCategory = selCat.catNum;
                initListes();
            }
        }

        /// <summary>
        /// Opens the SecuriteChamps dialog modally for the current field, owned by the main window.
        /// Nothing happens when no field is current.
        /// </summary>
        private void clickRigths(object sender, RoutedEventArgs e) {
            if (mChamps != null) {
                SecuriteChamps wS = new SecuriteChamps(mChamps);
                wS.Owner = Application.Current.MainWindow;
                wS.ShowDialog();
            }
        }
    }
}
