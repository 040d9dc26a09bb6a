using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Collection editor of the PropertyGrid for collections of primitive values. Only its type is used here (the designer metadata lists it), so it adds nothing to Control.
    /// </summary>
    public class PrimitiveTypeCollectionEditor : Control
    {
    }
}
