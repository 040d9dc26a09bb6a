using System;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Flags: rules combine with bitwise OR; AnyNode is zero and means no rule is set.
    /// </summary>
    [Flags]
    public enum AdvTreeMultiSelectRule
    {
        /// <summary>
        /// No restriction on selection.
        /// </summary>
        AnyNode = 0,
        /// <summary>
        /// Nodes must be on same level.
        /// </summary>
        SameLevel = 1,
        /// <summary>
        /// Nodes must have same parent.
        /// </summary>
        SameParent = 2,
        /// <summary>
        /// Nodes must have same BackgroundElementType.
        /// </summary>
        SameType = 4,
        /// <summary>
        /// Nodes must have cell at same column.
        /// </summary>
        SameColumn = 8
    }
}
