/*
 * Edits one property value inside a property grid row. It keeps a typed Value and its text form
 * ValueString in step with each other, and it writes to the underlying property only when a commit
 * happens. Once its template is applied, the control finds its parent PropertyGridItem, wires the
 * toggle button and popup, binds both values to the PropertyGridProperty in DataContext with
 * explicit updates, and moves through its visual state groups. The editing surface is chosen from
 * which templates and options are set: a text box, a drop-down popup, in-row or in-category
 * content, or a dialog window. A commit raises a cancelable PropertyValueChanging before pushing
 * Value to the source, and Escape discards pending edits by re-reading the source.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Content control used by PropertyGrid to provide default property editors.
    /// </summary>
    [TemplateVisualState(GroupName = "EditorStates", Name = "DroppedDown")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "ParentSelected")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "FullEditBox")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "EditBoxWithToggleButton")]
    [TemplateVisualState(GroupName = "EditorModeStates", Name = "FullToggleButton")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "NormalState")]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "ToggleButton", Type = typeof(ToggleButton))]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InRow")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InRowPinned")]
    [TemplateVisualState(GroupName = "EditorStates", Name = "InCategory")]
    [DesignTimeVisible(false)]
    [TemplateVisualState(GroupName = "EditorStates", Name = "DroppedDownUnpinned")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    public class PropertyGridEditor : Control
    {
        #region Private Fields

        /// <summary>
        /// Style keys for the default editors. ComponentResourceKey pairs this type with a name, so
        /// theme dictionaries and templates in other assemblies can resolve the same key.
        /// </summary>
        public static readonly ComponentResourceKey DefaultEnumEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultEnumEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBooleanEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultBooleanEditorStyleKey");
        public static readonly ComponentResourceKey DefaultSelectorEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultSelectorEditorStyleKey");
        public static readonly ComponentResourceKey DefaultNumericEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultNumericEditorStyleKey");
        public static readonly ComponentResourceKey DefaultStaticMemberEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultStaticMemberEditorStyleKey");
        public static readonly ComponentResourceKey DefaultPrimitiveTypeCollectionEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultPrimitiveTypeCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultCollectionEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultCollectionEditorStyleKey");
        public static readonly ComponentResourceKey DefaultBrushEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultBrushEditorStyleKey");
        public static readonly ComponentResourceKey DefaultColorEditorStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DefaultColorEditorStyleKey");

        /// <summary>
        /// Resource key for the corner radius of buttons drawn by the editor templates.
        /// </summary>
        public static readonly ComponentResourceKey ButtonCornerRadiusKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ButtonCornerRadiusKey");

        /// <summary>
        /// Keys for the look of the in-cell text box, looked up by the control's templates.
        /// </summary>
        public static readonly ComponentResourceKey TextBoxStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxStyleKey");
        public static readonly ComponentResourceKey TextBoxMouseOverBorderBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxMouseOverBorderBrushKey");
        public static readonly ComponentResourceKey TextBoxFocusedBorderBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxFocusedBorderBrushKey");
        public static readonly ComponentResourceKey TextBoxBackgroundKey = new ComponentResourceKey(typeof(PropertyGridEditor), "TextBoxBackgroundKey");

        /// <summary>
        /// Glyph style keys for the toggle button's unchecked, indeterminate and checked looks.
        /// Each is built from the name string shown, not from the field name.
        /// </summary>
        public static readonly ComponentResourceKey ToggleButtonUncheckedGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonUncheckedGlyphStyleKey");
        public static readonly ComponentResourceKey ToggleButtonIndeterminantGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "InRowPinnedGlyphStyleKey");
        public static readonly ComponentResourceKey ToggleButtonCheckedGlyphStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "DroppedDownUnpinnedGlyphStyleKey");
        public static readonly ComponentResourceKey ToggleButtonGlyphBrushKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonGlyphBrushKey");
        public static readonly ComponentResourceKey ToggleButtonStyleKey = new ComponentResourceKey(typeof(PropertyGridEditor), "ToggleButtonStyleKey");

        /// <summary>
        /// The PropertyGridItem container found up the visual tree in OnApplyTemplate. Several
        /// methods dereference it without a check, so the editor must be hosted inside a
        /// PropertyGridItem and have its template applied before those methods run.
        /// </summary>
        private PropertyGridItem _ParentItem;
        /// <summary>
        /// Set whenever Value changes. It is cleared by ClearPendingChanges or by a commit attempt
        /// that no handler cancels. While it is false, CommitPendingChanges does nothing, so
        /// repeated commits of one edit cost nothing.
        /// </summary>
        private bool _ValueChangedSinceLastCommitAttempt;
        /// <summary>
        /// The ContentControl that currently shows InRowTemplate. It is remembered so
        /// SetupInRowContent can empty and collapse it when the content hides or moves to another
        /// row's host.
        /// </summary>
        private ContentControl _InRowContentControlHost;

        #endregion

        #region Events

        /// <summary>
        /// Bubbles so PropertyGrid ancestors can listen. It is raised through
        /// OnPropertyValueChanged whenever the bound PropertyGridProperty reports ValueChanged.
        /// </summary>
        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent("PropertyValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));

        /// <summary>
        /// Occurs when property value between editor and actual property changes.
        /// </summary>
        public event RoutedEventHandler PropertyValueChanged
        {
            add { AddHandler(PropertyValueChangedEvent, value); }
            remove { RemoveHandler(PropertyValueChangedEvent, value); }
        }

        /// <summary>
        /// Raised by FirePropertyValueChanging just before a commit. A handler that sets Handled to
        /// true cancels that commit and leaves the edit pending for a later attempt.
        /// </summary>
        public static readonly RoutedEvent PropertyValueChangingEvent = EventManager.RegisterRoutedEvent("PropertyValueChanging", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));

        /// <summary>
        /// Occurs when property value between editor and actual property is about to change.
        /// </summary>
        public event RoutedEventHandler PropertyValueChanging
        {
            add { AddHandler(PropertyValueChangingEvent, value); }
            remove { RemoveHandler(PropertyValueChangingEvent, value); }
        }

        /// <summary>
        /// Raised on Escape, after pending changes have been scheduled to revert.
        /// </summary>
        public static readonly RoutedEvent EditEscapedEvent = EventManager.RegisterRoutedEvent("EditEscaped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PropertyGridEditor));

        /// <summary>
        /// Occurs when user presses Escape key while editor has focus. Typically it is ok to close PropertyGrid.
        /// </summary>
        public event RoutedEventHandler EditEscaped
        {
            add { AddHandler(EditEscapedEvent, value); }
            remove { RemoveHandler(EditEscapedEvent, value); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets access to underlying property of which this editor is value editor for.
        /// </summary>
        public PropertyGridProperty Property { get { return DataContext as PropertyGridProperty; } }

        /// <summary>
        /// Gets or sets whether in-cell template is shown regardless of whether editor has focus.
        /// </summary>
        public bool AlwaysShowInCellTemplate { get; set; }

        /// <summary>
        /// Gets or sets whether property is commited as soon as Value property changes. Normally Value 
        /// is only commited to underlying property when editor loses focus. Value is also committed
        /// when non-cell editor content is shown such as DropDownTemplate or InRowTemplate.
        /// </summary>
        public bool CommitOnValueChanged
        {
            // When true, HandleValueChanged commits each new Value that differs from the
            // underlying property instead of waiting for focus to leave the editor.
            get { return (bool)GetValue(CommitOnValueChangedProperty); }
            set { SetCurrentValue(CommitOnValueChangedProperty, value); }
        }
        /// Identifies the <see cref="CommitOnValueChanged"/> dependency property.
        public static readonly DependencyProperty CommitOnValueChangedProperty =
            DependencyProperty.Register("CommitOnValueChanged", typeof(bool), typeof(PropertyGridEditor), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets how errors are handled by editor.
        /// </summary>
        public ValidationErrorNotificationType ErrorNotification
        {
            // Changing this rebuilds the value bindings through HandleErrorHandlingChanged. That
            // turns binding validation on or off (None disables it) and attaches or detaches the
            // message box handler.
            get { return (ValidationErrorNotificationType)GetValue(ErrorNotificationProperty); }
            set { SetCurrentValue(ErrorNotificationProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="ErrorNotification"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ErrorNotificationProperty =
            DependencyProperty.Register("ErrorNotification", typeof(ValidationErrorNotificationType), typeof(PropertyGridEditor), new PropertyMetadata(ValidationErrorNotificationType.None,
                (s, e) =>
                {
                    ((PropertyGridEditor)s).HandleErrorHandlingChanged();
                }));

        /// <summary>
        /// Gets or sets the <see cref="ToggleButton"/> mode of the PropertyGridEditor control.
        /// </summary>
        public ClickMode ClickMode
        {
            // Read in OnPreviewMouseLeftButtonDown to decide how the popup's StaysOpen is adjusted
            // around a toggle button click. The property is shared with ButtonBase, and the
            // default here is Press.
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetCurrentValue(ClickModeProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="ClickMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty = ButtonBase.ClickModeProperty.AddOwner(typeof(PropertyGridEditor), new UIPropertyMetadata(ClickMode.Press));

        /// <summary>
        /// Gets or sets dialog window utilized by PropertyGrid when editing value. Type specified here must derive from Window.
        /// </summary>
        public Type DialogWindowType
        {
            // OpenDialogWindow creates this type through Activator.CreateInstance, so it needs a
            // public parameterless constructor. A type that is not a Window produces no dialog
            // because the "as Window" cast yields null.
            get { return (Type)GetValue(DialogWindowTypeProperty); }
            set { SetValue(DialogWindowTypeProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="DialogWindowType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DialogWindowTypeProperty =
            DependencyProperty.Register("DialogWindowType", typeof(Type), typeof(PropertyGridEditor),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets whether DropDownTemplate is closed and IsDropDownOpen becomes false when user clicks over popup content. Default value is false.
        /// </summary>
        /// <remarks>Setting this property to true has the same effect as attaching Click and PreviewMouseLeftButtonUp events that close the drop-down.</remarks>
        public bool DropDownClosesOnClick
        {
            // Read only once, in OnApplyTemplate. Changing it after the template is applied adds
            // or removes no handlers.
            get { return (bool)GetValue(DropDownClosesOnClickProperty); }
            set { SetCurrentValue(DropDownClosesOnClickProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="DropDownClosesOnClick"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownClosesOnClickProperty =
            DependencyProperty.Register("DropDownClosesOnClick", typeof(bool), typeof(PropertyGridEditor), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets drop-down template shown when editor needs pops-up editor.
        /// </summary>
        public ControlTemplate DropDownTemplate
        {
            // Whether this is set, together with InRowTemplate, decides the editor mode in
            // GetEditorMode and therefore which mode visual state the template enters.
            get { return (ControlTemplate)GetValue(DropDownTemplateProperty); }
            set { SetCurrentValue(DropDownTemplateProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="DropDownTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownTemplateProperty =
            DependencyProperty.Register("DropDownTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets in cell template shown when editor is not is edit mode. 
        /// InCellTemplate if defined takes precedence over editor built-in default string property editor.
        /// </summary>
        public ControlTemplate InCellTemplate
        {
            get { return (ControlTemplate)GetValue(InCellTemplateProperty); }
            set { SetCurrentValue(InCellTemplateProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="InCellTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InCellTemplateProperty =
            DependencyProperty.Register("InCellTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets in-row content that is always shown regardless of whether item is selected. 
        /// In-row content requires DropDownTemplate to not be set. 
        /// </summary>
        public ControlTemplate InRowTemplate
        {
            // SetupInRowContent assigns this to the host's Template and binds the host's Content
            // two-way to Value, so the template edits Value directly.
            get { return (ControlTemplate)GetValue(InRowTemplateProperty); }
            set { SetCurrentValue(InRowTemplateProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="InRowTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InRowTemplateProperty =
            DependencyProperty.Register("InRowTemplate", typeof(ControlTemplate), typeof(PropertyGridEditor), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets whether In-Row content is shown below property within its row or at the end of the Category when property
        /// is last item of the category. In second scenario properties values are immediately visible when when categories are showned in PropertyGrid.
        /// </summary>
        /// <remarks>Set this to CategoryEnd when in PropertyGrid properties are shown in categories</remarks>
        public InRowContentRelativePosition InRowRelativePosition
        {
            // CategoryEnd only takes effect while ParentPropertyGrid.ShowCategories is true.
            // Otherwise GetEditorMode, GetEditorState and SetupInRowContent treat the content as
            // placed below the property.
            get { return (InRowContentRelativePosition)GetValue(InRowRelativePositionProperty); }
            set { SetCurrentValue(InRowRelativePositionProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="InRowRelativePosition"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InRowRelativePositionProperty =
            DependencyProperty.Register("InRowRelativePosition", typeof(InRowContentRelativePosition), typeof(PropertyGridEditor), new PropertyMetadata(InRowContentRelativePosition.BelowProperty));

        /// <summary>
        /// Gets or sets whether dialog window installed with DialogWindowType property is shown to show more complex editor for this property.
        /// </summary>
        public bool IsDialogWindowOpen
        {
            // Setting this to true opens the dialog from the change callback, and ShowDialog
            // blocks until the dialog closes. OpenDialogWindow sets it back to false afterwards on
            // the dispatcher.
            get { return (bool)GetValue(IsDialogWindowOpenProperty); }
            set { SetValue(IsDialogWindowOpenProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsDialogWindowOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDialogWindowOpenProperty =
            DependencyProperty.Register("IsDialogWindowOpen", typeof(bool), typeof(PropertyGridEditor), new PropertyMetadata(false,
                (s, e) =>
                {
                    ((PropertyGridEditor)s).HandleIsDialogWindowOpenChanged((bool)e.NewValue);
                }));

        /// <summary>
        /// Gets or sets whether editing in the cell is enabled.
        /// </summary>
        public bool IsInCellEditingEnabled
        {
            // Decides the editor mode, whether ValueString is bound two-way, and whether typed
            // text flows into Value. The bindings read it only inside SetupValueBinding, which
            // runs when the template is applied and when ErrorNotification changes.
            get { return (bool)GetValue(IsInCellEditingEnabledProperty); }
            set { SetCurrentValue(IsInCellEditingEnabledProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsInCellEditingEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInCellEditingEnabledProperty = DependencyProperty.Register("IsInCellEditingEnabled", typeof(bool), typeof(PropertyGridEditor),
            new PropertyMetadata(true));

        /// <summary>
        /// The key stays private, so only this class can set the value. The popup's Opened and
        /// Closed handlers do so.
        /// </summary>
        private static readonly DependencyPropertyKey IsDropDownOpenPropertyKey = DependencyProperty.RegisterReadOnly("IsDropDownOpen", typeof(bool), typeof(PropertyGridEditor), new PropertyMetadata(false));
        /// <summary>
        /// Gets whether DropDownTemplate content is open or closed.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            private set { SetValue(IsDropDownOpenPropertyKey, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsDropDownOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = IsDropDownOpenPropertyKey.DependencyProperty;

        /// <summary>
        /// Written only by SetupInRowContent. GetEditorState, EnsureInRowContent and
        /// HandleValueChanged read it.
        /// </summary>
        private static readonly DependencyPropertyKey IsInRowContentVisiblePropertyKey = DependencyProperty.RegisterReadOnly("IsInRowContentVisible", typeof(bool), typeof(PropertyGridEditor), new PropertyMetadata(false));
        /// <summary>
        /// Gets whether in-row content is currently visible.
        /// </summary>
        public bool IsInRowContentVisible
        {
            get { return (bool)GetValue(IsInRowContentVisibleProperty); }
            private set { SetValue(IsInRowContentVisiblePropertyKey, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsInRowContentVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsInRowContentVisibleProperty = IsInRowContentVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets value of the property being edited.
        /// </summary>
        public object Value
        {
            // Its change callback marks the edit as pending, refreshes ValueString and may commit
            // at once; see HandleValueChanged.
            get { return (object)GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(PropertyGridEditor),
                new PropertyMetadata(null,
                    (s, e) =>
                    {
                        ((PropertyGridEditor)s).HandleValueChanged(e.OldValue, e.NewValue);
                    }));

        /// <summary>
        /// Gets or sets the string value of the Value property.
        /// </summary>
        public string ValueString
        {
            // Text shown for Value. When in-cell editing is enabled, changes convert back into
            // Value through HandleValueStringChanged.
            get { return (string)GetValue(ValueStringProperty); }
            set { SetCurrentValue(ValueStringProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="ValueString"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueStringProperty =
            DependencyProperty.Register("ValueString", typeof(string), typeof(PropertyGridEditor),
                new PropertyMetadata(null,
                    (s, e) =>
                    {
                        ((PropertyGridEditor)s).HandleValueStringChanged((string)e.OldValue, (string)e.NewValue);
                    }));

        #endregion

        #region Constructor

        /// <summary>
        /// Overriding the default style key makes the theme's style for PropertyGridEditor apply
        /// instead of the base Control style.
        /// </summary>
        static PropertyGridEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridEditor), new FrameworkPropertyMetadata(typeof(PropertyGridEditor)));
        }

        /// <summary>
        /// Initializes new instance of the PropertyGridEditor class.
        /// </summary>
        public PropertyGridEditor()
        {
            // Keeps the ValueChanged subscription on whichever PropertyGridProperty is currently
            // the DataContext.
            this.DataContextChanged += HandleDataContextChanged;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Becomes true in OnApplyTemplate. The visual state methods and
        /// HandleParentIsSelectedChanaged return early before that, because the template parts and
        /// _ParentItem are not known yet.
        /// </summary>
        private bool _IsTemplateApplied;

        /// <summary>
        /// Template parts resolved by name in OnApplyTemplate. Either one may be null when a
        /// template omits it, and the code checks for that before using them.
        /// </summary>
        private ToggleButton _ToggleButtton;
        private Popup _Popup;

        #endregion

        #region Methods



        /// <summary>
        /// Called when the template's tree has been generated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Set first, so the state updates further down in this method are not skipped by their
            // _IsTemplateApplied checks.
            _IsTemplateApplied = true;

            // Finds the containing PropertyGridItem. The handler subscriptions below dereference
            // the result directly.
            _ParentItem = this.GetVisualParent<PropertyGridItem>(null, true);
            // One handler serves both events because it reads _ParentItem.IsSelected itself.
            _ParentItem.Selected += HandleParentIsSelectedChanaged;
            _ParentItem.Unselected += HandleParentIsSelectedChanaged;

            // The toggle button can have three states. Indeterminate shows in-row content, pinned.
            // Unchecked hides it. Checked shows in-row content when only InRowTemplate exists, or
            // opens the dialog when neither template is set but DialogWindowType is. With a
            // DropDownTemplate, the popup follows IsChecked through the binding made in
            // GoToEditorModeState.
            _ToggleButtton = this.GetTemplateChild("ToggleButton") as ToggleButton;
            if (_ToggleButtton != null)
            {
                _ToggleButtton.Indeterminate += (b, c) =>
                {
                    SetupInRowContent(true);
                };
                _ToggleButtton.Unchecked += (b, c) =>
                {
                    SetupInRowContent(false);
                };
                _ToggleButtton.Checked += (b, c) =>
                {
                    if (InRowTemplate != null && DropDownTemplate == null)
                        SetupInRowContent(true);
                    else if (InRowTemplate == null && DropDownTemplate == null && DialogWindowType != null)
                    {
                        IsDialogWindowOpen = true;
                    }
                };
            }

            _Popup = this.GetTemplateChild("Popup") as Popup;
            if (_Popup != null && _Popup.Child != null)
            {
                // The handlers are registered with handledEventsToo set to true, so clicks already
                // handled by inner buttons or list items still reach the close logic.
                if (DropDownClosesOnClick)
                {
                    var el = _Popup.Child;
                    el.AddHandler(MouseLeftButtonUpEvent, new RoutedEventHandler(HandlePopupChildMouseLeftButtonUp), true);
                    el.AddHandler(Button.ClickEvent, new RoutedEventHandler(HandlePopupChildClick), true);
                }

                // Once the popup opens, focus is moved into it at ContextIdle, after layout, so
                // its child has a size and focusable elements. PredictFocus(Down) picks the
                // element to focus when focus is not already inside.
                _Popup.Opened += (b, c) =>
                {
                    IsDropDownOpen = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FrameworkElement child = _Popup.Child as FrameworkElement;
                        if (!child.IsKeyboardFocusWithin)
                        {
                            UIElement ue = child.PredictFocus(FocusNavigationDirection.Down) as UIElement;
                            if (ue != null)
                            {
                                // StaysOpen is forced true while focus moves, so a popup that
                                // closes when focus leaves does not close itself during the move.
                                // It is set back to false only if it was false before.
                                bool val = _Popup.StaysOpen;
                                _Popup.StaysOpen = true;
                                ue.Focus();
                                if (!val) _Popup.StaysOpen = false;
                            }
                        }
                        // Positioning runs here, after layout, because SetPopupPosition needs the
                        // child's ActualWidth.
                        SetPopupPosition();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    GoToEditorState();
                };
                // Sends focus back to the row after closing, so keyboard navigation continues in
                // the grid rather than being lost with the popup.
                _Popup.Closed += (b, c) =>
                {
                    IsDropDownOpen = false;
                    GoToEditorState();
                    _ParentItem.Focus();
                };
            }

            // Commits when focus leaves the editor; see HandleLostFocus for why this is deferred.
            this.LostFocus += HandleLostFocus;

            // The bindings come first, so the state methods see bound values. GoToEditorModeState
            // also binds Popup.IsOpen to the toggle button before GoToEditorState reads it. The
            // in-row content check is queued on the dispatcher rather than run now.
            SetupValueBinding();
            GoToCommonState();
            GoToEditorModeState();
            if (_ToggleButtton != null)
                GoToEditorState();

            EnsureInRowContent(true);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Enter commits the pending edit, closes any open popup and returns focus to the row.
            // The key is marked handled so it goes no further.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                CommitPendingChanges();
                if (_Popup != null && _Popup.IsOpen) _Popup.IsOpen = false;
                _ParentItem.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Escape reverts the editor to the source value, raises EditEscaped and closes any
                // popup. The key is not marked handled, so it keeps bubbling to outer handlers.
                ClearPendingChanges();
                OnEditEscaped();
                if (_Popup != null && _Popup.IsOpen) _Popup.IsOpen = false;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Re-evaluates Normal, MouseOver or ParentSelected. ParentSelected wins over MouseOver
            // in GoToCommonState.
            GoToCommonState();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            GoToCommonState();
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // Focusing any part of the editor selects its row. That raises Selected, which may
            // show in-row or category content.
            if (!_ParentItem.IsSelected)
                _ParentItem.IsSelected = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // Acts only when both parts exist and the press lands on the toggle button itself.
            if (_ToggleButtton == null || _Popup == null) return;
            if (_ToggleButtton.InputHitTest(e.GetPosition(_ToggleButtton)) == null)
                return;

            if (ClickMode == System.Windows.Controls.ClickMode.Press)
            {
                // In Press mode, a popup with StaysOpen false closes on a press outside it, and
                // then the toggle's own press would act on it again. Keeping it open until mouse
                // up leaves the decision to the toggle button alone.
                if (!_Popup.StaysOpen)
                {
                    _Popup.StaysOpen = true;
                    this.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
                }
            }
            else if (ClickMode == System.Windows.Controls.ClickMode.Release)
            {
                // In Release mode only an already open popup needs protecting, since the toggle
                // acts on release and must be the one to close it.
                if (_Popup.IsOpen)
                {
                    _Popup.StaysOpen = true;
                    this.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen), true);
                }
            }
        }

        /// <summary>
        /// Does nothing when no edit is pending. If a PropertyValueChanging handler cancels, the
        /// flag stays set, so a later attempt tries again. Otherwise the flag is cleared first and
        /// the Value binding, whose trigger is Explicit, pushes Value to the PropertyGridProperty
        /// and runs its validation rules. Typed text reaches the source only because
        /// HandleValueStringChanged has already converted it into Value.
        /// </summary>
        public void CommitPendingChanges()
        {
            if (!_ValueChangedSinceLastCommitAttempt)
                return;

            if (FirePropertyValueChanging())
                return;

            _ValueChangedSinceLastCommitAttempt = false;
            BindingExpression be = GetBindingExpression(PropertyGridEditor.ValueProperty);
            if (be != null) be.UpdateSource();
        }

        /// <summary>
        /// The flag clears at once, but both bindings re-read the source only at ContextIdle, after
        /// the current input has been processed. Value and ValueString are refreshed separately
        /// because each has its own binding.
        /// </summary>
        public void ClearPendingChanges()
        {
            _ValueChangedSinceLastCommitAttempt = false;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var be = GetBindingExpression(PropertyGridEditor.ValueProperty);
                if (be != null) be.UpdateTarget();
                be = GetBindingExpression(PropertyGridEditor.ValueStringProperty);
                if (be != null) be.UpdateTarget();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Raises PropertyValueChanged event.
        /// </summary>
        protected virtual void OnPropertyValueChanged()
        {
            // Sets this editor as the event source so bubbling handlers can tell which editor
            // raised it.
            RoutedEventArgs e = new RoutedEventArgs(PropertyValueChangedEvent, this);
            RaiseEvent(e);
        }

        /// <summary>
        /// Raises EditEscaped event.
        /// </summary>
        protected virtual void OnEditEscaped()
        {
            RoutedEventArgs e = new RoutedEventArgs(EditEscapedEvent, this);
            RaiseEvent(e);
        }

        /// <summary>
        /// Raises PropertyValueChanging
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnPropertyValueChanging(RoutedEventArgs args)
        {
            // FirePropertyValueChanging reads args.Handled after this call to decide whether to
            // cancel. An override should therefore still raise these same args.
            RaiseEvent(args);
        }



        /// <summary>
        /// LostFocus bubbles up from inner parts too. Checking again at ContextIdle, once focus has
        /// settled, means moving focus between the editor's own elements does not commit. The
        /// commit happens only when focus has left the editor entirely.
        /// </summary>
        private void HandleLostFocus(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!IsKeyboardFocusWithin)
                    CommitPendingChanges();
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// A one-shot handler: it unregisters itself on the first mouse up and sets StaysOpen back
        /// to false.
        /// </summary>
        private void HandleButtonUpToResetPopupStaysOpen(object sender, MouseButtonEventArgs e)
        {
            this.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            _Popup.StaysOpen = false;
        }

        private void HandleParentIsSelectedChanaged(object sender, RoutedEventArgs e)
        {
            // Selection events can arrive before the template is applied, when the parts this
            // method uses are not ready.
            if (!_IsTemplateApplied) return;
            GoToCommonState();

            // Only modes without their own toggle-driven content react to selection: pure in-row
            // content, category content and text editing with category content. Selecting the row
            // shows that content and deselecting hides it. In the other modes the toggle button
            // controls it.
            if (_ParentItem.IsSelected)
            {
                switch (GetEditorMode())
                {
                    case EditorMode.InRowContentOnly:
                    case EditorMode.InCategoryContentOnly:
                    case EditorMode.StringEditWithInCategoryContent:
                        SetupInRowContent(true);
                        break;
                }
            }
            else
            {
                switch (GetEditorMode())
                {
                    case EditorMode.InRowContentOnly:
                    case EditorMode.InCategoryContentOnly:
                    case EditorMode.StringEditWithInCategoryContent:
                        SetupInRowContent(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Brings in-row content into line with the current selection and settings. Content shows
        /// when the row is selected and either it belongs at the category end of a categorized
        /// grid, or there is no drop-down and no in-cell editing, so the content is the only
        /// editor. It hides when the row is not selected but the content is still visible. In other
        /// cases nothing changes.
        /// </summary>
        private void EnsureInRowContent(bool delay)
        {
            if (InRowTemplate != null)
            {
                bool dosomething = false;
                bool show = false;
                if (_ParentItem.IsSelected)
                {
                    if ((InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories) ||
                        (DropDownTemplate == null && IsInCellEditingEnabled == false))
                    {
                        dosomething = true;
                        show = true;
                    }
                }
                else if (IsInRowContentVisible)
                {
                    dosomething = true;
                    show = false;
                }

                if (dosomething)
                {
                    // When delay is true, SetupInRowContent is queued on the dispatcher at normal
                    // priority instead of running now.
                    if (delay)
                        this.Dispatcher.BeginInvoke(new Action<bool>(SetupInRowContent), show);
                    else
                        SetupInRowContent(show);
                }
            }
        }

        private void SetupInRowContent(bool show)
        {
            // Nothing can be placed until OnApplyTemplate has found the parent item.
            if (_ParentItem == null)
                return;

            PropertyGridItem pgi = null;
            if (show)
            {
                // In a categorized grid with CategoryEnd, the content goes into the host of the
                // item GetLastItemInCategory returns for this row. Otherwise it goes into this
                // row's own host.
                if (InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories)
                {
                    pgi = _ParentItem.ParentPropertyGrid.GetLastItemInCategory(_ParentItem);
                }
                else
                {
                    pgi = _ParentItem;
                }
            }

            // The old host is emptied and collapsed when the content hides or when the target host
            // has changed. When it is shown again in the same host, the host is simply set up
            // again.
            ContentControl c = _InRowContentControlHost;
            _InRowContentControlHost = pgi != null ? pgi.InRowEditControlHost : null;
            if (c != null)
            {
                if (!show || c != _InRowContentControlHost)
                {
                    c.ClearValue(ContentControl.ContentProperty);
                    c.ClearValue(ContentControl.TemplateProperty);
                    c.Visibility = Visibility.Collapsed;
                }
            }
            if (_InRowContentControlHost != null)
            {
                _InRowContentControlHost.Template = InRowTemplate;
                // A two-way binding to Value means edits made in the in-row template change Value.
                // Because IsInRowContentVisible is then true, HandleValueChanged commits them at
                // once when they differ from the property.
                _InRowContentControlHost.Bind(ContentControl.ContentProperty, this, PropertyGridEditor.ValueProperty, BindingMode.TwoWay);
                _InRowContentControlHost.Visibility = Visibility.Visible;

                _InRowContentControlHost.MouseDown += (s, e) =>
                {
                    e.Handled = true; // Avoid selection handling done in PropertyGrid
                };
            }

            // Set before GoToEditorState, because GetEditorState reads this flag to pick InRow,
            // InRowPinned or InCategory.
            IsInRowContentVisible = show;
            GoToEditorState();
        }

        /// <summary>
        /// Classifies the editor by checking conditions in order. Category-end content in a
        /// categorized grid wins even when a DropDownTemplate is also set. Next come in-row only,
        /// drop-down only, and both templates. The dialog mode applies only when no template is
        /// set, and otherwise the result is plain text editing or read-only. Example: InRowTemplate
        /// set, no DropDownTemplate, BelowProperty and in-cell editing disabled gives
        /// InRowContentOnly.
        /// </summary>
        private EditorMode GetEditorMode()
        {
            EditorMode mode;
            if (InRowTemplate != null && InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories)
            {
                if (IsInCellEditingEnabled)
                    mode = EditorMode.StringEditWithInCategoryContent;
                else
                    mode = EditorMode.InCategoryContentOnly;
            }
            else if (InRowTemplate != null && DropDownTemplate == null)
            {
                if (IsInCellEditingEnabled)
                    mode = EditorMode.StringEditWithInRowContent;
                else
                    mode = EditorMode.InRowContentOnly;
            }
            else if (DropDownTemplate != null && InRowTemplate == null)
            {
                if (IsInCellEditingEnabled)
                    mode = EditorMode.StringEditWithDropDown;
                else
                    mode = EditorMode.DropDownOnly;
            }
            else if (DropDownTemplate != null && InRowTemplate != null)
            {
                if (IsInCellEditingEnabled)
                    mode = EditorMode.StringEditWithDropDownAndInRowContent;
                else
                    mode = EditorMode.DropDownAndInRowContent;
            }
            else if (DialogWindowType != null)
                mode = EditorMode.DialogWindowOnly;
            else if (IsInCellEditingEnabled)
                mode = EditorMode.StringEdit;
            else
                mode = EditorMode.ReadOnly;
            return mode;
        }

        private void GoToEditorModeState()
        {
            if (!_IsTemplateApplied) return;

            // isChecked makes the toggle button three-state, which is used when both a drop-down
            // and in-row content exist so its indeterminate state can pin the in-row content.
            // bindPopup is false only when the toggle drives in-row content and no popup exists to
            // open.
            bool isChecked = false;
            bool bindPopup = true;
            string mode;
            switch (GetEditorMode())
            {
                case EditorMode.ReadOnly:
                case EditorMode.StringEdit:
                    mode = "FullEditBox";
                    break;
                case EditorMode.StringEditWithDropDown:
                case EditorMode.DialogWindowOnly:
                    mode = "EditBoxWithToggleButton";
                    break;
                case EditorMode.StringEditWithInRowContent:
                    bindPopup = false;
                    mode = "EditBoxWithToggleButton";
                    break;
                case EditorMode.StringEditWithDropDownAndInRowContent:
                    mode = "EditBoxWithToggleButton";
                    isChecked = true;
                    break;
                case EditorMode.StringEditWithInCategoryContent:
                    mode = "FullEditBox";
                    break;

                // Without AlwaysShowInCellTemplate, a drop-down-only editor enters
                // FullToggleButton, where the whole editor acts as the button.
                case EditorMode.DropDownOnly:
                    if (AlwaysShowInCellTemplate)
                        mode = "EditBoxWithToggleButton";
                    else
                        mode = "FullToggleButton";
                    break;

                case EditorMode.InRowContentOnly:
                    mode = "FullEditBox";
                    break;
                case EditorMode.DropDownAndInRowContent:
                    isChecked = true;
                    if (AlwaysShowInCellTemplate)
                        mode = "EditBoxWithToggleButton";
                    else
                        mode = "FullToggleButton";
                    break;

                case EditorMode.InCategoryContentOnly:
                    mode = "FullEditBox";
                    break;
                default:
                    mode = "FullEditBox";
                    break;
            }

            if (_ToggleButtton != null)
                _ToggleButtton.IsThreeState = isChecked;
            
            // Either the popup's IsOpen is unbound and reset, or it is bound two-way to the
            // toggle's IsChecked, so opening and closing the popup and checking the button stay in
            // step.
            if (_Popup != null)
            {
                if (!bindPopup)
                {
                    BindingOperations.ClearBinding(_Popup, Popup.IsOpenProperty);
                    _Popup.ClearValue(Popup.IsOpenProperty);
                }
                else if (_ToggleButtton != null)
                    _Popup.Bind(Popup.IsOpenProperty, _ToggleButtton, ToggleButton.IsCheckedProperty, BindingMode.TwoWay);
            }
            // The mode name is passed as a literal, so it must match a state in the template's
            // EditorModeStates group.
            VisualStateManager.GoToState(this, mode, true);
        }

        /// <summary>
        /// Member names must match the EditorStates visual state names, because GoToEditorState
        /// passes state.ToString() to the VisualStateManager.
        /// </summary>
        private enum EditorState
        {
            NormalState,
            DroppedDownUnpinned,
            DroppedDown,
            InCategory,
            InRowPinned,
            InRow
        }

        /// <summary>
        /// A classification used only inside this class, mapped onto the three mode visual states
        /// by GoToEditorModeState.
        /// </summary>
        private enum EditorMode
        {
            ReadOnly,
            StringEdit,
            StringEditWithDropDown,
            StringEditWithInRowContent,
            StringEditWithDropDownAndInRowContent,
            StringEditWithInCategoryContent,

            DropDownOnly,
            InRowContentOnly,
            DropDownAndInRowContent,
            InCategoryContentOnly,

            DialogWindowOnly
        }

        /// <summary>
        /// An open popup gives DroppedDownUnpinned when the toggle is three-state (both templates
        /// set) and DroppedDown otherwise. Visible in-row content gives InCategory at a category
        /// end of a categorized grid. It gives InRowPinned when the toggle is indeterminate
        /// (IsChecked is null) or in-cell editing is on, and InRow otherwise. In every other case
        /// the result is NormalState.
        /// </summary>
        private EditorState GetEditorState()
        {
            EditorState state = EditorState.NormalState;
            if (_Popup != null && _Popup.IsOpen)
            {
                if (_ToggleButtton != null && _ToggleButtton.IsThreeState)
                    state = EditorState.DroppedDownUnpinned;
                else
                    state = EditorState.DroppedDown;
            }
            else if (IsInRowContentVisible)
            {
                if (InRowRelativePosition == InRowContentRelativePosition.CategoryEnd && _ParentItem.ParentPropertyGrid.ShowCategories)
                    state = EditorState.InCategory;
                else if ((_ToggleButtton != null && _ToggleButtton.IsChecked.HasValue == false) || IsInCellEditingEnabled == true)
                    state = EditorState.InRowPinned;
                else
                    state = EditorState.InRow;
            }
            return state;
        }

        private void GoToEditorState()
        {
            if (!_IsTemplateApplied) return;

            EditorState state = GetEditorState();
            VisualStateManager.GoToState(this, state.ToString(), true);
        }

        /// <summary>
        /// A selected row takes precedence over hovering, so a selected editor stays in
        /// ParentSelected while the mouse is over it.
        /// </summary>
        private void GoToCommonState()
        {
            if (!_IsTemplateApplied) return;

            string state = "Normal";
            if (_ParentItem.IsSelected == true)
                state = "ParentSelected";
            else if (IsMouseOver == true)
                state = "MouseOver";
            
            VisualStateManager.GoToState(this, state, true);
        }

        /// <summary>
        /// Updates Value based on ValueString when ValueString is changed.
        /// </summary>
        internal void InvalidateValue()
        {
            // Without an EditorDescriptor, the text itself becomes Value. With one, ConvertBack
            // turns it into the property type, with the PropertyGridProperty as parameter. If
            // conversion throws, the raw text becomes Value instead of the exception propagating.
            var pgi = Property;
            if (pgi == null || pgi.EditorDescriptor == null)
            {
                Value = ValueString;
            }
            else
            {
                // The guard stops HandleValueChanged from rewriting ValueString from the converted
                // value while the user is typing. Without it, the text box would be replaced by
                // the converter's formatting of each intermediate result.
                _UpdatingValueInternal = true;
                try
                {
                    Value = pgi.EditorDescriptor.ToStringValueConverter.ConvertBack(ValueString, pgi.PropertyType, pgi, null);
                }
                catch
                {
                    Value = ValueString;
                }
                finally
                {
                    _UpdatingValueInternal = false;
                }
            }
        }

        /// <summary>
        /// Updates ValueString when Value is changed.
        /// </summary>
        internal void InvalidateValueString()
        {
            // Without an EditorDescriptor, the text is Value.ToString(), or null for a null Value.
            // With one, the converter's Convert result is used. Its exceptions are not caught
            // here, so they reach the caller.
            var pgi = Property;
            if (pgi == null || pgi.EditorDescriptor == null)
            {
                // Build-in Tostring conversions
                ValueString = Value == null ? null : Value.ToString();
            }
            else
            {
                // The guard keeps HandleValueStringChanged from converting this text back into
                // Value and looping.
                _UpdatingValueStringInternal = true;
                try
                {
                    ValueString = (string)pgi.EditorDescriptor.ToStringValueConverter.Convert(Value, typeof(string), pgi, null);
                }
                finally
                {
                    _UpdatingValueStringInternal = false;
                }
            }
        }

        /// <summary>
        /// Reentrancy guards. Each is true only during the conversion inside InvalidateValue or
        /// InvalidateValueString.
        /// </summary>
        private bool _UpdatingValueInternal;
        private bool _UpdatingValueStringInternal;
        private void HandleValueStringChanged(string oldValue, string newValue)
        {
            // Ignored until the control is loaded, so values delivered by bindings during startup
            // do not trigger a conversion.
            if (!IsLoaded) return;

            if (oldValue == newValue)
                return;

            {
                // Text flows back into Value only when in-cell editing is enabled and the change
                // did not come from InvalidateValueString.
                if (IsInCellEditingEnabled)
                {
                    if (!_UpdatingValueStringInternal)
                        InvalidateValue();
                }
            }
        }

        private void HandleValueChanged(object oldValue, object newValue)
        {
            // Before the control is loaded, binding-supplied values neither mark an edit nor
            // commit.
            if (!IsLoaded) return;
            // This compares object references. Two separately boxed equal numbers, for example 5
            // and 5, still count as a change. EqualsUnderlyingProperty later uses Equals, which
            // avoids an unneeded commit in that case.
            if (oldValue == newValue)
                return;

            _ValueChangedSinceLastCommitAttempt = true;
            if (!_UpdatingValueInternal && IsInCellEditingEnabled)
                InvalidateValueString();

            // Commits at once only in CommitOnValueChanged mode or while in-row content is shown,
            // and only when the new value differs from the property's current value.
            if (CommitOnValueChanged || IsInRowContentVisible)
            {
                if (!EqualsUnderlyingProperty(newValue))
                    CommitPendingChanges();
            }
        }

        /// <summary>
        /// Returns false without a PropertyGridProperty, so the caller goes ahead with the commit.
        /// A null test value matches only a null property value. Otherwise the test value's own
        /// Equals decides, for example a boxed 3 equals a boxed 3.
        /// </summary>
        private bool EqualsUnderlyingProperty(object valueToTest)
        {
            PropertyGridProperty item = this.Property;
            if (item == null) return false;
            if (valueToTest == null)
                return item.Value == null;

            return valueToTest.Equals(item.Value);
        }

        private void HandleValidationErrorEvent(object sender, ValidationErrorEventArgs e)
        {
            // Only in MessageBox mode, and only when an error is added rather than removed. After
            // the box closes, ClearPendingChanges reverts the editor to the source value.
            if (ErrorNotification == ValidationErrorNotificationType.MessageBox && e.Action == ValidationErrorEventAction.Added)
            {
                MessageBox.Show(Window.GetWindow(this), e.Error.ErrorContent.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                ClearPendingChanges();
            }
        }

        private bool FirePropertyValueChanging()
        {
            // The return value tells CommitPendingChanges whether a handler cancelled the commit
            // by marking the event handled.
            RoutedEventArgs e = new RoutedEventArgs(PropertyValueChangingEvent, this);
            OnPropertyValueChanging(e);
            return e.Handled;
        }

        private void HandlePropertyValueChanged(object sender, EventArgs e)
        {
            // Relays the bound property's ValueChanged as this editor's routed
            // PropertyValueChanged.
            OnPropertyValueChanged();
        }

        private void HandleErrorHandlingChanged()
        {
            // Rebuilding the bindings is needed because the validation flags on a Binding are
            // fixed once it is applied.
            SetupValueBinding();
        }

        private void SetupValueBinding()
        {
            // Returns early before the template is applied or when DataContext is not a
            // PropertyGridProperty. Nothing is bound in those cases.
            if (_ParentItem == null)
                return;

            PropertyGridProperty item = this.DataContext as PropertyGridProperty;
            if (item == null)
                return;

            Binding vsb = null;
            var ehm = ErrorNotification;
            // The ValueString binding is made when in-cell editing is enabled, or when
            // IsUnsetValue reports ValueString as unset. It binds straight to the property's Value
            // through the EditorDescriptor's ToStringValueConverter, and it is two-way only with
            // in-cell editing. Its Explicit trigger means it never writes to the source, because
            // CommitPendingChanges updates only the Value binding.
            if (this.IsInCellEditingEnabled || DependencyExtensions.IsUnsetValue(PropertyGridEditor.ValueStringProperty, this, true))
            {
                vsb = new Binding("Value")
                {
                    Source = item,
                    Mode = IsInCellEditingEnabled ? BindingMode.TwoWay : BindingMode.OneWay,
                    Converter = item.EditorDescriptor != null ? item.EditorDescriptor.ToStringValueConverter : null,
                    ConverterParameter = item.EditorDescriptor != null ? item : null,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                    ValidatesOnDataErrors = ehm != ValidationErrorNotificationType.None,
                    ValidatesOnExceptions = ehm != ValidationErrorNotificationType.None,
                    NotifyOnValidationError = true,
                    NotifyOnSourceUpdated = true,
                    NotifyOnTargetUpdated = true
                };
            }

            {
                // The Value binding is two-way with an Explicit trigger, so edits stay in the
                // editor until CommitPendingChanges calls UpdateSource. Validation runs only when
                // ErrorNotification is not None.
                Binding vb = new Binding("Value")
                {
                    Source = item,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                    ValidatesOnDataErrors = ehm != ValidationErrorNotificationType.None,
                    ValidatesOnExceptions = ehm != ValidationErrorNotificationType.None,
                    NotifyOnValidationError = true,
                    NotifyOnSourceUpdated = true,
                    NotifyOnTargetUpdated = true
                };

                // The PropertyDefinition's rules are added to both bindings, so text and typed
                // edits are checked against the same rule instances.
                if (item.PropertyDefinition != null && item.PropertyDefinition.ValidationRules != null)
                {
                    foreach (ValidationRule vr in item.PropertyDefinition.ValidationRules)
                    {
                        vb.ValidationRules.Add(vr);
                        if (vsb != null) vsb.ValidationRules.Add(vr);
                    }
                }

                this.SetBinding(PropertyGridEditor.ValueProperty, vb);
                if (vsb != null)
                    this.SetBinding(PropertyGridEditor.ValueStringProperty, vsb);

                // Called after the bindings are set, so the error handling matches the mode these
                // bindings were built for.
                SetupErrorHandling();
            }
        }

        private void SetupErrorHandling()
        {
            // In MessageBox mode the bubbling Validation.Error event is handled here, and the
            // error template is set to null so no adorner appears next to the message box.
            if (ErrorNotification == ValidationErrorNotificationType.MessageBox)
            {
                this.AddHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
                Validation.SetErrorTemplate(this, null);
            }
            else
            {
                // In other modes the handler is removed, the default error template is restored,
                // and a ValidationErrorTemplate from the PropertyDefinition is used if one was set
                // there.
                this.RemoveHandler(Validation.ErrorEvent, new EventHandler<ValidationErrorEventArgs>(HandleValidationErrorEvent));
                this.ClearValue(Validation.ErrorTemplateProperty);
                PropertyGridProperty item = this.DataContext as PropertyGridProperty;
                if (item != null && item.PropertyDefinition != null && DependencyExtensions.IsUnsetValue(PropertyDefinition.ValidationErrorTemplateProperty, item.PropertyDefinition, true) == false)
                {
                    Validation.SetErrorTemplate(this, item.PropertyDefinition.ValidationErrorTemplate);
                }
            }
        }

        private void HandleIsDialogWindowOpenChanged(bool isDialogOpen)
        {
            // Only a change to true does anything; the reset to false after the dialog closes also
            // arrives here and returns.
            if (!isDialogOpen)
                return;

            if (DialogWindowType == null)
                return;

            OpenDialogWindow();
        }

        private void OpenDialogWindow()
        {
            // Applies the grid's effective visual style and style dictionary to the new window, so
            // the dialog matches the grid.
            Window dw = Activator.CreateInstance(DialogWindowType) as Window;
            if (dw != null)
            {
                VisualStyle vs = VisualStyleManager.GetEffectiveVisualStyle(_ParentItem.ParentPropertyGrid);
                if (vs != VisualStyle.Default)
                    VisualStyleManager.SetVisualStyle(dw, vs);
                if (_ParentItem.ParentPropertyGrid.VisualStyleDictionary != null)
                    dw.Resources.MergedDictionaries.Add(_ParentItem.ParentPropertyGrid.VisualStyleDictionary);

                // The dialog's DataContext is the PropertyGridProperty itself, so it edits the
                // property directly rather than through this editor's pending Value.
                dw.DataContext = this.Property;
                dw.Owner = Window.GetWindow(this);
                // ShowDialog blocks until the window closes. The owner is set to this editor's
                // window.
                dw.ShowDialog();
                // After the dialog closes, IsDialogWindowOpen is reset and the toggle unchecked at
                // ContextIdle, so the button can open the dialog again.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsDialogWindowOpen = false;
                    if (_ToggleButtton != null && _ToggleButtton.IsChecked == true)
                        _ToggleButtton.IsChecked = false;
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        private void SetPopupPosition()
        {
            FrameworkElement child = _Popup.Child as FrameworkElement;
            if (child != null)
            {
                // The popup is at least as wide as the editor, unless MinWidth was set elsewhere.
                if (DependencyExtensions.IsUnsetValue(Popup.MinWidthProperty, _Popup, true))
                    _Popup.MinWidth = this.ActualWidth;
                // A wider popup is shifted left so its right edge lines up with the editor's.
                // Example: an editor 150 wide and a child 220 wide give a HorizontalOffset of -70.
                if (child.ActualWidth > this.ActualWidth)
                {
                    _Popup.HorizontalOffset = this.ActualWidth - child.ActualWidth;
                }
            }
        }

        private void HandlePopupChildClick(object sender, RoutedEventArgs e)
        {
            // Any click in the popup closes it, including clicks that inner controls have already
            // handled.
            _Popup.IsOpen = false;
        }

        private void HandlePopupChildMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            // A mouse up that an inner control already handled closes the popup. Otherwise it
            // closes only when the release lands inside a ListBoxItem, so picking a list entry
            // closes it but clicks on blank space do not.
            if (e.Handled)
            {
                _Popup.IsOpen = false;
                return;
            }

            ListBoxItem lbi = ((UIElement)e.OriginalSource).GetVisualParent<ListBoxItem>(null, true);
            if (lbi != null)
                _Popup.IsOpen = false;
        }
        #endregion

        #region Data Context

        private void HandleDataContextChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            // Subscribes to the new property and unsubscribes from the old one, so
            // PropertyValueChanged is raised only for the property currently being edited.
            PropertyGridProperty newval = e.NewValue as PropertyGridProperty;
            if (newval != null)
            {
                newval.ValueChanged += HandlePropertyValueChanged;
            }

            PropertyGridProperty oldval = e.OldValue as PropertyGridProperty;
            if (oldval != null)
            {
                oldval.ValueChanged -= HandlePropertyValueChanged;
            }
        }
        #endregion
    }
}
