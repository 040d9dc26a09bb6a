/*
 * Virtualizing panel for the AdvGrid that implements IScrollInfo with vertical scrolling counted
 * in items rather than pixels. The extent is the grid's item count, the viewport is the number of
 * visible containers, and vertical offsets are item positions. On initialisation it finds the
 * owning AdvGrid and subscribes to its item changes to keep the extent current. Each measure pass
 * updates the viewport width, the extent width and the viewport height from the base measurement,
 * and each offset setter clamps into range, refreshes the ScrollOwner and requests a new measure.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Timers;
    using System.Windows.Threading;

    [DesignTimeVisible(false)]
    public class VirtualizingGridPanel : HierarchicalVirtualizingStackPanel, IRootHierarchicalVirtualizingPanel, IScrollInfo
    {
        private AdvGrid _ParentGrid;

        public bool IsMeasuring { get; set; }

        /// <summary>
        /// Requires OnInitialized to have found an AdvGrid owner, because _ParentGrid is used
        /// without a null check.
        /// </summary>
        public VirtualizingMode VirtualizingMode
        {
            get { return this._ParentGrid.VirtualizingMode; }
        }

        /// <summary>
        /// Counts the child items of the item's container when that container is an ItemsControl
        /// with items; an ungenerated container or one without items gives 0.
        /// </summary>
        public int GetItemFullExtent(object item)
        {
            ItemsControl control = this._ParentGrid.ItemContainerGenerator.ContainerFromItem(item) as ItemsControl;
            if (control != null && control.HasItems)
                return control.Items.Count;
            return 0;
        }

        /// <summary>
        /// Scrolls the least amount needed to show the item and returns that amount, or 0 if it is
        /// already visible. Example with offset 10, viewport 5 and extent 100: index 3 gives delta
        /// -7 and offset 3, while index 20 gives (20 + 1) - 15 = 6 and offset 16, making item 20
        /// the last visible one. Both directions are clamped so the offset never goes below 0 and
        /// the viewport never ends past the extent.
        /// </summary>
        public double BringIntoView(int index)
        {
            double delta = 0.0;
            if (index < this.VerticalOffset)
            {
                delta = index - this.VerticalOffset;
                if (this.VerticalOffset + delta < 0)
                {
                    delta = -this.VerticalOffset;
                }
            }
            else if ((index + 1) > (this.VerticalOffset + this.ViewportHeight))
            {
                delta = (index + 1) - (this.VerticalOffset + this.ViewportHeight);
                if ((this.VerticalOffset + this.ViewportHeight + delta) > this.ExtentHeight)
                {
                    delta = this.ExtentHeight - (this.VerticalOffset + this.ViewportHeight);
                }
            }
            if (delta != 0)
            {
                this.SetVerticalOffset(this.VerticalOffset + delta);
            }
            return delta;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this._ParentGrid = ItemsControl.GetItemsOwner(this) as AdvGrid;
            if (this._ParentGrid != null)
            {
                // The extent is counted in items, one row each, taken when the panel is
                // initialised and kept current as items change.
                this.ExtentHeight = this._ParentGrid.Items.Count;
                this._ParentGrid.ItemsChanged += new ItemsChangedRoutedEventHandler(this.HandleParentGridItemsChanged);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The viewport width is set before the base measure and the extent width after, since
            // only the latter depends on the measured size.
            this.UpdateViewportWidth(availableSize.Width);
            Size measureOverride = base.MeasureOverride(availableSize);
            // The viewport height is a count of containers. If they fill less than the available
            // height, it is scaled up: 10 containers measuring 200 pixels in 300 available gives
            // 15. Infinite available height and a zero measured height skip the scaling.
            double height = this.VisibleContainerCount;
            if (!double.IsPositiveInfinity(availableSize.Height) && (availableSize.Height > measureOverride.Height) && (measureOverride.Height > 0.0))
            {
                height *= availableSize.Height / measureOverride.Height;
            }
            this.UpdateExtentWidth(measureOverride.Width);
            this.UpdateViewportHeight(height);
            return measureOverride;
        }

        private void HandleParentGridItemsChanged(object sender, ItemsChangedRoutedEventArgs e)
        {
            NotifyCollectionChangedAction action = e.OriginalArgs.Action;
            // The extent follows the current item count on every item change.
            this.UpdateExtentHeight(this._ParentGrid.Items.Count);
            // A Reset needs nothing more, because the count above already reflects the new items.
            if (action == NotifyCollectionChangedAction.Reset) return;
            DependencyObject originalSource = e.OriginalSource as DependencyObject;
            if (action == NotifyCollectionChangedAction.Add)
            {
                return;
            }
            if (action == NotifyCollectionChangedAction.Remove)
            {
                return;
            }
        }

        /// <summary>
        /// Each Update helper writes and refreshes the ScrollOwner only on a real change, so
        /// repeated measures with the same sizes cause no extra scroll info updates.
        /// </summary>
        protected void UpdateExtentHeight(double height)
        {
            if (this.ExtentHeight != height)
            {
                this.ExtentHeight = height;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        protected void UpdateViewportHeight(double height)
        {
            if (this.ViewportHeight != height)
            {
                this.ViewportHeight = height;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        protected void UpdateExtentWidth(double width)
        {
            if (this.ExtentWidth != width)
            {
                this.ExtentWidth = width;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }

        protected void UpdateViewportWidth(double width)
        {
            if (this.ViewportWidth != width)
            {
                this.ViewportWidth = width;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
            }
        }
        /// <summary>
        /// ScrollViewer assigns itself here when it uses this panel as its IScrollInfo; the Update
        /// helpers and setters skip the refresh while it is null.
        /// </summary>
        public ScrollViewer ScrollOwner { get; set; }

        public bool CanHorizontallyScroll { get; set; }
        public bool CanVerticallyScroll { get; set; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; set; }
        public double ExtentHeight { get; private set; }
        public double ExtentWidth { get; private set; }
        public double ViewportHeight { get; private set; }
        public double ViewportWidth { get; private set; }

        /// <summary>
        /// Line and wheel steps move one item, and page steps move by the viewport height, all
        /// going through SetVerticalOffset for clamping.
        /// </summary>
        public void LineUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 1);
        }

        public void LineDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 1);
        }

        public void PageUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - this.ViewportHeight);
        }

        public void PageDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + this.ViewportHeight);
        }

        public void MouseWheelUp()
        {
            this.SetVerticalOffset(this.VerticalOffset - 1);
        }

        public void MouseWheelDown()
        {
            this.SetVerticalOffset(this.VerticalOffset + 1);
        }

        public void LineLeft()
        {
        }

        public void LineRight()
        {
        }

        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return new Rect();
        }

        public void MouseWheelLeft()
        {
        }

        public void MouseWheelRight()
        {
        }

        public void PageLeft()
        {
        }

        public void PageRight()
        {
        }

        /// <summary>
        /// Negative offsets, or content that fits, give 0; otherwise the offset is capped so the
        /// viewport ends at the extent. Example: extent 500, viewport 300 and offset 250 becomes
        /// 200.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            if ((offset < 0) || (this.ViewportWidth >= this.ExtentWidth))
            {
                offset = 0;
            }
            else if ((offset + this.ViewportWidth) > this.ExtentWidth)
            {
                offset = this.ExtentWidth - this.ViewportWidth;
            }
            if (this.HorizontalOffset != offset)
            {
                this.HorizontalOffset = offset;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Use this rather than the public VerticalOffset setter, which assigns without clamping,
        /// refreshing or re-measuring. Example: extent 100, viewport 15 and offset 90 becomes 85,
        /// and any offset on a list shorter than the viewport becomes 0.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            if ((offset < 0) || (this.ViewportHeight >= this.ExtentHeight))
            {
                offset = 0;
            }
            else if ((offset + this.ViewportHeight) > this.ExtentHeight)
            {
                offset = this.ExtentHeight - this.ViewportHeight;
            }
            if (this.VerticalOffset != offset)
            {
                this.VerticalOffset = offset;
                if (this.ScrollOwner != null)
                {
                    this.ScrollOwner.InvalidateScrollInfo();
                }
                // Re-measuring lets the panel lay out again for the new offset and recompute the
                // viewport.
                this.InvalidateMeasure();
            }
        }
    }
}
