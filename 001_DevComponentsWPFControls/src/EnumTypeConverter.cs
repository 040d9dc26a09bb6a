/*
 * A TypeConverter whose CanConvertFrom and CanConvertTo only forward to the base implementation,
 * so it answers exactly as TypeConverter does.
 */
using System;
using System.ComponentModel;

namespace DevComponents.WPF.Controls
{
    class EnumTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return base.CanConvertTo(context, destinationType);
        }
    }
}
