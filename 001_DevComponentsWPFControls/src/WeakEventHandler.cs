/*
 * Generic handler signature whose event argument type is chosen by the caller.
 */
namespace DevComponents.WPF.Controls
{
    public delegate void WeakEventHandler<TEventArgs>(object sender, TEventArgs args);
}
