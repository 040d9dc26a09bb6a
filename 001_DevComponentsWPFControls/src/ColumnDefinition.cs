/*
 * Holds the settings of one tree or grid column as dependency properties, so they can be styled
 * and bound, and raises PropertyChanged for every property change after the base element has
 * handled it. Binding and BindingMemberPath are plain CLR properties, so setting them raises no
 * change event. The column reaches its ColumnDefinitionCollection only through ParentCollection,
 * which the collection sets on insert or replace and clears on remove, replace or clear.
 * IndexInParent and the PixelWidth change callback both go through that link. Width is the
 * requested size, while PixelWidth is the computed one, and each change of PixelWidth is forwarded
 * to the collection's ColumnWidthChanged event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines a column of AdvTree and AdvGrid: its header, the binding of its cells and the values
    /// its header presenter and cells take. A value is passed on to the cells and the header only
    /// when it is set here.
    /// </summary>
    public class ColumnDefinition : FrameworkContentElement
    {
        #region Dependency Properties

        /// <summary>
        /// Like the other properties here, this is registered with a default but with no change
        /// callback or validation, so a new value reaches other code only through PropertyChanged.
        /// The edit trigger defaults to DoubleClick.
        /// </summary>
        public static readonly DependencyProperty BeginEditTriggerModeProperty = DependencyProperty.Register("BeginEditTriggerMode", typeof(BeginEditTriggerMode), typeof(ColumnDefinition), new PropertyMetadata(BeginEditTriggerMode.DoubleClick));
        /// <summary>
        /// The two templates and CellStyle have no default and read null until they are set.
        /// </summary>
        public static readonly DependencyProperty CellContentTemplateProperty = DependencyProperty.Register("CellContentTemplate", typeof(DataTemplate), typeof(ColumnDefinition));
        public static readonly DependencyProperty CellEditTemplateProperty = DependencyProperty.Register("CellEditTemplate", typeof(ControlTemplate), typeof(ColumnDefinition));
        /// <summary>
        /// Cells default to stretching across their slot, with content at the left and vertically
        /// centred.
        /// </summary>
        public static readonly DependencyProperty CellHorizontalAlignmentProperty = DependencyProperty.Register("CellHorizontalAlignment", typeof(HorizontalAlignment), typeof(ColumnDefinition), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty CellHorizontalContentAlignmentProperty = DependencyProperty.Register("CellHorizontalContentAlignment", typeof(HorizontalAlignment), typeof(ColumnDefinition), new PropertyMetadata(HorizontalAlignment.Left));
        public static readonly DependencyProperty CellVerticalAlignmentProperty = DependencyProperty.Register("CellVerticalAlignment", typeof(VerticalAlignment), typeof(ColumnDefinition), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty CellVerticalContentAlignmentProperty = DependencyProperty.Register("CellVerticalContentAlignment", typeof(VerticalAlignment), typeof(ColumnDefinition), new PropertyMetadata(VerticalAlignment.Center));
        /// <summary>
        /// Cells are not editable unless this is set, but they are selectable by default.
        /// </summary>
        public static readonly DependencyProperty CellIsEditableProperty = DependencyProperty.Register("CellIsEditable", typeof(bool), typeof(ColumnDefinition), new PropertyMetadata(false));
        public static readonly DependencyProperty CellIsSelectableProperty = DependencyProperty.Register("CellIsSelectable", typeof(bool), typeof(ColumnDefinition), new PropertyMetadata(true));
        public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register("CellStyle", typeof(Style), typeof(ColumnDefinition));
        public static readonly DependencyProperty ColumnSortProperty = DependencyProperty.Register("ColumnSort", typeof(ColumnSort), typeof(ColumnDefinition), new PropertyMetadata(ColumnSort.None));
        /// <summary>
        /// GridLineBrush and HeaderBackground have no default and read null until set.
        /// GridLineWidth starts at 1.0, the same default as the collection's GridLineWidth.
        /// </summary>
        public static readonly DependencyProperty GridLineBrushProperty = DependencyProperty.Register("GridLineBrush", typeof(Brush), typeof(ColumnDefinition));
        public static readonly DependencyProperty GridLineWidthProperty = DependencyProperty.Register("GridLineWidth", typeof(double), typeof(ColumnDefinition), new PropertyMetadata(1.0));
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ColumnDefinition));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(ColumnDefinition));
        public static readonly DependencyProperty PresenterStyleProperty = DependencyProperty.Register("PresenterStyle", typeof(Style), typeof(ColumnDefinition));
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(ColumnDefinition));
        /// <summary>
        /// This is a dependency property of this class, not UIElement.Visibility, since a
        /// FrameworkContentElement has none. It defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(ColumnDefinition), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Defaults to Auto. A pixel value such as 120 gives IsAbsolute, and 2* gives IsStar with
        /// Value 2, which ColumnDefinitionCollection.SetColumnWidths weighs against the other star
        /// values.
        /// </summary>
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(GridLength.Auto));

        /// <summary>
        /// The width of the column in pixels, NaN until the widths are set. The column header
        /// presenter is bound to it both ways, so resizing the header changes it.
        /// </summary>
        public static readonly DependencyProperty PixelWidthProperty = DependencyProperty.Register("PixelWidth", typeof(double), typeof(ColumnDefinition), new PropertyMetadata(double.NaN, (s, e) =>
            {
                // The callback takes the old and new width from the change args, so the first
                // width given to a column reports NaN as its old value.
                var column = (ColumnDefinition)s;
                // A column that belongs to no collection, such as one just removed, changes width
                // without raising any event.
                if (column.ParentCollection != null)
                    column.ParentCollection.OnColumnWidthChanged(new ColumnWidthChangedEventArgs(column, (double)e.OldValue, (double)e.NewValue));
            }));

        #endregion

        #region Events

        /// <summary>
        /// Occurs when any dependency property of the definition changes.
        /// </summary>
        public event DependencyPropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the binding of the cells; when null, BindingMemberPath is bound against the row's data.
        /// </summary>
        public Binding Binding { get; set; }

        /// <summary>
        /// Gets or sets the path of the member of the row's data that the cells show.
        /// </summary>
        public string BindingMemberPath { get; set; }

        /// <summary>
        /// Gets the collection the definition belongs to.
        /// </summary>
        public ColumnDefinitionCollection ParentCollection { get; internal set; }

        /// <summary>
        /// Gets the position of the column in its collection, or -1 when it belongs to none.
        /// </summary>
        public int IndexInParent
        {
            // IndexOf is a linear search of the collection, so each read takes time in proportion
            // to the number of columns.
            get { return ParentCollection == null ? -1 : ParentCollection.IndexOf(this); }
        }

        /// <summary>
        /// These wrappers only call GetValue and SetValue. A style, binding or XAML setter goes to
        /// the dependency property directly and skips them, so any logic added here would not run
        /// in those cases.
        /// </summary>
        public BeginEditTriggerMode BeginEditTriggerMode
        {
            get { return (BeginEditTriggerMode)GetValue(BeginEditTriggerModeProperty); }
            set { SetValue(BeginEditTriggerModeProperty, value); }
        }

        public DataTemplate CellContentTemplate
        {
            get { return (DataTemplate)GetValue(CellContentTemplateProperty); }
            set { SetValue(CellContentTemplateProperty, value); }
        }

        public ControlTemplate CellEditTemplate
        {
            get { return (ControlTemplate)GetValue(CellEditTemplateProperty); }
            set { SetValue(CellEditTemplateProperty, value); }
        }

        public HorizontalAlignment CellHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(CellHorizontalAlignmentProperty); }
            set { SetValue(CellHorizontalAlignmentProperty, value); }
        }

        public HorizontalAlignment CellHorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(CellHorizontalContentAlignmentProperty); }
            set { SetValue(CellHorizontalContentAlignmentProperty, value); }
        }

        public VerticalAlignment CellVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(CellVerticalAlignmentProperty); }
            set { SetValue(CellVerticalAlignmentProperty, value); }
        }

        public VerticalAlignment CellVerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(CellVerticalContentAlignmentProperty); }
            set { SetValue(CellVerticalContentAlignmentProperty, value); }
        }

        public bool CellIsEditable
        {
            get { return (bool)GetValue(CellIsEditableProperty); }
            set { SetValue(CellIsEditableProperty, value); }
        }

        public bool CellIsSelectable
        {
            get { return (bool)GetValue(CellIsSelectableProperty); }
            set { SetValue(CellIsSelectableProperty, value); }
        }

        public Style CellStyle
        {
            get { return (Style)GetValue(CellStyleProperty); }
            set { SetValue(CellStyleProperty, value); }
        }

        public ColumnSort ColumnSort
        {
            get { return (ColumnSort)GetValue(ColumnSortProperty); }
            set { SetValue(ColumnSortProperty, value); }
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

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public Style PresenterStyle
        {
            get { return (Style)GetValue(PresenterStyleProperty); }
            set { SetValue(PresenterStyleProperty, value); }
        }

        /// <summary>
        /// StringFormat has no default and is null until set.
        /// </summary>
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public Visibility Visibility
        {
            get { return (Visibility)GetValue(VisibilityProperty); }
            set { SetValue(VisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width: pixels, Auto (the widest of header and cells) or a share of the
        /// room the other columns leave (star).
        /// </summary>
        public GridLength Width
        {
            // Setting Width leaves PixelWidth as it is until
            // ColumnDefinitionCollection.SetColumnWidths runs again. A Width change does not clear
            // that collection's AreWidthsSet flag, since only collection changes do.
            get { return (GridLength)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double PixelWidth
        {
            // Writing PixelWidth goes through the change callback above, which raises the
            // collection's ColumnWidthChanged when the value differs.
            get { return (double)GetValue(PixelWidthProperty); }
            set { SetValue(PixelWidthProperty, value); }
        }

        #endregion

        #region Overrides

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base call comes first so the element has handled the change before subscribers
            // see it.
            base.OnPropertyChanged(e);
            // Copying the delegate to a local keeps a handler that is removed between the null
            // check and the call from causing a null dereference.
            DependencyPropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        #endregion
    }
}
