using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Picker of a type's static members. Only its type is used here (the designer metadata lists it), so it adds nothing to Control.
    /// </summary>
    public class StaticMemberPicker : Control
    {
    }
}
