namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Specifies method that is used for cell lookup
    /// </summary>
    public enum AdvTreeNodeSearchMethod
    {
        /// <summary>
        /// Traverses data item cells and then identifies owning nodes
        /// </summary>
        DataTraversal,

        /// <summary>
        /// Traverses nodes to get to the underlying cells. This can be slower than DataTraversal method
        /// especially with large number of nodes. This is faster can return cells that do not have underlying nodes.
        /// </summary>
        NodeTraversal
    }
}
