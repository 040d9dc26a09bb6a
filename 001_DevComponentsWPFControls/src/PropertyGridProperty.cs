using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a property to display and edit in the PropertyGrid control.
    /// </summary>
    public class PropertyGridProperty : INotifyPropertyChanged
    {
        /// <summary>
        /// Both arguments are optional; without a descriptor the name, type, display name,
        /// category, description and read-only flag stay null or false until set directly.
        /// </summary>
        public PropertyGridProperty(PropertyDescriptor property = null, PropertyDefinition propertyDefinition = null)
        {
            _Property = property;
            if (_Property != null)
            {
                _Name = _Property.Name;
                _PropertyType = _Property.PropertyType;
                _DisplayName = _Property.DisplayName;
                _Category = _Property.Category;
                _Description = _Property.Description;
                // Most usage of PropertyGrid has empty desctription attribute set but we don't want to display empty strings instead null.
                if (string.IsNullOrWhiteSpace(_Description))
                    _Description = null;
                _IsReadOnly = _Property.IsReadOnly;
            }
            // Assigned through the setter so the definition's overrides replace the descriptor
            // values just copied and its later changes are tracked.
            this.PropertyDefinition = propertyDefinition;
        }

        #region Events
        /// <summary>
        /// Occurs when instance's property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Occurs when property value has changed by user via PropertyGrid UI.
        /// </summary>
        public event EventHandler ValueChanged;
        /// <summary>
        /// Resets current property value to the value of instant property value based on property descriptor.
        /// </summary>
        public void ResetValue()
        {
            // Takes the value from the single Target only; when the property edits several
            // Targets, Target is null here.
            Value = _Property.GetValue(Target);
        }
        #endregion

        #region Properties
        private bool? _ShowSubProperties;
        /// <summary>
        /// Gets or sets whether sub properties are display if available.
        /// </summary>
        public bool? ShowSubProperties
        {
            get
            {
                // Computed once and cached; a later change to the grid or definition settings is
                // not seen until the setter assigns null again.
                if(_ShowSubProperties == null && ParentCollection != null)
                {
                    int maxLevel = ParentCollection.Grid.MaxSubPropertyLevel;
                    // An override of zero or less means "no override", so the grid's
                    // MaxSubPropertyLevel applies.
                    if (PropertyDefinition != null && PropertyDefinition.MaxSubPropertyLevelOverride > 0)
                        maxLevel = PropertyDefinition.MaxSubPropertyLevelOverride;
                    // The level check comes first, so ShowSubPropertiesOverride cannot turn on
                    // sub-properties deeper than the allowed level.
                    bool show = HierarchyLevel <= maxLevel;
                    if (show)
                    {
                        if (PropertyDefinition != null && PropertyDefinition.ShowSubPropertiesOverride != null)
                            show = PropertyDefinition.ShowSubPropertiesOverride.Value;
                        else
                            show = ParentCollection.Grid.ShowSubProperties;
                    }
                    _ShowSubProperties = show;
                }
                return _ShowSubProperties;
            }
            set { _ShowSubProperties = value; }
        }
        /// <summary>
        /// Gets the root property of this property.
        /// </summary>
        public PropertyGridProperty RootProperty
        {
            get
            {
                var current = this;

                // Walks up through _ParentProperty; each level above zero has a parent property,
                // since HierarchyLevel is built from that chain.
                while (current.HierarchyLevel > 0)
                    current = current._ParentProperty;

                return current;
            }
        }

        private PropertyGridPropertyCollection _ParentCollection = null;
        /// <summary>
        /// Gets or sets the parent collection property or null if property does not have a parent.
        /// </summary>
        public PropertyGridPropertyCollection ParentCollection
        {
            get { return _ParentCollection; }
            internal set
            {
                if (_ParentCollection != value)
                {
                    _ParentCollection = value;
                    // The value is read again from the new collection's target before listeners
                    // are told the collection changed.
                    SetValueFromPropertySource();
                    OnPropertyChanged("ParentCollection");
                    OnParentCollectionChanged();
                }
            }
        }
        private PropertyGridProperty _ParentProperty = null;
        /// <summary>
        /// Gets or sets the parent property for this property.
        /// </summary>
        public PropertyGridProperty ParentProperty
        {
            get { return _ParentProperty; }
            internal set
            {
                _ParentProperty = value;
            }
        }

        private PropertyDescriptor _Property = null;
        /// <summary>
        /// Gets the underlying property descriptor.
        /// </summary>
        public PropertyDescriptor Property { get { return _Property; } }

        private EditorDescriptor _EditorDescriptor = null;
        /// <summary>
        /// Gets or sets the property editor descriptor.
        /// </summary>
        public EditorDescriptor EditorDescriptor
        {
            get
            {
                // Resolved lazily in order: definition override, then the descriptor's own
                // attribute, then the grid's default editor for PropertyType. The first one found
                // is cached.
                if (_EditorDescriptor == null)
                {
                    if (PropertyDefinition != null)
                        _EditorDescriptor = PropertyDefinition.EditorDescriptorOverride;
                    if (_EditorDescriptor == null)
                    {
                        if (Property != null)
                            _EditorDescriptor = Property.GetAttribute<EditorDescriptor>();
                        if (_EditorDescriptor == null && ParentCollection != null && ParentCollection.Grid != null)
                            _EditorDescriptor = ParentCollection.Grid.DefaultEditorDescriptors.GetDescriptorForType(PropertyType);
                    }
                }
                return _EditorDescriptor;
            }
            set
            {
                // An assigned editor is merged with the grid's default editor for the type, so
                // settings it leaves out come from the default; assigning the same instance again
                // skips the merge.
                if (value != null && value != _EditorDescriptor && this.ParentCollection != null && this.ParentCollection.Grid != null)
                {
                    var baseEditor = this.ParentCollection.Grid.DefaultEditorDescriptors.GetDescriptorForType(this.PropertyType);
                    value.MergeWithBaseDescriptor(baseEditor);
                }
                _EditorDescriptor = value;    
            }
        }

        /// <summary>
        /// Gets or sets the validator object that performs Value validation on each change.
        /// </summary>
        public IPropertyGridPropertyValidator Validator { get; set; }

        /// <summary>
        /// Gets or sets the validation callback function that performs Value validation on each change. If function returns a non-empty message validation has failed.
        /// </summary>
        public Func<PropertyGridProperty, string> ValidationCallback { get; set; }

        private string _Name = null;
        /// <summary>
        /// Gets or sets the instance property name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private PropertyDefinition _PropertyDefinition = null;
        /// <summary>
        /// Gets or sets the property definition.
        /// </summary>
        public PropertyDefinition PropertyDefinition
        {
            get { return _PropertyDefinition; }
            set
            {
                if (value != _PropertyDefinition)
                {
                    if (_PropertyDefinition != null)
                        _PropertyDefinition.PropertyChanged -= HandlePropertyDefinitionPropertyChanged;
                    _PropertyDefinition = value;
                    if (_PropertyDefinition != null)
                        _PropertyDefinition.PropertyChanged += HandlePropertyDefinitionPropertyChanged;
                    ApplyPropertyDefinitionOverrides();
                }
            }
        }

        private bool _Show = true;
        /// <summary>
        /// Get or sets whether property is visible in the PropertyGrid. Property is removed from the collection when Show is set to false.
        /// </summary>
        public bool Show
        {
            get { return _Show; }
            set
            {
                if (_Show != value)
                {
                    _Show = value;
                    // Show adds or removes this property from its parent collection, so the
                    // collection holds only shown properties; with no parent collection only the
                    // flag changes.
                    if (!_Show && ParentCollection != null && ParentCollection.Contains(this))
                    {
                        ParentCollection.Remove(this);
                    }
                    else if (_Show && ParentCollection != null && !ParentCollection.Contains(this))
                    {
                        ParentCollection.Add(this);
                    }
                }
            }
        }

        private bool _IsSelected = false;
        /// <summary>
        /// Gets or sets whether property is selected in UI.
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        /// <summary>
        /// Gets the target object this property represents.
        /// </summary>
        public object Target
        {
            get
            {
                // Target and Targets are exclusive: when the collection edits several objects
                // Target is null, and when it has a single object Targets is null.
                if (_ParentCollection == null || _ParentCollection.Targets != null)
                    return null;
                return _ParentCollection.Target;
            }
        }
        /// <summary>
        /// Gets the target objects this property represents.
        /// </summary>
        public IList Targets
        {
            get
            {
                if (_ParentCollection == null || _ParentCollection.Target != null)
                    return null;
                return _ParentCollection.Targets;
            }
        }

        private int _HierarchyLevel = -1;
        /// <summary>
        /// Gets the property hierarchy level starting with 0. SubProperties have greater levels starting from 1.
        /// </summary>
        public int HierarchyLevel
        {
            get
            {
                // Computed once and cached; setting ParentProperty after the first read does not
                // change the level.
                if (_HierarchyLevel < 0)
                {
                    _HierarchyLevel = (ParentProperty == null ? 0 : ParentProperty.HierarchyLevel + 1);
                }
                return _HierarchyLevel;
            }
        }
        /// <summary>
        /// Gets whether property is SubProperty. SubProperties are always associated with parent properties.
        /// </summary>
        public bool IsSubProperty { get { return HierarchyLevel > 0; } }

        private string _DisplayName = null;
        /// <summary>
        /// Gets or sets property display name.
        /// </summary>
        public string DisplayName
        {
            get { return _DisplayName; }
            set 
            {
                if (value != _DisplayName)
                {
                    _DisplayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        private string _Category = null;
        /// <summary>
        /// Gets or sets the property category.
        /// </summary>
        public string Category
        {
            get { return _Category; }
            set
            {
                if (value != _Category)
                {
                    _Category = value;
                    OnPropertyChanged("Category");
                }
            }
        }


        private string _CategorySortString = null;
        /// <summary>
        /// Gets or sets the sort string to use when sorting each property by category. Default value if not set is same as Category.
        /// </summary>
        public string CategorySortString
        {
            get
            {
                if (_CategorySortString == null)
                    return Category;
                return _CategorySortString;
            }
            set
            {
                if (_CategorySortString != value)
                {
                    _CategorySortString = value;
                }
            }
        }

        private string _SortString = null;
        /// <summary>
        /// Gets or sets the sort string to use when sorting each property. Default value if not set is same as DisplayName.
        /// </summary>
        public string SortString
        {
            get
            {
                if (_SortString == null)
                    return DisplayName;
                return _SortString;
            }
            set
            {
                _SortString = value;
                OnPropertyChanged("SortString");
            }
        }
        private string _Description = null;
        /// <summary>
        /// Gets or sets the property description.
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private bool _IsReadOnly = false;
        /// <summary>
        /// Gets whether property is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                if (value != _IsReadOnly)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        private Type _PropertyType = null;
        /// <summary>
        /// Gets the property value type.
        /// </summary>
        public Type PropertyType
        {
            get
            {
                // With no descriptor type, the type is taken from the first non-null value and
                // then kept, even if later values have another type.
                if (_PropertyType == null && _Value != null)
                {
                    // Property type can be null in case we are showing dynamic instances
                    _PropertyType = _Value.GetType();
                }
                return _PropertyType;
            }
            set
            {
                if (value != _PropertyType)
                {
                    _PropertyType = value;
                    OnPropertyChanged("PropertyType");
                }
            }
        }

        private object _Value = null;
        /// <summary>
        /// Gets or sets the property current value.
        /// </summary>
        public object Value
        {
            get { return _Value; }
            set
            {
                // Assignments to a read-only property are ignored silently, not rejected.
                if (IsReadOnly)
                    return;
                var newValue = value;
                // An empty string means "no value" and becomes null, which for value types becomes
                // the type's default instance below.
                if (newValue is string && string.IsNullOrEmpty((string)newValue))
                    newValue = null;
                if (newValue != null)
                {
                    var newType = newValue.GetType();
                    // The TypeConverter is tried first, for example turning the text "12" into an
                    // int; Convert.ChangeType is the fallback only for IConvertible values the
                    // property type cannot accept directly.
                    if (newType != PropertyType && TypeConverter != null && TypeConverter.CanConvertFrom(newValue.GetType()))
                        newValue = TypeConverter.ConvertFrom(value);
                    else if (PropertyType != null && !PropertyType.IsAssignableFrom(newType) && newType.GetInterface("IConvertible") != null)
                    {
                        newValue = Convert.ChangeType(value, PropertyType);
                    }
                }
                else if (PropertyType != null && PropertyType.IsValueType)
                {
                    // Null cannot be stored in a value type, so it becomes the type's default,
                    // such as 0 for int or false for bool.
                    newValue = Activator.CreateInstance(PropertyType);
                }

                // Equal values make no write, no validation and no events.
                if ((newValue != null && !newValue.Equals(_Value)) ||
                    (newValue == null && _Value != null))
                {
                    object oldValue = _Value;
                    _Value = newValue;
                    // The new value is stored first because Validate and the source update read
                    // it; if either throws, the old value is restored before the exception is
                    // passed on.
                    try
                    {
                        Validate();
                        // Sub-properties write through their parent property, which rebuilds the
                        // parent value; only top-level properties write directly to the source
                        // objects.
                        if (IsSubProperty)
                            this.ParentCollection.ParentProperty.UpdateValueFromSubPropertyChanged(this);
                        else
                            UpdatePropertySourceFromValue();
                    }
                    catch
                    {
                        _Value = oldValue;
                        throw;
                    }
                    // Sub-properties are reloaded so they show the members of the new value.
                    if (this.SubProperties != null)
                        this.SubProperties.Load();
                    OnValueChanged();
                    OnPropertyChanged("Value");
                    if (ParentCollection != null)
                        ParentCollection.FirePropertyValueChanged(this.Name);
                }
            }
        }
        private PropertyGridPropertyCollection _SubProperties = null;
        /// <summary>
        /// Gets or sets the collection of sub-properties if the property is decomposed into sub properties.
        /// </summary>
        public PropertyGridPropertyCollection SubProperties
        {
            get
            {
                // Built at most once; if the new collection is empty, SubProperties stays null and
                // the build is not tried again.
                if (ShowSubProperties == true && !_HasSubPropertiesChecked)
                {
                    _HasSubPropertiesChecked = true;
                    var subProps = new PropertyGridPropertyCollection(this, _ParentCollection.Grid);
                    if (subProps.Count > 0)
                        _SubProperties = subProps;
                }
                return _SubProperties;
            }
            set
            {
                _SubProperties = value;
            }
        }

        private bool _HasSubPropertiesChecked = false;
        private TypeConverter _TypeConverter = null;
        /// <summary>
        /// Gets or sets the type converter assigned for the property.
        /// </summary>
        public TypeConverter TypeConverter
        {
            get
            {
                // With no converter assigned, the descriptor's converter is returned but not
                // cached.
                if (_TypeConverter == null && Property != null)
                    return Property.Converter;
                return _TypeConverter;
            }
            set
            {
                _TypeConverter = value;
            }
        }
        internal bool IsTypeConverterSet { get { return _TypeConverter != null; } }

        private bool? _AllowReset = null;
        /// <summary>
        /// Gets or sets whether property value can be reset via UI.
        /// </summary>
        public bool AllowReset
        {
            get
            {
                // The default is taken from IsReadOnly on the first read and kept, so a later
                // change to IsReadOnly does not change AllowReset.
                if (_AllowReset == null)
                    _AllowReset = !IsReadOnly;
                return _AllowReset.Value;
            }
            set { _AllowReset = value; }
        }

        private ICommand _ResetCommand = null;
        /// <summary>
        /// Gets or sets the command that is invoked when property is reset via UI or API.
        /// </summary>
        public ICommand ResetCommand
        {
            get { return _ResetCommand ?? (_ResetCommand = new RelayCommand((p) => { this.Reset(); }, (p) => { return this.GetCanReset(); })); }
            set { _ResetCommand = value; }
        }

        /// <summary>
        /// Resets the value
        /// </summary>
        public virtual void Reset()
        {
            if (Property != null && Target != null)
            {
                // Dependency properties are reset with ClearValue semantics, so the value falls
                // back to its default or inherited value instead of being set.
                DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(Property);
                if (dpd != null)
                {
                    dpd.ResetValue(Target);
                    SetValueNoVerify(Property.GetValue(Target));
                    if (this.SubProperties != null)
                        this.SubProperties.Load();
                    OnValueChanged();
                    if (ParentCollection != null)
                        ParentCollection.FirePropertyValueChanged(this.Name);
                    return;
                }
                if (Property.CanResetValue(Target))
                {
                    try
                    {
                        Property.ResetValue(Target);
                        Value = Property.GetValue(Target);
                        return;
                    }
                    catch (ArgumentException)
                    {
                        if (IsTypeConverterSet)
                        {
                            var dva = Property.GetAttribute<System.ComponentModel.DefaultValueAttribute>();
                            if (dva != null && dva.Value != null && TypeConverter.CanConvertFrom(dva.Value.GetType()))
                            {
                                var newValue = TypeConverter.ConvertFrom(dva.Value);
                                Value = newValue;
                                return;
                            }
                        }
                    }
                }
            }
            // Fallback: value types get their default instance and reference types get null,
            // unless the property is read-only.
            if (PropertyType != null && !IsReadOnly)
            {
                if (PropertyType.IsValueType)
                    Value = Activator.CreateInstance(PropertyType);
                else
                    Value = null;
            }
        }

        /// <summary>
        /// Gets whether property can be reset.
        /// </summary>
        public virtual bool GetCanReset()
        {
            return AllowReset;
        }
        #endregion

        #region Protected
        /// <summary>
        /// A property has changed, notify any listeners.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                //create the arg for the event.
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                //fire the event.
                handler(this, args);
            }
        }
        /// <summary>
        /// Raises ValueChanged event.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            EventHandler handler = ValueChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when property has change its parent PropertyGridPropertyCollection.
        /// </summary>
        protected virtual void OnParentCollectionChanged()
        {
        }
        /// <summary>
        /// Sets the value with no conversion, validation, source write or ValueChanged event; only
        /// PropertyChanged is raised.
        /// </summary>
        protected internal void SetValueNoVerify(object value)
        {
            _Value = value;
            OnPropertyChanged("Value");
        }

        #endregion
        /// <summary>
        /// Updates underlying property source with new property value.
        /// </summary>
        protected virtual void UpdatePropertySourceFromValue()
        {
            if (Property != null)
            {
                if (this.Target != null)
                    Property.SetValue(Target, _Value);
                else
                {
                    if (Targets != null)
                    {
                        // With several targets the same value object is assigned to every target.
                        foreach (var o in Targets)
                        {
                            Property.SetValue(o, _Value);
                        }
                    }
                }
            }
        }

        private void Validate()
        {
            var validator = Validator;
            if (validator == null && ParentCollection != null && ParentCollection.Grid != null)
                validator = ParentCollection.Grid.PropertyValidator;
            string errorMessage = null;
            if (validator != null)
                errorMessage = validator.Validate(this);
            // The callback runs only when the validator has passed, so the validator's message
            // wins when both would fail.
            if (string.IsNullOrEmpty(errorMessage) && ValidationCallback != null)
                errorMessage = ValidationCallback(this);

            // Failure is reported by throwing, which the Value setter catches in order to restore
            // the old value.
            if (!string.IsNullOrEmpty(errorMessage))
                throw new InvalidOperationException(errorMessage);
        }

        private void SetValueFromPropertySource()
        {
            if (Property != null)
            {
                if (Target != null)
                {
                    this._Value = Property.GetValue(Target);
                }
                else if (Targets != null && Targets.Count > 0)
                {
                    // With several targets, the first one's value is shown.
                    this._Value = Property.GetValue(Targets[0]);
                }
            }
        }

        private void UpdateValueFromSubPropertyChanged(PropertyGridProperty subProperty)
        {
            // A value-type parent holds a boxed copy, so the changed copy must be written back to
            // the target; a reference-type parent is changed in place.
            if (this.PropertyType.IsValueType)
            {
                var depDescriptor = DependencyPropertyDescriptor.FromProperty(this.Property);
                if (depDescriptor != null)
                {
                    IList targets = Target != null ? new object[] { Target } : Targets;
                    // While the dependency property is unset, a fresh default instance gets the
                    // sub-value and is set locally, so the shared default value is not changed.
                    foreach (DependencyObject target in targets)
                    if (DependencyExtensions.IsUnsetValue(depDescriptor.DependencyProperty, target, true))
                    {
                        var newValue = Activator.CreateInstance(this.PropertyType);
                        subProperty.Property.SetValue(newValue, subProperty.Value);
                        target.SetValue(depDescriptor.DependencyProperty, newValue);
                        this._Value = newValue;
                    }
                    else
                    {
                        subProperty.Property.SetValue(this.Value, subProperty.Value);
                        // The value is cleared before it is set so the boxed struct changed in
                        // place is set again as a new local value.
                        target.ClearValue(depDescriptor.DependencyProperty);
                        target.SetValue(depDescriptor.DependencyProperty, this.Value);
                    }
                }
                else
                {
                    object currentValue = this.Value;
                    subProperty.Property.SetValue(currentValue, subProperty.Value);
                    this._Value = currentValue;
                    UpdatePropertySourceFromValue();
                }
            }
            else
                subProperty.Property.SetValue(this.Value, subProperty.Value);
            OnPropertyChanged("Value");
            // The change is passed up to each ancestor, since nested value types must be rebuilt
            // level by level; the topmost one raises the collection's value-changed notification.
            if (this.IsSubProperty && _ParentProperty != null)
            {
                _ParentProperty.UpdateValueFromSubPropertyChanged(this);
            }
            else if (_ParentCollection != null)
                _ParentCollection.FirePropertyValueChanged(this.Property.Name);
        }

        private void ApplyPropertyDefinitionOverrides()
        {
            var pd = PropertyDefinition;
            if (pd == null)
                return;
            if (pd.DisplayNameOverride != null)
                DisplayName = pd.DisplayNameOverride;
            if (pd.CategoryOverride != null)
                Category = pd.CategoryOverride;
            // Sort strings are reset when the override is removed, so the defaults from
            // DisplayName and Category apply again; the other fields keep their last override.
            if (pd.SortStringOverride != null)
                _SortString = pd.SortStringOverride;
            else
                _SortString = null;
            if (pd.CategorySortStringOverride != null)
                _CategorySortString = pd.CategorySortStringOverride;
            else
                _CategorySortString = null;
            if (pd.DescriptionOverride != null)
                Description = pd.DescriptionOverride;
            if (pd.TypeConverterOverride != null)
                TypeConverter = pd.TypeConverterOverride;
            if (pd.EditorDescriptorOverride != null)
                EditorDescriptor = pd.EditorDescriptorOverride;
            // ShowPropertyOverride is applied only when it has been set locally, so a default
            // value on the definition does not hide the property.
            if (DependencyExtensions.IsUnsetValue(PropertyDefinition.ShowPropertyOverrideProperty, pd, true) == false && pd.ShowPropertyOverride != null)
                this.Show = pd.ShowPropertyOverride.Value;

        }

        private void HandlePropertyDefinitionPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ApplyPropertyDefinitionOverrides();
        }
    }
}
