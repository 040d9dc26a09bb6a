using System;
using System.Windows;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// A StackPanel that stretches its children in a title-sake fashion to fill the
    /// entire panel width or height.
    /// </summary>
    public class StretchingStackPanel:Panel
    {
        #region Properties

        /// <summary>
        /// AffectsMeasure makes a change of orientation lay out the children again.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(StretchingStackPanel), new FrameworkPropertyMetadata(Orientation.Horizontal,
                FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            // SetCurrentValue keeps bindings and styles on Orientation in place.
            set { SetCurrentValue(OrientationProperty, value); }
        }
        #endregion

        #region Methods

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Orientation == Orientation.Horizontal)
                return MeasureHorizontal(availableSize);
            return MeasureVertical(availableSize);
        }

        private Size MeasureHorizontal(Size availableSize)
        {
            var measuredChildCount = 0;

            var usedWidth = 0.0;

            var maxDesiredHeight = 0.0;
            // MaxValue serves as an "unconstrained" marker, so a child that reports MaxValue wants
            // to stretch and is sized again later.
            var effectiveChildSize = new Size(Double.MaxValue, Double.MaxValue);

            // See how much width the children want to take up
            foreach (UIElement child in Children)
            {
                child.Measure(effectiveChildSize);

                // If the child returned Width or Height in its DesiredSize the user specified a Width or
                // Height property for it, so we will not take that into account when calculating how much
                // space the other children want.
                if (child.DesiredSize.Width != Double.MaxValue && child.DesiredSize.Height != Double.MaxValue)
                {
                    usedWidth += child.DesiredSize.Width;
                    maxDesiredHeight = Math.Max(maxDesiredHeight, child.DesiredSize.Height);
                    measuredChildCount++;
                }
            }

            var totalChildCount = Children.Count;

            // Returns at once when fixed children already overflow, or when every child has a
            // finite size and none stretches.
            if (usedWidth > availableSize.Width || (measuredChildCount == totalChildCount && (!Double.IsPositiveInfinity(usedWidth) && !Double.IsPositiveInfinity(maxDesiredHeight))))
                return new Size(usedWidth, maxDesiredHeight);

            // If the height constraint is infinite (we are in a ScrollpViewer) we use the MinHeight
            // of the ItemsControl that owns us, if it has been set
            var stackHeight = Double.IsPositiveInfinity(availableSize.Height)
                ? Double.MaxValue
                : availableSize.Height;

            // Divide the remain width up among the children that haven't yet been measured
            var pieWidth = (availableSize.Width - usedWidth) / (totalChildCount - measuredChildCount);

            // An infinite width gives an infinite share, so the owner's MinWidth or MinHeight
            // bounds the size if set; with none of these, the panel measures from child sizes or
            // the base panel.
            if (Double.IsPositiveInfinity(pieWidth))
            {
                var itemsControl = ItemsControl.GetItemsOwner(this);
                if (itemsControl != null && itemsControl.MinWidth > 0)
                {
                    pieWidth = Math.Max(0.0, (itemsControl.MinWidth - usedWidth) / (totalChildCount - measuredChildCount));
                }
                else
                {
                    if (Double.IsInfinity(availableSize.Height))
                    {
                        if (itemsControl != null && itemsControl.MinHeight > 0)
                        {
                            pieWidth = Double.MaxValue;
                            stackHeight = itemsControl.MinHeight;
                        }
                        else
                        {
                            // Height and width are not constrained
                            // there is no meaningful way to measure ourselves
                            if (!Double.IsInfinity(usedWidth) && !Double.IsInfinity(maxDesiredHeight))
                                return new Size(usedWidth, maxDesiredHeight);

                            return base.MeasureOverride(availableSize);
                        }
                    }
                    else
                    {
                        pieWidth = Double.MaxValue;
                    }
                }
            }

            effectiveChildSize = new Size(pieWidth, stackHeight);
            usedWidth = 0.0;
            maxDesiredHeight = 0.0;

            // Remeasure all the children that didn't supply an explicit Height and Width in their DesiredSize
            foreach (UIElement child in Children)
            {
                // Only stretching children are measured again; fixed ones keep their first
                // DesiredSize.
                if (child.DesiredSize.Width == Double.MaxValue || child.DesiredSize.Height == Double.MaxValue)
                    child.Measure(effectiveChildSize);

                usedWidth += child.DesiredSize.Width;
                maxDesiredHeight = Math.Max(child.DesiredSize.Height, maxDesiredHeight);
            }

            return new Size(usedWidth, maxDesiredHeight);
        }

        private Size MeasureVertical(Size availableSize)
        {
            var measuredChildCount = 0;

            var usedHeight = 0.0;
            var maxDesiredWidth = 0.0;
            var effectiveChildSize = new Size(Double.MaxValue, Double.MaxValue);

            foreach (UIElement child in Children)
            {
                child.Measure(effectiveChildSize);

                // If the child returned Width or Height in its DesiredSize the user specified a Width or
                // Height property for it, so we will not take that into account when calculating how much
                // space the other children want.
                if (child.DesiredSize.Width != Double.MaxValue && child.DesiredSize.Height != Double.MaxValue)
                {
                    usedHeight += child.DesiredSize.Height;
                    maxDesiredWidth = Math.Max(maxDesiredWidth, child.DesiredSize.Width);
                    measuredChildCount++;
                }
            }

            var totalChildCount = Children.Count;

            if (usedHeight > availableSize.Height || (measuredChildCount == totalChildCount && (!Double.IsPositiveInfinity(maxDesiredWidth) && !Double.IsPositiveInfinity(usedHeight))))
                return new Size(maxDesiredWidth, usedHeight);

            // Divide the remain width up among the children that haven't yet been measured
            var pieHeight = (availableSize.Height - usedHeight) / (totalChildCount - measuredChildCount);

            // If the width constraint is infinite (we are in a ScrollpViewer) we use the MinWidth
            // of the ItemsControl that owns us, if it has been set
            var stackWidth = Double.IsInfinity(availableSize.Width)
                ? Double.MaxValue
                : availableSize.Width;

            // The same fallback as the horizontal case, with width and height swapped.
            if (Double.IsPositiveInfinity(pieHeight))
            {
                var itemsControl = ItemsControl.GetItemsOwner(this);
                if (itemsControl != null && itemsControl.MinHeight > 0)
                {
                    pieHeight = Math.Max(0.0, (itemsControl.MinHeight - usedHeight) / (totalChildCount - measuredChildCount));
                }
                else
                {
                    if (Double.IsInfinity(availableSize.Width))
                    {
                        if (itemsControl != null && itemsControl.MinWidth > 0)
                        {
                            stackWidth = itemsControl.MinWidth;
                            pieHeight = Double.MaxValue;
                        }
                        else
                            // Height and width are not constrained
                            // there is no meaningful way to measure ourselves
                            return base.MeasureOverride(availableSize);
                    }
                    else
                    {
                        pieHeight = Double.MaxValue;
                    }
                }
            }

            effectiveChildSize = new Size(stackWidth, pieHeight);
            maxDesiredWidth = 0.0;
            usedHeight = 0.0;

            // Remeasure all the children that didn't supply an explicit Height and Width in their DesiredSize
            foreach (UIElement child in Children)
            {
                if (child.DesiredSize.Width == Double.MaxValue || child.DesiredSize.Height == Double.MaxValue)
                    child.Measure(effectiveChildSize);

                usedHeight += child.DesiredSize.Height;
                maxDesiredWidth = Math.Max(child.DesiredSize.Width, maxDesiredWidth);
            }

            return new Size(maxDesiredWidth, usedHeight);
        }

        /// <summary>
        /// Children get their desired size, laid end to end and centered across the other axis;
        /// extra space is not shared out here.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var usedWidth = 0.0;
            var maxHeight = 0.0;

            if (Orientation == Orientation.Horizontal)
            {
                var xPos = 0.0;

                foreach (UIElement child in Children)
                {
                    // Vertically center in slot
                    var yPos = Math.Max(0, (finalSize.Height - child.DesiredSize.Height) / 2);

                    child.Arrange(new Rect(xPos, yPos, child.DesiredSize.Width, child.DesiredSize.Height));

                    xPos += child.DesiredSize.Width;
                    maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
                    usedWidth += child.DesiredSize.Width;
                }
            }
            else
            {
                var yPos = 0.0;

                foreach (UIElement child in Children)
                {
                    // Horizontally center in slot
                    var xPos = Math.Max(0, (finalSize.Width - child.DesiredSize.Width) / 2);

                    child.Arrange(new Rect(xPos, yPos, child.DesiredSize.Width, child.DesiredSize.Height));

                    yPos += child.DesiredSize.Height;
                    maxHeight += child.DesiredSize.Height;
                    usedWidth = Math.Max(usedWidth, child.DesiredSize.Width);
                }
            }

            return new Size(usedWidth, maxHeight);
        }

        #endregion
    }
}
