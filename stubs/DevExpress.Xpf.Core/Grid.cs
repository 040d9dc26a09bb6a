// Stand-in for DevExpress WPF grid (Xpf.Grid) and its column enums (XtraGrid, Utils): the grid shows its rows
// (ItemsSource) through its columns in a WPF DataGrid, with its selection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }
}

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, Cell, MultipleRow }
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld, RemoveOld }

    public class GridColumn : FrameworkContentElement
    {
        public string FieldName { get; set; }
        public object Header { get; set; }
        public double Width { get; set; }
        public bool ReadOnly { get; set; }
        public bool FixedWidth { get; set; }
        public int GroupIndex { get; set; } = -1;
        public XtraGrid.ColumnSortMode SortMode { get; set; }
        public Utils.DefaultBoolean AllowEditing { get; set; } = Utils.DefaultBoolean.Default;
        public Utils.DefaultBoolean AllowResizing { get; set; } = Utils.DefaultBoolean.Default;
        public BaseEditSettings EditSettings { get; set; }
        public Style CellStyle { get; set; }

        /// <summary>The WPF column that shows this one.</summary>
        internal DataGridColumn ToDataGridColumn(bool autoWidth)
        {
            var binding = new Binding(FieldName);
            if (EditSettings?.DisplayFormat != null) binding.StringFormat = "{0:" + EditSettings.DisplayFormat + "}";
            // This stub always builds a plain text column and uses EditSettings only for
            // DisplayFormat, ignoring CellStyle and SortMode, whereas DevExpress picks the cell
            // editor from the EditSettings type, such as a date editor for DateEditSettings.
            var column = new DataGridTextColumn
            {
                Binding = binding,
                Header = Header ?? FieldName,
                IsReadOnly = ReadOnly || AllowEditing == Utils.DefaultBoolean.False,
                CanUserResize = !FixedWidth && AllowResizing != Utils.DefaultBoolean.False,
                CanUserSort = true,
            };
            if (Width > 0) column.Width = Width;
            else if (autoWidth) column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            return column;
        }
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        private int updating;

        internal event Action Changed;

        public void BeginUpdate() { updating++; }

        public void EndUpdate()
        {
            if (updating > 0) updating--;
            if (updating == 0) Changed?.Invoke();
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (updating == 0) Changed?.Invoke();
        }
    }

    public class DataViewBase : FrameworkContentElement
    {
        private bool allowEditing = true;

        public GridControl DataControl { get; internal set; }

        public bool AllowEditing
        {
            get { return allowEditing; }
            set { allowEditing = value; DataControl?.Refresh(); }
        }

        /// <summary>
        /// This stub only stores ShowGroupPanel and never shows a group panel, whereas DevExpress
        /// shows one when it is true.
        /// </summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>The row that shows the given element, or null when it is not in a row.</summary>
        public FrameworkElement GetRowElementByTreeElement(DependencyObject element)
        {
            for (DependencyObject d = element; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is DataGridRow row) return row;
            return null;
        }
    }

    public class TableView : DataViewBase
    {
        public bool AutoWidth { get; set; }
        public bool PrintAutoWidth { get; set; }
    }

    /// <summary>The element that shows one cell; CellStyle styles it.</summary>
    public class LightweightCellEditor : ContentControl { }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    /// <summary>The rows (ItemsSource), their columns and the selected rows.</summary>
    [System.Windows.Markup.ContentProperty("Columns")]
    public class GridControl : ContentControl
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(GridSelectionChangedEventHandler), typeof(GridControl));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) =>
            {
                var control = (GridControl)d;
                control.grid.ItemsSource = e.NewValue as IEnumerable;
                control.Group();
            }));

        private readonly DataGrid grid = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false };
        private DataViewBase view;
        private AutoGenerateColumnsMode autoGenerate;
        private MultiSelectMode selectionMode = MultiSelectMode.Row;

        public GridControl()
        {
            Content = grid;
            Columns.Changed += Refresh;
            grid.SelectionChanged += (s, e) => RaiseEvent(new GridSelectionChangedEventArgs(SelectionChangedEvent, View));
            grid.AutoGeneratingColumn += (s, e) => e.Cancel = Columns.Any(c => c.FieldName == e.PropertyName);
            View = new TableView();
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public object ItemsSource { get { return GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public IList SelectedItems => grid.SelectedItems;
        public object SelectedItem { get { return grid.SelectedItem; } set { grid.SelectedItem = value; } }

        public AutoGenerateColumnsMode AutoGenerateColumns
        {
            get { return autoGenerate; }
            set { autoGenerate = value; Refresh(); }
        }

        public MultiSelectMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; Refresh(); }
        }

        public DataViewBase View
        {
            get { return view; }
            set { view = value; if (view != null) view.DataControl = this; Refresh(); }
        }

        public event GridSelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>Shows the columns and settings as they are now.</summary>
        internal void Refresh()
        {
            grid.Columns.Clear();
            bool autoWidth = (view as TableView)?.AutoWidth == true;
            foreach (GridColumn c in Columns) grid.Columns.Add(c.ToDataGridColumn(autoWidth));
            // In this stub every mode but None acts alike: WPF adds a column for each property no
            // GridColumn names, and RemoveOld keeps the existing columns, unlike in DevExpress.
            grid.AutoGenerateColumns = autoGenerate != AutoGenerateColumnsMode.None;
            grid.IsReadOnly = view != null && !view.AllowEditing;
            // Here only MultipleRow gives extended selection, and Row and Cell both give
            // single-row selection, while in DevExpress Row already lets several rows be selected
            // and Cell selects cells.
            grid.SelectionMode = selectionMode == MultiSelectMode.MultipleRow ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            Group();
        }

        /// <summary>Groups the rows by the columns that have a GroupIndex, in its order.</summary>
        private void Group()
        {
            if (grid.ItemsSource == null) return;
            System.ComponentModel.ICollectionView rows = CollectionViewSource.GetDefaultView(grid.ItemsSource);
            if (rows?.GroupDescriptions == null) return;
            rows.GroupDescriptions.Clear();
            foreach (GridColumn c in Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex))
                rows.GroupDescriptions.Add(new PropertyGroupDescription(c.FieldName));
            if (rows.GroupDescriptions.Count > 0 && grid.GroupStyle.Count == 0)
            {
                var header = new FrameworkElementFactory(typeof(TextBlock));
                header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
                header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                grid.GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
            }
        }

        /// <summary>The rows of ItemsSource, in order.</summary>
        internal IList<object> Rows()
        {
            return ItemsSource is IEnumerable e ? e.Cast<object>().ToList() : new List<object>();
        }

        /// <summary>The row at a row handle (its index among the rows).</summary>
        public object GetRow(int rowHandle)
        {
            // Row handles in this stub are plain indices into the DataGrid's shown items, so group
            // rows get no negative handles as in DevExpress.
            return rowHandle >= 0 && rowHandle < grid.Items.Count ? grid.Items[rowHandle] : null;
        }

        /// <summary>Row handles of the selected rows.</summary>
        public int[] GetSelectedRowHandles()
        {
            return grid.SelectedItems.Cast<object>().Select(i => grid.Items.IndexOf(i)).Where(i => i >= 0).ToArray();
        }
    }
}
