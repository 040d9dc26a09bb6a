using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents the progress control that represents progress value in the pie, multiple lines or dot formats.
    /// </summary>
    [TemplatePart(Name = "ValueTextBlock", Type = typeof(TextBlock))]
    [DesignTimeVisible(true)]
    public class CircularProgressControl : RangeBase
    {
        #region Static constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CircularProgressControl"/> class. 
        /// </summary>
        static CircularProgressControl()
        {
            // Ties the control to its default style in the theme dictionaries; without this
            // override the control falls back to the RangeBase style and shows no circular
            // template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularProgressControl), new FrameworkPropertyMetadata(typeof(CircularProgressControl)));
            // Rotating or oversized template parts would otherwise paint outside the square the
            // control sizes itself to.
            ClipToBoundsProperty.OverrideMetadata(typeof(CircularProgressControl), new FrameworkPropertyMetadata(true));
        }
        #endregion

        #region Template Keys
        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey BasicAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "BasicAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey ConeAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "ConeAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey LineAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "LineAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey Line3AnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "Line3AnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey DotAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "DotAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey Dot3AnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "Dot3AnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey PieAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "PieAnimatingControlTemplateKey");
        
        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey WedgeAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "WedgeAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey ContentAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "ContentAnimatingControlTemplateKey");

        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey PodAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "PodAnimatingControlTemplateKey");


        /// <summary>
        /// Specifies the template key for animating templates of the CircularProgressControl. This is component template key and is not suitable for styling
        /// and for advanced customizations use only. Do not change the key name.
        /// </summary>
        public static ComponentResourceKey VanishingDotAnimatingControlTemplateKey = new ComponentResourceKey(typeof(CircularProgressControl), "VanishingDotAnimatingControlTemplateKey");
        #endregion

        #region Public properties
        /// <summary>
        /// Identifies the AnimatingControlTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimatingControlTemplateProperty =
            DependencyProperty.Register("AnimatingControlTemplate", typeof(ControlTemplate), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the animating control template that is automatically set based on Type, it is used for advanced control customization only
        /// and in most cases customization can be achievd by modifying existing control template which is not meant to be modified in the style.
        /// </summary>
        [Browsable(false)]
        public ControlTemplate AnimatingControlTemplate
        {
            // Read by BeginIsRunningStoryboard, which passes this template as the name scope when
            // starting the running storyboard.
            get { return (ControlTemplate)GetValue(AnimatingControlTemplateProperty); }
            set { SetValue(AnimatingControlTemplateProperty, value); }
        }


        /// <summary>
        /// Identifies the PalleteColor dependency property.
        /// </summary>
        public static readonly DependencyProperty PalleteColorProperty =
            DependencyProperty.Register("PalleteColor", typeof(Color), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(default(Color)));
        /// <summary>
        /// Gets or sets the Color that is used to by the Type used to render progress control to auto generate ProgressBrush.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("An optional Color that is used by certain circular progress control Types for generating default background or progress brush.")]
        public Color PalleteColor
        {
            get { return (Color)GetValue(PalleteColorProperty); }
            set { SetValue(PalleteColorProperty, value); }
        }


        /// <summary>
        /// Identifies the Content dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(null,
                                            (s, e) =>
                                            {
                                                // Setting Content switches Type to Content only
                                                // while Type has no local value, so an explicit Type
                                                // is never overridden by later Content changes.
                                                var mpc = (CircularProgressControl)s;
                                                if (TypeProperty.IsUnsetValue(mpc, true))
                                                {
                                                    // This goes through the Type setter, which uses
                                                    // SetCurrentValue, so HandleTypeChanged runs and any
                                                    // binding or style on Type is kept.
                                                    mpc.Type = CircularProgressControlType.Content;
                                                }
                                            }));
        /// <summary>
        /// Gets or sets object  that is used when Type is set to Content.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Content which is displayed and rotated when Type equals Content.")]
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetCurrentValue(ContentProperty, value); }
        }

        /// <summary>
        /// Identifies the ContentTemplate dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the DataTemplate for the Content property.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("DataTemplate that shows how to render Content.")]
        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetCurrentValue(ContentTemplateProperty, value); }
        }


        /// <summary>
        /// Identifies the DisplayValue dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayValueProperty =
            DependencyProperty.Register("DisplayValue", typeof(bool), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(true,
                                            (s, e) =>
                                            {
                                                // Keeps InnerRadius large enough for the value text
                                                // when it is shown, and drops the forced minimum
                                                // again when it is hidden.
                                                var mpc = (CircularProgressControl)s;
                                                if ((bool)e.NewValue)
                                                {
                                                    // Only a positive InnerRadius is raised; zero means
                                                    // no inner cutoff and stays zero even while the
                                                    // value is displayed.
                                                    if (mpc.InnerRadius < mpc._MinInnerRadius && mpc.InnerRadius > 0)
                                                    {
                                                        mpc.InnerRadius = mpc._MinInnerRadius;
                                                    }
                                                }
                                                else if (mpc.InnerRadius == mpc._MinInnerRadius)
                                                {
                                                    // InvalidateProperty reruns the coercion, which now
                                                    // skips the minimum because DisplayValue is false,
                                                    // so the radius can fall back below the text width.
                                                    mpc.InvalidateProperty(InnerRadiusProperty);
                                                }
                                                // Recomputes Radius and the square grid, because the
                                                // inner radius may have changed above.
                                                mpc.SetDimensions(mpc.RenderSize);
                                            }));
        /// <summary>
        /// Gets or sets whether Value is displayed in center of the control.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Determines whether Value is displayed by the progress control.")]
        public bool DisplayValue
        {
            get { return (bool)GetValue(DisplayValueProperty); }
            set { SetValue(DisplayValueProperty, value); }
        }

        /// <summary>
        /// Identifies the IsRunning dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(false,
                                            (s, e) =>
                                            {
                                                ((CircularProgressControl)s).HandleIsRunningChanged((bool)e.NewValue);
                                            }));
        /// <summary>
        /// Gets or sets whether the endless control is running.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Determines whether the control is rotating when Mode is Endless.")]
        public bool IsRunning
        {
            // The setter uses SetCurrentValue so code-driven start and stop does not break a
            // binding or style on IsRunning.
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetCurrentValue(IsRunningProperty, value); }
        }



        /// <summary>
        /// Identifies the InnerRadius dependency property.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.Register("InnerRadius", typeof(double), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(0.0, null, (s, v) =>
                                        {
                                            // Inputs strictly between 0 and 1 are fractions of
                                            // Radius; 0, 1 and larger values are absolute sizes.
                                            // For example, 0.4 with a Radius of 50 coerces to 20,
                                            // and the fraction is kept so SetDimensions can
                                            // rescale it when the size changes.
                                            double inner = (double)v;
                                            var mpc = (CircularProgressControl)s;
                                            // During SetDimensions the value is already absolute,
                                            // so it is returned unchanged; reapplying the fraction
                                            // or clearing _RelativeInnerRadius here would corrupt
                                            // the stored ratio.
                                            if (mpc._SettingDimensions)
                                                return inner;
                                            if (inner < 1.0 && inner > 0.0)
                                            {
                                                mpc._RelativeInnerRadius = inner;
                                                // Uses Radius at the moment of coercion; before the
                                                // first layout Radius is 0, so the result is 0 until
                                                // SetDimensions applies the stored ratio.
                                                inner = mpc.Radius * inner;
                                            }
                                            else
                                            {
                                                // Any absolute value drops the stored fraction, so
                                                // later resizes no longer scale the inner radius.
                                                mpc._RelativeInnerRadius = 0;
                                            }
                                            // While the value is shown, a positive inner radius
                                            // never gets smaller than half the measured width of
                                            // the value text, so the text fits inside the cutoff.
                                            if (mpc.DisplayValue && inner < mpc._MinInnerRadius && inner > 0)
                                            {
                                                inner = mpc._MinInnerRadius;
                                            }
                                            return inner;
                                        }));
        /// <summary>
        /// Gets or sets the radius/size of the inner border. Used to dynamically change the radius of inner cutoff.
        /// </summary>
        [Category("Progress Control"), Description("Defines the distance from center to inner border of the control."), Browsable(true)]
        public double InnerRadius
        {
            // Returns the coerced absolute radius, not the fraction that was set.
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetCurrentValue(InnerRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the InnerBorderBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty InnerBorderBrushProperty =
            DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the Brush for the inner border for the progress control.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Brush used for the inner border. Position of inner border is determined by InnerRadius.")]
        public Brush InnerBorderBrush
        {
            get { return (Brush)GetValue(InnerBorderBrushProperty); }
            set { SetValue(InnerBorderBrushProperty, value); }
        }


        /// <summary>
        /// Identifies the InnerBorderThickness dependency property.
        /// </summary>
        public static readonly DependencyProperty InnerBorderThicknessProperty =
            DependencyProperty.Register("InnerBorderThickness", typeof(Thickness), typeof(CircularProgressControl));
        /// <summary>
        /// Gets or sets the Thickness of the inner border.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Thickness of inner border.")]
        public Thickness InnerBorderThickness
        {
            get { return (Thickness)GetValue(InnerBorderThicknessProperty); }
            set { SetValue(InnerBorderThicknessProperty, value); }
        }



        /// <summary>
        /// Identifies the InternalValueOverride dependency property.
        /// </summary>
        public static readonly DependencyProperty InternalValueOverrideProperty =
            DependencyProperty.Register("InternalValueOverride", typeof(double), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(Double.NaN, (s, e) =>
                                            {
                                                // The override affects NormalizedValue only in
                                                // Endless mode; in Percent mode the angle always
                                                // follows Value.
                                                var mpc = (CircularProgressControl)s;
                                                double v = (double)e.NewValue;
                                                // NaN is the default and means no override; values
                                                // outside 0 to 1 are not rejected here.
                                                if (!double.IsNaN(v) && mpc.Mode == CircularProgressControlMode.Endless)
                                                {
                                                    mpc.NormalizedValue = v;
                                                }
                                            }));
        /// <summary>
        /// Gets or sets the value that is used internally to set the effective angle. Must be a double between 0 and 1.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Allows an override of the value which is used internally to set the effective angle. Must be a double between 0 and 1.")]
        public double InternalValueOverride
        {
            get { return (double)GetValue(InternalValueOverrideProperty); }
            set { SetValue(InternalValueOverrideProperty, value); }
        }

        /// <summary>
        /// Identifies the Mode dependency property.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CircularProgressControlMode), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(CircularProgressControlMode.Percent,
                                            (s, e) =>
                                            {
                                                // When switching into Endless mode, a valid override
                                                // in the range 0 to 1 is applied at once, since its
                                                // own change callback may have fired while the mode
                                                // was still Percent; switching into Percent mode
                                                // takes the angle from Value again. The rotation
                                                // starts or stops as IsRunning asks for the new mode.
                                                var mpc = (CircularProgressControl)s;
                                                if ((CircularProgressControlMode)e.NewValue == CircularProgressControlMode.Endless &&
                                                    mpc.InternalValueOverride >= 0 && mpc.InternalValueOverride <= 1)
                                                {
                                                    mpc.NormalizedValue = mpc.InternalValueOverride;
                                                }
                                                else if ((CircularProgressControlMode)e.NewValue == CircularProgressControlMode.Percent)
                                                    mpc.NormalizedValue = (mpc.Value - mpc.Minimum) / (mpc.Maximum - mpc.Minimum);
                                                mpc.HandleIsRunningChanged(mpc.IsRunning);
                                            }));
        /// <summary>
        /// Gets or sets the operating Mode.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Set whether the control operates as endlessly rotating or if the control angle is based on Value.")]
        public CircularProgressControlMode Mode
        {
            get { return (CircularProgressControlMode)GetValue(ModeProperty); }
            set { SetCurrentValue(ModeProperty, value); }
        }

        /// <summary>
        /// Read-only so that only the control sets it; it carries the angle fraction the template
        /// renders.
        /// </summary>
        private static readonly DependencyPropertyKey NormalizedValuePropertyKey =
            DependencyProperty.RegisterReadOnly("NormalizedValue", typeof(double), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(0.0));

        /// <summary>
        /// The template reads this angle fraction, normally between 0 and 1, through this property.
        /// </summary>
        internal static readonly DependencyProperty NormalizedValueProperty = NormalizedValuePropertyKey.DependencyProperty;
        internal double NormalizedValue
        {
            get { return (double)GetValue(NormalizedValueProperty); }
            set { SetValue(NormalizedValuePropertyKey, value); }
        }


        /// <summary>
        /// Identifies the ProgressBrush dependency property.
        /// </summary>
        public static readonly DependencyProperty ProgressBrushProperty =
            DependencyProperty.Register("ProgressBrush", typeof(Brush), typeof(CircularProgressControl));
        /// <summary>
        /// Gets or sets the progress Brush for the progress control.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Sets the Brush used for rendering progress indicator.")]
        public Brush ProgressBrush
        {
            get { return (Brush)GetValue(ProgressBrushProperty); }
            set { SetCurrentValue(ProgressBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the Radius dependency property.
        /// </summary>
        private static readonly DependencyPropertyKey RadiusPropertyKey =
            DependencyProperty.RegisterReadOnly("Radius", typeof(double), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(0.0));
        /// <summary>
        /// Gets the radius/size of the Progress Control
        /// </summary>
        public static DependencyProperty RadiusProperty = RadiusPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the radius/size of the Progress Control.
        /// </summary>
        [Browsable(false)]
        public double Radius
        {
            // Equals half of the smaller rendered side, rounded down to whole pixels, and is set
            // only by SetDimensions.
            get { return (double)GetValue(RadiusProperty); }
            private set { SetValue(RadiusPropertyKey, value); }
        }

        /// <summary>
        /// Identifies the RotationSpeedMultiplier dependency property.
        /// </summary>
        public static readonly DependencyProperty RotationSpeedMultiplierProperty =
            DependencyProperty.Register("RotationSpeedMultiplier", typeof(double), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(1.0, (s, e) =>
                                        {
                                            ((CircularProgressControl)s).UpdateRotationRate((double)e.OldValue, (double)e.NewValue);
                                        }, (s, v) =>
                                        {
                                            // A multiplier of exactly 0 is coerced to 0.00001,
                                            // which nearly stops the rotation, rather than passing
                                            // 0 on as the storyboard speed ratio.
                                            double val = (double)v;
                                            if (val == 0)
                                                val = 0.00001;
                                            return val;
                                        }));
        /// <summary>
        /// Gets or sets the double value that indicates the rotation speed for the Type set to Endless.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Use to control the speed of rotation when Mode is Endless. Values greater than 1 speed up, less than 1 slow down.")]
        public double RotationSpeedMultiplier
        {
            get { return (double)GetValue(RotationSpeedMultiplierProperty); }
            set { SetValue(RotationSpeedMultiplierProperty, value); }
        }


        /// <summary>
        /// Identifies the Type dependency property.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
            DependencyProperty.Register("Type", typeof(CircularProgressControlType), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(CircularProgressControlType.Dot,
                                            (s, e) =>
                                            {
                                                ((CircularProgressControl)s).HandleTypeChanged((CircularProgressControlType)e.NewValue);
                                            }));
        /// <summary>
        /// Gets or sets the Type for the progress control.
        /// </summary>
        [Description("Determines the look and feel of the progress control."), Browsable(true), Category("Progress Control")]
        public CircularProgressControlType Type
        {
            // The default is Dot; changing Type while running restarts the storyboard after the
            // template switch.
            get { return (CircularProgressControlType)GetValue(TypeProperty); }
            set { SetCurrentValue(TypeProperty, value); }
        }


        /// <summary>
        /// Identifies the ValueStringFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueStringFormatProperty =
            DependencyProperty.Register("ValueStringFormat", typeof(string), typeof(CircularProgressControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the optional string format for the value when DisplayValue is set.
        /// </summary>
        [Browsable(true), Category("Progress Control"), Description("Optional format for Value when DisplayValue is true.")]
        public string ValueStringFormat
        {
            get { return (string)GetValue(ValueStringFormatProperty); }
            set { SetCurrentValue(ValueStringFormatProperty, value); }
        }


        #endregion

        #region Internal implementation

        #region Private fields
        /// <summary>
        /// Reentrancy guard: setting InnerRadius inside SetDimensions triggers coercion and could
        /// call back into sizing.
        /// </summary>
        private bool _SettingDimensions;
        /// <summary>
        /// Half the width of the widest expected value text, measured in OnApplyTemplate; it stays
        /// 0 until a ValueTextBlock template part exists.
        /// </summary>
        private double _MinInnerRadius;
        private Storyboard _IsRunningStoryboard;
        /// <summary>
        /// A value between 0 and 1 when InnerRadius was given as a fraction of Radius; otherwise 0.
        /// </summary>
        private double _RelativeInnerRadius;
        #endregion

        #region Base overrides
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The text is measured using Maximum, the widest value it is assumed to show, to find
            // the smallest inner radius that leaves room for it.
            TextBlock tb = this.GetTemplateChild("ValueTextBlock") as TextBlock;
            if (tb != null)
            {
                string value;
                // A format string must accept Maximum as argument 0; one that does not will throw
                // a FormatException here.
                if (ValueStringFormat != null)
                {
                    value = string.Format(ValueStringFormat, Maximum);
                }
                else
                {
                    value = Maximum.ToString();
                }
                tb.Text = value;
                // A collapsed element measures as zero size, so the text block is made visible
                // just for the measurement.
                if (tb.Visibility == Visibility.Collapsed)
                    tb.Visibility = Visibility.Visible;
                tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                _MinInnerRadius = tb.DesiredSize.Width / 2;
                // Clearing, rather than restoring Collapsed, lets the template's own value or
                // trigger take over the visibility again.
                tb.ClearValue(UIElement.VisibilityProperty);
                // From here on the text follows Value live; the Maximum text above was used only
                // for measuring.
                Binding b = new Binding("Value")
                {
                    Source = this,
                    StringFormat = ValueStringFormat,
                };
                tb.SetBinding(TextBlock.TextProperty, b);
            }
            // Before the first layout RenderSize is zero; OnRenderSizeChanged will size the
            // control later.
            if (RenderSize.Height > 0)
            {
                SetDimensions(RenderSize);
            }
            // IsRunning and Endless set before the template existed found no AnimatingControl, so
            // the rotation starts here.
            HandleIsRunningChanged(IsRunning);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // In Percent mode, or when no override is set, the angle is Value's share of the
            // range. For example, Value 25 with Minimum 0 and Maximum 100 gives 0.25. If Maximum
            // equals Minimum the division gives NaN or infinity.
            if (Mode == CircularProgressControlMode.Percent || double.IsNaN(InternalValueOverride))
                NormalizedValue = (newValue - Minimum) / (Maximum - Minimum);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Every size change recomputes Radius, the relative inner radius and the square grid.
            SetDimensions(sizeInfo.NewSize);
        }

        private void SetDimensions(Size size)
        {
            // Setting InnerRadius below can lead back here through property callbacks; the flag
            // keeps this to a single pass.
            if (_SettingDimensions)
                return;
            _SettingDimensions = true;
            try
            {
                double width = size.Width;
                double height = size.Height;
                // For example, a 101 by 60 size gives a Radius of 30; the square uses the smaller
                // side, rounded down, so it never exceeds the control.
                double radius = Math.Floor(Math.Min(width, height)) / 2;
                Radius = radius;
                if (_RelativeInnerRadius > 0 && _RelativeInnerRadius < 1)
                {
                    // A fractional InnerRadius is rescaled here, because its coercion is bypassed
                    // while _SettingDimensions is set.
                    InnerRadius = _RelativeInnerRadius * radius;
                }
                // The inner cutoff is capped at the outer radius.
                if (InnerRadius > Radius)
                    InnerRadius = Radius;
                Grid square = this.GetTemplateChild("SquareGrid") as Grid;
                if (square != null)
                {
                    // The template's SquareGrid is forced to a 2×Radius square so the circle is
                    // never stretched into an ellipse.
                    square.Width = square.Height = 2 * radius;
                }
            }
            finally
            {
                _SettingDimensions = false;
            }
        }

        private void HandleTypeChanged(CircularProgressControlType newType)
        {
            // Runs at ContextIdle so the new Type's AnimatingControl template is applied before
            // its storyboard is looked up.
            if (IsRunning && Mode == CircularProgressControlMode.Endless)
            {
                // It seems we need to give it a bit time to update animated control if it got changed just now.
                this.Dispatcher.BeginInvoke((Action)BeginIsRunningStoryboard, System.Windows.Threading.DispatcherPriority.ContextIdle);
            }
        }

        private void HandleIsRunningChanged(bool isRunning)
        {
            // Leaving either condition stops rotation, so an IsRunning of true has no effect in
            // Percent mode.
            if (isRunning && Mode == CircularProgressControlMode.Endless)
            {
                BeginIsRunningStoryboard();
            }
            else
            {
                StopIsRunningStoryboard();
            }
        }

        private void BeginIsRunningStoryboard()
        {
            // A running storyboard is stopped first so that two rotations are never active at once
            // after a Type change.
            if (_IsRunningStoryboard != null)
                _IsRunningStoryboard.Stop();
            Control animatingControl = this.GetTemplateChild("AnimatingControl") as Control;
            if (animatingControl == null)
                return;
            // The animating control is collapsed while not running or in Percent mode, so its
            // template, where the storyboard's Rotator lives, may not be built yet.
            animatingControl.ApplyTemplate();
            // The storyboard comes from the animating control's resources, so each Type's template
            // supplies its own rotation.
            _IsRunningStoryboard = animatingControl.TryFindResource("IsRunningStoryboard") as Storyboard;
            if (_IsRunningStoryboard == null)
                return;
            // Begun as controllable with AnimatingControlTemplate as the name scope, which is
            // required for the SetSpeedRatio and Stop calls that follow.
            _IsRunningStoryboard.Begin(animatingControl, AnimatingControlTemplate, true);
            // The speed is reapplied on every start, because a new Begin runs at the storyboard's
            // own speed.
            _IsRunningStoryboard.SetSpeedRatio(animatingControl, RotationSpeedMultiplier);
        }

        private void StopIsRunningStoryboard()
        {
            if (_IsRunningStoryboard == null)
                return;
            Control animatingControl = this.GetTemplateChild("AnimatingControl") as Control;
            // Stop must use the same target that was passed to Begin, or the controllable
            // storyboard is not stopped.
            _IsRunningStoryboard.Stop(animatingControl);
            _IsRunningStoryboard = null;
        }

        private void UpdateRotationRate(double oldMultiplier, double newMultiplier)
        {
            Control animatingControl = this.GetTemplateChild("AnimatingControl") as Control;
            if (animatingControl == null)
                return;
            // Only a running storyboard is adjusted; a later start reads RotationSpeedMultiplier
            // again.
            if (_IsRunningStoryboard != null)
            {
                _IsRunningStoryboard.SetSpeedRatio(animatingControl, newMultiplier);
            }
        }
        #endregion

        #endregion
    }
}
