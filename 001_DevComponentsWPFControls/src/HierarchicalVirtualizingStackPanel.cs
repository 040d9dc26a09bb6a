/*
 * Lays out tree items as a vertical, virtualized stack in which each expanded node hosts a nested
 * panel of the same type, so only containers near the viewport need to be generated.
 * MeasureOverride converts a logical vertical offset into a first visible index, then walks the
 * containers forward through a generator helper, measuring each one and passing a logical offset
 * to the first child's nested host. ArrangeOverride stacks the measured children starting above
 * the top edge by the hidden pixel offset. A root panel that implements
 * IRootHierarchicalVirtualizingPanel supplies offsets, item extents and the virtualizing mode, and
 * nested panels pick it up in OnInitialized. The mode selects one of three helpers: one keeps
 * every container and fills in the rest at idle time, one removes off-screen containers after a
 * delay, and one hands them back to the generator for reuse; NextContainer is always called inside
 * the session returned by Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Hidden from the designer toolbox. Only vertical stacking is handled, and nested instances of
    /// this panel cooperate through ParentPanel and Root.
    /// </summary>
    [DesignTimeVisible(false)]
    public class HierarchicalVirtualizingStackPanel : VirtualizingPanel
    {
        /// <summary>
        /// Index, in this panel's own Items, of the first container laid out in the viewport.
        /// MeasureOverride sets it from DetermineFirstFisibleChildIndex, and it bounds the ranges
        /// that ArrangeOverride and the cleanup helpers keep.
        /// </summary>
        protected int _FirstVisibleItemIndex = 0;
        /// <summary>
        /// Index of the last container generated in the most recent measure; it becomes first index
        /// plus generated count minus one, so it is first minus one when nothing was generated.
        /// </summary>
        protected int _LastVisibleItemIndex = 0;
        /// <summary>
        /// Pixels of the first container's header that are scrolled out above the top. It is reset
        /// at the start of every measure; arrange starts stacking at its negative, and the desired
        /// height subtracts it.
        /// </summary>
        protected double _PixelOffset = 0;
        /// <summary>
        /// Scroll position in logical rows, where a fractional part scrolls part of a header out of
        /// view. The root copies the root VerticalOffset into it on each measure, and a nested host
        /// receives it from its parent's measure.
        /// </summary>
        protected double _LogicalOffset = 0;
        private ContainerGeneratorHelper _GeneratorHelper = null;    // performs the core of the work

        /// <summary>
        /// Nearest ancestor panel of this type, resolved in OnInitialized; it is null for the
        /// outermost panel, which ends the Within event chains and makes Item return null.
        /// </summary>
        protected HierarchicalVirtualizingStackPanel ParentPanel { get; set; }
        /// <summary>
        /// Shared by every panel in one tree: the root itself, or the value inherited from
        /// ParentPanel during OnInitialized.
        /// </summary>
        protected IRootHierarchicalVirtualizingPanel Root { get; set; }
        /// <summary>
        /// Bubbling event raised by MeasureOverride only when the first or last visible index
        /// differs from its value before that measure.
        /// </summary>
        public static RoutedEvent VisibleWindowChangedEvent = EventManager.RegisterRoutedEvent("VisibleWindowChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HierarchicalVirtualizingStackPanel));
        public event RoutedEventHandler VisibleWindowChanged
        {
            add { this.AddHandler(VisibleWindowChangedEvent, value); }
            remove { this.RemoveHandler(VisibleWindowChangedEvent, value); }
        }

        /// <summary>
        /// Raised for a container before a cleanup helper removes or recycles it; a handler that
        /// sets Handled keeps the container in place.
        /// </summary>
        public static readonly RoutedEvent ContainerVirtualizingEvent =
            EventManager.RegisterRoutedEvent("ContainerVirtualizing", RoutingStrategy.Bubble,
                typeof(ItemContainerEventHandler), typeof(HierarchicalVirtualizingStackPanel));
        public event ItemContainerEventHandler ContainerVirtualizing
        {
            add
            {
                AddHandler(ContainerVirtualizingEvent, value);
            }
            remove
            {
                RemoveHandler(ContainerVirtualizingEvent, value);
            }
        }

        /// <summary>
        /// Raised after a newly realized or re-inserted container has been added to the children
        /// and prepared by the generator.
        /// </summary>
        public static readonly RoutedEvent ContainerGeneratedEvent =
            EventManager.RegisterRoutedEvent("ContainerGenerated",
            RoutingStrategy.Bubble, typeof(ItemContainerEventHandler), typeof(HierarchicalVirtualizingStackPanel));
        public event ItemContainerEventHandler ContainerGenerated
        {
            add
            {
                AddHandler(ContainerGeneratedEvent, value);
            }
            remove
            {
                RemoveHandler(ContainerGeneratedEvent, value);
            }
        }

        /// <summary>
        /// Reuses StackPanel's Orientation property with Vertical as the default; the change
        /// callback throws NotSupportedException for Horizontal because all measure and arrange
        /// code stacks along the vertical axis.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            StackPanel.OrientationProperty.AddOwner(typeof(HierarchicalVirtualizingStackPanel),
            new PropertyMetadata(Orientation.Vertical, delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
            {
                if ((Orientation)e.NewValue == Orientation.Horizontal)
                    throw new NotSupportedException("Orientation of Horizontal is currently not supported by HierarchicalVirtualizingStackPanel.");
            }));
        /// <summary>Gets or sets the orientation in which the StackPanel should stack items.</summary>
        public Orientation Orientation
        {
            // Reads the value shared with StackPanel's Orientation; setting Horizontal throws from
            // the property callback.
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Both indexes are in this panel's own item space, not the whole tree's, and are only as
        /// current as the last measure.
        /// </summary>
        public int FirstVisibleIndex { get { return _FirstVisibleItemIndex; } }
        public int LastVisibleIndex { get { return _LastVisibleItemIndex; } }

        /// <summary>
        /// GetItemsOwner yields the owning ItemsControl when this panel is its items host; the
        /// index and item lookups below depend on it.
        /// </summary>
        public ItemsControl ItemsControl { get { return ItemsControl.GetItemsOwner(this); } }

        /// <summary>
        /// Root must already be set when this is read, and it is first read when the
        /// GeneratorHelper property creates a helper.
        /// </summary>
        private VirtualizingMode EffectiveVirtualizingMode { get { return this.Root.VirtualizingMode; } }

        /// <summary>
        /// Gets item from this panel.
        /// </summary>
        public object Item
        {
            // Looks up, through the parent panel's generator, the item that this panel's owning
            // control is the container for; the outermost panel has no parent and returns null.
            get
            {
                if (this.ParentPanel != null)
                    return this.ParentPanel.ItemFromContainer(this.ItemsControl);
                return null;
            }
        }

        /// <summary>
        /// Returns container at specified index.
        /// </summary>
        /// <param name="index">Container index</param>
        /// <param name="create">True to create container</param>
        /// <returns></returns>
        public UIElement ContainerFromIndex(int index, bool create = false)
        {
            // Negative indexes return null. An existing container is found through the generator;
            // when none exists and create is true, a one-container generation session starting at
            // the index realizes it, which inserts it into the children and raises
            // ContainerGenerated.
            if (index < 0)
                return null;

            UIElementCollection children = this.InternalChildren;

            IItemContainerGenerator g = this.ItemContainerGenerator;
            UIElement child = ((ItemContainerGenerator)g).ContainerFromIndex(index) as UIElement;
            if (child == null)
            {
                if (create)
                {
                    using (GeneratorHelper.Start(index))
                    {
                        child = GeneratorHelper.NextContainer();
                    }
                }
            }

            return child;
        }

        /// <summary>
        /// Casts to the concrete ItemContainerGenerator because IndexFromContainer is not on the
        /// interface; a container the generator does not know yields -1.
        /// </summary>
        public int IndexFromContainer(UIElement container)
        {
            return ((ItemContainerGenerator)(this.ItemContainerGenerator)).IndexFromContainer(container);
        }

        public object ItemFromContainer(UIElement container)
        {
            return ((ItemContainerGenerator)(this.ItemContainerGenerator)).ItemFromContainer(container);
        }

        /// <summary>
        /// Returns null for an index outside either end of the owner's Items rather than throwing.
        /// </summary>
        public object ItemFromIndex(int index)
        {
            if (index < 0)
                return null;
            ItemsControl itemsControl = this.ItemsControl;
            if (index < itemsControl.Items.Count)
                return itemsControl.Items[index];
            return null;
        }

        /// <summary>
        /// Lazy iterator that walks every item from index 0, realizing any container not yet
        /// generated, so a full enumeration realizes the whole level. The generator session stays
        /// open between yields and ends when the enumeration finishes or is disposed.
        /// </summary>
        public IEnumerable<UIElement> EnumerateContainers()
        {
            using (GeneratorHelper.Start(0))
            {
                UIElement child;
                while ((child = GeneratorHelper.NextContainer()) != null)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Removes all containers and children, unhooks the helper from ItemsChanged, and drops it
        /// so the next access to GeneratorHelper builds a fresh helper for the root's current
        /// virtualizing mode.
        /// </summary>
        public virtual void Reload()
        {
            GeneratorHelper.ClearAllContainers();
            GeneratorHelper.Detach();
            _GeneratorHelper = null;
        }

        /// <summary>
        /// Without ClipToBounds no layout clip is returned, so content that extends past the layout
        /// slot, such as nested rows, is still drawn.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            if (!ClipToBounds)
                return null;

            return base.GetLayoutClip(layoutSlotSize);
        }

        /// <summary>
        /// ParentPanel must be known before Root can be inherited from it; a panel that implements
        /// the root interface always uses itself instead.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The ancestor lookup goes through GetVisualParent, and the result is null when no
            // panel of this type encloses this one.
            this.ParentPanel = this.GetVisualParent<HierarchicalVirtualizingStackPanel>(null, true);
            if (this is IRootHierarchicalVirtualizingPanel)
            {
                this.Root = this as IRootHierarchicalVirtualizingPanel;
            }
            else if (this.ParentPanel != null)
            {
                this.Root = this.ParentPanel.Root;
            }

            // Every unload clears all containers and children, so the next layout after a reload
            // regenerates them from scratch.
            this.Unloaded += delegate
            {
                this.GeneratorHelper.ClearAllContainers();
            };
        }

        /// <summary>
        /// Measures only the containers that fit the available height, starting at the index
        /// derived from _LogicalOffset, and pushes offsets into the first nested host. The returned
        /// height excludes the hidden pixel offset, and the width is the widest child.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Both values are rebuilt by the generation loop below, so stale values from the
            // previous pass must not carry over.
            _PixelOffset = 0;
            VisibleContainerCount = 0;

            // Children get unlimited width, so the panel's desired width comes from its widest
            // child.
            double childConstraintWidth = double.PositiveInfinity;
            double childConstraintHeight = availableSize.Height;

            double maxDesiredWidth = 0;
            double accumulatedHeight = 0;

            double accumulatedHeaderHeight = 0;
            int firstVisibleItemIndex = this._FirstVisibleItemIndex;
            int lastVisibleItemIndex = this._LastVisibleItemIndex;

            // Only the root reads the scroll offset directly; nested hosts have their
            // _LogicalOffset written by their parent's measure.
            if (this.Root == this)
            {
                _LogicalOffset = this.Root.VerticalOffset;
            }

            // A collapsed node gets a zero height budget, so the loop condition fails at once,
            // nothing is generated and the desired size is zero.
            AdvTreeNode thisItem = this.ItemsControl as AdvTreeNode;
            if (thisItem != null && !thisItem.IsExpanded)
                childConstraintHeight = 0;
            else if (double.IsInfinity(childConstraintHeight))
            {
                // An unconstrained height is replaced by this panel's actual height, then the
                // parent's, then the window's, and finally 32, so the generation loop always has a
                // finite bound.
                if (this.ActualHeight > 0)
                    childConstraintHeight = this.ActualHeight;
                else if (this.ParentPanel != null && this.ParentPanel.ActualHeight > 0)
                    childConstraintHeight = this.ParentPanel.ActualHeight;
                else
                {
                    Window w = Window.GetWindow(this);
                    if (w != null)
                        childConstraintHeight = Window.GetWindow(this).ActualHeight;
                    else
                        childConstraintHeight = 32;
                }
            }

            // determine first item in the viewport
            double firstVisibleChildLogicalOffset;
            // The out value is how far into the first visible item's own extent the offset falls,
            // and it feeds both the nested host offset and the hidden pixel fraction below.
            _FirstVisibleItemIndex = DetermineFirstFisibleChildIndex(out firstVisibleChildLogicalOffset);
            _LastVisibleItemIndex = _LastVisibleItemIndex + (_FirstVisibleItemIndex - firstVisibleItemIndex);
            int visibleChildrenCount = 0;
            using (GeneratorHelper.Start(_FirstVisibleItemIndex))
            {
                // The header running total and its average are per pass; the average is recomputed
                // only from headers seen so far in this pass.
                accumulatedHeaderHeight = 0;
                double averageHeaderHeight = 0;
                UIElement liveContainer;
                // Generation stops once the accumulated height fills the budget (0.001 absorbs
                // rounding) or the generator runs out of items.
                while (childConstraintHeight - accumulatedHeight > 0.001 && (liveContainer = GeneratorHelper.NextContainer()) != null)
                {
                    visibleChildrenCount++;
                    HierarchicalVirtualizingStackPanel childHost = null;
                    ItemsControl childNode = liveContainer as ItemsControl;
                    // Only item containers that have items can host a nested panel;
                    // GetVirtualizingItemsHost also clears the containers of a collapsed node's
                    // host.
                    if (childNode != null && childNode.HasItems)
                    {
                        childHost = this.GetVirtualizingItemsHost(childNode, new Size(childConstraintWidth, childConstraintHeight - accumulatedHeight));
                        if (childHost != null)
                        {
                            // Apply the proper logical offset
                            bool childHostChanged = false;
                            // The first generated child gets its offset minus one, because the
                            // first logical row is its own header. For example, an out value of
                            // 2.5 gives its host 1.5, and 0.6 clamps to 0. Every later child's
                            // host shows from its first row, so it is reset to 0.
                            if (visibleChildrenCount == 1)
                            {
                                double newLogicalOffset = Math.Max(firstVisibleChildLogicalOffset - 1, 0);
                                if (newLogicalOffset != childHost._LogicalOffset)
                                {
                                    childHost._LogicalOffset = newLogicalOffset;
                                    childHostChanged = true;
                                }
                            }
                            else if (childHost._LogicalOffset != 0)
                            {
                                childHost._LogicalOffset = 0;
                                childHostChanged = true;
                            }
                            // Measure is invalidated only when the offset actually changes, which
                            // avoids starting another layout pass when nothing moved.
                            if (childHostChanged)
                            {
                                childHost.InvalidateMeasure();
                            }
                        }
                    }

                    double providedHeaderHeight = 0;
                    // IProvideStackingSize reports a header height. NaN means it is unknown yet,
                    // so the container is measured once with unlimited height and the value read
                    // again; if it is still NaN it counts as zero and is left out of the average.
                    IProvideStackingSize sizeContainer = liveContainer as IProvideStackingSize;
                    if (sizeContainer != null)
                    {
                        providedHeaderHeight = sizeContainer.HeaderHeight;
                        if (Double.IsNaN(providedHeaderHeight))
                        {
                            liveContainer.Measure(new Size(childConstraintWidth, Double.PositiveInfinity));
                            providedHeaderHeight = sizeContainer.HeaderHeight;
                            // This cast assumes every IProvideStackingSize container here is an
                            // AdvTreeNode.
                            if (!((AdvTreeNode)liveContainer).IsExpanded)
                            {
                                Size childSize = liveContainer.DesiredSize;
                                double providedSize = childSize.Height;
                            }
                        }
                        if (!double.IsNaN(providedHeaderHeight))
                        {
                            accumulatedHeaderHeight += providedHeaderHeight;
                            averageHeaderHeight = accumulatedHeaderHeight / visibleChildrenCount;
                        }
                        else
                            providedHeaderHeight = 0;
                    }
                    // Remove top part of the first container if running PixelScrolling
                    if (providedHeaderHeight > 0 && visibleChildrenCount == 1 && firstVisibleChildLogicalOffset > 0)
                    {
                        // With an out value of 1 or more the whole header is scrolled out,
                        // otherwise only its fraction. For example, 0.25 with a 20-pixel header
                        // gives a pixel offset of 5; the budget grows by 5 so the viewport is
                        // still filled, and the visible count drops by 0.25.
                        var visFraction = firstVisibleChildLogicalOffset >= 1 ? 1 : firstVisibleChildLogicalOffset % 1;
                        this._PixelOffset = visFraction * providedHeaderHeight;
                        childConstraintHeight = childConstraintHeight + _PixelOffset;
                        this.VisibleContainerCount = this.VisibleContainerCount - visFraction;
                    }
                    Size oldChildSize = liveContainer.DesiredSize;
                    double oldChildHeight = oldChildSize.Height;
                    double sizeLeft = childConstraintHeight - accumulatedHeight;
                    // Remeasure is skipped only when the measure is valid, the cached height is
                    // nonzero, at least the average header height and within the remaining space,
                    // and there is no nested host, because a host's offset may have changed.
                    bool isChanged = liveContainer.IsMeasureValid == false ||
                        oldChildHeight == 0 || oldChildHeight < averageHeaderHeight || oldChildHeight > sizeLeft ||
                        childHost != null;
                    // The height passed is at least the header height, so a row that starts near
                    // the bottom still measures its full header.
                    if (isChanged)
                        liveContainer.Measure(new Size(childConstraintWidth, Math.Max(sizeLeft, providedHeaderHeight)));
                    // A row that only partly fits counts by its visible share: with 8 pixels left
                    // and a 20-pixel header, 0.6 is subtracted below and 1 is added at the end,
                    // for a net 0.4.
                    accumulatedHeight += liveContainer.DesiredSize.Height;
                    maxDesiredWidth = Math.Max(maxDesiredWidth, liveContainer.DesiredSize.Width);
                    // If we are allocating more things than what fits the screen let's determine how much space of this is actually visible.
                    // This is needed to allow ScrollViewer to determine how many lines to scroll when user clicks on scroll down button.
                    if (sizeLeft < providedHeaderHeight)
                        this.VisibleContainerCount = this.VisibleContainerCount - (1 - sizeLeft / providedHeaderHeight);
                    // An expanded nested host adds its own visible count, so the root's count
                    // covers visible rows at every level. childHost is only non-null for tree node
                    // containers, which makes this cast hold.
                    if (childHost != null && ((AdvTreeNode)childHost.ItemsControl).IsExpanded)
                    {
                        this.VisibleContainerCount += childHost.VisibleContainerCount;
                    }
                    this.VisibleContainerCount += 1;
                }
            }
            // Replaces the earlier shifted estimate with the true last index for this pass.
            this._LastVisibleItemIndex = _FirstVisibleItemIndex + visibleChildrenCount - 1;

            // The helper decides what happens to off-window containers: the base helper does
            // nothing, the standard helper schedules delayed removal, and the recycling helper
            // recycles them at once.
            GeneratorHelper.Cleanup();
            // In the cacheless mode, the remaining containers are generated in idle time slices
            // once something is visible; a collapsed or empty host skips this.
            if (EffectiveVirtualizingMode == VirtualizingMode.StandardCacheless && visibleChildrenCount > 0)
            {
                GeneratorHelper.EnsureAllContainersGenerated();
            }

            if (firstVisibleItemIndex != this._FirstVisibleItemIndex || lastVisibleItemIndex != this._LastVisibleItemIndex)
                OnVisibleWindowChanged();

            // Arrange starts at minus _PixelOffset, so the hidden part of the first header is not
            // counted in the desired height; the value is never negative.
            return new Size(maxDesiredWidth, Math.Max(0, accumulatedHeight - _PixelOffset));
        }

        /// <summary>
        /// Raised from this panel, so it bubbles through ancestor panels and their item containers.
        /// </summary>
        private void OnVisibleWindowChanged()
        {
            RoutedEventArgs r = new RoutedEventArgs(VisibleWindowChangedEvent, this);
            this.RaiseEvent(r);
        }

        /// <summary>
        /// Returns a nested host only for tree node containers. An expanded node gets its existing
        /// items host or one created through PrepareItemsHost; a collapsed node returns whatever
        /// host it has, possibly null, after clearing it unless the cacheless mode keeps all
        /// containers.
        /// </summary>
        private HierarchicalVirtualizingStackPanel GetVirtualizingItemsHost(ItemsControl itemsControl, Size availableSize)
        {
            AdvTreeNode treeNode = itemsControl as AdvTreeNode;
            HierarchicalVirtualizingStackPanel host = null;
            if (treeNode != null)
            {
                host = treeNode.ItemsHost as HierarchicalVirtualizingStackPanel;
                if (treeNode.IsExpanded)
                {
                    if (host == null)
                    {
                        host = treeNode.PrepareItemsHost() as HierarchicalVirtualizingStackPanel;
                    }
                }
                else
                {
                    if (host != null)
                    {
                        if (EffectiveVirtualizingMode != VirtualizingMode.StandardCacheless)
                        {
                            // Clear nodes when node collapes
                            host.GeneratorHelper.ClearAllContainers();
                        }
                    }
                }
            }

            return host;
        }

        /// <summary>
        /// Walks the items, each taking one more than Root.GetItemFullExtent, until the running
        /// total passes _LogicalOffset. With extents of 3 and 4 and an offset of 5.5, item 0 ends
        /// at 3, item 1 reaches 7 &gt; 5.5, so the result is 1 with an out value of 2.5.
        /// </summary>
        private int DetermineFirstFisibleChildIndex(out double firstVisibleChildLogicalOffset)
        {
            int firstIndex = 0;
            firstVisibleChildLogicalOffset = _LogicalOffset;
            // A zero offset starts at the first item and passes the whole (zero) offset to it.
            if (_LogicalOffset == 0)
                return 0;

            ItemsControl itemsControl = this.ItemsControl;
            int itemCount = itemsControl.Items.Count;
            double accumulatedExtent = 0;
            for (int i = 0; i < itemCount; i++)
            {
                int itemExtent = this.Root.GetItemFullExtent(itemsControl.Items[i]) + 1;
                // Strictly greater, so an offset exactly on a boundary starts the next item with
                // an out value of 0.
                if (accumulatedExtent + itemExtent > _LogicalOffset)
                {
                    firstVisibleChildLogicalOffset = _LogicalOffset - accumulatedExtent;
                    break;
                }
                firstIndex++;
                accumulatedExtent += itemExtent;
            }
            // If the offset passes every item, the result is Items.Count and the out value keeps
            // the whole _LogicalOffset.
            return firstIndex;
        }

        /// <summary>
        /// Climbs the visual tree to the first element with a nonzero rendered height and returns
        /// its render size, or zero when none is found.
        /// </summary>
        private Size GetBoundingSize()
        {
            UIElement element = this;
            while (element != null && element.RenderSize.Height == 0)
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
            if (element != null)
                return element.RenderSize;
            return new Size(0, 0);
        }

        /// <summary>
        /// Returns true when no ancestor panel or handler marked the event Handled, meaning the
        /// container may be removed.
        /// </summary>
        private bool NotifyContainerVirtualizing(UIElement container)
        {
            object item = this.ItemFromContainer(container);
            ItemContainerEventArgs args = new ItemContainerEventArgs(ContainerVirtualizingEvent, container, item, this);
            this.OnContainerVirtualizing(args);
            return !args.Handled;
        }

        /// <summary>
        /// Raised for each container that was realized or re-inserted, after the generator has
        /// prepared it.
        /// </summary>
        private void NotifyContainerGenerated(UIElement container)
        {
            object item = this.ItemFromContainer(container);
            ItemContainerEventArgs args = new ItemContainerEventArgs(ContainerGeneratedEvent, container, item, this);
            this.OnContainerGenerated(args);
        }

        /// <summary>
        /// Places containers from the first visible index top-down at their desired heights.
        /// Earlier children and any that start below the bottom get an empty rectangle, which hides
        /// kept off-screen containers without removing them.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // With zero height nothing is arranged, so children keep their previous placement.
            if (finalSize.Height == 0)
                return finalSize;
            // Only the root applies the horizontal scroll; nested panels move with it because they
            // sit inside the root's children.
            double xStart = this == this.Root ? -this.Root.HorizontalOffset : 0;
            double yStart = -_PixelOffset;
            int index = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                AdvTreeNode childNode = child as AdvTreeNode;
                index = this.IndexFromContainer(child);
                // A child whose item is gone yields -1 from IndexFromContainer and is hidden like
                // any earlier child.
                if (index >= this._FirstVisibleItemIndex && yStart < finalSize.Height)
                {
                    double newHeight = child.DesiredSize.Height;
                    if (childNode != null)
                    {
                        if (childNode.RootLineAdorner != null)
                            childNode.RootLineAdorner.Attach();
                        // A row shorter than its header is given the header height plus one,
                        // although the next row still advances by the desired height.
                        if (newHeight < childNode.HeaderHeight)
                            newHeight = childNode.HeaderHeight + 1;
                    }
                    child.Arrange(new Rect(xStart, yStart, finalSize.Width, newHeight));
                    yStart += child.DesiredSize.Height;
                }
                else
                {
                    if (childNode != null && childNode.RootLineAdorner != null)
                        childNode.RootLineAdorner.Detatch();
                    // The line adorner is detached for hidden rows so it is not drawn for
                    // containers arranged to an empty rectangle.
                    child.Arrange(new Rect(0, 0, 0, 0));
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Ancestor panels get the first chance through the Within chain; the routed event is
        /// raised only when none of them handled it.
        /// </summary>
        protected virtual void OnContainerVirtualizing(ItemContainerEventArgs args)
        {
            this.OnContainerVirtualizingWithin(args);
            if (!args.Handled)
                this.RaiseEvent(args);
        }
        protected virtual void OnContainerGenerated(ItemContainerEventArgs args)
        {
            this.OnContainerGeneratedWithin(args);
            if (!args.Handled)
                this.RaiseEvent(args);
        }

        /// <summary>
        /// Forwards up the ParentPanel chain; overrides can mark args Handled before the routed
        /// event is raised by the panel that created the container.
        /// </summary>
        protected virtual void OnContainerVirtualizingWithin(ItemContainerEventArgs args)
        {
            if (this.ParentPanel != null)
            {
                this.ParentPanel.OnContainerVirtualizingWithin(args);
            }
        }
        protected virtual void OnContainerGeneratedWithin(ItemContainerEventArgs args)
        {
            if (this.ParentPanel != null)
            {
                this.ParentPanel.OnContainerGeneratedWithin(args);
            }
        }

        /// <summary>
        /// Fractional number of visible rows including expanded nested rows; partly hidden first
        /// and last rows count by their visible share.
        /// </summary>
        protected double VisibleContainerCount { get; private set; }

        /// <summary>
        /// Lets other code in the assembly empty this panel through its helper, with the helper's
        /// own bookkeeping.
        /// </summary>
        internal void ClearAllContainers()
        {
            this.GeneratorHelper.ClearAllContainers();
        }

        /// <summary>
        /// Gets a GeneratorHelper to use to generate the content of this panel.
        /// </summary>
        private ContainerGeneratorHelper GeneratorHelper
        {
            // The helper is chosen from the root's mode on first access and kept afterward:
            // StandardCacheless gets the base helper, Standard the delayed-removal helper, and any
            // other mode the recycling helper. A later mode change takes effect only after Reload.
            get
            {
                if (this._GeneratorHelper == null)
                {
                    if (this.EffectiveVirtualizingMode == VirtualizingMode.StandardCacheless)
                    {
                        this._GeneratorHelper = new ContainerGeneratorHelper(this);
                    }
                    else if (this.EffectiveVirtualizingMode == VirtualizingMode.Standard)
                    {
                        this._GeneratorHelper = new StandardVirtualizingContainerGeneratorHelper(this);
                    }
                    else
                    {
                        this._GeneratorHelper = new RecyclingContainerGeneratorHelper(this);
                    }
                }
                return this._GeneratorHelper;
            }
        }

        /// <summary>
        /// Basic ItemContainer generation and removal operations.
        /// </summary>
        private class ContainerGeneratorHelper
        {
            /// <summary>
            /// Base helper that realizes containers in order and never removes them on its own. It
            /// keeps the panel's children in step with the generator's realized containers for
            /// move, remove and replace changes until Detach unhooks it.
            /// </summary>
            public ContainerGeneratorHelper(HierarchicalVirtualizingStackPanel panel)
            {
                this.Panel = panel;

                // Have to reference InternalChildren property before accessing Generator property
                UIElementCollection children = panel.InternalChildren;
                this.Generator = panel.ItemContainerGenerator;
                ((ItemContainerGenerator)this.Generator).ItemsChanged += new System.Windows.Controls.Primitives.ItemsChangedEventHandler(HandleItemsCollectionChanged);
            }

            protected HierarchicalVirtualizingStackPanel Panel { get; private set; }
            /// <summary>
            /// The panel's generator, also cast to ItemContainerGenerator or
            /// IRecyclingItemContainerGenerator where the interface lacks a member.
            /// </summary>
            protected IItemContainerGenerator Generator { get; private set; }
            /// <summary>
            /// Child index where the next generated container goes; Start sets it and the public
            /// NextContainer overloads advance it.
            /// </summary>
            protected int _GenerationIndex = 0;

            public virtual IDisposable Start(int firstVisibleIndex)
            {
                // An offset of 0 means the item already has a container at child Index; otherwise
                // the new one goes right after realized child Index. With no realized containers,
                // item 10 maps to (-1, 11), so generation starts at child 0.
                GeneratorPosition position = Generator.GeneratorPositionFromIndex(firstVisibleIndex);
                _GenerationIndex = position.Offset == 0 ? position.Index : position.Index + 1;
                // Generation may begin at an already realized item; the returned session must be
                // disposed before another one starts.
                return Generator.StartAt(position, GeneratorDirection.Forward, true);
            }

            /// <summary>
            /// Each call returns the next container in item order, or null after the last item, and
            /// advances the shared child index.
            /// </summary>
            public UIElement NextContainer()
            {
                bool newlyRealized;
                return NextContainer(out newlyRealized);
            }

            public UIElement NextContainer(out bool newlyRealized)
            {
                return NextContainer(ref _GenerationIndex, out newlyRealized);
            }

            /// <summary>
            /// The base helper keeps every container, so there is nothing to clean up after
            /// measure.
            /// </summary>
            public virtual void Cleanup()
            {
            }

            public virtual void ClearAllContainers()
            {
                // The generator's realized containers are removed before the children so both end
                // up empty together.
                Generator.RemoveAll();
                Panel.RemoveInternalChildRange(0, Panel.InternalChildren.Count);
            }

            /// <summary>
            /// Needed before the helper is dropped; otherwise it would stay subscribed to the
            /// generator's ItemsChanged.
            /// </summary>
            public void Detach()
            {
                ((ItemContainerGenerator)this.Generator).ItemsChanged -= HandleItemsCollectionChanged;
            }

            /// <summary>
            /// Runs only while there are fewer children than items. GenerateAllContainers is queued
            /// at ApplicationIdle, and when it reports false because the generator was busy or its
            /// time ran out, this method queues itself again until generation completes.
            /// </summary>
            public void EnsureAllContainersGenerated()
            {
                if (Panel.Children.Count < Panel.ItemsControl.Items.Count)
                {
                    DispatcherOperation operation = Panel.Dispatcher.BeginInvoke(new Func<bool>(GenerateAllContainers), DispatcherPriority.ApplicationIdle);
                    operation.Completed += (s, e) =>
                    {
                        if (!(bool)operation.Result)
                        {
                            EnsureAllContainersGenerated();
                        }
                    };
                }
            }

            /// <summary>
            /// Generates the remaining containers while the application is idle.
            /// Returns false when the generator is busy or the time limit is reached before all containers are generated.
            /// </summary>
            private bool GenerateAllContainers()
            {
                // Comparing by subtraction keeps the 200 ms check correct even if TickCount wraps
                // around.
                long abortTime = Environment.TickCount + 200; // abort after 200 ms

                // Do not generate while the generator is already generating containers
                if (((ItemContainerGenerator)Generator).Status == GeneratorStatus.GeneratingContainers)
                    return false;

                // Walks from the first item with a local child index, skipping existing containers
                // and realizing the missing ones in place.
                int index = 0;
                using (Start(index))
                {
                    bool newlyRealized;
                    while (NextContainer(ref index, out newlyRealized) != null)
                    {
                        if (Environment.TickCount - abortTime > 0)
                        {
                            return false;   // we timed out before we could finish
                        }
                    }
                }

                return true;    // we finished before the time-out
            }

            /// <summary>
            /// GenerateNext returns either an existing container or a new one. Only a new one is
            /// inserted at the child index, or appended when the index is at the end, then prepared
            /// and announced. The index advances on every call, including the final null.
            /// </summary>
            protected virtual UIElement NextContainer(ref int index, out bool newlyRealized)
            {
                UIElement container = Generator.GenerateNext(out newlyRealized) as UIElement;
                if (newlyRealized)
                {
                    if (index >= Panel.InternalChildren.Count)
                    {
                        Panel.AddInternalChild(container);
                    }
                    else
                    {
                        Panel.InsertInternalChild(index, container);
                    }
                    // Preparing after insertion lets the container receive its item and templates
                    // while already in the visual tree.
                    Generator.PrepareItemContainer(container);
                    Panel.NotifyContainerGenerated(container);
                }
                // Alternation is reapplied to existing containers too, since rows above them may
                // have changed.
                SetAlternationIndex(container as AdvTreeNode, index, Panel.InternalChildren);
                index++;
                return container;
            }

            /// <summary>
            /// Both bounds are inclusive: with min 3 and max 7, only values below 3 or above 7
            /// return true.
            /// </summary>
            protected static bool OutsideMinMax(int i, int min, int max)
            {
                return i < min || i > max;
            }

            /// <summary>
            /// Treats a child index as the generator index of a realized container with zero offset
            /// and converts it to an item index.
            /// </summary>
            protected int GetItemIndex(int generatorIndex)
            {
                return Generator.IndexFromGeneratorPosition(new GeneratorPosition(generatorIndex, 0));
            }

            /// <summary>
            /// A move drops the containers at the old position; they are realized again at the new
            /// position when next needed.
            /// </summary>
            protected virtual void OnItemsMoved(ItemsChangedEventArgs args)
            {
                RemoveChildRange(args.OldPosition, args.ItemUICount);
            }

            protected virtual void OnItemsRemoved(ItemsChangedEventArgs args)
            {
                RemoveChildRange(args.Position, args.ItemUICount);
            }

            /// <summary>
            /// Replaces, one by one, each realized container affected by a replace in the same
            /// child slot, removing the old child first when the slot exists. The new container is
            /// prepared and reported to OnContainerReplaced, but ContainerGenerated is not raised.
            /// </summary>
            private void OnItemsReplace(ItemsChangedEventArgs args)
            {
                // No realized containers were affected, so the children need no change.
                if (args.ItemUICount == 0)
                    return;

                UIElementCollection children = this.Panel.InternalChildren;

                bool newlyRealized;
                using (Generator.StartAt(args.Position, GeneratorDirection.Forward, true))
                {
                    int ii;
                    for (ii = 0; ii < args.ItemUICount; ii++)
                    {
                        int insertIndex = args.Position.Index + ii;
                        UIElement child = Generator.GenerateNext(out newlyRealized) as UIElement;
                        if (insertIndex < children.Count)
                            this.Panel.RemoveInternalChildRange(insertIndex, 1);
                        this.Panel.InsertInternalChild(insertIndex, child);
                        Generator.PrepareItemContainer(child);
                        OnContainerReplaced(insertIndex, child);
                    }
                }
            }

            /// <summary>
            /// Hook for helpers that keep their own list of containers aligned with the children.
            /// </summary>
            protected virtual void OnContainerReplaced(int index, UIElement container)
            {
            }

            /// <summary>
            /// Only Move, Remove and Replace change the children here; other actions are ignored by
            /// this handler, as is any change that touches no realized container.
            /// </summary>
            private void HandleItemsCollectionChanged(object sender, ItemsChangedEventArgs e)
            {
                if (e.ItemUICount == 0)
                {
                    return;
                }

                if (e.Action == NotifyCollectionChangedAction.Move)
                {
                    OnItemsMoved(e);
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    OnItemsRemoved(e);
                }
                else if (e.Action == NotifyCollectionChangedAction.Replace)
                {
                    OnItemsReplace(e);
                }
            }

            /// <summary>
            /// A nonzero offset means the position lies after realized child Index, so the first
            /// affected child is Index plus one; nothing is removed when that start is past the
            /// end.
            /// </summary>
            protected void RemoveChildRange(GeneratorPosition position, int range)
            {
                UIElementCollection children = this.Panel.InternalChildren;

                int childIndex = position.Index;
                if (position.Offset > 0)
                    ++childIndex;
                if (range > 0 && childIndex < children.Count)
                    Panel.RemoveInternalChildRange(childIndex, range);
            }

            protected void MoveInternalChild(UIElement child, int destination)
            {
                this.MoveInternalChild(child, destination, this.Panel);
            }

            /// <summary>
            /// Removes the child before re-inserting it, so destination is an index in the
            /// shortened collection; any destination of zero or less appends to the end.
            /// </summary>
            protected void MoveInternalChild(UIElement child, int destination, HierarchicalVirtualizingStackPanel panel)
            {
                int oldIndex = panel.InternalChildren.IndexOf(child);
                panel.RemoveInternalChildRange(oldIndex, 1);
                if (destination > 0)
                    panel.InsertInternalChild(destination, child);
                else
                    panel.AddInternalChild(child);
            }

            /// <summary>
            /// Sets the node's AlternationIndex from its position in the whole tree, so alternation
            /// continues across levels. The count comes from the owning node's effective count or
            /// the top-level control, and a count below 2 leaves the node unchanged.
            /// </summary>
            protected void SetAlternationIndex(AdvTreeNode node, int childIndex, IList children)
            {
                if (node == null)
                    return;
                AdvTreeNode itemsControl;
                int alternationCount = 0;
                AdvTreeNode node1 = this.Panel.ItemsControl as AdvTreeNode;
                if (node1 != null)
                    alternationCount = node1.GetEffectiveAlternationCount(out itemsControl);
                else
                    alternationCount = ((AdvTree)this.Panel.ItemsControl).AlternationCount;
                if (alternationCount < 2)     // There is no need to assign alternation
                    return;
                int listIndex = ((VirtualizingTreePanel)this.Panel.Root).GetIndexOf(node);
                // For example, tree index 7 with an alternation count of 3 gives 1.
                node.AlternationIndex = listIndex % alternationCount;
            }
        }

        /// <summary>
        /// ItemContainerGenerator and Container management for VirtualizingStackPanel.
        /// </summary>
        private class StandardVirtualizingContainerGeneratorHelper : ContainerGeneratorHelper
        {
            /// <summary>
            /// Removes containers outside the visible range after the user has gone idle, working
            /// in short time slices that give up when interaction resumes.
            /// </summary>
            public StandardVirtualizingContainerGeneratorHelper(HierarchicalVirtualizingStackPanel panel) : base(panel) { }

            /// <summary>
            /// After each measure a background cleanup is queued, unless one is already queued or
            /// the delay timer is running.
            /// </summary>
            public override void Cleanup()
            {
                EnsureCleanup(false);
            }

            /// <summary>
            /// The queued background cleanup, cleared when it runs or when it is aborted in favor
            /// of the timer.
            /// </summary>
            private DispatcherOperation _cleanupOperation = null;
            /// <summary>
            /// Half-second delay timer; it keeps ticking while cleanup reports unfinished work and
            /// is stopped and cleared when cleanup finishes.
            /// </summary>
            private DispatcherTimer _delayCleanupTimer = null;

            private void EnsureCleanup(bool delay)
            {
                // There are two steps to cleanup operation.  First a delay of 500MS is undertaken to wait for user
                // inactivity.  If we detect this, then we attempt to queue a low priority cleanup operation.  If that
                // operation is not complete by the time some activity occurs (rendering an element becomes visible for example)
                // then we decide that we are still moving or viewing data and abort the operation.

                if (delay)      // if we are going to delay and wait for idle time
                {
                    // we will hold off long enough to see if the user (or the UI) remains idle for a half second.  This guarantees that 
                    // we will not have to do the cleanup operation when the user is actively interacting with the UI.

                    bool okToAddTimer = (_delayCleanupTimer == null);    // if we have not started a timer we can always add one

                    // if we have a timer already, then the user must have been scrolling
                    // attempting to abort the non-time operation will fail if we've already
                    // entered that phase.

                    if (okToAddTimer && _cleanupOperation != null)   // if we have a timer and a time-stopper operation is pending
                    {
                        okToAddTimer = _cleanupOperation.Abort();    // we might not be able to abort if unless the operation is still pending
                        if (okToAddTimer)
                            _cleanupOperation = null;
                    }

                    if (okToAddTimer)
                    {
                        _delayCleanupTimer = new DispatcherTimer();      // start a timer
                        _delayCleanupTimer.Tick += OnDelayCleanup;       // handler
                        _delayCleanupTimer.Interval = TimeSpan.FromMilliseconds(500);    // our delay amount
                        _delayCleanupTimer.Start();
                    }
                }
                else    // this is called after the time delay above expires, all we have to do now is queue (if necessary) the time operation
                {
                    if (_cleanupOperation == null && _delayCleanupTimer == null)     // if no operation pending (or queued to pending runtime, itself) and no timer pending
                        _cleanupOperation = Panel.Dispatcher.BeginInvoke(new Action(OnCleanup), DispatcherPriority.Background);
                }
            }

            /// <summary>
            /// This logic is invoked after a brief delay to allow any event in the UI to cancel us.
            /// </summary>
            private void OnDelayCleanup(object sender, EventArgs e)
            {
                // Each tick runs one cleanup slice. The timer keeps running while DoCleanup
                // returns true and is stopped otherwise, which allows a later EnsureCleanup(false)
                // to queue a new background operation.
                bool stopping = false;
                try
                {
                    stopping = DoCleanup();
                }
                finally
                {
                    if (!stopping)       // if we are done, since we are a repeating event, the handler must remove itself
                    {
                        _delayCleanupTimer.Stop();
                        _delayCleanupTimer = null;
                    }
                }
            }

            /// <summary>
            /// Background pass; unfinished work moves to the delay timer instead of being queued
            /// again at once.
            /// </summary>
            private void OnCleanup()
            {
                bool repeat = false;
                try
                {
                    repeat = DoCleanup();
                }
                finally
                {
                    _cleanupOperation = null;
                }

                // Keep running until all items are cleaned up.
                if (repeat)
                {
                    EnsureCleanup(true);
                }
            }

            /// <summary>
            /// Removes children whose items fall outside the visible range. It runs only when the
            /// extra children exceed twice the visible span, and it returns true when it stopped
            /// early and more work remains.
            /// </summary>
            private bool DoCleanup()
            {
                int startTime = Environment.TickCount;
                bool stopping = false;

                UIElementCollection children = Panel.InternalChildren;

                int minDesiredGenerated = Panel._FirstVisibleItemIndex;
                int maxDesiredGenerated = Panel._LastVisibleItemIndex;
                // With first 10 and last 20 this gives 10. With 35 children the threshold is 25 >
                // 20 and cleanup runs; with 25 children it is 15 and nothing happens.
                int containerCount = maxDesiredGenerated - minDesiredGenerated;   // the only item identies we can count on

                int cleanupThreshold = children.Count - containerCount;

                if( cleanupThreshold > (containerCount * 2) )
                {
                    // Do the cleanup is left mouse button is not presses
                    if (System.Windows.Input.Mouse.LeftButton == MouseButtonState.Pressed && cleanupThreshold < 1000)
                        return true;
                    // Removal is batched into runs of adjacent items; the start and count describe
                    // the pending run, and the last item index detects gaps.
                    int cleanupRangeStart = 0;
                    int cleanupCount = 0;
                    int lastGeneratedIndex = -1;

                    // ManageCleanup receives the loop counter by reference and moves it back after
                    // a removal, so the loop resumes at the right child.
                    for (int childIndex = 0; childIndex < children.Count; ++childIndex)
                    {
                        // Do cleanup for a period of time, then stop and complete cleanup later if needed.
                        int elapsedTime = Environment.TickCount - startTime;
                        // The 50 ms budget is checked only after a removal is pending, so a pass
                        // always makes some progress before it stops.
                        if (elapsedTime > 50 && cleanupCount > 0)
                        {
                            stopping = true;
                            break;
                        }
                        int localAdjustment = 0;
                        ManageCleanup(childIndex, minDesiredGenerated, maxDesiredGenerated, ref childIndex, ref cleanupRangeStart,
                            ref cleanupCount, ref lastGeneratedIndex, out localAdjustment);
                    }

                    // Do a final cleanup
                    if (cleanupCount > 0)
                    {
                        // The run still open when the loop ends is removed here.
                        CleanupRange(cleanupRangeStart, cleanupCount);
                    }
                }

                return stopping;
            }

            /// <summary>
            /// Adds one child to the current run or closes the run. A child is removable when its
            /// item is outside the range and no handler kept it; a kept child, or a removable one
            /// that does not directly follow the previous item, flushes the pending run first.
            /// </summary>
            private void ManageCleanup(int childIndex, int minDesiredGenerated, int maxDesiredGenerated, ref int counter,
                ref int cleanupRangeStart, ref int cleanupCount, ref int lastGeneratedIndex, out int counterAdjust)
            {
                counterAdjust = 0;
                bool contiguous = false;    // true if we can merge this index to another gen (e.g. distantly adjacent or first)
                bool mustRestart = false;       // true if we had to restart because we encountered a BB index
                // remember the child
                int itemIndex = GetItemIndex(childIndex);
                // The range check comes first, so ContainerVirtualizing is raised only for
                // children that are actually out of range.
                if (OutsideMinMax(itemIndex, minDesiredGenerated, maxDesiredGenerated) &&
                    Panel.NotifyContainerVirtualizing(Panel.InternalChildren[childIndex]))
                {
                    // we can cleanup this index, but should we restart the counter?  that depends on whether the index is
                    // adjacent to the previously generated index or we are just starting the counter.  If so, we can start
                    // on this index, otherwise we must create a new cleanup range.

                    if (itemIndex - lastGeneratedIndex == 1)    // if we are the next item index
                        ++cleanupCount;                 // move the pointer
                    else
                        contiguous = mustRestart = true;    // re-start
                }
                else    // we can't cleanup this index, it is required by the BB.
                {
                    // A child that must stay splits the run; the next run can only begin after it.
                    mustRestart = true;     // have to split our range
                }

                if (mustRestart)
                {
                    // Removing a run shifts later children down, so both the loop counter and the
                    // local index move back by the number removed.
                    if (cleanupCount > 0)       // if we wee counting back a range of elements to remove
                    {
                        CleanupRange(cleanupRangeStart, cleanupCount);  // remove that range
                        counterAdjust = cleanupCount;
                        counter -= counterAdjust;       // back up main counter to respond to children collection changes
                        childIndex -= counterAdjust;    // and our own index
                        cleanupCount = 0;
                    }

                    // A removable child that broke adjacency becomes the first child of a new run
                    // at its shifted index.
                    if (contiguous)     // if we are the next in series
                    {
                        cleanupRangeStart = childIndex;
                        cleanupCount = 1;
                    }
                    else
                    {
                        // The next run can start only after a kept child.
                        cleanupRangeStart = childIndex + 1;     // next child (there could be none) will start the range
                    }
                }

                // Recorded for every child, so the adjacency test always compares with the
                // immediately preceding child's item.
                lastGeneratedIndex = itemIndex;     // last index
            }

            /// <summary>
            /// Removing the same positions from both the children and the generator keeps child
            /// index and generator index aligned, which GetItemIndex relies on.
            /// </summary>
            private void CleanupRange(int startIndex, int count)
            {
                Panel.RemoveInternalChildRange(startIndex, count);
                this.Generator.Remove(new GeneratorPosition(startIndex, 0), count);
            }
        }

        /// <summary>
        /// Virtualized ItemContainer generation and removal operations -- used to implement VirtualizedStackPanel
        /// </summary>
        private class RecyclingContainerGeneratorHelper : ContainerGeneratorHelper
        {
            /// <summary>
            /// Containers in item order that the generator still treats as realized. A recycled
            /// container can stay here while detached, and CleanupRealizedContainers drops entries
            /// with no visual parent.
            /// </summary>
            private List<UIElement> _RealizedContainers;

            /// <summary>
            /// Returns off-window containers to the generator's recycle pool and re-inserts them
            /// when the generator hands them out again.
            /// </summary>
            public RecyclingContainerGeneratorHelper(HierarchicalVirtualizingStackPanel panel) : base(panel)
            {
                // The list starts as a snapshot of the current children, so existing containers
                // count as realized.
                _RealizedContainers = new List<UIElement>();
                foreach (UIElement child in panel.InternalChildren)
                {
                    this._RealizedContainers.Add(child);
                }
            }

            /// <summary>
            /// A new container is inserted normally. An existing one that is not at this slot of
            /// the realized list, or lies past its end, is treated as a recycled container and
            /// re-inserted; a null at the end of the items needs nothing.
            /// </summary>
            protected override UIElement NextContainer(ref int index, out bool newlyRealized)
            {
                UIElement container = Generator.GenerateNext(out newlyRealized) as UIElement;
                if (newlyRealized)
                {
                    InsertContainer(index, container, false);
                }
                else
                {
                    bool inconsistent;
                    if (container != null)
                    {
                        if (index < _RealizedContainers.Count)
                        {
                            inconsistent = _RealizedContainers[index] != container;
                        }
                        else
                        {
                            inconsistent = true;
                        }
                    }
                    else
                    {
                        inconsistent = false;       // nothing to set, don't worry or care
                    }

                    if (inconsistent)
                    {
                        InsertContainer(index, container, true);    // recycl the container
                    }
                }
                // Alternation is reapplied whether the container is new, recycled or already in
                // place.
                SetAlternationIndex(container as AdvTreeNode, index, _RealizedContainers);
                index++;
                return container;
            }

            /// <summary>
            /// The realized list is emptied too, otherwise it would still name containers that were
            /// removed.
            /// </summary>
            public override void ClearAllContainers()
            {
                base.ClearAllContainers();
                _RealizedContainers.Clear();
            }

            /// <summary>
            /// Recycling first shrinks the realized list; the disconnect pass then removes from the
            /// children anything no longer in it.
            /// </summary>
            public override void Cleanup()
            {
                RecycleContainers();
                DisconnectRecycledContainers();
            }

            /// <summary>
            /// Same child-index rule as the base helper, but the realized list is cut at the same
            /// index so both stay in step.
            /// </summary>
            protected override void OnItemsMoved(ItemsChangedEventArgs args)
            {
                UIElementCollection children = Panel.InternalChildren;

                int childIndex, itemCount;
                childIndex = args.OldPosition.Index;
                if (args.OldPosition.Offset > 0)
                    ++childIndex;
                itemCount = args.ItemUICount;
                if (itemCount > 0 && childIndex < children.Count)
                {
                    Panel.RemoveInternalChildRange(childIndex, itemCount);
                    _RealizedContainers.RemoveRange(childIndex, itemCount);
                }
            }

            /// <summary>
            /// Removes the affected children and the matching realized entries at the same index.
            /// </summary>
            protected override void OnItemsRemoved(ItemsChangedEventArgs args)
            {
                UIElementCollection children = Panel.InternalChildren;

                int childIndex, itemCount;
                childIndex = args.Position.Index;
                if (args.Position.Offset > 0)
                    ++childIndex;
                itemCount = args.ItemUICount;

                if (itemCount > 0 && childIndex < children.Count)
                {
                    Panel.RemoveInternalChildRange(childIndex, itemCount);
                    _RealizedContainers.RemoveRange(childIndex, itemCount);
                }
            }

            /// <summary>
            /// The replaced container takes over its slot in the realized list so later comparisons
            /// in NextContainer match.
            /// </summary>
            protected override void OnContainerReplaced(int index, UIElement container)
            {
                if (index < _RealizedContainers.Count)
                    _RealizedContainers[index] = container;
            }

            //Insert newly generated / recycled item
            private bool InsertContainer(int realizedIndex, UIElement container, bool isRecycled)
            {
                // Places a container just after the child holding the previous realized container,
                // so the children follow the realized order even when they include detached
                // leftovers. A recycled container already at that child index is left alone; one
                // that still has a parent is moved, and anything else is inserted or appended.
                // Returns whether a move happened.
                bool moved = false;

                UIElementCollection children = Panel.InternalChildren;

                int childIndex = 0;
                if (realizedIndex > 0)
                {
                    childIndex = ChildIndexFromRealizedIndex(realizedIndex - 1) + 1;
                }
                // Children are changed unless this is a recycled container that already sits at
                // the target child index.
                if (!isRecycled || childIndex >= children.Count || children[childIndex] != container)
                {
                    if (childIndex < children.Count)
                    {
                        int insertIndex = childIndex;
                        if (isRecycled && VisualTreeHelper.GetParent(container) != null)
                        {
                            MoveInternalChild(container, childIndex);
                            moved = true;
                        }
                        else
                        {
                            Panel.InsertInternalChild(insertIndex, container);
                        }
                    }
                    else
                    {
                        if (isRecycled && VisualTreeHelper.GetParent(container) != null)
                        {
                            MoveInternalChild(container, -1);
                            moved = true;
                        }
                        else
                        {
                            Panel.AddInternalChild(container);
                        }
                    }
                }

                // Every path records the container in the realized list, prepares it and raises
                // ContainerGenerated, including for recycled containers.
                _RealizedContainers.Insert(realizedIndex, container);
                Generator.PrepareItemContainer(container);
                Panel.NotifyContainerGenerated(container);
                return moved;
            }


            /// <summary>
            /// The search starts at the realized index because the children hold every realized
            /// container in the same order, plus possibly extra ones, so a realized container's
            /// child index is never smaller.
            /// </summary>
            private int ChildIndexFromRealizedIndex(int realizedChildIndex)
            {
                if (realizedChildIndex < _RealizedContainers.Count)
                {
                    UIElement realizedChild = _RealizedContainers[realizedChildIndex];
                    UIElementCollection children = Panel.InternalChildren;
                    for (int i = realizedChildIndex; i < children.Count; ++i)
                    {
                        if (children[i] == realizedChild)
                        {
                            return i;
                        }
                    }
                }

                // Unreachable?  There are as many or fewer generated children than there are
                // realized containers.  Return a child index that can't succeed.
                return realizedChildIndex;
            }

            /// <summary>
            /// Single in-order pass: a child is kept only when it is the next expected entry of the
            /// realized list. Every other child is removed from the panel but stays with the
            /// generator for reuse.
            /// </summary>
            private void DisconnectRecycledContainers()
            {
                int realizedIndex = 0;
                UIElement realizedChild = _RealizedContainers.Count > 0 ? _RealizedContainers[0] : null;

                UIElementCollection children = Panel.InternalChildren;
                for (int i = 0; i < children.Count; ++i)
                {
                    UIElement child = children[i];

                    // Keep any element that appears in order in the RealizedContainers snapshot.
                    if (child == realizedChild)
                    {
                        ++realizedIndex;
                        if (realizedIndex < _RealizedContainers.Count)
                        {
                            realizedChild = _RealizedContainers[realizedIndex];
                        }
                        else
                        {
                            realizedChild = null;
                        }
                        continue;
                    }

                    // All other elements are no longer realized. Disconnect them - leave for recycling.
                    Panel.RemoveInternalChildRange(i, 1);
                    // After a removal the next child shifts into this slot, so the index is
                    // stepped back before the loop advances.
                    --i; // not going to keep this child - don't change the position
                }
            }

            /// <summary>
            /// Runs backward so removals do not skip entries, and drops containers that left the
            /// visual tree before they could be shown again.
            /// </summary>
            private void CleanupRealizedContainers()
            {
                // Remove containers that didn't make it out of dispatcher idle time.
                for (int i = _RealizedContainers.Count - 1; i >= 0; --i)
                {
                    if (VisualTreeHelper.GetParent(_RealizedContainers[i]) == null)
                    {
                        _RealizedContainers.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Walks the realized list and recycles runs of adjacent items that lie outside the
            /// cache window and that no handler kept. A gap in item indexes or a kept container
            /// closes the current run, which is recycled before going on.
            /// </summary>
            private void RecycleContainers()
            {
                CleanupRealizedContainers();

                int cleanupRangeStart = -1;
                int cleanupCount = 0;
                int lastGeneratedIndex = -1;
                var realizedContainers = _RealizedContainers;
                bool isContinous = false;
                if (realizedContainers.Count > 0)
                {
                    for (int i = 0; i < realizedContainers.Count; i++)
                    {
                        // visit each realized container and apply validation checks
                        UIElement container = (UIElement)realizedContainers[i];
                        int prevIndex = lastGeneratedIndex;
                        lastGeneratedIndex = GetItemIndex(i);
                        object item = Panel.ItemFromContainer(container);
                        // The item index is derived from the realized slot through GetItemIndex; a
                        // jump of more than one means the run cannot continue across the gap.
                        if (lastGeneratedIndex - prevIndex != 1)
                        {
                            isContinous = true;
                        }
                        // The flag marks that the pending run must be flushed before this
                        // container is considered.
                        if (isContinous)
                        {
                            if (cleanupRangeStart >= 0 && cleanupCount > 0)
                            {
                                // cleanup this range of containers
                                CleanupRange(cleanupRangeStart, cleanupCount);
                                // Recycling shortens the realized list, so the loop index moves
                                // back by the number removed to stay on the same container.
                                i = i - cleanupCount;
                                cleanupCount = 0;
                                cleanupRangeStart = -1;
                            }
                            isContinous = false;
                        }

                        // check with container we should clean this container
                        if (this.IsOutsideCacheWindow(lastGeneratedIndex) && Panel.NotifyContainerVirtualizing(container))
                        {
                            // The first removable container after a flush opens a new run at its
                            // realized slot.
                            if (cleanupRangeStart == -1)
                            {
                                cleanupRangeStart = i;
                            }
                            cleanupCount++;
                        }
                        else
                        {
                            // A kept container closes the run at the next step.
                            isContinous = true;
                        }
                    }
                    // The run still open after the last container is recycled here.
                    if (cleanupRangeStart >= 0 && cleanupCount > 0)
                    {
                        // cleanup this range of containers
                        CleanupRange(cleanupRangeStart, cleanupCount);
                    }
                }
            }


            /// <summary>
            /// The RecyclingCacheless mode keeps exactly the visible range; other recycling modes
            /// also keep four items above and two below. For example, first 2 and last 8 give a
            /// window of 0 to 10, since the lower bound never goes below 0.
            /// </summary>
            private bool IsOutsideCacheWindow(int itemIndex)
            {
                int min;
                int max;
                if (Panel.EffectiveVirtualizingMode != VirtualizingMode.RecyclingCacheless)
                {
                    min = Math.Max(0,Panel._FirstVisibleItemIndex - 4);
                    max = Panel._LastVisibleItemIndex + 2;
                }
                else
                {
                    min = Panel._FirstVisibleItemIndex;
                    max = Panel._LastVisibleItemIndex;
                }
                return itemIndex < min || itemIndex > max;
            }

            /// <summary>
            /// Returns the containers at these generator positions to the recycle pool and drops
            /// them from the realized list; they remain children until DisconnectRecycledContainers
            /// runs.
            /// </summary>
            private void CleanupRange(int startIndex, int count)
            {
                ((IRecyclingItemContainerGenerator)this.Generator).Recycle(new GeneratorPosition(startIndex, 0), count);
                _RealizedContainers.RemoveRange(startIndex, count);
            }
        }
    }
}
