/*
 * Shows one PropertyGridProperty, taken from the DataContext, as a header/value row in a WPF grid,
 * and hosts its sub-properties as nested PropertyGridItem containers, which form a tree.
 * OnApplyTemplate finds the template parts, hooks the mouse, resize-thumb and editor-escape
 * handlers, and then calls SetupPropertyBindings. That method ties indentation, name column width,
 * IsSelected, styles and the editor to the parent grid and to the property's definition. Mouse,
 * focus and keyboard paths select a row through Select, which sets
 * ParentPropertyGrid.SelectedProperty; changes to IsSelected then drive HandleIsSelectedChanged,
 * focus, the Selected/Unselected routed events and the visual states. Keyboard navigation walks
 * the tree in display order with GetNext, GetPrevious and GetLast, all of which depend on the
 * ParentPropertyGrid and ParentPropertyGridItem links set when a container is prepared.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Threading;
using System.ComponentModel;
using System.Linq;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a PropertyGridItem (display property/value for a single property)
    /// </summary>
    [TemplatePart(Name = HeaderPresenterPartName, Type = typeof(ContentPresenter))]
    [TemplatePart(Name = "ValuePresenter", Type = typeof(ContentPresenter))]
    [TemplatePart(Name = ItemsHostPartName, Type = typeof(ItemsPresenter))]
    [TemplateVisualState(Name = "Unselected", GroupName = SelectionStatesGroup)]
    [TemplateVisualState(Name = "SelectedUnfocused", GroupName = SelectionStatesGroup)]
    [TemplateVisualState(Name = "Selected", GroupName = SelectionStatesGroup)]
    [TemplateVisualState(Name = "Focused", GroupName = FocusStatesGroup)]
    [TemplateVisualState(Name = "Unfocused", GroupName = FocusStatesGroup)]
    [TemplateVisualState(GroupName = "HasItemsStates", Name = "HasItems")]
    [TemplateVisualState(GroupName = "HasItemsStates", Name = "NoItems")]
    [DesignTimeVisible(false)]
    public class PropertyGridItem : HeaderedItemsControl
    {
        #region ResourceKeys

        /// <summary>
        /// Gets the resource key for PropertyGridItem Cell Padding.
        /// </summary>
        /// <remarks>The resource is of <see cref="Thickness"/> type</remarks>
        public static readonly ComponentResourceKey CellPaddingKey = new ComponentResourceKey(typeof(PropertyGridItem), "CellPaddingKey");
        
        /// <summary>
        /// Gets the resource key for PropertyGridItem SelectedHeaderBackground
        /// </summary>
        /// <remarks>The resource is of <see cref="Brush"/> type</remarks>
        public static readonly ComponentResourceKey SelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(PropertyGridItem), "SelectedHeaderBackgroundKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem SelectedHeaderForeground
        /// </summary>
        /// <remarks>The resource is of <see cref="Brush"/> type</remarks>
        public static readonly ComponentResourceKey SelectedHeaderForegroundKey = new ComponentResourceKey(typeof(PropertyGridItem), "SelectedHeaderForegroundKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem SubPropertyIndentation
        /// </summary>
        /// <remarks>The resource is of <see cref="double"/> type</remarks>
        public static readonly ComponentResourceKey SubPropertyIndentationKey = new ComponentResourceKey(typeof(PropertyGridItem), "SubPropertyIndentationKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem ToolTipStyle
        /// </summary>
        /// <remarks>The resource is of <see cref="ToolTip"/> type</remarks>
        public static readonly ComponentResourceKey ToolTipStyleKey = new ComponentResourceKey(typeof(PropertyGridItem), "ToolTipStyleKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem DefaultHeaderReadOnlyTemplate
        /// </summary>
        /// <remarks>The resource is of <see cref="DataTemplate"/> type</remarks>
        public static readonly ComponentResourceKey DefaultHeaderReadOnlyTemplateKey = new ComponentResourceKey(typeof(PropertyGridItem), "DefaultHeaderReadOnlyTemplateKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem DefaultValueReadOnlyTemplate
        /// </summary>
        /// <remarks>The resource is of <see cref="DataTemplate"/> type</remarks>
        public static readonly ComponentResourceKey DefaultValueReadOnlyTemplateKey = new ComponentResourceKey(typeof(PropertyGridItem), "DefaultValueReadOnlyTemplateKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem InactiveSelectionBoxBorderBrushKey
        /// </summary>
        /// <remarks>The resource is of <see cref="Brush"/> type</remarks>
        public static readonly ComponentResourceKey InactiveSelectionBoxBorderBrushKey = new ComponentResourceKey(typeof(PropertyGridItem), "InactiveSelectionBoxBorderBrushKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem InactiveSelectedHeaderBackgroundKey
        /// </summary>
        /// <remarks>The resource is of <see cref="Brush"/> type</remarks>
        public static readonly ComponentResourceKey InactiveSelectedHeaderBackgroundKey = new ComponentResourceKey(typeof(PropertyGridItem), "InactiveSelectedHeaderBackgroundKey");

        /// <summary>
        /// Gets the resource key for PropertyGridItem Advanced Properties Button Style
        /// </summary>
        /// <remarks>The resource is of <see cref="Style"/> type</remarks>
        public static readonly ComponentResourceKey AdvancedPropertiesButtonStyleKey = new ComponentResourceKey(typeof(PropertyGridItem), "AdvancedPropertiesButtonStyleKey");

        #endregion

        #region Private variables

        #region Template Parts
        /// <summary>
        /// Template part names and the parts found under them. Each part field stays null until
        /// OnApplyTemplate runs, and stays null if the template does not contain that part.
        /// </summary>
        private const string ItemsHostPartName = "ItemsHost";
        private ItemsPresenter _ItemsHost = null;
        private const string EditorPartName = "Editor";
        private PropertyGridEditor _Editor = null;
        private const string HeaderPresenterPartName = "HeaderPresenter";
        private FrameworkElement _HeaderPresenter = null;
        /// <summary>
        /// Visual state group names, shared with the TemplateVisualState attributes on the class.
        /// The state names themselves are passed as string literals in GoToSelectedState,
        /// GoToHasItemsState, OnGotFocus and OnLostFocus.
        /// </summary>
        private const string SelectionStatesGroup = "SelectionStates";
        private const string FocusStatesGroup = "FocusStates";
        private const string AdvancedPropertiesButtonPartName = "AdvancedPropertiesButton";
        private Button _AdvancedPropertiesButton = null;
        #endregion

        /// <summary>
        /// These are bubbling routed events raised by OnSelected and OnUnselected with this item as
        /// source, so an ancestor can handle selection changes of any nested row in one place.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = 
            EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridItem));
        public static readonly RoutedEvent UnselectedEvent = 
            EventManager.RegisterRoutedEvent("Unselected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridItem));
        /// <summary>
        /// Identifies the <see cref="AdvancedPropertiesButtonClick"/> routed event.
        /// </summary>
        public static readonly RoutedEvent AdvancedPropertiesButtonClickEvent =
            EventManager.RegisterRoutedEvent("AdvancedPropertiesButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridItem));

        /// <summary>
        /// Set at the start of OnApplyTemplate. GoToSelectedState and GoToHasItemsState return
        /// early while it is false, because before that there are no template states to switch to.
        /// </summary>
        private bool _IsTemplateApplied = false;

        /// <summary>
        /// Occurs when the <see cref="PropertyGridItem"/> is selected
        /// </summary>
        public event RoutedEventHandler Selected
        {
            add { AddHandler(SelectedEvent, value); }
            remove { RemoveHandler(SelectedEvent, value); }
        }
        /// <summary>
        /// Occurs when the <see cref="PropertyGridItem"/> is unselected
        /// </summary>
        public event RoutedEventHandler Unselected
        {
            add { AddHandler(UnselectedEvent, value); }
            remove { RemoveHandler(UnselectedEvent, value); }
        }
        /// <summary>
        /// Occurs when the <see cref="PropertyGridItem"/> Advanced Properties Button is clicked.
        /// </summary>
        public event RoutedEventHandler AdvancedPropertiesButtonClick
        {
            add { AddHandler(AdvancedPropertiesButtonClickEvent, value); }
            remove { RemoveHandler(AdvancedPropertiesButtonClickEvent, value); }
        }

        #region Adorner relation provideres (special case for expanded items)
        /// <summary>
        /// Gets the parent <see cref="PropertyGrid"/>
        /// </summary>
        public PropertyGrid ParentPropertyGrid { get; internal set; }
        /// <summary>
        /// Gets the parent <see cref="PropertyGridItem"/>
        /// </summary>
        public PropertyGridItem ParentPropertyGridItem { get; private set; }
        #endregion

        /// <summary>
        /// Gets the related <see cref="PropertyGrid"/> property that this item represents.
        /// </summary>
        public PropertyGridProperty Property
        {
            // Null when the DataContext is not a PropertyGridProperty. CoerceNameColumnWidth and
            // SetupPropertyBindings check for null, while the navigation methods and Select use it
            // directly.
            get { return DataContext as PropertyGridProperty; }
        }
      
        /// <summary>
        /// Gets the Editor part of the control.
        /// </summary>
        public PropertyGridEditor Editor
        {
            get { return _Editor; }
        }

        private ContentControl _InRowEditControlHost;
        internal ContentControl InRowEditControlHost
        {
            get
            {
                // The host is looked up lazily and cached once found. An access before the
                // template is applied returns null and is retried on the next access.
                if (_InRowEditControlHost == null)
                {
                    _InRowEditControlHost = GetTemplateChild("InRowEditorContentHost") as ContentControl;
                }
                return _InRowEditControlHost;
            }
           
        }

        #endregion
        static PropertyGridItem()
        {
            // Makes the item use the default style, and through it the template, keyed by this
            // type in the theme resources.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridItem), new FrameworkPropertyMetadata(typeof(PropertyGridItem)));
        }

        public override void OnApplyTemplate()
        {
            // Set before base.OnApplyTemplate so the two state calls just below are not skipped by
            // their guards.
            _IsTemplateApplied = true;

            base.OnApplyTemplate();
            GoToHasItemsState();
            GoToSelectedState();
            // The ItemsHost part lets HandleMouseDown tell clicks on child rows apart from clicks
            // on this row.
            _ItemsHost = GetTemplateChild(ItemsHostPartName) as ItemsPresenter;

            _Editor = GetTemplateChild(EditorPartName) as PropertyGridEditor;

            // The header part is required by OnMouseDoubleClick, which reads its IsMouseOver
            // without a null check.
            _HeaderPresenter = GetTemplateChild(HeaderPresenterPartName) as FrameworkElement;

            _AdvancedPropertiesButton = GetTemplateChild(AdvancedPropertiesButtonPartName) as Button;
            if (_AdvancedPropertiesButton != null)
            {
                // The click is forwarded to OnAdvancedPropertiesButtonClicked, which runs the
                // command and then raises the routed event.
                _AdvancedPropertiesButton.Click += (b, e) => OnAdvancedPropertiesButtonClicked();
            }

            var resizeThumb = GetTemplateChild("ResizeThumb") as Thumb;
            if (resizeThumb != null)
            {
                // Dragging the thumb moves the grid line that every row's name column width is
                // bound to; see HandleResizeThumbDragDelta.
                resizeThumb.DragDelta += HandleResizeThumbDragDelta;
            }

            // Registered with handledEventsToo set to true, so clicks that an inner control has
            // already handled still reach HandleMouseDown and select the row.
            AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(HandleMouseDown), true);
            // Lets the row take keyboard focus back after its editor reports an escaped edit.
            AddHandler(PropertyGridEditor.EditEscapedEvent, new RoutedEventHandler(HandleEditorEditExcaped));

            // Binds to the grid's ShowAdvancedPropertiesButton only when this item has no value of
            // its own, so an explicitly set value is kept.
            if (ShowAdvancedPropertiesButtonProperty.IsUnsetValue(this))
            {
                this.Bind(ShowAdvancedPropertiesButtonProperty, ParentPropertyGrid, PropertyGrid.ShowAdvancedPropertiesButtonProperty);
            }

            // Runs last, after _Editor has been found, because SetupPropertyBindings prepares that
            // editor through the property's EditorDescriptor.
            SetupPropertyBindings();
        }

        #region Dependency properties

        /// <summary>
        /// Identifies the <see cref="AdvancedPropertiesButtonCommand"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdvancedPropertiesButtonCommandProperty =
            DependencyProperty.Register("AdvancedPropertiesButtonCommand", typeof(ICommand), typeof(PropertyGridItem), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the command that is executed when the Advanced Properties button is clicked.
        /// </summary>
        public ICommand AdvancedPropertiesButtonCommand
        {
            get { return (ICommand)GetValue(AdvancedPropertiesButtonCommandProperty); }
            set { SetValue(AdvancedPropertiesButtonCommandProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="AdvancedPropertiesButtonStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AdvancedPropertiesButtonStyleProperty =
            DependencyProperty.Register("AdvancedPropertiesButtonStyle", typeof(Style), typeof(PropertyGridItem), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the AdvancedPropertiesButton style of the <see cref="PropertyGridItem"/>.
        /// </summary>
        /// <remarks>This property can be set with the <see cref="AdvancedPropertiesButtonStyleKey"/> resource key</remarks>
        public Style AdvancedPropertiesButtonStyle
        {
            get { return (Style)GetValue(AdvancedPropertiesButtonStyleProperty); }
            set { SetValue(AdvancedPropertiesButtonStyleProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so its default is a zero Thickness until something sets it.
        /// </summary>
        public static readonly DependencyProperty CellPaddingProperty =
            DependencyProperty.Register("CellPadding", typeof(Thickness), typeof(PropertyGridItem));
        /// <summary>
        /// Gets/Sets a value indicating the Cell Padding of Merged Cells
        /// </summary>
        public Thickness CellPadding
        {
            get { return (Thickness)GetValue(CellPaddingProperty); }
            set { SetValue(CellPaddingProperty, value); }
        }

        /// <summary>
        /// Filled from the PropertyDefinition's EditorStyle when that is set. Otherwise
        /// SetupPropertyBindings fills it from the EditorDescriptor.
        /// </summary>
        public static readonly DependencyProperty EditorStyleProperty =
            DependencyProperty.Register("EditorStyle", typeof(Style), typeof(PropertyGridItem), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the editor style.
        /// </summary>
        /// <remarks>This property is bound to PropertyDefinition's EditorStyle</remarks>
        public Style EditorStyle
        {
            get { return (Style)GetValue(EditorStyleProperty); }
            set { SetValue(EditorStyleProperty, value); }
        }

        public static readonly DependencyProperty HeaderReadOnlyTemplateProperty =
            DependencyProperty.Register("HeaderReadOnlyTemplate", typeof(DataTemplate), typeof(PropertyGridItem), new PropertyMetadata(null));
        /// <summary>
        /// Gets/Sets the HeaderReadOnlyTemplate of this item.
        /// </summary>
        public DataTemplate HeaderReadOnlyTemplate
        {
            get { return (DataTemplate)GetValue(HeaderReadOnlyTemplateProperty); }
            set { SetValue(HeaderReadOnlyTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsExpanded"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded",
            typeof(bool), typeof(PropertyGridItem), new PropertyMetadata(false));
        /// <summary>
        /// Gets or sets a value indicating whether the PropertyGridItem is expanded.
        /// </summary>
        public bool IsExpanded
        {
            // Toggled by a double-click on the header and by Enter in OnKeyDown. GetNext and
            // GetLast only descend into child rows while it is true.
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsSelectable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable",
            typeof(bool), typeof(PropertyGridItem), new PropertyMetadata(true));
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="PropertyGridItem"/> is selectable.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// The coerce callback forces the value to false whenever IsSelectable is false, so a
        /// non-selectable item never reports being selected. The change callback passes the coerced
        /// new value to HandleIsSelectedChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PropertyGridItem),
                new UIPropertyMetadata(false,
                (s, e) => ((PropertyGridItem)s).HandleIsSelectedChanged((bool)e.NewValue),
                (s, v) =>
                    {
                        PropertyGridItem p = (PropertyGridItem)s;
                        if (p.IsSelectable)
                            return v;
                        return false;
                    }
                ));
        /// <summary>
        /// Gets/Sets a value indicating if the PropertyGridItem is selected
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            // SetCurrentValue changes the value while leaving in place the binding that
            // SetupPropertyBindings made on this property.
            set { this.SetCurrentValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowAdvancedPropertiesButton"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowAdvancedPropertiesButtonProperty =
            DependencyProperty.Register("ShowAdvancedPropertiesButton", typeof(bool), typeof(PropertyGridItem), new PropertyMetadata(false));
        /// <summary>
        /// Gets or sets a value indicating whether the Advanced Properties button is visible.
        /// </summary>
        /// <remarks>This property is bound to the <see cref="PropertyGrid.ShowAdvancedPropertiesButton"/>.</remarks>
        public bool ShowAdvancedPropertiesButton
        {
            get { return (bool)GetValue(ShowAdvancedPropertiesButtonProperty); }
            set { SetValue(ShowAdvancedPropertiesButtonProperty, value); }
        }
        /// <summary>
        /// Gets or sets the indent of this item in pixels.
        /// </summary>
        private static readonly DependencyProperty IndentProperty = DependencyProperty.Register("Indent",
            typeof(double), typeof(PropertyGridItem), new UIPropertyMetadata(0d, null,
                (s, v) =>
                    {
                        // Adds the parent item's Indent to the base value, so indentation
                        // accumulates down the tree. With a SubPropertyIndentation of 16, a
                        // top-level item stays at 0, its sub-property gets 0 + 16 = 16, and a
                        // sub-property of that gets 16 + 16 = 32.
                        PropertyGridItem item = (PropertyGridItem)s;
                        if (item.ParentPropertyGridItem != null)
                            return item.ParentPropertyGridItem.Indent + (double)v;
                        return v;
                    }));
        /// <summary>
        /// Gets or sets a value indicating the indentation of this item.
        /// </summary>
        private double Indent
        {
            get { return (double)GetValue(IndentProperty); }
            set { SetValue(IndentProperty, value); }
        }

        /// <summary>
        /// Identifies the proprietary name column width property.
        /// </summary>
        private static readonly DependencyProperty NameColumnWidthProperty =
            DependencyProperty.Register("NameColumnWidth", typeof(double),
            typeof(PropertyGridItem), new FrameworkPropertyMetadata(null, CoerceNameColumnWidth));
        /// <summary>
        /// Coerces the column width
        /// </summary>
        /// <param name="sender">The <see cref="PropertyGridItem"/>.</param>
        /// <param name="baseValue">The base value.</param>
        /// <returns>The coerced value.</returns>
        private static object CoerceNameColumnWidth(object sender, object baseValue)
        {
            PropertyGridItem pgItem = (PropertyGridItem)sender;
            // if this item is not representing a property, return the desired width.
            if (pgItem.Property == null)
                return baseValue;

            // The base value is the shared grid line position. Subtracting this row's indent keeps
            // the value column at the same x position however deep the row sits. With
            // GridLinePosition 150 and Indent 32 the width is 118.
            double width = (double)baseValue - pgItem.Indent;

            // A very deep row could produce a negative width. For example, Indent 200 against 150
            // gives -50, which is clamped to 0.
            return Math.Max(0, width);
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Marking the preview event handled before the item is loaded stops keyboard focus from
        /// moving onto it or its children during setup.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Prevent focus to be applied on objects during initialize phase.
            if (!IsLoaded)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Sub-properties that are already PropertyGridItems are used as their own containers, and
        /// any other item gets a new PropertyGridItem, so every level of the tree is made of this
        /// class.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is PropertyGridItem);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PropertyGridItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // Passing the grid and this item down lets the child's SetupPropertyBindings run (it
            // returns early without ParentPropertyGrid), lets its Indent coercion add this item's
            // indent, and lets GetNext and GetPrevious climb back up.
            PropertyGridItem pgItem = (PropertyGridItem)element;
            pgItem.ParentPropertyGrid = ParentPropertyGrid;
            pgItem.ParentPropertyGridItem = this;
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Keeps the HasItems/NoItems visual state in step as sub-properties are added or
            // removed.
            GoToHasItemsState();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            // Focus inside the in-row editor host does not select the row, which matches
            // HandleMouseDown. This line expects the template to contain InRowEditorContentHost,
            // because the host is dereferenced here.
            if (InRowEditControlHost.IsKeyboardFocusWithin)
                return;
            // Otherwise, focus entering the row or any of its children selects the row, unless it
            // is already selected or is not selectable.
            if (IsKeyboardFocusWithin && !IsSelected && IsSelectable)
                Select();
        }

        private void HandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // MouseDown bubbles, so a click on a child row also arrives here. Without this check
            // the parent would select itself right after the child did.
            if (_ItemsHost != null && _ItemsHost.IsMouseOver)
                return;

            // Don't set the focus do not allow the IsSelected to be true when event
            // originating from InRowEditorControl is bubbled up.
            FrameworkElement source = e.OriginalSource as FrameworkElement;
            // IsDescendantOf follows the visual tree, so any control at any depth inside the
            // in-row host counts.
            if (source != null && InRowEditControlHost != null && source.IsDescendantOf(InRowEditControlHost))
                return;

            if (!IsSelected)
                Select();
            // When focus is not already inside the row, the element that FocusManager reports as
            // focused for this item is refocused if there is one. Otherwise the row itself takes
            // focus.
            if (!IsKeyboardFocusWithin)
            {
                IInputElement currentFocusedElement = FocusManager.GetFocusedElement(this);
                if (currentFocusedElement != null)
                    currentFocusedElement.Focus();
                else
                    Focus();
            }
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // A double-click toggles expansion only for rows with sub-properties, and only over
            // the header part, so double-clicks in the value area leave expansion alone.
            if (!HasItems)
                return;
            if (_HeaderPresenter.IsMouseOver)
            {
                IsExpanded = !IsExpanded;
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // GotFocus bubbles, so focus moving to any element inside the row, such as the editor,
            // also selects the row before the Focused state is shown.
            base.OnGotFocus(e);
            if (!IsSelected)
                Select();

            VisualStateManager.GoToState(this, "Focused", true);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            VisualStateManager.GoToState(this, "Unfocused", true);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typing is only redirected when focus is on the row itself, its header or the
            // advanced-properties button. Text already going to the editor or to another control
            // passes through untouched.
            if (Keyboard.FocusedElement != this &&
                 (_HeaderPresenter == null || !_HeaderPresenter.IsKeyboardFocusWithin) &&
                 (_AdvancedPropertiesButton == null || !_AdvancedPropertiesButton.IsKeyboardFocusWithin))
            {
                return;
            }
            // Any non-blank character moves focus into the editor with its text selected.
            // Whitespace alone does not start editing.
            if (!string.IsNullOrWhiteSpace(e.Text))
            {
                FocusEditor(TextBoxFocusAction.SelectAll);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Same guard as in OnPreviewTextInput: navigation keys only act when focus is on the
            // row, its header or the advanced-properties button.
            if (Keyboard.FocusedElement != this &&
                (_HeaderPresenter == null || !_HeaderPresenter.IsKeyboardFocusWithin) &&
                (_AdvancedPropertiesButton == null || !_AdvancedPropertiesButton.IsKeyboardFocusWithin))
            {
                return;
            }
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // Enter toggles expansion of a row that has sub-properties unless the
                        // editor has focus, in which case the key is left to the editor.
                        if (HasItems && (_Editor == null || !_Editor.IsKeyboardFocusWithin))
                        {
                            IsExpanded = !IsExpanded;
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.F2:
                    {
                        FocusEditor(TextBoxFocusAction.SelectAll);
                        e.Handled = true;
                        break;
                    }
                case Key.Right:
                    {
                        // Right arrow moves focus to whatever element lies to the right of the
                        // current focus, usually the value editor.
                        FocusRight(TextBoxFocusAction.SelectAll);
                        e.Handled = true;
                        break;
                    }
                case Key.Down:
                    {
                        FocusNext();
                        e.Handled = true;
                        break;
                    }
                case Key.Up:
                    {
                        // Up moves to the previous row and focuses the row itself. Left also moves
                        // to the previous row, but focuses that row's editor through Focus(true).
                        FocusPrevious(false);
                        e.Handled = true;
                        break;
                    }
                case Key.Left:
                    {
                        FocusPrevious(true);
                        e.Handled = true;
                        break;
                    }
                case Key.Tab:
                    {
                        // Tab is not marked handled here. Shift+Tab goes to the previous row's
                        // editor, and plain Tab goes to the element to the right of the current
                        // focus.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            FocusPrevious(true);
                        }
                        else
                        {
                            FocusRight(TextBoxFocusAction.SelectAll);
                        }
                        break;
                    }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Finds and recursively searches the PropertyGridItem container hierarchy that contains the property requested.
        /// </summary>
        /// <param name="property">The property to look for.</param>
        /// <returns>matching property container or null.</returns>
        public PropertyGridItem FindContainer(PropertyGridProperty property)
        {
            // Direct children are checked first through this item's generator. Only when that
            // fails does the search recurse depth-first into each realized child container, so the
            // first match in tree order is returned. Indices whose container has not been
            // generated give null and are skipped, and the result is null when nothing matches.
            PropertyGridItem item = ItemContainerGenerator.ContainerFromItem(property) as PropertyGridItem;
            if (item == null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    PropertyGridItem subItemContainer = ItemContainerGenerator.ContainerFromIndex(i) as PropertyGridItem;
                    if (subItemContainer != null)
                    {
                        item = subItemContainer.FindContainer(property);
                        if (item != null)
                            break;
                    }
                }
            }

            return item;
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Called when the item is selected.
        /// </summary>
        protected virtual void OnSelected()
        {
            // Raised after HandleIsSelectedChanged has done any focusing, but before the visual
            // state changes.
            RoutedEventArgs e = new RoutedEventArgs(SelectedEvent, this);
            RaiseEvent(e);
        }
        /// <summary>
        /// Called when the item is deselected
        /// </summary>
        protected virtual void OnUnselected()
        {
            RoutedEventArgs e = new RoutedEventArgs(UnselectedEvent, this);
            RaiseEvent(e);
        }

        /// <summary>
        /// Raises the <see cref="AdvancedPropertiesButtonClick"/> routed event and execute the <see cref="AdvancedPropertiesButtonCommand"/> command.
        /// </summary>
        protected virtual void OnAdvancedPropertiesButtonClicked()
        {
            // The command receives the represented property as its parameter and runs only when
            // CanExecute allows it. The routed event is raised in either case, after the command.
            if (AdvancedPropertiesButtonCommand != null && AdvancedPropertiesButtonCommand.CanExecute(this.Property))
            {
                AdvancedPropertiesButtonCommand.Execute(this.Property);
            }
            RoutedEventArgs e = new RoutedEventArgs(AdvancedPropertiesButtonClickEvent, this);
            RaiseEvent(e);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Helper for the navigation methods: false focuses the row itself, and true moves focus
        /// into its editor.
        /// </summary>
        private void Focus(bool focusEditor)
        {
            if (!focusEditor)
            {
                Focus();
            }
            else
            {
                FocusEditor(TextBoxFocusAction.SelectAll);
            }
        }
        private void FocusNext()
        {
            PropertyGridItem pgItem = GetNext();
            if (pgItem != null)
            {
                // Categories are compared on RootProperty, so a sub-property counts as belonging
                // to its top-level property's category. When the next row lies in another
                // category, FocusOn is called on the GroupItem that contains that row, and this
                // row is deselected explicitly.
                if (ParentPropertyGrid.ShowCategories && pgItem.Property.RootProperty.Category != this.Property.RootProperty.Category)
                {
                    GroupItem gi = pgItem.GetVisualParent<GroupItem>();
                    gi.FocusOn();
                    this.IsSelected = false;
                }
                else
                {
                    pgItem.Focus();
                }
            }
            else
            {
                // At the end of the list, focus wraps only when the grid's directional navigation
                // mode is Cycle. The first focusable, visible top-level container is chosen, and
                // when categories are shown its GroupItem gets focus instead.
                if (System.Windows.Input.KeyboardNavigation.GetDirectionalNavigation(ParentPropertyGrid) == KeyboardNavigationMode.Cycle)
                {
                    UIElement preFocusItem = null;
                    PropertyGridItemsControl itemControl = this.ParentPropertyGrid.PropertyItemsControl;
                    for (int i = 0; i < itemControl.Items.Count; i++)
                    {
                        preFocusItem = itemControl.ItemContainerGenerator.ContainerFromIndex(i) as UIElement;
                        if (preFocusItem.Focusable && preFocusItem.Visibility == Visibility.Visible)
                            break;
                    }

                    if (preFocusItem != null)
                    {
                        if (ParentPropertyGrid.ShowCategories)
                        {
                            GroupItem gi = preFocusItem.GetVisualParent<GroupItem>();
                            gi.FocusOn();
                            this.IsSelected = false;
                        }
                        else
                        {
                            preFocusItem.Focus();
                        }
                    }
                }
            }
        }
        private PropertyGridItem GetNext()
        {
            // Finds the successor in a depth-first, pre-order walk. An expanded row's first
            // visible, focusable child comes first.
            if (this.HasItems && this.IsExpanded)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    PropertyGridItem pgItem = (PropertyGridItem)ItemContainerGenerator.ContainerFromIndex(i);
                    if (pgItem.Focusable && pgItem.Visibility == Visibility.Visible)
                        return pgItem;
                }
            }

            // Otherwise later siblings of the current property are scanned in its parent. When
            // none qualifies, the search climbs one level and repeats with the parent row as the
            // current property. Example: for A (expanded, with children A1 and A2) followed by B,
            // GetNext from A2 finds nothing after index 1 in A, then climbs to the top-level list
            // with property A and returns B.
            ItemsControl parent = this.ParentPropertyGridItem;
            if (parent == null)
                parent = ParentPropertyGrid.PropertyItemsControl;
            PropertyGridProperty property = Property;

            while (parent != null)
            {
                for (int i = parent.Items.IndexOf(property) + 1; i < parent.Items.Count; i++)
                {
                    PropertyGridItem pgItem = (PropertyGridItem)parent.ItemContainerGenerator.ContainerFromIndex(i);
                    if (pgItem.Focusable && pgItem.Visibility == Visibility.Visible)
                        return pgItem;
                }

                // The top-level items control is not a PropertyGridItem, so reaching it ends the
                // climb, and null means this was the last row.
                PropertyGridItem item = parent as PropertyGridItem;
                if (item != null)
                {
                    parent = item.ParentPropertyGridItem;
                    if (parent == null)
                        parent = item.ParentPropertyGrid.PropertyItemsControl;
                    property = item.Property;
                }
                else
                {
                    parent = null;
                }
            }

            return null;
        }
        private PropertyGridItem GetPrevious()
        {
            ItemsControl parent = this.ParentPropertyGridItem;
            if (parent == null)
                parent = ParentPropertyGrid.PropertyItemsControl;

            // Position of this property in its own list. At index 0, a sub-property's predecessor
            // is its parent row, and a top-level property has no predecessor.
            int i = parent.Items.IndexOf(Property);
            if (i == 0)
            {
                if (this.Property.IsSubProperty)
                    return this.ParentPropertyGridItem;
                return null;
            }

            // Otherwise the nearest earlier visible, focusable sibling is taken and then descended
            // with GetLast, so an expanded sibling gives its deepest last row. Example: with A
            // (expanded, A1, A2) followed by B, GetPrevious from B returns A2.
            for (int j = i - 1; j >= 0; j--)
            {
                PropertyGridItem pgItem = (PropertyGridItem)parent.ItemContainerGenerator.ContainerFromIndex(j);
                if (pgItem.Focusable && pgItem.Visibility == Visibility.Visible)
                    return pgItem.GetLast();
            }

            return null;
        }
        private PropertyGridItem GetLast()
        {
            // A collapsed or childless row is its own last row.
            if (!HasItems || !IsExpanded)
                return this;

            // Recurses into the last visible, focusable child. If no child qualifies, the row
            // itself is returned.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                PropertyGridItem pgItem = (PropertyGridItem)ItemContainerGenerator.ContainerFromIndex(i);
                if (pgItem.Focusable && pgItem.Visibility == Visibility.Visible)
                    return pgItem.GetLast();
            }

            return this;
        }
        private void FocusPrevious(bool focusEditor)
        {
            PropertyGridItem pgItem = GetPrevious();
            if (pgItem != null)
            {
                // Crossing into another category focuses this row's own GroupItem rather than the
                // target row's, so moving up across a boundary stops at the current category's
                // header first.
                if (ParentPropertyGrid.ShowCategories && pgItem.Property.RootProperty.Category != this.Property.RootProperty.Category)
                {
                    GroupItem gi = this.GetVisualParent<GroupItem>(); ;
                    gi.FocusOn();
                    this.IsSelected = false;
                }
                else
                {
                    pgItem.Focus(focusEditor);
                }
            }
            else
            {
                // With no previous row and categories shown, the current category's GroupItem
                // takes focus. Without categories, focus wraps to the last row only in Cycle mode.
                if (ParentPropertyGrid.ShowCategories)
                {
                    GroupItem gi = this.GetVisualParent<GroupItem>(); ;
                    gi.FocusOn();
                    this.IsSelected = false;
                }
                else
                {
                    if (System.Windows.Input.KeyboardNavigation.GetDirectionalNavigation(ParentPropertyGrid) == KeyboardNavigationMode.Cycle)
                    {
                        PropertyGridItemsControl itemControl = this.ParentPropertyGrid.PropertyItemsControl;
                        // Scans top-level containers from the end and descends with GetLast, so
                        // the very last visible row receives focus.
                        for (int i = itemControl.Items.Count - 1; i >= 0; i--)
                        {
                            PropertyGridItem item = (PropertyGridItem)itemControl.ItemContainerGenerator.ContainerFromIndex(i);
                            if (item.Visibility == Visibility.Visible && item.Focusable)
                            {
                                item = item.GetLast();
                                item.Focus(focusEditor);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void FocusRight(TextBoxFocusAction actionIfTextBox)
        {
            // Starts from whatever currently has keyboard focus, which must be a UIElement.
            // PredictFocus reports the element to its right without moving focus yet.
            UIElement element = Keyboard.FocusedElement as UIElement;
            UIElement uel = element.PredictFocus(FocusNavigationDirection.Right) as UIElement;
            if (uel != null)
            {
                // A TextBox target has its text selected, or cleared for DeleteAll, before it
                // receives focus. Other targets are just focused.
                if (actionIfTextBox != TextBoxFocusAction.None)
                {
                    TextBox tb = uel as TextBox;
                    if (tb != null)
                    {
                        tb.SelectAll();
                        if (actionIfTextBox == TextBoxFocusAction.DeleteAll)
                            tb.Text = null;
                    }
                }
                uel.Focus();
            }
        }
        private void FocusEditor(TextBoxFocusAction actionIfTextBox)
        {
            // Does nothing without an Editor part or when focus is already inside it, so repeated
            // F2 presses or typing do not re-select the text.
            if (_Editor == null)
                return;
            if (_Editor.IsKeyboardFocusWithin)
                return;
            // The target is the element that PredictFocus finds to the right of the editor part
            // itself, handled the same way as in FocusRight.
            UIElement uel = _Editor.PredictFocus(FocusNavigationDirection.Right) as UIElement;
            if (uel != null)
            {
                if (actionIfTextBox != TextBoxFocusAction.None)
                {

                    TextBox tb = uel as TextBox;
                    if (tb != null)
                    {
                        tb.SelectAll();
                        if (actionIfTextBox == TextBoxFocusAction.DeleteAll)
                            tb.Text = null;
                    }
                }
                uel.Focus();
            }
        }

        private void HandleEditorEditExcaped(object sender, RoutedEventArgs e)
        {
            if (IsSelected)
            {
                // Deferred to ContextIdle so the editor finishes its own escape handling before
                // focus moves. IsSelected is checked again because the selection can change before
                // the callback runs.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsSelected)
                        Keyboard.Focus(this);
                }), DispatcherPriority.ContextIdle);
            }
        }
        private void SetupPropertyBindings()
        {
            // Needs both the parent grid and a PropertyGridProperty DataContext. Without either,
            // no bindings are made.
            if (ParentPropertyGrid == null)
                return;
            PropertyGridProperty p = this.Property;
            if (p == null)
                return;
            if (this.Property.IsSubProperty)
            {
                // Only sub-properties take the indentation resource, and the Indent coercion adds
                // the parent's indent to it. Indent is set before the width binding below so the
                // first coerced width already subtracts it.
                this.SetResourceReference(IndentProperty, SubPropertyIndentationKey);
            }
            this.Bind(NameColumnWidthProperty, ParentPropertyGrid.PropertyItemsControl, "GridLinePosition");
            // Two-way, so the row and its PropertyGridProperty keep the same selection flag
            // whichever side changes.
            this.Bind(IsSelectedProperty, p, "IsSelected", BindingMode.TwoWay);
            PropertyDefinition pd = p.PropertyDefinition;
            if (pd != null)
            {
                // Styles are bound from the PropertyDefinition only when it has a value there, so
                // an unset definition does not override the default item style or the editor style
                // chosen below.
                if (!PropertyDefinition.EditorStyleProperty.IsUnsetValue(pd))
                    this.Bind(EditorStyleProperty, this.Property.PropertyDefinition, PropertyDefinition.EditorStyleProperty);
                if (!PropertyDefinition.PropertyGridItemStyleProperty.IsUnsetValue(pd))
                    this.Bind(StyleProperty, this.Property.PropertyDefinition, PropertyDefinition.PropertyGridItemStyleProperty);
            }

            if (this.Editor != null)
            {
                EditorDescriptor desc = this.Property.EditorDescriptor;

                if (desc != null)
                {
                    // The descriptor's editor style is a fallback, used only when no definition
                    // style was bound and no value was set on the row. PrepareEditor runs whenever
                    // a descriptor exists.
                    if (EditorStyleProperty.IsUnsetValue(this))
                    {
                        this.EditorStyle = desc.GetEditorStyle(this);
                    }

                    desc.PrepareEditor(this.Editor);
                }
            }
        }
        private void HandleResizeThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Drag deltas shift the grid line shared by all rows, clamped to at least 5 pixels
            // past the grid's InnerLeftMargin. Example: with InnerLeftMargin 20 and
            // GridLinePosition 30, a drag of -20 gives 10, which is raised to 25.
            if (e.HorizontalChange != 0)
            {
                PropertyGridItemsControl itemControl = this.ParentPropertyGrid.PropertyItemsControl;
                double d = itemControl.GridLinePosition + e.HorizontalChange;
                if (d < itemControl.ParentPropertyGrid.InnerLeftMargin + 5)
                    d = itemControl.ParentPropertyGrid.InnerLeftMargin + 5;
                itemControl.GridLinePosition = d;
            }
        }
        private void Select()
        {
            // Selection is requested from the grid rather than set here. A non-selectable row
            // clears the grid's selection instead.
            if (IsSelectable)
                ParentPropertyGrid.SelectedProperty = Property;
            else
                ParentPropertyGrid.SelectedProperty = null;
        }
        private void HandleIsSelectedChanged(bool isSelected)
        {
            if (isSelected)
            {
                // Focus is only pulled into the row while the grid IsActive and focus is not
                // already inside the row. The element FocusManager reports as focused for this
                // item is preferred over the row itself.
                if (ParentPropertyGrid.IsActive && !IsKeyboardFocusWithin)
                {
                    IInputElement focusedElement = FocusManager.GetFocusedElement(this);
                    if (focusedElement != null)
                        focusedElement.Focus();
                    else
                        Focus();
                }
                OnSelected();
            }
            else
                OnUnselected();

            GoToSelectedState();
        }

        private void GoToSelectedState()
        {
            // Skipped until OnApplyTemplate runs. OnApplyTemplate calls it once to show the state
            // that was already set.
            if (!_IsTemplateApplied)
                return;
            VisualStateManager.GoToState(this, IsSelected ? "Selected" : "Unselected", true);
        }
        private void GoToHasItemsState()
        {
            if (!_IsTemplateApplied)
                return;
            VisualStateManager.GoToState(this, HasItems ? "HasItems" : "NoItems", true);
        }
        #endregion
    }
}
