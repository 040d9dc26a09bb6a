/*
 * Shows the schedule levels (dirType 1) and groups (dirType 0) held in myApp.sgl as a WPF tree,
 * and edits them through five routed commands. Each command works on myApp.selectedScheduleGroups.
 * It calls an App method to change the data, then patches the view-model tree with addNode,
 * addElement, deleteNode or deleteElement instead of rebuilding it, and keeps each entry's _tvivm
 * pointing at its tree node. initControl must run before selection or insertion, because it builds
 * viewModel and the root list. The mouse handlers find the clicked TreeViewItem and store it in
 * myTreeView1.Tag, which TreeView_SelectedItemChanged reads to show the group unless
 * neDoitPasFaire suppresses it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using QuaviZo.sources;
using System.Windows.Media;


namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour ScheduleGroupsControl.xaml
    /// </summary>
    public partial class ScheduleGroupsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The running App, taken from Application.Current. Every data read and write in this
        /// control goes through it: the sgl table, the current selection, messages and logging.
        /// </summary>
        public App myApp;
        /// <summary>
        /// Static commands shared by every instance. Each instance binds them to its own handlers
        /// in the constructor, and every binding uses ScheduleGroups_Enabled as its CanExecute.
        /// </summary>
        public static RoutedCommand ScheduleGroups_RenameLevel = new RoutedCommand();
        public static RoutedCommand ScheduleGroups_DeleteLevel = new RoutedCommand();
        public static RoutedCommand ScheduleGroups_AddSubLevel = new RoutedCommand();
        public static RoutedCommand ScheduleGroups_DeleteGroups = new RoutedCommand();
        public static RoutedCommand ScheduleGroups_AddNewGroup = new RoutedCommand();
        /// <summary>
        /// Set only by the right-click handler. Rename writes the new name straight into the first
        /// TextBlock of this item, so it holds the last right-clicked item rather than the current
        /// selection.
        /// </summary>
        private TreeViewItem treeviewItemSel = null;
        /// <summary>
        /// Null until initControl runs. myselectItem reads viewModel.myDirs[0] before its try
        /// block, so initControl has to come first.
        /// </summary>
        HeadDirViewModelScheduleGroups viewModel = null;

        //Added for autemated animation
        private double treeViewHorizScrollPos = 0;
        /// <summary>
        /// Raised by TreeViewItem_RequestBringIntoView and consumed by the next ScrollChanged, so
        /// only one scroll event per request restores the stored horizontal offset.
        /// </summary>
        private bool treeViewResetHorizScroll = false;
        /// <summary>
        /// Found lazily on the first bring-into-view request, because the template's visual
        /// children exist only after the tree has been displayed.
        /// </summary>
        private ScrollViewer treeViewScrollViewer = null;
        /// <summary>
        /// Set by myselectItem just before it selects an item, so that TreeView_SelectedItemChanged
        /// skips its montreGroup call for that one change. The handler clears the flag on every
        /// call.
        /// </summary>
        public bool neDoitPasFaire = false;

        /// <summary>
        /// myApp is read before InitializeComponent so it is already set if anything raised during
        /// component setup uses it.
        /// </summary>
        public ScheduleGroupsControl()
        {
            myApp = Application.Current as App;
            InitializeComponent();
            ///
            /// rename
            /// delete
            /// add sub level
            /// delete all 
            /// add new group
            ///
            CommandBindings.Add(new CommandBinding(ScheduleGroups_RenameLevel, ScheduleGroups_RenameLevel_Executed, ScheduleGroups_Enabled));
            CommandBindings.Add(new CommandBinding(ScheduleGroups_DeleteLevel, ScheduleGroups_DeleteLevel_Executed, ScheduleGroups_Enabled));
            CommandBindings.Add(new CommandBinding(ScheduleGroups_AddSubLevel, ScheduleGroups_AddSubLevel_Executed, ScheduleGroups_Enabled));
            CommandBindings.Add(new CommandBinding(ScheduleGroups_DeleteGroups, ScheduleGroups_DeleteGroups_Executed, ScheduleGroups_Enabled));
            CommandBindings.Add(new CommandBinding(ScheduleGroups_AddNewGroup, ScheduleGroups_AddNewGroup_Executed, ScheduleGroups_Enabled));
        }

        /// <summary>
        /// Removes a level node from its parent's Children. source can be a TreeViewItem, whose
        /// Header is used, or the level view model itself. A node whose Parent is not a
        /// myDirViewModelScheduleGroups, such as a root, is left in place. Errors are logged
        /// through TVT.AjouteDebug instead of being thrown.
        /// </summary>
        public void deleteNode(object source)
        {
            try
            {
                myDirViewModelScheduleGroups mn = null;
                myDirViewModelScheduleGroups c = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem ti = source as TreeViewItem;
                    if (ti != null)
                        c = ti.Header as myDirViewModelScheduleGroups;
                }
                else
                {
                    c = source as myDirViewModelScheduleGroups;
                }
                if (c != null)
                {
                    // The tree is patched by removing the node from the parent's collection; the
                    // sgl data is not touched here, so the caller must already have deleted the
                    // entry on the App side.
                    mn = c.Parent as myDirViewModelScheduleGroups;
                    if (mn != null) mn.Children.Remove(c);
                }
            }
            catch (Exception e) { myApp.TVT.AjouteDebug("deleteNode error:" + e.Message); }
        }


        /// <summary>
        /// Same removal as deleteNode, but the node is read as the base
        /// TreeViewItemViewModelScheduleGroups. It therefore works for group nodes as well as
        /// levels; only the parent must be a level.
        /// </summary>
        public void deleteElement(object source)
        {
            try
            {
                TreeViewItemViewModelScheduleGroups tvi = null;
                myDirViewModelScheduleGroups mn = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem ti = source as TreeViewItem;
                    if (ti != null)
                        tvi = ti.Header as TreeViewItemViewModelScheduleGroups;
                }
                else
                    tvi = source as TreeViewItemViewModelScheduleGroups;
                if (tvi != null)
                {
                    mn = tvi.Parent as myDirViewModelScheduleGroups;
                    if (mn != null) mn.Children.Remove(tvi);
                }
            }
            catch (Exception e) { myApp.TVT.AjouteDebug("deleteElement error:" + e.Message); }
        }



        /// <summary>
        /// Adds the tree node for an entry that already exists in sgl. The parent node is found
        /// through sgl[mi.level]._tvivm, and dirType picks addNode for levels (1) or addElement for
        /// anything else. A missing parent entry, a failed cast or any other exception is
        /// swallowed, leaving the tree unchanged.
        /// </summary>
        public void createNode(ScheduleGroups mi)
        {
            if (mi == null) return;
            try
            {
                TreeViewItemViewModelScheduleGroups tv = (TreeViewItemViewModelScheduleGroups)myApp.sgl[mi.level]._tvivm;
                if (tv == null) return;
                if (mi.dirType == 1) addNode(tv, mi.compteur);
                else addElement(tv, mi.compteur);
            }
            catch { }
        }

        /// <summary>
        /// Adds a level under the given level, placed in name order before the groups
        /// </summary>
        /// <param name="source"></param>
        /// <param name="newID"></param>
        public void addNode(object source, int newID)
        {
            try
            {
                // source may be a TreeViewItem (its Header is used) or a level view model.
                // Anything else leaves dir null and nothing happens.
                myDirViewModelScheduleGroups dir = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem ti = source as TreeViewItem;
                    if (ti != null)
                        dir = ti.Header as myDirViewModelScheduleGroups;
                }
                else
                {
                    if (source is myDirViewModelScheduleGroups)
                        dir = source as myDirViewModelScheduleGroups;
                }
                if (dir != null)
                {
                    myDirViewModelScheduleGroups tki = null;
                    bool inserted;
                    // When the level has exactly one child and that child's ID is 0, the method
                    // returns without inserting anything and without setting sgl[newID]._tvivm.
                    if (dir.Children != null && dir.Children.Count > 0)
                    {
                        if (dir.Children.Count == 1)
                        {
                            TreeViewItemViewModelScheduleGroups localdir = dir.Children[0];
                            if (localdir.ID == 0)
                            {
                                return;
                            }
                        }
                    }

                    // The new level node is created with dir as its parent before its position is
                    // chosen, so it knows its parent whether it is inserted or appended.
                    tki = new myDirViewModelScheduleGroups(newID, dir, true);
                    inserted = false;
                    if (dir.Children.Count > 0)
                    {
                        // Levels stay sorted by name (case-insensitive, from sgl) and always ahead
                        // of groups. The node goes before the first level whose name sorts after
                        // it, or before the first group. Example: children [Alpha(level),
                        // Delta(level), g1(group)]. "Beta" stops at Delta and goes to index 1;
                        // "Zeta" passes both levels and goes to index 2, ahead of g1.
                        int n = 0;
                        string newName = myApp.sgl[newID]._name;
                        while (n < dir.Children.Count)
                        {
                            TreeViewItemViewModelScheduleGroups child = dir.Children[n];
                            if (child != null && child._dirType == 1)
                            {
                                string childName = myApp.sgl[child.ID]._name;
                                if (string.Compare(newName, childName, true) < 0)
                                {
                                    dir.Children.Insert(n, tki);
                                    inserted = true;
                                    break;
                                }
                            }
                            if (child._dirType == 0)
                            {
                                dir.Children.Insert(n, tki);
                                inserted = true;
                                break;
                            }
                            n++;
                        }
                    }
                    // Reached when every child is a level with a name that sorts before the new
                    // one, so the new level goes last.
                    if (!inserted)
                    {
                        dir.Children.Add(tki);
                    }
                    // Registering the node in sgl lets later commands (delete, add under it,
                    // createNode for children) find it from the ID alone.
                    myApp.sgl[newID]._tvivm = tki;
                }
            }
            catch (Exception e) { myApp.TVT.AjouteDebug("addNode error:" + e.Message); }
        }


        public void addElement(object source, int newID)
        {
            try
            {
                // Resolves the target level. If the source is a level, the group goes inside it;
                // if it is a group, the group goes into that group's parent, beside the source.
                myDirViewModelScheduleGroups dir = null;
                TreeViewItem ti = source as TreeViewItem;
                if (ti != null)
                {
                    TreeViewItemViewModelScheduleGroups tki = ti.Header as TreeViewItemViewModelScheduleGroups;
                    if (tki._dirType == 1)
                        dir = ti.Header as myDirViewModelScheduleGroups;
                    else
                        dir = tki.Parent as myDirViewModelScheduleGroups;
                }
                else
                {
                    TreeViewItemViewModelScheduleGroups tki = source as TreeViewItemViewModelScheduleGroups;
                    if (tki._dirType == 1)
                        dir = tki as myDirViewModelScheduleGroups;
                    else
                        dir = tki.Parent as myDirViewModelScheduleGroups;
                }
                if (dir != null)
                {
                    TreeViewItemViewModelScheduleGroups localtki = null;
                    bool inserted;
                    // Same guard as addNode: a level whose only child has ID 0 gets no new node,
                    // and _tvivm is left unset.
                    if (dir.Children != null && dir.Children.Count > 0)
                    {
                        if (dir.Children.Count == 1)
                        {
                            TreeViewItemViewModelScheduleGroups localdir = dir.Children[0];
                            if (localdir.ID == 0)
                            {
                                return;
                            }
                        }
                    }
                    localtki = new TreeViewItemViewModelScheduleGroups(dir, false, newID);
                    inserted = false;
                    // Only groups (dirType 0) are compared; levels are skipped, so groups stay
                    // after the levels and sorted by case-insensitive name. Example: [LevelA,
                    // grpB, grpD] with new "grpC": LevelA is skipped, grpB sorts before it, and it
                    // is inserted at index 2 before grpD. A name after every group is appended at
                    // the end.
                    if (dir.Children != null && dir.Children.Count > 0)
                    {
                        int n = 0;
                        string newName = myApp.sgl[newID]._name;
                        while (n < dir.Children.Count)
                        {
                            TreeViewItemViewModelScheduleGroups child = dir.Children[n];
                            if (child != null && child._dirType == 0)
                            {
                                string childName = myApp.sgl[child.ID]._name;
                                if (string.Compare(newName, childName, true) < 0)
                                {
                                    dir.Children.Insert(n, localtki);
                                    inserted = true;
                                    break;
                                }
                            }
                            n++;
                        }
                    }
                    if (!inserted) dir.Children.Add(localtki);
                    // As in addNode, the new node is recorded on its sgl entry so commands and
                    // deletes can reach it by ID.
                    myApp.sgl[newID]._tvivm = localtki;
                }
            }
            catch (Exception e) { myApp.TVT.AjouteDebug("addElement error:" + e.Message); }
        }




        /// <summary>
        /// Writes the resolved item's ID back to itself. Any effect comes only from the ID property
        /// setter. A source that passes the TreeViewItemViewModel test but is not a
        /// TreeViewItemViewModelScheduleGroups leaves tvi null, and nothing is written for it.
        /// </summary>
        public void changeNode(object source)
        {
            try
            {
                TreeViewItemViewModelScheduleGroups tvi = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem ti = source as TreeViewItem;
                    if (ti != null)
                        tvi = ti.Header as TreeViewItemViewModelScheduleGroups;
                }
                else
                {
                    if (source is TreeViewItemViewModel)
                        tvi = source as TreeViewItemViewModelScheduleGroups;
                    else
                    {
                        if (source is myDirViewModelScheduleGroups)
                        {
                            myDirViewModelScheduleGroups dvm = source as myDirViewModelScheduleGroups;
                            if (dvm != null)
                            {
                                int j = dvm.ID;
                                dvm.ID = j;
                            }
                        }
                    }
                }
                if (tvi != null)
                {
                    int j = tvi.ID;
                    tvi.ID = j;
                }
            }
            catch (Exception e) { myApp.TVT.AjouteDebug("changeNode error:" + e.Message); }
        }



        /// <summary>
        /// Expands the path to mi and selects its node. getFullScheduleGroupsListID fills
        /// FullListID with ancestor IDs. The list is consumed from its last entry to its first, and
        /// each ID is looked up among the current node's children, starting at root myDirs[0]. A
        /// matched child is expanded and becomes the current node. An ID that is not found leaves
        /// the current node unchanged, so the next ID is searched at the same depth.
        /// </summary>
        public void myselectItem(ScheduleGroups mi)
        {
            int i, j;
            TreeViewItemViewModelScheduleGroups tvi = viewModel.myDirs[0];
            List<int> FullListID = new List<int>();
            try
            {
                myApp.getFullScheduleGroupsListID(mi.compteur, ref FullListID);
                int t = FullListID.Count;
                if (t != 0) for (j = t - 1; j >= 0; j--)
                    {
                        for (i = 0; i < tvi.Children.Count; i++)
                        {
                            if (tvi.Children[i].ID == FullListID[j])
                            {
                                tvi = tvi.Children[i];
                                tvi.IsExpanded = true;
                                break;
                            }
                        }
                    }
                // mi itself must then be a direct child of the node the walk ended on; otherwise
                // nothing is selected and selectedScheduleGroups keeps its old value.
                for (i = 0; i < tvi.Children.Count; i++)
                {
                    if (tvi.Children[i].ID == mi.compteur)
                    {
                        tvi = tvi.Children[i];
                        // Setting the flag stops TreeView_SelectedItemChanged from calling
                        // montreGroup for this programmatic selection. Clearing IsSelected before
                        // setting it makes the value change even when the item was already
                        // selected.
                        neDoitPasFaire = true;
                        tvi.IsSelected = false;
                        tvi.IsSelected = true;
                        myApp.selectedScheduleGroups = mi.compteur;
                        break;
                    }
                }
            }
            catch (Exception w) { myApp.TVTMessageBox("myselectItem:" + w.Message.ToString()); }
        }





        /// <summary>
        /// Automateted animation
        /// Bring the selected item into view when is is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops it from bubbling to the ancestor items' handlers, so
            // only the newly selected item is brought into view.
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
                e.Handled = true;
            }
        }

        /// <summary>
        /// RequestBringIntoViewEvent-Handler: 
        /// This event is raised by the BringIntoView call
        /// Store the current horiz. scroll pos and ignore the request            		
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // The ScrollViewer is looked up once: first child of myTreeView1, then that child's
            // first child, then one level deeper if needed. The ScrollChanged handler is attached
            // only at that first successful lookup, so it is never added twice.
            if (treeViewScrollViewer == null)
            {
                // get the scrollviewer - works only after the treeview has been displayed
                DependencyObject treeViewBorder = VisualTreeHelper.GetChild(this.myTreeView1, 0);
                if (treeViewBorder != null)
                {
                    DependencyObject scrollView = VisualTreeHelper.GetChild(treeViewBorder, 0);
                    treeViewScrollViewer = scrollView as ScrollViewer;
                    if (treeViewScrollViewer == null)
                    {
                        treeViewScrollViewer = VisualTreeHelper.GetChild(scrollView, 0) as ScrollViewer;
                    }
                }
                if (treeViewScrollViewer != null) treeViewScrollViewer.ScrollChanged += new ScrollChangedEventHandler(TreeViewScrollViewerScrollChanged);
            }
            // The request is not marked handled, so WPF still scrolls the item into view. The flag
            // and stored offset let the following ScrollChanged put the horizontal position back,
            // keeping only the vertical movement.
            treeViewResetHorizScroll = true;
            if (treeViewScrollViewer != null) treeViewHorizScrollPos = treeViewScrollViewer.HorizontalOffset;
        }

        /// <summary>
        /// Horiz. scroll after selection of the item has changed:
        /// set to the value of the previouly stored horiz. scroll pos.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollToHorizontalOffset raises another ScrollChanged, but by then the flag is
            // false. This stops the restore from repeating and leaves later user scrolls alone.
            if (treeViewResetHorizScroll && treeViewScrollViewer != null) treeViewScrollViewer.ScrollToHorizontalOffset(treeViewHorizScrollPos);
            treeViewResetHorizScroll = false;
        }




        private void myTreeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Only a TextBlock or Image carrying a non-null Tag counts as a hit on an item's
            // header. Clicks on empty space or expander parts are ignored.
            int found = 0;
            DependencyObject obj = myTreeView1.InputHitTest(e.GetPosition(myTreeView1)) as DependencyObject;
            if (obj is System.Windows.Controls.TextBlock)
            {
                System.Windows.Controls.TextBlock tb = obj as System.Windows.Controls.TextBlock;
                if (tb.Tag != null)
                {
                    found = 1;
                }
            }
            if (obj is System.Windows.Controls.Image)
            {
                System.Windows.Controls.Image im = obj as System.Windows.Controls.Image;
                if (im.Tag != null)
                {
                    found = 1;
                }
            }

            // Climbs exactly four parents (StackPanel, ContentPresenter, Border, Grid) to reach
            // the TreeViewItem. Any other visual layout is ignored. The item is selected and
            // remembered both in myTreeView1.Tag and treeviewItemSel, so the context-menu commands
            // and rename work on it.
            if (found == 1)
            {
                UIElement o = VisualTreeHelper.GetParent(obj) as UIElement;
                if (o is StackPanel)
                {
                    UIElement o1 = VisualTreeHelper.GetParent(o) as UIElement;
                    if (o1 is ContentPresenter)
                    {
                        UIElement o2 = VisualTreeHelper.GetParent(o1) as UIElement;
                        if (o2 is Border)
                        {
                            UIElement o3 = VisualTreeHelper.GetParent(o2) as UIElement;
                            if (o3 is Grid)
                            {
                                UIElement tvit = VisualTreeHelper.GetParent(o3) as UIElement;
                                TreeViewItem tvi = tvit as TreeViewItem;
                                myTreeView1.Tag = tvi;
                                tvi.IsSelected = true;
                                treeviewItemSel = tvi;
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// The Execute event for the RenameLevel command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleGroups_RenameLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only for a non-zero selection that is a level and only when
            // autoriseScheduleGroups allows it. AskOneString reports confirmation with com == 1
            // and returns the text in res. Any exception from the dialog or rename is swallowed.
            if (myApp.selectedScheduleGroups != 0 && myApp.sgl[myApp.selectedScheduleGroups].dirType == 1)
            {
                if (!myApp.autoriseScheduleGroups(0, myApp.sgl[myApp.selectedScheduleGroups])) return;
                try
                {
                    AskOneString aos = new AskOneString(myApp.TVT.getMessage(120), myApp.TVT.getMessage(121), myApp.sgl[myApp.selectedScheduleGroups].name);
                    aos.Owner = Application.Current.MainWindow;
                    aos.ShowDialog();
                    if (aos.com == 1)
                    {
                        // An unchanged name does nothing. Otherwise the App-side rename runs
                        // first, then the local sgl name, then the visible TextBlock, so the tree
                        // shows the new name without being rebuilt.
                        if (myApp.sgl[myApp.selectedScheduleGroups].name != aos.res)
                        {
                            myApp.ScheduleGroupsRename(myApp.selectedScheduleGroups, aos.res);
                            myApp.sgl[myApp.selectedScheduleGroups].name = aos.res;
                            if (treeviewItemSel != null)
                            {
                                TextBlock tb = GetDescendantByType(treeviewItemSel, typeof(TextBlock)) as TextBlock;
                                tb.Text = aos.res;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The Execute event for the DeleteLevel command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleGroups_DeleteLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Deletes the selected level after the permission check and a Yes from the
            // confirmation box. The message shows message 113, the name and " ?".
            if (myApp.selectedScheduleGroups != 0 && myApp.sgl[myApp.selectedScheduleGroups].dirType == 1)
            {
                if (!myApp.autoriseScheduleGroups(0, myApp.sgl[myApp.selectedScheduleGroups])) return;
                MessageBoxResult cr = myApp.TVTMessageBox(myApp.TVT.getMessage(113) + myApp.sgl[myApp.selectedScheduleGroups].name + " ?", myApp.TVT.getMessage(17), 0);
                if (cr == MessageBoxResult.Yes)
                {
                    // The tree node is read from sgl before ScheduleGroupsDelete, so it is still
                    // at hand if that call removes or changes the entry.
                    object tri = myApp.sgl[myApp.selectedScheduleGroups]._tvivm;
                    myApp.ScheduleGroupsDelete(myApp.selectedScheduleGroups, false, false);
                    deleteNode(tri);
                }
            }
        }


        /// <summary>
        /// The Execute event for the AddSubLevel command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleGroups_AddSubLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Keeps asking for a name until valideNomDirectory accepts it. An invalid name shows
            // message 835 and asks again; cancel or an empty answer leaves without any change.
            if (myApp.selectedScheduleGroups != 0 && myApp.sgl[myApp.selectedScheduleGroups].dirType == 1)
            {
                if (!myApp.autoriseScheduleGroups(0, myApp.sgl[myApp.selectedScheduleGroups])) return;
                try
                {
                    AskOneString aos;
                    bool rac;
                    while (true)
                    {
                        aos = new AskOneString(myApp.TVT.getMessage(114), myApp.TVT.getMessage(115), myApp.TVT.getMessage(116));
                        aos.Owner = Application.Current.MainWindow;
                        aos.ShowDialog();
                        if (aos.com == 1)
                        {
                            if (aos.res != null && aos.res != "")
                            {
                                rac = myApp.valideNomDirectory(aos.res, true);
                                if (rac) break;
                                myApp.TVTMessageBox(myApp.TVT.getMessage(835));
                            }
                            else return;
                        }
                        else return;
                    }
                    // Creates the level on the App side with dirType 1 under the selected level.
                    // The returned ID is then given to addNode, which reads sgl[id]._name, so the
                    // entry must already exist in sgl when this returns.
                    int id = myApp.ScheduleGroupsAddSubLevel(myApp.selectedScheduleGroups, 1, aos.res, true);
                    addNode(myApp.sgl[myApp.selectedScheduleGroups]._tvivm, id);
                }
                catch { }
            }
        }


        /// <summary>
        /// The Execute event for the DeleteGroups command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleGroups_DeleteGroups_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameterless overload does the work, so code outside the command system can
            // delete the selected group too.
            ScheduleGroups_DeleteGroups_Executed();
        }
        /// <summary>
        /// The Execute event for the DeleteGroups command
        /// </summary>
        public void ScheduleGroups_DeleteGroups_Executed()
        {
            // Only a selected group (dirType 0) can be deleted here; levels go through
            // DeleteLevel.
            if (myApp.selectedScheduleGroups != 0 && myApp.sgl[myApp.selectedScheduleGroups].dirType == 0)
            {
                if (!myApp.autoriseScheduleGroups(0, myApp.sgl[myApp.selectedScheduleGroups])) return;
                MessageBoxResult cr = myApp.TVTMessageBox(myApp.TVT.getMessage(113) + myApp.sgl[myApp.selectedScheduleGroups].name + " ?", myApp.TVT.getMessage(17), 0);
                if (cr == MessageBoxResult.Yes)
                {
                    // The node is captured before deletion, as in DeleteLevel. The group
                    // parameters are then reset with ID 0, with doNotSelectGroupTab set first, and
                    // the tree node is removed last.
                    object tri = myApp.sgl[myApp.selectedScheduleGroups]._tvivm;
                    myApp.ScheduleGroupsDelete(myApp.selectedScheduleGroups, false, false);
                    myApp.doNotSelectGroupTab = true;
                    myApp.openScheduleGroupParameters(0, false);
                    deleteElement(tri);
                }
            }
        }



        private void ScheduleGroups_AddNewGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Mode 0 also shows and selects the new group after creating it.
            ScheduleGroups_AddNewGroup_Executed(0);
        }



        /// <summary>
        /// The Execute event for the AddNewGroup command
        /// </summary>
        public int ScheduleGroups_AddNewGroup_Executed(int mode)
        {
            // Returns the new group's ID, or 0 when permission is refused, nothing is selected,
            // the dialog is cancelled or empty, the App returns 0, or an exception is swallowed.
            if (!myApp.autoriseScheduleGroups(0, null)) return 0;
            if (myApp.selectedScheduleGroups != 0)
            {
                int idlevel = 0;
                // The App-side parent is the selected level itself, or the level that holds the
                // selected group. addElement gets the selected entry's own node and resolves a
                // group to its parent the same way, so both sides agree.
                if (myApp.sgl[myApp.selectedScheduleGroups].dirType == 1)
                {
                    idlevel = myApp.selectedScheduleGroups;
                }
                else
                {
                    idlevel = myApp.sgl[myApp.selectedScheduleGroups].level;
                }

                try
                {
                    AskOneString aos = new AskOneString(myApp.TVT.getMessage(117), myApp.TVT.getMessage(118), myApp.TVT.getMessage(119));
                    aos.Owner = Application.Current.MainWindow;
                    aos.ShowDialog();
                    if (aos.com == 1)
                    {
                        if (aos.res != null && aos.res != "")
                        {
                            int id = myApp.ScheduleGroupsAddSubLevel(idlevel, 0, aos.res, false);
                            if (id != 0)
                            {
                                addElement(myApp.sgl[myApp.selectedScheduleGroups]._tvivm, id);
                                // Only mode 0 finishes the property change, opens the group and
                                // selects it in the tree; any other mode just creates it and
                                // returns the ID.
                                if (mode == 0)
                                {
                                    myApp.finChangementPourMediaItem(0, 2, id, (int)App.propertyTypes.bypass);
                                    myApp.montreGroup(id, true);

                                    myselectItem(myApp.sgl[id]);
                                }
                                return id;
                            }
                        }
                    }
                }
                catch { }
            }
            return 0;
        }
        /// <summary>
        /// True all the time !
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScheduleGroups_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Rebuilds the tree from scratch. The selection starts at chercheScheduleGroupsID(0) and
        /// is replaced by the user's startingLevelGroups when that ID can be read from sgl. A
        /// lookup failure resets the user's setting to 0 instead of throwing.
        /// </summary>
        public void initControl()
        {
            List<int> FullListID = new List<int>();
            myApp.selectedScheduleGroups = myApp.chercheScheduleGroupsID(0);
            if (myApp.myTVTUser != null)
            if (myApp.myTVTUser.startingLevelGroups != 0)
            {
                try
                {
                    string nameEssai = myApp.sgl[myApp.myTVTUser.startingLevelGroups].name;
                    myApp.selectedScheduleGroups = myApp.myTVTUser.startingLevelGroups;
                }
                catch
                {
                    myApp.myTVTUser.startingLevelGroups = 0;
                }
            }
            try
            {
                // When the user has no usable starting level, in server mode and not master admin,
                // flag bit 15 of bufVX[11] shows message 2320 and sets mustDisconnect. The tree is
                // still built afterwards.
                if (myApp.myTVTUser != null && (myApp.myTVTUser.startingLevelGroups == 0 || !myApp.sgl.ContainsKey(myApp.myTVTUser.startingLevelGroups)))
                {
                    if (myApp.myTVTUser != null && myApp.TVT.modeServer != 0 && !myApp.masterAdmin)
                    {
                        bool group_restriction = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[11], 15);
                        if (group_restriction)
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(2320));
                            myApp.mustDisconnect = true;
                        }
                    }
                }
            }
            catch { }

            // Roots of the tree are the selected ID plus the non-zero rights entries at even
            // offsets 0, 2, 4, 6 and 8 from TVTUserConstraint that exist in sgl, so at most six
            // IDs. There is no duplicate check.
            if (myApp.selectedScheduleGroups != 0) FullListID.Add(myApp.selectedScheduleGroups);
            if (myApp.myTVTUser != null)
            {
                int ind = (int)globalstrings.RightType.TVTUserConstraint;
                for (int i = 0; i < 10; i += 2)
                {
                    if (myApp.myTVTUser.R.rights[ind + i] != 0)
                    {
                        int v = myApp.myTVTUser.R.rights[ind + i];
                        if (myApp.sgl.ContainsKey(v))
                        {

                            FullListID.Add(v);
                        }
                    }
                }
            }
            // Bindings and Tag are cleared before the new view model is attached, so no stale
            // TreeViewItem survives in Tag. UpdateLayout then generates the item containers at
            // once.
            myTreeView1.DataContext = null;
            myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;
            viewModel = new HeadDirViewModelScheduleGroups(FullListID);
            viewModel.myDirs[0].IsExpanded = true;
            myTreeView1.ItemsSource = viewModel.myDirs;
            myTreeView1.DataContext = viewModel;
            myTreeView1.UpdateLayout();
        }


        /// <summary>
        /// Detaches the tree from its data without touching sgl or the selection; initControl must
        /// run again to show anything.
        /// </summary>
        public void clearControl()
        {
            myTreeView1.DataContext = null;
            myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;

            myTreeView1.UpdateLayout();
        }

        //
        // To update the control after a change
        // It takes myTreeView1.Tag and extracts the first TextBlock son containing at least one Tag property
        // It was put in place for DragAndDrop
        //
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Reads the TreeViewItem stored in myTreeView1.Tag by TreeView_Selected or the mouse
            // handlers, not e.NewValue. The first TextBlock in it must carry the group ID as an
            // int Tag, which is passed to montreGroup.
            if (!neDoitPasFaire)
            {
                if (e.NewValue != null)
                {
                    TreeViewItem tvi1 = myTreeView1.Tag as TreeViewItem;
                    if (tvi1 != null)
                    {
                        TextBlock tb = GetDescendantByType(tvi1, typeof(TextBlock)) as TextBlock;
                        if (tb != null)
                        {
                            if (tb.Tag != null)
                            {
                                myApp.montreGroup((int)tb.Tag, true);
                            }
                        }
                    }
                }
            }
            neDoitPasFaire = false;
        }

        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            // OriginalSource of the bubbled Selected event is the TreeViewItem that became
            // selected. Storing it gives TreeView_SelectedItemChanged a container to search for
            // the header TextBlock.
            myTreeView1.Tag = e.OriginalSource;
        }

        //
        // tool that checks if it is a descendant of a certain type
        //
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            // Depth-first, pre-order search that returns the first visual whose runtime type
            // equals type exactly; subclasses do not match. ApplyTemplate is called first so a
            // control whose template has not been applied yet still has children to search.
            // Returns null when nothing matches.
            if (element == null)
                return null;
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }


        private void myTreeView1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a TextBlock with a non-null Tag starts this path. The same four-parent climb as
            // the right-click handler finds the TreeViewItem, which is selected and stored in Tag.
            DependencyObject obj = myTreeView1.InputHitTest(e.GetPosition(myTreeView1)) as DependencyObject;
            if (obj is System.Windows.Controls.TextBlock)
            {
                System.Windows.Controls.TextBlock tb = obj as System.Windows.Controls.TextBlock;
                if (tb.Tag != null)
                {
                    UIElement o = VisualTreeHelper.GetParent(obj) as UIElement;
                    if (o is StackPanel)
                    {
                        UIElement o1 = VisualTreeHelper.GetParent(o) as UIElement;
                        if (o1 is ContentPresenter)
                        {
                            UIElement o2 = VisualTreeHelper.GetParent(o1) as UIElement;
                            if (o2 is Border)
                            {
                                UIElement o3 = VisualTreeHelper.GetParent(o2) as UIElement;
                                if (o3 is Grid)
                                {
                                    UIElement tvit = VisualTreeHelper.GetParent(o3) as UIElement;
                                    TreeViewItem tvi = tvit as TreeViewItem;
                                    myTreeView1.Tag = tvi;
                                    tvi.IsSelected = true;
                                    try
                                    {
                                        // A double click opens the group only when
                                        // nePasAfficherLesProprietes is set, and clears that flag
                                        // as it does so.
                                        if (e.ClickCount >= 2)
                                        {
                                            if (myApp.nePasAfficherLesProprietes)
                                            {
                                                myApp.nePasAfficherLesProprietes = false;
                                                myApp.montreGroup((int)tb.Tag, true);
                                            }
                                        }

                                        // Every qualifying click then starts a drag carrying the
                                        // group ID, with the ID as a string for its name. Errors
                                        // are logged with the " 14a" suffix instead of being
                                        // thrown.
                                        myDragAndDropClass mdad = new myDragAndDropClass();
                                        mdad.type = 1;
                                        mdad.mf = new myFirstDragObject();
                                        mdad.mf.name = tb.Tag.ToString();
                                        mdad.mf.id = new List<int>();
                                        mdad.mf.id.Add((int)tb.Tag);
                                        mdad.mf.type = 2;
                                        string nomImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDrop.jpg";
                                        myApp.myDoDragDrop(myTreeView1, mdad, nomImage, nomImage);
                                    }
                                    catch (Exception w) { myApp.TVT.AjouteDebug(w.Message + " 14a"); }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
