// Stand-in for the Visual Studio designer extensibility library (Microsoft.Windows.Design):
// only the members that DevComponents.WPF.Controls.VisualStudio.Design calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>
    /// Implemented by a designer assembly to hand its attribute table to the designer.
    /// </summary>
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }

    /// <summary>
    /// The design-time attributes of each type, as the builder collected them.
    /// </summary>
    public sealed class AttributeTable
    {
        private readonly Dictionary<Type, List<Attribute>> _Attributes;

        internal AttributeTable(Dictionary<Type, List<Attribute>> attributes)
        {
            _Attributes = attributes;
        }
    }

    /// <summary>
    /// Collects design-time attributes per type and creates the table from them.
    /// </summary>
    public class AttributeTableBuilder
    {
        private readonly Dictionary<Type, List<Attribute>> _Attributes = new Dictionary<Type, List<Attribute>>();

        public void AddCustomAttributes(Type type, params Attribute[] attributes)
        {
            List<Attribute> list;
            if (!_Attributes.TryGetValue(type, out list))
                _Attributes[type] = list = new List<Attribute>();
            list.AddRange(attributes);
        }

        public AttributeTable CreateTable()
        {
            var copy = new Dictionary<Type, List<Attribute>>();
            foreach (var pair in _Attributes)
                copy[pair.Key] = new List<Attribute>(pair.Value);
            return new AttributeTable(copy);
        }
    }
}
