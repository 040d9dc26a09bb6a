/*
 * Draws a tree node's connector lines on the adorner layer. There is one vertical line below the
 * node's expander and a one-unit horizontal line to each child container that is realized and
 * visible. Attach and RemoveFromLayer pair the joining of the layer with the scroll and
 * visible-window subscriptions. A non-null layer field marks that state, and the node's visibility
 * toggles it. Scrolling redraws at once, while visible-window changes queue the redraw for idle
 * time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class RootLineAdorner : Adorner, IRootLineAdorner
    {
        /// <summary>
        /// Adorned node; it supplies the expander, the items host, the child items and the parent
        /// table's scroll viewer.
        /// </summary>
        private readonly AdvTreeNode _Node;
        /// <summary>
        /// Non-null only while this adorner is in a layer and subscribed to scroll and window
        /// events.
        /// </summary>
        private AdornerLayer _AdornerLayer;
        protected Brush HorizontalBrush;
        protected Brush VerticalBrush;
        

        /// <summary>
        /// Not hit-test visible, so mouse input reaches the node underneath; the adorner joins a
        /// layer at once if the node has one.
        /// </summary>
        public RootLineAdorner(AdvTreeNode adornedNode)
            : base(adornedNode)
        {
            SnapsToDevicePixels = true;
            IsHitTestVisible = false;
            _Node = adornedNode;
            CreateBrushes();
            Attach();
        }

        /// <summary>
        /// Uses black when a resource is not a Brush, then freezes both brushes so they can no
        /// longer be changed.
        /// </summary>
        protected virtual void CreateBrushes()
        {
            HorizontalBrush = FindResource(AdvTreeNode.HorizontalRootLineStrokeKey) as Brush;
            if (HorizontalBrush == null)
            {
                HorizontalBrush = Brushes.Black;
            }
            VerticalBrush = FindResource(AdvTreeNode.VerticalRootLineStrokeKey) as Brush;
            if (VerticalBrush == null)
            {
                VerticalBrush = Brushes.Black;
            }
            HorizontalBrush.Freeze();
            VerticalBrush.Freeze();
        }

        /// <summary>
        /// Listens to the node's visibility, then joins the adorner layer unless already attached
        /// or no layer is found yet; the visibility handler calls it again later.
        /// </summary>
        public virtual void Attach()
        {
            // Removing before adding keeps a single subscription, because the constructor and the
            // visibility handler both call this method.
            _Node.IsVisibleChanged -= HandleNodeIsVisibleChanged;
            _Node.IsVisibleChanged += HandleNodeIsVisibleChanged;
            if (_AdornerLayer == null)
            {
                // A null result means the node has no adorner layer above it yet, so nothing is
                // subscribed and a later call retries.
                _AdornerLayer = AdornerLayer.GetAdornerLayer(_Node);
                if (_AdornerLayer != null)
                {
                    _AdornerLayer.Add(this);
                    _Node.ParentTable.ScrollViewer.ScrollChanged += HandleParentScrollViewerScrollChanged;
                    // Passing true delivers the event even when another handler has already marked
                    // it handled.
                    _Node.AddHandler(HierarchicalVirtualizingStackPanel.VisibleWindowChangedEvent, new RoutedEventHandler(HandlePanelVisibleWindowChanged), true);
                }
            }
        }

        /// <summary>
        /// Undoes what Attach subscribed, the visibility handler included; repeated calls do no
        /// harm.
        /// </summary>
        public virtual void Detatch()
        {
            _Node.IsVisibleChanged -= HandleNodeIsVisibleChanged;
            RemoveFromLayer();
        }

        /// <summary>
        /// Leaves the visibility handler in place and clears the layer field so that Attach can
        /// join again.
        /// </summary>
        private void RemoveFromLayer()
        {
            if (_AdornerLayer != null)
            {
                _AdornerLayer.Remove(this);
                _Node.ParentTable.ScrollViewer.ScrollChanged -= HandleParentScrollViewerScrollChanged;
                // A new delegate to the same method and target matches the one that was added, so
                // the handler is removed.
                _Node.RemoveHandler(HierarchicalVirtualizingStackPanel.VisibleWindowChangedEvent, new RoutedEventHandler(HandlePanelVisibleWindowChanged));
                _AdornerLayer = null;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Figure out our vertical start position
            var verticalStart = _Node.Expander.TranslatePoint(new Point(_Node.Expander.ActualWidth / 2, _Node.Expander.ActualHeight + 2), _Node);
            var horizontalEnd = new Point();

            var host = _Node.ItemsHost as HierarchicalVirtualizingStackPanel;
            if (host == null)
                return;
            if (!_Node.IsLoaded)
                return;

            // Paint the horizontal portion of existing child nodes
            for (var i = host.FirstVisibleIndex; i <= host.LastVisibleIndex; i++)
            {
                var childNode = (AdvTreeNode) host.ContainerFromIndex(i, false);
                // Skips indexes without a container, and containers with zero width that have not
                // been laid out yet.
                if (childNode == null || childNode.ActualWidth == 0)
                    continue;

                // Get our start and end points
                if (childNode.HasItems && childNode.Expander != null)
                    horizontalEnd = childNode.Expander.TranslatePoint(new Point(0, childNode.Expander.ActualHeight / 2), _Node);
                else
                    horizontalEnd = childNode.TranslatePoint(new Point(0, childNode.HeaderHeight / 2), _Node);

                // Leaf lines begin past the child's indent: a leaf at X 20 with Indent 16 starts
                // at 36 and runs to the vertical line.
                var start = new Point(childNode.HasItems ? horizontalEnd.X : horizontalEnd.X + childNode.Indent, horizontalEnd.Y);
                var end = new Point(verticalStart.X, horizontalEnd.Y);

                // Establish rect to paint
                var rect = new Rect(start, end);
                rect.Height = 1;
                drawingContext.DrawRectangle(HorizontalBrush, null, rect);
            }

            // When more items follow the last visible one, the vertical line runs to the node's
            // bottom edge instead of stopping at the last drawn child.
            if (horizontalEnd.Y < _Node.ActualHeight && host.LastVisibleIndex < _Node.Items.Count - 1)
                horizontalEnd = new Point(verticalStart.X, _Node.ActualHeight);

            // See where the line should extend to.
            var verticalEnd = new Point(verticalStart.X, horizontalEnd.Y);

            var verticalRect = new Rect(verticalStart, verticalEnd);
            verticalRect.Width = 1;
            drawingContext.DrawRectangle(VerticalBrush, null, verticalRect);
        }

        private void HandlePanelVisibleWindowChanged(object sender, RoutedEventArgs e)
        {
            // Queues the redraw at ApplicationIdle priority, after pending layout, so the child
            // positions read in OnRender are current.
            Dispatcher.BeginInvoke(new Action(InvalidateVisual), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Scrolling moves the children relative to the node, so the lines are drawn again.
        /// </summary>
        private void HandleParentScrollViewerScrollChanged(object sender, RoutedEventArgs e)
        {
            InvalidateVisual();
        }

        private void HandleNodeIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While hidden the adorner leaves the layer but keeps this handler, so showing the
            // node attaches it again.
            if ((bool) e.NewValue)
                Attach();
            else
                RemoveFromLayer();
        }
    }
}
