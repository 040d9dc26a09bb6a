/*
 * Remembers, for each data item, the dependency property values that a container holds away from
 * their defaults, and later writes them back onto a container. StoreValues gathers the values into
 * a dictionary per item, which is held only by a weak reference so the list does not keep items
 * alive. RestoreValues finds the same item's dictionary and sets each saved value. Both calls go
 * through FindStoredValuesForItem, which also drops entries whose item has been collected.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Used internally
    /// </summary>
    public class StoredContainerValues
    {
        /// <summary>
        /// Stays null until the first item is stored; each entry holds one item's saved values.
        /// </summary>
        private List<StoredContainerValueCollection> _StoredValues;
        public void StoreValues(object item, UIElement container, params DependencyProperty[] properties)
        {
            int index;
            // index is -1 when the item has no entry; an entry that is found is updated in place,
            // so it never needs adding again.
            StoredContainerValueCollection col = FindStoredValuesForItem(item, out index);
            if (col == null)
                col = new StoredContainerValueCollection();
            foreach (DependencyProperty p in properties)
                col.AddOrUpdateValue(p, container);
            if (col.Count > 0)
            {
                if (index < 0)
                {
                    EnsureStoredValues();
                    col.Reference = new WeakReference(item);
                    _StoredValues.Add(col);
                }
            }
            else if (index >= 0)
            {
                // Every stored property is back at its default, so the empty entry is dropped.
                _StoredValues.RemoveAt(index);
            }
        }

        private class StoredContainerValueCollection : Dictionary<DependencyProperty, object>
        {
            public WeakReference Reference { get; set; }

            public object Item
            {
                // Becomes null once the item has been garbage collected, which marks the entry as
                // dead.
                get { return Reference.Target; }
            }

            public void AddOrUpdateValue(DependencyProperty property, UIElement container)
            {
                // Only values that differ from the default are kept, and a stored value that has
                // returned to its default is removed.
                bool isDefaultValue = property.IsDefaultValue(container);
                if (ContainsKey(property))
                {
                    if (isDefaultValue)
                        Remove(property);
                    else
                        this[property] = container.GetValue(property);
                }
                else if (!isDefaultValue)
                    Add(property, container.GetValue(property));
            }
        }

        public void RestoreValues(object item, UIElement container)
        {
            int index;
            StoredContainerValueCollection col = FindStoredValuesForItem(item, out index);
            if (col != null)
            {
                foreach (DependencyProperty key in col.Keys.ToList())
                {
                    // Each value is set as a local value, and the entry stays stored after it is
                    // restored.
                    container.SetValue(key, col[key]);
                }
            }
        }

        private void EnsureStoredValues()
        {
            if (_StoredValues == null)
                _StoredValues = new List<StoredContainerValueCollection>();
        }

        private StoredContainerValueCollection FindStoredValuesForItem(object item, out int index)
        {
            index = -1;
            if (_StoredValues == null)
                return null;
            // Work backwards to we can remove dead items.
            for (int i = _StoredValues.Count - 1; i >= 0; i--)
            {
                var col = _StoredValues[i];
                // Going backwards, removals do not move indices that are still to be visited, and
                // the index found is moved down when an entry below it is removed.
                if (col.Item == item)
                    index = i;
                if (col.Item == null)
                {
                    // Dead container
                    _StoredValues.RemoveAt(i);
                    if (index > i)
                        index--;
                }
            }
            return index >= 0 ? _StoredValues[index] : null;
        }
    }
}
