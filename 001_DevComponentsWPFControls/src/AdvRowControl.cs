/*
 * A WPF base row for a tabular control that holds selection, highlight and focus visual states,
 * keyboard movement between its cells and neighbouring rows, and the panel that shows per-column
 * cells. Selection runs through the IsSelected dependency property. Its coerce callback raises
 * BeforeSelected and can cancel a change to true, and its change callback raises Selected or
 * Unselected, focuses the row and updates the visual state. OnApplyTemplate binds the grid-line
 * properties to the parent table and marks the template as applied, which ItemsHost,
 * SetupCellPanel and GoToSelectedState wait for. The mouse, focus, key and navigation handlers
 * dereference ParentTable directly, so they expect it to be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    public abstract class AdvRowControl : HeaderedItemsControl
    {
        #region Routed Events

        public static readonly RoutedEvent UnselectedEvent = EventManager.RegisterRoutedEvent("Unselected",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));

        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }

        /// <summary>
        /// Raised after IsSelected turns true outside of loading.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));

        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }

        /// <summary>
        /// Raised from the IsSelected coerce callback before selecting; a handler that sets Handled
        /// to true vetoes the selection.
        /// </summary>
        public static readonly RoutedEvent BeforeSelectedEvent = EventManager.RegisterRoutedEvent("BeforeSelected",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AdvRowControl));

        public event RoutedEventHandler BeforeSelected
        {
            add { AddHandler(BeforeSelectedEvent, value); }
            remove { RemoveHandler(BeforeSelectedEvent, value); }
        }
        #endregion
        #region Dependency Properties


        public static readonly DependencyProperty HorizontalGridLineBrushProperty =
            DependencyProperty.Register("HorizontalGridLineBrush", typeof(Brush), typeof(AdvRowControl), new PropertyMetadata(null));

        public static readonly DependencyProperty HorizontalGridLineHeightProperty =
            DependencyProperty.Register("HorizontalGridLineHeight", typeof(double), typeof(AdvRowControl), new PropertyMetadata(1d));

        public static readonly DependencyProperty ShowHorizontalGridLineProperty =
            DependencyProperty.Register("ShowHorizontalGridLine", typeof(bool), typeof(AdvRowControl), new PropertyMetadata(false));

        /// <summary>
        /// Shares its identity with AdvCellControl.IsSelectedProperty through AddOwner, but with
        /// row metadata: default false plus row change and coerce callbacks.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = AdvCellControl.IsSelectedProperty.AddOwner(typeof(AdvRowControl),
                new UIPropertyMetadata(false, (s, e) =>
                {
                    ((AdvRowControl)s).HandleIsSelectedChanged((bool)e.NewValue);
                }, (s, v) =>
                {
                    // Only a change to true can be vetoed. If BeforeSelected is handled, the value
                    // is coerced back to false, so an unselected row stays unchanged and no change
                    // callback runs. The coerce callback does not check _Loading, so
                    // BeforeSelected is raised even when OnLoaded restores selection.
                    if ((bool)v)
                    {
                        var row = (AdvRowControl)s;
                        if (row.FireBeforeSelected())
                            return false;
                    }
                    return v;
                }));

        public static readonly DependencyProperty IsSelectableProperty = AdvCellControl.IsSelectableProperty.AddOwner(typeof(AdvRowControl));
        #endregion

        /// <summary>
        /// OnLoaded runs on every Loaded event, so selection is re-read from the table each time
        /// the row enters the tree.
        /// </summary>
        public AdvRowControl()
        {
            Loaded += (s, e) => OnLoaded();
            Unloaded += (s, e) => OnUnloaded();
        }

        #region Implementation

        /// <summary>
        /// While true, OnKeyDown ignores every key so the editor receives it.
        /// </summary>
        public virtual bool IsEditing { get; internal set; }

        /// <summary>
        /// When null or empty the row has no cells: SetupCellPanel collapses the panel and
        /// AreCellsSelectable is false.
        /// </summary>
        public ColumnDefinitionCollection CellDefinitions { get; set; }

        private object _Item;
        /// <summary>
        /// Falls back to DataContext on first read and caches it. A null DataContext is retried on
        /// later reads, but once a value is cached, later DataContext changes are not seen unless
        /// the setter assigns a new item.
        /// </summary>
        public object Item
        {
            get
            {
                if (_Item == null)
                    _Item = this.DataContext;

                return _Item;
            }
            internal set { _Item = value; }
        }
        public bool HasCells
        {
            get { return CellPanel != null && CellPanel.Children.Count > 0; }
        }

        public IEnumerable<AdvCellControl> Cells
        {
            get { return CellPanel != null ? CellPanel.Children.OfType<AdvCellControl>() : Enumerable.Empty<AdvCellControl>(); }
        }

        private Panel _ItemsHost;
        /// <summary>
        /// Resolved lazily as the first visual child of the "ItemsHost" ItemsPresenter template
        /// part and then cached. It stays null before the template is applied, while there are no
        /// items, or until the presenter has generated its panel.
        /// </summary>
        internal Panel ItemsHost
        {
            get
            {
                if (_ItemsHost == null && HasItems && _IsTemplateApplied)
                {
                    var host = GetTemplateChild("ItemsHost") as ItemsPresenter;
                    if (host != null && VisualTreeHelper.GetChildrenCount(host) > 0)
                        _ItemsHost = VisualTreeHelper.GetChild(host, 0) as Panel;
                }
                return _ItemsHost;
            }
        }


        internal AdvTabularControl ParentTable { get; set; }
        internal AdvCellPanel CellPanel { get; set; }

        /// <summary>
        /// Set during OnLoaded so that restoring selection does not raise Selected or Unselected.
        /// </summary>
        private bool _Loading = false;
        /// <summary>
        /// Gates ItemsHost, SetupCellPanel and GoToSelectedState, which all need template parts.
        /// </summary>
        protected bool _IsTemplateApplied = false;

        public Brush HorizontalGridLineBrush
        {
            get { return (Brush)GetValue(HorizontalGridLineBrushProperty); }
            set { SetValue(HorizontalGridLineBrushProperty, value); }
        }

        public double HorizontalGridLineHeight
        {
            get { return (double)GetValue(HorizontalGridLineHeightProperty); }
            set { SetValue(HorizontalGridLineHeightProperty, value); }
        }

        public bool ShowHorizontalGridLine
        {
            get { return (bool)GetValue(ShowHorizontalGridLineProperty); }
            set { SetValue(ShowHorizontalGridLineProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// Each grid-line property is bound to the table's matching property only when the
        /// IsUnsetValue check passes. The selected visual state is applied here because
        /// GoToSelectedState skipped any earlier change.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _IsTemplateApplied = true;

            var tbl = ParentTable;
            if (tbl != null)
            {
                if (ShowHorizontalGridLineProperty.IsUnsetValue(this, true))
                    this.Bind(ShowHorizontalGridLineProperty, tbl, AdvTabularControl.ShowHorizontalGridLinesProperty);
                if (HorizontalGridLineHeightProperty.IsUnsetValue(this, true))
                    this.Bind(HorizontalGridLineHeightProperty, tbl, AdvTabularControl.HorizontalGridLineHeightProperty);
                if (HorizontalGridLineBrushProperty.IsUnsetValue(this, true))
                    this.Bind(HorizontalGridLineBrushProperty, tbl, AdvTabularControl.HorizontalGridLineBrushProperty);
            }

            GoToSelectedState();
            IsEnabledChanged += (s, e) => VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
        }

        /// <summary>
        /// Rows generated for child items get their item assigned directly, so their Item does not
        /// depend on DataContext.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var cont = element as AdvRowControl;
            if (cont != null)
                cont.Item = item;
        }

        /// <summary>
        /// Ignored when the row is not selectable as a whole, for example in cell-selection mode.
        /// Single mode only selects, so clicking a selected row keeps it selected. Multiple mode
        /// toggles. Any other mode toggles only when Ctrl alone or Shift alone is held; a plain
        /// click stays unhandled.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsSelectableInternal)
                return;

            // if items host was the sender of this event we
            // should ignore it...
            if (ItemsHost != null && ItemsHost.IsMouseOver)
                return;

            if (ParentTable.SelectionMode == SelectionMode.Single && !IsSelected)
            {
                e.Handled = true;
                this.IsSelected = true;
            }
            else if (ParentTable.SelectionMode == SelectionMode.Multiple)
            {
                e.Handled = true;
                this.IsSelected = !IsSelected;
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
                this.IsSelected = !IsSelected;
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "NotHighlighted", true);
        }

        /// <summary>
        /// The row is highlighted only while the pointer is not over its nested items host, so
        /// hovering a child row does not also highlight the parent.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (CanHighlight)
            {
                if (ItemsHost == null || !ItemsHost.IsMouseOver)
                {
                    VisualStateManager.GoToState(this, "IsHighlighted", true);
                    return;
                }
            }
            VisualStateManager.GoToState(this, "NotHighlighted", true);
        }


        /// <summary>
        /// In Single mode, focusing a selectable row selects it unless the row has cell definitions
        /// and the table uses cell selection, in which case the cells carry the selection.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            VisualStateManager.GoToState(this, "Focused", true);
            if (IsSelectable && ParentTable.SelectionMode == SelectionMode.Single)
            {
                if (CellDefinitions == null || !ParentTable.CellSelectInternal)
                    IsSelected = true;
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            VisualStateManager.GoToState(this, "Unfocused", true);
        }

        /// <summary>
        /// Arrow and Tab keys are marked handled only when navigation found a target, so keys at
        /// the edges keep routing. Shift+Tab moves left and Tab moves right, both with tabbing set.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (this.IsEditing)
                return;

            if (e.Key == Key.Return)
            {
                if (IsSelectableInternal && ParentTable.SelectionMode == SelectionMode.Multiple)
                {
                    this.IsSelected = !IsSelected;
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Right)
            {
                e.Handled = NavigateRight();
            }
            else if (e.Key == Key.Left)
            {
                e.Handled = NavigateLeft();
            }
            else if (e.Key == Key.Down)
            {
                e.Handled = NavigateDown();
            }
            else if (e.Key == Key.Up)
            {
                e.Handled = NavigateUp();
            }
            else if (e.Key == Key.Tab)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                    e.Handled = NavigateLeft(true);
                else
                    e.Handled = NavigateRight(true);
            }
        }

        /// <summary>
        /// Only checks cells when cells are individually selectable; otherwise it reports false.
        /// </summary>
        public bool IsCellEditing
        {
            get
            {
                if (AreCellsSelectable)
                {
                    foreach (var cell in Cells)
                        if (cell.IsEditing)
                            return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Matches by reference; returns null when no cell uses that definition.
        /// </summary>
        public AdvCellControl GetCell(ColumnDefinition definition)
        {
            return Cells.Where(c => ReferenceEquals(c.ColumnDefinition, definition)).FirstOrDefault();
        }

        protected void OnSelected(System.Windows.RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        protected void OnUnselected(System.Windows.RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        protected void OnBeforeSelected(System.Windows.RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// A row is selectable as a whole only when its cells are not individually selectable, so
        /// the two modes exclude each other.
        /// </summary>
        protected internal virtual bool IsSelectableInternal
        {
            get { return IsSelectable && !AreCellsSelectable; }
        }

        protected internal virtual bool AreCellsSelectable
        {
            get { return IsSelectable && ParentTable.CellSelectInternal && CellDefinitions != null && CellDefinitions.Count > 0; }
        }

        /// <summary>
        /// Without a current column the index starts at -1, so the first cell is taken. With 3
        /// columns and the current column at index 2, the index 3 is out of range, so the next row
        /// down is asked for and NavigateTo(Right) focuses its first cell. The method returns true
        /// after a move inside the row, and otherwise whether a next row existed.
        /// </summary>
        protected internal virtual bool NavigateRight(bool tabbing = false)
        {
            bool retVal = true;

            if (AreCellsSelectable)
            {
                int idx = -1;
                if (CellDefinitions.CurrentColumn != null)
                    idx = CellDefinitions.IndexOf(CellDefinitions.CurrentColumn);
                idx = idx + 1;
                if (idx < CellDefinitions.Count)
                {
                    var cell = CellPanel.GetCell(CellDefinitions[idx]);
                    cell.Focus();
                    retVal = false;
                }
            }
            if (retVal)
            {
                var next = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Down, tabbing);
                if (next != null)
                {
                    next.NavigateTo(NavigationDirection.Right);
                }
                return next != null;
            }
            return true;
        }

        /// <summary>
        /// Without a current column the index starts at Count, so the last cell is taken. From
        /// index 0 the index becomes -1, so the previous row is asked for and NavigateTo(Left)
        /// focuses its last cell.
        /// </summary>
        protected internal virtual bool NavigateLeft(bool tabbing = false)
        {
            bool retVal = true;

            if (AreCellsSelectable)
            {
                int idx = CellDefinitions.Count;
                if (CellDefinitions.CurrentColumn != null)
                    idx = CellDefinitions.IndexOf(CellDefinitions.CurrentColumn);
                idx = idx - 1;
                if (idx >= 0)
                {
                    var cell = CellPanel.GetCell(CellDefinitions[idx]);
                    cell.Focus();
                    retVal = false;
                }
            }
            if (retVal)
            {
                var next = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, tabbing);
                if (next != null)
                    next.NavigateTo(NavigationDirection.Left);
                return next != null;
            }
            return true;
        }

        /// <summary>
        /// The target row keeps the column through NavigateTo(Up); returns false at the top so the
        /// key is not handled.
        /// </summary>
        protected internal virtual bool NavigateUp(bool tabbing = false)
        {
            var next = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Up, tabbing);

            if (next != null)
            {
                next.NavigateTo(NavigationDirection.Up);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors NavigateUp, moving downward.
        /// </summary>
        protected internal virtual bool NavigateDown(bool tabbing = false)
        {
            var next = ParentTable.GetNextRowForKeyboardNavigation(this, NavigationDirection.Down, tabbing);

            if (next != null)
            {
                next.NavigateTo(NavigationDirection.Down);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Focuses the whole row when its cells are not individually selectable. Up and Down keep
        /// the target row's current column index, or index 0 when there is none. Left picks the
        /// last cell, and Right picks the first.
        /// </summary>
        protected virtual void NavigateTo(NavigationDirection navigationDirection)
        {
            if (!AreCellsSelectable)
            {
                this.Focus();
                return;
            }

            int idx = 0;
            if (navigationDirection == NavigationDirection.Down ||
                navigationDirection == NavigationDirection.Up)
            {
                if (CellDefinitions.CurrentColumn != null)
                    idx = CellDefinitions.IndexOf(CellDefinitions.CurrentColumn);
            }
            else if (navigationDirection == NavigationDirection.Left)
            {
                idx = CellDefinitions.Count - 1;
            }
            var cell = CellPanel.GetCell(CellDefinitions[idx]);
            cell.Focus();
        }

        /// <summary>
        /// The row is selected only if the table says so, and with no table it is unselected. With
        /// _Loading set, HandleIsSelectedChanged skips the events but still focuses a row that
        /// becomes selected.
        /// </summary>
        protected virtual void OnLoaded()
        {
            _Loading = true;
            IsSelected = ParentTable != null ? ParentTable.ShouldRowBeSelected(this) : false;
            _Loading = false;
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        protected virtual void OnUnloaded()
        {
        }

        protected internal virtual ColumnsPresenter GetPresenterForColumns()
        {
            return ParentTable.ColumnsPresenter;
        }

        /// <summary>
        /// Does nothing until the template is applied. With no definitions the panel is cleared and
        /// collapsed, and its reference is dropped so a later call looks up the "CellPanel"
        /// template part again. The panel is made visible only if it already has children;
        /// otherwise its visibility is left as it is.
        /// </summary>
        protected internal virtual void SetupCellPanel()
        {
            if (!_IsTemplateApplied)
                return;

            if (CellDefinitions == null || CellDefinitions.Count == 0)
            {
                if (CellPanel != null)
                {
                    CellPanel.Children.Clear();
                    CellPanel.Visibility = Visibility.Collapsed;
                }
                CellPanel = null;
                return;
            }

            if (CellPanel == null)
                CellPanel = GetTemplateChild("CellPanel") as AdvCellPanel;

            if (CellPanel != null)
            {
                CellPanel.ParentRow = this;
                if (CellPanel.Children.Count > 0)
                    CellPanel.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns true when some handler marked the event handled, which the coerce callback
        /// treats as a veto.
        /// </summary>
        private bool FireBeforeSelected()
        {
            var e = new RoutedEventArgs(BeforeSelectedEvent, this);
            this.OnBeforeSelected(e);
            return e.Handled;
        }

        bool CanHighlight
        {
            get { return IsSelectableInternal; }


        }
        /// <summary>
        /// Outside loading, selecting raises Selected and focuses the row, and deselecting raises
        /// Unselected. The visual state is updated in every case.
        /// </summary>
        private void HandleIsSelectedChanged(bool newIsSelected)
        {
            if (!_Loading)
            {
                if (newIsSelected)
                {
                    var e = new RoutedEventArgs(SelectedEvent, this);
                    this.OnSelected(e);

                    this.Focus();
                }
                else
                {
                    var e = new RoutedEventArgs(UnselectedEvent, this);
                    this.OnUnselected(e);
                }
            }
            else if (newIsSelected)
            {
                this.Focus();
            }
            GoToSelectedState();
        }
        /// <summary>
        /// Skipped before the template exists; OnApplyTemplate calls it again once the template is
        /// applied.
        /// </summary>
        private void GoToSelectedState()
        {

            if (!_IsTemplateApplied)
                return;

            VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Unselected", true);



        }
        #endregion
    }
}
