using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
  /// <summary>
  /// Represents a collection of PropertyDefinition objects.
  /// </summary>
  public class PropertyDefinitionCollection : ObservableCollection<PropertyDefinition>
  {
    /// <summary>
    /// Builds the effective definition for a descriptor. Merge only fills values still unset, so
    /// the earlier passes win: name-based over type-based, type-based over category, and category
    /// over global.
    /// </summary>
    internal PropertyDefinition GetDefinition(PropertyDescriptor property, Type sourceType)
    {
      PropertyDefinition effectiveDefinition = new PropertyDefinition();
      // Name-based definitions go first so that they take priority over every broader match that
      // follows.
      this.ApplyNameBasedDefinitions(property.Name, sourceType, effectiveDefinition);
      // The dependency property descriptor lets definitions that target an owner type match. It is
      // null for plain CLR properties, so owner-type definitions then never apply.
      this.ApplyTypeBasedDefinitions(property.PropertyType, sourceType, effectiveDefinition, DependencyPropertyDescriptor.FromProperty(property));
      // This runs after the name and type passes so a CategoryOverride they set is used as the
      // category to match.
      this.ApplyCategoryBasedDefinitions(property.Category, sourceType, effectiveDefinition);
      this.ApplyGlobalDefinitions(sourceType, effectiveDefinition);
      return effectiveDefinition;
    }
    
    /// <summary>
    /// Same ordering as GetDefinition. The explicitly supplied definition is merged first, so its
    /// set values override anything in the collection.
    /// </summary>
    internal PropertyDefinition MergeApplicableDefinitions(PropertyDefinition propertyDefinition, PropertyGridProperty property)
    {
      PropertyDefinition effectiveDefinition = new PropertyDefinition();
      if (propertyDefinition != null)
        Merge(effectiveDefinition, propertyDefinition);
      // The source type is null when there is no target. Every definition restricted by
      // SelectedObjectType is then skipped.
      Type sourceType = property.Target != null ? property.Target.GetType() : null;
      ApplyNameBasedDefinitions(property.Name, sourceType, effectiveDefinition);
      // The descriptor is looked up with the target's runtime type as both the lookup and the
      // owner type. Without a target no owner-type definition can match.
      var dp = property.Target != null ? DependencyPropertyDescriptor.FromName(property.Name, property.Target.GetType(), property.Target.GetType()) : null;
      // Type-based definitions are skipped entirely when the property type is unknown.
      if(property.PropertyType!=null)
        this.ApplyTypeBasedDefinitions(property.PropertyType, sourceType, effectiveDefinition, dp);
      this.ApplyCategoryBasedDefinitions(property.Category, sourceType, effectiveDefinition);
      this.ApplyGlobalDefinitions(sourceType, effectiveDefinition);
      return effectiveDefinition;
    }

    /// <summary>
    /// Apply all property definitions that are based on the property name.
    /// </summary>
    private void ApplyNameBasedDefinitions(string propertyName, Type sourceType, PropertyDefinition effectiveDefinition)
    {
      // Loop across the collection backwards because the most recent definition added should take
      // priority.
      for (int i = this.Count - 1; i >= 0; i--)
      {
        PropertyDefinition definedDefinition = this[i];

        // Apply only definitions targeted to the source's type. If there is no type specified, assume the definition is a general one
        // that applies to all types.
        if (definedDefinition.SelectedObjectType != null && (sourceType == null || !definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType)))
          continue;

        // Definitions matching by name are merged regardless of their type or category targets.
        if (definedDefinition.TargetPropertyName == propertyName)
        {
          // When several definitions match, the one added last is merged first and keeps its
          // values. Earlier ones only fill what is still unset.
          Merge(effectiveDefinition, definedDefinition);
        }
      }
    }

    /// <summary>
    /// Apply all property definitions that uses the property type.
    /// </summary>
    private void ApplyTypeBasedDefinitions(Type propertyType, Type sourceType, PropertyDefinition effectiveDefinition, DependencyPropertyDescriptor dp)
    {
      // Create a new temporary list so we can insert definitions in proper order so more-derived types
      // are applied later.
      List<PropertyDefinition> sortedDefinitions = new List<PropertyDefinition>();

      // Loop across the collection backwards because the most recent definition added should take
      // priority.
      for (int i = this.Count - 1; i >= 0; i--)
      {
        PropertyDefinition definedDefinition = this[i];

        // Apply only definitions targeted to the source's type. If their is no type specified, assume the definition is a general one
        // that applies to all types.
        if (definedDefinition.SelectedObjectType != null && (sourceType == null || !definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType)))
          continue;

        // Apply only definitions that reference the same type as this property
        if (definedDefinition.TargetPropertyType != null && definedDefinition.TargetPropertyType.IsAssignableFrom(propertyType))
        {
          bool ownerTypeMatch = false;
          // Without an owner type the definition matches on property type alone. With one, the
          // property must be a dependency property declared on that owner or a subclass.
          if (definedDefinition.TargetPropertyOwnerType != null)
          {
            if (dp != null && definedDefinition.TargetPropertyOwnerType.IsAssignableFrom(dp.DependencyProperty.OwnerType))
              ownerTypeMatch = true;
          }
          else
            ownerTypeMatch = true;

          if (ownerTypeMatch)
          {
            // Sort into temporary collection so that the more-specific types are applied last
            for (int j = sortedDefinitions.Count - 1; j >= 0; j--)
            {
              PropertyDefinition definition = sortedDefinitions[j];
              // An equal type does not trigger insertion, so an older definition for the same type
              // stays behind the newer one already in the list.
              if (definition.TargetPropertyType == null ||
                  (definition.TargetPropertyType != definedDefinition.TargetPropertyType &&  // insert it after a same type since we are iterating in reverse and it should have priority
                  definition.TargetPropertyType.IsAssignableFrom(definedDefinition.TargetPropertyType)))
              {
                sortedDefinitions.Insert(j, definedDefinition);
                break;
              }
            }

            // No less-specific entry was found, so the definition goes at the end with the lowest
            // priority.
            if (!sortedDefinitions.Contains(definedDefinition))
              sortedDefinitions.Add(definedDefinition);
          }
        }
        else if (definedDefinition.TargetPropertyOwnerType != null)
        {
          // Owner-only definitions, with no property type, match every property declared on that
          // owner type. They are appended at lowest priority.
          if (dp != null && definedDefinition.TargetPropertyOwnerType.IsAssignableFrom(dp.DependencyProperty.OwnerType))
          {
            sortedDefinitions.Add(definedDefinition);
          }
        }
      }

      // Loop over the now sorted collection and merge the applicable definitions into the effective definition
      foreach (PropertyDefinition sortedDefinition in sortedDefinitions)
      {
        Merge(effectiveDefinition, sortedDefinition);
      }
    }

    private void ApplyCategoryBasedDefinitions(string category, Type sourceType, PropertyDefinition effectiveDefinition)
    {
      // Loop across the collection backwards because the most recent definition added should take
      // priority.
      for (int i = this.Count - 1; i >= 0; i--)
      {
        PropertyDefinition definedDefinition = this[i];

        // Apply only definitions targeted to the source's type. If their is no type specified, assume the definition is a general one
        // that applies to all types.
        if (definedDefinition.SelectedObjectType != null && (sourceType == null || !definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType)))
          continue;

        // Only pure category definitions apply here. Any definition that also names a property or
        // type was already handled, or deliberately not applied, by the earlier passes.
        if (definedDefinition.TargetPropertyName == null &&
          definedDefinition.TargetPropertyType == null &&
          definedDefinition.TargetCategory != null)
        {
          bool effectiveMatch = false;
          // An overridden category replaces the descriptor's category for matching. The property
          // is then styled as a member of the category it is shown in.
          if (effectiveDefinition.CategoryOverride != null)
          {
            if (definedDefinition.TargetCategory == effectiveDefinition.CategoryOverride)
              effectiveMatch = true;
          }
          else if (definedDefinition.TargetCategory == category)
            effectiveMatch = true;

          if (effectiveMatch)
            Merge(effectiveDefinition, definedDefinition);
        }
      }
    }

    private void ApplyGlobalDefinitions(Type sourceType, PropertyDefinition effectiveDefinition)
    {
      for (int i = this.Count - 1; i >= 0; i--)
      {
        PropertyDefinition definedDefinition = this[i];
        // Apply only definitions targeted to the source's type. If their is no type specified, assume the definition is a general one
        // that applies to all types.
        if (definedDefinition.SelectedObjectType != null && (sourceType == null || !definedDefinition.SelectedObjectType.IsAssignableFrom(sourceType)))
          continue;
        // Global definitions are those with no targeting field set at all. SelectedObjectType may
        // still restrict them to a source type.
        if (definedDefinition.TargetCategory == null &&
            definedDefinition.TargetPropertyName == null &&
            definedDefinition.TargetPropertyType == null &&
            definedDefinition.TargetPropertyOwnerType == null &&
            definedDefinition.PropertyGridPropertyType == null)
          Merge(effectiveDefinition, definedDefinition);
      }
    }

    private static void Merge(PropertyDefinition effectiveDefinition, PropertyDefinition definedDefinition)
    {
      // The grid property type is only copied when the effective definition has none yet.
      if (effectiveDefinition.PropertyGridPropertyType == null && definedDefinition.PropertyGridPropertyType != null)
        effectiveDefinition.PropertyGridPropertyType = definedDefinition.PropertyGridPropertyType;

      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.CategorySortStringOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.SortStringOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.DisplayNameOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.CategoryOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.DescriptionOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ShowPropertyOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.EditorStyleProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.PropertyGridItemStyleProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ValidationErrorTemplateProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.TypeConverterOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.AllowResetOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.ShowSubPropertiesOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.MaxSubPropertyLevelOverrideProperty);
      Merge(effectiveDefinition, definedDefinition, PropertyDefinition.EditorDescriptorOverrideProperty);

      // Validation rules accumulate from every matching definition rather than following
      // first-set-wins. A rule present in two matching definitions is added twice.
      if (definedDefinition.HasValidationRules)
      {
        foreach (ValidationRule validationRule in definedDefinition.ValidationRules)
        {
          effectiveDefinition.ValidationRules.Add(validationRule);
        }
      }
    }

    private static void Merge(PropertyDefinition effectiveDefinition, PropertyDefinition definedDefinition, DependencyProperty property)
    {
      // The value is copied only when the effective definition has no value yet and the source
      // definition has one. This is what makes the first merged definition win.
      if (DependencyExtensions.IsUnsetValue(property, effectiveDefinition, true) && !DependencyExtensions.IsUnsetValue(property, definedDefinition, true))
      {
        // Need to bind because DP can be cleared by data virtualization while resolving definition
        effectiveDefinition.Bind(property, definedDefinition, property);
      }
    }
  }
}
