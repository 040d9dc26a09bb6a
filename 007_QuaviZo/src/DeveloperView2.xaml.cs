/*
 * Handles mouse input on list boxes of SEItem entries. It decides from the list box's place in the
 * visual tree whether editing is allowed, applies plain, Ctrl and Shift click selection, opens
 * items on double-click, and starts a drag carrying the selected indices. Mouse-down records the
 * hit item and pointer position and builds a static drag object. Mouse-move starts the drag once
 * the pointer passes the system drag distance, and mouse-up and mouse-leave reset the shared
 * static state. It also defines a two-list font holder and two controls with their own dependency
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Diagram;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Printing;
using QuaviZo.sources;
namespace QuaviZo
{
    public class fontsList
    {
        public List<string> fontNames = new List<string>();
        public List<string> fontFiles = new List<string>();
    }    
    /// <summary>
    /// Control exposing read-only Hour and Minute dependency properties, whose setters are
    /// internal, so only code in this assembly can change them while bindings can still read them.
    /// </summary>
    public class barreTemps : Control
    {
        #region Dependency Properties

        private static readonly DependencyPropertyKey HourPropertyKey =
            DependencyProperty.RegisterReadOnly("Hour", typeof(string), typeof(barreTemps),
                                                new UIPropertyMetadata(null));
        public static readonly DependencyProperty HourProperty = HourPropertyKey.DependencyProperty;
        public string Hour
        {
            get { return (string)GetValue(HourProperty); }
            // A non-empty value gets a colon appended, so assigning "9" stores "9:", while null or
            // "" is stored unchanged; assigning back a value read from the getter therefore adds a
            // second colon.
            internal set
            {
                if (value == "" || value == null)
                    SetValue(HourPropertyKey, value);
                else
                    SetValue(HourPropertyKey, value + ":");
            }
        }

        private static readonly DependencyPropertyKey MinutePropertyKey =
            DependencyProperty.RegisterReadOnly("Minute", typeof(string), typeof(barreTemps),
                                                new UIPropertyMetadata(null));
        public static readonly DependencyProperty MinuteProperty = MinutePropertyKey.DependencyProperty;
        public string Minute
        {
            get { return (string)GetValue(MinuteProperty); }
            internal set { SetValue(MinutePropertyKey, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Points the default style key at barreTemps itself, so WPF applies a style keyed on this
        /// type instead of the one inherited from Control.
        /// </summary>
        static barreTemps()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(barreTemps), new FrameworkPropertyMetadata(typeof(barreTemps)));
        }

        #endregion
    }

    /// <summary>
    /// Button carrying two bool dependency properties, both false by default through their metadata
    /// and set to false again in the constructor.
    /// </summary>
    public class BoutonJournee : Button
    {
        public static readonly DependencyProperty IsSelected1Property = DependencyProperty.Register("IsSelected1", typeof(bool), typeof(BoutonJournee), new FrameworkPropertyMetadata(false));
        public bool IsSelected1
        {
            get
            { return (bool)GetValue(IsSelected1Property); }
            set
            { SetValue(IsSelected1Property, value); }
        }

        public static readonly DependencyProperty IsCurrentDateProperty = DependencyProperty.Register("IsCurrentDate", typeof(bool), typeof(BoutonJournee), new FrameworkPropertyMetadata(false));
        public bool IsCurrentDate
        {
            get
            { return (bool)GetValue(IsCurrentDateProperty); }
            set
            { SetValue(IsCurrentDateProperty, value); }
        }

        public BoutonJournee()
        {
            IsCurrentDate = false;
            IsSelected1 = false;
        }
    }

    public partial class DeveloperView2 : UserControl
    {
        private App myApp;
        /// <summary>
        /// These statics are shared by every DeveloperView2 instance, so one press-move-release
        /// sequence is tracked at a time. The position is relative to the window root because
        /// GetPosition is called with null.
        /// </summary>
        static Point mouseDownPosition;
        /// <summary>
        /// Drag payload rebuilt by fabriqueDragObject on each single click and on Ctrl or Shift
        /// deselection. HandleMouseMove reads it when the drag starts.
        /// </summary>
        static QuaviZo.sources.myDragAndDropClass obj = null;
        /// <summary>
        /// Set only when a Ctrl-click lands on an already selected item, so that mouse-up knows to
        /// deselect it instead of keeping it.
        /// </summary>
        static bool wasSelected = false;
        static ListBoxItem hitListBoxItem;

        public DeveloperView2()
        {
            InitializeComponent();
            myApp = Application.Current as App;
        }

        /// <summary>
        /// Walks up from the sender to its MultiTemplateListBox and then to the parent Grid,
        /// skipping one level if that grid is named "newGrid". A grid named
        /// myScheduleGroupParameterGrid always allows editing. Otherwise the grid's parent is
        /// checked in turn as a Grid templated by a SchedulerElement and as a timeBlockWindow, and
        /// myApp.autoriseSElement(1, ...) decides for the owning element. Every other case,
        /// including no list box above the sender, returns false.
        /// </summary>
        public bool autoriseModif(object sender)
        {
            MultiTemplateListBox LB = FindParent<MultiTemplateListBox>(sender as UIElement);
            if (LB != null)
            {
                Grid G1 = LB.Parent as Grid;
                if (G1 != null)
                    if (G1.Name == "newGrid")
                    {
                        G1 = G1.Parent as Grid;
                    }
                if (G1 != null)
                {
                    if (G1.Name == "myScheduleGroupParameterGrid")
                    {
                        return true;
                    }
                }
                if (G1 != null)
                {
                    Grid G2 = G1.Parent as Grid;
                    if (G2 != null)
                    {
                        SchedulerElement SE = G2.TemplatedParent as SchedulerElement;
                        if (SE != null)
                        {
                            if (myApp.autoriseSElement(1, SE.hbSE.se))
                                return true;
                        }
                    }
                    timeBlockWindow W2 = G1.Parent as timeBlockWindow;
                    if (W2 != null)
                    {
                        if (myApp.autoriseSElement(1, W2.SE))
                            return true;                                                               
                    }          
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search using == on SEItem. An item that is absent, or null, yields 0, the same
        /// result as the first item, so callers then flag index 0.
        /// </summary>
        public int retournePlaceListBoxItem(List<SEItem> seil, SEItem sei)
        {
            for (int i = 0; i < seil.Count; i++)
                if (sei == seil[i])
                    return i;
            return 0;
        }

        /// <summary>
        /// Extends the selection from the lowest currently selected index i to the clicked item's
        /// index j. For example, with items 2 and 5 selected, a Shift-click on 7 selects 2 through
        /// 7 and deselects everything else. A click on 1 selects 1 and 2 only. Nothing changes when
        /// nothing is selected or when j equals i. Containers not yet generated come back null and
        /// are skipped.
        /// </summary>
        private void selectionnePourShift(MultiTemplateListBox LB, SEItem seiSource)
        {
            if (LB == null)
                return;
                SEItem sei;
                int i;
                var seil = (LB.ItemsSource as List<SEItem>);
                int count = seil.Count;
                int[] seS = new int[count];
                for (i = 0; i < count; i++)
                    seS[i] = 0;
                if (LB.SelectedItems != null)
                    if (LB.SelectedItems.Count > 0)
                        for (i = 0; i < LB.SelectedItems.Count; i++)
                            {
                            sei = LB.SelectedItems[i] as SEItem;
                            seS[retournePlaceListBoxItem(seil, sei)] = 1;
                            }
                    // Finds the lowest flagged position. If none is flagged, i finishes equal to
                    // count and the range step is skipped.
                    for (i = 0; i < count; i++)
                        if (seS[i] == 1)
                            break;
                    if (i < count)
                        {
                        int j = retournePlaceListBoxItem(seil, seiSource);
                        if (j > i)
                            for (int k = 0; k < count; k++)
                                {
                                ListBoxItem LB1 = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromIndex(k);
                                if (LB1 != null)
                                    if ((k < i) || (k > j))
                                        LB1.IsSelected = false;
                                    else
                                        LB1.IsSelected = true;
                                }
                        else
                            if (j < i)
                            for (int k = 0; k < count; k++)
                                {
                                ListBoxItem LB1 = (ListBoxItem)LB.ItemContainerGenerator.ContainerFromIndex(k);
                                if (LB1 != null)
                                    if ((k < j) || (k > i))
                                        LB1.IsSelected = false;
                                    else
                                        LB1.IsSelected = true;
                                }
                        }
        }

        /// <summary>
        /// Resolves the list's owner the same way autoriseModif does: the schedule group from
        /// myApp.wscheduleGroupParameters, a SchedulerElement templating the grandparent grid, or a
        /// timeBlockWindow parent when there is no grandparent grid. It then flags the source item
        /// and every selected item and records the flagged positions in ascending order. The flag
        /// array means an index is added once even when the source is also selected. For example, a
        /// source at 4 with 1 and 4 selected gives mil [1, 4]. Indices come from the list box's
        /// ItemsSource, while seil may be taken from the owning element.
        /// </summary>
        private void fabriqueDragObject(MultiTemplateListBox LB, SEItem seiSource)
        {
            List<SEItem> seil;
            SEItem sei;
            Grid G1, G2;
            SchedulerElement SE = null;
            ScheduleGroups SG = null;
            timeBlockWindow W2 = null;
            if (LB == null)
                return;
            G1 = LB.Parent as Grid;
            if (G1 != null)
                if (G1.Name == "newGrid")
                {
                    G1 = G1.Parent as Grid;
                }
            if (G1 != null)
                if (G1.Name == "myScheduleGroupParameterGrid")
                {
                    SG = myApp.wscheduleGroupParameters.SG;
                }
            if (SG == null)
                if (G1 != null)
                {
                    G2 = G1.Parent as Grid;
                    if (G2 != null)
                        SE = G2.TemplatedParent as SchedulerElement;
                    else
                    {
                        W2 = G1.Parent as timeBlockWindow;
                    }
                }
            seil = LB.ItemsSource as List<SEItem>;
            int count = seil.Count;
            int[] seS = new int[count];
            for (int i = 0; i < count; i++)
                seS[i] = 0;
            if (seiSource != null)
                seS[retournePlaceListBoxItem(seil, seiSource)] = 1;
            if (LB.SelectedItems != null)
                if (LB.SelectedItems.Count > 0)
                {
                    for (int i = 0; i < LB.SelectedItems.Count; i++)
                    {
                        sei = LB.SelectedItems[i] as SEItem;
                        seS[retournePlaceListBoxItem(seil, sei)] = 1;
                    }
                }
            // Each call replaces the previous static payload, and it is marked as type 3 with its
            // data in mf3.
            obj = new myDragAndDropClass();
            obj.type = 3;
            obj.mf3 = new myThirdDragObject();
            if (SE != null)
            {
                obj.mf3.SE = SE.hbSE.se;
                obj.mf3.seil = obj.mf3.SE._seil;
                obj.mf3.SG = null;
            }
            else
            {
                if (SG != null)
                {
                    obj.mf3.SE = null;
                    obj.mf3.seil = seil;
                    obj.mf3.SG = SG;
                }
                else
                {
                    if (W2 != null)
                    {
                        obj.mf3.SE = W2.SE;
                        obj.mf3.seil = W2.SE._seil;
                        obj.mf3.SG = null;
                    }
                }
            }
            for (int i = 0; i < count; i++)
                if (seS[i] == 1)
                    obj.mf3.mil.Add(i);
        }

        /// <summary>
        /// When editing is not allowed, the event is left unhandled and none of the drag state is
        /// recorded. Otherwise the hit item and press position are stored before any selection
        /// change, so a later mouse-move can start a drag.
        /// </summary>
        private void Box_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!autoriseModif(sender))
            {
                e.Handled = false;
                return;
            }
            MultiTemplateListBox LB = FindParent<MultiTemplateListBox>(sender as UIElement);
            ListBoxItem item = FindParent<ListBoxItem>(sender as UIElement);
            hitListBoxItem = item;
            mouseDownPosition = e.GetPosition(null);
            if (item != null)
            {
                // Calls RemoveSelectionListBox on the scheduler with this list box before the
                // selection here is changed.
                if (myApp.W1.MyScheduler != null) myApp.W1.MyScheduler.RemoveSelectionListBox(LB, true);
                SEItem sei;
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                {
                    selectionnePourShift(LB, item.Content as SEItem);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // A Ctrl-click on an already selected item returns early, leaving the
                    // deselection to HandleLeftButtonUp through wasSelected.
                    if (item.IsSelected)
                    {
                        wasSelected = true;
                        e.Handled = false;
                        return;
                    }
                    myApp.openProperties(0, 1, null, 9);
                }
                else
                {
                    LB.SelectedItems.Clear();
                }
                item.IsSelected = true;
                sei = item.Content as SEItem;
                if (sei != null)
                {
                    // A double-click on an item with typeSEI 2 opens the schedule group parameters
                    // for its MediaItemID. Any other item with a non-zero MediaItemID is looked up
                    // in myApp.mil and passed to handleDoubleClick. A single click builds the drag
                    // payload instead.
                    if (e.ClickCount >= 2)
                    {
                        if (sei.typeSEI == 2)
                        {
                            myApp.openScheduleGroupParameters(sei.MediaItemID, true);
                            myApp.showScheduleGroupWindow();
                        }
                        else
                        {
                            if (sei.MediaItemID != 0)
                            {
                                var mi = myApp.mil[sei.MediaItemID];
                                myApp.handleDoubleClick(mi, 0);
                            }
                        }
                    }
                    else
                    {
                        fabriqueDragObject(LB, sei);
                    }
                }
                // Any exception thrown while focusing the item is caught and ignored, so the click
                // still completes.
                try
                {
                    item.Focus();
                }
                catch
                {
                }
            }
            // Left unhandled so the ListBox's own mouse handling still runs after this one.
            e.Handled = false;
        }

        /// <summary>
        /// Completes the Ctrl-click toggle. An item that was already selected at mouse-down is
        /// deselected, openProperties is called with 11, and the drag payload is rebuilt from the
        /// remaining selection, with null as the source. The statics are cleared on every release
        /// so the next press starts fresh.
        /// </summary>
        private void HandleLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!autoriseModif(sender))
            {
                e.Handled = true;
                return;
            }
            ListBoxItem item = FindParent<ListBoxItem>(sender as UIElement);
            if (item != null)
            {
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0)
                {
                    if (item.IsSelected && wasSelected)
                    {
                        item.IsSelected = false;
                        myApp.openProperties(0, 1, null, 11);
                        e.Handled = true;
                        MultiTemplateListBox LB = FindParent<MultiTemplateListBox>(sender as UIElement);
                        fabriqueDragObject(LB, null);
                    }
                }
            }
            wasSelected = false;
            hitListBoxItem = null;
        }

        /// <summary>
        /// Leaving the element abandons any pending drag or toggle, so moving back in does not
        /// start a drag.
        /// </summary>
        private void HandleMouseLeave(object sender, MouseEventArgs e)
        {
            wasSelected = false;
            hitListBoxItem = null;
        }

        /// <summary>
        /// A drag starts only after the threshold is passed and both a hit item and a payload
        /// exist. On Vista or later the payload is serialized and passed under the Serializable
        /// format, and hitListBoxItem is cleared so the same press cannot start a second drag. The
        /// other branch drags the object itself from the scheduler with Copy only and leaves
        /// hitListBoxItem set.
        /// </summary>
        private void HandleMouseMove(object sender, MouseEventArgs e)
        {
            if (ShouldStartDrag(e))
            {
                if (hitListBoxItem != null)
                    if (obj != null)
                    {
                        hitListBoxItem.IsSelected = true;
                        if (myApp.IsWinVistaOrHigher())
                        {
                            Point originalSource = new Point(0, 0);
                            DragSourceHelper.DoDragDrop(sender as UIElement, originalSource, DragDropEffects.Copy | DragDropEffects.Link, 
                                new KeyValuePair<string, object>[] { new KeyValuePair<string, object>(DataFormats.Serializable, myApp.TELREVEX.SerializeObject(obj)) });
                            hitListBoxItem = null;
                        }
                        else
                        {
                            DragDrop.DoDragDrop(myApp.W1.MyScheduler, obj, DragDropEffects.Copy);                            
                        }
                    }
            }
        }

        /// <summary>
        /// Compares each axis with its own system minimum. For example, a press at (100,100) and a
        /// move to (103,106) gives dX 3 and dY 6, and a drag starts if either absolute value
        /// exceeds its limit.
        /// </summary>
        private bool ShouldStartDrag(MouseEventArgs e)
        {
            if (hitListBoxItem == null)
                return false;

            Point mousePos = e.GetPosition(null);

            double dX = mousePos.X - mouseDownPosition.X;
            double dY = mousePos.Y - mouseDownPosition.Y;
            bool r = (Math.Abs(dX) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(dY) > SystemParameters.MinimumVerticalDragDistance);
            return r;
        }

        /// <summary>
        /// Recursively returns the nearest ancestor of type T, never the control itself. The search
        /// ends with null at the root, or where the parent is not a UIElement, because the as cast
        /// then yields null.
        /// </summary>
        public static T FindParent<T>(UIElement control)
             where T : UIElement
        {
            var parent = VisualTreeHelper.GetParent(control) as UIElement;
            if (parent != null)
            {
                if (parent is T)
                    return parent as T;
                else
                    return FindParent<T>(parent);
            }
            else
                return default(T);

        }
    }
}
