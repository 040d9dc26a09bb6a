using System;
using System.Windows;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Describes the editor the PropertyGrid uses for a property: its style, how it is prepared and
    /// how the value is turned into text. Apply it to a property as an attribute, set it on a
    /// PropertyDefinition, or map it to a type in PropertyGrid.DefaultEditorDescriptors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public abstract class EditorDescriptor : Attribute
    {
        /// <summary>
        /// Shared by every descriptor that has no converter of its own.
        /// </summary>
        private static PropertyToStringValueConverter _DefaultValueConverter;

        /// <summary>
        /// The converter that turns the value into text; null means the default one.
        /// </summary>
        protected IValueConverter _ValueConverter;

        protected EditorDescriptor()
        {
        }

        protected EditorDescriptor(bool enableInCellEditing)
        {
            EnableInCellEditing = enableInCellEditing;
        }

        /// <summary>
        /// Gets or sets whether the value can be typed into the editor's cell.
        /// </summary>
        public bool EnableInCellEditing { get; set; }

        /// <summary>
        /// Gets the converter that turns the value into text and back, with the property as its parameter.
        /// </summary>
        public virtual IValueConverter ToStringValueConverter
        {
            get
            {
                if (_ValueConverter != null)
                    return _ValueConverter;
                if (_DefaultValueConverter == null)
                    _DefaultValueConverter = new PropertyToStringValueConverter();
                return _DefaultValueConverter;
            }
        }

        /// <summary>
        /// Gets the editor style for the item, or null when the descriptor has none.
        /// </summary>
        public virtual Style GetEditorStyle(PropertyGridItem property)
        {
            return null;
        }

        /// <summary>
        /// Called when the editor is prepared for display.
        /// </summary>
        protected internal virtual void PrepareEditor(PropertyGridEditor editor)
        {
            editor.IsInCellEditingEnabled = EnableInCellEditing;
        }

        /// <summary>
        /// Takes the values this descriptor leaves unset from the descriptor mapped to the property's type.
        /// </summary>
        internal virtual void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            if (baseDescriptor != null && _ValueConverter == null)
                _ValueConverter = baseDescriptor._ValueConverter;
        }
    }
}
