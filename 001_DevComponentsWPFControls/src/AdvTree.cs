using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The AdvTree control represents a hierarchical tree of items indenting each level
    /// of items.
    /// </summary>
    [DesignTimeVisible(true)]
    public class AdvTree : AdvTabularControl
    {
        #region Static Constructor
        static AdvTree()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvTree), new FrameworkPropertyMetadata(typeof(AdvTree)));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the Panel that hosts child nodes.
        /// </summary>
        internal VirtualizingTreePanel TreePanel { get { return ItemsHost as VirtualizingTreePanel; } }

        /// <summary>
        /// Gets total number of rows/nodes displayed in control.
        /// </summary>
        [Browsable(false)]
        public int NodeCount
        {
            get
            {
                var treePanel = TreePanel;
                if(treePanel != null)
                    return (int)treePanel.ExtentHeight;
                return Items.Count;
            }
        }

        /// <summary>
        /// Gets index of first visible node.
        /// </summary>
        [Browsable(false)]
        public int FirstVisibleNodeIndex
        {
            get
            {
                var treePanel = TreePanel;
                if(treePanel != null)
                    return (int)Math.Floor(treePanel.VerticalOffset);
                return -1;
            }
        }

        /// <summary>
        /// Gets index of last visible node.
        /// </summary>
        [Browsable(false)]
        public int LastVisibleNodeIndex
        {
            get
            {
                var treePanel = TreePanel;
                if(treePanel != null)
                    return (int) Math.Ceiling(treePanel.VerticalOffset + treePanel.ViewportHeight - 1);
                return -1;
            }
        }

        #endregion

        #region DependencyProperties

        private ResourceDictionary _VisualStyleDictionary;

        #region AlternationCount
        /// <summary>
        /// Identified the <see cref="AlternationCount"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AlternationCountProperty =
            DependencyProperty.Register("AlternationCount", typeof(int), typeof(AdvTree), new UIPropertyMetadata(0));
        /// <summary>
        /// Gets or sets the repeating count for setting AlternationIndex on nodes.
        /// </summary>
        [Category("AdvTree"), Description("Determines repeating count for setting AlternationIndex on nodes."), 
         Browsable(true)]
        public int AlternationCount
        {
            get { return (int)GetValue(AlternationCountProperty); }
            set { SetValue(AlternationCountProperty, value); }
        }
        #endregion
        #region CellSelect

        /// <summary>
        /// Identifies the <see cref="CellSelect"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CellSelectProperty =
            DependencyProperty.Register("CellSelect", typeof(bool), typeof(AdvTree), new UIPropertyMetadata(false, (s, e) =>
                ((AdvTree)s).HandleCellSelectChanged((bool)e.NewValue)));
        /// <summary>
        /// Gets or sets whether cell selection is enabled. Ignored if no CellDefinitions are defined.
        /// </summary>
        [Category("AdvTree"), Description("Get or Set whether cell selection is enabled. Ignored if no CellDefinitions are defined."), Browsable(true)]
        public bool CellSelect
        {
            get { return (bool)GetValue(CellSelectProperty); }
            set { SetValue(CellSelectProperty, value); }
        }
        #endregion
        #region DoubleClickExpandsNode

        /// <summary>
        /// Identifies the <see cref="DoubleClickExpandsNode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DoubleClickExpandsNodeProperty =
            DependencyProperty.Register("DoubleClickExpandsNode", typeof(bool), typeof(AdvTree), new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether double clicking on a node toggles its IsExpanded state.
        /// </summary>
        [Browsable(true), Category("AdvTree"), Description("Determines whether double clicking on a node toggles its IsExpanded state.")]
        public bool DoubleClickExpandsNode
        {
            get { return (bool)GetValue(DoubleClickExpandsNodeProperty); }
            set { SetValue(DoubleClickExpandsNodeProperty, value); }
        }
        #endregion
        #region IsSelectionFocusAware
        /// <summary>
        /// Identifies the <see cref="IsSelectionFocusAware"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectionFocusAwareProperty =
            DependencyProperty.Register("IsSelectionFocusAware", typeof(bool), typeof(AdvTree), new PropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether selected item needs the focus to be highlighted.
        /// </summary>
        [Category("AdvTree"), Description("Determines whether highlighted item is grayed when the AdvTree control does not have input focus."), Browsable(true)]
        public bool IsSelectionFocusAware
        {
            get { return (bool)GetValue(IsSelectionFocusAwareProperty); }
            set { SetValue(IsSelectionFocusAwareProperty, value); }
        }
        #endregion
        #region MultiSelectRule

        /// <summary>
        /// Identifies the <see cref="MultiSelectRule"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MultiSelectRuleProperty =
            DependencyProperty.Register("MultiSelectRule", typeof(AdvTreeMultiSelectRule), typeof(AdvTree), new UIPropertyMetadata(AdvTreeMultiSelectRule.AnyNode, (s, e) =>
                ((AdvTree)s).HandleMultiSelectRuleChanged((AdvTreeMultiSelectRule)e.OldValue, (AdvTreeMultiSelectRule)e.NewValue)));
        /// <summary>
        /// Determines what type of the nodes can be selected together when SelectionMode is Multiple or Extended.
        /// </summary>
        [Browsable(true), Category("AdvTree"), Description("Determines what nodes can be selected together when SelectionMode is either Multiple or Extended")]
        public AdvTreeMultiSelectRule MultiSelectRule
        {
            get { return (AdvTreeMultiSelectRule)GetValue(MultiSelectRuleProperty); }
            set { SetValue(MultiSelectRuleProperty, value); }
        }
        #endregion
        #region SelectionBoxType
        /// <summary>
        /// Identifies the <see cref="SelectionBoxType"/> dependency property./>.
        /// </summary>
        public static readonly DependencyProperty SelectionBoxTypeProperty =
            DependencyProperty.Register("SelectionBoxType", typeof(AdvTreeSelectionBoxType), typeof(AdvTree), new UIPropertyMetadata(AdvTreeSelectionBoxType.Contained, (s, e) =>
                ((AdvTree)s).HandleSelectionBoxTypeChanged()));
        /// <summary>
        /// Gets or sets the selected item box highlight type.
        /// </summary>
        [Category("AdvTree"), Description("Determines how selected items are highlighted."), Browsable(true)]
        public AdvTreeSelectionBoxType SelectionBoxType
        {
            get { return (AdvTreeSelectionBoxType)GetValue(SelectionBoxTypeProperty); }
            set { SetValue(SelectionBoxTypeProperty, value); }
        }
        #endregion
        #region ShowRootLines

        /// <summary>
        /// Identifies the <see cref="ShowRootLines"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowRootLinesProperty = AdvTreeNode.ShowRootLinesProperty.AddOwner(typeof(AdvTree));
        /// <summary>
        /// Gets or sets whether root node lines are drawn.
        /// </summary>
        [Browsable(true), Description("Determines whether connecting lines between parent and child nodes are drawn."), Category("AdvTree")]
        public bool ShowRootLines
        {
            get { return (bool)GetValue(ShowRootLinesProperty); }
            set { SetValue(ShowRootLinesProperty, value); }
        }
        #endregion
        #region VisualStyle
        /// <summary>
        /// Identifies the <see cref="VisualStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStyleProperty =
            DependencyProperty.Register("VisualStyle", typeof(AdvTreeVisualStyle), typeof(AdvTree), new PropertyMetadata(AdvTreeVisualStyle.Default, (s, e) =>
                VisualStyleManager.SetVisualStyle(s, (VisualStyle) e.NewValue)));
        /// <summary>
        /// Gets or sets visual style by using one of the build-in visual styles.
        /// </summary>
        [Browsable(true), Description("Sets one of the built-in visual styles."), Category("AdvTree")]
        public AdvTreeVisualStyle VisualStyle
        {
            get { return (AdvTreeVisualStyle)GetValue(VisualStyleProperty); }
            set { SetValue(VisualStyleProperty, value); }
        }
        #endregion

        #endregion
        /// <summary>
        /// Called when style is applied to the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateVisualStyle();
            VisualStyleManager.VisualStyleChanged.AddHandler(new WeakEventHandler<DependencyPropertyChangedEventArgs>(VisualStyleManager_VisualStyleChanged));
        }
        /// <summary>
        /// Handles the dependency property changed event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == AlternationCountProperty)
            {
                VirtualizingTreePanel treePanel = TreePanel;
                if(treePanel != null)
                    treePanel.EnsureCorrectAlternationIndexes(null);
            }
            else if (e.Property == VisualStyleProperty)
            {
                UpdateVisualStyle();
            }
            else if (e.Property == AdvTabularControl.VirtualizingModeProperty)
            {
                if (!IsLoaded)
                    return;
                VirtualizingTreePanel treePanel = TreePanel;
                if (treePanel != null)
                    treePanel.Reload();
            }
        }

        #region Internal Implementation
        /// <summary>
        /// Gets whether cell selection is internally enabled.
        /// </summary>
        protected internal override bool CellSelectInternal
        {
            get { return CellSelect; }
        }

        #region Overrides
        /// <summary>
        /// Returns whether an item is its own container.
        /// </summary>
        /// <param name="item">Item item.</param>
        /// <returns></returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is AdvTreeNode);
        }

        /// <summary>
        /// Returns an instance of container object used by the ItemsControl.
        /// </summary>
        /// <returns></returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new AdvTreeNode();
        }

        /// <summary>
        /// Prepares container to display an item.
        /// </summary>
        /// <param name="element">Container element instance.</param>
        /// <param name="item">Item this container represents.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AdvTreeNode treeNode = element as AdvTreeNode;
            if(treeNode != null)
            {
                treeNode.HierarchyLevel = 1;
            }
        }

        /// <summary>
        /// Indiciates that tree control handles scrolling of its items.
        /// </summary>
        protected override bool HandlesScrolling
        {
            get { return true; }
        }
        #endregion

        #region Selection

        protected override AdvRowControl FindExistingRow(object item)
        {
            return FindNode(item, null, false);
        }

        protected override void UpdateSelection(AdvRowControl selectedRow)
        {
            base.UpdateSelection(selectedRow);
            AdvTreeNode node = (AdvTreeNode) selectedRow;
            _SelectedItemsHierarchyLevel = node.HierarchyLevel;
            // Later multi-select checks compare candidates against this parent item and the level
            // below. A null parent means the anchor sits directly under the tree, so only other
            // top-level nodes match it under the SameParent rule.
            _SelectedItemsParent = node.ParentNode != null ? node.ParentNode.Item : null;
        }

        protected override void UpdateSelection(AdvCellControl selectedCell)
        {
            base.UpdateSelection(selectedCell);
            AdvTreeNode node = (AdvTreeNode) selectedCell.ParentRow;
            _SelectedItemsHierarchyLevel = node.HierarchyLevel;
            _SelectedItemsParent = node.ParentNode != null ? node.ParentNode.Item : null;
        }

        protected override bool CanAddtoCurrentSelection(AdvRowControl selectedRow, IList selectedRows)
        {
            if (!base.CanAddtoCurrentSelection(selectedRow, selectedRows))
                return false;
            AdvTreeNode node = (AdvTreeNode)selectedRow;
            object item = selectedRow.Item;
            bool canSelect = true;
            if (selectedRows.Count > 0)
            {
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameParent) == AdvTreeMultiSelectRule.SameParent)
                {
                    canSelect = (node.ParentNode != null ? node.ParentNode.Item == _SelectedItemsParent : _SelectedItemsParent == null);
                }
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameLevel) == AdvTreeMultiSelectRule.SameLevel)
                {
                    canSelect = (node.HierarchyLevel == _SelectedItemsHierarchyLevel);
                }
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameType) == AdvTreeMultiSelectRule.SameType)
                    canSelect = (selectedRows[0].GetType() == item.GetType());
            }

            return canSelect;
        }

        protected override bool CanAddtoCurrentSelection(AdvCellControl selectedCell, IList<AdvCellSelectionData> selectedCells)
        {
            if (!base.CanAddtoCurrentSelection(selectedCell, selectedCells))
                return false;
            AdvTreeNode node = (AdvTreeNode) selectedCell.ParentRow;
            bool canSelect = true;
            if (selectedCells.Count > 0)
            {
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameParent) == AdvTreeMultiSelectRule.SameParent)
                {
                    canSelect = (node.ParentNode != null ? node.ParentNode.Item == _SelectedItemsParent : _SelectedItemsParent == null);
                }
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameLevel) == AdvTreeMultiSelectRule.SameLevel)
                {
                    canSelect = (node.HierarchyLevel == _SelectedItemsHierarchyLevel);
                }
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameType) == AdvTreeMultiSelectRule.SameType)
                {
                    canSelect = (selectedCells[0].RowItem != null && selectedCells[0].RowItem.GetType() == node.Item.GetType());
                } 
                if (canSelect && (this.MultiSelectRule & AdvTreeMultiSelectRule.SameColumn) == AdvTreeMultiSelectRule.SameColumn)
                {
                    canSelect = (selectedCells[0].Definition == selectedCell.ColumnDefinition);
                }
            }

            return canSelect;
        }

        protected override IList<AdvCellSelectionData> DoExtendedSelection(AdvCellControl selectedCell, IList<AdvCellSelectionData> selectedCells)
        {
            List<AdvCellSelectionData> selections = new List<AdvCellSelectionData>();
            selections.Add(selectedCells[0]);

            AdvTreeNode selectedNode = ContainerFromItem(selectedCells[0].RowItem, true);
            if(selectedNode == null)
                return base.DoExtendedSelection(selectedCell, selectedCells);
            int selectedIndex = IndexOf(selectedNode);
            int lastClickIndex = IndexOf((AdvTreeNode)selectedCell.ParentRow);
            bool isSameColumn = (this.MultiSelectRule & AdvTreeMultiSelectRule.SameColumn) == AdvTreeMultiSelectRule.SameColumn;
            if(isSameColumn)
            {
                // Walks the rows strictly between the anchor row and the clicked row, in whichever
                // direction the click lies. The anchor cell was added first and the clicked cell
                // is added after the loop, so neither end is visited here. Example: anchor at row
                // 5 and click at row 2 visits rows 4 and 3.
                for(int j = (selectedIndex < lastClickIndex ? selectedIndex + 1 : selectedIndex - 1); selectedIndex != lastClickIndex && j != lastClickIndex; j = (selectedIndex < lastClickIndex ? j + 1 : j - 1))
                {
                    AdvTreeNode node = GetNodeAt(j, true);
                    // A row that cannot be realized ends the range early. The selection keeps
                    // whatever was gathered so far plus the clicked cell.
                    if(node == null)
                        break;
                    AdvCellControl cell = node.GetCell(selectedCell.ColumnDefinition);
                    if(cell != null)
                    {
                        // Each in-between cell must still pass the multi-select rules, so the
                        // range can leave gaps where cells fail them.
                        if(CanAddtoCurrentSelection(cell, selectedCells))
                        {
                            cell.IsSelected = true;
                            selections.Add(new AdvCellSelectionData(cell));
                        }
                    }
                }

                selections.Add(new AdvCellSelectionData(selectedCell));
            }
            else
            {
                // Different columns enforced searches nodes of it and their children and getting all of the cells between
                int startColumn = selectedCells[0].Definition.IndexInParent;
                int endColumn = selectedCell.ColumnDefinition.IndexInParent;

                // The loop has no condition. It stops when it steps past the clicked row or when a
                // row cannot be realized. The anchor row itself is visited, so the anchor cell and
                // the clicked cell can each appear twice in the result, once from this loop and
                // once from the explicit adds.
                for(int j = selectedIndex; ; )
                {
                    AdvTreeNode node = GetNodeAt(j, true);
                    if(node == null)
                        break;
                    foreach(AdvCellControl cell in node.Cells)
                    {
                        int index = cell.IndexInRow;
                        // Going downward, the anchor row contributes cells from the anchor column
                        // onward, and the clicked row contributes cells up to the clicked column.
                        // Middle rows contribute every cell. Example: anchor at row 1, column 2
                        // and click at row 3, column 1 takes row 1 columns 2 and up, all of row 2,
                        // and row 3 columns 0 to 1.
                        if(selectedIndex < lastClickIndex)
                        {
                            if(j == selectedIndex && index < startColumn)
                                continue;
                            // The break relies on node.Cells being ordered by IndexInRow. Once one
                            // cell passes the end column, no later cell can be in range.
                            if(j == lastClickIndex && index > endColumn)
                                break;
                        }
                        else if(selectedIndex > lastClickIndex)
                        {
                            // Going upward, the roles swap. The clicked row starts at the clicked
                            // column, and the anchor row stops at the anchor column.
                            if(j == lastClickIndex && index < endColumn)
                                continue;
                            if(j == selectedIndex && index > startColumn)
                                break;
                        }
                        else if(lastClickIndex == selectedIndex)
                        {
                            // On a single row only the cells between the two columns are taken,
                            // inclusive, in either column order.
                            if(startColumn < endColumn)
                            {
                                if(index < startColumn)
                                    continue;
                                if(index > endColumn)
                                    break;
                            }
                            else 
                            {
                                if(index < endColumn)
                                    continue;
                                if(index > startColumn)
                                    break;
                            }
                        }

                        if(CanAddtoCurrentSelection(cell, selectedCells))
                        {
                            cell.IsSelected = true;
                            selections.Add(new AdvCellSelectionData(cell));
                        }
                    }

                    if(selectedIndex < lastClickIndex)
                    {
                        j++;
                        if(j > lastClickIndex)
                            break;
                    }
                    else
                    {
                        j--;
                        if(j < lastClickIndex)
                            break;
                    }
                }

                selections.Add(new AdvCellSelectionData(selectedCell));
            }

            return selections;
        }

        protected override IList DoExtendedSelection(AdvRowControl selectedRow, IList selectedRows)
        {
            // If the anchor item can no longer be realized, for example because it was removed,
            // the base selection logic is used instead.
            AdvTreeNode selectedNode = ContainerFromItem(selectedRows[0], true);
            if (selectedNode == null)
                return base.DoExtendedSelection(selectedRow, selectedRows);
            int selectedIndex = IndexOf(selectedNode);
            int lastClickIndex = IndexOf((AdvTreeNode)selectedRow);
            List<object> selections = new List<object>();
            // The existing first selected item stays first, so it remains the anchor for the next
            // extended selection.
            selections.Add(this.SelectedItems[0]);
            for (int j = (selectedIndex < lastClickIndex ? selectedIndex + 1 : selectedIndex - 1); selectedIndex != lastClickIndex && j != lastClickIndex; j = (selectedIndex < lastClickIndex ? j + 1 : j - 1))
            {
                AdvTreeNode node = GetNodeAt(j, true);
                if(node == null)
                    break;
                if (CanAddtoCurrentSelection(node, selectedRows))
                {
                    node.IsSelected = true;
                    selections.Add(node.Item);
                }
            }
            selections.Add(selectedRow.Item);       

            return selections;
        }

        protected internal override AdvRowControl GetNextRowForKeyboardNavigation(AdvRowControl currentRow, NavigationDirection direction, bool tabbing = false)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if(treePanel == null)
                return null;
            int index = treePanel.GetIndexOf((AdvTreeNode) currentRow);
            // Scrolling happens only when the current row is within the visible range. If focus
            // sits on a row outside the viewport, the view is not moved.
            bool shouldScroll = index >= Math.Floor(treePanel.VerticalOffset) && index < Math.Ceiling(treePanel.VerticalOffset + treePanel.ViewportHeight);
            if(direction == NavigationDirection.Down)
                index++;
            else
                index--;
            // Stepping past either end is governed by the control's tab or directional navigation
            // mode. Contained and Cycle wrap around to the other end. Once keeps the out-of-range
            // index, which leaves GetNodeAt to decide the result. Every other mode moves focus out
            // of the control.
            if(index < 0 || index >= Math.Ceiling(treePanel.ExtentHeight))
            {
                KeyboardNavigationMode mode = tabbing ? KeyboardNavigation.GetTabNavigation(this) : KeyboardNavigation.GetDirectionalNavigation(this);
                if(mode == KeyboardNavigationMode.Contained || mode == KeyboardNavigationMode.Cycle)
                {
                    if(direction == NavigationDirection.Down)
                        index = 0;
                    else
                        index = (int) Math.Floor(ExtentHeight) - 1;
                }
                else if(mode != KeyboardNavigationMode.Once)
                {
                    // Trasfer focus to next control
                    ((UIElement) this.GetVisualRoot()).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return null;
                }
            }
            if(shouldScroll)
            {
                // A non-zero result means the panel scrolled. The method then waits until the
                // dispatcher reaches ApplicationIdle, so the target row is realized before
                // GetNodeAt is called.
                if(treePanel.BringIntoView(index) != 0)
                    DispatcherHelper.WaitForPriority(DispatcherPriority.ApplicationIdle);
            }

            return treePanel.GetNodeAt(index, true);
        }

        #endregion

        /// <summary>
        /// Gets all currently realized containers for item
        /// </summary>
        public override IEnumerable<AdvRowControl> ExistingRows
        {
            get
            {
                // Yields realized rows depth-first: each top-level node, then its realized
                // descendants when it is expanded. Collapsed subtrees are skipped even if their
                // containers still exist.
                foreach (AdvTreeNode node in ItemsHost.Children.OfType<AdvTreeNode>())
                {
                    yield return node;
                    if(node.HasItems && node.IsExpanded)
                    {
                        foreach (AdvRowControl childNode in node.ExistingRows)
                        {
                            yield return childNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds column header selected column to sort descriptions applying it to the nodes. When called 
        /// from AdvTreeColumnHeader this method replaces the current sort description.
        /// </summary>
        /// <param name="path">Path in items source to column property.</param>
        /// <param name="direction">Sort direction</param>
        public override void SortByColumn(string path, ListSortDirection direction)
        {
            if (ColumnDefinitions == null)
                return;

            // Nodes with the greater HierarchyLevel (the inner most nodes) need to be sorted first otherwise
            // they get removed by the parent nodes.
            foreach (AdvTreeNode node in ExistingRows.OfType<AdvTreeNode>().OrderByDescending(n => n.HierarchyLevel))
            {
                // Only nodes whose effective columns presenter is this control's own presenter
                // take the sort. Nodes with their own columns keep their own sort order.
                if(node.HasItems && node.GetEffectiveColumnsPresenter() == this.ColumnsPresenter)
                    node.AddSortDescription(path, direction);
            }

            // Only sort items if that really represent columns
            if (ShouldSortItemsByColumn())
            {
                base.SortByColumn(path, direction);
            }

            // The newest sort key goes to the front, so it becomes the primary sort. At most six
            // sort descriptions are kept, and the oldest key is dropped first.
            this.ColumnsPresenter.SortDescriptions.Insert(0, new SortDescription(path, direction));
            if (this.ColumnsPresenter.SortDescriptions.Count > 6)
            {
                this.ColumnsPresenter.SortDescriptions.RemoveAt(this.ColumnsPresenter.SortDescriptions.Count - 1);
            }
        }

        /// <summary>
        /// Removes node from the tree. If node is a child node of entire control, it is removed
        /// from items source of the control, otherwise it is removed from nodes ItemsSource
        /// collection.
        /// </summary>
        /// <param name="node">Node to remove.</param>
        public void Remove(AdvTreeNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            ItemsControl parent = node.ParentNode;
            if (parent == null)
                parent = this;
            // Removal must target the collection the items come from. If that collection is not an
            // IList, the Items collection is used, which throws when ItemsSource is bound to a
            // non-list.
            IList itemsSource = parent.ItemsSource as IList;
            if (itemsSource == null)
                itemsSource = parent.Items;
            if (itemsSource.Contains(node.Item))
                itemsSource.Remove(node.Item);
        }

        protected override AdvRowControl ContainerFromItem(object item)
        {
            return ContainerFromItem(item, true);
        }

        /// <summary>
        /// Returns AdvTreeNode that represents specified item or null if one is not found.
        /// </summary>
        /// <param name="item">Item to return AdvTreeNode within</param>
        /// <param name="createIfUnrealized">Determines if search fails whether to realize items until item is found, or to return null.</param>
        /// <returns>Node instance or null.</returns>
        public AdvTreeNode ContainerFromItem(object item, bool createIfUnrealized = true)
        {
            // The first search looks only at existing containers and is cheap. The second search
            // realizes containers along the way, so it can create many nodes in a large tree.
            AdvTreeNode node = FindNode(item, null, false);
            if(node == null)
            {
                if(createIfUnrealized)
                    node = FindNode(item, null, true);
            }
            return node;
        }

        /// <summary>
        /// Collapses all tree nodes.
        /// </summary>
        /// <param name="deep">Determines whether to collapse all sublevels.</param>
        public void CollapseAll(bool deep)
        {
            Panel itemsHost = ItemsHost;
            if (itemsHost == null)
                return;
            // Only realized top-level containers are collapsed here. Deeper levels and unrealized
            // rows are reached through the panel's expanded records below.
            foreach (AdvTreeNode node in itemsHost.Children)
            {
                node.IsExpanded = false;
            }

            if (!deep)
                return;

            VirtualizingTreePanel treePanel = TreePanel;
            if (treePanel != null)
            {
                // Waits for ContextIdle so the panel has processed the collapse before its
                // expanded records are cleared.
                DispatcherHelper.WaitForPriority(DispatcherPriority.ContextIdle);
                foreach (var item in this.Items)
                {
                    treePanel.ClearExpandedRecordFor(item, true);
                }

                // Resetting the offset to its own value makes the panel recompute its layout after
                // the extent has shrunk.
                treePanel.SetVerticalOffset(treePanel.VerticalOffset);
            }

            this.InvalidateMeasure();
            this.UpdateLayout();
        }

        /// <summary>
        /// Expands children to specified level.
        /// </summary>
        /// <param name="level">Level number. 0 means first level.</param>
        public void ExpandToLevel(int level = 0)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if(treePanel != null)
            {
                // As we expand items during recursion we need to get copy of the node list
                var nodes = treePanel.EnumerateContainers().OfType<AdvTreeNode>().ToList();
                foreach(AdvTreeNode node in nodes)
                {
                    node.ExpandToLevel(level);
                }
            }
        }

        /// <summary>
        /// Expands all tree nodes path to item within tree. Item parent nodes are expanded.
        /// </summary>
        /// <param name="item">Item to expand to.</param>
        /// <param name="method">Specifies how search for item should be performed.</param>
        /// <param name="select">Determines whether node that corresponds to item is selected.</param>
        /// <returns>AdvTreeNode instance or null if item is not found.</returns>
        public AdvTreeNode ExpandToItem(object item, AdvTreeNodeSearchMethod method, bool select)
        {
            // The predicate calls Equals on each candidate. A null item is compared using
            // candidate.Equals(null), so it matches nothing that overrides Equals in the usual
            // way.
            return ExpandToItem<object>(p => p.Equals(item), method, select);
        }

        /// <summary>
        /// Expands all tree nodes path to item within tree. Item parent nodes are expanded.
        /// </summary>
        /// <param name="itemMatch">Item match predicate.</param>
        /// <param name="method">Specifies how search for item should be performed.</param>
        /// <param name="select">Determines whether node that corresponds to item is selected.</param>
        /// <returns>AdvTreeNode instance or null if item is not found.</returns>
        public AdvTreeNode ExpandToItem<T>(Predicate<T> itemMatch,  AdvTreeNodeSearchMethod method, bool select)
        {
            AdvTreeNode node = FindNode(itemMatch, method);
            if (node == null)
                return null;

            AdvTreeNode parent;

            // Every ancestor is expanded, starting from the nearest, so the node becomes part of
            // the visible row list before its index is looked up.
            for (parent = node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                parent.IsExpanded = true;
            }

            if (select)
                node.IsSelected = true;

            VirtualizingTreePanel treePanel = TreePanel;
            if (treePanel != null)
            {
                var index = TreePanel.GetIndexOf(node);
                var offset = treePanel.BringIntoView(index);
                // When the view actually scrolls and a horizontal scrollbar can show, a second
                // scroll is queued at ContextIdle. This repeats the offset update after layout so
                // the horizontal scrollbar is redrawn.
                if (offset > 0 && treePanel.ScrollOwner != null
                        && (treePanel.ScrollOwner.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Auto ||
                            treePanel.ScrollOwner.HorizontalScrollBarVisibility == System.Windows.Controls.ScrollBarVisibility.Visible))
                {
                    // Bug #128192: Sometimes horizontal scrollbar will not render until position offsets are updated. 
                    Dispatcher.BeginInvoke(new Func<int, double>(treePanel.BringIntoView), DispatcherPriority.ContextIdle, index);
                }
            }

            return node;
        }

        /// <summary>
        /// Returns AdvTreeNode that represents specified item or null if one is not found.
        /// </summary>
        /// <param name="item">Item to locate.</param>
        /// <param name="method">Specifies how item should be located.</param>
        /// <returns>AdvTreeNode instance or null.</returns>
        public AdvTreeNode FindNode(object item, AdvTreeNodeSearchMethod method)
        {
            return FindNode<object>(p => p.Equals(item), method);
        } 
         
        /// <summary>
        /// Returns AdvTreeNode that represents specified item or null if one is not found.
        /// </summary>
        /// <param name="itemMatch">Item match predicate.</param> 
        /// <param name="method">Specifies how item should be located.</param> 
        /// <returns>AdvTreeNode instance or null.</returns>
        public AdvTreeNode FindNode<T>(Predicate<T> itemMatch, AdvTreeNodeSearchMethod method)
        {
            AdvTreeNode result = null;
            // Unknown search methods return null. DataTraversal searches the item data and
            // realizes only the nodes on the path to the match. NodeTraversal searches containers
            // and realizes each node's items host as it descends.
            switch (method)
            {
                case AdvTreeNodeSearchMethod.DataTraversal:
                    result = FindNodeByDataTraversal<T>(itemMatch);
                    break;

                case AdvTreeNodeSearchMethod.NodeTraversal:
                    result = FindNodeByNodeTraversal<T>(itemMatch);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns whether specified item is selected within tree.
        /// </summary>
        /// <param name="item">Item to test.</param>
        /// <returns>Whether item is selected.</returns>
        public bool IsItemSelected(object item)
        {
            // In single selection mode only SelectedItem is checked, so the test uses reference
            // equality rather than Equals.
            if (this.SelectionMode == SelectionMode.Single)
            {
                return this.SelectedItem == item;
            }
            else
            {
                return (SelectedItems != null ? SelectedItems.Contains(item) : false);
            }
        }

        /// <summary>
        /// Gets node at the specified position based on the actual rendering.
        /// </summary>
        /// <param name="position">Position</param>
        /// <returns></returns>
        public AdvTreeNode GetNodeAt(Point position)
        {
            Point pos = this.TranslatePoint(position, ItemsHost);
            // Points above or below the items host lie outside all rows and return null.
            if (pos.Y < 0 || pos.Y > ItemsHost.ActualHeight)
                return null;

            VirtualizingTreePanel treePanel = TreePanel;
            if (treePanel == null)
                return null;

            double yPos = 0;

            int index = (int) Math.Floor(treePanel.VerticalOffset);
            // Walks the visible rows from the first visible index and adds up header heights until
            // the point falls inside one row. The index is capped at the last row. The result of
            // the TranslatePoint call below is not used.
            while (index < treePanel.VerticalOffset + treePanel.ViewportHeight)
            {
                if (index > treePanel.ExtentHeight - 1)
                    break;
                AdvTreeNode node = GetNodeAt(index);
                // Rows are measured by HeaderHeight only, so expanded child rows each count as
                // their own row in this walk.
                if (pos.Y >= yPos && pos.Y <= yPos + node.HeaderHeight)
                {
                    ItemsHost.TranslatePoint(pos, node);
                    return node;
                }
                yPos += node.HeaderHeight;

                index++;
            }
            return null;
        }

        /// <summary>
        /// Gets node at specified index.
        /// </summary>
        /// <param name="index">Node index.</param>
        /// <param name="create">Determines whether to create if it does not exist.</param>
        /// <returns>AdvTreeNode instance or null if it does not exist and create is false.</returns>
        public AdvTreeNode GetNodeAt(int index, bool create = false)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if (treePanel != null)
                return treePanel.GetNodeAt(index, create);
            return null;
        }

        /// <summary>
        /// Gets the line index of the node in the virtual list.
        /// </summary>
        /// <param name="node">AdvTreeNode instance</param>
        /// <returns>Index of the node in the virtual list</returns>
        public int IndexOf(AdvTreeNode node)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if(treePanel != null)
                return treePanel.GetIndexOf(node);
            return -1;
        }

        /// <summary>
        /// Brings node to the view within virtual panel.
        /// </summary>
        /// <param name="node">AdvTreeNode instance to scroll to.</param>
        public void BringIntoView(AdvTreeNode node)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if(treePanel != null)
                treePanel.BringIntoView(node);
        }

        /// <summary>
        /// Brings node at index to the view within virtual panel.
        /// </summary>
        /// <param name="index">Index of the node to scroll to.</param>
        public void BringIntoView(int index)
        {
            VirtualizingTreePanel treePanel = TreePanel;
            if(treePanel != null)
                treePanel.BringIntoView(index);
        }

        #region Internal Support

        internal void PrepareContainerForItem(AdvTreeNode container, object item)
        {
            PrepareContainerForItemOverride(container, item);
        }

        internal void ClearContainerForItem(AdvTreeNode container)
        {
            ClearContainerForItemOverride(container, container.Item);
        }

        internal double ExtentHeight
        {
            get
            {
                VirtualizingTreePanel treePanel = TreePanel;
                if (treePanel != null)
                    return treePanel.ExtentHeight;
                return 0;
            }
        }

        internal void NotifyItemsChanged(AdvTreeNode node, NotifyCollectionChangedEventArgs originalArgs)
        {
            var args = new ItemsChangedRoutedEventArgs(AdvTabularControl.ItemsChangedEvent, originalArgs, node);
            args.Source = this;
            OnItemsChangedWithin(args);
        }

        internal AdvTreeNode FindNode(object item, AdvTreeNode parentNode, bool create)
        {
            AdvTreeNode result = null;
            // Searches one level at a time. A direct match uses the item's index at this level.
            // Otherwise each child container is searched recursively. When create is false,
            // unrealized children are skipped, so the search can miss items.
            HierarchicalVirtualizingStackPanel panel = parentNode != null ? parentNode.ItemsHost as HierarchicalVirtualizingStackPanel : ItemsHost as HierarchicalVirtualizingStackPanel;
            if (panel == null)
                return null;
            ItemsControl items = parentNode != null? parentNode : (ItemsControl)this;
            // IndexOf uses the Items collection's own equality, so the first equal item at this
            // level is the one found.
            int itemsIndex = items.Items.IndexOf(item);
            if(itemsIndex < 0)
            {
                for(int i = 0; i < items.Items.Count; i++)
                {
                    AdvTreeNode childNode = (AdvTreeNode) panel.ContainerFromIndex(i, create);
                    if(childNode != null)
                    {
                        result = FindNode(item, childNode, create);
                        if(result != null)
                            break;
                    }
                }
            }
            else
                result = panel.ContainerFromIndex(itemsIndex, create) as AdvTreeNode;

            return result;
        }

        #endregion
        #endregion

        #region Private Implementation
        private bool ShouldSortItemsByColumn()
        {
            if (ItemsHost == null)
                return false;

            // Check to see if any child node must have columns displayed in such a way that
            // it cannot inherit the columns
            foreach (AdvTreeNode node in ItemsHost.Children.OfType<AdvTreeNode>())
            {
                // Column sorting of the top-level items applies only when at least one realized
                // top-level node shows the tree's columns. That happens when it always inherits
                // them, or when it is in IfColumnDataPresent mode and has cell data for them.
                if (node.InheritsColumns == AdvTreeNodeInheritsColumnsMode.Always)
                    return true;
                if (node.InheritsColumns == AdvTreeNodeInheritsColumnsMode.IfColumnDataPresent && node.VerifyHasCellData(this.ColumnDefinitions))
                    return true;
            }

            return false;
        }

        private AdvTreeNode FindNodeByNodeTraversal<T>(Predicate<T> itemMatch, HierarchicalVirtualizingStackPanel panel = null)
        {
            if (panel == null)
            {
                panel = TreePanel;
                if (panel == null)
                    return null;
            }
            foreach (AdvTreeNode node in panel.EnumerateContainers())
            {
                // Depth-first search in container order. A node is tested before its children.
                // PrepareItemsHost may create the child panel as the search descends.
                if (node.Item is T && itemMatch((T) node.Item))
                    return node;
                var match = FindNodeByNodeTraversal<T>(itemMatch, node.PrepareItemsHost() as HierarchicalVirtualizingStackPanel);
                if (match != null)
                    return match;
            }
            return null;
        }

        private AdvTreeNode FindNodeByDataTraversal<T>(Predicate<T> itemMatch)
        {
            Stack results = new Stack();
            TreeDataTraversalHelper helper = new TreeDataTraversalHelper();
            // The helper fills results with the path from the root to the match, and the top of
            // the stack is the outermost ancestor. A null returned item, including a default
            // value-typed T, is treated as not found.
            T item = helper.FindItemInTree<T>(this.Items, itemMatch, ref results);
            if (item == null)
                return null;
            AdvTreeNode node = null;
            ItemsControl parent = this;
            while (results.Count > 0)
            {
                object obj = results.Pop();
                HierarchicalVirtualizingStackPanel panel = parent.PrepareItemsHost() as HierarchicalVirtualizingStackPanel;
                int index = parent.Items.IndexOf(obj);
                // Each step realizes the container for the next item on the path inside the
                // current parent. If a container cannot be realized, that path entry is skipped
                // and parent stays the same.
                AdvTreeNode container = panel.ContainerFromIndex(index, true) as AdvTreeNode;
                if (container != null)
                {
                    if (!obj.Equals(item))
                    {
                        parent = container;
                    }
                    else
                    {
                        node = container;
                        break;
                    }
                }
            }
            return node;
        }

        private void EnsureUpdatedState()
        {
            HandleSelectionBoxTypeChanged();
        }

        private void HandleSelectionBoxTypeChanged()
        {
            // Before loading there are no containers to update. They pick up the state once they
            // are created.
            if (!this.IsLoaded)
                return;
            Panel host = ItemsHost;
            if (host == null)
                return;
            foreach (AdvTreeNode node in host.Children.OfType<AdvTreeNode>())
            {
                node.InvalidateSelectionBoxState();
            }
        }

        private void HandleMultiSelectRuleChanged(AdvTreeMultiSelectRule oldRule, AdvTreeMultiSelectRule newRule)
        {
            // Changing the multi-select rule clears the whole selection, so no existing selection
            // is left that breaks the new rule.
            ClearSelection();
        }

        private void HandleCellSelectChanged(bool p)
        {
            // Switching between row and cell selection clears the whole selection, because row and
            // cell selections are stored separately.
            ClearSelection();
        }

        void VisualStyleManager_VisualStyleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisualStyle();
        }

        void UpdateVisualStyle()
        {
            VisualStyle style;
            FrameworkElement resourcesRoot;
            bool styleSetLocal;
            // A value set on this control takes precedence, and its dictionary is merged into this
            // control's resources. Otherwise the style is inherited from VisualStyleManager, and
            // the dictionary is merged into the element it reports.
            if (!VisualStyleProperty.IsUnsetValue(this, true))
            {
                resourcesRoot = this;
                style = (VisualStyle) this.VisualStyle;
                styleSetLocal = true;
            }
            else
            {
                style = VisualStyleManager.GetEffectiveVisualStyle(this, out resourcesRoot);
                styleSetLocal = false;
            }
            if (style == DevComponents.WPF.Controls.VisualStyle.Default)
            {
                ClearVisualStyleDictionary(resourcesRoot);
                return;
            }

            Office2010SkinColor skinColor = VisualStyleManager.GetOffice2010SkinColor(style);
            if (skinColor != Office2010SkinColor.None)
            {
                // For the same skin family, only the color is updated on the existing dictionary,
                // so no new dictionary is merged.
                if (_VisualStyleDictionary != null && _VisualStyleDictionary is AdvTreeOffice2010Style)
                {
                    ((AdvTreeOffice2010Style)_VisualStyleDictionary).SkinColor = skinColor;
                    return;
                }

                ClearVisualStyleDictionary(resourcesRoot);
                _VisualStyleDictionary = new AdvTreeOffice2010Style(skinColor, styleSetLocal);
                resourcesRoot.Resources.MergedDictionaries.Add(_VisualStyleDictionary);
                return;
            }
            if (style == DevComponents.WPF.Controls.VisualStyle.WindowsExplorer)
            {
                if (_VisualStyleDictionary != null && _VisualStyleDictionary is AdvTreeWindowsExplorerStyle)
                    return; // Already applied
                ClearVisualStyleDictionary(resourcesRoot);
                _VisualStyleDictionary = new AdvTreeWindowsExplorerStyle(styleSetLocal);
                resourcesRoot.Resources.MergedDictionaries.Add(_VisualStyleDictionary);
                return;
            }
            // Any other style value removes the built-in dictionary and falls back to the default
            // template resources.
            ClearVisualStyleDictionary(resourcesRoot);
        }
        private void ClearVisualStyleDictionary(FrameworkElement resourcesRoot)
        {
            if (_VisualStyleDictionary != null)
            {
                // The dictionary may have been merged into another root before the effective root
                // changed. If it is not found there, it is also removed from this control's own
                // resources.
                if (resourcesRoot != null && resourcesRoot.Resources.MergedDictionaries.Contains(_VisualStyleDictionary))
                    resourcesRoot.Resources.MergedDictionaries.Remove(_VisualStyleDictionary);
                else if (this != resourcesRoot && this.Resources.MergedDictionaries.Contains(_VisualStyleDictionary))
                    this.Resources.MergedDictionaries.Remove(_VisualStyleDictionary);
                // The reference is always cleared, even when the dictionary was found in neither
                // place.
                _VisualStyleDictionary = null;
            }
        }

        /// <summary>
        /// Identifies the <see cref="BorderBrushKey"/> resource key.
        /// </summary>
        public static ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(AdvTree), "BorderBrushKey");
        /// <summary>
        /// Identifies the <see cref="BackgroundKey"/> resource key.
        /// </summary>
        public static ComponentResourceKey BackgroundKey = new ComponentResourceKey(typeof(AdvTree), "BackgroundKey");
        /// <summary>
        /// Identifies the <see cref="PaddingKey"/> resource key.
        /// </summary>
        public static ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(AdvTree), "PaddingKey");

        /// <summary>
        /// Identifies the <see cref="ScrollViewerStyleKey"/> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ScrollViewerStyleKey = new ComponentResourceKey(typeof(AdvTree), "ScrollViewerStyleKey");

        /// <summary>
        /// Identifies the <see cref="ColumnHeaderDropAdornerTemplateKey"/> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ColumnHeaderDropAdornerTemplateKey = new ComponentResourceKey(typeof(AdvTree), "ColumnHeaderDropAdornerTemplateKey");
        /// <summary>
        /// Identifies the <see cref="ColumnHeaderDragAdornerTemplateKey"/> resource key.
        /// </summary>
        public static readonly ComponentResourceKey ColumnHeaderDragAdornerTemplateKey = new ComponentResourceKey(typeof(AdvTree), "ColumnHeaderDragAdornerTemplateKey");

        /// <summary>
        /// These hold the parent item and hierarchy level of the latest anchor selection. They are
        /// used by the SameParent and SameLevel multi-select rules.
        /// </summary>
        private object _SelectedItemsParent;
        private int _SelectedItemsHierarchyLevel;
        #endregion
    }
}
