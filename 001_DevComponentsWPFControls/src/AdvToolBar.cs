/*
 * Extends the WPF ToolBar with theme resource keys, a corner radius and optional custom content
 * for the overflow area, and decides when the overflow toggle button is shown and enabled.
 * OnApplyTemplate locks a toolbar that has no ToolBarTray ancestor, captures the template's
 * OverflowButton part and applies the visibility rule once, synchronously. After that,
 * OnPropertyChanged reruns the rule on the dispatcher at Background priority whenever overflow
 * items, CustomObject or AlwaysShowOverflowButton change. PrepareContainerForItemOverride
 * separately gives DropDownButton item containers a themed style through a resource key, unless
 * they already carry a style.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents specialized Tool Bar control that is optimized for Microsoft Office appearance.
    /// </summary>
    [DesignTimeVisible(true)]
    public class AdvToolBar : ToolBar
    {
        #region Styles

        /// <summary>
        /// PrepareContainerForItemOverride applies the style under this key to DropDownButton
        /// containers that have no Style of their own.
        /// </summary>
        public static readonly ComponentResourceKey DropDownButtonStyleKey = new ComponentResourceKey(typeof (AdvToolBar), "DropDownButtonStyleKey");

        /// <summary>
        /// Keys under which theme dictionaries can supply brushes, margins and paddings; using
        /// AdvToolBar as the ComponentResourceKey type ties each key to this control's assembly.
        /// </summary>
        public static readonly ComponentResourceKey SeparatorBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "SeparatorBrushKey");
        public static readonly ComponentResourceKey HorizontalSeparatorMarginKey = new ComponentResourceKey(typeof (AdvToolBar), "HorizontalSeparatorMarginKey");
        public static readonly ComponentResourceKey VerticalSeparatorMarginKey = new ComponentResourceKey(typeof (AdvToolBar), "VerticalSeparatorMarginKey");

        public static readonly ComponentResourceKey ButtonPaddingKey = new ComponentResourceKey(typeof (AdvToolBar), "ButtonPaddingKey");
        public static readonly ComponentResourceKey ButtonCornerRadiusKey = new ComponentResourceKey(typeof (AdvToolBar), "ButtonBaseStyleKey");
        public static readonly ComponentResourceKey ButtonBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonBackgroundKey");
        public static readonly ComponentResourceKey ButtonBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonBorderBrushKey");

        public static readonly ComponentResourceKey ButtonHoverBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonHoverBackgroundKey");
        public static readonly ComponentResourceKey ButtonHoverBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonHoverBorderBrushKey");
        public static readonly ComponentResourceKey ButtonHoverInnerBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonHoverInnerBorderBrushKey");

        public static readonly ComponentResourceKey ButtonPressedBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonPressedBackgroundKey");
        public static readonly ComponentResourceKey ButtonPressedBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonPressedBorderBrushKey");

        public static readonly ComponentResourceKey ButtonCheckedBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonCheckedBackgroundKey");
        public static readonly ComponentResourceKey ButtonCheckedBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ButtonCheckedBorderBrushKey");

        public static readonly ComponentResourceKey BackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "BackgroundKey");
        public static readonly ComponentResourceKey BorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "BorderBrushKey");

        public static readonly ComponentResourceKey ThumbGlyphStrokeKey = new ComponentResourceKey(typeof(AdvToolBar), "ThumbGlyphStrokeKey");

        public static readonly ComponentResourceKey ControlBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ControlBorderBrushKey");
        public static readonly ComponentResourceKey ControlBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ControlBackgroundKey");

        public static readonly ComponentResourceKey ControlHighlightBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "ControlHighlightBorderBrushKey");
        public static readonly ComponentResourceKey ControlHighlightBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ControlHighlightBackgroundKey");

        public static readonly ComponentResourceKey OverflowToggleButtonStyleKey = new ComponentResourceKey(typeof(AdvToolBar), "OverflowToggleButtonStyleKey");

        public static readonly ComponentResourceKey OverflowToggleButtonBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "OverflowToggleButtonBackgroundKey");
        public static readonly ComponentResourceKey OverflowPanelBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "OverflowPanelBackgroundKey");
        public static readonly ComponentResourceKey OverflowPanelBorderBrushKey = new ComponentResourceKey(typeof(AdvToolBar), "OverflowPanelBorderBrushKey");
        public static readonly ComponentResourceKey ToolBarTrayBackgroundKey = new ComponentResourceKey(typeof(AdvToolBar), "ToolBarTrayBackgroundKey");
        #endregion

        #region Private Variables

        /// <summary>
        /// Holds the template part named OverflowButton, re-read in OnApplyTemplate; it stays null
        /// when the template has no such ToggleButton, and SetOverflowButtonVisibility then returns
        /// without doing anything.
        /// </summary>
        private System.Windows.Controls.Primitives.ToggleButton _OverflowButton;
        #endregion

        #region Constructor

        static AdvToolBar()
        {
            // Makes WPF look up the default style keyed by AdvToolBar instead of reusing the base
            // ToolBar style, so the control's own template, including its OverflowButton part, is
            // used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AdvToolBar), new FrameworkPropertyMetadata(typeof(AdvToolBar)));
        }

        #endregion

        #region Public API

        #region AlwaysShowOverflowButton

        /// <summary>
        /// Default false: with no overflow items and no CustomObject the button is collapsed; when
        /// true it stays visible but disabled in that case.
        /// </summary>
        public static readonly DependencyProperty AlwaysShowOverflowButtonProperty =
            DependencyProperty.Register("AlwaysShowOverflowButton", typeof(bool), typeof(AdvToolBar), new PropertyMetadata((bool)false));

        /// <summary>
        /// Gets or sets the whether overflow button is always shown.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Description("Determines whether the overflow button is shown when there is no overflow content or custom object to show."),
        System.ComponentModel.Category("AdvToolBar")]
        public bool AlwaysShowOverflowButton
        {
            get { return (bool)GetValue(AlwaysShowOverflowButtonProperty); }
            set { SetValue(AlwaysShowOverflowButtonProperty, value); }
        }

        #endregion

        #region CornerRadius

        /// <summary>
        /// The DependencyProperty for the CornerRadius property.
        /// Flags:              None
        /// Default Value:      new CornerRadius(0.0)
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(AdvToolBar));

        /// <summary>
        /// Gets or sets the CornerRadius for this Border.  This is a dependency property.
        /// </summary>
        [System.ComponentModel.Category("AdvToolBar")]
        [System.ComponentModel.Browsable(true),System.ComponentModel.Description("The CornerRadius for the border of this control.")]
        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }

            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }


        #endregion
        #region CustomObject
        /// <summary>
        /// Identifies the CustomObject dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomObjectProperty =
            DependencyProperty.Register("CustomObject", typeof(object), typeof(AdvToolBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets CustomObject property value.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Category("AdvToolBar"),
        System.ComponentModel.Description("Custom content for the overflow panel.")]
        public object CustomObject
        {
            // A non-null value on its own keeps the overflow button visible and enabled, even when
            // no items overflow.
            get { return GetValue(CustomObjectProperty); }
            set { SetValue(CustomObjectProperty, value); }
        }
        #endregion

        #region CustomObjectTemplate
        /// <summary>
        /// Identifies the CustomObjectTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty CustomObjectTemplateProperty =
            DependencyProperty.Register("CustomObjectTemplate", typeof(DataTemplate), typeof(AdvToolBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets CustomObjectTemplate property value.
        /// </summary>
        [System.ComponentModel.Category("AdvToolBar"), System.ComponentModel.Description("A data template showing how to render CustomObject."),
        System.ComponentModel.Browsable(true)]
        public DataTemplate CustomObjectTemplate
        {
            get { return (DataTemplate)GetValue(CustomObjectTemplateProperty); }
            set { SetValue(CustomObjectTemplateProperty, value); }
        }
        #endregion


        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        /// <remarks>Usually in terms of logic when defining your own OnApplyTemplate method you would call it after the template has been changed by setting the Template property.</remarks>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When no ToolBarTray ancestor is found, the toolbar sets the tray's IsLocked attached
            // property on itself, marking it as not movable.
            var parent = this.GetVisualParent<ToolBarTray>();
            if (parent == null)
            {
                ToolBarTray.SetIsLocked(this, true);
            }
            // Read again on every template application, so a template swap replaces the old
            // reference; a missing part, or one that is not a ToggleButton, gives null.
            _OverflowButton = GetTemplateChild("OverflowButton") as System.Windows.Controls.Primitives.ToggleButton;
            // Runs synchronously here so the first layout already reflects the rule, whereas later
            // property changes are queued.
            SetOverflowButtonVisibility();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // HasOverflowItems is the base ToolBar's read-only property, which it updates as items
            // move in and out of the overflow panel during layout.
            if (e.Property == HasOverflowItemsProperty || e.Property == CustomObjectProperty || e.Property == AlwaysShowOverflowButtonProperty)
            {
                // Deferred to Background priority so the rule runs after the current layout pass;
                // several changes in one pass each queue a call, and each call reapplies the same
                // rule to the current values.
                this.Dispatcher.BeginInvoke(new Action(SetOverflowButtonVisibility), DispatcherPriority.Background);
            }
        }
        #endregion

        #region Private implementation

        /// <summary>
        /// Called for each item container; the exact-type comparison means only DropDownButton
        /// itself is matched, not classes derived from it.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ComponentResourceKey resKey = null;
            var type = element.GetType();
            if (type == typeof (DropDownButton))
                resKey = AdvToolBar.DropDownButtonStyleKey; 

            FrameworkElement fe;

            if (resKey != null)
            {
                fe = ((element as FrameworkElement));
                // The resource reference is added only when IsUnsetValue reports no Style on the
                // element, so a style set in markup is kept; being a resource reference, the style
                // follows later theme resource changes.
                if (DependencyExtensions.IsUnsetValue(FrameworkElement.StyleProperty, fe, true))
                    fe.SetResourceReference(FrameworkElement.StyleProperty, resKey);
            }
        }

        /// <summary>
        /// Turns the current overflow state into the button's Visibility and IsEnabled, then
        /// schedules a relayout of the toolbar.
        /// </summary>
        private void SetOverflowButtonVisibility()
        {
            if (_OverflowButton == null) return;

            bool visible = true;
            bool enabled = true;
            // Example: no overflow items, CustomObject null and AlwaysShowOverflowButton true give
            // a visible but disabled button; the same with AlwaysShowOverflowButton false
            // collapses it; any overflow item or a CustomObject gives a visible, enabled button.
            if (!this.HasOverflowItems && CustomObject == null)
            {
                enabled = false;
                visible = AlwaysShowOverflowButton;
            }
            _OverflowButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            _OverflowButton.IsEnabled = enabled;

            var o = this.Orientation;

            // Showing or collapsing the button changes the toolbar's desired size, so measure is
            // invalidated and layout is forced on a later Background pass, after this visibility
            // change has been processed.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.InvalidateMeasure();
                UpdateLayout();
            }), DispatcherPriority.Background);
        }
        #endregion
    }
}
