using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Columns presenter viewable in tabular control
    /// </summary>
    /// <remarks>
    /// # The ColumnPresenter is used by AdvTabularControl to display optional column headers and hold individual columns used to visually represent data.
    /// 
    /// # The ColumnPresenter itself is just a control to display column headers. Each column in the collection is dispplayed as ColumnPresenter item that represents the
    /// column presenter for the column.
    /// 
    /// ## Modifying Column Order
    /// The ColumnPresenter.ColumnDefinitions property holds the definition of all columns. The columns can have their properties individually set as this is the definition
    /// that the columns are created from. To reorder the columns change the order of your column items in this collection.
    /// 
    /// ## Column Sorting
    /// The AdvTabularControl allows you to sort the columns by clicking individual columns in the ColumnPresenter. The sorting behavior is loosely based on the WPF ListView
    /// control and the same columning model that applies to ListView control also applies to the tabular control.
    /// 
    /// ### Sorting Multiple Columns
    /// You can sort by mutiple columns by clicking each column holding down SHIFT key.
    /// 
    /// ### Modifying Individual Column Sorting
    /// Each column definition contains three set of sorting properties. First property controls the mouse button used for sorting, second controls the direction the sort
    /// occurs and third controls the property to sort by.
    /// 
    /// #### Changing Mouse Button
    /// 
    /// Use ColumnDefinition.SortMouseButton property to change the mouse button used for sorting on the column.
    /// 
    /// #### Changing Sort Direction
    /// 
    /// Use ColumnDefinition.SortDirection property to change the direction the column is sorted when the mouse button is used to click on the column.
    /// 
    /// #### Changing Bound Property
    /// 
    /// Use ColumnDefinition.SortMemberPath property to set a different property that is used to perform the sort. By default the item is cast to CollectionView object
    /// and the data provider is used to sort by. This property allows you to alternatively specify for example object based property, for example base.Text to instruct
    /// column presenter that the item being sorted by is instance of business object that has a Text property.
    /// 
    /// ## Modifying Individual Column Behavior
    /// 
    /// Each column automatically picks the property to bind to from the itemssource based on the column header and the related property on the itemssource. The column header
    /// is interpreted as user friendly description of the property.
    /// 
    /// For example consider the XML document in the following format:
    /// 
    /// ```xml
    ///   <f:info personId="123456789">
    ///        <f:PersonalInfo>
    ///            <f:FirstName>...</f:FirstName>
    ///            <f:LastName>...</f:LastName>
    ///        </f:PersonalInfo>
    ///    </f:info>
    /// ```
    /// When you create a new column and give it a header of "Personal Info" and set the ItemsSource to an XPath expression to select all nodes that represent the column data:
    /// ```xml
    /// <dc:AdvTabularControl x:Name="tabularControl">
    ///         <dc:AdvTabularControl.ColumnDefinitions>
    ///             <dc:ColumnDefinition ItemsSource="{Binding}" Header="Personal Info" />
    ///         </dc:AdvTabularControl.ColumnDefinitions>
    ///         <dc:AdvTabularControl.ItemsSource>
    ///             <Binding XPath="f:info" xmlns:f="foo://bar" />
    ///         </dc:AdvTabularControl.ItemsSource>
    ///     </dc:AdvTabularControl>
    /// ```
    /// The control will automatically pick a binding for FirstName and LastName items inside the PersonalInfo element.
    /// 
    /// The default content template for the item type is always used to display column data. If ItemTemplate is specified it can override some of the column properties.
    /// </remarks>
    [DesignTimeVisible(false)]
    public class ColumnsPresenter : ItemsControl
    {
        /// <summary>
        /// Default ColumnPresenter constructor
        /// </summary>
        public ColumnsPresenter()
        { }
        /// <summary>
        /// Makes the default theme style keyed by this type apply instead of the ItemsControl
        /// style.
        /// </summary>
        static ColumnsPresenter()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColumnsPresenter), new FrameworkPropertyMetadata(typeof(ColumnsPresenter)));
        }

        #region Internal Implementation
        /// <summary>
        /// Raised whenever HeaderHeight changes, including when collapsing forces it to zero.
        /// </summary>
        internal event EventHandler HeaderHeightChanged;
        /// <summary>
        /// Created lazily by SortDescriptions so presenters that never sort allocate no list.
        /// </summary>
        private List<SortDescription> _SortDescriptions;
        #endregion

        #region Public Properties
        public ColumnDefinitionCollection ColumnDefinitions { get; private set; }

        public IColumnsHost ColumnsHost { get; private set; }
        
        public ItemsControl ColumnsOwner
        {
            get { return ColumnsHost as ItemsControl; }
        }
        /// <summary>
        /// Yields only items whose containers have been generated, so items not yet realized are
        /// skipped rather than returned as null.
        /// </summary>
        public IEnumerable<ColumnPresenter> ColumnPresenters
        {
            get
            {
                foreach (object item in this.Items)
                {
                    ColumnPresenter column = ItemContainerGenerator.ContainerFromItem(item) as ColumnPresenter;
                    if (column != null)
                        yield return column;
                }
            }
        }
        internal List<SortDescription> SortDescriptions
        {
            get
            {
                if (_SortDescriptions == null)
                    _SortDescriptions = new List<SortDescription>();
                return _SortDescriptions;
            }
        }
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty AllowColumnReorderProperty = DependencyProperty.Register("AllowColumnReorder", typeof(bool), typeof(ColumnsPresenter), new UIPropertyMetadata(false));
        public bool AllowColumnReorder
        {
            get { return (bool)GetValue(AllowColumnReorderProperty); }
            set { SetValue(AllowColumnReorderProperty, value); }
        }

        public static readonly DependencyProperty GridLineBrushProperty = DependencyProperty.Register("GridLineBrush", typeof(Brush), typeof(ColumnsPresenter), new UIPropertyMetadata(Brushes.LightGray));
        public Brush GridLineBrush
        {
            get { return (Brush)GetValue(GridLineBrushProperty); }
            set { SetValue(GridLineBrushProperty, value); }
        }

        public static readonly DependencyProperty GridLineWidthProperty = DependencyProperty.Register("GridLineWidth", typeof(double), typeof(ColumnsPresenter), new PropertyMetadata(1.0));
        public double GridLineWidth
        {
            get { return (double)GetValue(GridLineWidthProperty); }
            set { SetValue(GridLineWidthProperty, value); }
        }

        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(ColumnsPresenter));
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets height of the column headers in the presenter.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty = DependencyProperty.Register("HeaderHeight", typeof(double), typeof(ColumnsPresenter),new PropertyMetadata((s,e)=>((ColumnsPresenter)s).OnHeaderHeightChanged()));
        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        public static readonly DependencyProperty ShowGridLinesProperty = DependencyProperty.Register("ShowGridLines", typeof(bool), typeof(ColumnsPresenter), new UIPropertyMetadata(true));
        public bool ShowGridLines
        {
            get { return (bool)GetValue(ShowGridLinesProperty); }
            set { SetValue(ShowGridLinesProperty, value); }
        }

        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register("ShowHeader", typeof(bool), typeof(ColumnsPresenter), new UIPropertyMetadata(true));
        public static bool GetShowHeader(DependencyObject obj)
        {
            return (bool)obj.GetValue(ColumnsPresenter.ShowHeaderProperty);
        }

        public static void SetShowHeader(DependencyObject obj, bool value)
        {
            obj.SetValue(ColumnsPresenter.ShowHeaderProperty, value);
        }

        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        #endregion

        #region Resource Keys
        public static readonly ComponentResourceKey HeaderBackgroundKey = new ComponentResourceKey(typeof(ColumnsPresenter), "HeaderBackgroundKey");
        public static readonly ComponentResourceKey GridLineBrushKey = new ComponentResourceKey(typeof(ColumnsPresenter), "GridLineBrushKey");
        public static readonly ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(ColumnsPresenter), "BorderBrushKey");
        public static readonly ComponentResourceKey ColumnSortGlyphBrushKey = new ComponentResourceKey(typeof(ColumnsPresenter), "ColumnSortGlyphBrushKey");
        public static readonly ComponentResourceKey PaddingKey = new ComponentResourceKey(typeof(ColumnsPresenter), "PaddingKey");
        public static readonly ComponentResourceKey ForegroundKey = new ComponentResourceKey(typeof(ColumnsPresenter), "ForegroundKey");
        public static readonly ComponentResourceKey ContextMenuItemStyleKey = new ComponentResourceKey(typeof(ColumnsPresenter), "ContextMenuItemStyleKey"); 
        #endregion

        #region Rendering
        /// <summary>
        /// When the base returns no clip, clips to the rendered size so header content cannot draw
        /// outside the presenter.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            Geometry geometry = base.GetLayoutClip(layoutSlotSize);
            if (geometry == null)
                geometry = new RectangleGeometry(new Rect(this.RenderSize));
            return geometry;
        } 
        #endregion

        #region Overrides
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The host is taken from the nearest ItemsControl ancestor; it is null when that
            // ancestor does not implement IColumnsHost.
            ColumnsHost = this.GetVisualParent<ItemsControl>() as IColumnsHost;

            // Containers generated before the template was applied are brought in line with the
            // current presenter values.
            SynchronizeProperties();
        } 
        /// <summary>
        /// ItemsSource doubles as the column definition collection; any other collection type
        /// throws on the cast below.
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            // Unhook the previous collection first so it no longer pushes changes into this
            // presenter.
            if(ColumnDefinitions!=null)
            {
                ColumnDefinitions.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(HandleColumnDefinitionsCollectionChanged);
                ColumnDefinitions.PropertyChanged -= new DependencyPropertyChangedEventHandler(HandleColumnDefinitionsPropertyChanged);
            }

            this.ColumnDefinitions = (ColumnDefinitionCollection)newValue;
            if (this.ColumnDefinitions != null)
            {
                ColumnDefinitions.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(HandleColumnDefinitionsCollectionChanged);
                ColumnDefinitions.PropertyChanged += new DependencyPropertyChangedEventHandler(HandleColumnDefinitionsPropertyChanged);
                // Values set explicitly on the collection are copied onto the presenter
                // immediately, not only on the next change.
                SetPropertiesFromDefinition();
            }
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ColumnPresenter();
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ColumnPresenter cp = (ColumnPresenter)element;
            // Each item is expected to be a ColumnDefinition; the presenter gets a back reference
            // so it can read shared settings.
            cp.ColumnDefinition = (ColumnDefinition)item;
            cp.ParentColumns = this;
            SynchronizeProperties(cp);            
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Collapsing forces the header height to zero so HeaderHeightChanged fires; showing
            // again clears the local value so the styled or default height returns.
            if (e.Property == UIElement.VisibilityProperty)
            {
                if (Visibility == Visibility.Collapsed)
                    this.HeaderHeight = 0;
                else
                    this.ClearValue(HeaderHeightProperty);
            }
            else if (e.Property == Control.BackgroundProperty || e.Property==Control.BorderBrushProperty || e.Property==ColumnsPresenter.ShowGridLinesProperty || e.Property==ColumnsPresenter.GridLineBrushProperty)
            {
                // Gridline visibility depends on these presenter values, so every generated column
                // is refreshed.
                SynchronizeProperties();
            }
            else if(e.Property==FrameworkElement.ContextMenuProperty)
            {
                // Only an empty context menu with no ItemsSource of its own is filled with the
                // column definitions; a menu with items or a source is left as is.
                ContextMenu cm = (ContextMenu)e.NewValue;
                if(cm!=null && cm.Items.Count==0)
                {
                    if (DependencyExtensions.IsUnsetValue(ItemsControl.ItemsSourceProperty, cm, true))
                        cm.ItemsSource = this.ColumnDefinitions;
                }
            }
        } 
        #endregion

        #region Event Handlers
        private void OnHeaderHeightChanged()
        {
            if (HeaderHeightChanged != null)
                HeaderHeightChanged(this, new EventArgs());
        }
        /// <summary>
        /// Copies collection values onto the presenter first, then pushes them to the columns, so
        /// columns see the new values.
        /// </summary>
        private void HandleColumnDefinitionsPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetPropertiesFromDefinition();
            SynchronizeProperties();
        }

        void HandleColumnDefinitionsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Deferred to ContextIdle so containers for added or moved definitions exist before
            // gridlines are updated.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach(ColumnPresenter p in ColumnPresenters)
                {
                    p.UpdateGridline();
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Each pairing copies a value only when the collection has it set; unset values leave the
        /// presenter's own value alone.
        /// </summary>
        private void SetPropertiesFromDefinition()
        {
            SetPropertyFromDefinition(ColumnDefinitionCollection.ColumnsPresenterStyleProperty, ColumnsPresenter.StyleProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.ColumnStyleProperty, ColumnsPresenter.ItemContainerStyleProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.GridLineBrushProperty, ColumnsPresenter.GridLineBrushProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.GridLineWidthProperty, ColumnsPresenter.GridLineWidthProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.ShowGridLinesProperty, ColumnsPresenter.ShowGridLinesProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.ShowHeaderProperty, ColumnsPresenter.ShowHeaderProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.HeaderBackgroundProperty, ColumnsPresenter.HeaderBackgroundProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.BorderBrushProperty, ColumnsPresenter.BorderBrushProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.BorderThicknessProperty, ColumnsPresenter.BorderThicknessProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.HorizontalAlignmentProperty, ColumnsPresenter.HorizontalAlignmentProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.PaddingProperty, ColumnsPresenter.PaddingProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.MarginProperty, ColumnsPresenter.MarginProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.HorizontalContentAlignmentProperty, ColumnsPresenter.HorizontalContentAlignmentProperty);
            SetPropertyFromDefinition(ColumnDefinitionCollection.AllowColumnReorderProperty, ColumnsPresenter.AllowColumnReorderProperty);
        }
        private void SynchronizeProperties()
        {
            if (ColumnDefinitions != null)
            {
                foreach (ColumnDefinition def in ColumnDefinitions)
                {
                    // Definitions with no generated container give null, which the per-column
                    // overload ignores.
                    SynchronizeProperties((ColumnPresenter)ItemContainerGenerator.ContainerFromItem(def));
                }
            }
        }
        private void SynchronizeProperties(ColumnPresenter column)
        {
            if (column == null)
                return;

            // Runs for every column even when the remaining values are set locally.
            column.InvalidateShowGridlines();
            // ShowHeader is copied once as a value, not bound, so later changes on the presenter
            // do not reach this column; the other values are bound one-way and follow the
            // presenter.
            if(DependencyExtensions.IsUnsetValue(ColumnsPresenter.ShowHeaderProperty, column, true))
            {
                ColumnsPresenter.SetShowHeader(column, ShowHeader);
            }
            if (DependencyExtensions.IsUnsetValue(ColumnsPresenter.PaddingProperty, column, true))
                BindingExtension.Bind(column, ColumnsPresenter.PaddingProperty, this, ColumnsPresenter.PaddingProperty, BindingMode.OneWay, null, null);
            if (DependencyExtensions.IsUnsetValue(ColumnsPresenter.BorderBrushProperty, column, true))
                BindingExtension.Bind(column, ColumnsPresenter.BorderBrushProperty, this, ColumnsPresenter.BorderBrushProperty, BindingMode.OneWay, null, null);
            if (DependencyExtensions.IsUnsetValue(ColumnsPresenter.HorizontalContentAlignmentProperty, column, true))
                BindingExtension.Bind(column, ColumnsPresenter.HorizontalContentAlignmentProperty, this, ColumnsPresenter.HorizontalContentAlignmentProperty, BindingMode.OneWay, null, null);
            
            // Column gridline values come from the presenter unless the column already has its own
            // value.
            if (DependencyExtensions.IsUnsetValue(ColumnPresenter.GridLineBrushProperty, column, true))
                BindingExtension.Bind(column, ColumnPresenter.GridLineBrushProperty, this, ColumnsPresenter.GridLineBrushProperty, BindingMode.OneWay, null, null);
            if (DependencyExtensions.IsUnsetValue(ColumnPresenter.GridLineWidthProperty, column, true))
                BindingExtension.Bind(column, ColumnPresenter.GridLineWidthProperty, this, ColumnsPresenter.GridLineWidthProperty, BindingMode.OneWay, null, null);
        }
        /// <summary>
        /// Reads from ColumnDefinitions, so this must only run while that collection is non-null.
        /// </summary>
        private void SetPropertyFromDefinition(DependencyProperty definitionProperty, DependencyProperty propertyToSet)
        {
            if (DependencyExtensions.IsUnsetValue(definitionProperty, ColumnDefinitions, true) == false)
                SetValue(propertyToSet, ColumnDefinitions.GetValue(definitionProperty));
        }
        #endregion
    }
}
