/*
 * Presents one column header bound to a ColumnDefinition: it mirrors the definition's header,
 * style, visibility and grid line values, resizes through a ResizeThumb drag, and turns header
 * clicks into sorting. A click toggles UserSort. A new primary sort demotes the other presenters
 * in ParentColumns to secondary, sorts through ParentColumns.ColumnsHost by the column's member
 * path, and writes the result back to the definition, while definition changes flow back through
 * HandleDefinitionPropertyChanged. A nested adorner draws the column's vertical grid line below
 * the header while the presenter is loaded and visible and ParentColumns shows grid lines.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The template may supply a Header element, whose height feeds the shared header height, and a
    /// ResizeThumb, whose drags change Width; both are looked up by name and either may be absent.
    /// </summary>
    [TemplatePart(Name = "Header", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "ResizeThumb", Type = typeof(Thumb))]
    [System.ComponentModel.DesignTimeVisible(false)]
    public class ColumnPresenter : ContentControl
    {
        #region Private Variables

        /// <summary>
        /// Current definition; the setter keeps the event subscriptions on it and on its
        /// ParentCollection in step with this field.
        /// </summary>
        ColumnDefinition _ColumnDefinition;
        /// <summary>
        /// Template part named Header, or null when the template has none;
        /// SetParentColumnsHeaderHeight reads it on every sibling presenter.
        /// </summary>
        FrameworkElement _Header;

        #endregion

        #region Static Constructor

        /// <summary>
        /// Registers the dependency properties once per type; grid line brush and width are shared
        /// with ColumnsPresenter through AddOwner rather than registered anew.
        /// </summary>
        static ColumnPresenter()
        {
            GridLineBrushProperty = ColumnsPresenter.GridLineBrushProperty.AddOwner(typeof(ColumnPresenter));
            GridLineWidthProperty = ColumnsPresenter.GridLineWidthProperty.AddOwner(typeof(ColumnPresenter));
            HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ColumnPresenter), new UIPropertyMetadata(null));
            HeaderGridLineBrushProperty = DependencyProperty.Register("HeaderGridLineBrush", typeof(Brush), typeof(ColumnPresenter));
            HeaderGridLineThicknessProperty = DependencyProperty.Register("HeaderGridLineThickness", typeof(double), typeof(ColumnPresenter), new PropertyMetadata(1.0));

            // UserSort is read-only to outside code: only the private key can write it, and every
            // change runs HandleUserSortChanged with the old and new values.
            UserSortPropertyKey = DependencyProperty.RegisterReadOnly("UserSort", typeof(ColumnSort), typeof(ColumnPresenter), new UIPropertyMetadata(ColumnSort.None, (s, e) =>
                {
                    ((ColumnPresenter)s).HandleUserSortChanged((ColumnSort)e.OldValue, (ColumnSort)e.NewValue);
                }));

            SortProperty = UserSortPropertyKey.DependencyProperty;

            // Points the default style lookup at this type, so a theme style for ColumnPresenter
            // supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnPresenter), new FrameworkPropertyMetadata(typeof(ColumnPresenter)));
        }

        #endregion

        #region Constructor

        public ColumnPresenter()
            : base()
        {
            // Whether the adorner exists depends on IsLoaded, so it is rechecked on Loaded and
            // Unloaded.
            Loaded += (b, c) => SetupGridLineAdorner();
            Unloaded += (b, c) => SetupGridLineAdorner();
        }

        #endregion

        #region Internal Properties

        public ColumnDefinition ColumnDefinition
        {
            get { return _ColumnDefinition; }
            set
            {
                // Detach from the previous definition and its collection before replacing it, so a
                // swapped-out definition no longer drives this presenter; a definition is expected
                // to have a ParentCollection.
                if (_ColumnDefinition != null)
                {
                    _ColumnDefinition.PropertyChanged -= HandleDefinitionPropertyChanged;
                    _ColumnDefinition.ParentCollection.PropertyChanged -= HandleDefinitionPropertyChanged;
                }

                _ColumnDefinition = value;

                if (_ColumnDefinition != null)
                {
                    _ColumnDefinition.PropertyChanged += HandleDefinitionPropertyChanged;
                    _ColumnDefinition.ParentCollection.PropertyChanged += HandleDefinitionPropertyChanged;

                    // Copy the new definition's current values, since only later changes arrive
                    // through the events.
                    SetPropertiesFromColumnDefinition();
                }
            }
        }
        /// <summary>
        /// Owning header row; it supplies sibling presenters, grid line settings, header height and
        /// the host that sorts, and must be set before sorting or adorner setup runs.
        /// </summary>
        internal ColumnsPresenter ParentColumns { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Creates or removes the adorner to match the current grid line setting, then redraws any
        /// that remains; does nothing before the presenter is loaded.
        /// </summary>
        internal void InvalidateShowGridlines()
        {
            if (!IsLoaded)
                return;

            SetupGridLineAdorner();

            if (_GridLineAdorner != null)
                _GridLineAdorner.InvalidateVisual();
        }

        /// <summary>
        /// Redraws the grid line without rechecking whether it should exist.
        /// </summary>
        internal void UpdateGridline()
        {
            if (_GridLineAdorner != null)
                _GridLineAdorner.InvalidateVisual();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Click cycle: Ascending or SecondaryAscending becomes Descending, and every other value,
        /// such as None, Descending or SecondaryDescending, becomes Ascending, so a clicked
        /// secondary column becomes primary.
        /// </summary>
        private void ToggleSortAndMakePrimary()
        {
            var currentSort = UserSort;

            UserSort = (currentSort == ColumnSort.Ascending || currentSort == ColumnSort.SecondaryAscending)
                ? ColumnSort.Descending
                : ColumnSort.Ascending;
        }

        private void HandleUserSortChanged(ColumnSort oldSort, ColumnSort newSort)
        {
            // Returns early when the definition already holds the new sort, as happens when Sort
            // synced UserSort from the definition; this ends the Sort and UserSort round trip.
            if (newSort == ColumnDefinition.ColumnSort)
                return;

            // Only a primary sort demotes other columns and sorts the data; the secondary values
            // written to demoted columns pass through here with no further effect.
            if(newSort == ColumnSort.Ascending || newSort == ColumnSort.Descending)
            {
                // Example: column A is Ascending and B is clicked, so A becomes SecondaryAscending
                // and B becomes the primary column.
                foreach (var column in ParentColumns.ColumnPresenters)
                {
                    if (column == this) 
                        continue;

                    var sortingForColumn = column.UserSort;
                    if (sortingForColumn == ColumnSort.Descending)
                        column.UserSort = ColumnSort.SecondaryDescending;
                    else if (sortingForColumn == ColumnSort.Ascending)
                        column.UserSort = ColumnSort.SecondaryAscending;
                }

                Sort(newSort);
            }
        }

        /// <summary>
        /// Applies a sort to the data, then makes ColumnDefinition.ColumnSort and UserSort agree
        /// with it.
        /// </summary>
        private void Sort(ColumnSort sort)
        {
            if(sort == ColumnSort.Ascending)
                SortColumn(System.ComponentModel.ListSortDirection.Ascending);
            else if(sort == ColumnSort.Descending)
                SortColumn(System.ComponentModel.ListSortDirection.Descending);

            // Writing the definition raises its ColumnSort change, and
            // HandleDefinitionPropertyChanged then finds UserSort already equal and does not call
            // Sort again.
            if (ColumnDefinition.ColumnSort != sort)
            {
                ColumnDefinition.ColumnSort = sort;
            }
            else
            {
                // Reached when the change came from the definition: UserSort is updated to match,
                // and HandleUserSortChanged stops at its first check because the definition
                // already holds that value.
                if (UserSort != sort && ColumnDefinition.ParentCollection.IsUserSortByColumnEnabled)
                    UserSort = sort; 
            }
        }

        /// <summary>
        /// Sets ParentColumns.HeaderHeight to the tallest header among its presenters, e.g. headers
        /// of 20, 24 and 22 give 24; the result is zero if no presenter has a Header part.
        /// </summary>
        private void SetParentColumnsHeaderHeight()
        {
            double height = 0;
            foreach (var column in ParentColumns.GetVisuals<ColumnPresenter>())
            {
                if (column._Header != null)
                    height = Math.Max(column._Header.ActualHeight, height);
            }

            ParentColumns.HeaderHeight = height;
        }

        /// <summary>
        /// One handler serves both the definition and its collection, and the sender's type selects
        /// which properties are checked.
        /// </summary>
        private void HandleDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is ColumnDefinition)
            {
                if (e.Property == ColumnDefinition.HeaderBackgroundProperty)
                    SetPropertyFromDefinition(ColumnDefinition.HeaderBackgroundProperty, HeaderBackgroundProperty);
                else if (e.Property == ColumnDefinition.HeaderProperty)
                    SetPropertyFromDefinition(ColumnDefinition.HeaderProperty, ContentProperty);
                else if (e.Property == ColumnDefinition.VisibilityProperty)
                    SetPropertyFromDefinition(ColumnDefinition.VisibilityProperty, VisibilityProperty);
                else if (e.Property == ColumnDefinition.GridLineBrushProperty)
                    SetPropertyFromDefinition(ColumnDefinition.GridLineBrushProperty, GridLineBrushProperty);
                else if (e.Property == ColumnDefinition.GridLineWidthProperty)
                    SetPropertyFromDefinition(ColumnDefinition.GridLineWidthProperty, GridLineWidthProperty);
                else if (e.Property == ColumnDefinition.PresenterStyleProperty)
                    SetPropertyFromDefinition(ColumnDefinition.PresenterStyleProperty, StyleProperty);
                else if (e.Property == ColumnDefinition.ColumnSortProperty)
                {
                    // A ColumnSort change is applied only when it differs from UserSort, so values
                    // written by Sort itself are not sorted a second time.
                    ColumnSort newValue = (ColumnSort)e.NewValue;

                    if (UserSort != newValue)
                        Sort(newValue);
                }
            }
            else if (sender is ColumnDefinitionCollection)
            {
                // Only the resize permission is taken from the collection.
                if (e.Property == ColumnDefinitionCollection.AllowColumnResizeProperty)
                {
                    SetResizeThumbVisibility((bool)e.NewValue);
                }
            }
        }

        /// <summary>
        /// Copies every mirrored definition value onto this presenter and sets the resize thumb
        /// from the collection; ColumnSort is not copied here but is applied on Loaded.
        /// </summary>
        private void SetPropertiesFromColumnDefinition()
        {
            SetPropertyFromDefinition(ColumnDefinition.PresenterStyleProperty, StyleProperty);
            SetPropertyFromDefinition(ColumnDefinition.HeaderBackgroundProperty, HeaderBackgroundProperty);
            SetPropertyFromDefinition(ColumnDefinition.HeaderProperty, ContentProperty);
            SetPropertyFromDefinition(ColumnDefinition.VisibilityProperty, VisibilityProperty);
            SetPropertyFromDefinition(ColumnDefinition.GridLineBrushProperty, GridLineBrushProperty);
            SetPropertyFromDefinition(ColumnDefinition.GridLineWidthProperty, GridLineWidthProperty);
            SetResizeThumbVisibility(ColumnDefinition.ParentCollection.AllowColumnResize);
        }

        /// <summary>
        /// Copies one value from the definition unless IsUnsetValue reports it as unset, so an
        /// unset definition value leaves this presenter's existing value in place.
        /// </summary>
        private void SetPropertyFromDefinition(DependencyProperty definitionProperty, DependencyProperty propertyToSet)
        {
            if (!definitionProperty.IsUnsetValue(ColumnDefinition))
                SetValue(propertyToSet, ColumnDefinition.GetValue(definitionProperty));
        }

        /// <summary>
        /// Shows the thumb when resizing is allowed and collapses it otherwise; OnApplyTemplate
        /// passes the thumb in, other callers look it up in the template, and nothing happens when
        /// there is none.
        /// </summary>
        private void SetResizeThumbVisibility(bool canResize, Thumb resizeThumb = null)
        {
            if (resizeThumb == null)
                resizeThumb = GetTemplateChild("ResizeThumb") as Thumb;

            if (resizeThumb != null)
                resizeThumb.Visibility = canResize ? Visibility.Visible : Visibility.Collapsed;
        }

        private void HandleResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // An auto (NaN) Width cannot be incremented, so the rendered width becomes the
            // starting value.
            if (Double.IsNaN(Width))
                Width = ActualWidth;

            var newWidth = Width + e.HorizontalChange;
            
            // Example: ActualWidth 100 and a drag of -30 give 70, but with MinWidth 80 the width
            // becomes 80.
            if (newWidth <= MinWidth)
                newWidth = MinWidth;

            Width = newWidth;
        }

        /// <summary>
        /// Keeps the adorner only while the presenter is loaded and visible and
        /// ParentColumns.ShowGridLines is true; otherwise an existing adorner is detached and
        /// dropped.
        /// </summary>
        private void SetupGridLineAdorner()
        {
            if (!IsLoaded)
                return;

            if (_GridLineAdorner == null && IsVisible && ParentColumns.ShowGridLines)
            {
                _GridLineAdorner = new GridLineAdorner(this);
            }
            else if (_GridLineAdorner != null && (!IsVisible || !ParentColumns.ShowGridLines))
            {
                if (_GridLineAdorner != null)
                {
                    _GridLineAdorner.Remove();
                    _GridLineAdorner = null;
                }
            }
        }

        private void HandleColumnedElementSizeChanged(object sender, RoutedEventArgs e)
        {
            _GridLineAdorner.InvalidateVisual();
        }

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Brush, and with GridLineWidth the width, of the body grid line drawn by GridLineAdorner.
        /// </summary>
        public static readonly DependencyProperty GridLineBrushProperty;

        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetValue(GridLineBrushProperty, value); }
        }

        public static readonly DependencyProperty GridLineWidthProperty;

        public double GridLineWidth
        {
            get { return (double)GetValue(GridLineWidthProperty); }
            set { SetValue(GridLineWidthProperty, value); }
        }

        public static readonly DependencyProperty HeaderBackgroundProperty;

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public static readonly DependencyProperty HeaderGridLineBrushProperty;

        public Brush HeaderGridLineBrush
        {
            get { return (Brush)GetValue(HeaderGridLineBrushProperty); }
            set { SetValue(HeaderGridLineBrushProperty, value); }
        }

        /// <summary>
        /// Thickness of the header's grid line, 1.0 by default; GridLineAdorner uses it to offset
        /// the body line horizontally.
        /// </summary>
        public static readonly DependencyProperty HeaderGridLineThicknessProperty;

        public double HeaderGridLineThickness
        {
            get { return (double)GetValue(HeaderGridLineThicknessProperty); }
            set { SetValue(HeaderGridLineThicknessProperty, value); }
        }

        private static readonly DependencyPropertyKey UserSortPropertyKey;
        internal static readonly DependencyProperty SortProperty;

        /// <summary>
        /// Gets the user sorting for the column
        /// </summary>
        internal ColumnSort UserSort
        {
            get { return (ColumnSort)GetValue(SortProperty); }
            private set { SetValue(UserSortPropertyKey, value); }
        }


        #endregion

        #region Overrides

        /// <summary>
        /// Grid line adorner, or null while no grid line is shown.
        /// </summary>
        private GridLineAdorner _GridLineAdorner;
        /// <summary>
        /// Wires the template parts and load-time handlers each time a template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Thumb resizeThumb = GetTemplateChild("ResizeThumb") as Thumb;
            if (resizeThumb != null)
            {
                resizeThumb.DragDelta += HandleResizeThumbDragDelta;
                // Relies on ColumnDefinition being set before the template is applied.
                SetResizeThumbVisibility(ColumnDefinition.ParentCollection.AllowColumnResize, resizeThumb);
            }

            // Without an explicit value, the header grid line follows BorderBrush one way.
            if (HeaderGridLineBrushProperty.IsUnsetValue(this))
                this.Bind(HeaderGridLineBrushProperty, this, BorderBrushProperty, BindingMode.OneWay);

            _Header = GetTemplateChild("Header") as FrameworkElement;
            if (_Header != null)
            {
                // If nothing has set ParentColumns.HeaderHeight, headers drive it by reporting
                // their height changes; otherwise each header's Height is bound two-way to that
                // shared value, so all headers match.
                if (ColumnsPresenter.HeaderHeightProperty.IsUnsetValue(this.ParentColumns))
                {
                    _Header.SizeChanged += (s, e) =>
                    {
                        if (e.HeightChanged)
                            SetParentColumnsHeaderHeight();
                    };
                }
                else
                {
                    _Header.Bind(HeightProperty, ParentColumns, "HeaderHeight", BindingMode.TwoWay);
                }
            }

            // Visibility changes can add or remove the grid line adorner.
            IsVisibleChanged += (b, c) => SetupGridLineAdorner();
            // Applies the definition's starting primary sort once loaded; None and secondary
            // values are not applied here.
            Loaded += (b, c) =>
            {
                var defSort = ColumnDefinition.ColumnSort;
                if(defSort == ColumnSort.Ascending || defSort == ColumnSort.Descending)
                    Sort(defSort);
            };
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Clicks toggle the sort only when the collection enables user sorting and the
            // definition's sort is not Unsortable.
            if (ColumnDefinition.ParentCollection.IsUserSortByColumnEnabled && ColumnDefinition.ColumnSort != ColumnSort.Unsortable)
                ToggleSortAndMakePrimary();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sorts the rows through ParentColumns.ColumnsHost by a member path taken from the
        /// definition's Binding path when a Binding exists, else from BindingMemberPath; with no
        /// path, nothing is sorted.
        /// </summary>
        public void SortColumn(System.ComponentModel.ListSortDirection direction)
        {
            string memberPath;
            if (ColumnDefinition.Binding != null)
                memberPath = ColumnDefinition.Binding.Path.Path;
            else
                memberPath = ColumnDefinition.BindingMemberPath;

            if (memberPath != null)
                this.ParentColumns.ColumnsHost.SortByColumn(memberPath, direction);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Adorner that draws one column's vertical grid line from below the header down the items
        /// area; SetupGridLineAdorner creates it, and Remove must detach it.
        /// </summary>
        class GridLineAdorner : Adorner
        {
            ColumnPresenter _Column;
            ScrollViewer _Scroll;

            public GridLineAdorner(ColumnPresenter column)
                : base(column)
            {
                _Column = column;
                // Not hit-testable, so the line never takes mouse input meant for the content
                // below it.
                IsHitTestVisible = false;
                SnapsToDevicePixels = true;

                // Redraws when the header row resizes.
                _Column.ParentColumns.SizeChanged += HandleSizeChanged;

                // The scroll viewer comes from the items host's ScrollOwner when the host
                // implements IScrollInfo, else from a ScrollViewer above ParentColumns, and it may
                // be null.
                IScrollInfo itemHost = null;
                if (_Column.ParentColumns.ColumnsOwner != null)
                    itemHost = _Column.ParentColumns.ColumnsOwner.GetItemsHost() as IScrollInfo;

                if (itemHost != null)
                    _Scroll = itemHost.ScrollOwner;
                else
                    _Scroll = _Column.ParentColumns.GetVisualParent<ScrollViewer>();

                if (_Scroll != null)
                    _Scroll.ScrollChanged += HandleScrollChanged;
                                   
                // Attaches to the column's adorner layer, which must exist when the adorner is
                // built.
                var layer = AdornerLayer.GetAdornerLayer(_Column);
                layer.Add(this);
            }

            /// <summary>
            /// Undoes the constructor's subscriptions and detaches from the adorner layer if one is
            /// still found.
            /// </summary>
            public void Remove()
            {
                _Column.ParentColumns.SizeChanged -= HandleSizeChanged;

                if (_Scroll != null)
                    _Scroll.ScrollChanged -= HandleScrollChanged;

                AdornerLayer layer = AdornerLayer.GetAdornerLayer(_Column);
                if (layer != null)
                    layer.Remove(this);
            }

            /// <summary>
            /// Horizontal scroll change recorded by HandleScrollChanged and used by the next
            /// render.
            /// </summary>
            double _LastScrollHorizontalChange;
            protected override void OnRender(DrawingContext drawingContext)
            {
                // Right edge of the column in ParentColumns coordinates, shifted back by the
                // pending scroll change; e.g. width 100, adorner origin at x 50 and a pending
                // change of 20 give 130.
                double headerOffset = _Column.ActualWidth + TranslatePoint(new Point(-_LastScrollHorizontalChange, 0), _Column.ParentColumns).X;
                // Cleared so that one scroll change shifts only one render.
                _LastScrollHorizontalChange = 0;

                double panelWidth, panelHeight;

                // Visible area: the items host's layout slot widened by the owner's left and right
                // padding, or else ParentColumns' size minus the header height.
                if (_Column.ParentColumns.ColumnsOwner != null)
                {
                    var panel = _Column.ParentColumns.ColumnsOwner.GetItemsHost();
                    if (panel != null)
                    {
                        Rect layoutSlot = LayoutInformation.GetLayoutSlot(panel);
                        panelWidth = layoutSlot.Width + _Column.ParentColumns.ColumnsOwner.Padding.Left + _Column.ParentColumns.ColumnsOwner.Padding.Right;
                        panelHeight = layoutSlot.Height;
                    }
                    else
                    {
                        panelWidth = _Column.ParentColumns.ActualWidth;
                        panelHeight = _Column.ParentColumns.ActualHeight - _Column.ParentColumns.HeaderHeight;
                    }
                }
                else
                {
                    panelWidth = _Column.ParentColumns.ActualWidth;
                    panelHeight = _Column.ParentColumns.ActualHeight - _Column.ParentColumns.HeaderHeight;
                }

                // A right edge left of zero or beyond the visible width draws nothing; e.g. 130
                // against a width of 120 is skipped.
                if (headerOffset < 0 || headerOffset > panelWidth)
                    return;

                double offset = _Column.ParentColumns.HeaderHeight;
                double left = _Column.ActualWidth - _Column.GridLineWidth - (_Column.HeaderGridLineThickness - _Column.GridLineWidth) / 2;

                // A zero or negative height, such as when the header is taller than ParentColumns,
                // draws nothing.
                if (panelHeight > 0)
                {
                    Rect rectangle = new Rect(left, offset, _Column.GridLineWidth, panelHeight);

                    // drawingContext has already been transformed to this so BeginTransform not necessary
                    drawingContext.DrawRectangle(_Column.GridLineBrush, null, rectangle);
                }
            }

            void HandleSizeChanged(object sender, SizeChangedEventArgs e)
            {
                InvalidateVisual();
            }

            /// <summary>
            /// Horizontal scrolling only records the shift, and a redraw is requested here only
            /// when the extent height changes.
            /// </summary>
            void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                _LastScrollHorizontalChange = e.HorizontalChange;
                if (e.ExtentHeightChange != 0)
                    InvalidateVisual();
            }
        }

        #endregion
    }
}
