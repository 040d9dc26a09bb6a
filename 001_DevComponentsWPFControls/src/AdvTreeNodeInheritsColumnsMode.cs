namespace DevComponents.WPF.Controls
{
        /// <summary>
        /// Indicates behavior of the IsInheritingColumns property.
        /// </summary>
        public enum AdvTreeNodeInheritsColumnsMode
        {
            /// <summary>
            /// Column collection is inherited only when there are no column definitions directly assigned to the node.
            /// </summary>
            IfColumnDataPresent,
            /// <summary>
            /// Column collection is always inherited from the OwnerTree. Note that node's column definitions are removed form
            /// the node if IsInheritingColumns is set to True.
            /// </summary>
            Always,
            /// <summary>
            /// Column collection is never inherited from the OwnerTree. Note that the node's assigned column definitions are never
            /// removed from the node even when property is changed.
            /// </summary>
            Never,
        }
}
