/*
 * Shows the media item table held in myApp.mil as a tree of folders and items, and lets the user
 * create, import, copy, paste, rename, delete, move and rescan them through routed commands and
 * drag and drop. initControl picks the root folder IDs for the current mode and binds a new
 * HeadDirViewModel to myTreeView. After that, addNode, addElement, deleteNode, deleteElement and
 * changeNode patch the bound view-models in place, keeping each mil entry's _tvivm pointing at its
 * node. The selected item's ID is kept in selMediaItems, which the mouse handlers, the
 * selection-changed handler and myselectItem write and every command reads, with 0 meaning nothing
 * is selected. A left click on an item starts a drag whose myDragAndDropClass payload (type 1 for
 * an item, 10 for a folder) OnDrop decodes to move it, while in mode 1 dropped files are imported
 * instead.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Security.Principal;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using QuaviZo.sources;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Microsoft.Identity.Client;
using System.Linq;

namespace QuaviZo
{
    public partial class LoadOnDemandDemoControl : UserControl
    {
        /// <summary>
        /// The running App, cast from App.Current in the constructor; every lookup in mil, every
        /// message text from TVT and every dialog or property pane goes through it.
        /// </summary>
        public App myApp;

        /// <summary>
        /// Read-only dependency property with default 0; only code holding the private key, through
        /// the internal setter below, can change it, so outside callers switch mode only by calling
        /// initControl.
        /// </summary>
        private static readonly DependencyPropertyKey modePropertyKey = DependencyProperty.RegisterReadOnly("mode", typeof(int), typeof(LoadOnDemandDemoControl), new UIPropertyMetadata(0));
        /// <summary>
        /// Public identifier that bindings and GetValue use to read mode; writes must go through
        /// modePropertyKey instead.
        /// </summary>
        public static readonly DependencyProperty modeProperty = modePropertyKey.DependencyProperty;

        /// <summary>
        /// Current mode of the control; the code here reacts to values 0 to 5, choosing root
        /// folders, property panes and which commands act, and treats 0 like 2 wherever a switch
        /// has no own case for it.
        /// </summary>
        public int mode
        {
            // Reads the value through the public identifier, so it reflects whatever SetValue last
            // stored.
            get
            {
                return (int)GetValue(modeProperty);
            }
            // SetValue on a read-only dependency property needs the key, which is why the setter
            // uses modePropertyKey and not modeProperty.
            internal set
            {
                SetValue(modePropertyKey, value);
            }
        }

        /// <summary>
        /// Static routed commands; the constructor binds each one to its _Executed handler with
        /// LoadOnDemandDemo_Enabled as the can-execute check, so permission checks happen inside
        /// the handlers.
        /// </summary>
        public static RoutedCommand LoadOnDemandDemo_AddElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_ImportElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_SecuriteElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_EditElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_uploadAgain = new RoutedCommand();

        public static RoutedCommand LoadOnDemandDemo_CopyElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_PasteElement = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_AjouterMasterDb = new RoutedCommand();

        public static RoutedCommand LoadOnDemandDemo_UpdateElement = new RoutedCommand();

        public static RoutedCommand LoadOnDemandDemo_UpdateDirectory = new RoutedCommand();

        public static RoutedCommand LoadOnDemandDemo_DeleteGroups = new RoutedCommand();

        public static RoutedCommand LoadOnDemandDemo_DeleteLevel = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_AddLevel = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_AddRootLevel = new RoutedCommand();
        public static RoutedCommand LoadOnDemandDemo_RenameLevel = new RoutedCommand();

        /// <summary>
        /// TreeViewItem last selected by a right click, written only by
        /// myTreeView1_MouseRightButtonDown.
        /// </summary>
        private TreeViewItem treeviewItemSel = null;

        /// <summary>
        /// ID of the current item as a key of myApp.mil; 0 means no selection and makes most
        /// commands do nothing. initControl, clearControl, successful deletions and a right click
        /// on an empty spot reset it to 0.
        /// </summary>
        public int selMediaItems = 0;
        /// <summary>
        /// Built by initControl; myselectItem and myUpdateItem start their walk at
        /// viewModel.myDirs[0], so they depend on initControl having found at least one root.
        /// </summary>
        public HeadDirViewModel viewModel = null;

        public Visibility visibility1 = Visibility.Visible;
        public Visibility visibility2 = Visibility.Visible;

        /// <summary>
        /// ID remembered by the copy command and read by paste and by the mode 5 branch of the
        /// re-upload command; 0 means nothing has been copied, and initControl clears it on every
        /// rebuild.
        /// </summary>
        public int IDForCopy = 0;

        /// <summary>
        /// myselectItem sets it just before changing IsSelected; the selection-changed handler then
        /// skips its work and clears it, so a programmatic selection does not reopen the property
        /// pane.
        /// </summary>
        public bool neDoitPasFaire = false; // pour empecher le changement de comportement quand mouse down

        /// <summary>
        /// Set by the selection-changed handler; the left-button handler clears it instead of
        /// calling TreeView_SelectedItemChanged(mi) again, so one click does not open the
        /// properties twice.
        /// </summary>
        public bool vientDeSelectionner = false; // un element vient d'etre selectionne

        /// <summary>
        /// Horizontal offset saved when an item asks to be brought into view, restored by the next
        /// ScrollChanged.
        /// </summary>
        private double treeViewHorizScrollPos = 0;
        /// <summary>
        /// True between a bring-into-view request and the next ScrollChanged event, which resets
        /// it.
        /// </summary>
        private bool treeViewResetHorizScroll = false;
        /// <summary>
        /// Scroll viewer inside myTreeView, found on the first bring-into-view request and then
        /// reused.
        /// </summary>
        private ScrollViewer treeViewScrollViewer = null;

        /// <summary>
        /// Sets mode before InitializeComponent, takes the App, enables dropping and binds every
        /// command to its handler.
        /// </summary>
        public LoadOnDemandDemoControl()
        {
            mode = 0;
            // Resolved here once; the as-cast yields null when the current application is not of
            // type App.
            myApp = (App.Current) as App;
            InitializeComponent();
            // Without AllowDrop the OnDrop override below would not receive drops made on this
            // control.
            this.AllowDrop = true;

            // All bindings share LoadOnDemandDemo_Enabled, which always answers true, so menu
            // entries stay enabled and each handler refuses with a message when rights or mode
            // forbid the action.
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_AddElement, LoadOnDemandDemo_AddElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_ImportElement, LoadOnDemandDemo_ImportElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_SecuriteElement, LoadOnDemandDemo_SecuriteElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_EditElement, LoadOnDemandDemo_EditElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_uploadAgain, LoadOnDemandDemo_uploadAgain_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_CopyElement, LoadOnDemandDemo_CopyElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_PasteElement, LoadOnDemandDemo_PasteElement_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_AjouterMasterDb, LoadOnDemandDemo_AjouterMasterDb_Executed, LoadOnDemandDemo_Enabled));

            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_DeleteLevel, LoadOnDemandDemo_DeleteLevel_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_AddLevel, LoadOnDemandDemo_AddLevel_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_AddRootLevel, LoadOnDemandDemo_AddRootLevel_Executed, LoadOnDemandDemo_Enabled));
            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_RenameLevel, LoadOnDemandDemo_RenameLevel_Executed, LoadOnDemandDemo_Enabled));

            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_UpdateElement, LoadOnDemandDemo_UpdateElement_Executed, LoadOnDemandDemo_Enabled));

            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_DeleteGroups, LoadOnDemandDemo_DeleteGroups_Executed, LoadOnDemandDemo_Enabled));

            CommandBindings.Add(new CommandBinding(LoadOnDemandDemo_UpdateDirectory, LoadOnDemandDemo_UpdateDirectory_Executed, LoadOnDemandDemo_Enabled));

        }

        /// <summary>
        /// Removes a folder node from its parent's Children, taking either a TreeViewItem (its
        /// Header is used) or the myDirViewModel itself. A node whose Parent is not a
        /// myDirViewModel, such as a root, is left where it is; errors go to AjouteDebug.
        /// </summary>
        public void deleteNode(object source)
        {
            try
            {
                myDirViewModel parent = null;
                myDirViewModel source1 = null;
                // A TreeViewItem here is unwrapped through Header because the tree is bound to
                // view-models, and Children holds view-models, not containers.
                if (source is TreeViewItem)
                {
                    TreeViewItem tv = source as TreeViewItem;
                    if (tv != null)
                    {
                        source1 = tv.Header as myDirViewModel;
                    }
                }
                else
                {
                    source1 = source as myDirViewModel;
                }
                if (source1 != null)
                {
                    // Removing the view-model from the parent's observable Children is what makes
                    // the bound TreeView drop the row.
                    parent = source1.Parent as myDirViewModel;
                    if (parent != null) parent.Children.Remove(source1);
                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("deleteNode error:" + e.Message);
            }
        }

        /// <summary>
        /// Same as deleteNode but for any TreeViewItemViewModel, so it removes items and folders
        /// alike; OnDrop and the delete command use it for items.
        /// </summary>
        public void deleteElement(object source)
        {
            try
            {
                TreeViewItemViewModel source1 = null;
                myDirViewModel parent = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tv = source as TreeViewItem;
                    if (tv != null)
                    {
                        source1 = tv.Header as TreeViewItemViewModel;
                    }
                }
                else
                {
                    source1 = source as TreeViewItemViewModel;
                }
                if (source1 != null)
                {
                    // Only the in-memory node is removed here; the mil entry and the stored data
                    // are left to the caller.
                    parent = source1.Parent as myDirViewModel;
                    if (parent != null) parent.Children.Remove(source1);
                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("deleteElement error:" + e.Message);
            }
        }

        /// <summary>
        /// Inserts a new folder node for newID under the folder given as a TreeViewItem or
        /// myDirViewModel, keeping folders sorted by name and ahead of items, and stores the node
        /// in mil[newID]._tvivm.
        /// </summary>
        public void addNode(object source, int newID)
        {
            try
            {
                myDirViewModel source1 = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tv = source as TreeViewItem;
                    if (tv != null)
                    {
                        source1 = tv.Header as myDirViewModel;
                    }
                }
                else
                {
                    // Any other kind of source leaves source1 null, and the method then does
                    // nothing.
                    if (source is myDirViewModel)
                    {
                        source1 = source as myDirViewModel;
                    }
                }
                if (source1 != null)
                {
                    // When the folder's only child has ID 0, the method returns at once: no node
                    // is inserted and mil[newID]._tvivm is not updated.
                    if (source1.Children != null && source1.Children.Count > 0)
                    {
                        if (source1.Children.Count == 1)
                        {
                            TreeViewItemViewModel tvivm = source1.Children[0];
                            if (tvivm.ID == 0)
                            {
                                return;
                            }
                        }
                    }
                    // Created before the position is searched; the search only decides where it
                    // goes.
                    myDirViewModel newNode = new myDirViewModel(newID, source1, true);
                    bool itAdded = false;
                    // Walks the children in order. Folders (_dirType 1) are compared
                    // case-insensitively by nameAndDuration and the new node goes before the first
                    // one that sorts after it; the first item (_dirType 0) also stops the walk, so
                    // the node never lands among items. Example: children Alpha, Delta (folders)
                    // then clip (item); adding Beta stops at Delta and goes at index 1, adding
                    // Zeta passes both folders and goes at index 2, just before clip.
                    if (source1.Children.Count > 0)
                    {
                        int i = 0;
                        string name1 = myApp.mil[newID].nameAndDuration;
                        while (i < source1.Children.Count)
                        {
                            TreeViewItemViewModel tvm = source1.Children[i];
                            if (tvm != null && tvm._dirType == 1)
                            {
                                string name = myApp.mil[tvm.ID].nameAndDuration;

                                // String.Compare with ignoreCase true, so Beta and beta compare
                                // equal and an equal name does not stop the walk; the new node
                                // then goes after it.
                                if (String.Compare(name1, name, true) < 0)
                                {
                                    source1.Children.Insert(i, newNode);
                                    itAdded = true;
                                    break;
                                }
                            }
                            // Children with any other _dirType are passed over without comparing
                            // or stopping.
                            if (tvm._dirType == 0)
                            {
                                source1.Children.Insert(i, newNode);
                                itAdded = true;
                                break;
                            }
                            i++;
                        }
                    }
                    // Reached when no later folder and no item was found, including an empty
                    // folder, so the node goes last.
                    if (!itAdded)
                    {
                        source1.Children.Add(newNode);
                    }
                    // Keeps the mil entry pointing at its live node; later calls such as
                    // addNode(myApp.mil[id]._tvivm, ...) and the move in OnDrop find the node
                    // through this field.
                    myApp.mil[newID]._tvivm = newNode;
                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("addNode error:" + e.Message);
            }
        }

        /// <summary>
        /// Inserts a new item node for newID, sorted by name among items. If the source is a folder
        /// (_dirType 1) the item goes into it; for any other node it goes into that node's parent
        /// folder, so adding while an item is selected puts the new one beside it.
        /// </summary>
        public void addElement(object source, int newID)
        {
            try
            {
                myDirViewModel source1 = null;
                // Both branches read _dirType from the unwrapped view-model, so a TreeViewItem or
                // a TreeViewItemViewModel can be passed.
                TreeViewItem tv = source as TreeViewItem;
                if (tv != null)
                {
                    TreeViewItemViewModel vm = tv.Header as TreeViewItemViewModel;
                    if (vm._dirType == 1)
                    {
                        source1 = tv.Header as myDirViewModel;
                    }
                    else
                    {
                        source1 = vm.Parent as myDirViewModel;
                    }
                }
                else
                {
                    TreeViewItemViewModel tvivm = source as TreeViewItemViewModel;
                    if (tvivm._dirType == 1)
                    {
                        source1 = tvivm as myDirViewModel;
                    }
                    else
                    {
                        source1 = tvivm.Parent as myDirViewModel;
                    }
                }
                // From here it matches addNode: same early return for a single ID 0 child, then a
                // sorted insert and the _tvivm update.
                if (source1 != null)
                {
                    if (source1.Children != null && source1.Children.Count > 0)
                    {
                        if (source1.Children.Count == 1)
                        {
                            TreeViewItemViewModel tvivm = source1.Children[0];
                            if (tvivm.ID == 0)
                            {
                                return;
                            }
                        }
                    }
                    // Plain TreeViewItemViewModel with source1 as parent; the false flag differs
                    // from the true passed for folders in addNode.
                    TreeViewItemViewModel newNode = new TreeViewItemViewModel(source1, false, newID);
                    bool itAdded = false;
                    if (source1.Children != null && source1.Children.Count > 0)
                    {
                        int i = 0;
                        string name1 = myApp.mil[newID].nameAndDuration;
                        while (i < source1.Children.Count)
                        {
                            TreeViewItemViewModel tvm = source1.Children[i];
                            // Only items (_dirType 0) are compared; folders are skipped, so the
                            // item goes just before the first item whose nameAndDuration sorts
                            // after it, case-insensitively. Example: items a.mp4 and c.mp4, adding
                            // b.mp4 inserts it at the index of c.mp4; adding z.mp4 reaches the
                            // end.
                            if (tvm != null && tvm._dirType == 0)
                            {
                                string name = myApp.mil[tvm.ID].nameAndDuration;

                                if (String.Compare(name1, name, true) < 0)
                                {
                                    source1.Children.Insert(i, newNode);
                                    itAdded = true;
                                    break;
                                }
                            }
                            i++;
                        }
                    }
                    // No later item was found, so the new item is appended after all existing
                    // children.
                    if (!itAdded) source1.Children.Add(newNode);
                    // The move in OnDrop relies on this overwrite: it reads the old node from
                    // _tvivm before calling addElement.
                    myApp.mil[newID]._tvivm = newNode;

                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("addElement error:" + e.Message);
            }
        }

        /// <summary>
        /// Refreshes a node after its data changed, as after a rename: drops cached thumbnail files
        /// when modeServer is 1, clears the node's cached bitmap and assigns its ID again.
        /// </summary>
        public void changeNode(object source, int dou)
        {
            try
            {
                TreeViewItemViewModel source1 = null;
                if (source is TreeViewItem)
                {
                    TreeViewItem tv = source as TreeViewItem;
                    if (tv != null)
                    {
                        source1 = tv.Header as TreeViewItemViewModel;
                    }
                }
                else
                {
                    if (source is TreeViewItemViewModel)
                    {
                        source1 = source as TreeViewItemViewModel;
                    }
                }
                if (source1 != null)
                {
                    int id = source1.ID;

                    // Thumbnails are only removed in this server mode; in other modes only the
                    // in-memory bitmap is reset.
                    if (myApp.TVT.modeServer == 1)
                    {
                        string thumbnailName;
                        // Builds the cache path from the local user directory and the ID, prefixed
                        // by serviceName and an underscore when one is set. Example: ID 42 with an
                        // empty serviceName gives thumbnails\42.jpg; with serviceName svc it gives
                        // thumbnails\svc_42.jpg.
                        if (myApp.serviceName == "")
                        {
                            thumbnailName = myApp.TVT.BraraLinLocalUserDirectory + "\\thumbnails\\" + id.ToString() + ".jpg";
                        }
                        else
                        {
                            thumbnailName = myApp.TVT.BraraLinLocalUserDirectory + "\\thumbnails\\" + myApp.serviceName + "_" + id.ToString() + ".jpg";
                        }
                        // A failed delete is swallowed so the .png and the in-memory reset below
                        // still run.
                        if (System.IO.File.Exists(thumbnailName))
                        {
                            try
                            {
                                System.IO.File.Delete(thumbnailName);
                            }
                            catch { }
                        }

                        // The same path with the extension changed to .png is removed in the same
                        // way, so both image formats are cleared.
                        thumbnailName = thumbnailName.Replace(".jpg", ".png");
                        if (System.IO.File.Exists(thumbnailName))
                        {
                            try
                            {
                                System.IO.File.Delete(thumbnailName);
                            }
                            catch { }
                        }
                    }

                    // A new WeakReference to null drops the cached bitmap, so the next read of the
                    // image has to build it again.
                    source1._weakBitmap = new WeakReference(null);
                    // Assigns the same ID back on purpose so that whatever the ID setter does runs
                    // again for this node.
                    source1.ID = id;
                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("changeNode error:" + e.Message);
            }
        }


        /// <summary>
        /// Deletes the selected folder after a chain of checks, each of which returns with a
        /// message or silently. Top-level folders can only be deleted when their dirType is 2, and
        /// then the whole tree is rebuilt; deeper folders are removed from the tree in place.
        /// </summary>
        private void LoadOnDemandDemo_DeleteLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Refused when a user is logged in, the selected item's type is 1 and
                // ScheduleSettings.name equals that fixed server name.
                if (selMediaItems != 0 && myApp.mil[selMediaItems].type == 1 && myApp.myTVTUser != null && ScheduleSettings.name == "Norraro")
                {
                    MessageBox.Show("Cette fonction n'est pas disponible pour ce serveur.");
                    return;
                }

                // In mode 0 a logged-in user with any of rights slots 49, 50, 52 or 53 nonzero is
                // refused; many command handlers below repeat the same test.
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                // Slot 53 refuses in every mode, not only mode 0.
                if (myApp.myTVTUser != null && myApp.myTVTUser.R.rights[53] != 0)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                // Only folders go on: dirType 1 or 2; a selected item does nothing here.
                if (selMediaItems != 0 && (myApp.mil[selMediaItems].dirType == 1 || myApp.mil[selMediaItems].dirType == 2))
                {
                    // autoriseMediaElement returning true means stop, the reverse of
                    // autoriseMediaItems below, where false means stop.
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    // level 0 marks a top-level folder, the same value that the ancestor walk in
                    // OnDrop stops at.
                    if (myApp.mil[selMediaItems].level == 0)
                    {
                        // Only top-level folders of dirType 2 may be deleted; other top-level
                        // folders get a refusal message.
                        if (myApp.mil[selMediaItems].dirType == 2)
                        {
                            if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                            // Asks for confirmation; any answer other than Yes leaves everything
                            // unchanged.
                            MessageBoxResult res3 = myApp.TVTMessageBox(myApp.TVT.getMessage(1138), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                            if (res3 == MessageBoxResult.Yes)
                            {
                                // The property pane call with a null item and doNotUpdate are both
                                // set before the delete and doNotUpdate again after it, as in the
                                // other delete paths.
                                myApp.openProperties(0, 1, null, 9);
                                myApp.doNotUpdate = true;
                                // The third argument is 0 here, while the other deletions in this
                                // control pass 2.
                                if (myApp.MediaItemsDelete(selMediaItems, false, 0, false))
                                {
                                    myApp.doNotUpdate = true;
                                    selMediaItems = 0;
                                    // A removed root changes the list of heads, so the tree is
                                    // rebuilt instead of patched; the rebuild also clears
                                    // IDForCopy.
                                    initControl(mode, 19);
                                }
                            }
                        }
                        else
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(620));
                        }
                    }
                    else
                    {
                        // A deeper folder is also refused when verifieSiMediasUtilise reports it
                        // in use.
                        if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                        if (myApp.verifieSiMediasUtilise(selMediaItems)) return;
                        MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(113) + myApp.mil[selMediaItems].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                        {
                            myApp.openProperties(0, 1, null, 9);
                            myApp.doNotUpdate = true;
                            // Read before MediaItemsDelete so deleteNode can still reach the node
                            // after the delete call.
                            TreeViewItemViewModel tvm1 = (TreeViewItemViewModel)myApp.mil[selMediaItems]._tvivm;
                            if (myApp.MediaItemsDelete(selMediaItems, false, 2, false))
                            {
                                myApp.doNotUpdate = true;
                                selMediaItems = 0;
                                // The node is taken out of the tree only after MediaItemsDelete
                                // reports success, so a failed delete leaves the tree as it was.
                                deleteNode(tvm1);
                            }
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_DeleteLevel_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Adds a new top-level folder given a name and a server path, then rebuilds the tree and
        /// rescans. Only allowed without a logged-in user and only in mode 1.
        /// </summary>
        private void LoadOnDemandDemo_AddRootLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Any logged-in user is refused here, whatever the rights slots hold.
            if (myApp.myTVTUser != null)
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                return;
            }
            if (mode != 1)
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(1137), myApp.TVT.getMessage(17), MessageBoxButton.OK);
                return;
            }
            string serverName = "";
            string serverPath = "";
            // Three prompts in turn: a Yes/No question, the name, then the path. Cancelling any of
            // them, that is com other than 1, ends without change.
            MessageBoxResult res1 = myApp.TVTMessageBox(myApp.TVT.getMessage(979), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
            if (res1 == MessageBoxResult.Yes)
            {
                AskOneString dlgAsk = new AskOneString(myApp.TVT.getMessage(980), myApp.TVT.getMessage(617), "");
                dlgAsk.Owner = App.Current.MainWindow;
                dlgAsk.ShowDialog();
                if (dlgAsk.com == 1)
                {
                    serverName = dlgAsk.res;
                    dlgAsk = new AskOneString(myApp.TVT.getMessage(981), myApp.TVT.getMessage(617), "");
                    dlgAsk.Owner = App.Current.MainWindow;
                    dlgAsk.ShowDialog();
                    if (dlgAsk.com == 1)
                    {
                        serverPath = dlgAsk.res;
                        // The name and path strings are passed as typed; nothing in this handler
                        // checks them.
                        myApp.addRootDirectory(serverName, serverPath);
                        // The tree is rebuilt so that the new head can appear among the roots that
                        // initControl collects.
                        initControl(mode, 19);
                        // The scan uses mode + 1, here 2, with 0 as the third argument, the same
                        // pair UpdateDirectory uses for a whole-tree scan in that mode.
                        myApp.scanneMediaItemsDirectory(mode + 1, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a subfolder under the selected entry, asking for its name until it is valid or
        /// the dialog is cancelled, then inserts its node in the tree.
        /// </summary>
        private void LoadOnDemandDemo_AddLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same mode 0 rights test as the other handlers, with the slots listed in another
                // order.
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[53] != 0 || myApp.myTVTUser.R.rights[52] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                if (selMediaItems != 0)
                {
                    // Same pair of authorisation calls as the other handlers: the first returning
                    // true or the second returning false stops.
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    AskOneString dlgAsk;
                    bool res;
                    // Repeats the prompt after each invalid name with message 835; only OK with a
                    // name accepted by valideNomDirectory, or a cancel, leaves the loop.
                    while (true)
                    {
                        dlgAsk = new AskOneString(myApp.TVT.getMessage(616), myApp.TVT.getMessage(617), "");
                        dlgAsk.Owner = App.Current.MainWindow;
                        dlgAsk.ShowDialog();
                        if (dlgAsk.com != 1)
                        {
                            break;
                        }
                        res = myApp.valideNomDirectory(dlgAsk.res, true);
                        if (res)
                        {
                            break;
                        }
                        myApp.TVTMessageBox(myApp.TVT.getMessage(835));
                    }
                    // After the loop com tells the two exits apart: 1 means a valid name was
                    // entered.
                    if (dlgAsk.com == 1)
                    {
                        // Returns the new folder's ID, used directly as the key for addNode.
                        int resultat = myApp.createMediaItemsDirectory(selMediaItems, mode, dlgAsk.res, true);
                        // addNode only acts when the selected entry's node is a myDirViewModel;
                        // for any other node the folder is created but no row is added until the
                        // tree is rebuilt.
                        addNode(myApp.mil[selMediaItems]._tvivm, resultat);
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_AddLevel_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Renames the selected folder or item after the same checks as DeleteLevel, refusing
        /// top-level entries and entries in use, then refreshes the node. Any exception is
        /// swallowed without a message or log.
        /// </summary>
        private void LoadOnDemandDemo_RenameLevel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Same server-name refusal as in DeleteLevel.
                if (selMediaItems != 0 && myApp.mil[selMediaItems].type == 1 && myApp.myTVTUser != null && ScheduleSettings.name == "Norraro")
                {
                    MessageBox.Show("Cette fonction n'est pas disponible pour ce serveur.");
                    return;
                }
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                // Slot 53 again refuses in every mode.
                if (myApp.myTVTUser != null && myApp.myTVTUser.R.rights[53] != 0)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                if (selMediaItems != 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    // Top-level entries cannot be renamed and get message 278.
                    if (myApp.mil[selMediaItems].level == 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(278));
                        return;
                    }
                    // Entries reported in use are refused before the dialog opens.
                    if (myApp.verifieSiMediasUtilise(selMediaItems)) return;
                    AskOneString dlgAsk;
                    while (true)
                    {
                        // The dialog is prefilled with the current name; invalid names bring up
                        // message 835 and the dialog again.
                        dlgAsk = new AskOneString(myApp.TVT.getMessage(622), myApp.TVT.getMessage(623), myApp.mil[selMediaItems].name);
                        dlgAsk.Owner = App.Current.MainWindow;
                        dlgAsk.ShowDialog();
                        if (dlgAsk.com != 1)
                        {
                            break;
                        }
                        bool res = myApp.valideNomDirectory(dlgAsk.res, true);
                        if (res)
                        {
                            break;
                        }
                        myApp.TVTMessageBox(myApp.TVT.getMessage(835));
                    }
                    if (dlgAsk.com == 1)
                    {
                        // Renames through the App first, and only then refreshes the node.
                        myApp.renameMediaItems(selMediaItems, mode, dlgAsk.res);
                        // changeNode removes the cached thumbnails and re-runs the ID setter so
                        // the row shows the new data; its second argument is 2 here.
                        changeNode(myApp.mil[selMediaItems]._tvivm, 2);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Command entry point; forwards to the public overload so other code can run the same
        /// deletion without event arguments.
        /// </summary>
        private void LoadOnDemandDemo_DeleteGroups_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadOnDemandDemo_DeleteGroups_Executed();
        }

        /// <summary>
        /// Deletes the selected item (dirType 0 only). An item in use needs an extra confirmation
        /// and is refused for users without the needed rights; before deleting, open editing
        /// windows of the current mode are cleared.
        /// </summary>
        public void LoadOnDemandDemo_DeleteGroups_Executed()
        {
            try
            {
                if (selMediaItems != 0 && myApp.mil[selMediaItems].type == 1 && myApp.myTVTUser != null && ScheduleSettings.name == "Norraro")
                {
                    MessageBox.Show("Cette fonction n'est pas disponible pour ce serveur.");
                    return;
                }

                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }

                // Folders are excluded here; they are deleted by DeleteLevel.
                if (selMediaItems != 0 && myApp.mil[selMediaItems].dirType == 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    // testeSiMediaItemUtilise takes a list, so the single ID is wrapped in one.
                    List<int> lid = new List<int>();
                    lid.Add(selMediaItems);

                    // An item in use is not refused outright; who may go on depends on the branch
                    // below.
                    if (myApp.testeSiMediaItemUtilise(lid))
                    {
                        // With no logged-in user, or as masterAdmin, a Yes to message 2312 is
                        // enough to continue.
                        if (myApp.myTVTUser == null || myApp.masterAdmin)
                        {
                            MessageBoxResult res0 = myApp.TVTMessageBox(myApp.TVT.getMessage(2312), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                            if (res0 != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        else
                        {
                            // Otherwise a user with bit 1 of flag set or rights slot 41 nonzero
                            // gets the same question; anyone else gets message 2313 and stops.
                            if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 1 || myApp.myTVTUser.R.rights[41] != 0)
                            {
                                MessageBoxResult res0 = myApp.TVTMessageBox(myApp.TVT.getMessage(2312), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                                if (res0 != MessageBoxResult.Yes)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                myApp.TVTMessageBox(myApp.TVT.getMessage(2313));
                                return;
                            }
                        }
                    }
                    // Final confirmation showing the item's name; anything but Yes stops without
                    // change.
                    MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(113) + myApp.mil[selMediaItems].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Each mode clears the windows that could be showing the item: mode 4 the
                        // page editor, mode 5 the database and wayfinding windows, mode 1 the
                        // question and cinema windows.
                        if (mode == 4)
                        {
                            myApp.openPageEdit(0, "", false, 0, true);
                        }
                        if (mode == 5)
                        {
                            if (myApp.wBDDWindow != null) myApp.wBDDWindow.clearAll();
                            if (myApp.wWayFindingWindow != null) myApp.wWayFindingWindow.clearAll();
                        }
                        if (mode == 1)
                        {
                            if (myApp.wQuestionWindow != null)
                            {
                                myApp.wQuestionWindow.clearAll();
                            }
                            if (myApp.wCinemaWindow != null)
                            {
                                myApp.wCinemaWindow.clearAll();
                            }
                        }
                        // The ID is copied because selMediaItems is reset below.
                        int id = selMediaItems;
                        TreeViewItemViewModel tvm1 = (TreeViewItemViewModel)myApp.mil[id]._tvivm;
                        myApp.doNotUpdate = true;
                        // The node is removed from the tree before MediaItemsDelete is called, the
                        // reverse of the order in DeleteLevel.
                        deleteElement(tvm1);
                        // Only on success are selection, change tracking and both property panes
                        // reset.
                        if (myApp.MediaItemsDelete(id, false, 2, false))
                        {
                            // The follow-up calls reset the App's ready-to-test flag and change
                            // counter and reopen the properties and ID parameter panes with no
                            // item.
                            selMediaItems = 0;
                            myApp.metReadyToTestAFalse();
                            myApp.changesDetected = 0;
                            myApp.doNotUpdate = true;
                            myApp.openProperties(0, 1, null, 9);
                            myApp.openIDParameters(0, 1, 0, 1);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a new entry in the selected folder; what is created depends on mode: a page in
        /// mode 4, a design in mode 0, nothing in mode 5, otherwise a media item placed in the tree
        /// and shown in its property pane.
        /// </summary>
        private void LoadOnDemandDemo_AddElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
                if (selMediaItems != 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    // Mode 4 goes to creePage(0) and does not touch the tree here.
                    if (mode == 4)
                    {
                        myApp.creePage(0);
                    }
                    else
                    {

                        int newID = 0;
                        // In mode 0 the new ID comes back through the ref parameter of
                        // createDesign, and only a true result opens the properties and selects
                        // it; addElement is not called on this path.
                        if (mode == 0)
                        {
                            string rep = "";
                            if (myApp.createDesign(ref rep, ref newID, 0))
                            {
                                MediaItems mi = myApp.mil[newID];
                                myApp.openProperties(5, 1, mi, 15);
                                myselectItem(mi);
                            }
                        }
                        else
                        {
                            // Mode 5 gets message 2359 instead of creating anything.
                            if (mode == 5)
                            {
                                myApp.TVTMessageBox(myApp.TVT.getMessage(2359));
                                return;
                            }
                            // createMediaItems returns the new ID, and 0 means nothing was
                            // created, so the tree and panes are left alone.
                            newID = myApp.createMediaItems(selMediaItems, mode);
                            if (newID != 0)
                            {
                                // The selected entry's node is the target; addElement puts the new
                                // item inside it when it is a folder, or beside it otherwise.
                                addElement(myApp.mil[selMediaItems]._tvivm, newID);
                                MediaItems mi = myApp.mil[newID] as MediaItems;
                                // Reports the change for the new item through its compteur, the
                                // same ID that is used as the key in mil.
                                myApp.finChangementPourMediaItem(0, 2, mi.compteur, 4);
                                // Picks the property pane for the mode: 4 for mode 1, 6 for mode
                                // 3, 11 for mode 4, 16 for mode 5, and 5 for mode 2 or any other
                                // value.
                                switch (mode)
                                {
                                    case 1: myApp.openProperties(4, 1, mi, 16); break;
                                    case 2:
                                    default: myApp.openProperties(5, 1, mi, 15); break;
                                    case 3: myApp.openProperties(6, 1, mi, 17); break;
                                    case 4: myApp.openProperties(11, 1, mi, 18); break;
                                    case 5: myApp.openProperties(16, 1, mi, 19); break;
                                }
                                myselectItem(mi);
                            }
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_AddElement_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Imports into the selected folder: mode 4 creates a page, mode 1 imports a media item and
        /// shows its properties, and any other mode does nothing.
        /// </summary>
        private void LoadOnDemandDemo_ImportElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
                if (selMediaItems != 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    switch (mode)
                    {
                        case 4: myApp.creePage(0); break;
                        case 1:
                            // The null third argument differs from OnDrop, which passes a dropped
                            // file path in the same place; a result of 0 means nothing was
                            // imported.
                            int newID = myApp.importMediaItems(selMediaItems, mode, null, true);
                            if (newID != 0)
                            {
                                MediaItems mi = myApp.mil[newID] as MediaItems;
                                myselectItem(mi);
                                // When the main window W1 exists, its tab control is moved to the
                                // second properties tab before the pane is filled.
                                if (myApp.W1 != null) myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
                                myApp.openProperties(4, 1, mi, 16);
                            }
                            break;
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_ImportElement_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Opens the SecuriteDossier dialog for the selected folder in mode 1; a logged-in user
        /// must have bit 1 of flag set.
        /// </summary>
        private void LoadOnDemandDemo_SecuriteElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
                if (selMediaItems != 0)
                {
                    // Bit 1 of flag clear means refused; with no user logged in, the test is
                    // skipped.
                    if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;
                    }
                    // Only mode 1 folders (dirType 1) open the dialog; mode 4 and every other mode
                    // do nothing.
                    switch (mode)
                    {
                        case 4: break;
                        case 1:
                            if (selMediaItems != 0 && myApp.mil[selMediaItems].dirType == 1)
                            {
                                SecuriteDossier dlgAsk = new SecuriteDossier(myApp.mil[selMediaItems]);
                                dlgAsk.Owner = App.Current.MainWindow;
                                dlgAsk.ShowDialog();
                            }
                            break;
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_SecuriteElement_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Only records the selected ID in IDForCopy; nothing is copied until the paste command
        /// runs, and top-level entries are refused.
        /// </summary>
        private void LoadOnDemandDemo_CopyElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                return;
            }
            if (selMediaItems != 0)
            {
                // Refuses top-level entries (level 0) with a fixed English message rather than one
                // of the App's message texts.
                if (myApp.mil[selMediaItems].level == 0)
                {
                    System.Windows.MessageBox.Show("you cannot copy root level!");
                    return;
                }
                // Overwrites any earlier copy; the ID stays set until another copy or an
                // initControl rebuild.
                IDForCopy = selMediaItems;
            }
        }

        /// <summary>
        /// Menu entry point; source keeps its default 0, so the default database template is used.
        /// </summary>
        private void LoadOnDemandDemo_AjouterMasterDb_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ajouteMasterDb();
        }

        /// <summary>A new database (a folder and its masterDb.xml) in the selected folder: a copy of database source, or of the default one.</summary>
        public void ajouteMasterDb(int source = 0)
        {
            // The template is read before the name is asked, so a missing template stops the
            // command before the dialog opens.
            try
            {
                if (selMediaItems != 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;

                    // A nonzero source uses that entry's full name; 0 uses the fixed relative path
                    // of the default masterdb.xml.
                    string filepath = source != 0 ? myApp.getFullName(source, true) : "misc\\Databases\\_default\\masterdb.xml";
                    string content = myApp.loadFile(filepath, 0, true);
                    // A null or empty result counts as not found; the message names the default
                    // path even when a source ID was given.
                    if (content == null || content == "")
                    {
                        System.Windows.MessageBox.Show("cannot find masterDB on server! (misc\\Databases\\_default\\masterdb.xml)");
                        return;
                    }
                    // Unlike AddLevel, an invalid name ends the command after message 835 instead
                    // of asking again.
                    AskOneString dlgAsk;
                    dlgAsk = new AskOneString(myApp.TVT.getMessage(2402), myApp.TVT.getMessage(2404), "");
                    dlgAsk.Owner = App.Current.MainWindow;
                    dlgAsk.ShowDialog();

                    if (dlgAsk.com == 1)
                    {
                        bool res = myApp.valideNomDirectory(dlgAsk.res, true);
                        if (!res)
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(835));
                            return;
                        }
                        // Refuses a name already used by a database folder directly under the
                        // selected folder: level equal to the selected ID, dirType 1 and type 5,
                        // compared case-sensitively on Name.
                        foreach (int idmi in myApp.mil.Keys)
                        {
                            if (myApp.mil[idmi].level == selMediaItems && myApp.mil[idmi].dirType == 1 && myApp.mil[idmi].type == 5)
                            {
                                if (myApp.mil[idmi].Name == dlgAsk.res)
                                {
                                    System.Windows.MessageBox.Show(myApp.TVT.getMessage(1627));
                                    return;
                                }
                            }
                        }
                        // Creates the folder and adds its node, then creates inside it an entry of
                        // type 5 named masterDb.xml that will hold the copy.
                        int resultat = myApp.createMediaItemsDirectory(selMediaItems, mode, dlgAsk.res, true);
                        addNode(myApp.mil[selMediaItems]._tvivm, resultat);
                        // creer fichier
                        int newID = myApp.createMediaItems(resultat, 5, null, "masterDb.xml", 0, true);
                        // A nonzero ID means the file entry exists; its title is set to the folder
                        // name and saved before any file content is written.
                        if (newID != 0)
                        {
                            myApp.mil[newID].title = dlgAsk.res;
                            myApp.updateModifsMediaItems(myApp.mil[newID]);

                            // The template text read earlier is written to the new entry's server
                            // path, so the new database starts as a copy of the template.
                            string filenameServer = myApp.getFullName(newID);
                            myApp.saveFile(filenameServer, 0, content, 1);

                            // The file's node goes under the new folder's node, which addNode
                            // stored in mil[resultat]._tvivm.
                            addElement(myApp.mil[resultat]._tvivm, newID);
                            myselectItem(myApp.mil[newID]);
                            myApp.openProperties(16, 5, myApp.mil[newID], 20);
                            // Opens the database window and loads the new entry into it when the
                            // window exists.
                            myApp.openBDDWindow(true, true);
                            if (myApp.wBDDWindow != null)
                            {
                                myApp.wBDDWindow.loadXMLFormID(newID);
                            }
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_AddLevel_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// Pastes the entry recorded by the copy command into the selected folder. Mode 1 copies
        /// items and folders and patches the tree; modes 0 and 5 copy whole folders through a
        /// rescan; mode 5 also copies single items; every other case shows message 884.
        /// </summary>
        private void LoadOnDemandDemo_PasteElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                    return;
                }
                // Both a selection and a copied ID are needed; otherwise the command does nothing.
                if (selMediaItems != 0 && IDForCopy != 0)
                {
                    if (myApp.autoriseMediaElement(selMediaItems)) return;
                    if (!myApp.autoriseMediaItems(myApp.mil[selMediaItems], true)) return;
                    if (mode == 1)
                    {
                        // Copying a folder asks for confirmation with its name first; items are
                        // copied without asking.
                        if (myApp.mil[IDForCopy].dirType == 1)
                        {
                            MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(1389) + " " + myApp.mil[IDForCopy].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                            if (res != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                        // Returns the new entry's ID, or 0 when nothing was copied, in which case
                        // the tree and panes stay as they are.
                        int newID = myApp.copyMediaItem(selMediaItems, IDForCopy, mode, true);
                        if (newID != 0)
                        {
                            // The copied entry's dirType picks the insertion: a folder node via
                            // addNode, an item node via addElement.
                            if (myApp.mil[IDForCopy].dirType == 1)
                            {
                                addNode(myApp.mil[selMediaItems]._tvivm, newID);
                                // The new folder's node is added empty and then filled by a scan
                                // in mode 8 limited to the new ID, the same single-folder scan
                                // that UpdateDirectory uses in mode 1.
                                myApp.scanneMediaItemsDirectory(8, 0, newID);
                            }
                            else
                            {
                                addElement(myApp.mil[selMediaItems]._tvivm, newID);
                            }
                            myselectItem(myApp.mil[newID]);
                            // Folders open pane 12 unless nePasAfficherLesProprietes is set; items
                            // always open pane 4.
                            if (myApp.mil[newID].dirType == 1)
                            {
                                if (!myApp.nePasAfficherLesProprietes)
                                {
                                    myApp.openProperties(12, 1, myApp.mil[newID], 19);
                                }
                            }
                            else
                            {
                                myApp.openProperties(4, 1, myApp.mil[newID], 20);
                            }
                        }
                    }
                    else
                    {
                        // In modes 0 and 5 a copied folder is duplicated with
                        // copyMediaItemDirectory and a scan with mode + 1 limited to the result;
                        // the tree is not patched here, and message 2344 follows whether or not
                        // the copy returned an ID.
                        if ((mode == 0 || mode == 5) && myApp.mil[IDForCopy].dirType == 1)
                        {
                            MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(2343) + " " + myApp.mil[IDForCopy].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                            if (res != MessageBoxResult.Yes)
                            {
                                return;
                            }
                            int resultat = myApp.copyMediaItemDirectory(selMediaItems, IDForCopy, mode);
                            if (resultat != 0) myApp.scanneMediaItemsDirectory(1 + mode, 0, resultat);
                            myApp.TVTMessageBox(myApp.TVT.getMessage(2344));
                            return;
                        }

                        // In mode 5 a single item is copied with copyMediaItem and inserted with
                        // addElement, as in mode 1.
                        if (mode == 5)
                        {
                            int newID = myApp.copyMediaItem(selMediaItems, IDForCopy, mode, true);
                            if (newID != 0)
                            {
                                addElement(myApp.mil[selMediaItems]._tvivm, newID);
                                myselectItem(myApp.mil[newID]);
                                myApp.openProperties(16, 5, myApp.mil[newID], 20);
                            }
                            return;
                        }

                        // Every other mode and entry combination lands here and only shows message
                        // 884.
                        MessageBox.Show(myApp.TVT.getMessage(884));

                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVT.AjouteDebug("LoadOnDemandDemo_AddElement_Executed error:" + ec.Message);
            }
        }

        /// <summary>
        /// For an entry that is not encoded (encoded 0) only mode 5 acts, importing the copied
        /// database into the open database window; encoded entries are uploaded again after a
        /// confirmation.
        /// </summary>
        private void LoadOnDemandDemo_uploadAgain_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                return;
            }
            // Everything below runs inside a try whose catch is empty, so a failure ends the
            // command without a message.
            if (selMediaItems != 0)
            {
                try
                {
                    MediaItems mi = myApp.mil[selMediaItems];
                    // encoded 0 leads to the database import branch in mode 5 and to message 1945
                    // in every other mode.
                    if (mi.encoded == 0)
                    {
                        if (mode == 5)
                        {
                            try
                            {
                                if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
                                {
                                    myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                                    return;
                                }
                                if (selMediaItems != 0 && IDForCopy != 0)
                                {
                                    // The import only happens when the database window is open and
                                    // shows the selected ID, with the copied ID as the source.
                                    if (myApp.wBDDWindow != null && selMediaItems == myApp.wBDDWindow.ID)
                                    {
                                        myApp.wBDDWindow.importeDatabase(IDForCopy);
                                    }
                                }
                            }
                            catch (Exception ec)
                            {
                                myApp.TVT.AjouteDebug("LoadOnDemandDemo_AddElement_Executed error:" + ec.Message);
                            }
                        }
                        else
                        {
                            myApp.TVTMessageBox(myApp.TVT.getMessage(1945));
                        }
                    }
                    else
                    {
                        // Entries with a nonzero encoded value are uploaded again by reUpload
                        // after a Yes to message 1946.
                        MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(1946), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                        if (res != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        myApp.reUpload(mi);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs the same action as a double click on the selected entry.
        /// </summary>
        private void LoadOnDemandDemo_EditElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                return;
            }
            if (selMediaItems != 0)
            {
                try
                {
                    MediaItems mi = myApp.mil[selMediaItems];
                    // The mil lookup and handleDoubleClick sit inside a try with an empty catch.
                    myApp.handleDoubleClick(mi);  
                }
                catch { }
            }
        }

        /// <summary>
        /// Rebuilds the low-resolution file of the selected entry; only mode 1 acts, after
        /// autorise(35).
        /// </summary>
        private void LoadOnDemandDemo_UpdateElement_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mode == 0 && myApp.myTVTUser != null && (myApp.myTVTUser.R.rights[49] != 0 || myApp.myTVTUser.R.rights[50] != 0 || myApp.myTVTUser.R.rights[52] != 0 || myApp.myTVTUser.R.rights[53] != 0))
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                return;
            }
            if (selMediaItems != 0)
            {
                // Every mode other than 1 returns here, before the autorise check.
                if (mode != 1) return;
                if (mode == 1 && !myApp.autorise(35, true)) return;

                // When chercheSiDoitCrypterVideo is true the user must confirm message 1948 first.
                if (myApp.chercheSiDoitCrypterVideo(selMediaItems))
                {
                    MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(1948), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                    if (res != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                // The two flags are passed as false and true.
                myApp.createLowResFile(myApp.mil[selMediaItems], false, true);
            }
        }

        /// <summary>
        /// Rescans from storage: normally the whole tree in mode + 1, but only the selected folder
        /// in mode 1 (scan mode 8) or mode 5 (scan mode 9). Example: mode 2 calls
        /// scanneMediaItemsDirectory(3, 0, 0); mode 1 with folder 17 selected calls it with (8, 0,
        /// 17).
        /// </summary>
        private void LoadOnDemandDemo_UpdateDirectory_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            int filterVideoSingle = 0;
            int mode2 = mode + 1;
            // The selected entry only narrows the scan when it is a folder, dirType 1 or 2; with
            // an item selected the whole tree is rescanned.
            if (mode == 1 && selMediaItems != 0 && (myApp.mil[selMediaItems].dirType == 1 || myApp.mil[selMediaItems].dirType == 2))
            {
                filterVideoSingle = selMediaItems;
                mode2 = 8;
            }
            if (mode == 5 && selMediaItems != 0 && (myApp.mil[selMediaItems].dirType == 1 || myApp.mil[selMediaItems].dirType == 2))
            {
                filterVideoSingle = selMediaItems;
                mode2 = 9;
            }
            // Runs without rights checks, unlike the other handlers.
            myApp.scanneMediaItemsDirectory(mode2, 0, filterVideoSingle);
        }

        /// <summary>
        /// Shared can-execute handler; it always sets true.
        /// </summary>
        private void LoadOnDemandDemo_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Expands and scrolls to the item whose Name matches and collapses every other item it
        /// visits. Items that are not TreeViewItem containers are looked up through the item
        /// container generator; items with no generated container are skipped.
        /// </summary>
        public void JumpToNode(TreeViewItem tvi, string NodeName)
        {
            // Matches on the element's Name and not on the view-model's name.
            if (tvi.Name == NodeName)
            {
                tvi.IsExpanded = true;
                tvi.BringIntoView();
                return;
            }
            else
            {
                // Every node visited on the way is collapsed before its children are checked.
                tvi.IsExpanded = false;
                if (tvi.HasItems)      // HasItems = HasChildNodes Here
                {
                    foreach (object child in tvi.Items)
                    {
                        // Children bound from view-models are not containers, so ContainerFromItem
                        // is used; it gives null for rows that have not been generated, and such
                        // children are skipped.
                        TreeViewItem childNode = child as TreeViewItem ?? tvi.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                        if (childNode != null) JumpToNode(childNode, NodeName);

                    }
                }
            }
        }

        /// <summary>
        /// Handles drops on the tree. The target folder is the one under the mouse, or the App's
        /// selected level when the drop point carries no ID. In mode 1, dropped files are imported
        /// into it; otherwise a drag payload moves an item (type 1) or a folder (type 10) there,
        /// asking first and updating the tree nodes. Errors are shown in a message box.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            // The base handler runs first; the rest happens after it.
            base.OnDrop(e);
            try
            {
                int dirID = 0;
                // The item templates carry the entry ID in the Tag of their TextBlock and Image,
                // which is how the drop point is turned into an ID here and in the mouse handlers.
                DependencyObject dpo = myTreeView.InputHitTest(e.GetPosition(myTreeView)) as DependencyObject;

                // An Image hit overwrites an ID taken from a TextBlock, though one hit element
                // cannot be both.
                if (dpo is TextBlock)
                {
                    TextBlock tb = dpo as TextBlock;
                    if (tb != null && tb.Tag != null)
                    {
                        dirID = (int)tb.Tag;
                    }
                }

                if (dpo is Image)
                {
                    Image im = dpo as Image;
                    if (im != null && im.Tag != null)
                    {
                        dirID = (int)im.Tag;
                    }
                }

                // No tagged element under the mouse means the drop goes to the level the App
                // reports as selected for this mode; a result of 0 ignores the drop.
                if (dirID == 0)
                {
                    dirID = myApp.getSelectedLevel(mode);
                }

                if (dirID != 0)
                {
                    // A file drop arrives as an array of paths under the FileDrop format.
                    string[] files = e.Data.GetData("FileDrop") as string[];
                    // Files are only imported in mode 1; a file drop in any other mode falls
                    // through to the payload branch, which finds no payload and does nothing.
                    if (files != null && files.ToList().Count > 0 && mode == 1)
                    {
                        // The rights check runs on the target folder once, before any file is
                        // imported.
                        if (!myApp.autoriseMediaItems(myApp.mil[dirID], true)) return;
                        // The first file is imported with true and decides everything: if it
                        // returns 0 the other files are not imported.
                        int res = myApp.importMediaItems(dirID, mode, files[0], true);
                        if (res != 0)
                        {
                            List<string> lesFichiers = files.ToList();
                            // The remaining files are imported with false, and their new IDs are
                            // not used.
                            if (lesFichiers.Count > 1)
                            {
                                for (int i = 1; i < lesFichiers.Count; i++)
                                {
                                    int newID = myApp.importMediaItems(dirID, mode, lesFichiers[i], false);
                                }
                            }
                            // The first imported entry is the one selected and shown in the
                            // property pane.
                            MediaItems mi = myApp.mil[res] as MediaItems;
                            myselectItem(mi);
                            if (myApp.W1 != null) myApp.W1.myTabControlW1.SelectedItem = myApp.W1.tabProperties2;
                            myApp.openProperties(4, 1, mi, 16);
                        }
                    }
                    else
                    {
                        myDragAndDropClass mdd = null;
                        // The payload is read as a serialized string first and deserialized; when
                        // that gives null, the object format is tried directly.
                        if (e.Data.GetDataPresent(DataFormats.Serializable))
                        {
                            string xmlString = e.Data.GetData(DataFormats.Serializable) as string;
                            if (xmlString != null)
                            {
                                mdd = new myDragAndDropClass();
                                mdd = (myDragAndDropClass)myApp.TVT.DeserializeObjectStringOrNull(xmlString, mdd);
                            }
                        }
                        if (mdd == null)
                        {
                            mdd = e.Data.GetData(typeof(myDragAndDropClass)) as myDragAndDropClass;
                        }
                        if (mdd != null)
                        {
                            // A drop on an item is redirected to the item's parent folder through
                            // its level field.
                            if (myApp.mil[dirID].dirType == 0)
                            {
                                dirID = myApp.mil[dirID].level;
                            }

                            // Payload types come from the left-button handler: 1 for an item, 10
                            // for a folder; any other type is ignored.
                            switch (mdd.type)
                            {
                                // Item move: only mil types 1, 4 and 0 may move, and a drop into
                                // the folder it already sits in does nothing.
                                case 1:
                                    myFirstDragObject mf = mdd.mf;
                                    if (mf != null && mf.type != -1 && mf.id != null && mf.id.Count > 0)
                                    {
                                        int id = mf.id[0];
                                        if (myApp.mil[id].type != 1 && 
                                            myApp.mil[id].type != 4 && 
                                            myApp.mil[id].type != 0)
                                        {
                                            return;
                                        }
                                        // level holds the ID of the item's current folder, so
                                        // comparing it with dirID detects a move to the same
                                        // place.
                                        int currentID = myApp.mil[id].level;
                                        if (currentID == dirID)
                                        {
                                            return;
                                        }
                                        // autorise(36) gates both kinds of move, and then the user
                                        // must confirm message 894 with the item's name.
                                        if (!myApp.autorise(36, false)) return;
                                        MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(894) + " " + myApp.mil[id].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                                        if (res != MessageBoxResult.Yes)
                                        {
                                            return;
                                        }
                                        // The fixed server-name refusal here looks at the moved
                                        // item's type, while the folder move below looks at the
                                        // target's type.
                                        if (myApp.mil[id].type == 1 && myApp.myTVTUser != null && ScheduleSettings.name == "Norraro")
                                        {
                                            MessageBox.Show("Cette fonction n'est pas disponible pour ce serveur.");
                                            return;
                                        }
                                        // Moves the data first; the tree is only changed when
                                        // MediaItemsMove returns true.
                                        if (myApp.MediaItemsMove(id, dirID))
                                        {
                                            // The old node is read before addElement, because
                                            // addElement replaces mil[id]._tvivm with the new
                                            // node.
                                            TreeViewItemViewModel tvm1 = (TreeViewItemViewModel)myApp.mil[id]._tvivm;
                                            TreeViewItemViewModel tvm2 = (TreeViewItemViewModel)myApp.mil[dirID]._tvivm;

                                            // The item is added under the target folder before its
                                            // old node is removed from the previous parent.
                                            addElement(tvm2, id);
                                            deleteElement(tvm1);
                                        }
                                    }
                                    break;
                                // Folder move: same type filter, and top-level folders and drops
                                // onto the dragged folder itself are refused.
                                case 10:
                                    myFirstDragObject mf2 = mdd.mf;
                                    if (mf2 != null && mf2.type != -1 && mf2.id != null && mf2.id.Count > 0)
                                    {
                                        int id = mf2.id[0];
                                        int currentID = 0;
                                        if (myApp.mil[id].type != 1 && myApp.mil[id].type != 4 && myApp.mil[id].type != 0)
                                        {
                                            return;
                                        }
                                        // Top-level folders (level 0) cannot be moved at all.
                                        if (myApp.mil[id].level == 0)
                                        {
                                            return;
                                        }

                                        // Here the same-parent test comes after the confirmation,
                                        // not before it as in the item move.
                                        if (id == dirID)
                                        {
                                            return;
                                        }

                                        if (!myApp.autorise(36, false)) return;
                                        MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(894) + " " + myApp.mil[id].name + " ?", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                                        if (res != MessageBoxResult.Yes)
                                        {
                                            return;
                                        }

                                        currentID = myApp.mil[id].level;
                                        if (currentID == dirID)
                                        {
                                            return;
                                        }

                                        // Refused when a user is logged in, the target folder's
                                        // type is 1 and ScheduleSettings.name equals the fixed
                                        // server name.
                                        if (myApp.mil[dirID].type == 1 && myApp.myTVTUser != null && ScheduleSettings.name == "Norraro")
                                        {
                                            MessageBox.Show("Cette fonction n'est pas disponible pour ce serveur.");
                                            return;
                                        }

                                        // Walks up from the target through level until reaching a
                                        // top-level folder, refusing with message 893 if the
                                        // dragged folder is met, so a folder cannot be moved into
                                        // its own subtree. Example: target 30 with parent 20, 20
                                        // with parent 10, 10 at level 0, dragging 10: t goes to
                                        // 20, then to 10, which equals id, so the move is refused.
                                        int t = dirID;
                                        do
                                        {
                                            if (myApp.mil[t].level == 0)
                                            {
                                                break;
                                            }
                                            t = myApp.mil[t].level;
                                            if (t == id)
                                            {
                                                myApp.TVTMessageBox(myApp.TVT.getMessage(893));
                                                return;
                                            }

                                        } while (true);

                                        // The tree changes only when MediaItemsMoveDir returns
                                        // true.
                                        if (myApp.MediaItemsMoveDir(id, dirID))
                                        {
                                            // The moved folder is marked collapsed before its node
                                            // is rebuilt under the new parent.
                                            myApp.mil[id].IsExpanded = false;
                                            TreeViewItemViewModel tvm1 = (TreeViewItemViewModel)myApp.mil[id]._tvivm;
                                            TreeViewItemViewModel tvm2 = (TreeViewItemViewModel)myApp.mil[dirID]._tvivm;

                                            // As with items, the new node is inserted before the
                                            // old one is removed; tvm1 was read before addNode
                                            // replaced _tvivm.
                                            addNode(tvm2, id);
                                            deleteNode(tvm1);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                myApp.TVTMessageBox("LoadOnDemand OnDrop error: " + ec.Message);
            }
        }

        /// <summary>
        /// Rebuilds the tree for mode1: clears the copy, the selection and the old binding, trims
        /// the shared context menu for that mode, collects the root folder IDs, and binds a new
        /// view-model. The special argument is not read in this method.
        /// </summary>
        public void initControl(int mode1, int special)
        {
            // Any pending copy is dropped on every rebuild, so paste needs a new copy afterwards.
            IDForCopy = 0;
            mode = mode1;
            myTreeView.DataContext = null;
            myTreeView.ItemsSource = null;
            myTreeView.Tag = null;
            selMediaItems = 0;

            // Context menu from this control's resources; the same instance is changed by every
            // call, so entries removed here stay removed from it.
            ContextMenu cm1 = this.Resources["SchedulerGroupsContextMenu1"] as ContextMenu;
            List<int> myLevelsHead = new List<int>();
            int begLevel = 0;
            int ii;
            int startID;
            // Roots per mode: the App's starting level (1 for mode 1, 0 for mode 2 and the
            // default, including mode 0, then 3, 4, 5), plus up to five folder IDs from the user's
            // rights slots, each kept only when it is a key of mil.
            switch (mode)
            {
                case 1:
                    if (cm1 != null)
                    {
                        // Walks backwards so that removing an entry does not shift the entries
                        // still to be checked.
                        for (int i = cm1.Items.Count - 1; i >= 0; i--)
                        {
                            MenuItem mi = cm1.Items[i] as MenuItem;
                            if (mi != null)
                            {
                                if (mi.Name == "MenuAjouterMasterDb") cm1.Items.Remove(mi);
                                if (mi.Name == "MenuConvertirMasterDb") cm1.Items.Remove(mi);
                            }
                        }
                    }
                    begLevel = myApp.getStartingLevel(1);
                    if (begLevel != 0) myLevelsHead.Add(begLevel);
                    if (myApp.myTVTUser != null)
                    {
                        // Mode 1 reads rights slots 480, 482, 484, 486 and 488; a nonzero slot
                        // holds a folder ID.
                        startID = 480;
                        for (ii = 0; ii < 10; ii += 2)
                        {
                            if (myApp.myTVTUser.R.rights[startID + ii] != 0)
                            {
                                begLevel = myApp.myTVTUser.R.rights[startID + ii];
                                if (myApp.mil.ContainsKey(begLevel)) myLevelsHead.Add(begLevel);
                            }
                        }
                    }
                    // Mode 1 also adds every top-level entry with dirType 2 and type 1, the same
                    // kind of root that DeleteLevel can delete.
                    foreach (int id in myApp.mil.Keys)
                    {
                        if (myApp.mil[id].level == 0 && myApp.mil[id].dirType == 2 && myApp.mil[id].type == 1)
                        {
                            myLevelsHead.Add(id);
                        }
                    }
                    break;
                // Mode 2, mode 0 and any value without its own case share this branch.
                case 2:
                default:
                    if (cm1 != null)
                    {
                        for (int i = cm1.Items.Count - 1; i >= 0; i--)
                        {
                            MenuItem mi = cm1.Items[i] as MenuItem;
                            if (mi != null)
                            {
                                if (mi.Name == "MenuAjouterMasterDb") cm1.Items.Remove(mi);
                                if (mi.Name == "MenuConvertirMasterDb") cm1.Items.Remove(mi);
                            }
                        }
                    }
                    begLevel = myApp.getStartingLevel(0);
                    if (begLevel != 0) myLevelsHead.Add(begLevel);
                    if (myApp.myTVTUser != null)
                    {
                        // Same scheme with rights slots 470 to 478.
                        startID = 470;
                        for (ii = 0; ii < 10; ii += 2)
                        {
                            if (myApp.myTVTUser.R.rights[startID + ii] != 0)
                            {
                                begLevel = myApp.myTVTUser.R.rights[startID + ii];
                                if (myApp.mil.ContainsKey(begLevel)) myLevelsHead.Add(begLevel);
                            }
                        }
                    }
                    break;
                case 3:
                    if (cm1 != null)
                    {
                        for (int i = cm1.Items.Count - 1; i >= 0; i--)
                        {
                            MenuItem mi = cm1.Items[i] as MenuItem;
                            if (mi != null)
                            {
                                if (mi.Name == "MenuAjouterMasterDb") cm1.Items.Remove(mi);
                                if (mi.Name == "MenuConvertirMasterDb") cm1.Items.Remove(mi);
                            }
                        }
                    }
                    // Mode 3 only uses the App's starting level; no rights slots are read.
                    begLevel = myApp.getStartingLevel(3);
                    if (begLevel != 0) myLevelsHead.Add(begLevel);
                    break;
                case 4:
                    if (cm1 != null)
                    {
                        for (int i = cm1.Items.Count - 1; i >= 0; i--)
                        {
                            MenuItem mi = cm1.Items[i] as MenuItem;
                            if (mi != null)
                            {
                                if (mi.Name == "MenuAjouterMasterDb") cm1.Items.Remove(mi);
                                if (mi.Name == "MenuConvertirMasterDb") cm1.Items.Remove(mi);
                            }
                        }
                    }
                    begLevel = myApp.getStartingLevel(4);
                    if (begLevel != 0) myLevelsHead.Add(begLevel);
                    // Mode 4 reads slots 490 to 498, and only for a user with bit 1 of flag clear.
                    if (myApp.myTVTUser != null && (myApp.myTVTUser.flag & 1) == 0)
                    {
                        startID = 490;
                        for (ii = 0; ii < 10; ii += 2)
                        {
                            if (myApp.myTVTUser.R.rights[startID + ii] != 0)
                            {
                                begLevel = myApp.myTVTUser.R.rights[startID + ii];
                                if (myApp.mil.ContainsKey(begLevel)) myLevelsHead.Add(begLevel);
                            }
                        }
                    }
                    break;
                // Mode 5 removes the MenuAjouter entry and keeps the two database entries that
                // every other mode removes.
                case 5:
                    if (cm1 != null)
                    {
                        for (int i = cm1.Items.Count - 1; i >= 0; i--)
                        {
                            MenuItem mi = cm1.Items[i] as MenuItem;
                            if (mi != null)
                            {
                                if (mi.Name == "MenuAjouter") cm1.Items.Remove(mi);
                            }
                        }
                    }
                    begLevel = myApp.getStartingLevel(5);
                    if (begLevel != 0) myLevelsHead.Add(begLevel);
                    if (myApp.myTVTUser != null)
                    {
                         // Mode 5 reads slots 520 to 528.
                         startID = 520;
                        for (ii = 0; ii < 10; ii += 2)
                        {
                            if (myApp.myTVTUser.R.rights[startID + ii] != 0)
                            {
                                begLevel = myApp.myTVTUser.R.rights[startID + ii];
                                if (myApp.mil.ContainsKey(begLevel)) myLevelsHead.Add(begLevel);
                            }
                        }
                    }
                    break;
            }
            // With no roots the tree stays empty: the old binding was already cleared and no
            // view-model is built.
            if (myLevelsHead.Count == 0)
            {
                return;
            }
            // HeadDirViewModel receives the root IDs in the order collected above; myDirs[0] is
            // the first of them.
            viewModel = new HeadDirViewModel(myLevelsHead);
            // Only the first root starts expanded.
            viewModel.myDirs[0].IsExpanded = true;
            myTreeView.ItemsSource = viewModel.myDirs;
            myTreeView.DataContext = viewModel;
            // Forces layout right away so the new containers exist before any code that follows
            // searches them.
            myTreeView.UpdateLayout();
        }

        /// <summary>
        /// Selects the entry mi in the tree by walking from the first root through its chain of
        /// parent folders, expanding each, then marks the entry selected without reopening its
        /// properties and records it in selMediaItems.
        /// </summary>
        public void myselectItem(MediaItems mi)
        {
            // The walk starts from the first root only, so an entry under any other root is not
            // reached and the selection stays as it was.
            TreeViewItemViewModel selvm = viewModel.myDirs[0];
            try
            {
                List<int> lid = new List<int>();
                // lid receives the chain of folder IDs for mi, as filled by
                // getFullMediaItemListID.
                myApp.getFullMediaItemListID(mi.compteur, ref lid);
                int nblid = lid.Count;
                int i = 0;
                if (nblid != 0)
                {
                    // lid is read from its last entry to its first; each step moves into the child
                    // with that ID and expands it. An ID not found among the children leaves the
                    // current node unchanged and the walk goes on with the next entry.
                    for (i = (nblid - 1); i >= 0; i--)
                    {
                        for (int j = 0; j < selvm.Children.Count; j++)
                        {
                            if (selvm.Children[j].ID == lid[i])
                            {
                                selvm = selvm.Children[j];
                                selvm.IsExpanded = true;
                                break;
                            }
                        }
                    }
                }
                // mi is then looked for among the children of the node the walk ended on, matched
                // by compteur.
                for (i = 0; i < selvm.Children.Count; i++)
                {
                    if (selvm.Children[i].ID == mi.compteur)
                    {
                        selvm = selvm.Children[i];
                        // Set before IsSelected changes so the selection-changed handler skips
                        // opening properties and only clears the flag.
                        neDoitPasFaire = true;

                        // Setting false then true makes IsSelected change even when the node was
                        // already selected.
                        selvm.IsSelected = false;
                        selvm.IsSelected = true;

                        // selMediaItems changes only when the entry was found; otherwise it keeps
                        // its earlier value.
                        selMediaItems = mi.compteur;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                myApp.TVTMessageBox("myselectItem:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Finds mi's node with the same walk as myselectItem, without expanding, and makes its
        /// bound values refresh.
        /// </summary>
        public void myUpdateItem(MediaItems mi)
        {
            TreeViewItemViewModel selvm = viewModel.myDirs[0];
            try
            {
                List<int> lid = new List<int>();
                myApp.getFullMediaItemListID(mi.compteur, ref lid);
                int nblid = lid.Count;
                int i = 0;
                if (nblid != 0)
                {
                    for (i = (nblid - 1); i >= 0; i--)
                    {
                        for (int j = 0; j < selvm.Children.Count; j++)
                        {
                            if (selvm.Children[j].ID == lid[i])
                            {
                                selvm = selvm.Children[j];
                                break;
                            }
                        }
                    }
                }
                // Only the final node is touched; folders along the way are left as they were.
                for (i = 0; i < selvm.Children.Count; i++)
                {
                    if (selvm.Children[i].ID == mi.compteur)
                    {
                        selvm = selvm.Children[i];
                        // Assigning ID to itself runs the ID setter again with the same value, as
                        // changeNode does.
                        int testeID = selvm.ID;
                        selvm.ID = testeID;
                        string name = selvm.name;
                        // name goes through null and back, so its setter sees a real change twice
                        // even though the final text is the same.
                        selvm.name = null;
                        selvm.name = name;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                myApp.TVTMessageBox("myUpdateItem:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Empties the tree without rebuilding; viewModel and IDForCopy keep their values until the
        /// next initControl.
        /// </summary>
        public void clearControl()
        {
            selMediaItems = 0;
            myTreeView.DataContext = null;
            myTreeView.ItemsSource = null;
            myTreeView.Tag = null;
            myTreeView.UpdateLayout();
        }

        // navigation TreeView

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Handler for the TreeView's SelectedItemChanged. While neDoitPasFaire is set it does
            // nothing except clear it at the end; otherwise it finds the selected entry's ID,
            // records the selection and opens its properties.
            if (!neDoitPasFaire)
            {
                if (e.NewValue != null)
                {
                    int id = 0;
                    // The ID comes from the selected view-model, trying TreeViewItemViewModel
                    // first and then myDirViewModel.
                    if (sender is TreeView)
                    {
                        TreeView tv = sender as TreeView;
                        if (tv != null)
                        {
                            TreeViewItemViewModel tvm = tv.SelectedItem as TreeViewItemViewModel;
                            if (tvm != null)
                            {
                                id = tvm.ID;
                            }
                            else
                            {
                                myDirViewModel tvm2 = tv.SelectedItem as myDirViewModel;
                                if (tvm2 != null)
                                {
                                    id = tvm2.ID;
                                }
                            }
                        }
                    }
                    // As a fallback, the first TextBlock inside the container kept in
                    // myTreeView.Tag provides the ID from its Tag; a Tag of 0 is not used.
                    if (id == 0)
                    {
                        TreeViewItem tvi2 = myTreeView.Tag as TreeViewItem;
                        if (tvi2 != null)
                        {
                            TextBlock tb = GetDescendantByType(tvi2, typeof(TextBlock)) as TextBlock;
                            if (tb != null)
                            {
                                if (tb.Tag != null && ((int)tb.Tag) != 0)
                                {
                                    id = (int)tb.Tag;
                                }
                            }
                        }
                    }
                    // With an ID of 0 nothing is selected, and selMediaItems keeps its earlier
                    // value.
                    if (id != 0)
                    {
                        try
                        {
                            MediaItems mi = myApp.mil[id];
                            selMediaItems = id;
                            // Tells the left-button handler, which runs after this handler for the
                            // same click, not to open the properties again.
                            vientDeSelectionner = true;
                            TreeView_SelectedItemChanged(mi);
                        }
                        catch (Exception ec)
                        {
                            myApp.TVT.AjouteDebug("TreeView_SelectedItemChanged " + ec.Message + " 12");
                        }
                    }
                }
            }
            // Cleared on every exit, so a suppression by myselectItem covers only one selection
            // change.
            neDoitPasFaire = false;
        }

        /// <summary>
        /// Opens the property pane that fits mi: items (dirType 0) by mode, with mode 5 also
        /// opening the database window on it; folders always open pane 12. Nothing opens while
        /// nePasAfficherLesProprietes is set.
        /// </summary>
        public void TreeView_SelectedItemChanged(MediaItems mi)
        {
            try
            {
                // The last argument of openProperties differs from the one used by the add command
                // for the same mode, for example 20 here against 16 for mode 1.
                if (mi.dirType == 0)
                {
                    if (!myApp.nePasAfficherLesProprietes)
                    {
                        switch (mode)
                        {
                            case 1: myApp.openProperties(4, 1, mi, 20); break;
                            case 2:
                            default: myApp.openProperties(5, 1, mi, 19); break;
                            case 3: myApp.openProperties(6, 1, mi, 21); break;
                            case 4: myApp.openProperties(11, 1, mi, 22); break;
                            // Mode 5 opens the database window, loads the entry's form when the
                            // window exists, then opens pane 16.
                            case 5: myApp.openBDDWindow(true, false); if (myApp.wBDDWindow != null) myApp.wBDDWindow.loadXMLFormID(mi.compteur); myApp.openProperties(16, 1, mi, 22); break;
                        }
                    }
                }
                else
                {
                    // Folders in every mode use pane 12 with the same arguments.
                    if (!myApp.nePasAfficherLesProprietes) myApp.openProperties(12, 1, mi, 19);
                }
            }
            catch (Exception e)
            {
                myApp.TVT.AjouteDebug("TreeView_SelectedItemChanged " + e.Message + " 13");
            }
        }

        /// <summary>
        /// Runs when a TreeViewItem is selected; the item is kept in Tag for the fallback lookup in
        /// the selection-changed handler and scrolled into view.
        /// </summary>
        private void TreeView_Selected(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the TreeViewItem whose selection changed.
            myTreeView.Tag = e.OriginalSource;

            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item != null) item.BringIntoView();
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose exact type is type;
        /// returns null for a null start or when nothing matches.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
                return null;
            // GetType() equality means a subclass of the requested type does not count as a match.
            if (element.GetType() == type)
                return element;
            Visual foundElement = null;
            // Applying the template first makes its visual children exist, so rows that have not
            // been drawn yet can still be searched.
            if (element is FrameworkElement)
                (element as FrameworkElement).ApplyTemplate();
            // Children are searched in order and the first match found in any subtree ends the
            // search.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }

        /// <summary>
        /// Left button on an entry: selects its row by climbing the fixed parent chain of the item
        /// template, then either runs the double-click action, or opens properties when needed and
        /// starts a drag carrying the entry ID.
        /// </summary>
        private void myTreeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // grab the item at the current mouse position:
                DependencyObject dpo = myTreeView.InputHitTest(e.GetPosition(myTreeView)) as DependencyObject;
                // Only hits on a TextBlock or an Image, which carry the entry ID in Tag, are
                // handled.
                if (dpo is TextBlock || dpo is Image)
                {
                    UIElement uie = dpo as UIElement;
                    int id = 0;
                    TextBlock tb = dpo as TextBlock;
                    if (tb != null && tb.Tag != null)
                    {
                        id = (int)tb.Tag;
                    }
                    // An ID from a TextBlock wins; the Image's Tag is only read when the TextBlock
                    // gave none.
                    if (id == 0)
                    {
                        Image im = dpo as Image;
                        if (im != null && im.Tag != null)
                        {
                            id = (int)im.Tag;
                            // For an Image the walk starts one parent higher, so an Image climbs
                            // two levels before the StackPanel test and a TextBlock one.
                            uie = VisualTreeHelper.GetParent(uie) as UIElement;
                        }
                    }
                    // Assigned even when it is 0, so a click on an untagged TextBlock or Image
                    // clears the selection.
                    selMediaItems = id;
                    if (id != 0)
                    {
                        uie = VisualTreeHelper.GetParent(uie) as UIElement;

                        // The expected chain is StackPanel, ContentPresenter, Border, Grid, then
                        // the TreeViewItem; if any link differs, nothing more happens after
                        // selMediaItems was set.
                        if (uie is StackPanel)
                        {
                            UIElement uie2 = VisualTreeHelper.GetParent(uie) as UIElement;

                            if (uie2 is ContentPresenter)
                            {
                                UIElement uie3 = VisualTreeHelper.GetParent(uie2) as UIElement;

                                if (uie3 is Border)
                                {
                                    UIElement uie4 = VisualTreeHelper.GetParent(uie3) as UIElement;
                                    if (uie4 is Grid)
                                    {
                                        UIElement uie5 = VisualTreeHelper.GetParent(uie4) as UIElement;
                                        TreeViewItem tvi = uie5 as TreeViewItem;
                                        // The container goes into Tag, where the selection-changed
                                        // handler can find it, and selecting it raises that
                                        // handler before the code below runs.
                                        myTreeView.Tag = tvi;
                                        tvi.IsSelected = true;

                                        try
                                        {
                                            MediaItems mi = myApp.mil[id];
                                            // Items (dirType 0) open on double click or drag as
                                            // type 1; folders only drag as type 10.
                                            if (mi.dirType == 0)
                                            {
                                                // ClickCount of 2 or more runs the App's
                                                // double-click action and starts no drag.
                                                if (e.ClickCount >= 2)
                                                {
                                                    myApp.handleDoubleClick(mi);
                                                }
                                                else
                                                {
                                                    // When the selection-changed handler has just opened
                                                    // the properties, the flag is consumed instead of
                                                    // opening them again.
                                                    if (vientDeSelectionner)
                                                    {
                                                        vientDeSelectionner = false;
                                                    }
                                                    else
                                                    {
                                                        TreeView_SelectedItemChanged(mi);
                                                    }                                                   
                                                    // Payload read by OnDrop: type 1 with the entry ID
                                                    // as the only element of mf.id.
                                                    myDragAndDropClass mdd = new myDragAndDropClass();
                                                    mdd.type = 1;
                                                    mdd.mf = new myFirstDragObject();
                                                    mdd.mf.name = id.ToString();
                                                    mdd.mf.id = new List<int>();
                                                    mdd.mf.id.Add(id);
                                                    mdd.mf.type = 0;
                                                    bool done = true;
                                                    if (done)
                                                    {
                                                        TreeViewItemViewModel tvmclick = null;
                                                        TreeViewItem tvitest = tvi;
                                                        // Modes 0, 1 and 4 use the row's FastBitmap as the
                                                        // drag image; other modes use the entry's image name
                                                        // with a per-mode default image file.
                                                        if (tvitest != null && (mode == 0 || mode == 1 || mode == 4))
                                                        {
                                                            tvmclick = tvitest.Header as TreeViewItemViewModel;
                                                            myApp.myDoDragDrop(myTreeView, mdd, tvmclick.FastBitmap as BitmapSource);
                                                        }
                                                        else
                                                        {
                                                            // The default image depends on mode: a design image
                                                            // for 0, a video image for 1, a command image for 3,
                                                            // and a generic image for the rest.
                                                            string possibleImage = myApp.getImageName(mi.compteur, mi.type);
                                                            string defaultImage = null;
                                                            switch (mode)
                                                            {
                                                                case 0: defaultImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDropDesign.jpg"; break;
                                                                case 1: defaultImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDropVideo.jpg"; break;
                                                                case 3: defaultImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDropCommand.jpg"; break;
                                                                default: defaultImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDrop.jpg"; break;
                                                            }
                                                            myApp.myDoDragDrop(myTreeView, mdd, possibleImage, defaultImage);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Folder payload of type 10, matching the
                                                // folder-move branch in OnDrop; the generic image is
                                                // passed both as image and as default.
                                                myDragAndDropClass mdd2 = new myDragAndDropClass();
                                                mdd2.type = 10;
                                                mdd2.mf = new myFirstDragObject();
                                                mdd2.mf.name = id.ToString();
                                                mdd2.mf.id = new List<int>();
                                                mdd2.mf.id.Add(id);
                                                mdd2.mf.type = 0;
                                                string defaultImage = myApp.TVT.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\DragDrop.jpg";
                                                myApp.myDoDragDrop(myTreeView, mdd2, defaultImage, defaultImage);
                                            }
                                        }
                                        catch (Exception ecc)
                                        {
                                            myApp.TVT.AjouteDebug(ecc.Message + " 14");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ecc)
            {
                if (ecc.Message != null) myApp.TVT.AjouteDebug("ImageConverter Error: " + ecc.Message);
            }
        }

        /// <summary>
        /// Right button: selects the entry under the mouse so context-menu commands act on it.
        /// selMediaItems is cleared first, so a right click away from any entry leaves nothing
        /// selected.
        /// </summary>
        private void myTreeView1_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            int found = 0;
            // grab the item at the current mouse position:
            DependencyObject dpo = myTreeView.InputHitTest(e.GetPosition(myTreeView)) as DependencyObject;
            // Select the item under the mouse:
            selMediaItems = 0;
            // A TextBlock or Image with a non-null Tag gives the ID; found records that one was
            // hit.
            if (dpo is TextBlock)
            {
                TextBlock tb = dpo as TextBlock;
                if (tb.Tag != null)
                {
                    selMediaItems = (int)tb.Tag;
                    found = 1;
                }
            }
            // An Image hit replaces any ID taken before, as in OnDrop.
            if (dpo is Image)
            {
                Image im = dpo as Image;
                if (im.Tag != null)
                {
                    selMediaItems = (int)im.Tag;
                    found = 1;
                }
            }
            // Unlike the left-button handler, the climb starts from the hit element itself for an
            // Image too.
            if (found == 1)
            {
                // Same StackPanel, ContentPresenter, Border, Grid, TreeViewItem chain as the
                // left-button handler; a different template leaves the row unselected while
                // selMediaItems still holds the ID.
                UIElement uie = VisualTreeHelper.GetParent(dpo) as UIElement;
                if (uie is StackPanel)
                {
                    UIElement uie2 = VisualTreeHelper.GetParent(uie) as UIElement;

                    if (uie2 is ContentPresenter)
                    {
                        UIElement uie3 = VisualTreeHelper.GetParent(uie2) as UIElement;

                        if (uie3 is Border)
                        {
                            UIElement uie4 = VisualTreeHelper.GetParent(uie3) as UIElement;
                            if (uie4 is Grid)
                            {
                                UIElement uie5 = VisualTreeHelper.GetParent(uie4) as UIElement;
                                TreeViewItem tvi = uie5 as TreeViewItem;

                                // The container is stored in Tag and in treeviewItemSel, and
                                // selecting it raises the selection-changed handler.
                                myTreeView.Tag = tvi;
                                tvi.IsSelected = true;
                                treeviewItemSel = tvi;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Scrolls a newly selected TreeViewItem into view and marks the event handled, so
        /// TreeViewItems further up do not handle it again.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;
            if (tvi != null)
            {
                tvi.BringIntoView();
                // Handled stops the routed event from reaching the parent items.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Before an item is brought into view, saves the tree's horizontal offset and arms a
        /// one-shot restore, so the next scroll keeps the horizontal position.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(Object sender, RequestBringIntoViewEventArgs e)
        {
            // The scroll viewer is looked up once, as the first visual child of the tree's first
            // child or one level deeper; while it is not found the search is tried again on the
            // next request.
            if (treeViewScrollViewer == null)
            {
                DependencyObject dep = VisualTreeHelper.GetChild(myTreeView, 0);
                if (dep != null)
                {
                    DependencyObject dep2 = VisualTreeHelper.GetChild(dep, 0);
                    treeViewScrollViewer = dep2 as ScrollViewer;
                    if (treeViewScrollViewer == null)
                    {
                        treeViewScrollViewer = VisualTreeHelper.GetChild(dep2, 0) as ScrollViewer;
                    }
                }
                // Subscribed only when the viewer is first found, so the scroll handler is
                // attached once.
                if (treeViewScrollViewer != null) treeViewScrollViewer.ScrollChanged += TreeViewScrollViewerScrollChanged;

            }
            // Set on every request, even when no scroll viewer was found, in which case no offset
            // is saved.
            treeViewResetHorizScroll = true;
            if (treeViewScrollViewer != null) treeViewHorizScrollPos = treeViewScrollViewer.HorizontalOffset;
        }

        /// <summary>
        /// Restores the saved horizontal offset on the first scroll after a bring-into-view
        /// request.
        /// </summary>
        private void TreeViewScrollViewerScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            if (treeViewResetHorizScroll && treeViewScrollViewer != null) treeViewScrollViewer.ScrollToHorizontalOffset(treeViewHorizScrollPos);
            // Cleared whether or not a restore happened, so only one ScrollChanged per request is
            // corrected.
            treeViewResetHorizScroll = false;
        }

    }
}
