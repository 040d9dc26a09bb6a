/*
 * Items control that lists property grid properties, wrapping each non-UIElement item in a
 * PropertyGridItem. It keeps a grid line position between the name and value columns in two forms:
 * GridLinePosition in pixels, and a fraction of the width to the right of the parent grid's
 * InnerLeftMargin. Scroll viewer resizes and changes to HasItems recompute the pixels from the
 * fraction, while a new pixel value recomputes the fraction. It also tracks the selected item
 * through routed Selected and Unselected events, so focus entering the control is passed to that
 * item. OnApplyTemplate must run before the scroll helpers and before containers are prepared,
 * since it finds the parent grid and the ScrollViewer part.
 */
namespace DevComponents.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;
    using System.ComponentModel;

    [DesignTimeVisible(false)]
    public class PropertyGridItemsControl : ItemsControl
    {
        private ScrollViewer _ScrollViewer;
        private PropertyGridItem _SelectedItem;

        /// <summary>
        /// Read-only outside this assembly because only the internal setter writes it; the change
        /// callback keeps the fraction in step with the pixel value.
        /// </summary>
        private static readonly DependencyPropertyKey GridLinePositionPropertyKey = DependencyProperty.RegisterReadOnly(
        "GridLinePosition", typeof(double), typeof(PropertyGridItemsControl), new UIPropertyMetadata(0.0, (s, e) =>
        {
            ((PropertyGridItemsControl)s).HandleGridLinePositionChanged((double)e.OldValue, (double)e.NewValue);
        }));

        public static readonly DependencyProperty GridLinePositionProperty = GridLinePositionPropertyKey.DependencyProperty;

        static PropertyGridItemsControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGridItemsControl),
                     new FrameworkPropertyMetadata(typeof(PropertyGridItemsControl)));
        }

        /// <summary>
        /// Starting fraction: with ActualWidth 400 and InnerLeftMargin 20, the line lands at 0.45 ×
        /// 380 + 20 = 191 pixels.
        /// </summary>
        private double _GridLineRelativePosition = 0.45;

        public PropertyGridItemsControl()
        {
            // Passing true for handledEventsToo tracks selection even when something below has
            // already marked the event handled.
            this.AddHandler(PropertyGridItem.SelectedEvent, new RoutedEventHandler(this.HandlePropertyGridItemSelected), true);
            this.AddHandler(PropertyGridItem.UnselectedEvent, new RoutedEventHandler(this.HandlePropertyGridItemUnselected), true);
        }
        public double GridLinePosition
        {
            get { return (double)GetValue(GridLinePositionProperty); }
            internal set { SetValue(GridLinePositionPropertyKey, value); }
        }

        public PropertyGrid ParentPropertyGrid { get; private set; }

        public PropertyGridProperty FirstVisibleProperty
        {
            get { return this.GetFirstVisibleProperty(); }
        }

        public void BringIntoView(PropertyGridProperty property)
        {
            // ContainerFromItem returns null when no container has been generated for the
            // property, for example when it is virtualized away, so nothing scrolls then.
            PropertyGridItem item = (PropertyGridItem)this.ItemContainerGenerator.ContainerFromItem(property);
            if (item != null)
                item.BringIntoView();
        }

        public void ScrollToTop()
        {
            this._ScrollViewer.ScrollToVerticalOffset(0);
        }

        public void BringToTop(PropertyGridProperty property)
        {
            PropertyGridItem item = (PropertyGridItem)this.ItemContainerGenerator.ContainerFromItem(property);
            // Scrolling far down first means the following BringIntoView has to scroll back up to
            // reach the item, which leaves it at the top edge of the viewport.
            this._ScrollViewer.ScrollToVerticalOffset(10000);
            item.BringIntoView();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The parent grid found here is handed to every container in
            // PrepareContainerForItemOverride; until then it is null and the grid line stays at 0.
            this.ParentPropertyGrid = this.GetVisualParent<PropertyGrid>(null, true);
            this._ScrollViewer = this.GetTemplateChild("ScrollViewer") as ScrollViewer;
            if (this._ScrollViewer != null)
            {
                // Each resize reapplies the stored fraction, so the line keeps its proportion as
                // the width changes.
                this._ScrollViewer.SizeChanged += (s, e) =>
                {
                    this.SetGridLinePositionFromRelativePosition();
                };
            }
            
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Gaining or losing items recomputes the line; when there are no items it is set to 0.
            if (e.Property == HasItemsProperty)
            {
                this.SetGridLinePositionFromRelativePosition();
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // UIElement items are shown as they are; every other item gets a PropertyGridItem from
            // GetContainerForItemOverride.
            return item is UIElement;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PropertyGridItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            PropertyGridItem pgItem = element as PropertyGridItem;
            if (pgItem != null)
            {
                pgItem.ParentPropertyGrid = this.ParentPropertyGrid;
                // A property that is already selected is scrolled into view as soon as its
                // container is prepared.
                if (((PropertyGridProperty)item).IsSelected)
                {
                    pgItem.BringIntoView();
                }
            }
        }

        /// <summary>
        /// Marking the event handled and focusing the selected item sends focus to the current row
        /// instead of letting the base behaviour run.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (_SelectedItem != null)
            {
                e.Handled = true;
                _SelectedItem.Focus();
            }
            else
                base.OnGotFocus(e);
        }
        

        private void HandleHasItemsChanged(bool hasItems)
        {
            this.SetGridLinePositionFromRelativePosition();
        }

        private void HandleGridLinePositionChanged(double oldValue, double newValue)
        {
            // Values of 0 or less come from the reset in SetGridLinePositionFromRelativePosition,
            // so they leave the fraction untouched. Example: a position of 191 with margin 20 and
            // width 400 gives (191 - 20) / 380 = 0.45.
            if (this.GridLinePosition > 0)
            {
                double width=this.ActualWidth;
                width -= this.ParentPropertyGrid.InnerLeftMargin;
                _GridLineRelativePosition = (this.GridLinePosition - this.ParentPropertyGrid.InnerLeftMargin) / width;
            }
        }

        private void SetGridLinePositionFromRelativePosition()
        {
            // Setting 0 here does not overwrite the fraction, because the change handler ignores
            // non-positive values, so the old proportion returns when items come back.
            if (this.HasItems == false || this.ParentPropertyGrid == null)
            {
                this.GridLinePosition = 0;
                return;
            }

            double width = this.ActualWidth;
            width -= this.ParentPropertyGrid.InnerLeftMargin;
            
            // Setting the pixel value also triggers the change callback, which computes the same
            // fraction again from it.
            this.GridLinePosition = (this._GridLineRelativePosition * width) + this.ParentPropertyGrid.InnerLeftMargin;
        }

        private PropertyGridProperty GetFirstVisibleProperty()
        {
            foreach (object item in this.Items)
            {
                FrameworkElement container = (FrameworkElement)this.ItemContainerGenerator.ContainerFromItem(item);
                if (container != null)
                {
                    // Returns the first generated container whose top lies below this control's
                    // top edge; a row starting exactly at Y 0 does not count.
                    if (container.TranslatePoint(new Point(), this).Y > 0)
                    {
                        return (PropertyGridProperty)item;
                    }
                }
            }
            return null;
        }

        private void HandlePropertyGridItemSelected(object sender, RoutedEventArgs e)
        {
            this._SelectedItem = (PropertyGridItem)e.OriginalSource;
        }

        private void HandlePropertyGridItemUnselected(object sender, RoutedEventArgs e)
        {
            // Clears only when the unselected item is the tracked one, so an older item's
            // Unselected event arriving after a newer Selected event does not wipe out the new
            // selection.
            if (this._SelectedItem == e.OriginalSource)
                this._SelectedItem = null;
        }

    }
}
