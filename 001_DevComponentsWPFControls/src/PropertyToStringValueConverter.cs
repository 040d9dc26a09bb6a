/*
 * Converts property values to display strings and back for the property grid, preferring the
 * property's own TypeConverter and giving it a type descriptor context built from the
 * PropertyGridProperty passed as the binding parameter. Convert tries the context-aware
 * conversion, then the plain one, then ToString, and discards converter errors along the way.
 * ConvertBack tries the same converter on the incoming value and, when no converter is found, uses
 * Convert.ChangeType for IConvertible values; its final attempt lets exceptions reach the caller.
 * BooleanEditorDescriptor's converter derives from this class and falls back to these methods for
 * values it does not map itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Default value converter for properties of various types that ensures value is stringified properly.
    /// </summary>
    public class PropertyToStringValueConverter : IValueConverter
    {
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null stays null and strings pass through unchanged, without a converter lookup.
            if (value == null) return null;
            if (value is string) return value;

            ITypeDescriptorContext context = null;

            // The cast throws if the parameter is some other type; a null parameter skips all
            // converters and goes straight to ToString.
            PropertyGridProperty p = (PropertyGridProperty)parameter;
            if (p != null)
            {
                TypeConverter c = p.TypeConverter;
                if (c != null)
                {
                    // A context is built only for the property's own converter, so that converter
                    // can reach the owning property; a converter found from the value's runtime
                    // type gets a null context.
                    context = new PropertyToStringValueConverterContext(p);
                }
                else
                {
                    c = TypeDescriptor.GetConverter(value);
                }
                if (c != null)
                {
                    // The context-aware overload is tried first; if it refuses or throws, the
                    // context-free overload below is tried, and ToString is the last resort.
                    if (c.CanConvertTo(context, typeof(string)))
                    {
                        try
                        {
                            return c.ConvertTo(context, culture, value, typeof(string));
                        }
                        catch
                        {
                        }
                    }
                    if (c.CanConvertTo(typeof(string)))
                    {
                        try
                        {
                            return c.ConvertTo(value, typeof(string));
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return value.ToString();
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            object convertedValue = null;

            ITypeDescriptorContext context = null;

            PropertyGridProperty p = (PropertyGridProperty)parameter;
            // Here the parameter is required: p is dereferenced without a null check.
            TypeConverter c = p.TypeConverter;
            if (c != null)
            {
                context = new PropertyToStringValueConverterContext(p);
            }
            else
            {
                // Looks up by the declared property type rather than the incoming value's type,
                // since the incoming value is usually the edited string.
                c = TypeDescriptor.GetConverter(p.PropertyType);
            }

            try
            {
                if (c != null)
                {
                    if (c.CanConvertFrom(context, value.GetType()))
                    {
                        try
                        {
                            return c.ConvertFrom(context, null, value);
                        }
                        catch
                        {
                        }
                    }

                    // Reached when the context-aware conversion is refused or throws, and an error
                    // thrown here reaches the caller.
                    convertedValue = c.ConvertFrom(value);
                }
                else if (value.GetType().GetInterface("IConvertible") != null)
                {
                    // Example: the string "42" with an int targetType becomes 42, parsed with the
                    // current culture.
                    convertedValue = System.Convert.ChangeType(value, targetType);
                }
            }
            catch
            {
                throw;
            }
            return convertedValue;
        }

        /// <summary>
        /// Context exposing the grid property's Value as Instance and its descriptor as
        /// PropertyDescriptor; GetService answers only for PropertyGridProperty, there is no
        /// container, and change notifications do nothing.
        /// </summary>
        private class PropertyToStringValueConverterContext : ITypeDescriptorContext, IServiceProvider
        {
            private PropertyGridProperty _Property;
            public PropertyToStringValueConverterContext(PropertyGridProperty property)
            {
                _Property = property;
                if (property != null)
                {
                    this.Instance = property.Value;
                    this.PropertyDescriptor = property.Property;
                }
            }

            public object Instance { get; private set; }

            public PropertyDescriptor PropertyDescriptor { get; private set; }

            public object GetService(Type serviceType)
            {
                if (serviceType == typeof(PropertyGridProperty)) return _Property;
                return null;
            }

            public IContainer Container
            {
                get { return null; }
            }

            public void OnComponentChanged()
            {
            }

            public bool OnComponentChanging()
            {
                // Reports to converters that the component cannot be changed through this context.
                return false;
            }
        }
    }
}
