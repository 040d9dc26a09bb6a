/*
 * Turns a control into the clickable header of a group that a ToggleButton opens and closes.
 * Setting the attached Expander property to a ToggleButton swaps that value for a
 * GroupHeaderManager. The manager then wires the control's mouse events and the button's arrow
 * keys. It stays active until the property changes again, when it is disposed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevComponents.WPF.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Gives Expander behavior to a label
    /// </summary>
    public static class PropertyGridGroupHeaderBehavior
    {
        public static readonly DependencyProperty ExpanderProperty = DependencyProperty.RegisterAttached("Expander", typeof(object), typeof(PropertyGridGroupHeaderBehavior),
            new PropertyMetadata(null, (s , e) =>
            {
                // Storing the manager below re-enters this callback with the manager as the new
                // value. Returning here stops that second pass from disposing or wrapping
                // anything.
                if (e.NewValue is GroupHeaderManager)
                    return;
                // The old value is a manager only if a ToggleButton was set earlier. Disposing it
                // unhooks those handlers before the new value takes over.
                var old = e.OldValue as GroupHeaderManager;
                if (old != null)
                    old.Dispose();
                Control c = (Control)s;
                var expander = e.NewValue as System.Windows.Controls.Primitives.ToggleButton;
                // Null or any value that is not a ToggleButton leaves no manager attached.
                if(expander!=null)
                {
                    var m = new GroupHeaderManager(c,expander);
                    c.SetValue(ExpanderProperty, m);
                }
            }));
        public static void SetExpander(Control obj, System.Windows.Controls.Primitives.ToggleButton value)
        {
            obj.SetValue(ExpanderProperty, value);
        }

        /// <summary>
        /// Keeps the owner and the button so Dispose can detach exactly the handlers the
        /// constructor attached.
        /// </summary>
        private class GroupHeaderManager:IDisposable
        {
            private Control _Owner;
            private System.Windows.Controls.Primitives.ToggleButton _Expander;
            public GroupHeaderManager(Control owner, System.Windows.Controls.Primitives.ToggleButton expander)
            {
                _Owner = owner;
                _Expander = expander;
                _Owner.MouseLeftButtonDown += HandleOwnerMouseDown;
                _Owner.MouseDoubleClick += HandleOwnerDoubleClick;
                _Expander.KeyDown += HandleToggleButtonKeyDown;
            }

            public void Dispose()
            {
                _Owner.MouseLeftButtonDown -= HandleOwnerMouseDown;
                _Owner.MouseDoubleClick -= HandleOwnerDoubleClick;
                _Expander.KeyDown -= HandleToggleButtonKeyDown;
            }
            private void HandleOwnerDoubleClick(object sender, MouseButtonEventArgs e)
            {
                // IsChecked is nullable, and negating null gives null, so an indeterminate button
                // stays indeterminate.
                _Expander.IsChecked = !_Expander.IsChecked;
            }
            private void HandleOwnerMouseDown(object sender, MouseButtonEventArgs e)
            {
                // Soo Focus rectangle is drawn around the ToggleButton when its label is clicked doe sit otherwise looks odd to have this around label
                _Expander.Focus();
            }
            private void HandleToggleButtonKeyDown(object sender, KeyEventArgs e)
            {
                // Right expands and Left collapses. Marking the event handled stops later handlers
                // from also acting on the key.
                if(e.Key == Key.Right)
                {
                    _Expander.IsChecked = true;
                    e.Handled = true;
                }
                else if(e.Key==Key.Left)
                {
                    _Expander.IsChecked = false;
                    e.Handled = true;
                }
            }
        }
    }
}
