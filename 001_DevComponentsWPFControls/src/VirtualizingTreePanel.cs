/*
 * Models a virtualized tree as a flat list of rows. Vertical offset, viewport height and extent
 * height are counted in rows, while widths and horizontal offsets are in pixels. Expanded items
 * are tracked as records of item, parent item, child count and index, and the extent is summed
 * recursively from these records rather than from containers, which may have been recycled.
 * Expand, collapse, check and item-change events, together with container generation and
 * virtualization callbacks, keep the records and stored container values current, then refresh the
 * extent height and alternation indexes. The IScrollInfo members clamp offsets to the extent and
 * notify the ScrollOwner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Linq;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A customized HierarchicalVirtualizingStackPanel that handles the ability to virtualize trees.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class VirtualizingTreePanel : HierarchicalVirtualizingStackPanel, IRootHierarchicalVirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// ItemParent is null for root-level items. IsOrphaned marks a record whose item was
        /// removed from its collection; such a record has a null parent but is still excluded from
        /// the root-level sum in CalculateExtent. ChildCount is the number of direct child rows the
        /// item contributes.
        /// </summary>
        private class ExpandedItemRecord
        {
            public object Item;
            public object ItemParent;
            public int ChildCount;
            public int IndexInParent;
            public bool IsOrphaned;
        }

        #region Instance Fields

        internal AdvTree ParentTree { get; set; }
        /// <summary>
        /// Records are matched to items by reference on Item, and most lookups use SingleOrDefault,
        /// so at most one record may exist per item. CreateIsExpandedRecordFor reuses an existing
        /// record rather than adding a second one.
        /// </summary>
        private List<ExpandedItemRecord> _ExpandedItems = new List<ExpandedItemRecord>();

        /// <summary>
        /// Values are saved per item when a container is virtualized or its check state changes,
        /// and they are restored when a container is generated for that item again.
        /// </summary>
        private StoredContainerValues _StoredValues = new StoredContainerValues();

        #endregion

        #region Methods

        public VirtualizingTreePanel()
        {
            // The handlers are registered with handledEventsToo set to true, so they still run
            // when a node or the tree has already marked the event handled.
            this.AddHandler(AdvTreeNode.ExpandedEvent, new RoutedEventHandler(HandleTreeNodeExpanded), true);
            this.AddHandler(AdvTreeNode.CollapsedEvent, new RoutedEventHandler(HandleTreeNodeCollapsed), true);
            this.AddHandler(AdvTreeNode.CheckedEvent, new RoutedEventHandler(HandleTreeNodeChecked), true);
            this.AddHandler(AdvTreeNode.UncheckedEvent, new RoutedEventHandler(HandleTreeNodeUnchecked), true);
        }

        /// <summary>
        /// Given an item in the tree, determine extent of item, including it's children.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int GetItemFullExtent(object item)
        {
            // Counts only the rows below the item, not its own row, and gives 0 when the item has
            // no expanded record. Example: an expanded item with 3 children, one of which is
            // expanded with 2 children, gives 3 + 2 = 5.
            var expanded = _ExpandedItems.Where(e => e.Item == item).SingleOrDefault();
            if (expanded != null)
                return CalculateExtent(expanded);
            return 0;
        }

        /// <summary>
        /// Gets virtualization mode.
        /// </summary>
        public VirtualizingMode VirtualizingMode
        {
            get { return ParentTree == null ? VirtualizingMode.None : ParentTree.VirtualizingMode; }
        }

        /// <summary>
        /// Gets whether the tree is currently determining the size of its extent.
        /// </summary>
        public bool IsMeasuring { get; set; }

        /// <summary>
        /// Determines whether any part of the treeNode at given flattened index is in view.
        /// </summary>
        /// <param name="flattenedIndex"></param>
        /// <returns></returns>
        public bool IsInView(int flattenedIndex)
        {
            // Rows are compared against the row-based offset. Example: with an offset of 10 and a
            // viewport of 5.5, rows 10 through 15 are in view, because 15 < 15.5.
            bool isInView = flattenedIndex >= VerticalOffset;
            if (isInView)
                isInView = flattenedIndex < (VerticalOffset + ViewportHeight);

            return isInView;
        }

        /// <summary>
        /// Scroll the specifed node into view.
        /// </summary>
        /// <param name="node"></param>
        public double BringIntoView(AdvTreeNode node)
        {
            // A negative index means no row was found, and the method then returns 0 without
            // scrolling.
            int index = GetIndexOf(node);
            // Index 0 is the first root row and is brought into view like any other row.
            if (index >= 0)
                return BringIntoView(index);
            return 0d;
        }

        /// <summary>
        /// Scroll the specified index into view.
        /// </summary>
        /// <param name="flattenedIndex"></param>
        public double BringIntoView(int flattenedIndex)
        {
            // Returns the change applied to the vertical offset in rows, or 0 when the row is
            // already fully visible.
            double delta = 0d;

            // We don't need to bring anything into view if it's already visible.
            if (flattenedIndex < VerticalOffset)
            {
                // Scrolls up so that the row becomes the top row, without going above row 0.
                // Example: with offset 10 and index 4, delta is -6.
                delta = flattenedIndex - VerticalOffset;
                if (VerticalOffset + delta < 0d)
                    delta = -VerticalOffset;
            }
            else if (flattenedIndex + 1 > VerticalOffset + ViewportHeight)
            {
                // Scrolls down so that the row becomes the bottom row, without passing the end of
                // the extent. Example: with offset 10, viewport 5 and index 20, delta is 21 - 15 =
                // 6, giving offset 16 and showing rows 16 to 20.
                delta = (flattenedIndex + 1) - (VerticalOffset + ViewportHeight);
                if (VerticalOffset + ViewportHeight + delta > ExtentHeight)
                    delta = ExtentHeight - (VerticalOffset + ViewportHeight);
            }

            if (delta != 0d)
            {
                SetVerticalOffset(VerticalOffset + delta);
            }

            return delta;
        }

        /// <summary>
        /// Gets the flattened index of the given AdvTreeNode, by calculation.
        /// </summary>
        /// <param name="node">The AdvTreeNode to get the index for.</param>
        public int GetIndexOf(AdvTreeNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // Starts at -1 so that the first root row ends up at index 0.
            int flattenedIndex = -1;

            // The node's ancestors are pushed from the node upward, so popping walks down from the
            // root-level ancestor to the node, one level for each pass of the loop below.
            Stack<AdvTreeNode> hierarchicalIndex = new Stack<AdvTreeNode>();

            for (AdvTreeNode thisNode = node; thisNode != null; thisNode = thisNode.ParentNode)
                hierarchicalIndex.Push(thisNode);

            AdvTreeNode nextPanel;
            for (ItemsControl thisPanel = ParentTree; thisPanel != null; thisPanel = nextPanel)
            {
                var thisNode = hierarchicalIndex.Pop();
                int preceedingArea = 0;

                // Each level adds the row of every preceding sibling, the rows under any expanded
                // preceding sibling, and 1 for moving onto this node. Example: with root items A,
                // expanded with 2 children, and B, B is at -1 + 1 + 1 + 2 = 3. B's second child,
                // with no expanded siblings before it, is at 3 + 1 + 1 = 5.
                var indexWithinParent = thisPanel.Items.IndexOf(thisNode.Item);
                for (int i = 0; i < indexWithinParent; i++)
                {
                    var sibling = thisPanel.Items[i];
                    var siblingExpanded = _ExpandedItems.Where(e => e.Item == sibling).SingleOrDefault();
                    if (siblingExpanded != null)
                        preceedingArea += CalculateExtent(siblingExpanded);
                }

                flattenedIndex += 1 + indexWithinParent + preceedingArea;
                // The node at this level becomes the items control searched at the next level. The
                // loop ends once the target node itself has been counted.
                nextPanel = (hierarchicalIndex.Count > 0 ? thisNode : null);
            }

            return flattenedIndex;
        }

        /// <summary>
        /// Returns the row offset of a child relative to the parent's first child row, not an
        /// absolute index. Example: if the sibling at index 0 is expanded with an extent of 4, the
        /// child at index 1 is at 1 + 4 = 5. A null parent means the root items.
        /// </summary>
        internal int GetFlattennedIndexWithin(AdvTreeNode parent, int indexWithinParent)
        {
            IList items;

            if (parent != null)
                items = parent.Items;
            else
                items = ParentTree.Items;

            var total = 0;
            for (int i = 0; i < indexWithinParent; i++)
            {
                var item = items[i];
                total += GetItemFullExtent(item);
            }

            int index = indexWithinParent + total;
            return index;
        }

        /// <summary>
        /// Given flattened index, return the associated treednode.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public AdvTreeNode GetNodeAt(int index, bool create)
        {
            // Walks the rows in display order, skipping whole expanded subtrees that end before
            // the target and descending into the one that contains it. Example: with A expanded
            // over 2 rows and B expanded with 2 children, the index 5 skips A to row 2, reaches B
            // at row 3, descends, and returns B's second child at row 5. When create is false, an
            // unrealized container yields null.
            int flattenedIndex = -1;

            HierarchicalVirtualizingStackPanel panel = this;
            while (flattenedIndex <= index)
            {
                foreach (var item in panel.ItemsControl.Items)
                {
                    flattenedIndex++;
                    if (flattenedIndex == index)
                    {
                        return panel.ContainerFromIndex(panel.ItemsControl.Items.IndexOf(item), create) as AdvTreeNode;
                    }

                    var expanded = _ExpandedItems.Where(e => e.Item == item).SingleOrDefault();

                    if (expanded != null)
                    {
                        // The last row index covered by the expanded item. If the target is at or
                        // before it, the target is inside this subtree.
                        var childFlattenedCount = flattenedIndex + CalculateExtent(expanded);
                        if (childFlattenedCount >= index)
                        {
                            var container = panel.ContainerFromIndex(panel.ItemsControl.Items.IndexOf(item), create) as AdvTreeNode;
                            if (container != null)
                            {
                                // Descends into the child panel. The count is not reset, so the
                                // first child is numbered one after its parent's row.
                                panel = container.ItemsHost as HierarchicalVirtualizingStackPanel;
                                if (panel == null)
                                    panel = (HierarchicalVirtualizingStackPanel)container.PrepareItemsHost();

                                break;
                            }
                            else
                                return null;
                        }
                        else
                        {
                            flattenedIndex = childFlattenedCount;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Raises the Control.Initialized event. This method is invoked whenever System.Windows.Controls.Control.IsInitialized is set to true.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Until a node is expanded, the extent is one row for each root item. The ItemsChanged
            // and SizeChanged subscriptions keep the records and offsets in step with the tree.
            this.ParentTree = ItemsControl.GetItemsOwner(this) as AdvTree;
            if (this.ParentTree != null)
            {
                this.ExtentHeight = this.ParentTree.Items.Count;
                this.ParentTree.ItemsChanged += new ItemsChangedRoutedEventHandler(HandleParentTreeItemsChanged);
                this.ParentTree.SizeChanged += new SizeChangedEventHandler(HandleParentTreeSizeChanged);
            }
        }

        /// <summary>
        /// Returns a clip that extends horizontally over the parent tree's padding.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // The clip is widened by the tree's left and right padding, so content drawn over that
            // padding is not cut off.
            Rect clip = new Rect(this.RenderSize);
            Thickness padding = ParentTree.Padding;
            clip.X = -padding.Left;
            clip.Width = clip.Width + (ParentTree.Padding.Right + ParentTree.Padding.Left);
            clip.Y = 0.2;
            return new RectangleGeometry() { Rect = clip };
        }

        /// <summary>
        /// Measures the children of a System.Windows.Controls.VirtualizingPanel object in anticipation of arranging them during the System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size) pass.
        /// </summary>
        /// <param name="availableSize">The size that is available to the child elements.</param>
        /// <returns>The desired size of the System.Windows.Controls.VirtualizingPanel.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // While IsMeasuring is true, RefreshExtentHeight and CreateIsExpandedRecordFor skip
            // their extent updates, so the extent is not recomputed in the middle of the layout
            // pass.
            this.IsMeasuring = true;

            // Check for a difference in viewport height info, indicating that this is the first time measuring the tree during initialization.
            bool firstInit = (this.ViewportHeight == 0d);

            // Measure children.
            Size s = base.MeasureOverride(availableSize);

            // Determine number of containers, including partial items, that are visible.
            double vipRows = this.VisibleContainerCount;
            // If the rows that were measured fill less than the available height, the row count is
            // scaled up to fill the whole height. Example: 10 containers measuring 200 px in 300
            // px give 15 viewport rows.
            if (!double.IsPositiveInfinity(availableSize.Height) && availableSize.Height > s.Height && s.Height > 0d)
            {
                vipRows = vipRows * (availableSize.Height / s.Height);
            }

            if (firstInit)
            {
                this.AttemptEstimateTrueExtent();
            }

            // Update scroll information
            this.UpdateViewportWidth(availableSize.Width);
            this.UpdateExtentWidth(s.Width);

            this.UpdateViewportHeight(vipRows);
            this.IsMeasuring = false;

            // Since we're no longer "IsMeasuring", refresh extent height.
            if (firstInit)
                RefreshExtentHeight();

            return s;
        }

        /// <summary>
        /// Sets up a tree item's state when prepared.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnContainerGeneratedWithin(ItemContainerEventArgs args)
        {
            AdvTreeNode treeNode = args.Container as AdvTreeNode;
            if (treeNode != null)
            {
                // Values are restored before the expanded check. A collapsed container whose item
                // has a record is passed to VerifyExpandedRecordIfExists, which expands it again,
                // so a recycled expanded item reappears expanded.
                _StoredValues.RestoreValues(args.Item, treeNode);

                if (treeNode.IsExpanded)
                    CreateIsExpandedRecordFor(treeNode);
                else
                    VerifyExpandedRecordIfExists(treeNode);
            }
        }

        /// <summary>
        /// Saves a container's state before being marked for recycle.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnContainerVirtualizingWithin(ItemContainerEventArgs args)
        {
            AdvTreeNode treeNode = args.Container as AdvTreeNode;
            if (treeNode != null)
            {
                // Item IS Expanded - Visibility can be determined through its state. Do not virtualize expanded nodes. Can't think of other reasons.
                if (treeNode.HasItems && treeNode.IsExpanded || (treeNode.IsSelected && treeNode.IsKeyboardFocusWithin || treeNode.IsEditing || treeNode.IsCellEditing))
                    args.Handled = true;

                // Recycled items will need their state remembered to properly populate themselves when after they are reintroduced.
                _StoredValues.StoreValues(args.Item, treeNode, AdvTreeNode.IsCheckedProperty);
            }
        }

        private void HandleParentTreeItemsChanged(object sender, ItemsChangedRoutedEventArgs e)
        {
            // Don't need to check if tree is empty. Tree would raise reset event.
            NotifyCollectionChangedEventArgs arg = e.OriginalArgs;
            // Returns early on Reset without touching any record.
            bool extentChanged = false;

            // reset is raised under 2 circumstances, panel has generated too many containers (i.e. it has hit buffer), or tree
            // really is reset.
            if (arg.Action == NotifyCollectionChangedAction.Reset)
                return;

            // Tree is expanded, and items changed within it.
            AdvTreeNode node = e.OriginalSource as AdvTreeNode;
            if (node != null && node.IsExpanded)
            {
                var expandedRecord = _ExpandedItems.Where(exp => exp.Item == node.Item).SingleOrDefault();
                if (expandedRecord == null)
                    expandedRecord = CreateIsExpandedRecordFor(node);

                int itemCount = node.Items.Count;
                if (itemCount != expandedRecord.ChildCount)
                {
                    expandedRecord.ChildCount = itemCount;
                    extentChanged = true;
                }
            }

            // Item has been added or removed to the tree. 

            if (arg.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is examined. A record that already exists for it is
                // given the new parent's item, or null at root level. IsOrphaned is left unchanged
                // here and is cleared when a container is generated for the item again.
                object childItem = e.OriginalArgs.NewItems[0];
                var record = _ExpandedItems.Where(exp => exp.Item == childItem).SingleOrDefault();
                if (record != null)
                {
                    record.ItemParent = (node != null ? node.Item : null);
                    extentChanged = true;
                }
            }
            else if (arg.Action == NotifyCollectionChangedAction.Remove)
            {
                // Only the first removed item is examined. Its record is kept but marked orphaned,
                // so it no longer adds rows under any parent or at root level.
                object childItem = e.OriginalArgs.OldItems[0];
                var record = _ExpandedItems.Where(exp => exp.Item == childItem).SingleOrDefault();
                if (record != null)
                {
                    record.ItemParent = null;
                    record.IsOrphaned = true;
                    extentChanged = true;
                }
            }

            if (extentChanged)
                RefreshExtentHeight();

            // ItemsChanged on trees refer to the changes of the immediate children of the node.
            this.EnsureCorrectAlternationIndexes(node);
        }

        private void HandleTreeNodeExpanded(object sender, RoutedEventArgs e)
        {
            AdvTreeNode treeNode = (AdvTreeNode)e.OriginalSource;
            // Leaf nodes are ignored, so no record with zero children is created for them.
            if (!treeNode.HasItems)
                return;

            this.CreateIsExpandedRecordFor(treeNode);

            // Invoke measure on node to force refresh of displayed state.
            if (treeNode.ItemsHost != null)
                treeNode.ItemsHost.InvalidateMeasure();

            // Runs at ContextIdle, after layout, so that GetNodeAt, which does not create
            // containers, can find the newly generated child rows.
            Dispatcher.BeginInvoke(new Action<AdvTreeNode>(EnsureCorrectAlternationIndexes), DispatcherPriority.ContextIdle, new object[] { treeNode });
        }

        /// <summary>
        /// Tracks a node being collapsed.
        /// </summary>
        private void HandleTreeNodeCollapsed(object sender, RoutedEventArgs e)
        {
            AdvTreeNode treeNode = (AdvTreeNode)e.OriginalSource;

            // Only this node's record is removed. Records of expanded descendants remain but can
            // no longer be reached from the root in CalculateExtent, so they stop adding rows.
            // They count again if this node is expanded again.
            var record = _ExpandedItems.Where(exp => exp.Item == treeNode.Item).FirstOrDefault();

            if (record != null)
            {
                this._ExpandedItems.Remove(record);
                RefreshExtentHeight();
            }

            EnsureCorrectAlternationIndexes(treeNode);
        }

        private void HandleTreeNodeChecked(object sender, RoutedEventArgs e)
        {
            AdvTreeNode treeNode = (AdvTreeNode)e.OriginalSource;

            // Update stored checked state.
            if (treeNode.GetBindingExpression(AdvTreeNode.IsCheckedProperty) == null)
                _StoredValues.StoreValues(treeNode.Item, treeNode, AdvTreeNode.IsCheckedProperty);
        }

        private void HandleTreeNodeUnchecked(object sender, RoutedEventArgs e)
        {
            AdvTreeNode treeNode = (AdvTreeNode)e.OriginalSource;

            // Update stored checked state.
            if (treeNode.GetBindingExpression(AdvTreeNode.IsCheckedProperty) == null)
                _StoredValues.StoreValues(treeNode.Item, treeNode, AdvTreeNode.IsCheckedProperty);
        }

        private void HandleParentTreeSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // If vertical offset is greater than max offset value available given viewport height, set it to max offset.
            if (e.HeightChanged && this.VerticalOffset > (this.ExtentHeight - this.ViewportHeight))
            {
                SetVerticalOffset((this.ExtentHeight - this.ViewportHeight));
            }
            else if (e.WidthChanged && this.HorizontalOffset > (this.ExtentWidth - this.ViewportWidth))
                SetHorizontalOffset((this.ExtentWidth - this.ViewportWidth));
        }

        /// <summary>
        /// Fixes alternation indexes on visible nodes. Should only be required when visible nodes change states (i.e. Expanded and Collapsed) and node add/removals.
        /// </summary>
        internal void EnsureCorrectAlternationIndexes(AdvTreeNode changingNode)
        {
            // Counts below 2 leave nothing to alternate, so the method returns at once.
            int alternationCount = ParentTree.AlternationCount;

            if (alternationCount < 2)
                return;

            // Rows above the changing node keep their indexes, so the pass starts at that node's
            // row and runs to the bottom of the viewport. Only realized nodes are updated.
            // Example: with a count of 2, even rows get 0 and odd rows get 1.
            var visibleStartIndex = (changingNode != null ? GetIndexOf(changingNode) : (int)Math.Floor(VerticalOffset));
            for (int i = visibleStartIndex; i < VerticalOffset + ViewportHeight; i++)
            {
                var node = GetNodeAt(i, false);
                if (node != null)
                {
                    node.AlternationIndex = (i % alternationCount);
                }
            }
        }

        /// <summary>
        /// Manually clear expanded record. Will raise collapsed event on node.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="includeDescendents"></param>
        internal void ClearExpandedRecordFor(object item, bool includeDescendents)
        {
            // The record is removed before the node is collapsed. The collapsed event raised below
            // then finds no record to remove.
            var record = _ExpandedItems.Where(e => e.Item == item).SingleOrDefault();
            if (record != null)
                this._ExpandedItems.Remove(record);

            AdvTreeNode node = ParentTree.ContainerFromItem(item, true);
            if (node != null)
            {
                if (node.IsExpanded)
                    node.IsExpanded = false;

                if (includeDescendents)
                    ClearExpandedRecordTree(node);
            }

            RefreshExtentHeight();

            // Update alternation indexes visible.
            EnsureCorrectAlternationIndexes(node);
        }

        /// <summary>
        /// Attempts to measure child nodes if they are currently expanded in order to accurately calculate estimated extent during initialization.
        /// </summary>
        private void AttemptEstimateTrueExtent()
        {
            // If there are only children, do not bother trying to attempt to measure them for expanded items, since the expanded nodes is all we have.
            if (_FirstVisibleItemIndex == 0 && _LastVisibleItemIndex >= (ItemsControl.Items.Count - 1))
                return;

            // Runs while IsMeasuring is true, so the extent is recalculated only after the measure
            // pass ends. Only realized nodes that are expanded and already have a record are
            // refreshed.
            foreach (AdvTreeNode node in EnumerateContainers())
            {
                if (node.HasItems && node.IsExpanded && this._ExpandedItems.Where(e => e.Item == node.Item).FirstOrDefault() != null)
                    CreateIsExpandedRecordFor(node);
            }
        }

        private void ClearExpandedRecordTree(AdvTreeNode parentNode)
        {
            // The matches are copied with ToList because records are removed from _ExpandedItems
            // inside the loop, and changing a List during enumeration throws
            // InvalidOperationException.
            foreach (var child in this._ExpandedItems.Where(e => e.ItemParent == parentNode.Item).ToList())
            {
                this._ExpandedItems.Remove(child);
                var childNode = ParentTree.FindNode(child.Item, parentNode, true);
                if (childNode != null)
                {
                    childNode.IsExpanded = false;

                    ClearExpandedRecordTree(childNode);
                }
            }
        }

        private void RefreshExtentHeight()
        {
            // Does nothing during a measure pass. MeasureOverride calls this method again after
            // its first pass.
            if (!IsMeasuring)
            {
                var totalExtent = CalculateExtent();
                this.UpdateExtentHeight(totalExtent);
            }
        }

        private void VerifyExpandedRecordIfExists(AdvTreeNode treeNode)
        {
            // Brings an existing record in line with the node's current parent, child count and
            // index, and expands the node again. The extent is refreshed only when a stored value
            // actually changed.
            var record = this._ExpandedItems.Where(e => e.Item == treeNode.Item).SingleOrDefault();
            if (record != null)
            {
                bool extentChanged = false;

                if (record.IsOrphaned)
                {
                    record.IsOrphaned = false;
                    extentChanged = true;
                }

                var parent = (treeNode.ParentNode != null ? treeNode.ParentNode.Item : null);
                if (record.ItemParent != parent)
                {
                    record.ItemParent = parent;
                    extentChanged = true;
                }

                var itemCount = treeNode.Items.Count;
                if (record.ChildCount != itemCount)
                {
                    extentChanged = true;
                    record.ChildCount = treeNode.Items.Count;
                }

                var indexInParent = (treeNode.ParentNode != null ? treeNode.ParentNode.Items.IndexOf(record.Item) : ParentTree.Items.IndexOf(record.Item));
                if (record.IndexInParent != indexInParent)
                {
                    record.IndexInParent = indexInParent;
                    extentChanged = true;
                }

                if (!treeNode.IsExpanded)
                    treeNode.IsExpanded = true;

                if (extentChanged)
                    this.RefreshExtentHeight();
            }
        }

        /// <summary>
        /// Creates a record or updates the existing one for the node. It clears any orphaned mark
        /// and sets the parent's item and index, or null and the index among the tree's items for a
        /// root-level node.
        /// </summary>
        private ExpandedItemRecord CreateIsExpandedRecordFor(AdvTreeNode treeNode)
        {
            var record = this._ExpandedItems.Where(e => e.Item == treeNode.Item).SingleOrDefault();
            if (record == null)
            {
                record = new ExpandedItemRecord() { Item = treeNode.Item };
                this._ExpandedItems.Add(record);
            }

            record.IsOrphaned = false;
            record.ChildCount = treeNode.Items.Count;
            if (treeNode.ParentNode != null)
            {
                record.ItemParent = treeNode.ParentNode.Item;
                record.IndexInParent = treeNode.ParentNode.Items.IndexOf(record.Item);
            }
            else
            {
                record.ItemParent = null;
                record.IndexInParent = ParentTree.Items.IndexOf(record.Item);
            }


            if (!this.IsMeasuring)
            {
                RefreshExtentHeight();
            }

            return record;
        }

        /// <summary>
        /// Calculates total extent of items from the perspective of the root.
        /// </summary>
        /// <returns></returns>
        private int CalculateExtent(ExpandedItemRecord expanded = null)
        {
            // With no argument, sums the whole tree: the root item count plus the extent of each
            // root-level record that is not orphaned. With a record, gives its child count plus
            // the extents of expanded children. Example: 3 root items, where A is expanded with 2
            // children and one of those is expanded with 4, gives 4 + 2 + 3 = 9 rows.
            var extent = 0;

            IEnumerable<ExpandedItemRecord> childItems;

            if (expanded != null)
                childItems = _ExpandedItems.Where(e => e.ItemParent == expanded.Item);
            else
                childItems = _ExpandedItems.Where(e => e.ItemParent == null && !e.IsOrphaned);

            foreach (var item in childItems)
            {
                extent += CalculateExtent(item);
            }

            extent += (expanded != null ? expanded.ChildCount : ParentTree.Items.Count);

            return extent;
        }

        #endregion

        #region IScrollInfo Implementation

        protected void UpdateExtentHeight(double height)
        {
            // Changes of 0.1 or less are ignored, which avoids needless InvalidateScrollInfo calls
            // for rounding noise. The other Update methods follow the same rule.
            if (SignificantDifference(this.ExtentHeight, height))
            {
                this.ExtentHeight = height;

                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        protected void UpdateViewportHeight(double height)
        {
            if (SignificantDifference(this.ViewportHeight, height))
            {
                this.ViewportHeight = height;

                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        protected void UpdateExtentWidth(double width)
        {
            if (SignificantDifference(this.ExtentWidth, width))
            {
                this.ExtentWidth = width;

                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        protected void UpdateViewportWidth(double width)
        {
            if (SignificantDifference(this.ViewportWidth, width))
            {
                this.ViewportWidth = width;

                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();
            }
        }

        public ScrollViewer ScrollOwner { get; set; }
        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; set; }
        public double ExtentHeight { get; private set; }
        public double ExtentWidth { get; private set; }
        public double ViewportHeight { get; private set; }
        public double ViewportWidth { get; private set; }

        public void LineUp()
        {
            // Moves the view by one row, because vertical offsets are counted in rows.
            this.SetVerticalOffset(this.VerticalOffset - 1.0);
        }

        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 1.0);
        }

        public void PageUp()
        {
            // A page is a third of the viewport. Example: with a viewport of 12 rows, the view
            // moves by 4 rows.
            this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight / 3.0);
        }

        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight / 3.0);
        }

        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 1);
        }

        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 1);
        }

        public void LineLeft()
        {
            // Moves by 5% of the scrollable width, capped at 10 px. Example: with an extent of 400
            // and a viewport of 300, the move is 5 px. When the content fits, the delta is not
            // positive and nothing scrolls.
            double delta = Math.Min(10, 0.05 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset - delta);
        }

        public void LineRight()
        {
            double delta = Math.Min(10, 0.05 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset + delta);
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Returns an empty rectangle without changing any offset. Rows are scrolled into view
            // through BringIntoView.
            return new Rect();
        }

        public void MouseWheelLeft()
        {
            double delta = Math.Min(10, 0.05 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset - delta);
        }

        public void MouseWheelRight()
        {
            double delta = Math.Min(10, 0.05 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset + delta);
        }

        public void PageLeft()
        {
            // Moves by 20% of the scrollable width, capped at 50 px. Example: a scrollable width
            // of 100 gives 20 px.
            double delta = Math.Min(50, 0.20 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset - delta);
        }

        public void PageRight()
        {
            double delta = Math.Min(50, 0.20 * (ExtentWidth - ViewportWidth));
            if (delta > 0)
                SetHorizontalOffset(HorizontalOffset + delta);
        }

        public void SetHorizontalOffset(double offset)
        {
            // Clamps the offset to 0 through ExtentWidth minus ViewportWidth, and uses 0 when the
            // content fits. A change is followed by a new measure pass so the content is laid out
            // again.
            if (offset < 0 || this.ViewportWidth >= this.ExtentWidth)
            {
                offset = 0;
            }
            else if (offset + this.ViewportWidth > this.ExtentWidth)
            {
                offset = this.ExtentWidth - this.ViewportWidth;
            }

            if (this.SignificantDifference(this.HorizontalOffset, offset))
            {
                this.HorizontalOffset = offset;
                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();

                this.InvalidateMeasure();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Clamps the offset to 0 through ExtentHeight minus ViewportHeight. Example: with an
            // extent of 20 and a viewport of 5, a request for 18 becomes 15.
            if (offset < 0 || this.ViewportHeight >= this.ExtentHeight)
            {
                offset = 0;
            }
            else if (offset + this.ViewportHeight > this.ExtentHeight)
            {
                offset = this.ExtentHeight - this.ViewportHeight;
            }

            // Workaround over what may be a rounding error, where the difference is a matter of decimals.
            if (offset < 0.1)
                offset = 0;

            if (this.SignificantDifference(this.VerticalOffset, offset))
            {
                this.VerticalOffset = offset;
                if (this.ScrollOwner != null)
                    this.ScrollOwner.InvalidateScrollInfo();

                // A new measure pass generates the containers for the rows now in view.
                InvalidateMeasure();
            }
        }

        private bool SignificantDifference(double value1, double value2)
        {
            // The 0.1 tolerance is shared by every offset and size update in this class.
            return Math.Abs(value1 - value2) > 0.1;
        }

        #endregion
    }
}
