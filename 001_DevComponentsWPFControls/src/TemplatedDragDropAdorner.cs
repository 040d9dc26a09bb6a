using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents templated drag drop adorner that uses existing data template to display itself
    /// </summary>
    [DesignTimeVisible(false)]
    public class TemplatedDragDropAdorner: DragDropAdorner
    {
        #region Private Variables
        private ContentPresenter _ContentPresenter;
        #endregion
        /// <summary>
        /// Initializes new instance of the drag drop adorner
        /// </summary>
        /// <param name="adornedElement">Parent element</param>
        /// <param name="template">Data template used to visualize drag drop</param>
        /// <param name="data">Associated data</param>
        public TemplatedDragDropAdorner(UIElement adornedElement, DataTemplate template, object data)
            : base(adornedElement)
        {
            // The preview shows the dragged data through the given template.
            _ContentPresenter = new ContentPresenter { Content = data, ContentTemplate = template };
        }

        protected override UIElement VisualChild
        {
            get 
            {
                return _ContentPresenter;
            }
        }
    } 
}
