using System.Windows.Controls.Primitives;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Exposes methods and properties used by both virtualizing and non virtualizing panels allowing them
    /// to function both in RootTableNode and in AdvTread nodes.
    /// </summary>
    public interface IRootHierarchicalVirtualizingPanel : IScrollInfo
    {
        /// <summary>
        /// Gets or sets whether the item is in the mesuring state.
        /// </summary>
        bool IsMeasuring { get; }

        /// <summary>
        /// Gets or sets the virtualizing mode.
        /// </summary>
        VirtualizingMode VirtualizingMode { get; }

        /// <summary>
        /// Returns the extent of viewport in the panel. Item passed as a parameter is in the virtualized collection so duplicates are not permitted
        /// within a single panel.
        /// </summary>
        /// <param name="item">Item to return extent for.</param>
        /// <returns>Extent of viewport required by the item and its child items.</returns>
        int GetItemFullExtent(object item);

        /// <summary>
        /// Brings the item with specified index into view.
        /// </summary>
        /// <param name="index">Index of item to bring into view</param>
        /// <returns>Offset into view. If visualization</returns>
        double BringIntoView(int index);
    }
}
