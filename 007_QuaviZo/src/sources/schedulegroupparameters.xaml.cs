/*
 * Provides the editing panel for one schedule group: the group is exposed as the read-only
 * dependency property SG, and its SEItem entries are shown in a MultiTemplateListBox, where the
 * user can reorder, add, drop, delete, copy and paste them. Page_Loaded calls putParameters, which
 * picks the group from myApp.sgl by myApp.scheduleGroupParametersID, or builds an empty
 * ScheduleGroups when that ID is 0, and then starts a fresh undo history. A typical edit checks
 * myApp.autoriseScheduleGroups, pushes an undo snapshot, changes SG.seil, and sets the selected
 * flag on the items it touched. It then calls updateScheduleGroup, which turns those flags into
 * list box selection and opens properties. Saving numbers the items and passes the group through
 * several myApp update calls, while putMedialooks and updatePEPSFromMedialooks send per-item pe/ps
 * values to myApp.W1 and read them back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Docking;



namespace QuaviZo.sources
{
    public partial class scheduleGroupParameters : LayoutPanel
    {
        /// <summary>
        /// SG is registered read-only, so other assemblies can read or bind it but only code
        /// holding SGPropertyKey can assign it. Because DataContext is this panel, XAML bindings
        /// reach the group through this property.
        /// </summary>
        private static readonly DependencyPropertyKey SGPropertyKey = DependencyProperty.RegisterReadOnly("SG", typeof(ScheduleGroups), typeof(scheduleGroupParameters), new UIPropertyMetadata());
        public static readonly DependencyProperty SGProperty = SGPropertyKey.DependencyProperty;
        /// <summary>
        /// Several methods set SG to null before assigning a group, even the same object. WPF
        /// raises no property change when a dependency property gets an equal value, so the null
        /// step makes bound UI refresh every time.
        /// </summary>
        public ScheduleGroups SG
        {
            get { return (ScheduleGroups)GetValue(SGProperty); }
            internal set { SetValue(SGPropertyKey, value); }
        }

        #region Commandes
        public static RoutedCommand SEI_BringToTop = new RoutedCommand();
        public static RoutedCommand SEI_Edit = new RoutedCommand();
        public static RoutedCommand SEI_BringToBottom = new RoutedCommand();
        public static RoutedCommand SEI_BringUp = new RoutedCommand();
        public static RoutedCommand SEI_BringDown = new RoutedCommand();
        #endregion

        /// <summary>
        /// Holds the running App. Nearly all shared state used here lives on it rather than in this
        /// panel: the current group ID, the group list sgl, the media list mil, the undo objects
        /// and the ribbon flags.
        /// </summary>
        private App myApp;

        public scheduleGroupParameters()
        {
            InitializeComponent();

            myApp = Application.Current as App;

            // With the panel as its own DataContext, XAML bindings resolve against members of this
            // class such as SG.
            DataContext = this;

            // Without AllowDrop the OnDrop override below would never run.
            AllowDrop = true;


            // Ajout des gestionnaires d’événements pour les commandes couper/copier/coller
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Cut, Cut_Executed, Copy_Enabled));
            // Cut, Copy and Delete share Copy_Enabled, so all three are disabled unless
            // myApp.SEMode.Connect is true and the list box has a selection.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, Copy_Executed, Copy_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, Paste_Executed, Paste_Enabled));
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, Delete_Executed, Copy_Enabled));

            // These bind the command objects owned by SchedulerCanvas, not the static fields
            // declared above. The same shortcuts therefore reach these handlers when routing
            // passes through this panel.
            CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringToTop, SEI_BringToTop_Executed));
            CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_Edit, SEI_Edit_Executed));
            CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringToBottom, SEI_BringToBottom_Executed));
            CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringUp, SEI_BringUp_Executed));
            CommandBindings.Add(new CommandBinding(SchedulerCanvas.SEI_BringDown, SEI_BringDown_Executed));

            // WindowScheduleGroup1 to 5 map onto save, save as, view, undo and redo, in that order
            // (see the handlers near the end).
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup1, WindowScheduleGroup1_Executed));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup2, WindowScheduleGroup2_Executed));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup3, WindowScheduleGroup3_Executed));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup4, WindowScheduleGroup4_Executed));
            CommandBindings.Add(new CommandBinding(MyCommands.WindowScheduleGroup5, WindowScheduleGroup5_Executed));


            // The caption text is looked up by numeric message ID through
            // myApp.TELREVEX.getMessage.
            Caption = myApp.TELREVEX.getMessage(1379);
        }

        /// <summary>
        /// Ribbon menu 1 is shown only when neither neSelectionnePasRibbon nor doNotSelectGroupTab
        /// is set. Both flags are then reset, so each one suppresses the ribbon switch for a single
        /// load only. The group is reloaded on every load.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (myApp.neSelectionnePasRibbon == false)
            {
                if (myApp.doNotSelectGroupTab == false)
                {
                    myApp.showMenu(1);
                }
            }

            myApp.doNotSelectGroupTab = false;
            myApp.neSelectionnePasRibbon = false;

            putParameters();
        }

        /// <summary>
        /// When prepareModifsGroup returns a non-null result, the working list _seil is rebuilt
        /// from copySEItems(SG._seilo), which replaces any in-panel edits. A null result leaves
        /// _seil untouched.
        /// </summary>
        public void chercheModifs() // On appelle chercheModifs lorsqu'on ferme la fenêtre pour ne rien changer
        {
            if (myApp.scheduleGroupParametersID != 0 && SG != null) // si 0, on vient de l'onglet public
            {
                valiseAModif ttva = myApp.prepareModifsGroup(SG);
                if (ttva != null)
                {
                    SG._seil = myApp.copySEItems(SG._seilo);
                }
            }
        }

        /// <summary>
        /// Returns null unless the referenced media item has type 1. The in/out values come first
        /// from the item's own _var1/_var2, when either is non-zero. Otherwise they come from the
        /// media item's var1/var2; if all four are zero, pe and ps keep their defaults. Example:
        /// item values 0/0 and media values 100/500 give pe 100 and ps 500.
        /// </summary>
        public medialooksExchangeLigne putFiles(SEItem se, int type, int compteur, int place)
        {
            medialooksExchangeLigne mel = null;

            // Any exception raised by this lookup is swallowed per item by the try/catch in
            // putMedialooks.
            MediaItems mi = myApp.mil[se.MediaItemID];
            if (mi.type == 1)
            {
                mel = new medialooksExchangeLigne();
                mel.filename = myApp.getFullName(mi.compteur, false, false);
                mel.type = type; // Nouveau type
                mel.compteur = compteur;
                mel.place = place;

                if (se._var1 != 0 || se._var2 != 0)
                {
                    mel.pe = se._var1;
                    mel.ps = se._var2;
                }
                else
                {
                    if (mi.var1 != 0 || mi.var2 != 0)
                    {
                        mel.pe = mi.var1;
                        mel.ps = mi.var2;
                    }
                }
            }

            return mel;
        }

        /// <summary>
        /// Does nothing unless myApp.W1 exists, its hwndMedialooks is non-zero, and SG._seil has
        /// items. Only typeSEI 1 entries are sent, and each line's place is its index in _seil, so
        /// places can have gaps. Example: types [1,0,1] produce lines with places 0 and 2.
        /// </summary>
        public void putMedialooks()
        {
            if (myApp.W1 != null)
            {
                if (myApp.W1.hwndMedialooks != 0)
                {
                    if (SG._seil != null && SG._seil.Count > 0)
                    {
                        List<medialooksExchangeLigne> lgs = new List<medialooksExchangeLigne>();

                        for (int i = 0; i < SG._seil.Count; i++)
                        {
                            try
                            {
                                switch (SG._seil[i].typeSEI)
                                {
                                    case 1:
                                        // The type argument 2 and the item's CompteurSEI go into
                                        // the line. The compteur is what updatePEPSFromMedialooks
                                        // later compares against to accept a returned value.
                                        medialooksExchangeLigne mel = putFiles(SG._seil[i], 2, SG._seil[i].CompteurSEI, i);
                                        if (mel != null)
                                            lgs.Add(mel);
                                        break;
                                }
                            }
                            catch
                            {

                            }

                        }
                        // The list is sent even when it ends up empty, for example when every
                        // typeSEI 1 entry points at media of another type. The group's compteur
                        // goes with it.
                        myApp.W1.setFilesMedialooks(lgs, 3, SG.compteur);
                    }
                }
            }
        }


        /// <summary>
        /// Reads pe/ps values back and writes them into the typeSEI 1 items. Lines in gp.lignes are
        /// consumed in order: m advances once per typeSEI 1 item whether or not its compteur
        /// matches. A line is applied only when its compteur equals the item's CompteurSEI and its
        /// pe or ps differs from _var1/_var2. An index past the end of lignes throws, and the catch
        /// skips that item.
        /// </summary>
        public void updatePEPSFromMedialooks(medialooksExchange gp)
        {
            if (SG._seil != null && SG._seil.Count > 0)
            {
                bool maj = false;
                int m = 0;
                for (int i = 0; i < SG._seil.Count; i++)

                {

                    try
                    {
                        switch (SG._seil[i].typeSEI)
                        {
                            case 1:
                                // Update
                                if (gp.lignes[m].compteur == SG._seil[i].CompteurSEI)
                                {
                                    if (SG._seil[i]._var1 != gp.lignes[m].pe || SG._seil[i]._var2 != gp.lignes[m].ps)
                                    {
                                        // Mise à jour...
                                        SEItem sei = SG._seil[i];

                                        // An out point equal to the full duration is stored as 0.
                                        // Example: duration 1000, pe 200, ps 1000 gives var1 200,
                                        // var2 0, var3 0.
                                        int ps = gp.lignes[m].ps;
                                        if (ps == gp.lignes[m].duration) ps = 0;
                                        int pe = gp.lignes[m].pe;
                                        // Both values at zero clear all four stored values. This
                                        // is the only branch that resets _var3 and _var4.
                                        if (pe == 0 && ps == 0)
                                        {
                                            // Effacer
                                            sei._var1 = 0;
                                            sei._var2 = 0;
                                            sei._var3 = 0;
                                            sei._var4 = 0;
                                        }
                                        else
                                        {
                                            sei.var1 = gp.lignes[m].pe;
                                            // var3 keeps the duration only when a real out point
                                            // is stored. With ps 0 both var2 and var3 are zeroed.
                                            if (ps != 0)
                                            {
                                                sei.var2 = ps;
                                                sei.var3 = gp.lignes[m].duration;
                                            }
                                            else
                                            {
                                                sei.var2 = 0;
                                                sei.var3 = 0;
                                            }

                                            // Calcul de durée..
                                            int pe1 = gp.lignes[m].pe;
                                            int ps1 = gp.lignes[m].ps;
                                            if (pe1 != 0 || ps1 != 0)
                                            {
                                                int dur1 = gp.lignes[m].duration;

                                                // A raw out point of 0 means the end of the media,
                                                // so the full duration stands in for it.
                                                if (ps1 == 0)
                                                    ps1 = dur1;

                                                int dur = 0;
                                                // If the out point is before the in point, the
                                                // length falls back to the whole duration. Example:
                                                // pe 300, ps 100 with duration 1000 gives 1000, not
                                                // a negative value.
                                                if (ps1 < pe1)
                                                {
                                                    dur = dur1;
                                                }
                                                else
                                                {
                                                    dur = ps1 - pe1;
                                                }
                                                sei._var4 = dur;
                                            }
                                            else
                                            {
                                                sei._var4 = gp.lignes[m].duration;
                                            }
                                        }
                                        // faitArgument runs after every change, whether the values
                                        // were cleared or updated.
                                        sei.faitArgument();

                                        maj = true;
                                    }
                                }
                                m++;
                                break;
                        }
                    }
                    catch
                    {

                    }
                }

                // Saves once, and only if at least one item changed. Passing false makes
                // clickSave1 skip putMedialooks, so the values just read are not sent straight
                // back.
                if (maj)
                {
                    clickSave1(false);
                }
            }
        }

        public void putParameters()
        {
            // Clearing SG first makes the later assignment raise a change even when the same group
            // object comes back.
            SG = null;
            if (myApp.scheduleGroupParametersID != 0)
            {
                ScheduleGroups from = myApp.sgl[myApp.scheduleGroupParametersID];

                // Items are read from storage only on the first open of a group. Later loads reuse
                // the loaded object.
                if (from.loaded == false)
                    myApp.readAllSEItemOfScheduleGroup(from);

                myApp.updateGroup(from);

                SG = from;
                // Only a stored group is sent out. A new empty group (ID 0) has nothing to send.
                putMedialooks();

            }
            else
            {
                SG = new ScheduleGroups();
            }


            // The undo history is replaced on every load, so undo cannot go back past the most
            // recent load of the panel.
            myApp.SGroupsUndo = new ScheduleGroupsUndo(myApp.TELREVEX, SG);

        }

        /// <summary>
        /// Looks only at direct children of myScheduleGroupParameterGrid and returns the first
        /// MultiTemplateListBox. A list box nested deeper is not found. Callers treat null as "do
        /// nothing", except clickView.
        /// </summary>
        public MultiTemplateListBox getListBox()
        {
            MultiTemplateListBox newBox = null;
            var grid = myScheduleGroupParameterGrid;
            int count = grid.Children.Count;
            for (int i = 0; i < count; i++)
            {
                newBox = (grid.Children[i] as MultiTemplateListBox);

                if (newBox != null)
                {
                    return newBox;
                }
            }

            // Reaching here means no child matched, so newBox is null: either there were no
            // children or the last cast failed.
            return newBox;
        }

        /// <summary>
        /// Works out an insertion position from the drop point, then adds the dragged content.
        /// seContenant becomes the index of the item under the pointer plus one, so the insert
        /// lands after it. It becomes the list count when the hit container holds something other
        /// than an SEItem. It stays 0, meaning append, when the drop lands on the list box
        /// background or outside it.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            int seContenant = 0;
            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                Point pt = e.GetPosition(myListBox);
                UIElement element = myListBox.InputHitTest(pt) as UIElement;
                if (element != null)
                {
                    // Walks up the visual tree from the hit element. It stops at the list box
                    // itself (no item hit) or at the first ListBoxItem ancestor.
                    while (true)
                    {
                        if (element == myListBox)
                        {
                            break;
                        }

                        ListBoxItem myListBoxItem = (element as ListBoxItem);
                        if (myListBoxItem != null)
                        {
                            SEItem mSEI = myListBoxItem.Content as SEItem;
                            if (mSEI != null)
                            {
                                for (int i = 0; i < SG.seil.Count; i++)
                                {
                                    if (mSEI == SG.seil[i])
                                    {
                                        // Example: a drop onto the item at index 2 gives 3. A drop
                                        // onto the last item gives the count, which the add
                                        // methods treat as append.
                                        seContenant = i + 1;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                seContenant = SG.seil.Count;
                            }
                            break;


                        }
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }
                }
            }

            myDragAndDropClass dragObject = null;
            // The serialized string form is tried first. If it is missing or does not deserialize,
            // the payload is read as a myDragAndDropClass instance.
            if (e.Data.GetDataPresent(DataFormats.Serializable) == true)
            {
                String dataString = e.Data.GetData(DataFormats.Serializable) as String;
                if (dataString != null)
                {
                    dragObject = new myDragAndDropClass();
                    dragObject = (myDragAndDropClass)myApp.TELREVEX.DeserializeObjectStringOrNull(dataString, dragObject);
                }
            }
            if (dragObject == null)
            {
                dragObject = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
            }


            if (dragObject != null)
            {


                switch (dragObject.type)
                {

                    // The media-ID payload is accepted only when fd.type is not -1 and the ID list
                    // is non-empty. The scheduler's list box selection is reset before the items
                    // are added.
                    case (int)TypeDragAndDrop.unSEI: // myDragAndDropClass

                        myFirstDragObject fd = dragObject.mf;

                        if (fd != null && fd.type != -1)
                        {
                            if (fd.id != null && fd.id.Count > 0)
                            {

                                // On remet tout d'à zero dans le scheduler
                                if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);


                                // On appelle paste'
                                AddSEItem(fd.id, fd.type, SG, seContenant);

                            }
                        }

                        break;

                    // Type 3 carries existing SEItems, either from this group (a reorder) or from
                    // elsewhere; AddSEItem1 handles both.
                    case 3:

                        myThirdDragObject fd3 = dragObject.mf3;
                        if (fd3 != null)
                        {
                            AddSEItem1(fd3, seContenant);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Setting SelectedIndex to -1 clears every selected item in a multi-select list box. The
        /// reorder shortcuts do this before moving items, so the selected flags alone decide the
        /// new selection.
        /// </summary>
        public void RemoveSelectionListBox()
        {
            if (SG == null) return;

            MultiTemplateListBox myListBox = getListBox();
            if (myListBox == null) return;

            if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
            {
                myListBox.SelectedIndex = -1;
            }

        }

        /// <summary>
        /// The common refresh after an edit. It turns every item's one-shot selected flag into list
        /// box selection, clearing the flag as it goes. It does not clear existing selection first,
        /// so callers do that beforehand. It returns without changes when SG is null, the group is
        /// not authorised, or no list box exists.
        /// </summary>
        public void updateScheduleGroup(bool properties)
        {
            if (SG == null) return;

            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            MultiTemplateListBox myListBox = getListBox();
            if (myListBox == null) return;


            myApp.updateGroup(SG);

            // Assigns null to seil and then the same list back. The contents are unchanged; only
            // the seil setter runs twice.
            List<SEItem> seiltmp = SG.seil;
            SG.seil = null;
            SG.seil = seiltmp;

            int nb = 0;
            int place = 0;
            for (int i = 0; i < SG.seil.Count; i++)
            {
                if (SG.seil[i].selected)
                {
                    SG.seil[i].selected = false;
                    nb++;

                    // place ends up as the last flagged index, and it is used only when exactly
                    // one item was flagged.
                    place = i;
                    myListBox.SelectedItems.Add(SG.seil[i]);
                }
            }

            if (properties)
            {
                // Zero flagged items and several flagged items both take the else branch, which
                // opens the properties view with no item.
                if (nb == 1)
                {
                    myApp.openProperties((int)TypesElement.scheduleGroup, 1, SG.seil[place], 53);
                }
                else
                {
                    myApp.openProperties(0, 1, null, 54);
                }
            }

        }


        #region Create new ScheduleGroup

        /// <summary>
        /// Builds one new SEItem per media ID and selects them all. typeSEI is 2 when type is 2;
        /// otherwise it is copied from the media item's type in myApp.mil. An undo snapshot is
        /// pushed before any item is created.
        /// </summary>
        public void AddSEItem(List<int> ID, int type, ScheduleGroups sg, int place)
        {
            if (sg != null)
            {
                // On remet tout d'à zero dans le scheduler
                if (myApp.W1.MyScheduler != null)
                {
                    myApp.W1.MyScheduler.SelectionService.ClearSelection();
                    myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                }

                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                for (int i = 0; i < ID.Count; i++)
                {
                    SEItem se = new SEItem();

                    // CompteurSEI 0 together with a negated group compteur in SEID is the same
                    // provisional identity every insert and paste path in this panel gives a new
                    // item.
                    se.CompteurSEI = 0;
                    se.MediaItemID = ID[i];
                    se.selected = true; // On le sélectionne....
                    if (type == 2)
                    {
                        se.typeSEI = 2;
                    }
                    else
                    {
                        se.typeSEI = myApp.mil[ID[i]].type;
                    }
                    se.SEID = -sg.compteur; // négatif!

                    // When place is between 1 and count-1, the IDs go in consecutively from place,
                    // keeping their order. Example: place 3 with two IDs inserts at 3 and 4. A
                    // place of 0, or one at or past the end, appends instead.
                    if (place != 0 && place < SG.seil.Count)
                    {
                        sg.seil.Insert(place + i, se);
                    }
                    else
                    {
                        sg.seil.Add(se);
                    }
                }


                updateScheduleGroup(true);

            }
        }


        /// <summary>
        /// Handles dropped SEItems. When the source group has this group's compteur, the items in
        /// mil are moved within SG.seil. Otherwise they are copied from dragObject2.SE. When Shift
        /// is held during a cross-group drop, the originals are also removed from their source.
        /// </summary>
        public void AddSEItem1(myThirdDragObject dragObject2, int place)
        {
            List<SEItem> seil = dragObject2.seil;

            if (SG == null || seil == null)
                return;

            // On remet tout d'à zero dans le scheduler
            if (myApp.W1.MyScheduler != null)
            {
                myApp.W1.MyScheduler.SelectionService.ClearSelection();

                myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
            }

            if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);


            // Only a matching group compteur triggers a move. A null source group, or a different
            // one, goes to the copy branch.
            if (dragObject2.SG != null && SG.compteur == dragObject2.SG.compteur)
            {
                int count = dragObject2.mil.Count;
                int a = 0;

                if (count > 0)
                {
                    int exi = 0;
                    a = 0;
                    for (; a < count; a++)
                    {
                        // A drop onto one of the dragged items (place equal to its index plus one)
                        // would leave the order unchanged, so nothing is moved and no refresh
                        // happens.
                        if (place == dragObject2.mil[a] + 1)
                        {
                            exi = 1;
                            break;
                        }
                    }

                    // Vérif que le déplacement n'a pas lieu...
                    if (exi == 0)
                    {
                        List<SEItem> toAdd = new List<SEItem>();


                        // Items are removed from the last mil entry backward, which keeps earlier
                        // indices valid when mil is ascending. place is lowered for each removed
                        // item that sat before it. Example: [A,B,C,D,E] with mil [0,1] dropped on
                        // D (place 4) leaves [C,D,E] and place 2.
                        a = count - 1;
                        for (; a >= 0; a--)
                        {
                            int k1 = dragObject2.mil[a];
                            // toAdd takes items from dragObject2.seil at the same indices that are
                            // removed from SG.seil, so both lists are expected to be in the same
                            // order.
                            toAdd.Add(seil[k1]);
                            SG.seil.RemoveAt(k1);

                            if (place > (k1 + 1)) place--;
                        }


                        // Re-inserting toAdd from its end restores the original order. Continuing
                        // the example: A goes to 2, then B to 3, giving [C,D,A,B,E]. A place of 0
                        // means append at the end.
                        if (place == 0) place = SG.seil.Count;
                        a = count - 1;
                        for (; a >= 0; a--)
                        {
                            toAdd[a].selected = true; // On le sélectionne....
                            SG.seil.Insert(place, toAdd[a]);
                            place++;
                        }

                        updateScheduleGroup(true);
                    }



                }
            }
            else
            {
                // The copy branch needs a source element. If dragObject2.SE is null, nothing is
                // added, even though an undo snapshot has already been pushed.
                if (dragObject2.SE != null)
                {
                    int i = 0;
                    List<SEItem> seilo = dragObject2.SE.seil;
                    int count = dragObject2.mil.Count;
                    if (count > 0)
                    {

                        if (place != 0 && place < SG.seil.Count)
                        {
                            for (i = 0; i < count; i++)
                            {
                                // Each dragged item is duplicated with copieSEItem and given a
                                // provisional identity in this group, so the source keeps its own
                                // objects.
                                SEItem sei = seilo[dragObject2.mil[i]].copieSEItem();

                                sei.CompteurSEI = 0;
                                sei.SEID = -SG.compteur; // négatif!
                                sei.selected = true; // On le sélectionne....
                                SG.seil.Insert(place, sei);
                                place++;
                            }
                        }
                        else
                        {
                            for (i = 0; i < count; i++)
                            {
                                SEItem sei = seilo[dragObject2.mil[i]].copieSEItem();

                                sei.CompteurSEI = 0;
                                sei.SEID = -SG.compteur; // négatif!
                                sei.selected = true; // On le sélectionne....
                                SG.seil.Add(sei);
                            }
                        }
                        // With Shift held the drop becomes a move. The originals are removed from
                        // the source list in reverse mil order, and the scheduler is told to
                        // refresh that source element.
                        if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                        {
                            i = count - 1;
                            for (; i >= 0; i--)
                            {
                                seilo.RemoveAt(dragObject2.mil[i]);
                            }
                            if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateSchedulerElements(dragObject2.SE, null);
                        }

                        updateScheduleGroup(true);
                    }
                }
            }
        }
        #endregion



        #region Copier_Couper_Coller

        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteCurrentSelection1();
            // Marking the event handled stops the Delete command from routing on to other
            // handlers.
            e.Handled = true;
        }

        public void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyCurrentSelection1();
        }

        /// <summary>
        /// Requires an App instance with SEMode.Connect true and at least one selected list box
        /// item.
        /// </summary>
        public void Copy_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (myApp == null || myApp.SEMode.Connect == false)
            {
                e.CanExecute = false;
            }
            else
            {
                MultiTemplateListBox myListBox = getListBox();

                if (myListBox != null && myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    e.CanExecute = true;
                }
                else e.CanExecute = false;
            }
        }

        public void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PasteClipBoard();
        }

        public void Paste_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // Paste needs a connected App and clipboard data in the Serializable format. The
            // payload's content is checked only when pasting.
            if (myApp == null || myApp.SEMode.Connect == false)
            {
                e.CanExecute = false;
            }
            else
                e.CanExecute = Clipboard.ContainsData(DataFormats.Serializable);
        }

        /// <summary>
        /// Cut is a copy followed by a delete. If the group is not authorised, the delete returns
        /// early and only the copy takes effect.
        /// </summary>
        public void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CopyCurrentSelection1();
            DeleteCurrentSelection1();
        }

        /// <summary>
        /// Compares by reference. An item that is not found also yields 0, which cannot be told
        /// apart from the first position. Callers using the result to mark or test positions treat
        /// such an item as index 0.
        /// </summary>
        public int retournePlaceListBoxItem(List<SEItem> seil, SEItem sei)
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
        /// Marks the selected positions in an array the size of SG.seil, then removes them from the
        /// end backward so the remaining indices stay valid. Afterwards one nearby item is flagged
        /// so that updateScheduleGroup can select it and open its properties.
        /// </summary>
        public void DeleteCurrentSelection1()
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }


            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    int i;
                    int count = SG.seil.Count;
                    int[] selected = new int[count];
                    for (i = 0; i < count; i++)
                    {
                        selected[i] = 0;
                    }
                    for (i = 0; i < myListBox.SelectedItems.Count; i++)
                    {
                        SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                        selected[retournePlaceListBoxItem(SG.seil, itemSE)] = 1;
                    }

                    // On remet tout d'à zero dans le scheduler
                    if (myApp.W1.MyScheduler != null)
                    {
                        myApp.W1.MyScheduler.SelectionService.ClearSelection();
                        myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                    }


                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                    // place ends as the lowest removed index. Example: removing B and C from
                    // [A,B,C,D] gives [A,D] with place 1, so D is flagged.
                    int place = -1;
                    i = (count - 1);
                    for (; i >= 0; i--)
                    {
                        if (selected[i] != 0)
                        {
                            place = i;

                            SG.seil.RemoveAt(i);

                        }
                    }
                    if (place != -1)
                    {
                        if (place < SG.seil.Count)
                        {
                            SG.seil[place].selected = true;
                        }
                        else
                        {
                            // When the removed items were at the end, the new last item is flagged
                            // instead. Example: removing C and D from [A,B,C,D] flags B. If the
                            // list is now empty, nothing is flagged.
                            if (SG.seil.Count > 0)
                            {
                                SG.seil[SG.seil.Count - 1].selected = true;
                            }
                        }
                    }

                    updateScheduleGroup(true);

                }
            }
        }


        /// <summary>
        /// Gathers the selected items in list order, not selection order, by going through a
        /// position array. They are serialized as a myCopyClass of type 1 into the clipboard's
        /// Serializable format. With nothing selected, the clipboard is left untouched.
        /// </summary>
        public void CopyCurrentSelection1()
        {
            myCopyClass copyClass = new myCopyClass();


            MultiTemplateListBox myListBox = getListBox();


            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        // On remet tout d'à zero dans le scheduler
                        if (myApp.W1.MyScheduler != null)
                        {
                            myApp.W1.MyScheduler.SelectionService.ClearSelection();
                            myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                        }
                        int i;
                        int count = SG.seil.Count;
                        int[] selected = new int[count];
                        for (i = 0; i < count; i++)
                        {
                            selected[i] = 0;
                        }
                        for (i = 0; i < myListBox.SelectedItems.Count; i++)
                        {
                            SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                            selected[retournePlaceListBoxItem(SG.seil, itemSE)] = 1;
                        }
                        for (i = 0; i < count; i++)
                        {
                            if (selected[i] != 0)
                            {
                                copyClass.lsei.Add(SG.seil[i]);
                            }
                        }
                    }
                }
            }

            if (copyClass.lsei.Count > 0)
            {
                copyClass.type = 1; // SEItem

                // Serializing at copy time makes the clipboard a snapshot, so later edits to the
                // items do not change what gets pasted.
                String d = myApp.TELREVEX.SerializeObject(copyClass);
                Clipboard.Clear();
                Clipboard.SetData(DataFormats.Serializable, d);
            }
        }


        /// <summary>
        /// Deserializes the clipboard into myCopyClass. Type 1 carries SEItems and type 2 carries
        /// SElements; any other type pastes nothing. The scheduler selection is cleared before the
        /// type is checked, even when nothing ends up pasted.
        /// </summary>
        public void PasteClipBoard()
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }


            if (Clipboard.ContainsData(DataFormats.Serializable) == true)
            {
                String data = Clipboard.GetData(DataFormats.Serializable) as String;
                // A null string or one of length 0 or 1 is ignored.
                if (data != null && data.Length > 1)
                {
                    myCopyClass sc = new myCopyClass();
                    sc = (myCopyClass)myApp.TELREVEX.DeserializeObjectString(data, sc);

                    if (sc != null)
                    {
                        // On remet tout d'à zero dans le scheduler
                        if (myApp.W1.MyScheduler != null)
                        {
                            myApp.W1.MyScheduler.SelectionService.ClearSelection();

                            myApp.W1.MyScheduler.RemoveSelectionListBox(null, true);
                        }
                        switch (sc.type)
                        {
                            case 1:

                                if (sc.lsei != null && sc.lsei.Count > 0)
                                {
                                    pasteSEItemApresSEItem(sc.lsei);
                                }
                                break;
                            case 2:
                                if (sc.lse != null && sc.lse.Count > 0)
                                {
                                    pasteSElement(sc.lse);
                                }
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Pastes after the last entry of SelectedItems, which follows selection order and is not
        /// necessarily the lowest or highest position. With no selection the items are appended.
        /// </summary>
        public void pasteSEItemApresSEItem(List<SEItem> seilSource)
        {
            MultiTemplateListBox myListBox = getListBox();
            if (seilSource != null && SG != null && myListBox != null)
            {
                if (seilSource.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                    int Ins = 0;


                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        SEItem itemSE = myListBox.SelectedItems[myListBox.SelectedItems.Count - 1] as SEItem;
                        for (int j = 0; j < SG.seil.Count; j++)
                        {
                            if (itemSE == SG.seil[j])
                            {
                                // Ins is at least 1 once a selected item is found, so 0 in the
                                // insertion loop always means append.
                                Ins = j + 1;
                                break;
                            }
                        }
                    }

                    for (int i = 0; i < seilSource.Count; i++)
                    {
                        SEItem se = new SEItem();
                        // Each item goes through a serialize/deserialize round trip. Pasting the
                        // same clipboard twice therefore gives independent SEItem objects.
                        String cop = myApp.TELREVEX.SerializeObject(seilSource[i]);
                        se = (SEItem)myApp.TELREVEX.DeserializeObjectString(cop, se);

                        se.CompteurSEI = 0;
                        se.selected = true;
                        se.SEID = -SG.compteur;   // On donne un identifiant provisoire négatif

                        // metArgument runs on every pasted copy after its identity fields have
                        // been reset.
                        se.metArgument();

                        if (Ins > 0)
                            SG.seil.Insert(Ins++, se);
                        else
                            SG.seil.Add(se);
                    }

                    updateScheduleGroup(true);
                }
            }
        }

        /// <summary>
        /// Flattens the SEItems of every SElement into this group, in element order and then item
        /// order. They are placed after the last selected item, or appended, with the same reset
        /// and copy rules as pasteSEItemApresSEItem.
        /// </summary>
        public void pasteSElement(List<SElement> selSource)
        {
            MultiTemplateListBox myListBox = getListBox();
            if (selSource != null && SG != null && myListBox != null)
            {
                if (selSource.Count > 0)
                {
                    if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);
                    if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.SelectionService.ClearSelection();

                    int Ins = 0;


                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        SEItem itemSE = myListBox.SelectedItems[myListBox.SelectedItems.Count - 1] as SEItem;
                        for (int j = 0; j < SG.seil.Count; j++)
                        {
                            if (itemSE == SG.seil[j])
                            {
                                Ins = j + 1;
                                break;
                            }
                        }
                    }
                    for (int k = 0; k < selSource.Count; k++)
                    {
                        SElement se = selSource[k];
                        // Null elements and elements with no items are skipped.
                        if (se != null && se.seil.Count > 0)
                        {
                            for (int i = 0; i < se.seil.Count; i++)
                            {
                                SEItem se1 = new SEItem();
                                String cop = myApp.TELREVEX.SerializeObject(se.seil[i]);
                                se1 = (SEItem)myApp.TELREVEX.DeserializeObjectString(cop, se1);

                                se1.CompteurSEI = 0;
                                se1.selected = true;
                                se1.SEID = -SG.compteur;   // On donne un identifiant provisoire négatif

                                se1.metArgument();
                                if (Ins > 0)
                                    SG.seil.Insert(Ins++, se1);
                                else
                                    SG.seil.Add(se1);
                            }
                        }
                    }
                    updateScheduleGroup(true);
                }
            }
        }



        #endregion

        #region ScheduleGroupParameters ToolBar


        /// <summary>
        /// A group with compteur 0 or a null name has not been stored, so it goes through
        /// clickSaveAs instead. Otherwise the group is renumbered, pushed through the myApp update
        /// calls, and shown again.
        /// </summary>
        public void clickSave1(bool updateMedialooks)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            if (SG.compteur == 0 || SG.name == null)
            {
                // On appelle SaveAs        
                clickSaveAs();
            }
            else
            {
                ScheduleGroups from = SG;
                // SG stays null while the update calls run, and reassigning the group afterwards
                // forces bound UI to refresh.
                SG = null;

                // order is rewritten from the current list position. Example: three items get 0, 1
                // and 2, whatever their earlier values were.
                for (int i = 0, ordr = 0; i < from._seil.Count; i++)
                {
                    SEItem ss = from._seil[i];
                    ss.order = ordr++;
                }

                myApp.updateGroup(from);

                myApp.updateModifsGroup(from, 0);

                myApp.updateModifsScheduleGroups(from);

                if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.updateGroupDansSE(from);

                SG = from;

                // SG is then re-read from myApp.sgl by the current ID, so the panel shows whatever
                // object that list holds after the updates.
                SG = myApp.sgl[myApp.scheduleGroupParametersID];

                // The undo history is reset only if one existed, so undo cannot cross a save.
                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo = new ScheduleGroupsUndo(myApp.TELREVEX, SG);

            }

            // putMedialooks runs here on both the save and the save-as paths.
            if (updateMedialooks) putMedialooks(); // On fait repasser le plugin
        }

        /// <summary>
        /// Creates a new group through myScheduleGroupsControl; a returned ID of 0 means no group
        /// and nothing else happens. The items are copied into the new group, and the panel
        /// switches to it. The group that was being edited is left as it is.
        /// </summary>
        public void clickSaveAs()
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }


            // On appelle add
            int sg = myApp.W1.myScheduleGroupsControl.ScheduleGroups_AddNewGroup_Executed(1);
            if (sg != 0)
            {
                ScheduleGroups sg1 = myApp.sgl[sg];

                int ordr = 0;
                for (int i = 0; i < SG._seil.Count; i++)
                {
                    // Each copy gets CompteurSEI 0, the negated new group ID in SEID, and a fresh
                    // order from 0 upward.
                    SEItem se = SG._seil[i].copieSEItem();
                    se.CompteurSEI = 0;
                    se.SEID = -sg;
                    se.order = ordr++;
                    sg1._seil.Add(se);
                }

                // Switching scheduleGroupParametersID makes later loads and saves address the new
                // group.
                myApp.scheduleGroupParametersID = sg;
                SG = null;
                SG = myApp.sgl[sg];

                myApp.updateGroup(SG);


                myApp.updateModifsGroup(SG, 0);


                myApp.updateModifsScheduleGroups(SG);
                myApp.W1.myScheduleGroupsControl.myselectItem(SG);

                if (myApp.SGroupsUndo != null) myApp.SGroupsUndo = new ScheduleGroupsUndo(myApp.TELREVEX, SG);

            }

        }

        /// <summary>
        /// Previews the group starting at the first entry of SelectedItems, or at 0 with no
        /// selection. Items are renumbered and updateGroup runs before the preview, as they are
        /// when saving.
        /// </summary>
        public void clickView()
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            if (SG == null || SG._seil == null || SG._seil.Count == 0) return;

            int sei_number = 0;
            MultiTemplateListBox myListBox = getListBox();
            if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
            {
                SEItem s = myListBox.SelectedItems[0] as SEItem;

                sei_number = retournePlaceListBoxItem(SG.seil, s);
            }


            ScheduleGroups sg = SG;
            int ordr = 0;
            for (int i = 0; i < sg._seil.Count; i++)
            {
                SEItem ss = sg._seil[i];
                ss.order = ordr++;
            }
            myApp.updateGroup(sg);

            if (myApp.W1 != null)
                myApp.W1.previewGroup(sg, sei_number);
        }

        public void clickUndo()
        {
            if (myApp.SGroupsUndo != null)
            {
                // The undo object is given the current SG and returns the group to display. A null
                // result keeps SG as it is.
                ScheduleGroups sg = myApp.SGroupsUndo.clickUndo(SG);
                if (sg != null)
                {
                    SG = sg;
                }
            }
        }


        public void clickRedo()
        {
            if (myApp.SGroupsUndo != null)
            {
                // Redo takes no argument. A null result likewise leaves SG unchanged.
                ScheduleGroups sg = myApp.SGroupsUndo.clickRedo();
                if (sg != null)
                {
                    SG = sg;
                }
            }
        }

        #endregion

        #region ScheduleGroupParameters Shortcuts

        /// <summary>
        /// Moves every selected item to the front while keeping their relative order. Removing them
        /// from the end gives addsei in reverse order, and inserting each at index 0 reverses it
        /// back. Example: [A,B,C,D] with B and D selected gives addsei [D,B], then [B,D,A,C].
        /// </summary>
        public void SEI_BringToTop_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);


                        int i;
                        int count = SG.seil.Count;
                        int[] selected = new int[count];
                        for (i = 0; i < count; i++)
                        {
                            selected[i] = 0;
                        }
                        for (i = 0; i < myListBox.SelectedItems.Count; i++)
                        {
                            SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                            selected[retournePlaceListBoxItem(SG.seil, itemSE)] = 1;
                        }
                        RemoveSelectionListBox();
                        List<SEItem> addsei = new List<SEItem>();
                        i = count - 1;
                        for (; i >= 0; i--)
                        {
                            if (selected[i] != 0)
                            {
                                addsei.Add(SG.seil[i]);
                                SG.seil.RemoveAt(i);
                            }
                        }

                        for (i = 0; i < addsei.Count; i++)
                        {
                            addsei[i].selected = true;
                            SG.seil.Insert(0, addsei[i]);

                        }

                        updateScheduleGroup(true);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the first selected item. A typeSEI 2 item is treated as a group: its MediaItemID
        /// is passed as the group ID to open. Any other item with a non-zero MediaItemID opens its
        /// media item. All exceptions are swallowed, including the one raised when the first
        /// selected entry is not an SEItem.
        /// </summary>
        public void SEI_Edit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {

                MultiTemplateListBox myListBox = getListBox();

                if (SG != null && myListBox != null)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                        {
                            SEItem se = myListBox.SelectedItems[0] as SEItem;

                            if (se.typeSEI == 2)
                            {
                                // Aller dans le pl en question....
                                myApp.openScheduleGroupParameters(se.MediaItemID, true);
                                myApp.showScheduleGroupWindow();
                            }
                            else
                            {
                                if (se.MediaItemID != 0)
                                {
                                    MediaItems mi = myApp.mil[se.MediaItemID];
                                    myApp.handleDoubleClick(mi, 0);
                                }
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
        /// Moves every selected item to the end while keeping their relative order. Example:
        /// [A,B,C,D] with A and C selected gives addsei [C,A], and appending from its end yields
        /// [B,D,A,C].
        /// </summary>
        public void SEI_BringToBottom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                        int i;
                        int count = SG.seil.Count;
                        int[] selected = new int[count];
                        for (i = 0; i < count; i++)
                        {
                            selected[i] = 0;
                        }
                        for (i = 0; i < myListBox.SelectedItems.Count; i++)
                        {
                            SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                            selected[retournePlaceListBoxItem(SG.seil, itemSE)] = 1;
                        }
                        // Unlike the other shortcuts, this one also pushes a snapshot of
                        // myApp.TELREVEX.telrevex.sl onto myApp.SUndo, in addition to the group
                        // undo.
                        if (myApp.SUndo != null) myApp.SUndo.addUndo(myApp.TELREVEX.telrevex.sl, 0, null);
                        RemoveSelectionListBox();
                        List<SEItem> addsei = new List<SEItem>();
                        i = count - 1;
                        for (; i >= 0; i--)
                        {
                            if (selected[i] != 0)
                            {
                                addsei.Add(SG.seil[i]);
                                SG.seil.RemoveAt(i);
                            }
                        }
                        for (i = addsei.Count - 1; i >= 0; i--)
                        {
                            addsei[i].selected = true;
                            SG.seil.Add(addsei[i]);
                        }

                        updateScheduleGroup(true);
                    }
                }
            }
        }


        /// <summary>
        /// Moves each selected item up by one. It refuses with message 189 when any selected item
        /// is at index 0, or is not found, since that also reads as 0. Items are handled in
        /// ascending order, so adjacent selections move as a block. Example: [A,B,C,D] with B and C
        /// selected gives [B,C,A,D].
        /// </summary>
        public void SEI_BringUp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);

                        int i;
                        int count = SG.seil.Count;
                        int[] selected = new int[count];
                        for (i = 0; i < count; i++)
                        {
                            selected[i] = 0;
                        }
                        for (i = 0; i < myListBox.SelectedItems.Count; i++)
                        {
                            SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                            int place = retournePlaceListBoxItem(SG.seil, itemSE);
                            // The refusal happens before any item is moved, so the list is
                            // unchanged when the message appears.
                            if (place == 0)
                            {
                                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(189));
                                return;
                            }
                            selected[place] = 1;
                        }
                        RemoveSelectionListBox();
                        for (i = 1; i < count; i++)
                        {
                            if (selected[i] != 0)
                            {
                                SEItem seiold = SG.seil[i];

                                seiold.selected = true;
                                SG.seil.RemoveAt(i);
                                SG.seil.Insert(i - 1, seiold);
                            }
                        }

                        updateScheduleGroup(true);
                    }
                }
            }
        }


        /// <summary>
        /// Saves, then runs putMedialooks.
        /// </summary>
        public void WindowScheduleGroup1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            clickSave1(true);
        }

        public void WindowScheduleGroup2_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            clickSaveAs();
        }


        public void WindowScheduleGroup3_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            clickView();
        }

        public void WindowScheduleGroup4_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            clickUndo();
        }

        public void WindowScheduleGroup5_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            clickRedo();
        }

        /// <summary>
        /// Moves each selected item down by one, refusing with message 190 when any selected item
        /// is last. Items are handled from the end backward so adjacent selections move as a block.
        /// Example: [A,B,C,D] with B and C selected gives [A,D,B,C].
        /// </summary>
        public void SEI_BringDown_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.autoriseScheduleGroups(1, SG) == false) { return; }

            MultiTemplateListBox myListBox = getListBox();

            if (SG != null && myListBox != null)
            {
                if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                {
                    if (myListBox.SelectedItems != null && myListBox.SelectedItems.Count > 0)
                    {
                        if (myApp.SGroupsUndo != null) myApp.SGroupsUndo.addUndo(SG);


                        int i;
                        int count = SG.seil.Count;
                        int[] selected = new int[count];
                        for (i = 0; i < count; i++)
                        {
                            selected[i] = 0;
                        }
                        for (i = 0; i < myListBox.SelectedItems.Count; i++)
                        {
                            SEItem itemSE = myListBox.SelectedItems[i] as SEItem;
                            int place = retournePlaceListBoxItem(SG.seil, itemSE);
                            if (place == count - 1)
                            {
                                myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(190));
                                return;
                            }
                            selected[place] = 1;
                        }
                        RemoveSelectionListBox();
                        i = count - 1;
                        for (; i >= 0; i--)
                        {
                            if (selected[i] != 0)
                            {
                                SEItem seiold = SG.seil[i];

                                seiold.selected = true;
                                SG.seil.RemoveAt(i);
                                SG.seil.Insert(i + 1, seiold);
                            }
                        }

                        updateScheduleGroup(true);
                    }
                }
            }
        }

        #endregion



        /// <summary>
        /// Refreshes the group when any typeSEI 0 entry has an ID equal to the changed media item's
        /// compteur. updateGroup runs once per matching entry, so two matches refresh twice.
        /// </summary>
        public void updateMediaItem(MediaItems mi)
        {
            if (SG._seil != null && SG._seil.Count > 0)
            {
                for (int i = 0; i < SG._seil.Count; i++)
                {
                    if ((SG._seil[i]).typeSEI == 0 && (SG._seil[i]).ID == mi.compteur)
                    {
                        myApp.updateGroup(SG);
                    }
                }
            }
        }



        /// <summary>
        /// Sends the current items to myApp.W1 again on demand, through the same path used when a
        /// group is loaded or saved.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            putMedialooks();
        }

        /// <summary>
        /// Switches back to ribbon menu 0, matching the showMenu(1) call in Page_Loaded.
        /// </summary>
        private void myscheduleGroupParameters_Unloaded(object sender, RoutedEventArgs e)
        {
            myApp.showMenu(0);
        }
    }
}
