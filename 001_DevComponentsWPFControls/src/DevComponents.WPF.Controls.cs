/*
 * An abstract WPF ItemsControl that shows its items as rows of cells under one shared column
 * definition collection, and keeps either a row selection or a cell selection. Row and cell
 * controls raise Selected and Unselected routed events, and the constructor's handlers catch them
 * even when they are already handled. Those handlers feed the two UpdateSelection overloads, which
 * use _UpdatingSelection to block re-entry, while _ClearingSelection stops clear operations from
 * being read as user deselections. The abstract CellSelectInternal picks rows or cells, and
 * SelectionMode picks between the single-value properties and lists that are created on first use.
 * Column definitions become logical children that follow this control's DataContext, width changes
 * are passed on to them, and _FocusedControl tracks keyboard focus for Up/Down keys and for
 * refocusing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Derived classes must supply CellSelectInternal and can override the virtual hooks
    /// (CanAddtoCurrentSelection, DoExtendedSelection, FindExistingRow, ContainerFromItem,
    /// GetNextRowForKeyboardNavigation) to change how containers are found and how Shift-extended
    /// selections are built.
    /// </summary>
    public abstract class AdvTabularControl : ItemsControl, IColumnsHost
    {
        #region Events


        /// <summary>
        /// Raised by OnSelectionChanged at the end of each selection update that changes something;
        /// it bubbles, so ancestors of this control can listen as well.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvTabularControl)
        );
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// Raised from OnItemsChanged with the original collection-change arguments wrapped inside,
        /// and it bubbles so enclosing elements can react to item changes in this control.
        /// </summary>
        public static readonly RoutedEvent ItemsChangedEvent = EventManager.RegisterRoutedEvent(
            "ItemsChanged", RoutingStrategy.Bubble, typeof(ItemsChangedRoutedEventHandler), typeof(AdvTabularControl)
        );
        public event ItemsChangedRoutedEventHandler ItemsChanged
        {
            add { AddHandler(ItemsChangedEvent, value); }
            remove { RemoveHandler(ItemsChangedEvent, value); }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Cache for the panel that hosts the row containers, filled lazily by ItemsHost; this
        /// class never resets it, so the first panel found is kept.
        /// </summary>
        private Panel _ItemsHost;
        /// <summary>
        /// True while ClearCellSelection or ClearRowSelection runs, so Unselected events raised as
        /// controls are deselected there are ignored instead of editing the collections being
        /// cleared.
        /// </summary>
        private bool _ClearingSelection;
        /// <summary>
        /// Last row or cell that received keyboard focus, as recorded by
        /// HandleGotKeyboardFocusEvent; OnKeyDown routes Up/Down through it and OnGotFocus moves
        /// focus back to it.
        /// </summary>
        private UIElement _FocusedControl;
        /// <summary>
        /// Re-entry guard: while an UpdateSelection overload runs, nested UpdateSelection calls
        /// return at once and the Unselected handlers do not raise SelectionChanged, so the outer
        /// update raises the notification.
        /// </summary>
        private bool _UpdatingSelection;

        #endregion

        #region Public properties

        [Browsable(false)]
        public ScrollViewer ScrollViewer { get; private set; }

        [Browsable(false)]
        public Panel ItemsHost
        {
            get
            {
                // The ItemsHost template part can be an ItemsPresenter, whose first visual child
                // is the generated panel, or the panel itself. If the presenter exists but has no
                // child yet, nothing is cached and the next read tries again.
                if (_ItemsHost == null)
                {
                    ItemsPresenter p = GetTemplateChild("ItemsHost") as ItemsPresenter;
                    if (p != null && VisualTreeHelper.GetChildrenCount(p) > 0)
                        _ItemsHost = VisualTreeHelper.GetChild(p, 0) as Panel;
                    else if (p == null)
                        _ItemsHost = GetTemplateChild("ItemsHost") as Panel;
                }
                return _ItemsHost;
            }
        }

        [Browsable(false)]
        public object Item
        {
            // Falls back to the control itself when there is no DataContext, so the value is not
            // null.
            get { return DataContext == null ? (object)this : DataContext; }
        }

        [Browsable(false)]
        public virtual IEnumerable<AdvRowControl> ExistingRows
        {
            get
            {
                // Needs an applied template so ItemsHost is not null. Only row children with a
                // non-zero ActualHeight are returned, which leaves out rows that are collapsed or
                // not yet measured.
                foreach (AdvRowControl row in ItemsHost.Children.OfType<AdvRowControl>())
                {
                    if (row.ActualHeight > 0)
                        yield return row;
                }

                yield break;
            }
        }

        [Browsable(false)]
        public ColumnsPresenter ColumnsPresenter { get; private set; }

        [Category("AdvTree")]
        [Description("Get or Set the column definitions which define whether and how columns are presented.")]
        [Browsable(true)]
        public ColumnDefinitionCollection ColumnDefinitions
        {
            get { return (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); }
            set { SetValue(ColumnDefinitionsProperty, value); }
        }

        /// <summary>
        /// Assigning a new collection calls HandleColumnDefinitionsChanged, which moves the
        /// logical-child links, the DataContext binding and the CollectionChanged subscription from
        /// the old collection to the new one.
        /// </summary>
        public static readonly DependencyProperty ColumnDefinitionsProperty =
            DependencyProperty.Register("ColumnDefinitions", typeof(ColumnDefinitionCollection), typeof(AdvTabularControl),
                                        new PropertyMetadata(
                                            (s, e) =>
                                            ((AdvTabularControl)s).HandleColumnDefinitionsChanged((ColumnDefinitionCollection)e.OldValue, (ColumnDefinitionCollection)e.NewValue)));

        #region HorizontalGridLineBrush

        /// <summary>
        /// Added as an owner of the row control's property instead of registered anew, so both
        /// types use the same property identifier.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridLineBrushProperty =
            AdvRowControl.HorizontalGridLineBrushProperty.AddOwner(typeof(AdvTabularControl));

        [Category("AdvTree")]
        [Description("The brush used for horizontal grid line.")]
        [Browsable(true)]
        public Brush HorizontalGridLineBrush
        {
            get { return (Brush)GetValue(HorizontalGridLineBrushProperty); }
            set { SetValue(HorizontalGridLineBrushProperty, value); }
        }

        #endregion

        #region HorizontalGridLineHeight

        public static readonly DependencyProperty HorizontalGridLineHeightProperty =
            AdvRowControl.HorizontalGridLineHeightProperty.AddOwner(typeof(AdvTabularControl));

        [Category("AdvTree")]
        [Description("The height of the horizontal grid line.")]
        [Browsable(true)]
        public double HorizontalGridLineHeight
        {
            get { return (double)GetValue(HorizontalGridLineHeightProperty); }
            set { SetValue(HorizontalGridLineHeightProperty, value); }
        }

        #endregion

        #region ShowHorizontalGridLines

        /// <summary>
        /// Turning grid lines on calls EnsureHorizontalGridLineBrush, which binds the brush to the
        /// columns presenter when no brush has been given.
        /// </summary>
        public static readonly DependencyProperty ShowHorizontalGridLinesProperty =
            DependencyProperty.Register("ShowHorizontalGridLines", typeof(bool), typeof(AdvTabularControl),
                                        new PropertyMetadata(false,
                                                             (s, e) =>
                                                             ((AdvTabularControl)s).EnsureHorizontalGridLineBrush()));

        [Category("AdvTree")]
        [Description("Determines whether horizontal grid lines are shown.")]
        [Browsable(true)]
        public bool ShowHorizontalGridLines
        {
            get { return (bool)GetValue(ShowHorizontalGridLinesProperty); }
            set { SetValue(ShowHorizontalGridLinesProperty, value); }
        }

        #endregion

        #region HotTrack

        /// <summary>
        /// Defaults to true, so rows are highlighted under the mouse unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty HotTrackProperty =
            DependencyProperty.Register("HotTrack", typeof(bool), typeof(AdvTabularControl),
                                        new UIPropertyMetadata(true));

        [Category("AdvTree")]
        [Description("Determines whether the Row with mouse over is highlighted.")]
        [Browsable(true)]
        public bool HotTrack
        {
            get { return (bool)GetValue(HotTrackProperty); }
            set { SetValue(HotTrackProperty, value); }
        }

        #endregion

        #region SelectedCell

        /// <summary>
        /// Holds the one selected cell in Single mode; the setter is private, so only the selection
        /// logic in this class changes it.
        /// </summary>
        public static readonly DependencyProperty SelectedCellProperty =
            DependencyProperty.Register("SelectedCell", typeof(AdvCellSelectionData), typeof(AdvTabularControl),
                                        new UIPropertyMetadata(null));
        [Browsable(false)]
        public AdvCellSelectionData SelectedCell
        {
            get { return (AdvCellSelectionData)GetValue(SelectedCellProperty); }
            private set { SetValue(SelectedCellProperty, value); }
        }
        #endregion

        #region SelectedCells
        /// <summary>
        /// Backing property for SelectedCells; it starts null and EnsureSelectedCells stores an
        /// ObservableCollection in it on first read.
        /// </summary>
        public static readonly DependencyProperty SelectedCellsProperty =
           DependencyProperty.Register("SelectedCells", typeof(IList<AdvCellSelectionData>), typeof(AdvTabularControl),
                                       new UIPropertyMetadata(null));
        [Browsable(false)]
        public IList<AdvCellSelectionData> SelectedCells
        {
            // Reading this creates and stores the list when none is stored yet, so callers get a
            // list they can add to.
            get { return EnsureSelectedCells(); }
        }
        #endregion

        #region SelectedItem

        /// <summary>
        /// Single-mode row selection; UpdateSelection stores the row's Item here, or the row
        /// control itself when Item is null.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(AdvTabularControl),
                                        new UIPropertyMetadata(null));
        [Browsable(false)]
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        #endregion

        #region SelectedItems

        /// <summary>
        /// Filled lazily with an ObservableCollection&lt;object&gt; by EnsureSelectedItems, the
        /// same way as SelectedCells.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(IList), typeof(AdvTabularControl),
                                        new UIPropertyMetadata(null));
        [Browsable(false)]
        public IList SelectedItems
        {
            get { return EnsureSelectedItems(); }
        }
        #endregion

        #region SelectionMode

        /// <summary>
        /// Switching to Single clears every row and cell selection; switching to another mode moves
        /// an existing SelectedItem into SelectedItems.
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(AdvTabularControl),
                                        new UIPropertyMetadata(SelectionMode.Single,
                                                               (s, e) =>
                                                               ((AdvTabularControl)s).HandleSelectionModeChanged((SelectionMode)e.OldValue, (SelectionMode)e.NewValue)));

        [Category("AdvTree")]
        [Description("Determines whether multiple items can be selected.")]
        [Browsable(true)]
        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        #endregion

        #region VirtualizingMode

        public static readonly DependencyProperty VirtualizingModeProperty =
            DependencyProperty.Register("VirtualizingMode", typeof(VirtualizingMode), typeof(AdvTabularControl), new UIPropertyMetadata(VirtualizingMode.None));

        [Category("AdvTree")]
        [Description("Determines whether virtualization is enabled.")]
        [Browsable(true)]
        public VirtualizingMode VirtualizingMode
        {
            get { return (VirtualizingMode)GetValue(VirtualizingModeProperty); }
            set { SetValue(VirtualizingModeProperty, value); }
        }

        #endregion

        #endregion

        #region Construtor

        public AdvTabularControl()
        {
            // Registered with handledEventsToo set to true, so selection is still tracked when a
            // row, a cell or an inner control marks the event handled.
            AddHandler(AdvRowControl.SelectedEvent, new RoutedEventHandler(HandleRowSelected), true);
            AddHandler(AdvRowControl.UnselectedEvent, new RoutedEventHandler(HandleRowUnselected), true);

            AddHandler(AdvCellControl.SelectedEvent, new RoutedEventHandler(HandleCellSelected), true);
            AddHandler(AdvCellControl.UnselectedEvent, new RoutedEventHandler(HandleCellUnselected), true);

            // Focus events from any descendant pass through here, so _FocusedControl follows the
            // row or cell that holds focus.
            AddHandler(Keyboard.GotKeyboardFocusEvent, new RoutedEventHandler(HandleGotKeyboardFocusEvent), true);
        }

        #endregion

        #region Event handler

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
            if (ScrollViewer != null)
            {
                // Keeps the horizontal offset from running past the content. Example: offset 300,
                // viewport 500 and extent 700 give 800, which is more than 700, so the view
                // scrolls back to 700 - 500 = 200.
                ScrollViewer.ScrollChanged += new ScrollChangedEventHandler((a, b) =>
                                                                                {
                                                                                    ScrollViewer sv = ScrollViewer;
                                                                                    if (sv.HorizontalOffset + sv.ViewportWidth > sv.ExtentWidth)
                                                                                        sv.ScrollToHorizontalOffset(sv.ExtentWidth - sv.ViewportWidth);
                                                                                });
            }
            // Must run after the template is applied, because ColumnsPresenter is a template part
            // and cannot be found before that.
            SetColumnsPresenter();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ColumnDefinitionCollection cdc = ColumnDefinitions;
            // Only width changes are handled, since height does not affect column widths.
            if (cdc != null && sizeInfo.WidthChanged)
            {
                // When every column width is known, star columns take up the size difference, e.g.
                // growing from 800 to 950 passes +150. Otherwise the full width pass is queued at
                // ApplicationIdle priority, which runs after pending layout and render work.
                if (cdc.AreWidthsSet)
                {
                    cdc.UpdateStarredColumnWidths(this, sizeInfo.NewSize.Width - sizeInfo.PreviousSize.Width);
                }
                else
                {
                    // Not all grid line columns width had been initialized, lets initialize them again now
                    Dispatcher.BeginInvoke((Action)(() => ColumnDefinitions.SetColumnWidths(this)), DispatcherPriority.ApplicationIdle);
                }
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Up and Down act only when the tracked control is a row; the row does the move, and
            // the key is marked handled. Other keys, and a focused cell, are not handled here.
            if (e.Key == Key.Down)
            {
                AdvRowControl row = _FocusedControl as AdvRowControl;
                if (row != null)
                {
                    row.NavigateDown(false);
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                AdvRowControl row = _FocusedControl as AdvRowControl;
                if (row != null)
                {
                    row.NavigateUp(false);
                    e.Handled = true;
                }
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focus is restored only when nothing was tracked yet. Single mode uses SelectedItem's
            // container or SelectedCell's cell; other modes use the last list entry, which is the
            // one added most recently. ContainerFromItem gives null for an item without a
            // container, and then nothing gets focus.
            base.OnGotFocus(e);
            // if there are no controls with keyboard focus focus last selected row or cell
            if (_FocusedControl == null)
            {
                if (SelectionMode == SelectionMode.Single)
                {
                    if (!CellSelectInternal)
                    {
                        if (SelectedItem != null)
                            _FocusedControl = ContainerFromItem(SelectedItem);
                    }
                    else
                    {
                        if (SelectedCell != null)
                            _FocusedControl = SelectedCell.Cell;
                    }
                }
                else
                {
                    if (!CellSelectInternal && SelectedItems != null && SelectedItems.Count > 0)
                        _FocusedControl = ContainerFromItem(SelectedItems[SelectedItems.Count - 1]);
                    else if (CellSelectInternal && SelectedCells != null && SelectedCells.Count > 0)
                        _FocusedControl = SelectedCells[SelectedCells.Count - 1].Cell;
                }
            }

            if (_FocusedControl != null)
                _FocusedControl.Focus();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Wraps the raw change arguments in a routed event whose source is this control;
            // OnItemsChangedWithin is the virtual hook that raises it.
            ItemsChangedRoutedEventArgs args = new ItemsChangedRoutedEventArgs(ItemsChangedEvent, e, this);
            OnItemsChangedWithin(args);
        }

        /// <summary>
        /// Each generated container is cast to AdvRowControl, so derived types must generate rows.
        /// The row gets its item, a link to this table and the shared column definitions before
        /// SetupCellPanel runs, which is why that call comes last.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AdvRowControl row = (AdvRowControl)element;
            row.Item = item;
            row.ParentTable = this;
            row.CellDefinitions = ColumnDefinitions;
            row.SetupCellPanel();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// The new description is inserted at index 0, so it becomes the main sort key and earlier
        /// sorts remain as tie-breakers. A null path changes nothing. Sorting the same path again
        /// adds another entry instead of replacing the older one.
        /// </summary>
        public virtual void SortByColumn(string path, ListSortDirection direction)
        {
            if (path != null)
            {
                SortDescriptionCollection sdc = Items.SortDescriptions;

                SortDescription sd = new SortDescription(path, direction);
                sdc.Insert(0, sd);
                // Caps the list: with six entries, inserting a seventh drops the last one, which
                // is the oldest sort.
                const int MaxSortDescriptions = 6;
                if (sdc.Count > MaxSortDescriptions)
                    sdc.RemoveAt(sdc.Count - 1);
            }
        }

        /// <summary>
        /// Clears the selection of all selected items
        /// </summary>
        public void ClearSelection()
        {
            // Rows are cleared first, then cells; each step sets and resets _ClearingSelection
            // itself.
            ClearRowSelection();
            ClearCellSelection();
        }

        protected virtual AdvRowControl ContainerFromItem(object item)
        {
            // Returns null when the item has no generated container, for example when its row has
            // been virtualized away.
            return (AdvRowControl)ItemContainerGenerator.ContainerFromItem(item);
        }

        protected virtual void OnItemsChangedWithin(ItemsChangedRoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Checks Items first, so an item that is no longer in the collection gives null without
        /// asking the generator.
        /// </summary>
        protected virtual AdvRowControl FindExistingRow(object item)
        {
            if (Items.Contains(item))
               return (AdvRowControl)ItemContainerGenerator.ContainerFromItem(item);
            return null;
        }

        /// <summary>
        /// A cell joins the current selection only if it is selectable and, in Extended mode, a
        /// modifier key is held. Returning false makes UpdateSelection clear the list and then add
        /// the cell anyway, so an unselectable cell replaces the selection.
        /// </summary>
        protected virtual bool CanAddtoCurrentSelection(AdvCellControl selectedCell, IList<AdvCellSelectionData> selectedCells)
        {
            if (!selectedCell.IsSelectable)
                return false;
            if (SelectionMode == SelectionMode.Extended && Keyboard.Modifiers == ModifierKeys.None)
                return false;
            return true;
        }

        /// <summary>
        /// In Extended mode the modifiers must be exactly Control or exactly Shift; Control+Shift
        /// together equals neither, so that click starts a new selection. Other modes always add.
        /// </summary>
        protected virtual bool CanAddtoCurrentSelection(AdvRowControl selectedRow, IList selectedRows)
        {
            bool canAdd = true;
            if (SelectionMode == SelectionMode.Extended)
            {
                if (!(Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift))
                    canAdd = false;
            }
            return canAdd;
        }

        /// <summary>
        /// The default extended selection is only the clicked item, so a Shift-click replaces the
        /// list with that one item unless a derived class returns a range.
        /// </summary>
        protected virtual IList DoExtendedSelection(AdvRowControl selectedRow, IList selectedRows)
        {
            return new List<object> { selectedRow.Item };
        }

        /// <summary>
        /// Same default for cells: the Shift-click result is a list holding only the clicked cell.
        /// </summary>
        protected virtual IList<AdvCellSelectionData> DoExtendedSelection(AdvCellControl selectedCell, IList<AdvCellSelectionData> selectedCells)
        {
            return new List<AdvCellSelectionData>() { new AdvCellSelectionData(selectedCell) };
        }

        protected virtual void UpdateSelection(AdvCellControl selectedCell)
        {
            // Returns early inside a running update, so selection changes made by this code do not
            // start a second update.
            if (_UpdatingSelection || selectedCell == null)
                return;

            AdvCellSelectionData selectedCellData = new AdvCellSelectionData(selectedCell);

            _UpdatingSelection = true;
            try
            {
                // In Single mode, clicking the cell that is already selected returns at once,
                // without updating the row or raising SelectionChanged; the finally block still
                // resets the guard.
                if (SelectionMode == SelectionMode.Single)
                {
                    if (SelectedCell != null)
                    {
                        if (SelectedCell.IsEqual(selectedCell))
                            return;
                        ClearCellSelection();
                    }
                    SelectedCell = selectedCellData;
                }
                else
                {
                    // Three outcomes: if the cell may not be added, the selection is cleared and
                    // the cell added; Extended mode with Shift and a non-empty list replaces the
                    // whole list with DoExtendedSelection's result; otherwise the cell is appended
                    // without a duplicate check.
                    IList<AdvCellSelectionData> selectedCellList = EnsureSelectedCells();
                    bool canAdd = CanAddtoCurrentSelection(selectedCell, selectedCellList);
                    if (!canAdd)
                    {
                        ClearCellSelection();
                        selectedCellList.Add(selectedCellData);
                    }
                    else if (SelectionMode == SelectionMode.Extended && Keyboard.Modifiers == ModifierKeys.Shift && selectedCellList.Count > 0)
                    {
                        UpdateSelectedCells(DoExtendedSelection(selectedCell, selectedCellList));
                    }
                    else
                        selectedCellList.Add(selectedCellData);
                }
            }
            finally
            {
                _UpdatingSelection = false;
            }

            // The guard is already reset, so the cell's parent row also passes through row
            // selection. That call raises SelectionChanged as well, so one cell selection can
            // raise the event twice.
            UpdateSelection(selectedCell.ParentRow);
            OnSelectionChanged();
        }

        protected virtual void UpdateSelection(AdvRowControl selectedRow)
        {
            if (_UpdatingSelection || selectedRow == null)
                return;
            // Both values are typed object, so the comparisons below are by reference.
            object currentSelection = SelectedItem;
            object selectedItem = selectedRow.Item;
            if (selectedItem == null)
                selectedItem = selectedRow;

            _UpdatingSelection = true;
            try
            {
                // A Single-mode change to a different item clears the old row selection first and
                // then stores the new item.
                if (SelectionMode == SelectionMode.Single && currentSelection != selectedItem)
                {
                    if (currentSelection != null)
                        ClearRowSelection();
                    SelectedItem = selectedItem;
                }
                else
                {
                    // In this branch an item already in SelectedItems is left as it is; a new one
                    // either replaces the list, is turned into an extended selection with Shift,
                    // or is appended.
                    IList rows = EnsureSelectedItems();
                    if (!rows.Contains(selectedItem))
                    {
                        bool canAdd = CanAddtoCurrentSelection(selectedRow, rows);
                        if (!canAdd)
                        {
                            ClearRowSelection();
                            rows.Add(selectedItem);
                        }
                        else if (SelectionMode == SelectionMode.Extended && Keyboard.Modifiers == ModifierKeys.Shift && rows.Count > 0)
                        {
                            UpdateSelectedItems(DoExtendedSelection(selectedRow, rows));
                        }
                        else
                            rows.Add(selectedItem);
                    }
                }

            }
            finally
            {
                _UpdatingSelection = false;
            }
            OnSelectionChanged();
        }

        /// <summary>
        /// Virtual so derived classes can add work; the default raises the bubbling
        /// SelectionChanged event with this control as source.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            RoutedEventArgs e = new RoutedEventArgs(SelectionChangedEvent, this);
            RaiseEvent(e);
        }

        protected internal virtual AdvRowControl GetNextRowForKeyboardNavigation(AdvRowControl currentRow, NavigationDirection navigationDirection, bool tabbing = false)
        {
            // Down asks for the next higher index and Up for the next lower one. The container
            // returned is the one at that adjacent index. The method
            // returns null at the ends of the list.
            int index = ItemContainerGenerator.IndexFromContainer(currentRow);
            // Example with 5 items: index 4 and Down gives null, and index 2 and Down asks the
            // generator for index 3, which is also null when that container has not been
            // generated.
            if (navigationDirection == NavigationDirection.Down && index < Items.Count - 1)
                return (AdvRowControl)ItemContainerGenerator.ContainerFromIndex(index + 1);
            if (navigationDirection == NavigationDirection.Up && index > 0)
                return (AdvRowControl)ItemContainerGenerator.ContainerFromIndex(index - 1);
            return null;
        }
        #endregion

        #region Internals
        /// <summary>
        /// Decides from the stored selection data, not from any control's IsSelected, so it also
        /// answers for cell controls created after the selection was made.
        /// </summary>
        internal bool ShouldCellBeSelected(AdvCellControl cell)
        {
            if (!CellSelectInternal)
                return false;

            if (SelectionMode == SelectionMode.Single)
            {
                if (SelectedCell == null)
                    return false;
                return SelectedCell.IsEqual(cell);
            }

            // SelectedCells creates its list on read, so this loop never runs over null.
            foreach (AdvCellSelectionData cellData in SelectedCells)
            {
                if (cellData.IsEqual(cell))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// In row mode a row matches when its Item is, by reference, SelectedItem or one of the
        /// SelectedItems entries.
        /// </summary>
        internal bool ShouldRowBeSelected(AdvRowControl row)
        {
            if (CellSelectInternal)
                return false;
            if (SelectionMode == SelectionMode.Single)
            {
                return row.Item == SelectedItem;
            }

            foreach (object item in SelectedItems)
            {
                if (row.Item == item)
                    return true;
            }

            return false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Realized cells are set to unselected first, then the data is dropped; cells without a
        /// control only lose their data entry.
        /// </summary>
        private void ClearCellSelection()
        {
            _ClearingSelection = true;
            // SelectedCell
            if (SelectedCell != null)
            {
                AdvCellControl cell = FindExistingCell(SelectedCell);
                if (cell != null)
                    cell.IsSelected = false;
                SelectedCell = null;
            }

            // SelectedCells
            if (SelectedCells != null)
            {
                foreach (AdvCellSelectionData cellData in SelectedCells)
                {
                    AdvRowControl row = FindExistingRow(cellData.RowItem);
                    if (row != null)
                    {
                        // Columns are matched by reference to the same ColumnDefinition, as in
                        // FindExistingCell.
                        AdvCellControl cell = row.Cells.Where(c => c.ColumnDefinition == cellData.Definition).FirstOrDefault();
                        if (cell != null)
                            cell.IsSelected = false;
                    }
                }
                // Cleared in place, so the same collection object stays in SelectedCells and
                // anything listening to it stays attached.
                SelectedCells.Clear();
            }
            _ClearingSelection = false;
        }

        private void ClearRowSelection()
        {
            _ClearingSelection = true;
            // SelectedItem
            if (SelectedItem != null)
            {
                AdvRowControl row = FindExistingRow(SelectedItem);
                if (row != null)
                    row.IsSelected = false;
                SelectedItem = null;
            }

            // SelectedItems
            IList selectedItems = SelectedItems;
            // Same pattern as for cells: realized rows are set to unselected, then the list is
            // emptied in place.
            if (selectedItems != null && selectedItems.Count > 0)
            {
                foreach (object item in selectedItems)
                {
                    AdvRowControl row = FindExistingRow(item);
                    if (row != null)
                        row.IsSelected = false;
                }
                selectedItems.Clear();
            }

            _ClearingSelection = false;
        }

        private void UpdateSelectedItems(IList newSelectedItems)
        {
            // Works on a copy because deselecting a row can raise Unselected, whose handler
            // removes the item from SelectedItems while this loop runs. Rows in the new selection
            // keep their state, and this method does not set IsSelected on newly added rows.
            object[] copy = new object[SelectedItems.Count];
            SelectedItems.CopyTo(copy, 0);
            foreach (var old in copy)
            {
                if (newSelectedItems == null || !newSelectedItems.Contains(old))
                {
                    AdvRowControl row = FindExistingRow(old);
                    if (row != null)
                        row.IsSelected = false;
                }
            }
            SelectedItems.Clear();
            if (newSelectedItems != null)
            {
                foreach (var newItem in newSelectedItems)
                {
                    SelectedItems.Add(newItem);
                }
            }
        }

        private void UpdateSelectedCells(IList<AdvCellSelectionData> newSelection)
        {
            // ToList gives a snapshot for the same reason. A cell is deselected only when no entry
            // in the new selection is for the same row and column.
            foreach (var old in SelectedCells.ToList())
            {
                // Counts entries in the new selection with the same row item and the same
                // definition, both by reference; for example, an old entry with no match gets a
                // count of 0 and its realized cell is deselected.
                int existingRows = newSelection != null ? newSelection.Count(c => c.RowItem == old.RowItem && c.Definition == old.Definition) : 0;
                if (newSelection == null || existingRows == 0)
                {
                    AdvCellControl cell = FindExistingCell(old);
                    if (cell != null)
                        cell.IsSelected = false;
                }
            }
            SelectedCells.Clear();
            if (newSelection != null)
            {
                foreach (AdvCellSelectionData cellData in newSelection)
                {
                    SelectedCells.Add(cellData);
                }
            }
        }

        /// <summary>
        /// Linear search over the realized row's cells; gives null when the row has no container or
        /// no cell uses that definition.
        /// </summary>
        private AdvCellControl FindExistingCell(AdvCellSelectionData cellData)
        {
            AdvRowControl row = FindExistingRow(cellData.RowItem);
            if (row != null)
            {
                foreach (AdvCellControl cell in row.Cells)
                {
                    if (cell.ColumnDefinition == cellData.Definition)
                        return cell;
                }
            }
            return null;
        }        

        /// <summary>
        /// Focus on the table itself leaves the tracked control unchanged. A focused AdvTreeCell or
        /// AdvTreeNode is stored directly; otherwise in cell mode
        /// GetVisualParent&lt;AdvTreeCell&gt; is tried first, and the node lookup result is stored
        /// even when it is null.
        /// </summary>
        private void HandleGotKeyboardFocusEvent(object sender, RoutedEventArgs e)
        {
            UIElement uiElement = Keyboard.FocusedElement as UIElement;
            if (uiElement == this)
                return;
            if (uiElement is AdvTreeCell || uiElement is AdvTreeNode)
            {
                _FocusedControl = uiElement;
                return;
            }

            if (CellSelectInternal)
            {
                _FocusedControl = uiElement.GetVisualParent<AdvTreeCell>();
                if (_FocusedControl != null)
                    return;
            }
            _FocusedControl = uiElement.GetVisualParent<AdvTreeNode>();
        }

        private void HandleRowSelected(object sender, RoutedEventArgs e)
        {
            // Any row Selected event, including one raised by a row's own code, goes through the
            // same selection logic as a click.
            UpdateSelection((AdvRowControl)e.OriginalSource);
        }

        private void HandleRowUnselected(object sender, RoutedEventArgs e)
        {
            // Skipped while this control is clearing the selection, since the clear already
            // updates the stored data.
            if (_ClearingSelection)
                return;
            AdvTreeNode node = (AdvTreeNode)e.OriginalSource;
            ItemsControl icontrol = node.ParentNode;
            if (icontrol == null)
                icontrol = this;
            // The node's parent node generated its container, so that generator maps it back to
            // its item; top-level nodes use this control's generator.
            object item = icontrol.ItemContainerGenerator.ItemFromContainer(node);
            if (SelectionMode == SelectionMode.Single)
                SelectedItem = null;
            else
            {
                if (SelectedItems != null)
                    SelectedItems.Remove(item);
            }
            // Inside an UpdateSelection call, the outer update raises SelectionChanged, so it is
            // not raised here.
            if (!_UpdatingSelection)
                OnSelectionChanged();
        }

        private void HandleCellSelected(object sender, RoutedEventArgs e)
        {
            AdvCellControl cell = (AdvCellControl)e.OriginalSource;
            UpdateSelection(cell);
        }

        /// <summary>
        /// In Single mode, losing the selected cell clears all cell selection, and
        /// ClearCellSelection sets its own guard. In other modes only the first entry equal to the
        /// cell is removed.
        /// </summary>
        private void HandleCellUnselected(object sender, RoutedEventArgs e)
        {
            if (_ClearingSelection)
                return;
            AdvTreeCell cell = (AdvTreeCell)e.OriginalSource;
            if (SelectionMode == SelectionMode.Single)
            {
                ClearCellSelection();
            }
            else
            {
                if (SelectedCells != null)
                {
                    AdvCellSelectionData existingData = SelectedCells.Where(c => c.IsEqual(cell)).FirstOrDefault();
                    if (existingData != null)
                        SelectedCells.Remove(existingData);
                }
            }
            if (!_UpdatingSelection)
                OnSelectionChanged();
        }

        /// <summary>
        /// Creates and stores the list on first use, so SelectedItems and the selection code share
        /// one collection.
        /// </summary>
        private IList EnsureSelectedItems()
        {
            IList selectedItems = (IList)GetValue(SelectedItemsProperty);
            if (selectedItems == null)
            {
                selectedItems = new ObservableCollection<object>();
                SetValue(SelectedItemsProperty, selectedItems);
            }
            return selectedItems;
        }

        private IList<AdvCellSelectionData> EnsureSelectedCells()
        {
            var selectedCells = (IList<AdvCellSelectionData>)GetValue(SelectedCellsProperty);
            if (selectedCells == null)
            {
                selectedCells = new ObservableCollection<AdvCellSelectionData>();
                SetValue(SelectedCellsProperty, selectedCells);
            }
            return selectedCells;
        }

        /// <summary>
        /// Example: in Single mode with item A selected, switching to Extended gives SelectedItems
        /// = [A] and SelectedItem = null. SelectedCell is not moved into SelectedCells by this
        /// switch.
        /// </summary>
        private void HandleSelectionModeChanged(SelectionMode oldSelectionMode, SelectionMode newSelectionMode)
        {
            if (newSelectionMode == SelectionMode.Single)
            {
                ClearSelection();
            }
            else if (SelectedItem != null)
            {
                EnsureSelectedItems();
                SelectedItems.Add(SelectedItem);
                SelectedItem = null;
            }
        }

        /// <summary>
        /// The old collection is unhooked before the new one is hooked, so edits to a replaced
        /// collection no longer change this control's logical children.
        /// </summary>
        private void HandleColumnDefinitionsChanged(ColumnDefinitionCollection oldCollection, ColumnDefinitionCollection newCollection)
        {
            // Remove target of data context update and pointer to logical parent
            if (oldCollection != null)
            {
                oldCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(HandleColumnsDefinitionsCollectionChanged);
                RemoveLogicalChild(oldCollection);
                foreach (ColumnDefinition ld in oldCollection)
                    RemoveLogicalChild(ld);
                // Clearing the value removes the DataContext binding, so the detached collection
                // stops following this control's DataContext.
                oldCollection.ClearValue(FrameworkContentElement.DataContextProperty);
            }
            // Add target of data context update and pointer to logical parent
            if (newCollection != null)
            {
                newCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(HandleColumnsDefinitionsCollectionChanged);
                AddLogicalChild(newCollection);
                foreach (ColumnDefinition ld in newCollection)
                    AddLogicalChild(ld);
                // Bind links the collection's DataContext to this control's DataContext, so the
                // column definitions see the same data as the rows.
                newCollection.Bind(FrameworkContentElement.DataContextProperty, this, FrameworkElement.DataContextProperty);
            }

            // Rows get their column definitions only in PrepareContainerForItemOverride, so rows
            // that are already realized still hold the old collection; the panel is told to reload
            // only when it is a loaded HierarchicalVirtualizingStackPanel.
            SetColumnsPresenter();
            if (oldCollection != null || newCollection != null)
            {
                HierarchicalVirtualizingStackPanel ps = ItemsHost as HierarchicalVirtualizingStackPanel;
                if (ps != null && ps.IsLoaded)
                {
                    ps.Reload();
                }
            }
        }

        /// <summary>
        /// Keeps the logical children in step with edits to the current collection by removing the
        /// old items and adding the new ones.
        /// </summary>
        private void HandleColumnsDefinitionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object logical in e.OldItems)
                    RemoveLogicalChild(logical);
            }
            if (e.NewItems != null)
            {
                foreach (object logical in e.NewItems)
                    AddLogicalChild(logical);
            }
        }

        private void SetColumnsPresenter()
        {
            // A presenter is looked up only when there is at least one column; with none,
            // ColumnsPresenter is set to null.
            if (ColumnDefinitions != null && ColumnDefinitions.Count > 0)
            {
                ColumnsPresenter = GetTemplateChild("ColumnsPresenter") as ColumnsPresenter;
                EnsureHorizontalGridLineBrush();
            }
            else
                ColumnsPresenter = null;
        }

        /// <summary>
        /// Chooses between cell selection (true) and row selection (false) for focus, selection
        /// checks and the keyboard focus handler.
        /// </summary>
        protected internal abstract bool CellSelectInternal { get; }

        internal void HandleHorizontalGridLineVisibilityChanged(Visibility visibility)
        {
            // Checks the grid-line brush binding again when grid-line visibility changes.
            EnsureHorizontalGridLineBrush();
        }

        private void EnsureHorizontalGridLineBrush()
        {
            // Binds only when grid lines are shown, no brush value has been given and the columns
            // presenter exists; otherwise nothing happens.
            if (ShowHorizontalGridLines && HorizontalGridLineBrushProperty.IsUnsetValue(this))
            {
                // Bind to column presenter
                ColumnsPresenter presenter = ColumnsPresenter;
                if (presenter != null)
                {
                    this.Bind(HorizontalGridLineBrushProperty, presenter, ColumnsPresenter.GridLineBrushProperty);
                }
            }
        }
        #endregion
    }
}
