/*
 * Describes the brush editor for the property grid. It supplies the default brush editor style and
 * carries an editor type that a base descriptor can fill in. The value -1 in _Type means "not
 * set", so a merge copies the base type only when none was chosen.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows;

    public class BrushEditorDescriptor : EditorDescriptor
    {
        /// <summary>
        /// -1 lies outside the enum's four members, so it can serve as the "not set" marker.
        /// </summary>
        private EditorType _Type = (EditorType)(-1);

        public enum EditorType
        {
            DropDown,
            InRow,
            ThreeState,
            InCategory
        }

        public override Style GetEditorStyle(PropertyGridItem property)
        {
            return property.TryFindResource(PropertyGridEditor.DefaultBrushEditorStyleKey) as Style;
        }

        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            base.MergeWithBaseDescriptor(baseDescriptor);
            BrushEditorDescriptor baseBrushDescriptor = baseDescriptor as BrushEditorDescriptor;
            if (baseBrushDescriptor != null)
            {
                if (_Type == (EditorType)(-1)) _Type = baseBrushDescriptor._Type;
            }
        }

        public EditorType Type
        {
            get
            {
                // Reading Type while it is unset stores ThreeState for good, so a merge after the
                // first read no longer takes the base descriptor's type.
                if (_Type == (EditorType)(-1)) _Type = EditorType.ThreeState;
                return _Type;
            }
            set { _Type = value; }
        }
    }
}
