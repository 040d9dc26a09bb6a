/*
 * Shows a tree of message levels and dashboard groups built from view-model nodes, and keeps it in
 * step with the application table myApp.tvmpl and the selected id myApp.selectedMMessage.
 * initControl must run first: it stores the DashMessagesWindow and builds the root view model from
 * a starting level plus extra ids read from the user's rights. The routed commands check dirType
 * and autoriseMMessages, call the application to rename, add or delete, and then copy the change
 * into the tree through addNode, addElement, deleteNode or deleteElement. The add methods insert
 * children in name order and store the new view model in tvmpl[id]._tvivm. The mouse handlers find
 * the clicked TreeViewItem by climbing the visual tree and keep it in myTreeView1.Tag, which the
 * selection handler reads to show the chosen item in the window.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuaviZo.sources;


namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour mmessagescontrol.xaml
    /// </summary>
    public partial class MMessagesControl : UserControl
    {
        /// <summary>
        /// Current application cast to App. It holds the tvmpl table, the selected id and the
        /// persistence calls used throughout this control.
        /// </summary>
        public App myApp;
        /// <summary>
        /// Window that displays the selected item. In this code only initControl sets it, so the
        /// commands and selection paths that call it need initControl to have run first.
        /// </summary>
        DashMessagesWindow wDashMessagesWindow = null;
        /// <summary>
        /// Static routed commands that the constructor binds to this control's handlers.
        /// </summary>
        public static RoutedCommand MMessages_RenameLevel = new RoutedCommand();
        public static RoutedCommand MMessages_DeleteLevel = new RoutedCommand();
        public static RoutedCommand MMessages_AddSubLevel = new RoutedCommand();
        public static RoutedCommand MMessages_DeleteGroups = new RoutedCommand();
        public static RoutedCommand MMessages_AddNewGroup = new RoutedCommand();
        /// <summary>
        /// TreeViewItem last hit by a right click on a tagged label or icon. The rename command
        /// updates the first TextBlock inside it.
        /// </summary>
        TreeViewItem treeviewItemSel = null;
        /// <summary>
        /// Root view model built by initControl. myselectItem starts its walk from myDirs[0].
        /// </summary>
        HeadDirViewModelMMessages viewModel = null;
        /// <summary>
        /// myselectItem sets this flag before it changes IsSelected, so
        /// TreeView_SelectedItemChanged does not call the window's Show. The handler clears the
        /// flag at the end of every call, so it blocks only the next change.
        /// </summary>
        public bool neDoitPasFaire = false;

        public MMessagesControl()
        {
            // The as cast gives null if the running Application is not an App.
            myApp = Application.Current as App;
            InitializeComponent();
            // Each command has its own Executed handler but all five share MMessages_Enabled, so
            // they are always enabled. The handlers decide themselves, through dirType and
            // autoriseMMessages, whether to act.
            this.CommandBindings.Add(new CommandBinding(MMessages_RenameLevel, MMessages_RenameLevel_Executed, MMessages_Enabled));
            this.CommandBindings.Add(new CommandBinding(MMessages_DeleteLevel, MMessages_DeleteLevel_Executed, MMessages_Enabled));
            this.CommandBindings.Add(new CommandBinding(MMessages_AddSubLevel, MMessages_AddSubLevel_Executed, MMessages_Enabled));
            this.CommandBindings.Add(new CommandBinding(MMessages_DeleteGroups, MMessages_DeleteGroups_Executed, MMessages_Enabled));
            this.CommandBindings.Add(new CommandBinding(MMessages_AddNewGroup, MMessages_AddNewGroup_Executed, MMessages_Enabled));
        }

        /// <summary>
        /// Removes a level node from its parent's Children. The source can be a TreeViewItem, whose
        /// Header is the view model, or the view model itself.
        /// </summary>
        public void deleteNode(System.Object source)
        {
            try
            {
                myDirViewModelMMessages parent = null;
                myDirViewModelMMessages node = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem menuItem = source as TreeViewItem;
                    if (menuItem != null)
                    {
                        node = menuItem.Header as myDirViewModelMMessages;
                    }
                }
                else
                {
                    // Any other type gives null here, and nothing is removed.
                    node = source as myDirViewModelMMessages;
                }
                if (node != null)
                {
                    parent = node.Parent as myDirViewModelMMessages;
                    // A node whose Parent is not a myDirViewModelMMessages, such as a root, stays
                    // in place.
                    if (parent != null)
                        parent.Children.Remove(node);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged, and the tree is left as it was at the point of failure.
                myApp.TELREVEX.AjouteDebug("deleteNode error:" + e.Message);
            }
        }

        /// <summary>
        /// Works like deleteNode but accepts any TreeViewItemViewModelMMessages, so it also removes
        /// group leaves. The parent must still be a myDirViewModelMMessages.
        /// </summary>
        public void deleteElement(System.Object source)
        {
            try
            {
                TreeViewItemViewModelMMessages element = null;
                myDirViewModelMMessages parent = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem menuItem = source as TreeViewItem;
                    if (menuItem != null)
                    {
                        element = menuItem.Header as TreeViewItemViewModelMMessages;
                    }
                }
                else
                {
                    element = source as TreeViewItemViewModelMMessages;
                }
                if (element != null)
                {
                    parent = element.Parent as myDirViewModelMMessages;
                    if (parent != null)
                        parent.Children.Remove(element);
                }
            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("deleteElement error:" + e.Message);
            }
        }

        /// <summary>
        /// Adds a tree entry for a message that already exists in tvmpl. The parent's view model is
        /// found through mi.level; dirType 1 makes the entry a level node and any other value makes
        /// it a leaf element.
        /// </summary>
        public void createNode(sources.TELREVEXMessage mi)
        {
            if (mi == null)
                return;
            try
            {
                // Any exception from this lookup or cast is swallowed by the empty catch below, so
                // the message is simply not added to the tree.
                TreeViewItemViewModelMMessages tvi = (TreeViewItemViewModelMMessages)myApp.tvmpl[mi.level]._tvivm;
                if (tvi == null)
                    return;
                if (mi.dirType == 1)
                {
                    addNode(tvi, mi.compteur);
                }
                else
                {
                    addElement(tvi, mi.compteur);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Inserts a new level node for newID under the level given by source, which can be a
        /// TreeViewItem or a myDirViewModelMMessages. Levels stay sorted by name and above the
        /// leaves, and the new view model is recorded in tvmpl[newID]._tvivm.
        /// </summary>
        public void addNode(System.Object source, int newID)
        {
            try
            {
                myDirViewModelMMessages node = null;

                if (source is TreeViewItem)
                {
                    TreeViewItem menuItem = source as TreeViewItem;
                    if (menuItem != null)
                    {
                        node = menuItem.Header as myDirViewModelMMessages;
                    }
                }
                else
                {
                    if (source is myDirViewModelMMessages)
                    {
                        node = source as myDirViewModelMMessages;
                    }
                }

                if (node != null)
                {
                    // When the parent's only child has ID 0, the method returns without adding
                    // anything or updating tvmpl. With zero children, or with several, the insert
                    // goes ahead.
                    if (node.Children != null && node.Children.Count > 0)
                    {
                        if (node.Children.Count == 1)
                        {
                            TreeViewItemViewModelMMessages tt = node.Children[0];
                            if (tt.ID == 0)
                            {
                                return;
                            }
                        }
                    }
                    
                    myDirViewModelMMessages n = new myDirViewModelMMessages(newID, node, true);

                    bool isInsertion = false;
                    if (node.Children.Count > 0)
                    {
                        int i = 0;
                        string name = myApp.tvmpl[newID].name;
                        // Children are scanned in order. The new level goes before the first level
                        // whose name is greater, ignoring case, or before the first leaf. Example:
                        // children [Beta (level), Zed (level), x (leaf)] with the new name
                        // "Delta": Delta is not less than Beta, but it is less than Zed, so the
                        // order becomes Beta, Delta, Zed, x.
                        while (i < node.Children.Count)
                        {
                            TreeViewItemViewModelMMessages tivvm = node.Children[i];
                            if (tivvm != null)
                            {
                                if (tivvm._dirType == 1)
                                {
                                    string name2 = myApp.tvmpl[tivvm.ID].name;
                                    if (string.Compare(name, name2, true) < 0)
                                    {
                                        node.Children.Insert(i, n);
                                        isInsertion = true;
                                        break;
                                    }
                                }
                            }

                            // Reaching the first leaf means every level before it sorted lower, so
                            // the new level goes just above the leaves.
                            if (tivvm._dirType == 0)
                            {
                                node.Children.Insert(i, n);
                                isInsertion = true;
                                break;
                            }
                            i++;
                        }
                    }

                    // Reached when there are no children, or when no later level and no leaf was
                    // found. The new node is appended.
                    if (!isInsertion)
                    {
                        node.Children.Add(n);
                    }

                    // Lets later code find this node from its id. For example, AddSubLevel passes
                    // tvmpl[selected]._tvivm as the source.
                    myApp.tvmpl[newID]._tvivm = n;


                }
            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("addNode error:" + e.Message);
            }
        }

        /// <summary>
        /// Inserts a leaf (group) view model for newID. If the source is a level, the leaf goes
        /// into it. If the source is itself a leaf, the new leaf goes into that leaf's parent, so a
        /// new group lands beside the selected one.
        /// </summary>
        public void addElement(System.Object source, int newID)
        {
            try
            {
                myDirViewModelMMessages node = null;

                // A TreeViewItem is unwrapped through its Header. Anything else is cast straight
                // to the view model.
                TreeViewItem menuItem = source as TreeViewItem;
                if (menuItem != null)
                {
                    TreeViewItemViewModelMMessages node2 = menuItem.Header as TreeViewItemViewModelMMessages;
                    if (node2._dirType == 1)
                    {
                        node = menuItem.Header as myDirViewModelMMessages;
                    }
                    else
                    {
                        node = node2.Parent as myDirViewModelMMessages;
                    }
                }
                else
                {
                    
                    TreeViewItemViewModelMMessages node2 = source as TreeViewItemViewModelMMessages;
                    if (node2._dirType == 1)
                    {
                        node = node2 as myDirViewModelMMessages;
                    }
                    else
                    {
                        node = node2.Parent as myDirViewModelMMessages;
                    }
                }

                if (node != null)
                {
                    // Same guard as in addNode: a lone child with ID 0 stops the insert.
                    if (node.Children != null && node.Children.Count > 0)
                    {
                        if (node.Children.Count == 1)
                        {
                            TreeViewItemViewModelMMessages tt = node.Children[0];
                            if (tt.ID == 0)
                            {
                                return;
                            }
                        }
                    }

                    TreeViewItemViewModelMMessages n =
                        new TreeViewItemViewModelMMessages(node, false, newID);
                    bool isInsertion = false;
                    if (node.Children != null && node.Children.Count > 0)
                    {
                        int i = 0;
                        string name = myApp.tvmpl[newID].name;
                        // Only leaves take part in the ordering, and levels are passed over. The
                        // new leaf goes before the first leaf with a greater name, ignoring case,
                        // or at the end. Example: [Lvl (level), alpha, gamma] with the new name
                        // "beta": Lvl is skipped, alpha is not greater, and gamma is, so beta is
                        // inserted at index 2.
                        while (i < node.Children.Count)
                        {
                            TreeViewItemViewModelMMessages tivvm = node.Children[i];
                            if (tivvm != null)
                            {
                                if (tivvm._dirType == 0)
                                {
                                    string name2 = myApp.tvmpl[tivvm.ID].name;
                                    if (string.Compare(name, name2, true) < 0)
                                    {
                                        node.Children.Insert(i, n);
                                        isInsertion = true;
                                        break;
                                    }
                                }
                            }
                            i++;
                        }
                    }
                    if (!isInsertion)
                        node.Children.Add(n);

                    // Records the leaf so that delete and select code can reach it from the id.
                    myApp.tvmpl[newID]._tvivm = n;
                }
            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("addElement error:" + e.Message);
            }
        }

        /// <summary>
        /// Writes the ID of the resolved node back to itself through the ID setter. The value does
        /// not change, so the only effect is whatever that setter does when it is assigned.
        /// </summary>
        public void changeNode(System.Object source)
        {
            try
            {
                TreeViewItemViewModelMMessages node = null;

                if (source is TreeViewItem)
                {
                    TreeViewItem menuItem = source as TreeViewItem;
                    if (menuItem != null)
                    {
                        node = menuItem.Header as TreeViewItemViewModelMMessages;
                    }
                }
                else
                {
                    // A source that is not a TreeViewItemViewModelMMessages gives null from the as
                    // cast, and nothing is written for it.
                    if (source is TreeViewItemViewModel || source is TreeViewItemViewModelMMessages)
                    {
                        node = source as TreeViewItemViewModelMMessages;
                    }
                    else if (source is myDirViewModelMMessages)
                    {
                        myDirViewModelMMessages tt = source as myDirViewModelMMessages;
                        if (tt != null)
                        {
                            int i = tt.ID;
                            tt.ID = i;
                        }
                    }                    
                }

                if (node != null)
                {
                    int i = node.ID;
                    node.ID = i;
                }

            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("changeNode error:" + e.Message);
            }
        }

        /// <summary>
        /// Expands the tree down to message mi and selects it. getFullMMessagesListID fills
        /// fullidlist with the ancestor ids, and the list is walked from its last entry to its
        /// first, going down one level per id from the first root. Example: with [12, 5], the walk
        /// finds child 5 under the root and expands it, then finds child 12 under 5 and expands
        /// that.
        /// </summary>
        public void myselectItem( sources.TELREVEXMessage mi)
        {
            int i; int k;
            // This read is outside the try, so viewModel must already hold at least one root from
            // initControl.
            TreeViewItemViewModelMMessages node = viewModel.myDirs[0];
            List<int> fullidlist = new List<int>();

            try
            {
                myApp.getFullMMessagesListID(mi.compteur, ref fullidlist);
                int cpt = fullidlist.Count;
                if (cpt != 0)
                {
                    // At each id, the matching child is expanded and becomes the current node. If
                    // no child matches, the walk stays where it is and tries the next id.
                    for (i = cpt - 1; i >= 0; i--)
                    {
                        for (k = 0; k < node.Children.Count; k++)
                        {
                            if (node.Children[k].ID == fullidlist[i])
                            {
                                node = node.Children[k];
                                node.IsExpanded = true;
                                break;
                            }
                        }
                    }
                }
                // Among the children of the node reached, the one whose ID equals mi.compteur is
                // selected. If none matches, nothing is selected and selectedMMessage keeps its
                // value.
                for (i = 0; i < node.Children.Count; i++)
                {
                    if (node.Children[i].ID == mi.compteur)
                    {
                        node = node.Children[i];
                        // Set so that the handler for the selection change below skips the
                        // window's Show call.
                        neDoitPasFaire = true;
                        // Clearing IsSelected before setting it makes the assignment to true a
                        // real change, even if the item was already selected.
                        node.IsSelected = false;
                        node.IsSelected = true;
                        myApp.selectedMMessage = mi.compteur;
                        break;
                    }
                }
            }      
            catch (Exception e)
            {
                myApp.TELREVEXMessageBox("myselectItem:" + e.Message.ToString());
            }
        }


        /// <summary>
        /// Selects the TreeViewItem under a right click, but only when the hit element is a
        /// TextBlock or Image with a non-null Tag.
        /// </summary>
        private void myTreeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int vrai = 0;
            DependencyObject dep = (DependencyObject)myTreeView1.InputHitTest(e.GetPosition(myTreeView1));
            if (dep is TextBlock)
            {
                TextBlock tb = dep as TextBlock;
                if (tb.Tag != null)
                {
                    vrai = 1;
                }
            }
            if (dep is Image)
            {
                Image tb = dep as Image;
                if (tb.Tag != null)
                {
                    vrai = 1;
                }
            }

            if (vrai == 1)
            {
                // Climbs a fixed chain of parents (StackPanel, ContentPresenter, Border, Grid)
                // from the hit element to reach the TreeViewItem. If the visual tree has any other
                // shape, the selection is left unchanged.
                UIElement parent = VisualTreeHelper.GetParent(dep) as UIElement;
                if (parent is StackPanel)
                {
                    UIElement parent2 = VisualTreeHelper.GetParent(parent) as UIElement;
                    if (parent2 is ContentPresenter)
                    {
                        UIElement parent3 = VisualTreeHelper.GetParent(parent2) as UIElement;
                        if (parent3 is Border)
                        {
                            UIElement parent4 = VisualTreeHelper.GetParent(parent3) as UIElement;
                            if (parent4 is Grid)
                            {
                                UIElement parent5 = VisualTreeHelper.GetParent(parent4) as UIElement;
                                TreeViewItem parent5_ = parent5 as TreeViewItem;
                                // Tag is set before IsSelected, because
                                // TreeView_SelectedItemChanged reads Tag to find the id in the
                                // item's TextBlock.
                                myTreeView1.Tag = (object)parent5_;
                                parent5_.IsSelected = true;
                                treeviewItemSel = parent5_;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames the selected item, only when it is a DossierChaine. It asks for a name prefilled
        /// with the current one, saves it through MMessagesRename, updates tvmpl and changes the
        /// first TextBlock of treeviewItemSel so the tree shows the new text.
        /// </summary>
        private void MMessages_RenameLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedMMessage != 0)
            {
                if(myApp.tvmpl[myApp.selectedMMessage].dirType == (int)CdirType.DossierChaine)
                {
                    if (!myApp.autoriseMMessages(0, myApp.tvmpl[myApp.selectedMMessage]))
                        return;

                    try
                    {
                        AskOneString d = new AskOneString(myApp.TELREVEX.getMessage(120), myApp.TELREVEX.getMessage(121), myApp.tvmpl[myApp.selectedMMessage].name);
                        d.Owner = Application.Current.MainWindow;
                        d.ShowDialog();
                        // Only com 1 goes on. Any other value, or a name that did not change,
                        // leaves everything as it was.
                        if (d.com == 1)
                        {
                            if (myApp.tvmpl[myApp.selectedMMessage].name != d.res)
                            {
                                myApp.MMessagesRename(myApp.selectedMMessage, d.res);
                                myApp.tvmpl[myApp.selectedMMessage].name = d.res;
                                if (treeviewItemSel != null)
                                {
                                    // treeviewItemSel is set only by the right-click handler.
                                    TextBlock mtb = GetDescendantByType(treeviewItemSel, typeof(TextBlock)) as TextBlock;
                                    mtb.Text = d.res;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected DossierChaine level after a Yes/No confirmation. It clears the
        /// window, deletes the level through MMessagesDelete and then removes its node from the
        /// tree.
        /// </summary>
        private void MMessages_DeleteLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedMMessage != 0)
            {
                if (myApp.tvmpl[myApp.selectedMMessage].dirType == (int)CdirType.DossierChaine)
                {
                    if (!myApp.autoriseMMessages(0, myApp.tvmpl[myApp.selectedMMessage]))
                        return;

                    MessageBoxResult res = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(113) + myApp.tvmpl[myApp.selectedMMessage].name + " ?", myApp.TELREVEX.getMessage(17), MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        wDashMessagesWindow.clearAll();
                        // The view model is read before MMessagesDelete so that the tree node can
                        // still be removed after the data is deleted.
                        object deletedNode = myApp.tvmpl[myApp.selectedMMessage]._tvivm;

                        myApp.MMessagesDelete(myApp.selectedMMessage, false);

                        deleteNode(deletedNode);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps asking until the user enters a name that valideNomDirectory accepts. Cancelling or
        /// entering an empty name ends the command with no change. The id returned by
        /// MMessagesAddSubLevel is then placed under the selected level's view model.
        /// </summary>
        private void MMessages_AddSubLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (myApp.selectedMMessage != 0)
            {
                if (myApp.tvmpl[myApp.selectedMMessage].dirType == (int)CdirType.DossierChaine)
                {
                    if (!myApp.autoriseMMessages(0, myApp.tvmpl[myApp.selectedMMessage]))
                        return;

                    try
                    {
                        AskOneString d;
                        bool valide;
                        while (true)
                        {
                            d = new AskOneString(myApp.TELREVEX.getMessage(114), myApp.TELREVEX.getMessage(115), myApp.TELREVEX.getMessage(116));
                            d.Owner = Application.Current.MainWindow;
                            d.ShowDialog();
                            if (d.com == 1)
                            {
                                if (d.res != null && d.res != "")
                                {
                                    valide = myApp.valideNomDirectory(d.res, true);
                                    if (valide)
                                        break;
                                    else
                                    {
                                        // An invalid name shows a message, and the loop opens the
                                        // dialog again with its default text.
                                        myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(835));
                                    }
                                }
                                else
                                    return;
                            }
                            else
                                return;
                        }
                        int newID = myApp.MMessagesAddSubLevel(myApp.selectedMMessage, (int)CdirType.DossierChaine, d.res, true);

                        addNode(myApp.tvmpl[myApp.selectedMMessage]._tvivm, newID);
                    }
                    catch
                    {
                    }
                }
            }
        }

        private void MMessages_DeleteGroups_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MMessages_DeleteGroups_Executed();
        }

        /// <summary>
        /// Public overload with no arguments, reached from the routed handler above. It acts only
        /// on DashBoard items, and unlike DeleteLevel it deletes the data before clearing the
        /// window.
        /// </summary>
        public void MMessages_DeleteGroups_Executed()
        {
            if (myApp.selectedMMessage != 0)
            {
                if (myApp.tvmpl[myApp.selectedMMessage].dirType == (int)CdirType.DashBoard)
                {
                    if (!myApp.autoriseMMessages(0, myApp.tvmpl[myApp.selectedMMessage]))
                        return;

                    MessageBoxResult res = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(113) + myApp.tvmpl[myApp.selectedMMessage].name + " ?", myApp.TELREVEX.getMessage(17), MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        object deletedNode = myApp.tvmpl[myApp.selectedMMessage]._tvivm;
                        myApp.MMessagesDelete(myApp.selectedMMessage, false);
                        wDashMessagesWindow.clearAll();
                        deleteElement(deletedNode);
                    }
                }
            }
        }

        private void MMessages_AddNewGroup_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            MMessages_AddNewGroup_Executed(0);
        }

        /// <summary>
        /// Creates a dashboard group and returns its new id. It returns 0 when the action is not
        /// allowed, nothing is selected, the dialog is cancelled, the name is empty, the new id is
        /// 0, or an exception is caught.
        /// </summary>
        public int MMessages_AddNewGroup_Executed(int mode)
        {
            if (myApp.autoriseMMessages(0, null) == false)
                return 0;

            if (myApp.selectedMMessage != 0)
            {
                int node_id = 0;

                if (myApp.tvmpl[myApp.selectedMMessage].dirType == (int)CdirType.DossierChaine)
                {
                    node_id = myApp.selectedMMessage;
                }
                else
                {
                    // For a selected item that is not a DossierChaine, its level field is used as
                    // the parent id, the same field createNode uses to find the parent.
                    node_id = myApp.tvmpl[myApp.selectedMMessage].level;
                }
                
                try
                {
                    AskOneString d = new AskOneString(myApp.TELREVEX.getMessage(117), myApp.TELREVEX.getMessage(118), myApp.TELREVEX.getMessage(119));
                    d.Owner = Application.Current.MainWindow;
                    d.ShowDialog();
                    if (d.com == 1)
                    {
                        if (d.res != null && d.res != "")
                        {
                            int newID = myApp.MMessagesAddSubLevel(node_id, (int)CdirType.DashBoard, d.res, false);
                            if (newID != 0)
                            {
                                // The tree is updated from the selected item's view model.
                                // addElement moves up to the parent when that view model is a
                                // leaf, which matches node_id above.
                                addElement(myApp.tvmpl[myApp.selectedMMessage]._tvivm, newID);
                                // Mode 0, used by the routed command, also opens the new group and
                                // selects it. Other modes only create the group and return its id.
                                if (mode == 0)
                                {
                                    myApp.finChangementPourMediaItem(0, 2, newID, 12);
                                    // Set before myselectItem, which sets it again once it finds
                                    // the item in the tree.
                                    myApp.selectedMMessage = newID;
                                    wDashMessagesWindow.Show(newID);
                                    myselectItem(myApp.tvmpl[newID]);
                                }
                                return newID;
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            return 0;
        }

        private void MMessages_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Stores the window and rebuilds the tree. The root list starts with the id from
        /// chercheMMessagesID(0), or with the user's startingLevelMessage when that id can be read
        /// from tvmpl. Extra ids from the user's rights that exist in tvmpl are then added.
        /// </summary>
        public void initControl(DashMessagesWindow w)
        {
            wDashMessagesWindow = w;
            List<int> fullDir = new List<int>();

            myApp.selectedMMessage = myApp.chercheMMessagesID(0);

            if (myApp.myTELREVEXUser != null && myApp.myTELREVEXUser.startingLevelMessage != 0)
            {
                try
                {
                    // The name is read only to test the id. If the lookup fails, the user's
                    // startingLevelMessage is reset to 0 and the default id stays selected.
                    string t = myApp.tvmpl[myApp.myTELREVEXUser.startingLevelMessage].name;
                    myApp.selectedMMessage = myApp.myTELREVEXUser.startingLevelMessage;
                }
                catch
                {
                    myApp.myTELREVEXUser.startingLevelMessage = 0;
                }
            }

            if (myApp.selectedMMessage != 0)
                fullDir.Add(myApp.selectedMMessage);

            if (myApp.myTELREVEXUser != null)
            {
                // Reads five rights slots at offsets 0, 2, 4, 6 and 8 from this base. Slots that
                // hold zero, and ids not found in tvmpl, are skipped.
                int falses = 530;
                for (int i = 0; i < 10; i += 2)
                {
                    if (myApp.myTELREVEXUser.R.rights[falses + i] != 0)
                    {
                        int id = myApp.myTELREVEXUser.R.rights[falses + i];
                        if (myApp.tvmpl.ContainsKey(id))
                        {
                            fullDir.Add(id);
                        }
                    }
                }
            }

            // The tree is emptied first. With no root ids it stays empty, and viewModel keeps its
            // previous value.
            myTreeView1.DataContext = null;
            myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;
            if (fullDir.Count == 0)
                return;
            viewModel = new HeadDirViewModelMMessages(fullDir);
            // Only the first root is expanded at start.
            viewModel.myDirs[0].IsExpanded = true;
            myTreeView1.ItemsSource = viewModel.myDirs;
            myTreeView1.DataContext = viewModel;
            myTreeView1.UpdateLayout();
        }

        /// <summary>
        /// Detaches the tree from its data without changing viewModel or selectedMMessage.
        /// </summary>
        public void clearControl()
        {
            myTreeView1.DataContext = null;
            myTreeView1.ItemsSource = null;
            myTreeView1.Tag = null;
            myTreeView1.UpdateLayout();
        }

        /// <summary>
        /// Shows the newly selected item in the window unless myselectItem set neDoitPasFaire. The
        /// id comes from the Tag of the first TextBlock inside the TreeViewItem held in
        /// myTreeView1.Tag, not from e.NewValue.
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender,RoutedPropertyChangedEventArgs<object> e)
        {
            if (!neDoitPasFaire)
            {
                if (e.NewValue != null)
                {
                    TreeViewItem menuItem = myTreeView1.Tag as TreeViewItem;

                    if (menuItem != null)
                    {
                        TextBlock mtb = GetDescendantByType(menuItem, typeof(TextBlock)) as TextBlock;                   
                        if (mtb != null)
                        {
                            if (mtb.Tag != null)
                            {
                                myApp.selectedMMessage = (int)mtb.Tag;                                
                                wDashMessagesWindow.Show((int)mtb.Tag);
                            }
                        }
                    }
                }
            }
            // Reset after every event, so the suppression covers only one change.
            neDoitPasFaire = false;
        }

        /// <summary>
        /// For the Selected routed event, OriginalSource is the TreeViewItem that became selected.
        /// Storing it gives the SelectedItemChanged handler the container to search.
        /// </summary>
        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            myTreeView1.Tag = e.OriginalSource;
        }

        /// <summary>
        /// Depth-first search that returns the first visual whose type is exactly type (subclasses
        /// do not match), the element itself included. It returns null if none is found or the
        /// element is null.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            // Applying the template first creates the visual children of elements that have not
            // been laid out yet, so the search can look inside them.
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
        /// Handles left clicks on tagged TextBlocks only. It selects the enclosing TreeViewItem
        /// through the same chain of parents as the right-click handler. On a double click, and
        /// only while nePasAfficherLesProprietes is true, it clears that flag and shows the item.
        /// </summary>
        private void myTreeView1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject dep = (DependencyObject)myTreeView1.InputHitTest(e.GetPosition(myTreeView1));
            if (dep is TextBlock)
            {
                TextBlock tb = dep as TextBlock;
                if (tb.Tag == null)
                {
                    return;
                }
                UIElement parent = VisualTreeHelper.GetParent(dep) as UIElement;
                if (parent is StackPanel)
                {
                    UIElement parent2 = VisualTreeHelper.GetParent(parent) as UIElement;
                    if (parent2 is ContentPresenter)
                    {
                        UIElement parent3 = VisualTreeHelper.GetParent(parent2) as UIElement;
                        if (parent3 is Border)
                        {
                            UIElement parent4 = VisualTreeHelper.GetParent(parent3) as UIElement;
                            if (parent4 is Grid)
                            {
                                UIElement parent5 = VisualTreeHelper.GetParent(parent4) as UIElement;
                                TreeViewItem parent5_ = parent5 as TreeViewItem;
                                myTreeView1.Tag = (object)parent5_;
                                parent5_.IsSelected = true;
                                try
                                {
                                    // A ClickCount of 2 or more marks a double click. A single
                                    // click only selects the item.
                                    if (e.ClickCount >= 2)
                                    {
                                        if (myApp.nePasAfficherLesProprietes)
                                        {
                                            myApp.nePasAfficherLesProprietes = false;
                                            myApp.selectedMMessage = (int)tb.Tag;
                                            wDashMessagesWindow.Show((int)tb.Tag);
                                        }
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    myApp.TELREVEX.AjouteDebug(ex1.Message + " 14a");
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wraps an id from myApp.tvapl so entries can be sorted by dashboard name. The constructor
    /// keeps the TELREVEXDashboard in sg, or leaves sg null if the lookup throws.
    /// </summary>
    public class myNametvapl : IComparable
    {
        public App myApp;

        public myNametvapl(int id)
        {
            myApp = Application.Current as App;
            ID = id;
            try
            {
                sg = myApp.tvapl[ID];
            }
            catch
            { }
        }

        public int ID { get; set; }
        public TELREVEXDashboard sg { get; set; }

        /// <summary>
        /// Looks both ids up in tvapl again instead of using sg, and compares the names
        /// case-sensitively with the current culture. Passing an object that is not a myNametvapl
        /// makes the cast throw.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            myNametvapl tia = (myNametvapl)obj;
            return String.Compare(myApp.tvapl[this.ID].name, myApp.tvapl[tia.ID].name);
        }
    }

}
