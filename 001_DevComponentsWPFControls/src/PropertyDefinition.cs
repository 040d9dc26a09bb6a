namespace DevComponents.WPF.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Defines a property for to be edited by the PropertyGrid.
	/// </summary>
	public class PropertyDefinition : DependencyObject
	{
		/// <summary>
		/// Occurs when one of the PropertyDefinition's dependency properties changes.
		/// </summary>
		public event DependencyPropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets or sets the type used for resolving what editor will be used in the PropertyGrid's ItemContainerStyle.
		/// </summary>
		[Browsable(false)]
		public Type PropertyGridPropertyType { get; set; }

		/// <summary>
		/// Gets or sets the Type of object that the property is defined on.
		/// </summary>
		[Browsable(false)]
		public Type SelectedObjectType { get; set; }

		/// <summary>
		/// Gets or sets the category of the target property that this editor applies to.
		/// </summary>
		public string TargetCategory { get; set; }

		/// <summary>
		/// Gets or sets the name of the target property that this editor applies to.
		/// </summary>
		public string TargetPropertyName { get; set; }

		/// <summary>
		/// Gets or sets the System.Type of the target property that this editor applies to.
		/// </summary>
		[Browsable(false)]
		public Type TargetPropertyType { get; set; }

		/// <summary>
		/// Gets or sets the System.Type of the object which declares the target property.
		/// </summary>
		[Browsable(false)]
		public Type TargetPropertyOwnerType { get; set; }

		/// <summary>
		/// Gets a value indicating if the PropertyDefinition has one or more validation rules.
		/// </summary>
		public bool HasValidationRules
		{
			// This stays false until ValidationRules is first read, even if the list is left
			// empty, so reading ValidationRules just to check it makes this true.
			get { return _ValidationRules != null; }
		}

		/// <summary>
		/// Gets a collection that contains validation rules associated with the PropertyDefinition.
		/// </summary>
		public List<ValidationRule> ValidationRules
		{
			// The list is created lazily on first access, so callers can add rules without a null
			// check.
			get { return _ValidationRules ?? (_ValidationRules = new List<ValidationRule>()); }
		}

		private List<ValidationRule> _ValidationRules;

		/// <summary>
		/// Identifies the <seealso cref="AllowResetOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty AllowResetOverrideProperty = DependencyProperty.Register("AllowResetOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets a value indicating if the user can reset the value of the property associated with this PropertyDefinition.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public bool? AllowResetOverride
		{
			get { return (bool?)GetValue(AllowResetOverrideProperty); }
			set { SetValue(AllowResetOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="CategoryOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategoryOverrideProperty = DependencyProperty.Register("CategoryOverride", typeof(string), typeof(PropertyDefinition));

		/// <summary>
		/// Gets or sets the category for the property that this editor applies to.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public string CategoryOverride
		{
			get { return (string)GetValue(CategoryOverrideProperty); }
			set { SetValue(CategoryOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="CategorySortStringOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CategorySortStringOverrideProperty = DependencyProperty.Register("CategorySortStringOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the value assigned to a string that defines the Category's sort order.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public string CategorySortStringOverride
		{
			get { return (string)GetValue(CategorySortStringOverrideProperty); }
			set { SetValue(CategorySortStringOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="DescriptionOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DescriptionOverrideProperty = DependencyProperty.Register("DescriptionOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the description of the property associated with the Editor.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public string DescriptionOverride
		{
			get { return (string)GetValue(DescriptionOverrideProperty); }
			set { SetValue(DescriptionOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="DisplayNameOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty DisplayNameOverrideProperty = DependencyProperty.Register("DisplayNameOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the text to display for an Editor's label.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public string DisplayNameOverride
		{
			get { return (string)GetValue(DisplayNameOverrideProperty); }
			set { SetValue(DisplayNameOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="EditorDescriptorOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EditorDescriptorOverrideProperty = DependencyProperty.Register("EditorDescriptorOverride", typeof(EditorDescriptor), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the Editor for the property.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public EditorDescriptor EditorDescriptorOverride
		{
			get { return (EditorDescriptor)GetValue(EditorDescriptorOverrideProperty); }
			set { SetValue(EditorDescriptorOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="EditorStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty EditorStyleProperty = DependencyProperty.Register("EditorStyle", typeof(Style), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets a Style to be applied to the Control resource within the DataTemplate.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public Style EditorStyle
		{
			get { return (Style)GetValue(EditorStyleProperty); }
			set { SetValue(EditorStyleProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="MaxSubPropertyLevelOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MaxSubPropertyLevelOverrideProperty = DependencyProperty.Register("MaxSubPropertyLevelOverride", typeof(int), typeof(PropertyDefinition), new PropertyMetadata(0));

		/// <summary>
		/// Gets or sets the maximum number of times the treeview should iterate over the target's sub-properties to populate SubProperties.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public int MaxSubPropertyLevelOverride
		{
			get { return (int)GetValue(MaxSubPropertyLevelOverrideProperty); }
			set { SetValue(MaxSubPropertyLevelOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="PropertyGridItemStyle"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PropertyGridItemStyleProperty = DependencyProperty.Register("PropertyGridItemStyle", typeof(Style), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the style to apply to the PropertyGrid's ListBoxItem to revert to the default template's functionality.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		/// <remarks>
		/// The default PropertyDefinition template defines a ContentControl within a ListBoxItem and uses a DataTemplateSelector to
		/// dynamically get a template that defines the property's Editor (DataTemplate). If a style is assigned to the PropertyGridItemStyle
		/// of a ListBoxItem, the entire DataTemplateSelector system will be replaced and the property item will not render the default
		/// template defined in the PropertyDefinition.
		/// </remarks>
		public Style PropertyGridItemStyle
		{
			get { return (Style)GetValue(PropertyGridItemStyleProperty); }
			set { SetValue(PropertyGridItemStyleProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="ShowPropertyOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowPropertyOverrideProperty = DependencyProperty.Register("ShowPropertyOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets a value indicating if the user should be shown the property associated with this PropertyDefinition.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public bool? ShowPropertyOverride
		{
			get { return (bool?)GetValue(ShowPropertyOverrideProperty); }
			set { SetValue(ShowPropertyOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="ShowSubPropertiesOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ShowSubPropertiesOverrideProperty = DependencyProperty.Register("ShowSubPropertiesOverride", typeof(bool?), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets a value indicating if the property's instance sub-properties qualify and get shown as well.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public bool? ShowSubPropertiesOverride
		{
			get { return (bool?)GetValue(ShowSubPropertiesOverrideProperty); }
			set { SetValue(ShowSubPropertiesOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="SortStringOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty SortStringOverrideProperty = DependencyProperty.Register("SortStringOverride", typeof(string), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the value assigned to the string that defines the sort order of the properties within the PropertyGrid.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		public string SortStringOverride
		{
			get { return (string)GetValue(SortStringOverrideProperty); }
			set { SetValue(SortStringOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="TypeConverterOverride"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty TypeConverterOverrideProperty = DependencyProperty.Register("TypeConverterOverride", typeof(TypeConverter), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the TypeConverter used for the property associated with this PropertyDefinition.
		/// </summary>
		public TypeConverter TypeConverterOverride
		{
			get { return (TypeConverter)GetValue(TypeConverterOverrideProperty); }
			set { SetValue(TypeConverterOverrideProperty, value); }
		}

		/// <summary>
		/// Identifies the <seealso cref="ValidationErrorTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ValidationErrorTemplateProperty = DependencyProperty.Register("ValidationErrorTemplate", typeof(ControlTemplate), typeof(PropertyDefinition), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the template used to display the validation error message.
		/// If a value is not assigned, the value will be pulled from the Editor.
		/// </summary>
		/// <remarks>
		/// The ControlTemplate assigned in this property must specify that a ContentPresenter be declared
		/// so that the PropertyGrid can arrange the validation error message in the ControlTemplate.
		/// </remarks>
		public ControlTemplate ValidationErrorTemplate
		{
			get { return (ControlTemplate)GetValue(ValidationErrorTemplateProperty); }
			set { SetValue(ValidationErrorTemplateProperty, value); }
		}

		/// <summary>
		/// Every dependency property change on this definition, including inherited ones, is
		/// forwarded to PropertyChanged.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			// The handler is copied to a local first, so an unsubscribe on another thread between
			// the check and the call cannot cause a null call.
			DependencyPropertyChangedEventHandler changed = PropertyChanged;

			if (changed != null)
			{
				changed(this, e);
			}
		}
	}
}
