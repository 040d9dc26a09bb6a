/*
 * Shows a WPF tree of application levels (dirType 1) and groups (dirType 0) stored in myApp.tvapl.
 * Routed commands let the user rename, add and delete these entries. Selecting an entry opens it
 * in the dashboard window. initControl builds the root view model from the user's starting level
 * and rights; the add and delete helpers then change that view-model tree in place after the App
 * methods have changed the stored data, inserting levels by name ahead of groups by name. Mouse
 * handlers and the TreeView Selected event put the active TreeViewItem in myTreeView1.Tag, and the
 * selection-changed handler reads the application ID from it. myNametvmpl is a separate helper
 * that orders myApp.tvmpl entries by name.
 */
using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for ApplicationsControl.xaml
    /// </summary>
    public partial class ApplicationsControl : UserControl
    {
        /// <summary>
        /// Item last picked with the right mouse button; the rename command updates the label shown
        /// in this item, and nothing here ever clears it.
        /// </summary>
        TreeViewItem treeviewItemSel = null;
        /// <summary>
        /// Running App instance, through which the stored application data (tvapl), the current
        /// selection, dialogs and the dashboard window are reached.
        /// </summary>
        public App myApp = null;

        /// <summary>
        /// Root view model built by initControl; myselectItem walks down from its first root, so a
        /// tree must have been built before that method is called.
        /// </summary>
        HeadDirViewModelApplications viewModel = null;
        /// <summary>
        /// Set by myselectItem just before it selects an item from code, so
        /// TreeView_SelectedItemChanged skips opening the dashboard; that handler sets it back to
        /// false on every call.
        /// </summary>
        public bool neDoitPasFaire = false;
        public ApplicationsControl()
        {
            myApp = System.Windows.Application.Current as App;

            // The command bindings added below all share Applications_Enabled, which always allows
            // execution, so permission and selection are checked inside each Executed handler
            // instead.
            this.InitializeComponent();

            // Definir les commandes
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(ApplicationsControl.Applications_RenameLevel, Applications_RenameLevel_Executed, Applications_Enabled));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(ApplicationsControl.Applications_DeleteLevel, Applications_DeleteLevel_Executed, Applications_Enabled));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(ApplicationsControl.Applications_AddSubLevel, Applications_AddSubLevel_Executed, Applications_Enabled));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(ApplicationsControl.Applications_DeleteGroups, Applications_DeleteGroups_Executed, Applications_Enabled));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(ApplicationsControl.Applications_AddNewGroup, Applications_AddNewGroup_Executed, Applications_Enabled));
        }
        // Declare the Custom routed commands.
        public static RoutedCommand Applications_RenameLevel = new RoutedCommand();
        public static RoutedCommand Applications_DeleteLevel = new RoutedCommand();
        public static RoutedCommand Applications_AddSubLevel = new RoutedCommand();
        public static RoutedCommand Applications_DeleteGroups = new RoutedCommand();
        public static RoutedCommand Applications_AddNewGroup = new RoutedCommand();

        /// <summary>
        /// Removes a level view model from its parent's Children; source may be its TreeViewItem or
        /// the view model itself. A source that is not a level, or a level whose Parent is not a
        /// level (such as a root), is left in place. Errors go to the debug log.
        /// </summary>
        public void  deleteNode(Object source)
        {
            try
            {
                myDirViewModelApplications parent = null;
                myDirViewModelApplications myChild = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tvis = source as TreeViewItem;
                    if (tvis != null)
                    {
                        myChild = tvis.Header as myDirViewModelApplications;
                    }
                }
                else
                {
                    myChild = source as myDirViewModelApplications;
                }
                if (myChild != null)
                {
                    parent = myChild.Parent as myDirViewModelApplications;
                   
                    if (parent != null)
                    parent.Children.Remove(myChild);
                }
            }
            catch (Exception ex)
            {
                ((App)System.Windows.Application.Current).TELREVEX.AjouteDebug("deleteNode error:" + ex.Message);
            }
        }

        /// <summary>
        /// Same as deleteNode but accepts any TreeViewItemViewModelApplications, so both groups and
        /// levels can be removed through it.
        /// </summary>
        public void  deleteElement(Object source)
        {
            try
            {
                TreeViewItemViewModelApplications myChild = null;
                myDirViewModelApplications parent = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tvis = source as TreeViewItem;
                    if (tvis != null)
                    {
                        myChild = tvis.Header as TreeViewItemViewModelApplications;
                    }
                }
                else
                {
                    myChild = source as TreeViewItemViewModelApplications;
                }
                if (myChild != null)
                {
                    parent = myChild.Parent as myDirViewModelApplications;
                    if (parent != null)
                        parent.Children.Remove(myChild);
                }
            }
            catch (Exception ex)
            {
                ((App)System.Windows.Application.Current).TELREVEX.AjouteDebug("deleteElement error:" + ex.Message);
            }
        }
        /// <summary>
        /// Adds the view model for the entry mi describes under the already built view model of its
        /// parent, found through tvapl[mi.level]._tvivm. mi.compteur is the new entry's ID, and
        /// dirType 1 selects a level while any other value selects a group. A missing parent key or
        /// any other exception is silently ignored.
        /// </summary>
        public void createNode(TELREVEXDashboard mi)
        {
            if (mi == null) return;
            try
            {
                TreeViewItemViewModelApplications myDirA = (TreeViewItemViewModelApplications)myApp.tvapl[mi.level]._tvivm;
                if (myDirA == null) return;
                if (mi.dirType == 1)
                {
                    addNode(myDirA, mi.compteur);
                }
                else
                {
                    addElement(myDirA, mi.compteur);
                }
            }
            catch { 
            }
        }
         /// <summary>
         /// Creates a level view model for newID under the level given as a TreeViewItem or a
         /// myDirViewModelApplications, then records it in tvapl. Any other source type leaves
         /// parent null, and nothing happens.
         /// </summary>
         public void  addNode(Object source, int newID)
        {
            try
            {
                myDirViewModelApplications parent = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tvis = source as TreeViewItem;
                    if (tvis != null)
                    {
                        parent = tvis.Header as myDirViewModelApplications;
                    }
                }
                else
                {
                    if (source is myDirViewModelApplications)
                    {
                        parent = source as myDirViewModelApplications;
                    }
                }
                if (parent != null)
                {
                    myDirViewModelApplications child;
                    // A parent whose only child has ID 0 receives no new child; the method returns
                    // without creating or recording anything.
                    if (parent.Children != null && (parent.Children).Count > 0)
                    {
                        if ((parent.Children.Count == 1))
                        {
                            TreeViewItemViewModelApplications test = parent.Children[0];
                            if (test.ID == 0)
                            {
                                return;
                            }
                        }
                    }

                    // Placement rule: levels stay first in case-insensitive name order, with
                    // groups (dirType 0) after them. The new level goes before the first level
                    // whose name sorts after its own, else before the first group, else at the
                    // end. Example: children Alpha and Delta (levels) then g (group): Beta is
                    // inserted at index 1 before Delta, while Zeta passes both levels and lands at
                    // index 2 before g.
                    child = new myDirViewModelApplications(newID, parent, true);
                    bool gerade = false;
                    if (parent.Children.Count > 0)
                    {
                        int i = 0;
                        string me = myApp.tvapl[newID].name;
                        while (i < parent.Children.Count)
                        {
                            TreeViewItemViewModelApplications tvi = (TreeViewItemViewModelApplications)parent.Children[i];
                            if (tvi!=null && tvi._dirType == 1)
                            {
                                string you = myApp.tvapl[tvi.ID].name;
                                if (String.Compare(me, you, true) < 0)
                                {
                                    parent.Children.Insert(i, child);
                                    gerade = true;
                                    break;
                                }
                            }
                            // This check is also reached for levels that sort before the new name;
                            // the first group marks the end of the level section, so the new level
                            // is placed just ahead of it.
                            if ((parent.Children[i])._dirType == 0)
                            {
                                parent.Children.Insert(i, child);
                                gerade = true;
                                break;
                            }
                            i++;
                        }
                    }
                    if (gerade == false)
                    {
                        parent.Children.Add(child);
                    }

                    // Stores the view model on the data entry; AddSubLevel and AddNewGroup later
                    // pass this value back in as the source for new children.
                    myApp.tvapl[newID]._tvivm = child;
                }

            }
            catch (Exception ex)
            {
                ((App)System.Windows.Application.Current).TELREVEX.AjouteDebug("addNode error:" + ex.Message);
            }
        }
        /// <summary>
        /// Creates a group view model for newID. If source (a TreeViewItem or a view model) is
        /// itself a group, that group's Parent level is used instead, so the new group lands in the
        /// same level.
        /// </summary>
        public void  addElement(Object source, int newID)
        {
            try
            {
                myDirViewModelApplications parent = null;
                TreeViewItem tvis = source as TreeViewItem;
                if (tvis != null)
                {
                    TreeViewItemViewModelApplications test = tvis.Header as TreeViewItemViewModelApplications;
                    if (test._dirType == 1)
                    {
                        parent = tvis.Header as myDirViewModelApplications;
                    }
                    else
                    {
                        parent = test.Parent as myDirViewModelApplications;
                    }
                }
                else
                {
                    TreeViewItemViewModelApplications tvi = source as TreeViewItemViewModelApplications;
                    if (tvi._dirType == 1)
                    {
                        parent = tvi as myDirViewModelApplications;
                    }
                    else
                    {
                        parent = tvi.Parent as myDirViewModelApplications;
                    }
                }
                if (parent != null)
                {
                    TreeViewItemViewModelApplications child;
                    if (parent.Children != null && (parent.Children).Count > 0)
                    {
                        if ((parent.Children.Count == 1))
                        {
                            TreeViewItemViewModelApplications test = parent.Children[0];
                            if (test.ID == 0)
                            {
                                return;
                            }
                        }
                    }

                    // Groups are sorted only among themselves: levels are skipped, and the new
                    // group goes before the first group whose name compares greater ignoring case,
                    // or else at the end. Example: level L, then groups apple and pear; orange
                    // passes L and apple and is inserted at index 2 before pear.
                    child = new TreeViewItemViewModelApplications(parent, false, newID);
                    bool gerade = false;
                    if(parent.Children!=null && parent.Children.Count > 0)
                    {
                        int i = 0;
                        string me = myApp.tvapl[newID].name;
                        while (i < parent.Children.Count)
                        {
                            TreeViewItemViewModelApplications tvi = (TreeViewItemViewModelApplications)parent.Children[i];
                            if (tvi != null && tvi._dirType == 0)
                            {
                                string you = (string)myApp.tvapl[tvi.ID].name;
                                if (String.Compare(me, you, true) < 0)
                                {
                                    parent.Children.Insert(i, child);
                                    gerade = true;
                                    break;
                                }
                            }
                            i++;
                        }
                    }
                    if (gerade == false)
                        (parent.Children).Add(child);

                    // Recorded as for levels, so later selection and deletion can reach this view
                    // model through tvapl.
                    myApp.tvapl[newID]._tvivm = child;
                }
            }
            catch (Exception ex)
            {
                ((App)System.Windows.Application.Current).TELREVEX.AjouteDebug("addElement error:" + ex.Message);
            }
        }
        /// <summary>
        /// Takes a TreeViewItem or a view model and reassigns its current ID to itself, so the ID
        /// setter runs again with the same value; nothing else is changed.
        /// </summary>
        public void changeNode(Object source)
        {
            try
            {
                TreeViewItemViewModelApplications child = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tvis = source as TreeViewItem;
                    if (tvis != null)
                    {
                        child = tvis.Header as TreeViewItemViewModelApplications;
                    }
                }
                else
                {
                    
                    if (source is TreeViewItemViewModel || source is TreeViewItemViewModelApplications)
                    {
                        child = source as TreeViewItemViewModelApplications;
                    }
                    else
                    {
                        if (source is myDirViewModelApplications)
                        {
                            myDirViewModelApplications temp = source as myDirViewModelApplications;
                            if (temp != null)
                            {
                                int x = temp.ID;
                                temp.ID = x;
                            }
                        }
                    }
                }
                if (child != null)
                {
                    int x = child.ID;
                    child.ID = x;
                }
            }
            catch (Exception ex)
            {
                ((App)System.Windows.Application.Current).TELREVEX.AjouteDebug("changeNode error:" + ex.Message);
            }
        }
        /// <summary>
        /// Selects mi in the tree from code: it expands each ancestor on the way down from the
        /// first root, then selects the entry and makes it myApp.selectedApplication.
        /// </summary>
        public void myselectItem(TELREVEXDashboard mi)
        {
            int i,j;
            TreeViewItemViewModelApplications node = viewModel.myDirs[0];

            List<int> listeID = new List<int>();
            try
            {
                // listeID is read from its last entry to its first, so the list is expected to
                // hold the ancestors with the topmost one last.
                myApp.getFullApplicationsListID(mi.compteur, ref listeID);
                int size = listeID.Count;

                if (size != 0)
                {
                    i = size - 1;
                    while (i >= 0)
                    {
                        // Only the current node's direct children are searched; when an ancestor
                        // ID is not among them, node stays where it is and the next ID is tried at
                        // the same depth.
                        for (j = 0; j < node.Children.Count; j++)
                        {
                            if (node.Children[j].ID == listeID[i])
                            {
                                node = node.Children[j];
                                node.IsExpanded = true;
                                break;
                            }
                        }
                        i--;
                    }
                }
                // After the walk, mi itself must be a direct child of the node reached; if it is
                // not, nothing is selected.
                for (j = 0; j < node.Children.Count; j++)
                {
                    if (node.Children[j].ID == mi.compteur)
                    {
                        node = node.Children[j];
                        // The flag is set before the selection so the selection-changed handler
                        // skips opening the dashboard. Setting IsSelected to false and then true
                        // makes the item go through a change even if it was already selected.
                        neDoitPasFaire = true;
                        node.IsSelected = false;
                        node.IsSelected = true;
                        myApp.selectedApplication = mi.compteur;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are shown in a message box rather than written to the debug log used
                // by the other methods.
                myApp.TELREVEXMessageBox("myselectItem:" + e.Message.ToString());
            }
        }
 
        /// <summary>
        /// Right-click hit-tests the tree, and only a TextBlock or Image with a non-null Tag starts
        /// the search. The chain StackPanel, ContentPresenter, Border, Grid, TreeViewItem is then
        /// climbed, so the item under the cursor becomes selected and is remembered in both
        /// myTreeView1.Tag and treeviewItemSel.
        /// </summary>
        private void myTreeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int ok = 0;
            DependencyObject v = this.myTreeView1.InputHitTest(e.GetPosition(this.myTreeView1)) as DependencyObject;
            if (v is TextBlock)
            {
                TextBlock tb = v as TextBlock;
                if (tb.Tag != null)
                {
                    ok = 1;
                }
            }
            if (v is Image)
            {
                Image tb = v as Image;
                if (tb.Tag != null)
                {
                    ok = 1;
                }
            }
            if (ok == 1)
            { 
                // Each step must match the expected element type exactly; any other visual layout
                // leaves the selection unchanged.
                UIElement test = VisualTreeHelper.GetParent(v) as UIElement;
                if (test is StackPanel)
                {
                    UIElement test1 = VisualTreeHelper.GetParent(test) as UIElement;
                    if (test1 is ContentPresenter)
                    {
                        UIElement test2 = VisualTreeHelper.GetParent(test1) as UIElement;
                        if (test2 is Border)
                        {
                            UIElement test3 = VisualTreeHelper.GetParent(test2) as UIElement;
                            if (test3 is Grid)
                            {
                                UIElement test4 = VisualTreeHelper.GetParent(test3) as UIElement;
                                TreeViewItem tvi1 = test4 as TreeViewItem;
                                myTreeView1.Tag = tvi1;
                                tvi1.IsSelected = true;
                                treeviewItemSel = tvi1;
                            }
                        }
                    }
                }

            }
        }
       
        /// <summary>
        /// Renames the selected level (dirType 1); groups and ID 0 are ignored, and
        /// autoriseApplications can refuse the action. The dialog is prefilled with the current
        /// name. A result with com 1 and a different name is stored through ApplicationsRename and
        /// copied into tvapl.
        /// </summary>
        private void Applications_RenameLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedApplication != 0 && myApp.tvapl[myApp.selectedApplication].dirType == 1)
            {
                if (myApp.autoriseApplications(0, myApp.tvapl[myApp.selectedApplication]) == false)
                    return;
                try
                {
                    AskOneString inp = new AskOneString(myApp.TELREVEX.getMessage(120), myApp.TELREVEX.getMessage(121), myApp.tvapl[myApp.selectedApplication].name);
                    inp.Owner = Application.Current.MainWindow; ;
                    inp.ShowDialog();
                    if (inp.com == 1)
                    {
                        if (myApp.tvapl[myApp.selectedApplication].name != inp.res)
                        {
                            myApp.ApplicationsRename(myApp.selectedApplication, inp.res);
                            myApp.tvapl[myApp.selectedApplication].name = inp.res;
                            // The visible label is changed directly on the first TextBlock inside
                            // treeviewItemSel, the item last right-clicked, rather than by
                            // rebuilding the tree.
                            if (treeviewItemSel != null)
                            {
                                TextBlock tx = (TextBlock)GetDescendantByType(treeviewItemSel, typeof(TextBlock)) as TextBlock;

                                tx.Text = inp.res;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Deletes the selected level after a yes/no confirmation. The dashboard is cleared first.
        /// The level's view model is read before ApplicationsDelete runs, so the tree node can
        /// still be removed afterwards whatever that call does to the entry.
        /// </summary>
        private void Applications_DeleteLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedApplication != 0 && myApp.tvapl[myApp.selectedApplication].dirType == 1)
            {
                if (myApp.autoriseApplications(0, myApp.tvapl[myApp.selectedApplication]) == false)
                    return;
                MessageBoxResult mbr = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(113) + myApp.tvapl[myApp.selectedApplication].name + " ?", myApp.TELREVEX.getMessage(17), MessageBoxButton.YesNo);
                if (mbr == MessageBoxResult.Yes)
                {
                    if (myApp.wDashboardWindow != null) myApp.wDashboardWindow.clearAll();
                    object o = myApp.tvapl[myApp.selectedApplication]._tvivm;
                    myApp.ApplicationsDelete(myApp.selectedApplication, false);
                    deleteNode(o);
                }
            }
        }

        /// <summary>
        /// Asks for a sub-level name under the selected level, repeating until a valid name is
        /// accepted or the dialog is left.
        /// </summary>
        private void Applications_AddSubLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedApplication != 0 && myApp.tvapl[myApp.selectedApplication].dirType == 1)
            {
                if (myApp.autoriseApplications(0, myApp.tvapl[myApp.selectedApplication]) == false)
                    return;
                try
                {
                    do { 
                    AskOneString inp = new AskOneString(myApp.TELREVEX.getMessage(114), myApp.TELREVEX.getMessage(115), myApp.TELREVEX.getMessage(116));
                    inp.Owner = Application.Current.MainWindow; ;
                    inp.ShowDialog();

                    if (inp.com == 1)
                    {
                            if (inp.res != null && inp.res != "")
                            {
                                bool ok = myApp.valideNomDirectory(inp.res,true);
                                if (ok == false)
                                {
                                    myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(835));
                                    // continue inside this do-while(true) jumps to the always-true
                                    // condition, so an invalid name shows message 835 and the
                                    // dialog opens again. The break below ends the loop after any
                                    // other outcome, including cancel or an empty name.
                                    continue;
                                }
                                    // The new level is stored under the selected level, and its
                                    // view model is attached below that level's stored _tvivm.
                                    int newId1 = myApp.ApplicationsAddSubLevel(myApp.selectedApplication, 1, inp.res, true);
                                    addNode(myApp.tvapl[myApp.selectedApplication]._tvivm, newId1);
                            }
                    }
                        break;
                        }
                        while (true);
                }
                catch { }
            }
        }
        /// <summary>
        /// Thin command wrapper; the public overload below can also be called directly from code.
        /// </summary>
        private void Applications_DeleteGroups_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Applications_DeleteGroups_Executed();
        }
        /// <summary>
        /// Deletes the selected group (dirType 0) after confirmation. It follows the level delete,
        /// but calls ApplicationsDelete before clearing the dashboard.
        /// </summary>
        public void Applications_DeleteGroups_Executed()
        {
            if (myApp.selectedApplication != 0 && myApp.tvapl[myApp.selectedApplication].dirType == 0)
            {
                if (myApp.autoriseApplications(0, myApp.tvapl[myApp.selectedApplication]) == false)
                    return;
                MessageBoxResult mbr = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(113) + myApp.tvapl[myApp.selectedApplication].name + " ?", myApp.TELREVEX.getMessage(17), MessageBoxButton.YesNo);
                if (mbr == MessageBoxResult.Yes)
                {
                    object o = myApp.tvapl[myApp.selectedApplication]._tvivm;
                    myApp.ApplicationsDelete(myApp.selectedApplication, false);
                    if (myApp.wDashboardWindow != null) myApp.wDashboardWindow.clearAll();
                    deleteElement(o);
                }
            }
        }

        /// <summary>
        /// The command path always uses mode 0, which also opens the new group in the dashboard.
        /// </summary>
        private void Applications_AddNewGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Applications_AddNewGroup_Executed(0);
         }
        /// <summary>
        /// Creates a group named by the user and returns its ID. It returns 0 when permission is
        /// refused, nothing is selected, the dialog is cancelled or left empty,
        /// ApplicationsAddSubLevel returns 0, or an exception occurs. The stored parent is the
        /// selected level, or the level of the selected group; addElement resolves the same parent
        /// on the view-model side.
        /// </summary>
        public int Applications_AddNewGroup_Executed( int mode)
        {
            if (myApp.autoriseApplications(0, null) == false)
                return 0;
            if (myApp.selectedApplication != 0)
            {
                int pere=0;
                if (myApp.tvapl[ myApp.selectedApplication].dirType == 1)
                {
                    pere = myApp.selectedApplication;
                }
                else
                {
                    // For a group, level holds the ID of its parent level, the same key createNode
                    // uses to find a parent.
                    pere = myApp.tvapl[myApp.selectedApplication].level;
                }
                try
                {
                    AskOneString inp = new AskOneString(myApp.TELREVEX.getMessage(117), myApp.TELREVEX.getMessage(118), myApp.TELREVEX.getMessage(119));
                    inp.Owner = Application.Current.MainWindow; ;
                    inp.ShowDialog();
                    if (inp.com == 1)
                    {
                        if (inp.res != null && inp.res != "")
                        {
                            int newId1 = myApp.ApplicationsAddSubLevel(pere, 0, inp.res, false);
                            if (newId1 != 0)
                            {
                                addElement(myApp.tvapl[myApp.selectedApplication]._tvivm, newId1);
                                // Any mode other than 0 only creates the group. Mode 0 also
                                // reports the change, makes the group the selection, shows it in
                                // the dashboard and selects it in the tree.
                                if (mode == 0)
                                {
                                    myApp.finChangementPourMediaItem(0, 2, newId1, ListType.Application_ListType);

                                    myApp.selectedApplication = newId1;
                                    myApp.openDashboardWindow(true, true);
                                    if (myApp.wDashboardWindow != null)
                                    {
                                        myApp.wDashboardWindow.Show(newId1);
                                    }
                                    myselectItem(myApp.tvapl[newId1]);
                                }
                                return newId1;
                            }

                        }
                    }
                }
                catch { }
            }
            return 0;
        }

        /// <summary>
        /// Always enabled; permission and selection checks happen inside each Executed handler.
        /// </summary>
        private void Applications_Enabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        /// <summary>
        /// Builds the tree roots. The first root is the application returned by
        /// chercheApplicationsID(0), replaced by the user's starting level when that entry exists.
        /// Up to five more IDs come from rights entries 530, 532, 534, 536 and 538, taken only when
        /// they are nonzero and present in tvapl.
        /// </summary>
        public void initControl()
        {
            List<int> liste = new List<int>();
            myApp.selectedApplication = myApp.chercheApplicationsID(0);
            if (myApp.myTELREVEXUser != null && myApp.myTELREVEXUser.startingLevelDashboard != 0)
            {
                try
                {
                    // Reading the name only checks that the ID exists; if the lookup throws, the
                    // stored starting level is reset to 0 and the earlier selection is kept.
                    string n = myApp.tvapl[myApp.myTELREVEXUser.startingLevelDashboard].name;

                    myApp.selectedApplication = myApp.myTELREVEXUser.startingLevelDashboard;
                }
                catch
                {
                    myApp.myTELREVEXUser.startingLevelDashboard = 0;
                }
            }
            if (myApp.selectedApplication != 0) liste.Add(myApp.selectedApplication);
            if (myApp.myTELREVEXUser != null)
            {
                int baseR = 530;
                for (int i = 0; i < 10; i+=2)
                {
                    if (myApp.myTELREVEXUser.R.rights[baseR + i] != 0)
                    {
                        int id = myApp.myTELREVEXUser.R.rights[baseR + i];
                        if (myApp.tvapl.ContainsKey(id))
                        {
                            liste.Add(id);
                        }
                    }
                }
            }
            // The old binding is removed before the rebuild. With no roots the tree stays empty,
            // and viewModel keeps its previous value.
            myTreeView1.DataContext = null;
            myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;
            if (liste.Count == 0) return;

            // Only the first root starts expanded.
            viewModel = new HeadDirViewModelApplications(liste);
            viewModel.myDirs[0].IsExpanded = true;
            myTreeView1.ItemsSource = viewModel.myDirs;
            myTreeView1.DataContext = viewModel;
            myTreeView1.UpdateLayout();
        }
        /// <summary>
        /// Unbinds the tree without resetting viewModel, so myselectItem still walks the previous
        /// model.
        /// </summary>
        public void clearControl()
        {
            myTreeView1.DataContext = null;
             myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;
            myTreeView1.UpdateLayout();
        }
 
        /// <summary>
        /// Opens the dashboard for the item whose TreeViewItem is held in myTreeView1.Tag, taking
        /// the application ID from the int Tag of that item's first TextBlock. This is skipped once
        /// when neDoitPasFaire is set, and the flag is cleared at the end of every call.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (neDoitPasFaire == false)
            {
                if (e.NewValue != null)
                {
                    TreeViewItem vm1 = this.myTreeView1.Tag as TreeViewItem;
                    if (vm1 != null)
                    {
                        TextBlock tb = (TextBlock)GetDescendantByType(vm1, typeof(TextBlock)) as TextBlock;
                        if (tb != null)
                        {
                            if (tb.Tag != null)
                            {
                                myApp.selectedApplication = (int)tb.Tag;
                                myApp.openDashboardWindow(true, true);
                                if (myApp.wDashboardWindow != null)
                                {
                                    myApp.wDashboardWindow.Show((int)tb.Tag);
                                }
                            }
                        }
                    }
                }
            }
            neDoitPasFaire = false;
        }

        /// <summary>
        /// Selected is raised by the TreeViewItem being selected, so OriginalSource is that item;
        /// storing it gives the selection-changed handler the container it reads.
        /// </summary>
        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            this.myTreeView1.Tag = e.OriginalSource;
        }
        /// <summary>
        /// Depth-first search that returns the first visual, in pre-order, whose runtime type
        /// equals type exactly (subclasses do not match), or null. ApplyTemplate is called first,
        /// so a templated control's children exist before they are counted.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            else if (element.GetType() == type)
            {
                return element;
            }

            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }
            return foundElement;
        }

        /// <summary>
        /// Left-click version of the right-click search, limited to TextBlocks with a Tag. A double
        /// click also opens the dashboard, but only while myApp.nePasAfficherLesProprietes is true,
        /// and that flag is cleared first.
        /// </summary>
        private void myTreeView1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject v = this.myTreeView1.InputHitTest(e.GetPosition(this.myTreeView1)) as DependencyObject;
            if (v is TextBlock)
            {
                TextBlock tb = v as TextBlock;
                if (tb.Tag == null)
                {
                }
                else
                {
                    UIElement test = VisualTreeHelper.GetParent(v) as UIElement;
                    if (test is StackPanel)
                    {
                        UIElement test1 = VisualTreeHelper.GetParent(test) as UIElement;
                        if (test1 is ContentPresenter)
                        {
                            UIElement test2 = VisualTreeHelper.GetParent(test1) as UIElement;
                            if (test2 is Border)
                            {
                                UIElement test3 = VisualTreeHelper.GetParent(test2) as UIElement;
                                if (test3 is Grid)
                                {
                                    UIElement test4 = VisualTreeHelper.GetParent(test3) as UIElement;
                                    TreeViewItem tvi1 = test4 as TreeViewItem;
                                    myTreeView1.Tag = tvi1;
                                    tvi1.IsSelected = true;
                                    try
                                    {
                                        if (e.ClickCount >= 2)
                                        {
                                            if (myApp.nePasAfficherLesProprietes)
                                            {
                                                myApp.nePasAfficherLesProprietes = false;
                                                myApp.selectedApplication = (int)tb.Tag;
                                                myApp.openDashboardWindow(true, true);
                                                if (myApp.wDashboardWindow != null)
                                                {
                                                    myApp.wDashboardWindow.Show((int)tb.Tag);
                                                }
                                            }
                                        }

                                    }
                                    catch (Exception e1) { myApp.TELREVEX.AjouteDebug(e1.Message + " 14a"); }
                                }
                            }
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Holds an ID into myApp.tvmpl so that entries can be sorted by name through IComparable.
    /// </summary>
    public class myNametvmpl : System.IComparable
    {
        public App myApp=null;
        public myNametvmpl(int id)
        {
            myApp = System.Windows.Application.Current as App;

            ID = id;
            try
            {
                // A missing entry is ignored here and leaves sg null.
                sg = myApp.tvmpl[ID];
            }
            catch { }
        }


        public int ID { get; set; }
        public TELREVEXMessage sg { get; set; }

        /// <summary>
        /// Compares the two entries' names with String.Compare's default culture-sensitive,
        /// case-sensitive rules. The names are looked up again in tvmpl rather than read from sg,
        /// and obj must be a myNametvmpl.
        /// </summary>
        int System.IComparable.CompareTo(Object obj)
        {
            myNametvmpl temp = (myNametvmpl)obj;

            return String.Compare((string)myApp.tvmpl[ID].name,(string)myApp.tvmpl[temp.ID].name);
        }
    }
}
