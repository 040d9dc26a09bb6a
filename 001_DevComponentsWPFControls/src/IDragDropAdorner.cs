using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines contract for drag drop feedback adorner
    /// </summary>
    public interface IDragDropAdorner
    {
        /// <summary>
        /// Detatches the adorner from the Adorner layer.
        /// </summary>
        void Detach();

        /// <summary>
        /// Sets relative position of the mouse from the lower left corner of the adorner
        /// </summary>
        /// <param name="position"></param>
        void SetPosition(Point position);

        /// <summary>
        /// Gets or sets the vertical offset for the visual
        /// </summary>
        Point PositionOffset { get; set; }

        /// <summary>
        /// Gets or sets the height
        /// </summary>
        double Height { get; set; }

        /// <summary>
        /// Gets or sets the width
        /// </summary>
        double Width { get; set; }
    }
}
