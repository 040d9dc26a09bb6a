using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Color picker control. Only its type is used here (the designer metadata lists it), so it adds nothing to Control.
    /// </summary>
    public class ColorControl : Control
    {
    }
}
