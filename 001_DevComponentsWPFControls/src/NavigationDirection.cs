/*
 * Four directions of movement: up, down, left and right.
 */
namespace DevComponents.WPF.Controls
{
    public enum NavigationDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
