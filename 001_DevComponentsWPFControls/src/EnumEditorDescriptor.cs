using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// EditorDescriptor that handles enum editors
    /// </summary>
    public class EnumEditorDescriptor : EditorDescriptor
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EnumEditorDescriptor" /> class.
        /// </summary>
        public EnumEditorDescriptor()
            : this(false, (EditorType)(-1), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumEditorDescriptor" /> class.
        /// </summary>
        /// <param name="displayNames">Display names.</param>
        public EnumEditorDescriptor(params string[] displayNames)
            : this(false, EditorType.DropDown, displayNames)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumEditorDescriptor" /> class.
        /// </summary>
        /// <param name="enableInCellEditing">if set to <c>true</c> the editor is enabled for the in-cell editing.</param>
        /// <param name="type">Type of the editor.</param>
        /// <param name="displayNames">Display names.</param>
        public EnumEditorDescriptor(bool enableInCellEditing, EditorType type, params string[] displayNames)
            : base(enableInCellEditing)
        {
            Type = type;
            _DisplayNames = displayNames;
        }
        #endregion

        #region GetDefaultEditorStyle
        /// <summary>
        /// Gets the default editor style when explicit style has not been defined for the editor.
        /// </summary>
        /// <param name="property">Reference to the property that uses descriptor.</param>
        /// <returns>Style</returns>
        public override Style GetEditorStyle(PropertyGridItem property)
        {
            if (property == null)
                return null;

            return property.TryFindResource(PropertyGridEditor.DefaultEnumEditorStyleKey) as Style;
        }
        #endregion

        #region PrepareEditor
        /// <summary>
        /// Prepares the editor.
        /// </summary>
        /// <param name="editor">To editor.</param>
        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            if (AutoComplete != AutoCompleteOptions.Off)
            {
                TextBoxBehavior.SetAutoCompleteOptions(editor, AutoComplete);
                TextBoxBehavior.SetAutoCompleteList(editor, GetAutoCompleteList(editor));
            }
            // Set before the flags check so that flags enums can override it.
            editor.DropDownClosesOnClick = true;

            // Handle flag enums that can have multiple values
            if (editor.Property.Property != null && editor.Property.Property.GetAttribute<System.FlagsAttribute>() != null)
            {
                editor.AlwaysShowInCellTemplate = true;
                editor.DropDownClosesOnClick = false;
            }
            base.PrepareEditor(editor);
        }
        #endregion

        #region MergeWithBaseDescriptor
        internal override void MergeWithBaseDescriptor(EditorDescriptor baseDescriptor)
        {
            EnumEditorDescriptor descriptor = baseDescriptor as EnumEditorDescriptor;
            if (descriptor != null)
            {
                // -1 marks a value never set on this descriptor, so only unset values are taken
                // from the base descriptor; read the fields here, since the getters would replace
                // the marker with a default and hide the base value.
                if (_Type == (EditorType)(-1))
                    _Type = descriptor.Type;
                if (_AutoComplete == (AutoCompleteOptions)(-1))
                    _AutoComplete = descriptor.AutoComplete;
            }

            base.MergeWithBaseDescriptor(baseDescriptor);
        }
        #endregion

        #region ToStringValueConverter
        private class EnumEditorDescriptorValaueConverter : PropertyToStringValueConverter
        {
            #region Convert
            public override object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                PropertyGridProperty prop = parameter as PropertyGridProperty;
                if (prop != null)
                {
                    EnumEditorDescriptor editor = prop.EditorDescriptor as EnumEditorDescriptor;
                    if (editor != null && editor.DisplayNames != null)
                    {
                        // Display names are matched by position in Enum.GetValues order, so the
                        // names must line up with that order; a value with no matching name, such
                        // as a combined flags value, falls back to the base text.
                        int index = GetIndexOfEnumValue(value, prop.PropertyType);
                        if (index >= 0 && index < editor.DisplayNames.Count)
                            return editor.DisplayNames[index];
                    }
                }

                return base.Convert(value, targetType, parameter, culture);
            }
            #endregion

            #region ConvertBack
            public override object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                PropertyGridProperty prop = parameter as PropertyGridProperty;
                if (prop != null)
                {
                    EnumEditorDescriptor editor = prop.EditorDescriptor as EnumEditorDescriptor;
                    if (editor != null && editor.DisplayNames != null)
                    {
                        // An unknown string gives index -1, which yields null below and falls back
                        // to base parsing.
                        int index = editor.DisplayNames.IndexOf(value);
                        object val = GetEnumValueAtIndex(index, prop.PropertyType);
                        if (val != null)
                            return val;
                    }
                }

                return base.ConvertBack(value, targetType, parameter, culture);
            }
            #endregion

            private static object GetEnumValueAtIndex(int index, Type enumType)
            {
                Array enumValues = Enum.GetValues(enumType);
                // Guards against -1 from a failed lookup and against lists longer or shorter than
                // the enum.
                if (enumValues.Length > index && index >= 0)
                    return enumValues.GetValue(index);
                return null;
            }

            private static int GetIndexOfEnumValue(object value, Type enumType)
            {
                int index = 0;
                Array enumValues = Enum.GetValues(enumType);
                foreach (object o in enumValues)
                {
                    if (o.Equals(value))
                        return index;
                    index++;
                }
                return -1;
            }
        }
        #endregion

        #region Internal Variables

        private static EnumEditorDescriptorValaueConverter _DefaultValueConverter;

        #endregion

        #region ToStringValueConverter
        /// <summary>
        /// Returns the value converter that is used to convert the value to string for display.
        /// </summary>
        public override IValueConverter ToStringValueConverter
        {
            get
            {
                // All descriptors share one converter instance, created lazily; an explicitly
                // assigned converter is kept.
                if (_ValueConverter == null)
                {
                    if (_DefaultValueConverter == null)
                        _DefaultValueConverter = new EnumEditorDescriptorValaueConverter();
                    _ValueConverter = _DefaultValueConverter;
                }
                // The base getter is expected to return the field just filled in.
                return base.ToStringValueConverter;
            }
        }
        #endregion

        #region Editor Type Enum
        /// <summary>
        /// Indicates the type of editor to use for enum values.
        /// </summary>
        public enum EditorType
        {
            /// <summary>
            /// Drop-down box shows the enum values.
            /// </summary>
            DropDown,
            /// <summary>
            /// Inline buttons show enum values next to each other as options.
            /// </summary>
            InLine
        }
        #endregion

        #region Properties

        /// <summary>
        /// Starts at -1 rather than a real member so a merge can tell an unset type from an
        /// explicit DropDown.
        /// </summary>
        private EditorType _Type = (EditorType)(-1);
        /// <summary>
        /// Indicates the type of editor to display for enum values.
        /// </summary>
        public EditorType Type
        {
            get
            {
                // The first read of an unset type fixes it at DropDown, so a merge that runs
                // afterwards no longer inherits the base type.
                if (_Type == (EditorType)(-1))
                    _Type = EditorType.DropDown;
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        private System.Collections.IList _DisplayNames;
        /// <summary>
        /// Gets or sets a list of Display Names for each of the Enum Option. The order of names has to match order that enums are defined in.
        /// </summary>
        public System.Collections.IList DisplayNames
        {
            get
            {
                // Never returns null; the list is created empty on first read, so a null check
                // elsewhere always passes.
                if (_DisplayNames == null)
                    _DisplayNames = new System.Collections.Generic.List<string>();
                return _DisplayNames;
            }
        }

        /// <summary>
        /// Same unset marker as the type field; the first read of an unset value fixes it at Off.
        /// </summary>
        private AutoCompleteOptions _AutoComplete = (AutoCompleteOptions)(-1);
        /// <summary>
        /// Gets or sets the AutoComplete behavior. AutoComplete allows quick selection using the keyboard when in drop-down mode.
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
            }
        }

        private System.Collections.IList GetAutoCompleteList(PropertyGridEditor editor)
        {
            // Display names, when given, replace the enum names in the auto-complete list so
            // typing matches what is shown.
            if (DisplayNames.Count > 0)
                return DisplayNames;

            if (editor.Property != null && editor.Property.PropertyType != null)
            {
                Type enumType = editor.Property.PropertyType;
                string[] names = enumType.GetEnumNames();
                System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>(names.Length);
                for (int i = 0; i < names.Length; i++)
                {
                    result.Add(names[i]);
                }

                return result;
            }

            return null;
        }

        #endregion
    }
}
