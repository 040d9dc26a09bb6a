using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// The editor descriptors of the PropertyGrid by property type. It starts with the built-in
    /// editors for Boolean, enum and Brush values; entries can be added, replaced or removed, in
    /// code or in XAML with the type as the key.
    /// </summary>
    public class EditorDescriptorSet : Dictionary<Type, EditorDescriptor>
    {
        public EditorDescriptorSet()
        {
            this[typeof(bool)] = new BooleanEditorDescriptor();
            this[typeof(Enum)] = new EnumEditorDescriptor();
            this[typeof(Brush)] = new BrushEditorDescriptor();
        }

        /// <summary>
        /// Returns the descriptor for the type: the one mapped to the type itself, else to its
        /// nearest base type, else to one of its interfaces. A nullable type is looked up by its
        /// underlying type. Returns null when none applies.
        /// </summary>
        public EditorDescriptor GetDescriptorForType(Type type)
        {
            if (type == null)
                return null;
            type = Nullable.GetUnderlyingType(type) ?? type;

            EditorDescriptor descriptor;
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (TryGetValue(current, out descriptor))
                    return descriptor;
            }
            foreach (Type interfaceType in type.GetInterfaces())
            {
                if (TryGetValue(interfaceType, out descriptor))
                    return descriptor;
            }
            return null;
        }
    }
}
