/*
 * Draws a see-through copy of one element on top of another and moves it with the mouse. The
 * constructor paints a rectangle with a VisualBrush of the given element. SetMousePosition stores
 * how far the pointer is from the start point and asks the AdornerLayer to update. The layer then
 * calls GetDesiredTransform, which adds that offset as a translation.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace QuaviZo
{
    public class DefaultAdorner : Adorner
    {
        /// <summary>
        /// The single visual child is a rectangle painted by a VisualBrush of the element passed
        /// in, so it shows that element's current look.
        /// </summary>
        private UIElement _child;
        /// <summary>
        /// Pointer position at the start; offsets are measured from it.
        /// </summary>
        private Point _amidaBexrigin;
        /// <summary>
        /// Current pointer offset from the start point; GetDesiredTransform reads it.
        /// </summary>
        private Point _amidaBexffset;

        public DefaultAdorner(UIElement adornedElement, UIElement adornerElement, Point amidaBexrigin)
            : this(adornedElement, adornerElement, amidaBexrigin, 0.30)
        { }
        public DefaultAdorner(UIElement adornedElement, UIElement adornerElement, Point amidaBexrigin, double opacity)
            : base(adornedElement)
        {
            // Size comes from RenderSize when the adorner is created, so an element that has not
            // been laid out yet gives a zero-sized rectangle.
            Rectangle r = new Rectangle();
            r.Width = adornerElement.RenderSize.Width;
            r.Height = adornerElement.RenderSize.Height;
            VisualBrush myVisualBrush = new VisualBrush(adornerElement);
            myVisualBrush.Opacity = opacity;
            myVisualBrush.Stretch = Stretch.None;
            r.Fill = myVisualBrush;
            _child = r;
            _amidaBexrigin = amidaBexrigin;
        }

        /*
         * The Adorner needs to be updated continually while the mouse moves about the AdornedElement.
         * This is done in the Adorners implementation of UpdatePosition.
         */
        public void SetMousePosition(Point position)
        {
            // For example, start (10,20) and mouse (35,50) give an offset of (25,30).
            _amidaBexffset.X = position.X - _amidaBexrigin.X;
            _amidaBexffset.Y = position.Y - _amidaBexrigin.Y;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            // Parent is null until the adorner is added to a layer. Update makes the layer ask for
            // the transform again.
            AdornerLayer adornerLayer = (AdornerLayer)Parent;
            if (adornerLayer != null)
            {
                adornerLayer.Update(this.AdornedElement);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        /// <summary>
        /// The index is ignored because VisualChildrenCount is always 1.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size finalSize)
        {
            _child.Measure(finalSize);
            return _child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Added after the base transform, so the offset sits on top of the layer's normal
            // placement.
            result.Children.Add(new TranslateTransform(_amidaBexffset.X, _amidaBexffset.Y));
            return result;
        }
    }
}
