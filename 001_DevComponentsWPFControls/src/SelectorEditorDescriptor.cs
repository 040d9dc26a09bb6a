/*
 * Describes a property-grid editor that picks a value from a list, given directly or through a
 * source type. GetEditorStyle chooses the selector style when the backing list exists, the
 * static-member style when only PossibleValuesSource is set, and otherwise null. PrepareEditor
 * attaches auto-complete settings and the value list to the editor before the base preparation
 * runs.
 */
namespace DevComponents.WPF.Controls
{
    public class SelectorEditorDescriptor : EditorDescriptor
    {
        private System.Collections.IList _PossibleValues = null;

        public SelectorEditorDescriptor()
            : base(false)
        { }

        public SelectorEditorDescriptor(params object[] possibleValues)
            : this()
        {
            // The params array is kept as the list itself, so it has a fixed size and adding
            // through PossibleValues throws NotSupportedException.
            _PossibleValues = possibleValues;
        }

        public System.Collections.IList PossibleValues
        {
            get
            {
                // Creating the list sets the backing field, so after any read of this property
                // GetEditorStyle returns the selector style.
                if (_PossibleValues == null)
                    _PossibleValues = new System.Collections.Generic.List<object>();
                return _PossibleValues;
            }
        }
        /// <summary>
        /// Gets or sets whether auto-completion is enabled when editing text and what auto-completion options are used.
        /// </summary>
        public AutoCompleteOptions AutoComplete { get; set; }

        public System.Type PossibleValuesSource { get; set; }

        public enum EditorType
        {
            DropDown,
            InLine
        }

        /// <summary>
        /// The value -1 marks the type as unset, and the getter turns it into DropDown on first
        /// read.
        /// </summary>
        private EditorType _Type = (EditorType)(-1);
        public EditorType Type
        {
            get
            {
                if (_Type == (EditorType)(-1))
                    _Type = EditorType.DropDown;
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        /// <summary>
        /// Returns editor style to be used when mapped to this descriptor.
        /// </summary>
        public override System.Windows.Style GetEditorStyle(PropertyGridItem property)
        {
            // The backing field is checked because the PossibleValues getter never returns null.
            if (_PossibleValues != null)
                return property.TryFindResource(DevComponents.WPF.Controls.PropertyGridEditor.DefaultSelectorEditorStyleKey) as System.Windows.Style;
            else if (PossibleValuesSource != null)
                return property.TryFindResource(DevComponents.WPF.Controls.PropertyGridEditor.DefaultStaticMemberEditorStyleKey) as System.Windows.Style;
            return null;
        }

        /// <summary>
        /// Prepares the editor for use.
        /// </summary>
        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            if (AutoComplete != AutoCompleteOptions.None)
            {
                // Auto-complete needs typing in the cell, so any option other than None turns on
                // in-cell editing.
                this.EnableInCellEditing = true;
                if (AutoComplete != DevComponents.WPF.Controls.AutoCompleteOptions.None)
                {
                    TextBoxBehavior.SetAutoCompleteOptions(editor, AutoComplete);
                    // Reading PossibleValues here creates an empty list if no values were given.
                    TextBoxBehavior.SetAutoCompleteList(editor, PossibleValues);
                }
            }
            base.PrepareEditor(editor);
        }
    }
}
