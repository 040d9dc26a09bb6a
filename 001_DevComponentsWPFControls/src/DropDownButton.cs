/*
 * Implements a button that shows its items in a popup drop-down, opened through a toggle button
 * and a Popup taken from the control template. OnApplyTemplate finds both parts and wires the
 * popup's Opened, Closed and LostFocus events; IsDropDownOpen is the shared state that those
 * handlers, the Escape key, the click-to-close handlers and the property-changed callback read and
 * write. When the popup opens, a deferred callback moves keyboard focus into it and then sizes and
 * offsets it relative to the button. Around a mouse press on the toggle, the popup's StaysOpen is
 * forced to true and restored from the control's StaysOpen on the next left-button release, so
 * that press does not close the drop-down. Visual states follow the enabled, mouse-over and open
 * state.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Template parts are looked up by the names in these attributes when the template is applied;
    /// a template lacking one, or holding it under another type, leaves the matching field null.
    /// </summary>
    [DesignTimeVisible(true)]
    [TemplatePart(Name = "IsDropDownOpenToggle", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Checked")]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Indeterminate")]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Unchecked")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionBottom")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionLeft")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionRight")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionTop")]
    public class DropDownButton : HeaderedItemsControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:DevComponents.WPF.Controls.DropDownButton"/> class.
        /// </summary>
        static DropDownButton()
        {
            // Points the default style key at this type, so the theme style keyed to
            // DropDownButton is picked up instead of the HeaderedItemsControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }
        #region Events

        /// <summary>
        /// Occurs when the drop down is closed
        /// </summary>
        public event RoutedEventHandler DropDownClosed
        {
            // The CLR event only forwards to the routed event, so handlers added here and handlers
            // added through DropDownClosedEvent in XAML or on an ancestor go through the same
            // routing.
            add { AddHandler(DropDownClosedEvent, value); }
            remove { RemoveHandler(DropDownClosedEvent, value); }
        }

        /// <summary>
        /// Occurs when the drop down is opened
        /// </summary>
        public event RoutedEventHandler DropDownOpened
        {
            // Raised from OnDropDownOpened, which runs from the popup's Opened handler or, without
            // a popup part, from the IsDropDownOpen change callback.
            add { AddHandler(DropDownOpenedEvent, value); }
            remove { RemoveHandler(DropDownOpenedEvent, value); }
        }

        /// <summary>
        /// Event raised when IsDropDownOpen property changes value.
        /// </summary>
        public event RoutedEventHandler IsDropDownOpenedChanged
        {
            // Raised on every change of IsDropDownOpen, including closes caused by the popup
            // itself, unlike the opened and closed events that follow the popup when one exists.
            add { AddHandler(IsDropDownOpenedChangedEvent, value); }
            remove { RemoveHandler(IsDropDownOpenedChangedEvent, value); }
        }

        #endregion

        #region Resource Keys
        /// <summary>
        /// Resource key for the drop down glyph style that can be used to customize glyph. Style is applied to internal ToggleButton. 
        /// </summary>
        public static readonly ComponentResourceKey GlyphStyleKey = new ComponentResourceKey(typeof(DropDownButton), "GlyphStyleKey");

        /// <summary>
        /// Resource key for the popup border brush. 
        /// </summary>
        public static readonly ComponentResourceKey ButtonPopupBorderBrushKey = new ComponentResourceKey(typeof(DropDownButton), "ButtonPopupBorderBrushKey");

        /// <summary>
        /// Resource key for popup background. 
        /// </summary>
        public static readonly ComponentResourceKey ButtonPopupBackgroundKey = new ComponentResourceKey(typeof(DropDownButton), "ButtonPopupBackgroundKey");
        #endregion

        #region Private members

        /// <summary>
        /// Null until OnApplyTemplate runs or when the template has no Popup part by that name.
        /// </summary>
        private Popup _Popup;
        /// <summary>
        /// OnPreviewMouseLeftButtonDown ignores presses that do not hit this toggle, and
        /// GoToIsCheckedState reads its three-state setting.
        /// </summary>
        private ToggleButton _IsDropDownOpenToggle;
        /// <summary>
        /// Set at the start of OnApplyTemplate; GoToPopupPlacementState does nothing while it is
        /// false.
        /// </summary>
        private bool IsTemplateApplied;

        #endregion

        #region Routed events

        /// <summary>
        /// Identifies the DropDownClosed routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        /// <summary>
        /// Identifies the DropDownOpen routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));


        /// <summary>
        /// Identifies IsDropDownOpenChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsDropDownOpenedChangedEvent = EventManager.RegisterRoutedEvent("IsDropDownOpenedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        #endregion

        #region Dependency properties

        /// <summary>
        /// Identifies ClickMode dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty =
            DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(DropDownButton), new PropertyMetadata(ClickMode.Press));

        /// <summary>
        /// Identifies the CloseOnClickDependency property.
        /// </summary>
        public static readonly DependencyProperty CloseOnClickProperty =
            DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false));

        /// <summary>
        /// Identifies the CornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DropDownButton), new PropertyMetadata(default(CornerRadius)));

        /// <summary>
        /// Identifies the DropDownCornerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownCornerRadiusProperty =
            DependencyProperty.Register("DropDownCornerRadius", typeof(CornerRadius), typeof(DropDownButton), new PropertyMetadata(default(CornerRadius)));

        /// <summary>
        /// Identifies the DropDownPadding dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownPaddingProperty =
            DependencyProperty.Register("DropDownPadding", typeof(Thickness), typeof(DropDownButton), new PropertyMetadata(default(Thickness)));

        /// <summary>
        /// Identifies the PopupPlacement dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(DropDownButton), new PropertyMetadata(PlacementMode.Bottom));

        /// <summary>
        /// Identifies the HorizontalPopupAlignment dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalPopupAlignmentProperty =
            DependencyProperty.Register("HorizontalPopupAlignment", typeof(HorizontalAlignment), typeof(DropDownButton), new UIPropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// Identifies the IsDropDownOpen dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false,
                                                                                                                     (s, e) =>
                                                                                                                     ((DropDownButton) s).HandleIsDropDownOpenChanged((bool?)e.OldValue, (bool?)e.NewValue)));

        /// <summary>
        /// Identifies the ShowDropdownGlyph dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowDropDownGlyphProperty =
            DependencyProperty.Register("ShowDropDownGlyph", typeof(bool), typeof(DropDownButton), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the StaysOpen dependency property.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register("StaysOpen", typeof(bool), typeof(DropDownButton), new UIPropertyMetadata(false));

        /// <summary>
        /// Identifies the ToggleButtonStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty =
            DependencyProperty.Register("ToggleButtonStyle", typeof(Style), typeof(DropDownButton));
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the ClickMode property.    
        /// </summary>
        [Description("Specifies when the drop down should be opened.")]
        [Category("DropDownButton")]
        [Browsable(true)]
        public ClickMode ClickMode
        {
            // Defaults to Press; the code reads it to decide when a press on the toggle holds the
            // popup open until the button is released.
            get { return (ClickMode) GetValue(ClickModeProperty); }
            set { SetValue(ClickModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CloseOnClick dependency property.    
        /// </summary>
        [Description("Determines whether the drop down should close when a click event happens within it.")]
        [Browsable(true)]
        [Category("DropDownButton")]
        public bool CloseOnClick
        {
            // Read when the popup opens to decide whether the click-to-close handlers are attached
            // to its child, and again when it closes to detach them.
            get { return (bool) GetValue(CloseOnClickProperty); }
            set { SetValue(CloseOnClickProperty, value); }
        }

        /// <summary>
        /// Gets or sets the CornerRadius property.    
        /// </summary>
        [Category("DropDownButton")]
        [Browsable(true)]
        [Description("Specifies the corner radius of the button.")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius) GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DropDownCornerRadius property.    
        /// </summary>
        [Description("Specifies the corner radius of the border surrounding the drop down.")]
        [Category("DropDownButton")]
        [Browsable(true)]
        public CornerRadius DropDownCornerRadius
        {
            get { return (CornerRadius) GetValue(DropDownCornerRadiusProperty); }
            set { SetValue(DropDownCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DropDownPadding property.    
        /// </summary>
        [Description("Specifies the padding for the border surrounding the drop down.")]
        [Browsable(true)]
        [Category("DropDownButton")]
        public Thickness DropDownPadding
        {
            get { return (Thickness) GetValue(DropDownPaddingProperty); }
            set { SetValue(DropDownPaddingProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PopupPlacement dependency property. Specifies the Placement mode for the drop down popup.  
        /// </summary>
        [Category("DropDownButton")]
        [Description("Placement mode for the Popup which displays the drop down.")]
        [Browsable(true)]
        public PlacementMode PopupPlacement
        {
            // Decides which branch SetPopupPosition takes and forms the name of the placement
            // visual state.
            get { return (PlacementMode) GetValue(PopupPlacementProperty); }
            set { SetValue(PopupPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the HorizontalPopupAlignment dependency property. Specifies the horizontal alignment of the Popup when placed to Bottom or Top.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Horizontal alignment of the popup in relationship to the button. Applies when PlacementMode is Bottom or Top.")]
        public HorizontalAlignment HorizontalPopupAlignment
        {
            // Used by SetPopupPosition only when the child is wider than the button; values other
            // than Left and Center leave the offset as it was.
            get { return (HorizontalAlignment) GetValue(HorizontalPopupAlignmentProperty); }
            set { SetValue(HorizontalPopupAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether to show the DropDown on the button.
        /// </summary>
        [Browsable(false)]
        public bool IsDropDownOpen
        {
            // SetCurrentValue changes the effective value without replacing a binding or style
            // setter, so internal closes such as Escape or a click inside keep an existing binding
            // on this property.
            get { return (bool) GetValue(IsDropDownOpenProperty); }
            set { SetCurrentValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ShowDropDownGlyph dependency property. 
        /// </summary>
        [Category("DropDownButton")]
        [Description("Specifies whether to show the glyph.")]
        [Browsable(true)]
        public bool ShowDropDownGlyph
        {
            get { return (bool) GetValue(ShowDropDownGlyphProperty); }
            set { SetValue(ShowDropDownGlyphProperty, value); }
        }

        /// <summary>
        /// Gets or sets the StaysOpen property. Specifies whether the drop down pop-up stays open when clicked.  
        /// </summary>
        public bool StaysOpen
        {
            // Copied onto the popup when a guarded press is released, and checked by the click
            // handlers before they close the drop-down.
            get { return (bool) GetValue(StaysOpenProperty); }
            set { SetCurrentValue(StaysOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ToggleButtonStyle dependency property. Gets or sets the ToggleButton style used for the button.  
        /// </summary>
        [Category("DropDownButton")]
        [Description("Specifies a Style for the internal ToggleButton.")]
        [Browsable(true)]
        public Style ToggleButtonStyle
        {
            get { return (Style) GetValue(ToggleButtonStyleProperty); }
            set { SetValue(ToggleButtonStyleProperty, value); }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Set first so that GoToPopupPlacementState, called further down, is allowed to run.
            IsTemplateApplied = true;
            base.OnApplyTemplate();

            // The as casts give null when the part is absent or of another type, and later code
            // checks for that.
            _IsDropDownOpenToggle = GetTemplateChild("IsDropDownOpenToggle") as ToggleButton;
            _Popup = GetTemplateChild("Popup") as Popup;

            if (_Popup != null)
            {
                // Closes the drop-down when the popup loses focus with no keyboard focus left
                // inside it and its own StaysOpen is false; the focus step in Opened raises
                // StaysOpen briefly so this does not fire then.
                _Popup.LostFocus += (s, e) =>
                                    {
                                        if (!_Popup.IsKeyboardFocusWithin && !_Popup.StaysOpen)
                                        {
                                            IsDropDownOpen = false;
                                        }
                                    };

                _Popup.Opened += (s, e) =>
                                 {
                                     // When the child is missing or not a FrameworkElement, the
                                     // rest of this handler does not run, including
                                     // OnDropDownOpened.
                                     var popupChild = _Popup.Child as FrameworkElement;
                                     if (popupChild == null)
                                         return;

                                     // Attached on every open and detached again in Closed, so
                                     // repeated opens do not stack Escape handlers.
                                     popupChild.KeyDown += HandlePopupChildKeyDown;
                                     // Caps the child's height at 500 device-independent units on
                                     // each open, replacing any MaxHeight the content had.
                                     popupChild.MaxHeight = 500;

                                     // Deferred to ContextIdle so it runs after layout, when the
                                     // child has an ActualWidth and its focusable elements are in
                                     // place.
                                     Dispatcher.BeginInvoke(new Action(() =>
                                                                       {
                                                                           if (!popupChild.IsKeyboardFocusWithin)
                                                                           {
                                                                               // PredictFocus with Down returns the element that
                                                                               // would get focus moving down from the child, or
                                                                               // something that is not a UIElement, in which case
                                                                               // focus is left alone.
                                                                               var uiElement = popupChild.PredictFocus(FocusNavigationDirection.Down) as UIElement;
                                                                               if (uiElement != null)
                                                                               {
                                                                                   // StaysOpen is raised around Focus so the LostFocus
                                                                                   // handler does not close the popup while focus
                                                                                   // moves; it is restored only when it was false,
                                                                                   // since otherwise it is still true.
                                                                                   var currentState = _Popup.StaysOpen;
                                                                                   _Popup.StaysOpen = true;
                                                                                   uiElement.Focus();
                                                                                   if (!currentState)
                                                                                   {
                                                                                       _Popup.StaysOpen = false;
                                                                                   }
                                                                               }
                                                                           }

                                                                           // Runs after the focus step in the same callback, so
                                                                           // positioning uses the child's measured width.
                                                                           SetPopupPosition();
                                                                       }), DispatcherPriority.ContextIdle);

                                     if (CloseOnClick)
                                     {
                                         // Registered with handledEventsToo set to true, so
                                         // releases and clicks already handled by inner buttons or
                                         // list items still reach these handlers.
                                         popupChild.AddHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(HandlePopupChildMouseLeftButtonUp), true);
                                         popupChild.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandlePopupChildClick), true);
                                     }

                                     // Raised on each Opened of the popup, whether the open came
                                     // from IsDropDownOpen or from the template binding the popup
                                     // directly.
                                     OnDropDownOpened();
                                 };

                _Popup.Closed += (s, e) =>
                                 {
                                     // Undoes the Opened wiring; removing with a new delegate
                                     // works because delegates to the same method on the same
                                     // instance compare equal.
                                     var child = _Popup.Child;
                                     if (child != null)
                                     {
                                         child.KeyDown -= HandlePopupChildKeyDown;
                                         if (CloseOnClick)
                                         {
                                             child.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new RoutedEventHandler(HandlePopupChildMouseLeftButtonUp));
                                             child.RemoveHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandlePopupChildClick));
                                         }
                                     }

                                     // When the popup closed by itself, such as after a click
                                     // outside it, this brings IsDropDownOpen back to false; if
                                     // the close came from the property, it is already false and
                                     // the set is skipped.
                                     if (IsDropDownOpen)
                                     {
                                         IsDropDownOpen = false;
                                     }
                                     OnDropDownClosed();
                                 };
            }

            // Puts the control in its initial common state; the subscription below keeps that
            // state in step with IsEnabled.
            VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);

            IsEnabledChanged += (s, e) => VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);

            // The state name is "PopupPlacement" followed by the enum name, for example
            // "PopupPlacementBottom".
            GoToPopupPlacementState();

            
            // If the template is applied while the drop-down is open and the left button is still
            // down in Press mode, the same hold as in OnPreviewMouseLeftButtonDown keeps the
            // coming release from closing the popup.
            if (IsDropDownOpen && Mouse.LeftButton == MouseButtonState.Pressed && ClickMode == ClickMode.Press)
            {
                _Popup.StaysOpen = true;
                AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            }
        }

        /// <summary>
        /// Called when mouse enters control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // While the drop-down is open, hovering leaves the common state unchanged.
            if (!IsDropDownOpen)
                VisualStateManager.GoToState(this, "MouseOver", true);
        }

        /// <summary>
        /// Called when mouse leaves control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control resets to Normal only while closed, matching OnMouseEnter.
            if (!IsDropDownOpen)
                VisualStateManager.GoToState(this, "Normal", true);
        }

        /// <summary>
        /// Called when button is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // Without the toggle part, presses pass through without touching the popup.
            if (_IsDropDownOpenToggle == null)
                return;

            // InputHitTest at the press point in the toggle's own coordinates returns null when
            // the press lies outside the toggle, so presses elsewhere on the control change
            // nothing here.
            if (_IsDropDownOpenToggle.InputHitTest(e.GetPosition(_IsDropDownOpenToggle)) == null)
                return;

            // A Popup with StaysOpen false closes on mouse input outside it, and the toggle lies
            // outside it; holding StaysOpen true until release keeps that press from closing the
            // popup it opens.
            if (ClickMode == ClickMode.Press)
            {
                _Popup.StaysOpen = true;
                AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            }
            else if (ClickMode == ClickMode.Release)
            {
                // In Release mode the hold is needed only when the drop-down is already open; the
                // handler is attached with handledEventsToo, so it also runs when the toggle
                // handles the release.
                if (IsDropDownOpen)
                {
                    _Popup.StaysOpen = true;
                    AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen), true);
                }
            }
        }

        /// <summary>
        /// Provides access to internal popup.
        /// </summary>
        public Popup Popup
        {
            // Null before the template is applied or when the template has no Popup part.
            get { return _Popup; }
        }

        /// <summary>
        /// Called when drop down is opened. Raises DropDownOpenedEvent event.
        /// </summary>
        protected virtual void OnDropDownOpened()
        {
            // An override that does not call this base method stops DropDownOpened from being
            // raised.
            var newEventArgs = new RoutedEventArgs(DevComponents.WPF.Controls.DropDownButton.DropDownOpenedEvent, this);

            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Called when drop down is closed. Raises DropDownClosedEvent.
        /// </summary>
        protected virtual void OnDropDownClosed()
        {
            // An override that does not call this base method stops DropDownClosed from being
            // raised.
            var newEventArgs = new RoutedEventArgs(DevComponents.WPF.Controls.DropDownButton.DropDownClosedEvent, this);
            
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region Internal members

        /// <summary>
        /// This method is invoked when the IsDropDownOpen property changes.
        /// </summary>
        /// <param name="oldIsDropDownOpen">Old property value.</param>
        /// <param name="newIsDropDownOpen">New property value.</param>
        protected void HandleIsDropDownOpenChanged(bool? oldIsDropDownOpen, bool? newIsDropDownOpen)
        {
            // Without a popup part, DropDownOpened and DropDownClosed are raised here, DropDownClosed
            // only on a true-to-false change; with a popup, its Opened and Closed handlers raise them.
            // IsDropDownOpenedChanged is raised on every change, after the visual state is updated.
            if (newIsDropDownOpen == true)
            {
                if (_Popup == null)
                    OnDropDownOpened();
            }
            else if (newIsDropDownOpen == false)
            {
                if (oldIsDropDownOpen == true && _Popup == null)
                {
                    OnDropDownClosed();
                }
            }

            GoToIsCheckedState();

            var newEventArgs = new RoutedEventArgs(IsDropDownOpenedChangedEvent, this);

            RaiseEvent(newEventArgs);

        }
        #endregion

        #region Private methods

        private void GoToIsCheckedState()
        {
            // Indeterminate is chosen only when the toggle exists, is three-state and has
            // IsChecked null; otherwise IsDropDownOpen true gives Checked and false gives
            // Unchecked.
            var stateName = (string)null;

            if (_IsDropDownOpenToggle != null && _IsDropDownOpenToggle.IsThreeState)
            {
                if (_IsDropDownOpenToggle.IsChecked == null)
                {
                    stateName = "Indeterminate";
                }
            }

            if (stateName == null)
            {
                if (IsDropDownOpen == true)
                {
                    stateName = "Checked";
                }
                else
                {
                    stateName = "Unchecked";
                }
            }

            VisualStateManager.GoToState(this, stateName, true);
        }

        private void HandleButtonUpToResetPopupStaysOpen(object sender, MouseButtonEventArgs e)
        {
            // The handler removes itself on the first release, so each hold covers one press and
            // release; the popup's StaysOpen then goes back to the control's StaysOpen.
            RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleButtonUpToResetPopupStaysOpen));
            _Popup.StaysOpen = StaysOpen;
        }

        private void SetPopupPosition()
        {
            // Bottom and Top with a FrameworkElement child take the width branch, and Left and
            // Right take the height branch; every other placement leaves the popup as it is.
            var popupChild = _Popup.Child as FrameworkElement;
            // Change popup position.
            if (popupChild != null && (PopupPlacement == PlacementMode.Bottom || PopupPlacement == PlacementMode.Top))
            {
                // Applied only when the helper reports the popup's MinWidth as unset. Example: a
                // button 100 wide and a child with right margin 4 give a MinWidth of 104.
                if (DependencyExtensions.IsUnsetValue(MinWidthProperty, _Popup, true))
                    _Popup.MinWidth = ActualWidth + popupChild.Margin.Right;

                // Example: a button 100 wide and a child 160 wide give HorizontalOffset -60 for
                // Left, moving the popup left until its right edge meets the button's right edge,
                // and -30 for Center; a child no wider than the button keeps its current offset.
                if (popupChild.ActualWidth > ActualWidth)
                {
                    if (HorizontalPopupAlignment == HorizontalAlignment.Left)
                    {
                        _Popup.HorizontalOffset = ActualWidth - popupChild.ActualWidth;
                    }
                    else if (HorizontalPopupAlignment == HorizontalAlignment.Center)
                    {
                        _Popup.HorizontalOffset = (ActualWidth - popupChild.ActualWidth) / 2;
                    }
                }
            }
            else if (PopupPlacement == PlacementMode.Right || PopupPlacement == PlacementMode.Left)
            {
                if (DependencyExtensions.IsUnsetValue(MinHeightProperty, popupChild, true))
                {
                    // Keeps the side-placed popup at least as tall as the button.
                    _Popup.MinHeight = ActualHeight;
                }
            }
        }

        private void GoToPopupPlacementState()
        {
            // Before the template is applied, the placement states it defines are not available
            // yet.
            if (!IsTemplateApplied)
                return;

            var stateName = "PopupPlacement" + PopupPlacement;
            VisualStateManager.GoToState(this, stateName, true);
        }

        private void HandlePopupChildKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched; only Escape closes the drop-down.
            if (e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
            }
        }

        private void HandlePopupChildClick(object sender, RoutedEventArgs e)
        {
            // A Click from any ButtonBase inside the drop-down closes it unless StaysOpen is set.
            if (!StaysOpen)
            {
                IsDropDownOpen = false;
            }
        }

        private void HandlePopupChildMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (StaysOpen)
                return;

            // A release already handled by an inner element closes the drop-down; an unhandled
            // release closes it only when GetVisualParent finds a ListBoxItem for the original
            // source, so releases elsewhere in the content keep it open.
            if (e.Handled)
            {
                IsDropDownOpen = false;
            }
            else
            {
                var visualParent = VisualTreeExtensions.GetVisualParent<ListBoxItem>((UIElement)e.OriginalSource, null, true);
                if (visualParent != null)
                {
                    IsDropDownOpen = false;
                }
            }
        }
        #endregion
    }
}
