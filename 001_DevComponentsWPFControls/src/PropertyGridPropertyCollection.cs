using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The properties the PropertyGrid shows: those of the grid's SelectedObject, or the ones all
    /// of its SelectedObjects share, or for sub-properties those of the parent property's value.
    /// The grid's filters (BrowsableAttributes, IgnoredProperties, IgnoredCategories,
    /// ShowReadOnlyProperties, ShowAttachedDependencyProperties) and its PropertyDefinitions apply.
    /// </summary>
    public class PropertyGridPropertyCollection : ObservableCollection<PropertyGridProperty>
    {
        #region Constructors

        /// <summary>
        /// Creates the collection of the grid's selected objects; it reloads whenever they change.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGrid grid)
        {
            Grid = grid;
            grid.AddHandler(PropertyGrid.SelectedObjectChangedEvent, new RoutedEventHandler(HandleSelectionChanged));
            grid.AddHandler(PropertyGrid.SelectedObjectsChangedEvent, new RoutedEventHandler(HandleSelectionChanged));
        }

        /// <summary>
        /// Creates and loads the sub-properties of the parent property's value.
        /// </summary>
        public PropertyGridPropertyCollection(PropertyGridProperty parentProperty, PropertyGrid grid)
        {
            Grid = grid;
            ParentProperty = parentProperty;
            Load();
        }

        #endregion

        #region Public Properties

        public PropertyGrid Grid { get; private set; }

        /// <summary>
        /// Gets the property whose sub-properties this collection holds, or null for the grid's own collection.
        /// </summary>
        public PropertyGridProperty ParentProperty { get; private set; }

        /// <summary>
        /// Gets the single object edited, or null when several are.
        /// </summary>
        public object Target { get; private set; }

        /// <summary>
        /// Gets the objects edited together, or null when a single one is.
        /// </summary>
        public IList Targets { get; private set; }

        /// <summary>
        /// Gets the property named by the edited object's DefaultPropertyAttribute, or null.
        /// </summary>
        public PropertyGridProperty DefaultProperty
        {
            get
            {
                object source = Target ?? (Targets != null && Targets.Count > 0 ? Targets[0] : null);
                if (source == null)
                    return null;
                PropertyDescriptor descriptor = TypeDescriptor.GetDefaultProperty(source);
                return descriptor == null ? null : this[descriptor.Name];
            }
        }

        /// <summary>
        /// Gets the property with the name, or null.
        /// </summary>
        public PropertyGridProperty this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the properties from the edited objects.
        /// </summary>
        public void Load()
        {
            Clear();
            if (ParentProperty != null)
            {
                Target = ParentProperty.Value;
                Targets = null;
            }
            else
            {
                Targets = Grid.SelectedObjects;
                Target = Targets == null ? Grid.SelectedObject : null;
            }

            object source = Target ?? (Targets != null && Targets.Count > 0 ? Targets[0] : null);
            if (source == null)
                return;

            Attribute[] attributes = Grid.BrowsableAttributes != null ? Grid.BrowsableAttributes.Cast<Attribute>().ToArray() : new Attribute[] { BrowsableAttribute.Yes };
            IEnumerable<PropertyDescriptor> descriptors = TypeDescriptor.GetProperties(source, attributes).Cast<PropertyDescriptor>();
            if (Targets != null)
            {
                // Several objects show only the properties each of them has, by name and type.
                foreach (object other in Targets.Cast<object>().Skip(1))
                {
                    PropertyDescriptorCollection otherDescriptors = TypeDescriptor.GetProperties(other, attributes);
                    descriptors = descriptors.Where(d => otherDescriptors[d.Name] != null && otherDescriptors[d.Name].PropertyType == d.PropertyType).ToList();
                }
            }

            foreach (PropertyDescriptor descriptor in descriptors)
            {
                if (descriptor.IsReadOnly && !Grid.ShowReadOnlyProperties)
                    continue;
                if (!Grid.ShowAttachedDependencyProperties)
                {
                    DependencyPropertyDescriptor dependencyDescriptor = DependencyPropertyDescriptor.FromProperty(descriptor);
                    if (dependencyDescriptor != null && dependencyDescriptor.IsAttached)
                        continue;
                }
                if (Grid.IgnoredProperties != null && Grid.IgnoredProperties.Contains(descriptor.Name))
                    continue;

                var property = new PropertyGridProperty(descriptor, Grid.PropertyDefinitions.GetDefinition(descriptor, source.GetType()));
                if (Grid.IgnoredCategories != null && Grid.IgnoredCategories.Contains(property.Category))
                    continue;
                property.ParentProperty = ParentProperty;
                property.ParentCollection = this;
                if (property.Show)
                    Add(property);
            }
        }

        /// <summary>
        /// Called after a property's value was written to the edited objects: the other
        /// properties read their values again, since setting one can change others.
        /// </summary>
        public void FirePropertyValueChanged(string propertyName)
        {
            object source = Target ?? (Targets != null && Targets.Count > 0 ? Targets[0] : null);
            if (source == null)
                return;
            foreach (PropertyGridProperty property in this.ToList())
            {
                if (property.Name == propertyName || property.Property == null)
                    continue;
                object value = property.Property.GetValue(source);
                if (!Equals(value, property.Value))
                    property.SetValueNoVerify(value);
            }
        }

        #endregion

        #region Private Implementation

        private void HandleSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Nested grids raise the same events; only this grid's own changes reload.
            if (e.OriginalSource == Grid)
                Load();
        }

        #endregion
    }
}
