/*
 * Keeps a ToggleButton's visual state and checked state in step with a FrameworkElement inside a
 * ComboBox, so that element behaves like part of the button. The logic runs when the attached
 * ToggleIsCheckedOnClickButton property is set on the element. The change handler wires event
 * handlers that move the toggle between the "MouseOver" and "Normal" states as keyboard focus and
 * the mouse come and go. For a non-editable ComboBox it also flips the toggle's IsChecked on a
 * left click, timed by the toggle's ClickMode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides Behaviors that must behavior for use in ComboBox
    /// </summary>
    public static class ComboBoxBehavior
    {
        #region ToggleIsCheckedOnClickButton attached behavior

        internal static ToggleButton GetToggleIsCheckedOnClickButton(FrameworkElement obj)
        {
            return (ToggleButton)obj.GetValue(ToggleIsCheckedOnClickButtonProperty);
        }

        internal static void SetToggleIsCheckedOnClickButton(FrameworkElement obj, ToggleButton value)
        {
            // SetCurrentValue changes the effective value without replacing a local value or
            // binding that is already on the property.
            obj.SetCurrentValue(ToggleIsCheckedOnClickButtonProperty, value);
        }

        internal static readonly DependencyProperty ToggleIsCheckedOnClickButtonProperty =
            DependencyProperty.RegisterAttached(
                "ToggleIsCheckedOnClickButton",
                typeof(ToggleButton),
                typeof(ComboBoxBehavior),
                new PropertyMetadata((d, e) =>
                {
                    FrameworkElement fe = (FrameworkElement)d;
                    // If the element is not inside a ComboBox, or the new value is null, nothing
                    // is wired and the property only stores the button.
                    ComboBox cb = fe.GetVisualParent<ComboBox>(null, true);
                    if (cb == null)
                        return;

                    ToggleButton toggle = (ToggleButton)e.NewValue;
                    if (toggle == null)
                        return;
                    // While keyboard focus is anywhere inside the element, the toggle is shown as
                    // hovered, and losing focus returns it to Normal.
                    fe.IsKeyboardFocusWithinChanged += (b, a) =>
                    {
                        if (fe.IsKeyboardFocusWithin)
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        else
                            VisualStateManager.GoToState(toggle, "Normal", true);
                    };
                    // After the pointer leaves the toggle itself, this puts it back into MouseOver
                    // if focus is still inside the element, so focus outranks hover.
                    toggle.MouseLeave += (b, a) =>
                    {
                        if (fe.IsKeyboardFocusWithin)
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        return;
                    };

                    // For an editable ComboBox only the focus-driven states above apply, and the
                    // element does not react to the mouse.
                    if (cb.IsEditable == false)
                    {
                        fe.MouseEnter += (b, a) =>
                        {
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        };
                        fe.MouseMove += (b, a) =>
                        {
                            VisualStateManager.GoToState(toggle, "MouseOver", true);
                        };
                        // Leaving with focus still inside keeps the MouseOver state set by the
                        // focus handler.
                        fe.MouseLeave += (b, a) =>
                        {
                            if (fe.IsKeyboardFocusWithin == false)
                                VisualStateManager.GoToState(toggle, "Normal", true);
                        };

                        // The click is timed to match the toggle's ClickMode, so with Press an
                        // unchecked toggle becomes checked on button down. Hover mode gets no
                        // click handler.
                        if (toggle.ClickMode == ClickMode.Press)
                        {
                            fe.MouseLeftButtonDown += (b, a) =>
                            {
                                // IsChecked is a nullable bool, so negating null gives null and an
                                // indeterminate toggle stays indeterminate.
                                toggle.IsChecked = !toggle.IsChecked;
                                VisualStateManager.GoToState(toggle, "MouseOver", true);
                            };
                        }
                        else if (toggle.ClickMode == ClickMode.Release)
                        {
                            fe.MouseLeftButtonUp += (b, a) =>
                            {
                                toggle.IsChecked = !toggle.IsChecked;
                                VisualStateManager.GoToState(toggle, "MouseOver", true);
                            };
                        }
                    }
                }));
        #endregion

    }
}
