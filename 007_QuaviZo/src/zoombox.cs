/*
 * ZoomBox is a minimap control for the scheduler window's scroll view. OnApplyTemplate picks up
 * that window's ScrollViewer, its SchedulerCanvas content and the PART_ZoomThumb and
 * PART_ZoomCanvas template parts, and only then hooks the events. After each canvas layout update,
 * the thumb is resized and moved to match the visible viewport. Dragging the thumb scrolls the
 * view vertically. InvalidateScale supplies the canvas-to-preview factors used by both paths.
 */
using System;
using System.Windows.Controls.Primitives;

using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace QuaviZo
{
    public class ZoomBox : System.Windows.Controls.Control
    {
        private Thumb zoomThumb;
        private Canvas zoomCanvas;

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }

        public static readonly DependencyProperty ScrollViewerProperty =
          DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ZoomBox));

        private SchedulerCanvas schedulerCanvas;
        private App myApp;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            myApp = System.Windows.Application.Current as App;
            // With no scheduler window, ScrollViewer becomes null and the method returns before
            // any handler is attached, so the control does nothing.
            if (myApp.wschedulerWindow != null)
            {
                    ScrollViewer = myApp.wschedulerWindow.myScrollViewer;
            }
            else ScrollViewer = null;
            if (ScrollViewer == null) return;
            schedulerCanvas = ScrollViewer.Content as SchedulerCanvas;
            // Throws if the scroll content is not a SchedulerCanvas or if either named template
            // part is absent.
            if (schedulerCanvas == null)
                throw new Exception("SchedulerCanvas must not be null!");
            zoomThumb = this.Template.FindName("PART_ZoomThumb", this) as Thumb;
            if (zoomThumb == null)
                throw new Exception("PART_ZoomThumb template is missing!");
            zoomCanvas = this.Template.FindName("PART_ZoomCanvas", this) as Canvas;
            if (zoomCanvas == null)
                throw new Exception("PART_ZoomCanvas template is missing!");
            schedulerCanvas.LayoutUpdated += DesignerCanvas_LayoutUpdated;

            zoomThumb.DragDelta += Thumb_DragDelta;
        }

        void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double scaleX, scaleY, xOffset, yOffset;
            InvalidateScale(out scaleX, out scaleY, out xOffset, out yOffset);

            // Only vertical drag is applied, and dividing by scaleY turns preview pixels into
            // canvas pixels: with a 200-pixel-high preview of a 2000-pixel canvas, scaleY is 0.1,
            // so a 5-pixel drag scrolls by 50.
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + e.VerticalChange / scaleY);
        }

        public void myDesignerCanvas_LayoutUpdated()
        {
            // Clearing and reassigning the VisualBrush background makes the preview pick up the
            // canvas again after each layout change.
            VisualBrush visualBrush = zoomCanvas.Background as VisualBrush;
            if (visualBrush != null)
            {
                zoomCanvas.Background = null;
                zoomCanvas.Background = visualBrush;
            }

            double scaleX, scaleY, xOffset, yOffset;
            InvalidateScale(out scaleX, out scaleY, out xOffset, out yOffset);

            // Thumb size is the viewport scaled into preview space; a 500-wide viewport with
            // scaleX 0.1 gives a 50-wide thumb.
            zoomThumb.Width = ScrollViewer.ViewportWidth * scaleX;
            zoomThumb.Height = ScrollViewer.ViewportHeight * scaleY;

            // The scroll offsets are scaled the same way and added to the centering offsets, so
            // the thumb sits over the visible part of the canvas.
            Canvas.SetLeft(zoomThumb, xOffset + ScrollViewer.HorizontalOffset * scaleX);
            Canvas.SetTop(zoomThumb, yOffset + ScrollViewer.VerticalOffset * scaleY);
        }

        private void DesignerCanvas_LayoutUpdated(object sender, EventArgs e)
        {
            myDesignerCanvas_LayoutUpdated();
        }

        private void InvalidateScale(out double scaleX, out double scaleY, out double xOffset, out double yOffset)
        {
            double canvasWidth = schedulerCanvas.ActualWidth;
            double canvasHeight = schedulerCanvas.ActualHeight;
            double previewWidth = zoomCanvas.ActualWidth;
            double previewHeight = zoomCanvas.ActualHeight;

            // The two axes are scaled separately, so the preview fills the zoom canvas exactly and
            // may stretch the aspect ratio.
            scaleX = previewWidth / canvasWidth;
            scaleY = previewHeight / canvasHeight;

            // Because scale times canvas size equals the preview size, these offsets come out as
            // zero for non-zero canvas sizes.
            xOffset = (previewWidth - scaleX * canvasWidth) / 2;
            yOffset = (previewHeight - scaleY * canvasHeight) / 2;
        }
    }
}
