using System;
using System.Linq;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Defines contract for any content editor that displays value as interface IValueStringConvertible.GetValue()
    /// </summary>
    public interface IContentEditor
    {
        /// <summary>
        /// Occurs when editing for a cell ends. At this points if editor is still in focus it implements IEditControl 
        /// interface handler can remove it from the visual tree.
        /// </summary>
        event EventHandler EditEnded;

        /// <summary>
        /// Gets a value indicating whether the cell value has been committed at editor's end of edit but 
        /// has not yet been sent to the underlying value buffer in the ListBox.
        /// </summary>
        bool Committed { get; }

        /// <summary>
        /// Gets the value of the cell at the beginning of the edit operation.
        /// </summary>
        object OriginalValue { get; }

        /// <summary>
        /// Begins editing operation. If initial value is not specified value is fetched from the bound property.
        /// </summary>
        /// <param name="initialValue">Specifies original value that is pass to editor instead of bound property value.</param>
        void BeginEdit(object initialValue = null);
        
        /// <summary>
        /// Ends editing operation with cancel/commit (true/false) value
        /// </summary>
        /// <param name="commit">Value indicating if operation was committed (true) or canceled (false)</param>
        void EndEdit(bool commit);
    }
}
