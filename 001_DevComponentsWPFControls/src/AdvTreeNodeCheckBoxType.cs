/*
 * Lists three check box modes for a tree node, starting with none.
 */
namespace DevComponents.WPF.Controls
{
    public enum AdvTreeNodeCheckBoxType
    {
        None,
        TwoState,
        ThreeState
    }
}
