/*
 * Signature of handlers for events about item containers.
 */
namespace DevComponents.WPF.Controls
{
    public delegate void ItemContainerEventHandler(object sender, ItemContainerEventArgs e);
}
