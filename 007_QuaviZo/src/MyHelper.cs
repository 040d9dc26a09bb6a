/*
 * Declares a bool attached property, IsGroupCaptionVisible, that any DependencyObject can carry.
 * The static Get and Set pair reads and writes it through GetValue and SetValue, and an object
 * that was never set reads false from the registered default.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Windows;
using System.Windows.Controls;


using System.Windows.Media.Animation;


namespace QuaviZo
{
    public class MyHelper
    {
        public static bool GetIsGroupCaptionVisible(DependencyObject obj)
        {
            // The cast to bool holds because the property is registered as typeof(bool) with a
            // non-null default of false.
            return (bool)obj.GetValue(IsGroupCaptionVisibleProperty);
        }

        public static void SetIsGroupCaptionVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsGroupCaptionVisibleProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsGroupCaptionVisible.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsGroupCaptionVisibleProperty =
            DependencyProperty.RegisterAttached("IsGroupCaptionVisible", typeof(bool), typeof(MyHelper), new PropertyMetadata(false));
    }
  
}
