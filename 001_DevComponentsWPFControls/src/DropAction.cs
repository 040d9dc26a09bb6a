/*
 * Two drop actions with fixed values: move is 0, copy is 1.
 */
namespace DevComponents.WPF.Controls
{
    public enum DropAction
    {
        Move = 0,
        Copy = 1
    }
}
