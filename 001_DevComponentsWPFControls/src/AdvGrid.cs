namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represent a Grid Control.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class AdvGrid : AdvTabularControl
    {
        #region Static Methods
        /// <summary>
        /// Identifies the AutoGenerateColumns dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AutoGenerateColumnsProperty = System.Windows.DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(AdvGrid), new System.Windows.UIPropertyMetadata(true));
        /// <summary>
        /// Identifies the SelectionUnit dependency property.
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectionUnitProperty = System.Windows.DependencyProperty.Register("SelectionUnit", typeof(DevComponents.WPF.Controls.AdvGridSelectionUnit), typeof(AdvGrid));
        /// <summary>
        /// Registers the control so that its default template comes from the theme style keyed to
        /// AdvGrid rather than to the base tabular control.
        /// </summary>
        static AdvGrid()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvGrid), new System.Windows.FrameworkPropertyMetadata(typeof(AdvGrid)));
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets value that indicates whether columns are automatically created for each property that is available on the data object.
        /// </summary>
        public bool AutoGenerateColumns
        {
            get
            {
                return (bool)GetValue(AutoGenerateColumnsProperty);
            }
            set
            {
                SetValue(AutoGenerateColumnsProperty, value);
            }
        }
        /// <summary>
        /// Gets or sets the cell selection behavior.
        /// </summary>
        public AdvGridSelectionUnit SelectionUnit
        {
            get
            {
                return (AdvGridSelectionUnit)GetValue(SelectionUnitProperty);
            }
            set
            {
                SetValue(SelectionUnitProperty, value);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Guards column generation so it runs once per control, even if the template is applied
        /// again.
        /// </summary>
        private bool _IsTemplateApplied = false;
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // OnApplyTemplate can be called more than once; generating again here would replace
            // columns the first pass already built.
            if (_IsTemplateApplied)
                return;
            _IsTemplateApplied = true;
            // Columns are only generated when none were supplied, so explicitly set
            // ColumnDefinitions are never overwritten.
            if (this.ColumnDefinitions == null && this.ItemsSource != null && AutoGenerateColumns)
            {
                GenerateColumnsFromData();
            }
        }

        /// <summary>
        /// Determines if item is its own container
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true if item is its own container otherwise false</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is AdvGridRow;
        }
        /// <summary>
        /// Gets the container for the item
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new AdvGridRow();
        }

        /// <summary>
        /// Gets value indicating cells can be selected.
        /// </summary>
        protected internal override bool CellSelectInternal
        {
            get
            {
                // Cell selection is enabled for both Cell and CellOrRowHeader; every other unit
                // selects whole rows.
                return SelectionUnit == AdvGridSelectionUnit.Cell || SelectionUnit == AdvGridSelectionUnit.CellOrRowHeader;
            }
        }
        #endregion

        #region Internal Implementation
        /// <summary>
        /// Called when ItemsSource has been set or changed.
        /// </summary>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // Before the template is applied, generation is left to OnApplyTemplate, so an
            // ItemsSource set early is still handled exactly once.
            if (this.ColumnDefinitions == null && _IsTemplateApplied && AutoGenerateColumns)
            {
                GenerateColumnsFromData();
            }
        }

        /// <summary>
        /// Generates column definitions from the set ItemsSource.
        /// </summary>
        private void GenerateColumnsFromData()
        {
            // Only a DataView carries a table schema to read; any other ItemsSource leaves the
            // columns unset.
            if (this.ItemsSource != null && this.ItemsSource is System.Data.DataView)
            {
                GenerateColumnsFromData(this.ItemsSource as System.Data.DataView);
            }
        }

        private void GenerateColumnsFromData(System.Data.DataView dataView)
        {
            ColumnDefinitionCollection cc = new ColumnDefinitionCollection();
            if (dataView.Table != null)
            {
                // One column per table column, in table order, with the caption as header and the
                // column name as binding path. For example, a column named "Qty" with caption
                // "Quantity" shows "Quantity" and binds to "Qty".
                foreach (System.Data.DataColumn _Column in dataView.Table.Columns)
                {
                    ColumnDefinition c = new ColumnDefinition();
                    c.Header = _Column.Caption;
                    c.BindingMemberPath = _Column.ColumnName;
                    cc.Add(c);
                }
            }

            // A view with no table or no columns leaves ColumnDefinitions null, so a later
            // ItemsSource change can still generate columns.
            if (cc.Count > 0)
                ColumnDefinitions = cc;
        }
        #endregion

    }
}
