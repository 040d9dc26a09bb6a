using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines drag drop adorner used by all tree and list viewing controls.
    /// </summary>
    public abstract class DragDropAdorner: Adorner, IDragDropAdorner
    {
        /// <summary>
        /// Gets a value indicating the visual child of the adorner
        /// </summary>
        protected abstract UIElement VisualChild { get;}

        #region Internal Implementation
        /// <summary>
        /// Default constructor for the adorner that takes 
        /// the underlaying element of the adorner to be specified 
        /// in order to attach the adorner to the adorner layer decorator.
        /// </summary>
        /// <param name="adornedElement">
        /// Any System.Windows.UIElement type object that is used in XAML. 
        /// DefaultDragDrop thumb or tooltip will be displayed in this element.
        /// </param>
        protected DragDropAdorner(UIElement adornedElement):base(adornedElement)
        {
            // GetAdornerLayer returns null when the element has no adorner layer above it, and Add
            // then throws, so the element must be inside an adorner decorator.
            AdornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
            AdornerLayer.Add(this);
            // Not hit-testable, so the preview never intercepts the mouse events of the drag it
            // follows.
            this.IsHitTestVisible = false;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the position of the mouse in world coordinates
        /// </summary>
        protected Point Position
        {
            get;
            set;
        }

        /// <summary>
        /// Gets instance reference to the adorner layer helper class
        /// </summary>
        protected AdornerLayer AdornerLayer
        {
            get;
            private set;
        } 
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets optional position offset for the drag adorner
        /// </summary>
        public Point PositionOffset
        {
            get;
            set;
        }

        #endregion

        #region IDragDropAdorner Members

        /// <summary>
        /// Detachs the adorner from its parent for adorner in WFP
        /// </summary>
        public void Detach()
        {
            // Must be called to end the preview; the constructor added it to the layer, so it
            // stays visible until then.
            AdornerLayer.Remove(this);
        }

        /// <summary>
        /// Sets the position of the adorner while owner is dragging it.
        /// </summary>
        /// <remarks>
        /// Adorner uses the adorner control to call this method depending on owner control current mouse coordinates.
        /// </remarks>
        public virtual void SetPosition(Point position)
        {
            Position = position;
            // Updating the layer makes it query GetDesiredTransform again with the new position.
            this.AdornerLayer.Update(this.AdornedElement);
        }

        #endregion

        #region Adorner Members

        /// <summary>
        /// Always returns the single child whatever the index, matching the count of 1 below.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return VisualChild;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            if(VisualChild!=null)
            {
                VisualChild.Measure(constraint);
                return VisualChild.DesiredSize;
            }
            
            return new Size();
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            if(VisualChild!=null)
                VisualChild.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // Reports one child even when VisualChild is null, so subclasses are expected to
                // supply a child.
                return 1;
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The preview is moved by position plus offset, e.g. position (100,40) with offset
            // (10,-5) places it at (110,35) relative to the adorned element.
            result.Children.Add(new TranslateTransform(Position.X + PositionOffset.X, Position.Y + PositionOffset.Y));
            return result;
        } 
        #endregion
    }
}
