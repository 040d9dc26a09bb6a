using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents Boolean editor descriptor that can be used to customize property grid editors that handle boolean values.
    /// </summary>
    public class BooleanEditorDescriptor : EditorDescriptor
    {
        /// <summary>
        /// Shared by every descriptor whose Type is DropDown and that has no converter of its own.
        /// It holds no state, because captions are read per property from the converter parameter.
        /// </summary>
        private static BooleanPropertyToStringConverter _DefaultValueConverter;

        /// <summary>
        /// Defines the editor type.
        /// </summary>
        public enum EditorType
        {
            /// <summary>
            /// Inline easy to access check-box editor. No drop-down button is displayed.
            /// </summary>
            InLineCheckBox,
            /// <summary>
            /// Displays a drop-down that shows combobox with two predefined values.
            /// </summary>
            DropDown
        }

        /// <summary>
        /// -1 marks the type as not set explicitly. That lets the DisplayName setters and
        /// MergeWithBaseDescriptor tell it apart from an explicit InLineCheckBox.
        /// </summary>
        private EditorType _Type = (EditorType) (-1);
        /// <summary>
        /// Gets or sets the visual style and editor behavior of the control.
        /// </summary>
        public EditorType Type
        {
            get
            {
                // The first read fixes the default. After this, setting a display name no longer
                // switches the editor to DropDown.
                if (_Type == (EditorType) (-1)) _Type = EditorType.InLineCheckBox;
                return _Type;
            }
            set { _Type = value; }
        }

        private string _DisplayNameTrue;
        /// <summary>
        /// Gets or sets the display name for boolean value True. Default value is "True".
        /// Setting this value to non-empty string and if Type is not explicitly set it will automatically
        /// also set the editor Type to EditorType.DropDown.
        /// </summary>
        public string DisplayNameTrue
        {
            get
            {
                // A null field means the caption was never set. Merging relies on this to take the
                // base caption, so the default is written only when read.
                if (_DisplayNameTrue == null) _DisplayNameTrue = "True";
                return _DisplayNameTrue;
            }
            set
            {
                _DisplayNameTrue = value;
                // The editor switches to DropDown only while the type is still unset. An
                // explicitly chosen type is never overridden, and neither is one already fixed by
                // a read of Type.
                if (!string.IsNullOrEmpty(value) && _Type == (EditorType) (-1))
                    _Type = EditorType.DropDown;
            }
        }

        private string _DisplayNameFalse;
        /// <summary>
        /// Gets or sets the display name for boolean value False. Default value is "False".
        /// Setting this value to non-empty string and if Type is not explicitly set it will automatically
        /// also set the editor Type to EditorType.DropDown.
        /// </summary>
        public string DisplayNameFalse
        {
            get
            {
                if (_DisplayNameFalse == null) _DisplayNameFalse = "False";
                return _DisplayNameFalse;
            }
            set
            {
                _DisplayNameFalse = value;
                // The same rule as DisplayNameTrue applies: only a non-empty caption on an unset
                // type selects DropDown.
                if (!string.IsNullOrEmpty(value) && _Type == (EditorType) (-1))
                    _Type = EditorType.DropDown;
            }
        }

        /// <summary>
        /// -1 marks the option as unset, so that merging can inherit the base descriptor's value.
        /// </summary>
        private AutoCompleteOptions _AutoComplete = (AutoCompleteOptions)(-1);
        /// <summary>
        /// Gets or sets the auto-complete behavior for this editor. When this property is set
        /// appropriate list of values is displayed to the user when user is typing in.
        /// </summary>
        public AutoCompleteOptions AutoComplete
        {
            get
            {
                if (_AutoComplete == (AutoCompleteOptions)(-1))
                    _AutoComplete = AutoCompleteOptions.Off;
                return _AutoComplete;
            }
            set
            {
                _AutoComplete = value;
                // Suggestions need a text box to type into, so any option other than Off also
                // turns on in-cell editing. Setting Off later leaves in-cell editing as it is.
                if (_AutoComplete != AutoCompleteOptions.Off)
                    this.EnableInCellEditing = true;
            }
        }

        private IList GetAutoCompleteList()
        {
            // The current captions are read each time the list is built. Renamed values are
            // therefore offered the next time the editor is prepared.
            return new List<string>() { DisplayNameTrue, DisplayNameFalse };
        }

        /// <summary>
        /// Gets editor Style for this descriptor. Returned style is used by PropertyGridItem to customize the editor.
        /// </summary>
        /// <param name="property">Property Grid item for which editor Style is returned.</param>
        /// <returns>Style object or null if no style is defined.</returns>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            if (property == null) return null;
            return property.TryFindResource(PropertyGridEditor.DefaultBooleanEditorStyleKey) as Style;
        }

        /// <summary>
        /// Called when editor is prepared for display.
        /// </summary>
        /// <param name="editor"></param>
        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            // This reads the property rather than the field, so an unset option counts as Off and
            // attaches nothing.
            if (AutoComplete != AutoCompleteOptions.Off)
            {
                TextBoxBehavior.SetAutoCompleteOptions(editor, AutoComplete);
                TextBoxBehavior.SetAutoCompleteList(editor, GetAutoCompleteList());
            }
            base.PrepareEditor(editor);
        }

        /// <summary>
        /// This method should merge property values with ones found in the baseDescriptor. This method is called
        /// when inherited descriptor has base descriptor defined.
        /// </summary>
        /// <param name="baseDescriptor"> to merge values with.</param>
        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            base.MergeWithBaseDescriptor(baseDescriptor);
            // Only a boolean descriptor can supply these values. With any other base type, only
            // the converter is merged.
            BooleanEditorDescriptor desc = baseDescriptor as BooleanEditorDescriptor;
            if (desc == null) return;

            // Each field is filled only if this descriptor left it unset (-1 or null). The base
            // values are read through its properties, so defaults there become concrete values
            // here.
            if (this._Type == (EditorType) (-1))
                this._Type = desc.Type;

            if (this._AutoComplete == (AutoCompleteOptions) (-1))
                this.AutoComplete = desc.AutoComplete;

            if (this._DisplayNameTrue == null)
                this._DisplayNameTrue = desc.DisplayNameTrue;

            if (this._DisplayNameFalse == null)
                this._DisplayNameFalse = desc.DisplayNameFalse;
        }

        public override IValueConverter ToStringValueConverter
        {
            get
            {
                // Only the drop-down editor shows captions, so it gets the caption converter. An
                // explicitly assigned converter is kept.
                if (Type == EditorType.DropDown && _ValueConverter == null)
                {
                    if (_DefaultValueConverter == null) _DefaultValueConverter = new BooleanPropertyToStringConverter();
                    _ValueConverter = _DefaultValueConverter;
                }
                return base.ToStringValueConverter;
            }
        }

        private class BooleanPropertyToStringConverter : PropertyToStringValueConverter
        {
            public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                PropertyGridProperty property = parameter as PropertyGridProperty;
                if (property != null)
                {
                    BooleanEditorDescriptor ed = property.EditorDescriptor as BooleanEditorDescriptor;
                    if (ed != null)
                    {
                        // Casts without a check, so the value must be a bool. Null or another type
                        // throws here.
                        if ((bool) value)
                            return ed.DisplayNameTrue;
                        return ed.DisplayNameFalse;
                    }
                }
                return base.Convert(value, targetType, parameter, culture);
            }

            public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                PropertyGridProperty property = parameter as PropertyGridProperty;
                if (property != null)
                {
                    BooleanEditorDescriptor ed = property.EditorDescriptor as BooleanEditorDescriptor;
                    if (ed != null)
                    {
                        // An exact, case-sensitive match on the caption is required. With captions
                        // "Yes"/"No", the text "yes" falls through to the base converter.
                        string strValue = (string) value;
                        if (strValue == ed.DisplayNameTrue)
                            return true;
                        if (strValue == ed.DisplayNameFalse)
                            return false;
                    }
                }
                return base.ConvertBack(value, targetType, parameter, culture);
            }
        }
    }
}
