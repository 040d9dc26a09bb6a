/*
 * Keeps an ordered list of column definitions behind IList<T>, the non-generic IList and
 * INotifyCollectionChanged, and holds the look of the header row as dependency properties. Every
 * insert, replace, removal or clear ends in OnCollectionChanged, which marks the pixel widths
 * stale and raises CollectionChanged. The mutators also point each member's ParentCollection here
 * while it belongs to the collection. SetColumnWidths does nothing until the host has a
 * ColumnsPresenter; once it does, it turns each Width into a PixelWidth. UpdateStarredColumnWidths
 * later shares size changes among the star columns. Width changes of any member come back in
 * through OnColumnWidthChanged and go out as ColumnWidthChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The columns of AdvTree, AdvTreeNode and AdvGrid, with the values the columns header
    /// presenter takes from it. It works out the pixel width of each column from its Width.
    /// </summary>
    public class ColumnDefinitionCollection : FrameworkContentElement, IList<ColumnDefinition>, IList, INotifyCollectionChanged
    {
        #region Private Variables

        /// <summary>
        /// This is the only store of the columns. Every member of both list interfaces reads or
        /// changes it, and each column in it has ParentCollection set to this collection.
        /// </summary>
        private readonly List<ColumnDefinition> _Columns = new List<ColumnDefinition>();

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Column reordering is off by default, while resizing, grid lines and the header are on.
        /// Like the other properties here, changes surface only through PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty AllowColumnReorderProperty = DependencyProperty.Register("AllowColumnReorder", typeof(bool), typeof(ColumnDefinitionCollection), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowColumnResizeProperty = DependencyProperty.Register("AllowColumnResize", typeof(bool), typeof(ColumnDefinitionCollection), new PropertyMetadata(true));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty ColumnStyleProperty = DependencyProperty.Register("ColumnStyle", typeof(Style), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty ColumnsPresenterStyleProperty = DependencyProperty.Register("ColumnsPresenterStyle", typeof(Style), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty GridLineBrushProperty = DependencyProperty.Register("GridLineBrush", typeof(Brush), typeof(ColumnDefinitionCollection));
        /// <summary>
        /// Defaults to 1.0, the same as ColumnDefinition.GridLineWidth. The brush properties have
        /// no default and read null until set.
        /// </summary>
        public static readonly DependencyProperty GridLineWidthProperty = DependencyProperty.Register("GridLineWidth", typeof(double), typeof(ColumnDefinitionCollection), new PropertyMetadata(1.0));
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(ColumnDefinitionCollection), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(ColumnDefinitionCollection), new PropertyMetadata(HorizontalAlignment.Left));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(ColumnDefinitionCollection));
        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(ColumnDefinitionCollection), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ColumnDefinitionCollection), new PropertyMetadata(true));

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the pixel width of a column changes.
        /// </summary>
        public event EventHandler<ColumnEventArgs> ColumnWidthChanged;

        /// <summary>
        /// Occurs when any dependency property of the collection changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after the list has already changed. Add, Remove and Replace carry the column and
        /// its index, but Clear sends Reset with no items, so handlers cannot learn from it which
        /// columns left.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Public Properties

        public bool AllowColumnReorder
        {
            get { return (bool)GetValue(AllowColumnReorderProperty); }
            set { SetValue(AllowColumnReorderProperty, value); }
        }

        public bool AllowColumnResize
        {
            get { return (bool)GetValue(AllowColumnResizeProperty); }
            set { SetValue(AllowColumnResizeProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Style ColumnStyle
        {
            get { return (Style)GetValue(ColumnStyleProperty); }
            set { SetValue(ColumnStyleProperty, value); }
        }

        public Style ColumnsPresenterStyle
        {
            get { return (Style)GetValue(ColumnsPresenterStyleProperty); }
            set { SetValue(ColumnsPresenterStyleProperty, value); }
        }

        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetValue(GridLineBrushProperty, value); }
        }

        public double GridLineWidth
        {
            get { return (double)GetValue(GridLineWidthProperty); }
            set { SetValue(GridLineWidthProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public Thickness Margin
        {
            get { return (Thickness)GetValue(MarginProperty); }
            set { SetValue(MarginProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether clicking a column header sorts by that column. Default is true.
        /// </summary>
        public bool IsUserSortByColumnEnabled { get; set; } = true;

        /// <summary>
        /// Gets whether the pixel widths of the columns have been worked out since the columns last changed.
        /// </summary>
        public bool AreWidthsSet { get; private set; }

        /// <summary>
        /// Gets or sets the column that keyboard navigation is on.
        /// </summary>
        public ColumnDefinition CurrentColumn { get; set; }

        #endregion

        #region Widths

        /// <summary>
        /// Works out the pixel width of each column: a pixel Width is taken as it is, Auto is the
        /// widest of the header and the host's realized cells, and star columns share the room the
        /// others leave in proportion to their stars. The header presenters are then bound to the
        /// pixel widths, so resizing a header changes its column.
        /// </summary>
        public void SetColumnWidths(IColumnsHost host)
        {
            // Without a presenter nothing is measured, no PixelWidth changes, and AreWidthsSet
            // keeps its value.
            ColumnsPresenter presenter = host.ColumnsPresenter;
            if (presenter == null)
                return;

            // In the first pass, pixel and Auto columns get their widths and add them to
            // usedWidth, while star columns only add their weight to stars.
            double usedWidth = 0, stars = 0;
            foreach (ColumnDefinition column in _Columns)
            {
                if (column.Width.IsStar)
                {
                    stars += column.Width.Value;
                    continue;
                }
                // Each assignment that changes PixelWidth raises ColumnWidthChanged through the
                // column's callback.
                column.PixelWidth = column.Width.IsAbsolute ? column.Width.Value : GetAutoWidth(host, column);
                usedWidth += column.PixelWidth;
            }
            if (stars > 0)
            {
                // The room is clamped at zero, so star columns get 0 when fixed columns overflow.
                // For example, with a presenter 500 wide, a 100 pixel column, an Auto column
                // measured at 80, and columns of 1* and 3*: usedWidth is 180, room is 320 and
                // stars is 4. The star columns then get 80 and 240.
                double room = Math.Max(0, presenter.ActualWidth - usedWidth);
                foreach (ColumnDefinition column in _Columns.Where(c => c.Width.IsStar))
                    column.PixelWidth = room * column.Width.Value / stars;
            }

            // Each header presenter gets its Width bound two ways to its column's PixelWidth only
            // if Width has no binding yet. Repeated calls therefore don't rebind, and presenters
            // created later are bound on the next call.
            foreach (ColumnPresenter columnPresenter in presenter.ColumnPresenters)
            {
                if (BindingOperations.GetBindingBase(columnPresenter, FrameworkElement.WidthProperty) == null)
                    columnPresenter.Bind(FrameworkElement.WidthProperty, columnPresenter.ColumnDefinition, ColumnDefinition.PixelWidthProperty, BindingMode.TwoWay);
            }
            // This is set only on this path, after a presenter was found; OnCollectionChanged
            // clears it again.
            AreWidthsSet = true;
        }

        /// <summary>
        /// Shares a change of the host's width among the star columns in proportion to their stars.
        /// </summary>
        public void UpdateStarredColumnWidths(IColumnsHost host, double delta)
        {
            // The change is split by weight. For example, with delta 40 and columns of 1* and 3*,
            // they grow by 10 and 30. With no star columns nothing changes.
            double stars = _Columns.Where(c => c.Width.IsStar).Sum(c => c.Width.Value);
            if (stars == 0)
                return;
            foreach (ColumnDefinition column in _Columns.Where(c => c.Width.IsStar))
                column.PixelWidth = Math.Max(0, column.PixelWidth + delta * column.Width.Value / stars);
        }

        private static double GetAutoWidth(IColumnsHost host, ColumnDefinition column)
        {
            double width = 0;
            // Called only from SetColumnWidths after it has checked ColumnsPresenter, so the
            // presenter is not null here. DesiredSize comes from the last measure pass, so an
            // unmeasured header counts as 0.
            ColumnPresenter header = host.ColumnsPresenter.ColumnPresenters.FirstOrDefault(p => p.ColumnDefinition == column);
            if (header != null)
                width = header.DesiredSize.Width;
            // The result is the largest desired width among the header and the cells of the host's
            // existing rows. For example, a header of 60 and cells of 45 and 90 give 90; with no
            // header and no cells it is 0.
            foreach (AdvRowControl row in host.ExistingRows)
            {
                // A row may hold no cell for this column, in which case it is skipped.
                AdvCellControl cell = row.GetCell(column);
                if (cell != null)
                    width = Math.Max(width, cell.DesiredSize.Width);
            }
            return width;
        }

        /// <summary>
        /// Called by ColumnDefinition's PixelWidth change callback for whichever member column
        /// changed.
        /// </summary>
        internal void OnColumnWidthChanged(ColumnEventArgs e)
        {
            EventHandler<ColumnEventArgs> handler = ColumnWidthChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Overrides

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            DependencyPropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Collection

        public ColumnDefinition this[int index]
        {
            get { return _Columns[index]; }
            set
            {
                // The old column is detached and the new one attached before the Replace event,
                // which carries both and the index.
                ColumnDefinition old = _Columns[index];
                old.ParentCollection = null;
                value.ParentCollection = this;
                _Columns[index] = value;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
            }
        }

        public int Count
        {
            get { return _Columns.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(ColumnDefinition item)
        {
            // Appending goes through Insert, so both share one path for attaching the column and
            // raising the event.
            Insert(_Columns.Count, item);
        }

        public void Insert(int index, ColumnDefinition item)
        {
            // The column is attached before it enters the list, and the Add event reports the
            // index it was inserted at.
            item.ParentCollection = this;
            _Columns.Insert(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(ColumnDefinition item)
        {
            // An absent column returns false and raises no event.
            int index = _Columns.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            // The column is read before removal so it can be detached and reported in the Remove
            // event.
            ColumnDefinition item = _Columns[index];
            _Columns.RemoveAt(index);
            item.ParentCollection = null;
            // Keyboard navigation must not stay on a column that has left the collection.
            if (CurrentColumn == item)
                CurrentColumn = null;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public void Clear()
        {
            // Every member is detached before the list empties, and CurrentColumn is cleared with
            // them.
            foreach (ColumnDefinition item in _Columns)
                item.ParentCollection = null;
            _Columns.Clear();
            CurrentColumn = null;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(ColumnDefinition item)
        {
            return _Columns.Contains(item);
        }

        public int IndexOf(ColumnDefinition item)
        {
            return _Columns.IndexOf(item);
        }

        public void CopyTo(ColumnDefinition[] array, int arrayIndex)
        {
            _Columns.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ColumnDefinition> GetEnumerator()
        {
            return _Columns.GetEnumerator();
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // New or removed columns need their widths worked out again.
            AreWidthsSet = false;
            // The handler is copied to a local for the same reason as in OnPropertyChanged.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
                handler(this, e);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Columns.GetEnumerator();
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            // Setting a value that is not a ColumnDefinition throws InvalidCastException.
            set { this[index] = (ColumnDefinition)value; }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            // Locking is shared with the inner list's SyncRoot.
            get { return ((ICollection)_Columns).SyncRoot; }
        }

        int IList.Add(object value)
        {
            Add((ColumnDefinition)value);
            // Add always appends, so the new item's index is the last one.
            return _Columns.Count - 1;
        }

        bool IList.Contains(object value)
        {
            // A value of another type becomes null through the as cast, so Contains gives false
            // and IndexOf gives -1.
            return Contains(value as ColumnDefinition);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as ColumnDefinition);
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (ColumnDefinition)value);
        }

        void IList.Remove(object value)
        {
            // A value of another type becomes null, is not found, and is ignored with no event.
            Remove(value as ColumnDefinition);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_Columns).CopyTo(array, index);
        }

        #endregion
    }
}
