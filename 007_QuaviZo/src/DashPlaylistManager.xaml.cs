/*
 * Runs a WPF user control that edits the item list (SG.seil) of one schedule group, shown in
 * myListBox, and remote-controls a player over the application's WebSocket. Add, drag-drop, paste,
 * delete and reorder handlers follow the same pattern. Each pushes an undo snapshot when a history
 * exists, changes SG.seil and sets the selected flag on the items that should end up selected. It
 * then calls updateScheduleGroup, which turns those flags into the list box selection. Outgoing
 * commands are GeneralParams objects, serialized, UTF-8 encoded and Base64 wrapped in a commandWS
 * addressed to dashBoardValue1. Replies come in through onMessage, are handled on the dispatcher
 * by onMessage1, and drive messageTimer and calculeTemps to highlight the playing item and show
 * elapsed time as mm:ss.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using den = System.Windows.DependencyObject;
using med = System.Windows.Media.VisualTreeHelper;
using DevExpress.Xpf.Editors;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core.Native;
using System.Windows.Threading;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour DashPlaylistManager.xaml
    /// </summary>
    public partial class DashPlaylistManager : System.Windows.Controls.UserControl, DevExpress.Xpf.WindowsUI.Navigation.INavigationAware
    {

        /// <summary>
        /// Read-only dependency property: anyone can read SG, but only code holding this key can
        /// set it, through the internal setter below.
        /// </summary>
        private static readonly DependencyPropertyKey SGPropertyKey = DependencyProperty.RegisterReadOnly("SG", typeof(sources.ScheduleGroups), typeof(DashPlaylistManager), new UIPropertyMetadata());
        public static readonly DependencyProperty SGProperty = SGPropertyKey.DependencyProperty;

        public static RoutedCommand SEI_BringToTop = new RoutedCommand();
        public static RoutedCommand SEI_Edit = new RoutedCommand();
        public static RoutedCommand SEI_BringToBottom = new RoutedCommand();
        public static RoutedCommand SEI_BringUp = new RoutedCommand();
        public static RoutedCommand SEI_BringDown = new RoutedCommand();

        /// <summary>
        /// The group being edited. Replacing it swaps the whole edited list at once, as
        /// putParameters, clickUndo, clickRedo and clickSave1 do.
        /// </summary>
        public sources.ScheduleGroups SG
        {
            get { return (sources.ScheduleGroups)GetValue(SGProperty); }
            internal set { SetValue(SGPropertyKey, value); }
        }
        /// <summary>
        /// Set to true by mySave_Click_1 just before it navigates back, and reset to false in the
        /// constructor and on every Loaded event.
        /// </summary>
        public bool doNot = false;
        public App myApp;

        public sources.GeneralParams gpp;

        public bool doNotUpdate1 = false;
        /// <summary>
        /// cur and max hold the position and total last reported by the player in a "playing" or
        /// "pause before" message. maxd holds the duration of the item that matched that message.
        /// </summary>
        int cur = 0;
        int max = 0;
        int maxd = 0;

        /// <summary>
        /// myTemps is the elapsed time in whole seconds shown in the status bar. myTempsMax is the
        /// ceiling that calculeTemps clamps it to while counting.
        /// </summary>
        int myTemps = 0;
        int myTempsMax = 0;
        /// <summary>
        /// Timer mode read by calculeTemps. 0 counts one second per tick. 1, 2 and 3 are the phases
        /// of the blink cycle used while paused.
        /// </summary>
        int modeTimer = 0;

        /// <summary>
        /// Item that blinks during a pause. Only the "pause before" message sets it; "playing"
        /// clears it to null.
        /// </summary>
        sources.SEItem selItem = null;
        public DispatcherTimer messageTimer = new DispatcherTimer();

        /// <summary>
        /// DataContext is set before InitializeComponent, so bindings created while the XAML loads
        /// resolve against this control's own properties.
        /// </summary>
        public DashPlaylistManager()
        {
            doNot = false;
            doNotUpdate1 = false;
            myApp = System.Windows.Application.Current as App;
            this.DataContext = this;
            InitializeComponent();

            // Cut and Delete share Copy_Enabled, so all three need an active SEMode connection and
            // at least one selected row. Paste has its own check on the clipboard.
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut_Executed, Copy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Copy_Enabled));

            // These bind the routed commands declared on SchedulerCanvas. Those commands reach the
            // handlers below when raised from inside this control.
            this.CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringToTop, SEI_BringToTop_Executed));
            this.CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_Edit, SEI_Edit_Executed));
            this.CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringToBottom, SEI_BringToBottom_Executed));
            this.CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringUp, SEI_BringUp_Executed));
            this.CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringDown, SEI_BringDown_Executed));
            // The 1000 ms interval is the counting rate. onMessage1 switches to 300 ms for
            // blinking during a pause and back to 1000 ms when playing resumes.
            messageTimer = new DispatcherTimer();
            messageTimer.Tick += new EventHandler(messageTimer_Tick);
            messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
           
            // The status text stays "Unknown" until onMessage1 handles a reply whose var3 is 1 and
            // sets it to "OK".
            myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Unknown";

        }
        // IMPORT USER32
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        void DevExpress.Xpf.WindowsUI.Navigation.INavigationAware.NavigatedFrom(DevExpress.Xpf.WindowsUI.Navigation.NavigationEventArgs e) { }
        void DevExpress.Xpf.WindowsUI.Navigation.INavigationAware.NavigatedTo(DevExpress.Xpf.WindowsUI.Navigation.NavigationEventArgs e) { }
        void DevExpress.Xpf.WindowsUI.Navigation.INavigationAware.NavigatingFrom(DevExpress.Xpf.WindowsUI.Navigation.NavigatingEventArgs e) { if (doNot == true) return; }


        /// <summary>
        /// The order matters here. It makes sure the application connection exists, loads the group
        /// into SG, opens the WebSocket, and then requests status with command 1. If the socket has
        /// not reached state 2 by then, sendCommande restarts it and shows a message instead of
        /// sending.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            doNot = false;
            doNotUpdate1 = false;
            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }
            putParameters();
            myApp.startWebSocket("");
            sendCommande(1);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stopping the timer keeps ticks from updating the shared status text while the
            // control is not in the visual tree.
            messageTimer.Stop();
        }

        private void mySave_Click_1(object sender, RoutedEventArgs e)
        {
            // Flags the departure, then goes back through the journal of the nearest
            // NavigationFrame above the sender. It does not call clickSave1, so SG is not saved
            // here.
            doNot = true;
            DevExpress.Xpf.WindowsUI.NavigationFrame navFrame = LayoutHelper.FindLayoutOrVisualParentObject<DevExpress.Xpf.WindowsUI.NavigationFrame>(sender as den, false) as DevExpress.Xpf.WindowsUI.NavigationFrame;
            navFrame.Journal.GoBack(null);

        }

        public void putParameters()
        {

            // SG is nulled first so the final assignment always counts as a change, even when the
            // same group object comes back.
            SG = null;
            // dashBoardValue2 picks the group from myApp.sgl. Zero means no group, and a new empty
            // ScheduleGroups is edited instead.
            if (myApp.dashBoardValue2 != 0)
            {
                sources.ScheduleGroups _sg = myApp.sgl[myApp.dashBoardValue2];
                // Items are read before updateGroup so the group's computed data is based on its
                // full item list.
                myApp.readAllSEItemOfScheduleGroup(_sg);
                myApp.updateGroup(_sg);
                
                
                SG = _sg;
            }
            else
            {
                SG = new sources.ScheduleGroups();
            }
            // Every load starts a fresh undo history rooted at the newly set SG, discarding any
            // earlier one.
            myApp.SGroupsUndo = new sources.ScheduleGroupsUndo(myApp.TELREVEX, SG);

        }
        public MultiTemplateListBox getListBox()
        {
            return myListBox;
        }
        /// <summary>
        /// Setting SelectedIndex to -1 clears every selected row at once. The reorder handlers call
        /// this before moving items so stale selections do not survive the move.
        /// </summary>
        public void RemoveSelectionListBox()
        {
            if (SG == null) return;
            MultiTemplateListBox _myLB = getListBox();
            if (_myLB == null) return;

            if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {
                _myLB.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Turns the selected flags on SG.seil into list box selection. Each flagged item has its
        /// flag cleared and is added to SelectedItems. With properties true it then opens a
        /// properties view.
        /// </summary>
        public void updateScheduleGroup(bool properties)
        {
            if (SG == null) return;
            // If the group may not be edited, nothing is refreshed, and the selected flags set by
            // the caller stay on the items.
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            MultiTemplateListBox _myLB = getListBox();
            if (_myLB == null) return;
            myApp.updateGroup(SG);
            List<sources.SEItem> _siv = SG.seil;
            SG.seil = null;
            SG.seil = _siv;
          
            int _com = 0;
            int _cur = 0;
            // Example: with flags on indices 1 and 3 of five items, both rows get selected, _com
            // ends at 2 and _cur at 3. Because _com is not 1, the general properties call with a
            // null item is used.
            for (int i = 0; i < SG.seil.Count; i++)
            {
                if (SG.seil[i].selected == true)
                {
                    SG.seil[i].selected = false;
                    _com++;
                    _cur = i;
                    _myLB.SelectedItems.Add(SG.seil[i]);
                }
            }
            if (properties == true)
            {
                // Only a single flagged item opens that item's own properties. Zero or several use
                // the call with no item.
                if (_com == 1)
                {
                    myApp.openProperties(2, 1, SG.seil[_cur], 53);
                }
                else
                {
                    myApp.openProperties(0, 1, null, 54);
                }
            }

        }

        // les différents AddSEItem 
        //le 1 pour les ID
        //le 2 pour les sources

        //le 1 ici
        public void AddSEItem(List<int> ID, int type, sources.ScheduleGroups sg, int place)
        {
            // Builds one new SEItem per ID, with CompteurSEI 0 and SEID set to the group's
            // compteur negated. Type 2 marks every item as type 2. Any other type copies the
            // item's type from myApp.mil[ID]. Each new item is flagged selected so
            // updateScheduleGroup(true) selects it at the end.
            if (sg == null) return;
            // Clearing the scheduler's selection first leaves only this list's new selection
            // active.
            if (myApp.W1.MyScheduler != null)
            {
                myApp.W1.MyScheduler.SelectionService.ClearSelection();
                myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
            }
            // The snapshot is taken before any change, so one undo restores the list as it was
            // before this whole batch.
            if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
            for (int i = 0; i < ID.Count; i++)
            {
                sources.SEItem _sei = new sources.SEItem();
                _sei.CompteurSEI = 0;
                _sei.MediaItemID = ID[i];
                _sei.selected = true;
                if (type == 2)
                {
                    _sei.typeSEI = 2;
                }
                else
                {
                    _sei.typeSEI = myApp.mil[ID[i]].type;
                }
                _sei.SEID = -sg.compteur;
                // Example: place 2 with five items and IDs x and y puts x at index 2 and y at 3. A
                // place of 0, or one at or past the count, appends instead, so a place of 0 never
                // inserts at the front.
                if (place != 0 && place < SG.seil.Count) sg.seil.Insert(place + i, _sei);
                else sg.seil.Add(_sei);
            }
            updateScheduleGroup(true);
        }

        //le 2 ici
        public void AddSEItem1(sources.myThirdDragObject dragObject2, int place)
        {
            // Handles a drop of items carried by dragObject2. When the source group has the same
            // compteur as SG, the drop reorders SG. Otherwise it copies items from a scheduler
            // element (dragObject2.SE) into SG, and with Shift held it also removes them from that
            // element.
            List<sources.SEItem> _seil = dragObject2.seil;
            if (SG == null || _seil == null) return;
            if (myApp.W1.MyScheduler != null)
            {
                myApp.W1.MyScheduler.SelectionService.ClearSelection();
                myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
            }
            if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
            //les deux SE sont les même
            if (dragObject2.SG != null && SG.compteur == dragObject2.SG.compteur)
            {
                //drag and drop dans le  schedulr element
                int _nombre = dragObject2.mil.Count;
                int i;
                // mil holds the indices of the dragged items in the source list. place is the drop
                // position in the same index space.
                if (_nombre > 0)
                {
                    int _pb = 0;
                    //pour ne pas déplacer si pareil place
                    for (i = 0; i < _nombre; i++)
                    {
                        // Dropping at mil[i] + 1, just below a dragged item, counts as no move.
                        // Nothing is reordered, though the undo snapshot above has already been
                        // pushed.
                        if (place == dragObject2.mil[i] + 1)
                        {
                            _pb = 1;
                            break;
                        }
                    }
                    if (_pb == 0)
                    {
                        List<sources.SEItem> _seilr = new List<sources.SEItem>();
                        // Removal runs from the last mil entry to the first, which keeps earlier
                        // indices valid when mil is ascending. place drops by one for each removed
                        // item above it. Example: five items, mil [1,2], place 5: removing index 2
                        // makes place 4, removing index 1 makes place 3.
                        for (i = _nombre - 1; i >= 0; i--)
                        {
                            int _ii = dragObject2.mil[i];
                            _seilr.Add(_seil[_ii]);
                            SG.seil.RemoveAt(_ii);
                            if (place > _ii + 1) place--;
                        }
                        // _seilr holds the items in reverse mil order, so walking it backwards and
                        // inserting at an increasing place restores their original order. In the
                        // example, B goes in at 3 and C at 4.
                        for (i = _nombre - 1; i >= 0; i--)
                        {
                            _seilr[i].selected = true;
                            SG.seil.Insert(place, _seilr[i]);
                            place++;
                        }
                        updateScheduleGroup(true);
                    }
                }
            }
            else
            {
                //ranger dans les éléments externe
                if (dragObject2.SE != null)
                {
                    int i;
                    List<sources.SEItem> _seifrom = dragObject2.SE.seil;
                    int _nombre = dragObject2.mil.Count;
                    if (_nombre > 0)
                    {
                        // Same placement rule as AddSEItem: a place inside the list inserts there
                        // in order, and 0 or the end appends.
                        if (place != 0 && place < SG.seil.Count)
                        {
                            for (i = 0; i < _nombre; i++)
                            {
                                // copieSEItem makes a separate object, so the source element's
                                // items are untouched. The copy is re-keyed to this group with a
                                // negative SEID and a reset counter.
                                sources.SEItem _si1 = _seifrom[dragObject2.mil[i]].copieSEItem();
                                _si1.CompteurSEI = 0;
                                _si1.SEID = -SG.compteur;
                                _si1.selected = true;
                                SG.seil.Insert(place, _si1);
                                place++;
                            }
                        }
                        else
                        {
                            for (i = 0; i < _nombre; i++)
                            {
                                sources.SEItem _si1 = _seifrom[dragObject2.mil[i]].copieSEItem();
                                _si1.CompteurSEI = 0;
                                _si1.SEID = -SG.compteur;
                                _si1.selected = true;
                                SG.seil.Add(_si1);
                            }
                        }
                        // Shift turns the copy into a move. Removing from the highest mil entry
                        // first keeps the other indices valid, then the scheduler element is
                        // refreshed.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        {
                            for (i = _nombre - 1; i >= 0; i--)
                            {
                                _seifrom.RemoveAt(dragObject2.mil[i]);
                            }
                            if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(dragObject2.SE, null);
                        }
                        updateScheduleGroup(true);

                    }
                }
            }

        }
        //les différents Delete Executed
        //le 1 pour les DeleteCurrentSelection sans boite de dialogue
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Marked handled so the Delete key does not travel further up the element tree after
            // this list acted on it.
            DeleteCurrentSelection1();
            e.Handled = true;
        }
        //les différents Copy Executed
        //le 1 pour Copy CurrentSelection sans boite de dialogue
        public void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyCurrentSelection1();
        }
        public void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Without a live SEMode connection, copy, cut and delete are all disabled, whatever
            // the selection.
            if (myApp == null || myApp.SEMode.Connect == false)
            {
                e.CanExecute = false;
                return;
            }

            MultiTemplateListBox _myLB = getListBox();
            if (_myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {
                e.CanExecute = true;
            }
            else e.CanExecute = false;

        }
        //les différents  Paste Executed
        //le 1 pour Paste CurrentSelection sans boite de dialogue
        public void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PasteClipBoard();
        }
        public void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (myApp == null || myApp.SEMode.Connect == false)
            {
                e.CanExecute = false;
                return;
            }

            // Only the presence of the Serializable format is checked here. Whether the payload is
            // a myCopyClass of a known type is checked when pasting.
            e.CanExecute = Clipboard.ContainsData(DataFormats.Serializable);
        }
        public void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy runs first because deleting changes the list. Copy needs no edit permission but
            // delete does, so a refused cut still fills the clipboard.
            CopyCurrentSelection1();
            DeleteCurrentSelection1();
        }

        /// <summary>
        /// Finds an item by reference, not by value. When no entry matches, it falls back to 0, the
        /// same result as a match on the first item.
        /// </summary>
        public int retournePlaceListBoxItem(List<sources.SEItem> seil, sources.SEItem sei)
        {
            for (int i = 0; i < seil.Count; i++)
            {
                if (sei == seil[i])
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes every selected row. The rows are first mapped to a flag array over SG.seil, and
        /// removal runs from the end. The item that moves into the first freed position is flagged
        /// for reselection.
        /// </summary>
        public void DeleteCurrentSelection1()
        {
            int noSelection = 0;
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {
                int i;
                int nombre = SG.seil.Count;
                // Flags are collected before anything is removed, so SelectedItems, which changes
                // as rows vanish, is read only while the list is intact.
                int[] a = new int[nombre];
                for (i = 0; i < nombre; i++)
                {
                    a[i] = 0;
                }
                for (i = 0; i < _myLB.SelectedItems.Count; i++)
                {
                    sources.SEItem _v = _myLB.SelectedItems[i] as sources.SEItem;
                    a[retournePlaceListBoxItem(SG.seil, _v)] = 1;
                }


                if (myApp.W1.MyScheduler != null)
                {
                    myApp.W1.MyScheduler.SelectionService.ClearSelection();
                    myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                }
                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);


                int _cur = -1;
                // Walking backwards keeps lower indices valid during RemoveAt, and leaves _cur at
                // the lowest removed index.
                for (i = nombre - 1; i >= 0; i--)
                {
                    if (a[i] != 0)
                    {
                        _cur = i;
                        sources.SEItem sp = SG.seil[i];
                        if (noSelection == 0)
                        {
                            noSelection = 1;
                        }
                        SG.seil.RemoveAt(i);
                    }
                }
                // Example: from A B C D, deleting B and D leaves A C with _cur 1, so C is
                // reselected. Deleting C and D leaves A B with _cur 2, past the end, so the last
                // item B is reselected.
                if (_cur != -1)
                {
                    if (_cur < SG.seil.Count)
                    {
                        SG.seil[_cur].selected = true;
                    }
                    else
                    {
                        if (SG.seil.Count > 0)
                        {
                            SG.seil[SG.seil.Count - 1].selected = true;
                        }
                    }
                }


                updateScheduleGroup(true);
            }
        }

        /// <summary>
        /// Copies the selected items into a myCopyClass, serializes it with TELREVEX and places the
        /// string on the clipboard in the Serializable format. An empty selection leaves the
        /// clipboard unchanged.
        /// </summary>
        public void CopyCurrentSelection1()
        {
            sources.myCopyClass copyObject = new sources.myCopyClass();
            //rajout du copie source dans le copie object
            //la  selection peux se faire à partir d'un scheduler ou pas
            //les ElemtItem peuvent provenir d'un scheduler element source différent 

            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {
                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (myApp.W1.MyScheduler != null)
                    {
                        myApp.W1.MyScheduler.SelectionService.ClearSelection();
                        myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                    }
                    int i;
                    int nombre = SG.seil.Count;
                    int[] a = new int[nombre];
                    for (i = 0; i < nombre; i++)
                    {
                        a[i] = 0;
                    }
                    for (i = 0; i < _myLB.SelectedItems.Count; i++)
                    {
                        sources.SEItem _v = _myLB.SelectedItems[i] as sources.SEItem;
                        a[retournePlaceListBoxItem(SG.seil, _v)] = 1;
                    }
                    // Walking the flag array puts the copied items in list order, not in the order
                    // the rows were clicked.
                    for (i = 0; i < nombre; i++)
                    {
                        if (a[i] != 0)
                        {
                            copyObject.lsei.Add(SG.seil[i]);
                        }
                    }

                }
            }
            if (copyObject.lsei.Count > 0)
            {
                // Type 1 tells PasteClipBoard to treat the payload as items. Type 2 is reserved
                // there for lists of scheduler elements.
                copyObject.type = 1;
                string clipboarDataAsString;
                clipboarDataAsString = myApp.TELREVEX.SerializeObject(copyObject);
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.Serializable, clipboarDataAsString);
            }

        }
        public void PasteClipBoard()
        {
            // Nothing is pasted without edit permission on SG, even when the clipboard holds data.
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            if (Clipboard.ContainsData(DataFormats.Serializable))
            {
                string retrievedObjectAsString = Clipboard.GetData(DataFormats.Serializable) as string;
                // Payloads that are not strings, or are shorter than two characters, are ignored
                // without error.
                if (retrievedObjectAsString != null && retrievedObjectAsString.Length > 1)
                {
                    sources.myCopyClass retrievedObject = new sources.myCopyClass();
                    retrievedObject = (sources.myCopyClass)myApp.TELREVEX.DeserializeObjectString(retrievedObjectAsString, (sources.myCopyClass)retrievedObject);
                    if (retrievedObject != null)
                    {
                        if (myApp.W1.MyScheduler != null)
                        {
                            myApp.W1.MyScheduler.SelectionService.ClearSelection();
                            myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                        }


                        // Only types 1 and 2 are pasted; any other type is ignored after the
                        // scheduler selection has already been cleared.
                        switch (retrievedObject.type)
                        {
                            case 1: // pour sche item
                                if (retrievedObject.lsei != null && retrievedObject.lsei.Count > 0)
                                {
                                    pasteSEItemApresSEItem(retrievedObject.lsei);
                                }
                                break;
                            case 2: // pour des schedules element
                                if (retrievedObject.lse != null && retrievedObject.lse.Count > 0)
                                {
                                    pasteSElement(retrievedObject.lse);
                                }
                                break;
                        }
                    }

                }
            }


        }
        /// <summary>
        /// Pastes independent copies of the clipboard items just after the last entry of
        /// SelectedItems. With no selection, or a selection not found in the list, _cur stays 0 and
        /// the copies are appended.
        /// </summary>
        public void pasteSEItemApresSEItem(List<sources.SEItem> seilSource)
        {
            MultiTemplateListBox _myLB = getListBox();
            if (seilSource != null && SG != null && _myLB != null && seilSource.Count > 0)
            {
                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                int i;
                int _cur = 0;

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    sources.SEItem sp = _myLB.SelectedItems[_myLB.SelectedItems.Count - 1] as sources.SEItem;
                    for (i = 0; i < SG.seil.Count; i++)
                    {
                        if (sp == SG.seil[i])
                        {
                            _cur = i + 1;
                            break;
                        }

                    }
                }

                for (i = 0; i < seilSource.Count; i++)
                {
                    sources.SEItem _lastCSEI = new sources.SEItem();
                    // A serialize-then-deserialize round trip produces new objects, so pasting the
                    // same clipboard twice gives unrelated items. Each copy is re-keyed to this
                    // group and flagged for selection.
                    string objectAsString2 = myApp.TELREVEX.SerializeObject(seilSource[i]);
                    _lastCSEI = (sources.SEItem)myApp.TELREVEX.DeserializeObjectString(objectAsString2, _lastCSEI);
                    _lastCSEI.CompteurSEI = 0;
                    _lastCSEI.selected = true;
                    _lastCSEI.SEID = -SG.compteur;
                    _lastCSEI.metArgument();
                    // Post-incrementing _cur keeps the pasted items in their clipboard order after
                    // the anchor.
                    if (_cur > 0) SG.seil.Insert(_cur++, _lastCSEI);
                    else SG.seil.Add(_lastCSEI);

                }
                updateScheduleGroup(true);

            }
        }
        /// <summary>
        /// Flattens pasted scheduler elements. Every item of every element is copied into SG in
        /// element order, at the same anchor rule as pasteSEItemApresSEItem. Elements that are null
        /// or have no items are skipped.
        /// </summary>
        public void pasteSElement(List<sources.SElement> selSource)
        {
            MultiTemplateListBox _myLB = getListBox();
            if (selSource != null && SG != null && _myLB != null && selSource.Count > 0)
            {
                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.SelectionService.ClearSelection();

                int j;
                int _cur = 0;

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    sources.SEItem sp = _myLB.SelectedItems[_myLB.SelectedItems.Count - 1] as sources.SEItem;
                    for (j = 0; j < SG.seil.Count; j++)
                    {
                        if (sp == SG.seil[j])
                        {
                            _cur = j + 1;
                            break;
                        }

                    }
                }



                for (int i = 0; i < selSource.Count; i++)
                {
                    sources.SElement SE = selSource[i];
                    if (SE != null && SE.seil.Count > 0)
                    {
                        for (j = 0; j < SE.seil.Count; j++)
                        {
                            sources.SEItem _lastCSEI = new sources.SEItem();
                            string objectAsString2 = myApp.TELREVEX.SerializeObject(SE.seil[j]);
                            _lastCSEI = (sources.SEItem)myApp.TELREVEX.DeserializeObjectString(objectAsString2, _lastCSEI);
                            _lastCSEI.CompteurSEI = 0;
                            _lastCSEI.selected = true;
                            _lastCSEI.SEID = -SG.compteur;
                            _lastCSEI.metArgument();
                            if (_cur > 0) SG.seil.Insert(_cur++, _lastCSEI);
                            else SG.seil.Add(_lastCSEI);
                        }
                    }
                }
                updateScheduleGroup(true);
            }
        }
        private void addMediaClick(object sender, RoutedEventArgs e)
        {
            // The dialog's com is nonzero only when a media item was chosen. res is then that
            // item's ID, inserted as type 1 so its type is read from myApp.mil.
            int startingLevel = myApp.getStartingLevel(1);
            sources.AskOneMedia2 askOne = new sources.AskOneMedia2(myApp.TELREVEX.getMessage(1701), 1, startingLevel, false, false);
            askOne.Owner = System.Windows.Application.Current.MainWindow;
            askOne.ShowDialog();
            if (askOne.com != 0)
            {
                List<int> _id = new List<int>();
                _id.Add(askOne.res);
                insertID(_id, 1);
            }
        }

        private void addGroupClick(object sender, RoutedEventArgs e)
        {

            // A starting level stored on the user wins over the default when it still names an
            // existing group. If looking up its name throws, the stored level is reset to 0 and
            // the default is kept.
            int startingLevel = myApp.chercheScheduleGroupsID(0);
            if (myApp.myTELREVEXUser != null && myApp.myTELREVEXUser.startingLevelGroups != 0)
            {
                try
                {
                    string _ssgg = myApp.sgl[myApp.myTELREVEXUser.startingLevelGroups].name;
                    startingLevel = myApp.myTELREVEXUser.startingLevelGroups;
                }
                catch
                {
                    myApp.myTELREVEXUser.startingLevelGroups = 0;
                }
            }
            sources.AskOneGroup askOne = new sources.AskOneGroup(myApp.TELREVEX.getMessage(1575), startingLevel, false);
            askOne.Owner = System.Windows.Application.Current.MainWindow;
            askOne.ShowDialog();
            if (askOne.com != 0)
            {
                int _num = askOne.res;
                sources.ScheduleGroups _sg = myApp.sgl[askOne.res];
                // A group whose items were never read is loaded first, so its _seil can be walked
                // below.
                if (_sg.loaded == false) myApp.readAllSEItemOfScheduleGroup(_sg);
                myApp.updateGroup(_sg);
                if (_sg._seil != null)
                {
                    if (_sg._seil.Count > 0)
                    {
                        //l'ajout des eléments du ScheduleGroup
                        List<int> id = new List<int>();
                        // Only items with typeSEI 1 are taken, by their ID. Nested entries of
                        // other types are skipped rather than expanded.
                        for (int i = 0; i < _sg._seil.Count; i++)
                        {
                            sources.SEItem SEO = _sg._seil[i];
                            if (SEO.typeSEI == 1) id.Add(SEO.ID);
                        }
                        insertID(id, 1);
                    }
                }

            }

        }
        /// <summary>
        /// Picks the insertion point for AddSEItem: just after the first selected row when it is an
        /// SEItem found in SG.seil. Otherwise it appends.
        /// </summary>
        protected void insertID(List<int> id, int type)
        {
            int _cur = 0;
            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null)
            {


                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    sources.SEItem sp = _myLB.SelectedItems[0] as sources.SEItem;
                    if (sp != null)
                    {
                        for (int i = 0; i < SG.seil.Count; i++)
                        {
                            if (sp == SG.seil[i])
                            {
                                _cur = i + 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A selected row that is not an SEItem sends the new items to the end.
                        _cur = SG.seil.Count;
                    }
                }
                else
                {
                    _cur = SG.seil.Count;
                }
                AddSEItem(id, type, SG, _cur);
            }

        }
        private void clickSave(object sender, RoutedEventArgs e)
        {
            clickSave1();
        }
        private void clickSave1()
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            // Groups with compteur 0 or no name are never saved from here.
            if (SG.compteur == 0 || SG.name == null) return;
            sources.ScheduleGroups SGSortie = SG;
            // SG is nulled and set back to the same object. A dependency property raises a change
            // only when its value differs, so this forces bound elements to refresh.
            SG = null;
            int _dd = SGSortie.duration;

            int c = 0;
            // order is renumbered 0, 1, 2… to match the current list position, and faitArgument
            // runs on each item before the group is pushed to the application and the scheduler.
            for (int i = 0; i < SGSortie._seil.Count; i++)
            {
                sources.SEItem _si = SGSortie._seil[i];
                _si.order = c++;
                _si.faitArgument();
            }
            myApp.updateGroup(SGSortie);
            myApp.updateModifsGroup(SGSortie, 0);
            myApp.updateModifsScheduleGroups(SGSortie);
            if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateGroupDansSE(SGSortie);

            SG = SGSortie;
            // After a save the undo history restarts at the saved state, but only when one already
            // existed.
            if (myApp.SGroupsUndo != null) myApp.SGroupsUndo = new sources.ScheduleGroupsUndo(myApp.TELREVEX, SG);

        }

        private void getStatus_Click(object sender, RoutedEventArgs e)
        {
            sendCommande(1);
        }

        /// <summary>
        /// Cycles the button label AutoStart → wait on first → wait on black → AutoStart. Each step
        /// rewrites the low four bits of every item's _var5 to 1, 2 or 0, keeps bits 4–11 and
        /// clears the bits above 11. justToUpdate is reset on each item whatever the step. SG must
        /// not be null here.
        /// </summary>
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if ((string)playoutStart.Content == "AutoStart")
            {
                playoutStart.Content = "wait on first";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        // Example: _var5 0x0123 masks to 0x0120 and becomes 0x0121 after the
                        // increment. The bits this mask keeps include bits 8 and 9, the ones
                        // Audio_Click sets.
                        _v1 = _v1 & 0x0ff0;

                        _v1++;
                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }
            else if ((string)playoutStart.Content == "wait on first")
            {
                playoutStart.Content = "wait on black";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        _v1 = _v1 & 0x0ff0;

                        _v1 = _v1 + 2;
                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }
            else if ((string)playoutStart.Content == "wait on black")
            {
                playoutStart.Content = "AutoStart";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        _v1 = _v1 & 0x0ff0;

                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }

        }
        private void End_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Cycles the label From Video → Default → Mute → From Video. Each step keeps the low byte
        /// of _var5, which holds the bits Start_Click sets, clears the rest, then adds 256, 512 or
        /// nothing. Example: 0x0201 → 0x0001 → +256 = 0x0101.
        /// </summary>
        private void Audio_Click(object sender, RoutedEventArgs e)
        {
            if ((string)playoutAudio.Content == "From Video")
            {
                playoutAudio.Content = "Default";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        _v1 = _v1 & 0x00ff;

                        _v1 += 256;
                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }
            else if ((string)playoutAudio.Content == "Default")
            {
                playoutAudio.Content = "Mute";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        _v1 = _v1 & 0x00ff;

                        _v1 = _v1 + 512;
                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }
            else if ((string)playoutAudio.Content == "Mute")
            {
                playoutAudio.Content = "From Video";
                if (SG._seil != null && SG._seil.Count > 0)
                {
                    for (int i = 0; i < SG._seil.Count; i++)
                    {
                        int _v1 = SG._seil[i]._var5;
                        _v1 = _v1 & 0x00ff;

                        SG._seil[i]._var5 = _v1;
                        SG._seil[i].justToUpdate = "";
                    }
                }
            }

        }

        private void clickView(object sender, RoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;


            // Nothing is previewed for an empty group, but the permission check above runs first.
            if (SG == null || SG._seil == null || SG._seil.Count == 0) return;
            int _cur = 0;
            MultiTemplateListBox _myLB = getListBox();

            if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {
                sources.SEItem sp = _myLB.SelectedItems[0] as sources.SEItem;
                // The preview starts at the first selected row's position, or at 0 when nothing is
                // selected or the row is not found.
                _cur = retournePlaceListBoxItem(SG.seil, sp);

            }
            sources.ScheduleGroups _scheduleGroups1 = SG;
            int c = 0;
            // order is renumbered so the preview sees the on-screen order. Unlike clickSave1, no
            // faitArgument call is made and nothing is persisted.
            for (int i = 0; i < _scheduleGroups1._seil.Count; i++)
            {
                sources.SEItem _si = _scheduleGroups1._seil[i];
                _si.order = c++;
            }
            myApp.updateGroup(_scheduleGroups1);

            if (myApp.W1 != null) myApp.W1.previewGroup(_scheduleGroups1, _cur);

        }
        private void clickUndo(object sender, RoutedEventArgs e)
        {

            clickUndo();
        }
        private void clickRedo(object sender, RoutedEventArgs e)
        {

            clickRedo();
        }

        private void clickUndo()
        {
            if (myApp.SGroupsUndo != null)
            {
                // Undo receives the current SG, while redo takes no argument. A null return means
                // there is nothing to restore, and SG is kept.
                sources.ScheduleGroups _sg = myApp.SGroupsUndo.clickUndo(SG);
                if (_sg != null)
                {
                    SG = _sg;
                }

            }

        }
        private void clickRedo()
        {
            if (myApp.SGroupsUndo != null)
            {
                sources.ScheduleGroups _sg = myApp.SGroupsUndo.clickRedo();
                if (_sg != null)
                {
                    SG = _sg;
                }
            }

        }
        private void clickClear(object sender, RoutedEventArgs e)
        {
            // The snapshot comes before the list is replaced, so undo can bring the items back.
            // updateScheduleGroup is not called here.
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
            SG.seil = new List<sources.SEItem>();
        }


        /// <summary>
        /// Moves every selected row to the top, keeping their relative order, and then reselects
        /// them.
        /// </summary>
        public void SEI_BringToTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                    int i;
                    int nombre = SG.seil.Count;
                    int[] a = new int[nombre];
                    for (i = 0; i < nombre; i++)
                    {
                        a[i] = 0;
                    }
                    for (i = 0; i < _myLB.SelectedItems.Count; i++)
                    {
                        sources.SEItem _seiv = _myLB.SelectedItems[i] as sources.SEItem;
                        a[retournePlaceListBoxItem(SG.seil, _seiv)] = 1;
                    }
                    RemoveSelectionListBox();
                    List<sources.SEItem> seil = new List<sources.SEItem>();
                    // Example: from A B C D with B and C selected, the backwards walk collects [C,
                    // B]. Inserting each at 0 gives C A D, then B C A D.
                    for (i = nombre - 1; i >= 0; i--)
                    {
                        if (a[i] != 0)
                        {
                            seil.Add(SG.seil[i]);
                            SG.seil.RemoveAt(i);
                        }
                    }
                    for (i = 0; i < seil.Count; i++)
                    {
                        seil[i].selected = true;
                        SG.seil.Insert(0, seil[i]);
                    }
                    updateScheduleGroup(true);
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Opens the editor for the first selected row. For a media item it hands the item from
        /// myApp.mil to handleDoubleClick; a MediaItemID of 0 opens nothing. Type 2 rows open
        /// schedule group parameters for that ID. Every exception, including a non-SEItem row, is
        /// swallowed.
        /// </summary>
        public void SEI_Edit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                MultiTemplateListBox _myLB = getListBox();
                if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                    {
                        sources.SEItem _siv = _myLB.SelectedItems[0] as sources.SEItem;
                        if (_siv.typeSEI != 2)
                        {
                            if (_siv.MediaItemID != 0)
                            {
                                sources.MediaItems _med = myApp.mil[_siv.MediaItemID];
                                myApp.handleDoubleClick(_med, 0);
                            }
                        }
                        else
                        {
                            myApp.openScheduleGroupParameters(_siv.MediaItemID, true);
                            myApp.showScheduleGroupWindow();

                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves every selected row to the bottom, keeping their relative order. Besides the group
        /// snapshot, it also pushes a snapshot of myApp.TELREVEX.telrevex.sl onto SUndo.
        /// </summary>
        public void SEI_BringToBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                    int i;
                    int nombre = SG.seil.Count;
                    int[] a = new int[nombre];
                    for (i = 0; i < nombre; i++)
                    {
                        a[i] = 0;
                    }
                    for (i = 0; i < _myLB.SelectedItems.Count; i++)
                    {
                        sources.SEItem _seiv = _myLB.SelectedItems[i] as sources.SEItem;
                        a[retournePlaceListBoxItem(SG.seil, _seiv)] = 1;
                    }
                    if (myApp.SUndo != null) myApp.SUndo.addUndo(myApp.TELREVEX.telrevex.sl, 0, null);
                    RemoveSelectionListBox();
                    List<sources.SEItem> seil = new List<sources.SEItem>();
                    for (i = nombre - 1; i >= 0; i--)
                    {
                        if (a[i] != 0)
                        {
                            seil.Add(SG.seil[i]);
                            SG.seil.RemoveAt(i);
                        }
                    }
                    // Example: from A B C D with B and C selected, seil is [C, B]. Appending it
                    // backwards adds B then C, giving A D B C.
                    for (i = seil.Count - 1; i >= 0; i--)
                    {
                        seil[i].selected = true;
                        SG.seil.Add(seil[i]);
                    }
                    updateScheduleGroup(true);
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Moves each selected row up by one. If any selected row is already first, it shows
        /// message 189 and changes nothing, though the undo snapshot has already been pushed.
        /// </summary>
        public void SEI_BringUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;
            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                    int i;
                    int nombre = SG.seil.Count;
                    int[] a = new int[nombre];
                    for (i = 0; i < nombre; i++)
                    {
                        a[i] = 0;
                    }
                    for (i = 0; i < _myLB.SelectedItems.Count; i++)
                    {
                        sources.SEItem _seiv = _myLB.SelectedItems[i] as sources.SEItem;
                        int _pla = retournePlaceListBoxItem(SG.seil, _seiv);
                        if (_pla == 0)
                        {
                            myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(189));
                            return;
                        }
                        a[_pla] = 1;

                    }
                    RemoveSelectionListBox();
                    // Walking upwards lets a block of selected rows move together. Example: A B C
                    // D with B and C selected: B goes to 0 (B A C D), then C goes to 1 (B C A D).
                    for (i = 1; i < nombre; i++)
                    {
                        if (a[i] != 0)
                        {
                            sources.SEItem _seiv = SG.seil[i];
                            _seiv.selected = true;
                            SG.seil.RemoveAt(i);
                            SG.seil.Insert(i - 1, _seiv);
                        }
                    }

                    updateScheduleGroup(true);
                }
                else
                {
                }
            }
        }

        /// <summary>
        /// Moves each selected row down by one. If any selected row is already last, it shows
        /// message 190 and changes nothing, though the snapshot has already been pushed.
        /// </summary>
        public void SEI_BringDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) return;

            MultiTemplateListBox _myLB = getListBox();
            if (SG != null && _myLB != null && _myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
            {

                if (_myLB.SelectedItems != null && _myLB.SelectedItems.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                    int i;
                    int nombre = SG.seil.Count;
                    int[] a = new int[nombre];
                    for (i = 0; i < nombre; i++)
                    {
                        a[i] = 0;
                    }
                    for (i = 0; i < _myLB.SelectedItems.Count; i++)
                    {
                        sources.SEItem _seiv = _myLB.SelectedItems[i] as sources.SEItem;
                        int _pla = retournePlaceListBoxItem(SG.seil, _seiv);
                        if (_pla == nombre - 1)
                        {
                            myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(190));
                            return;
                        }
                        a[_pla] = 1;

                    }
                    RemoveSelectionListBox();
                    // Walking downwards keeps adjacent selected rows together. Example: A B C D
                    // with B and C selected: C goes to 3 (A B D C), then B goes to 2 (A D B C).
                    for (i = nombre - 1; i >= 0; i--)
                    {
                        if (a[i] != 0)
                        {
                            sources.SEItem _seiv = SG.seil[i];
                            _seiv.selected = true;
                            SG.seil.RemoveAt(i);
                            SG.seil.Insert(i + 1, _seiv);
                        }
                    }
                    updateScheduleGroup(true);
                }
                else
                {
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Sends player command com: 1 from getStatus_Click and Loaded, 2 for play, 3 for pause, 4
        /// for stop. When the socket is not in state 2, it restarts the socket and shows a message,
        /// and the command is dropped, not queued.
        /// </summary>
        public void sendCommande(int com)
        {
            if (myApp.connectedWS != 2)
            {
                myApp.endWebSocket();
                myApp.startWebSocket("");
                System.Windows.MessageBox.Show("no connexion to webSocket!");

            }
            else
            {
                sources.commandWS cws = new sources.commandWS();
                cws.destID = new List<int>();
                cws.destID.Add(myApp.dashBoardValue1);
                cws.com = 1;
                cws.v2 = 1;
                cws.module = 0;
                sources.GeneralParams _gp = new sources.GeneralParams();
                _gp.com = 7;
                _gp.var1 = myApp.myNumID;   //application
                _gp.var2 = 2;               // position 2 dashboard
                _gp.var3 = com;
                // The current time in ticks travels as text in command2.
                _gp.command2 = DateTime.Now.Ticks.ToString();
                // The GeneralParams is serialized, encoded as UTF-8 and then Base64 into s1.
                // onMessage undoes the same steps on incoming messages.
                var productAsByte2 = System.Text.Encoding.UTF8.GetBytes(myApp.TELREVEX.SerializeObject(_gp));
                cws.s1 = System.Convert.ToBase64String(productAsByte2);
                myApp.wsSendMsg(cws);
            }
        }
        private void clickPlay(object sender, RoutedEventArgs e)
        {
            sendCommande(2);
        }
        private void clickPause(object sender, RoutedEventArgs e)
        {
            sendCommande(3);
        }
        private void clickStop(object sender, RoutedEventArgs e)
        {
            sendCommande(4);
        }




        /// <summary>
        /// Sends the edited group to the player without saving it, together with the selected row's
        /// index in var4. No row selected means nothing is sent. com 6 with var3 1 marks this
        /// message.
        /// </summary>
        private void clickTest1(object sender, RoutedEventArgs e)
        {
            if (myApp.connectedWS != 2)
            {
                myApp.endWebSocket();
                myApp.startWebSocket("");
                System.Windows.MessageBox.Show("no connexion to webSocket!");

            }
            else
            {
                int index = myListBox.SelectedIndex;
                if (index == -1)
                {
                    System.Windows.MessageBox.Show("Please select a Media in the list!");
                    return;
                }


                // faitArgument runs on the group and every item before the conversion, so the
                // converted group reflects the current edits.
                SG.faitArgument();
                if (SG.seil.Count > 0)
                {
                    for (int i = 0; i < SG.seil.Count; i++)
                    {
                        SG.seil[i].faitArgument();
                    }
                }

                List<sources.TVTSInfoFile> tii = new List<sources.TVTSInfoFile>();
                // A null conversion result sends nothing. tii collects extra file info from the
                // conversion and is not used further here.
                sources.BraraLinGroup tg = myApp.transformeScheduleGroupsEnBraraLinGroup(SG, ref tii, 0);
                if (tg != null)
                {
                    string _ll = tg.saveToString();
                    sources.commandWS cws = new sources.commandWS();
                    cws.destID = new List<int>();
                    cws.destID.Add(myApp.dashBoardValue1);
                    cws.com = 1;
                    cws.v2 = 1;
                    cws.module = 0;
                    sources.GeneralParams _gp = new sources.GeneralParams();
                    _gp.com = 6;
                    _gp.var1 = myApp.myNumID;   //application
                    _gp.var2 = 2;               // position 2 dashboard
                    _gp.var3 = 1;
                    _gp.command2 = DateTime.Now.Ticks.ToString();
                    _gp.command1 = _ll;
                    _gp.var4 = index;
                    var productAsByte2 = System.Text.Encoding.UTF8.GetBytes(myApp.TELREVEX.SerializeObject(_gp));
                    cws.s1 = System.Convert.ToBase64String(productAsByte2);
                    myApp.wsSendMsg(cws);
                }

            }
        }
        /// <summary>
        /// Sends com 6 with var3 2 and no payload, under the same connection rule as sendCommande.
        /// </summary>
        private void clickRetourCycle(object sender, RoutedEventArgs e)
        {

            if (myApp.connectedWS != 2)
            {
                myApp.endWebSocket();
                myApp.startWebSocket("");
                System.Windows.MessageBox.Show("no connexion to webSocket!");

            }
            else
            {
                sources.commandWS cws = new sources.commandWS();
                cws.destID = new List<int>();
                cws.destID.Add(myApp.dashBoardValue1);
                cws.com = 1;
                cws.v2 = 1;
                cws.module = 0;
                sources.GeneralParams _gp = new sources.GeneralParams();
                _gp.com = 6;
                _gp.var1 = myApp.myNumID;   //application
                _gp.var2 = 2;               // position 2 dashboard
                _gp.var3 = 2;
                _gp.command2 = DateTime.Now.Ticks.ToString();
                var productAsByte2 = System.Text.Encoding.UTF8.GetBytes(myApp.TELREVEX.SerializeObject(_gp));
                cws.s1 = System.Convert.ToBase64String(productAsByte2);
                myApp.wsSendMsg(cws);
            }
        }
        //methodes appelées par la websocket
        //appel important!!
        //step 1 
        public void onMessage(sources.commandWS wWS)
        {
            // Reverses the outgoing encoding: Base64 to bytes, bytes to UTF-8 text, text to
            // GeneralParams. A null parse is logged and dropped.
            var productAsByte2 = System.Convert.FromBase64String(wWS.s1);
            string productAsString2 = System.Text.Encoding.UTF8.GetString(productAsByte2);
            gpp = new sources.GeneralParams();
            gpp = gpp.loadFromString(productAsString2);
            if (gpp == null)
            {
                myApp.TELREVEX.AjouteDebug("gpp is null!!");
                return;
            }

            // The work is queued on the control's dispatcher at Background priority because the UI
            // is updated there. onMessage1 reads the gpp field when it runs, not when it is
            // queued.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate { onMessage1(); }), null);
        }
        //step 2 
        public void onMessage1()
        {
            // var3 1 acknowledges the player connection. var3 2 carries a state report. Other
            // values are ignored.
            switch (gpp.var3)
            {
                case 1:
                    long scri = 0;
                    try
                    {
                        scri = long.Parse(gpp.command2);
                    }
                    catch
                    {
                    }
                    long _arrrr = DateTime.Now.Ticks;
                    _arrrr = _arrrr - scri;
                    _arrrr = _arrrr / 10000;
                    myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "OK";
                    break;
                case 2: // com remontées de valeur

                    // State reports are '¤'-separated. Field 0 is the state word. For "pause
                    // before" and "playing", fields 1–4 are position, total, list index and media
                    // ID.
                    List<string> retour = gpp.command1.Split('¤').ToList();

                    // A short field list or a number that fails to parse throws here and is
                    // swallowed. Any changes made before the failure stay in place.
                    try
                    {
                        switch (retour[0])
                        {
                            // A loop restarts the elapsed counter at 0 but leaves the timer and
                            // the highlight as they are.
                            case "loop":
                                myTemps = 0;
                                break;
                            case "quit":
                            // Stop or quit ends timing, hides every highlight and shows "Stop".
                            // "quitAll" does the same but shows "Schedule".
                            case "stop":
                                myTemps = 0;
                                messageTimer.Stop();
                                if (SG.seil.Count > 0)
                                {
                                    for (int i = 0; i < SG.seil.Count; i++)
                                    {
                                        SG.seil[i].playListManagerSelect = Visibility.Hidden;
                                    }
                                }

                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Stop";
                                break;
                            case "quitAll":
                                myTemps = 0;
                                messageTimer.Stop();
                                if (SG.seil.Count > 0)
                                {
                                    for (int i = 0; i < SG.seil.Count; i++)
                                    {
                                        SG.seil[i].playListManagerSelect = Visibility.Hidden;
                                    }
                                }

                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Schedule";
                                break;
                            // Highlights the row whose index and media ID both match fields 3 and
                            // 4, records it as selItem for blinking and scrolls it into view. All
                            // other rows are unhighlighted.
                            case "pause before":
                                messageTimer.Stop();
                                selItem = null;
                                cur = int.Parse(retour[1]);
                                max = int.Parse(retour[2]);

                                int _place = int.Parse(retour[3]);
                                int _Mid = int.Parse(retour[4]);
                                bool _exist = false;
                                if (SG.seil.Count > 0)
                                {
                                    for (int i = 0; i < SG.seil.Count; i++)
                                    {
                                        if (i == _place && SG.seil[i].MediaItemID == _Mid)
                                        {
                                            SG.seil[i].playListManagerSelect = Visibility.Visible;
                                            maxd = SG.seil[i].duration;
                                            selItem = SG.seil[i];
                                            myListBox.ScrollIntoView(selItem);
                                            _exist = true;
                                        }
                                        else
                                        {
                                            SG.seil[i].playListManagerSelect = Visibility.Hidden;

                                        }
                                    }
                                }
                                // Blinking starts only when a matching row was found. Otherwise
                                // the timer stays stopped, but the status still becomes "Pause".
                                if (_exist == true)
                                {
                                    myTemps = 0;
                                    calculeTemps(0);
                                    modeTimer = 2;
                                    messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                                    messageTimer.Start();
                                }

                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Pause";
                                break;
                            // Restarts blinking at 300 ms with the existing selItem. When selItem
                            // is null, calculeTemps only refreshes the time text.
                            case "pause":
                                messageTimer.Stop();
                                modeTimer = 2;
                                messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                                messageTimer.Start();
                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Pause";

                                break;
                            case "pause after":
                                // Stops the timer, leaving the time display showing "Waiting".
                                messageTimer.Stop();
                                myApp.barreTempsVisiblity.ModeModeTextDashMessages = "Waiting";
                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Pause";
                                break;
                            // Resumes one-second counting from the current myTemps without
                            // changing the highlight.
                            case "play":
                                modeTimer = 0;
                                messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                                messageTimer.Start();
                                break;
                            // Works like "pause before" for the highlight, but selItem is set to
                            // null, so nothing blinks while playing.
                            case "playing":
                                messageTimer.Stop();
                                selItem = null;

                                int _place2 = 0;
                                int _Mid2 = 0;

                                cur = int.Parse(retour[1]);
                                max = int.Parse(retour[2]);

                                _place2 = int.Parse(retour[3]);
                                _Mid2 = int.Parse(retour[4]);

                                bool _exist2 = false;
                                if (SG.seil.Count > 0)
                                {
                                    for (int i = 0; i < SG.seil.Count; i++)
                                    {
                                        if (i == _place2 && SG.seil[i].MediaItemID == _Mid2)
                                        {
                                            SG.seil[i].playListManagerSelect = Visibility.Visible;
                                            maxd = SG.seil[i].duration;

                                            myListBox.ScrollIntoView(SG.seil[i]);
                                            _exist2 = true;
                                        }
                                        else
                                        {
                                            SG.seil[i].playListManagerSelect = Visibility.Hidden;

                                        }
                                    }
                                }
                                if (_exist2 == true)
                                {
                                    if (max > 0)
                                    {
                                        // Converts the reported position into seconds into the
                                        // item. Example: cur 250, max 1000, maxd 60000 gives 250 *
                                        // 60000 / 1000 / 1000 = 15. A max of 0 starts at 0.
                                        myTemps = (cur * maxd) / max / 1000;
                                    }
                                    else
                                    {
                                        myTemps = 0;
                                    }
                                    // Adding 500 before dividing rounds to the nearest second.
                                    // Example: maxd 59600 gives 60, and maxd 59400 gives 59.
                                    myTempsMax = (maxd + 500) / 1000;
                                    calculeTemps(0);
                                    modeTimer = 0;
                                    messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                                    messageTimer.Start();
                                }

                                myApp.barreTempsVisiblity.ModeModeTextDashMessages1 = "Playing";
                                break;
                        }
                    }
                    catch { }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// mode 1 means a timer tick, and mode 0 only redraws. In counting mode (modeTimer 0) a
        /// tick adds one second, capped at myTempsMax. In every mode the text is redrawn, and modes
        /// 1–3 advance the blink cycle.
        /// </summary>
        public void calculeTemps(int mode)
        {
            if (modeTimer == 0)
            {
                if (mode == 1)
                {
                    myTemps++;
                    if (myTemps > myTempsMax)
                    {
                        myTemps = myTempsMax;
                    }
                }
            }
            // Example: myTemps 125 gives 2 minutes and 5 seconds, shown as "02:05".
            int minutes = myTemps / 60;
            int secondes = myTemps % 60;
            myApp.barreTempsVisiblity.ModeModeTextDashMessages = string.Format("{0:D2}:{1:D2}", minutes, secondes);

            // The blink cycle runs 1 → 2 (visible), 2 → 3 (visible), 3 → 1 (hidden). At 300 ms per
            // tick, selItem shows for 600 ms and hides for 300 ms. Redraws with mode 0 also
            // advance the cycle.
            if (modeTimer == 1 || modeTimer == 2 || modeTimer == 3)
            {
                if (selItem != null)
                {
                    try
                    {
                        if (modeTimer == 1)
                        {
                            modeTimer = 2;
                            selItem.playListManagerSelect = Visibility.Visible;
                        }
                        else if (modeTimer == 2)
                        {
                            modeTimer = 3;
                            selItem.playListManagerSelect = Visibility.Visible;
                        }
                        else
                        {
                            modeTimer = 1;
                            selItem.playListManagerSelect = Visibility.Hidden;
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }
        public void messageTimer_Tick(object sender, EventArgs e)
        {

            // Exceptions from calculeTemps are swallowed so the timer keeps ticking.
            try
            {
                calculeTemps(1);
            }
            catch (Exception)
            {
            }

            return;
        }
    }
}
