/*
 * Provides the attached VisualStyle property, which themes an element by keeping a
 * VisualStylesDictionary in its merged resources. It also exposes an event raised on every change
 * of the property and a lookup of the style in effect for an element. A non-default style adds the
 * dictionary if none is merged and updates it, and Default removes it. The style in effect is
 * found by walking up the visual tree, falling back to the logical parent, until an object with
 * the property set is found.
 */
namespace DevComponents.WPF.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public static class VisualStyleManager
    {
        private static WeakEvent<DependencyPropertyChangedEventArgs> _VisualStyleChanged;
        /// <summary>
        /// Created on first read and reused afterwards; the property callback reads it through this
        /// getter, so it is never null there.
        /// </summary>
        public static WeakEvent<DependencyPropertyChangedEventArgs> VisualStyleChanged
        {
            get
            {
                if (_VisualStyleChanged == null)
                {
                    _VisualStyleChanged = new WeakEvent<DependencyPropertyChangedEventArgs>();
                }
                return _VisualStyleChanged;
            }
        }

        public static readonly DependencyProperty VisualStyleProperty = DependencyProperty.RegisterAttached("VisualStyle", typeof(VisualStyle), typeof(VisualStyleManager),
                new FrameworkPropertyMetadata(VisualStyle.Default, (s, e) =>
                {
                    var element = s as FrameworkElement;
                    if (element != null)
                    {
                        var visualStyle =(VisualStyle)e.NewValue;
                        // Only the first VisualStylesDictionary merged directly into the element's
                        // own resources is reused or removed; dictionaries nested deeper or on
                        // ancestors are not touched.
                        var visualStyles = element.Resources.MergedDictionaries.OfType<VisualStylesDictionary>().FirstOrDefault();
                        if(visualStyle!=VisualStyle.Default)
                        {
                            if (visualStyles == null)
                            {
                                visualStyles = new VisualStylesDictionary() { VisualStyle = (VisualStyle)e.NewValue };
                                element.Resources.MergedDictionaries.Add(visualStyles);
                            }

                            visualStyles.VisualStyle = (VisualStyle)e.NewValue;
                        }
                        else
                        {
                            if (visualStyles != null)
                                element.Resources.MergedDictionaries.Remove(visualStyles);
                        }
                       
                    }

                    // Raised for every change, including changes on objects that are not
                    // FrameworkElements, which get no dictionary.
                    var changed = VisualStyleChanged;
                    if (changed != null)
                        changed.FireEvent(s, e);
                }));

        public static VisualStyle GetVisualStyle(DependencyObject obj)
        {
            return (VisualStyle)obj.GetValue(VisualStyleProperty);
        }

        public static void SetVisualStyle(DependencyObject obj, VisualStyle value)
        {
            // SetCurrentValue changes the value without replacing a binding, style setter or other
            // value source already on the property.
            obj.SetCurrentValue(VisualStyleProperty, value);
        }

        public static VisualStyle GetEffectiveVisualStyle(this FrameworkElement element)
        {
            FrameworkElement dependencyPropertyOwner;
            return element.GetEffectiveVisualStyle(out dependencyPropertyOwner);
        }

        internal static VisualStyle GetEffectiveVisualStyle(this FrameworkElement element, out FrameworkElement dependencyPropertyOwner)
        {
             DependencyObject current = element;
             // Each step tries the visual parent and uses the logical parent only when there is no
             // visual one, so the walk can continue from elements outside a visual tree.
             while (current != null && VisualStyleProperty.IsUnsetValue(current,true))
            {
                var parent = System.Windows.Media.VisualTreeHelper.GetParent(current);
                if (parent == null)
                {
                    parent = LogicalTreeHelper.GetParent(current);
                }
                current = parent;
            }
             // The owner is null when the object carrying the value is not a FrameworkElement,
             // even though its style is still returned.
             if (current != null)
             {
                 dependencyPropertyOwner = current as FrameworkElement;
                 return GetVisualStyle(current);
             }
             // No ancestor had the property set, so the result is Default with no owner.
             dependencyPropertyOwner = null;
             return VisualStyle.Default;
        }

        /// <summary>
        /// The inverse of the mapping in PropertyGridOffice2010Style: the three Office 2010 styles
        /// map to their colours, and every other style gives None.
        /// </summary>
        internal static Office2010SkinColor GetOffice2010SkinColor(VisualStyle visualStyle)
        {
            if (visualStyle == VisualStyle.Office2010Blue)
                return Office2010SkinColor.Blue;
            else if (visualStyle == VisualStyle.Office2010Silver)
                return Office2010SkinColor.Silver;
            else if (visualStyle == VisualStyle.Office2010Black)
                return Office2010SkinColor.Black;
            return Office2010SkinColor.None;
        }
    }
}
