/*
 * Mouse and button handlers for a MultiTemplateListBox bound to a List of SEItem. Each handler
 * finds the clicked ListBoxItem and its list box by walking the visual tree upward with
 * FindParent. It then adjusts the selection or sets a property on the item. Pressing the left
 * button stores the hit item and the pointer position in static fields. These fields are shared by
 * all instances; button-up and mouse-leave clear them and ShouldStartDrag reads them.
 * autoriseModif walks on through enclosing grids and asks the App whether the owning schedule
 * element may be modified.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class DeveloperView4 : UserControl
    {
        /// <summary>
        /// autoriseModif calls autoriseSElement through this field once it reaches a
        /// SchedulerElement or timeBlockWindow.
        /// </summary>
        private App myApp = null;
        public DeveloperView4()
        {
            InitializeComponent();
            myApp = System.Windows.Application.Current as App;
        }
        // VRAI, si autorise La modification par LTSL
        public bool autoriseModif(object sender)
        {
            // Finds the list box visually, then follows logical Parent links. A grid named
            // myScheduleGroupParameterGrid gives true without asking anything. Otherwise
            // App.autoriseSElement decides for the owning element, and every other arrangement
            // yields false.
            MultiTemplateListBox LB = DeveloperView4.FindParent<MultiTemplateListBox>(sender as UIElement);
            // SchedulerWindow
            if (LB != null)
            {
                Grid GTotal = LB.Parent as Grid;
                // SchedulerWindow dans full asset
                if (GTotal != null && GTotal.Name == "newGrid")
                {
                    // Go one level higher when the list is wrapped in newGrid, so the named-grid
                    // test sees the outer grid.
                    GTotal = GTotal.Parent as Grid;
                }
                // NFO Schedulerwindow
                if (GTotal != null && GTotal.Name == "myScheduleGroupParameterGrid")
                {
                    return true;
                }
                // SchedulerWindow
                if (GTotal != null)
                {
                    // ScheduleGroupWindow
                    Grid GTotal2 = GTotal.Parent as Grid;
                    if (GTotal2 != null)
                    {
                        // The grandparent grid's TemplatedParent is the SchedulerElement; its
                        // hbSE.se is passed to the permission check.
                        SchedulerElement SE = GTotal2.TemplatedParent as SchedulerElement;
                        if (SE != null)
                        {
                            // SchedulerWindow, à la sauvegarde
                            if (myApp.autoriseSElement(localManagement.envoiTypes.SE_Modif, SE.hbSE.se))
                                return true;
                        }
                    }
                    else
                    {
                        // When no Grid sits above GTotal, the list may be hosted by a
                        // timeBlockWindow, whose SE is checked instead.
                        timeBlockWindow TB = GTotal.Parent as timeBlockWindow;
                        // timeBlockwindow
                        if (TB != null)
                        {
                            if (myApp.autoriseSElement(localManagement.envoiTypes.SE_Modif, TB.SE))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reference comparison over the list. It gives 0 for the first item and also for a missing
        /// one.
        /// </summary>
        public int retournePlaceListBoxItem(List<SEItem> seil, SEItem sei)
        {
            int i = 0;
            for (i=0 ; i<seil.Count ; i++)
            {
                if (sei == seil[i]) return i;
            }
            return 0;
        }
        // Modifie la Selection d'un ListBox
        private void selectionnePourShift(MultiTemplateListBox LB, SEItem seiSource)
        {
            if (LB == null) return;
            // dest holds one flag per item and is set to 1 for each index currently selected.
            List<SEItem> seil = LB.ItemsSource as List<SEItem>;
            SEItem sei;
            int i, j;
            int taille = seil.Count;
            int[] dest = new int[taille];
            for (i = 0; i < taille; i++) { dest[i] = 0; }
            if (LB.SelectedItems != null && LB.SelectedItems.Count > 0)
            {
                for (j=0 ; j<LB.SelectedItems.Count ; j++)
                {
                    sei = LB.SelectedItems[j] as SEItem;
                    dest[retournePlaceListBoxItem(seil, sei)] = 1;
                }
            }
            // i ends as the first flagged index, or as taille when nothing was selected, and then
            // the range step is skipped.
            for (i = 0; i < taille; i++) { if (dest[i] == 1) { break; } }
            if (i < taille)
            {
                int r = retournePlaceListBoxItem(seil, seiSource);
                // For example, with index 3 selected and a click on index 6, i=3 and r=6, so items
                // 3 to 6 are selected and the rest are cleared.
                if (r> i)
                {
                    for (j = 0; j < taille; j++)
                    {
                        // Items with no generated container give null and are left unchanged.
                        ListBoxItem lbitem = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromIndex(j);
                        if (lbitem != null)
                        {
                            if (j < i || j > r) lbitem.IsSelected = false; else lbitem.IsSelected = true;
                        }
                    }
                }
                else if (r < i)
                {
                    // For a click before the anchor, for example anchor 5 and click 2, items 2 to
                    // 5 are selected. If r equals i, neither branch runs.
                    for (j = 0; j < taille; j++)
                    {
                        ListBoxItem lbitem = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromIndex(j);
                        if (lbitem != null)
                        {
                            if (j < r || j > i) lbitem.IsSelected = false; else lbitem.IsSelected = true;
                        }
                    }
                }
            }
        }
        //
        // ************************************************ DRAG
        //
        private static Point mouseDownPosition;
        private static myDragAndDropClass obj = null;
        /// <summary>
        /// True after a Ctrl-press on an item that was already selected; reset on button-up and
        /// mouse-leave.
        /// </summary>
        private static bool wasSelected = false;
        /// <summary>
        /// Stays null when the press hit no item, which blocks ShouldStartDrag.
        /// </summary>
        private static ListBoxItem hitListBoxItem = null;
        private void Box_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MultiTemplateListBox LB = DeveloperView4.FindParent<MultiTemplateListBox>(sender as UIElement);
            ListBoxItem LBI = DeveloperView4.FindParent<ListBoxItem>(sender as UIElement);
            hitListBoxItem = LBI;
            // Taken relative to the root, the same basis ShouldStartDrag measures against.
            mouseDownPosition = e.GetPosition(null);
            if (LBI != null)
            {
                int flgControl = 0;
                // Keyboard avec touches SHIFT, ou CTRL
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    // Shift extends from the lowest selected item to this one; this item's
                    // IsSelected is set afterwards.
                    selectionnePourShift(LB, LBI.Content as SEItem);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    flgControl = 1;
                    if (LBI.IsSelected)
                    {
                        // The event is marked handled and the method returns early, so the list
                        // box does not act on the press and the selection is kept.
                        wasSelected = true;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    // With no modifier key, earlier selections are dropped before this item is
                    // selected.
                    LB.SelectedItems.Clear();
                }
                LBI.IsSelected = true;
                SEItem sei = LBI.Content as SEItem;
                if (sei != null)
                {
                }
            }
        }
        private void HandleLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem LBI = DeveloperView4.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
            }
            // Clearing the drag state means a move after release cannot begin a drag.
            wasSelected = false;
            hitListBoxItem = null;
        }
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            wasSelected = false;
            hitListBoxItem = null;
        }
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Needs a hit item and a pointer move larger than the system minimum drag distance
        /// horizontally or vertically; either axis alone can be enough.
        /// </summary>
        private bool ShouldStartDrag(MouseEventArgs e)
        {
            // Only drag when user moved the mouse by a reasonable amount.
            if (hitListBoxItem == null) return false;
            Point currentPosition = e.GetPosition(null);
            return
                 (Math.Abs(currentPosition.X - mouseDownPosition.X) >
                    SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(currentPosition.Y - mouseDownPosition.Y) >
                 SystemParameters.MinimumVerticalDragDistance);
        }

        /// <summary>
        /// Recursive ancestor search that begins at the parent, never at the control. It returns
        /// the nearest ancestor of type T, or null at the root or at any parent that is not a
        /// UIElement.
        /// </summary>
        public static T FindParent<T>(UIElement control) where T : UIElement
        {
            UIElement elementParent = System.Windows.Media.VisualTreeHelper.GetParent(control) as UIElement;
            if (elementParent != null)
            {
                if (elementParent is T) return elementParent as T;
                else return FindParent<T>(elementParent);
            }
            else return default(T);
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            MultiTemplateListBox LB = DeveloperView4.FindParent<MultiTemplateListBox>(sender as UIElement);
            ListBoxItem LBI = DeveloperView4.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
                SEItem sei = LBI.Content as SEItem;
                if (sei != null)
                {
                    // The click only stores a fixed string in the item's playListStop.
                    sei.playListStop = "truc";
                }
            }
        }
        private void Audio_Click(object sender, RoutedEventArgs e)
        {
            MultiTemplateListBox LB = DeveloperView4.FindParent<MultiTemplateListBox>(sender as UIElement);
            ListBoxItem LBI = DeveloperView4.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
                SEItem sei = LBI.Content as SEItem;
                if (sei != null)
                {
                    // As Stop_Click, but it writes playListAudio.
                    sei.playListAudio = "truc";
                }
            }
        }
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            MultiTemplateListBox LB = DeveloperView4.FindParent<MultiTemplateListBox>(sender as UIElement);
            ListBoxItem LBI = DeveloperView4.FindParent<ListBoxItem>(sender as UIElement);
            if (LBI != null)
            {
                SEItem sei = LBI.Content as SEItem;
                if (sei != null)
                {
                    // As Stop_Click, but it writes playListStart.
                    sei.playListStart = "truc";
                }
            }
        }
    }
}
