/*
 * Signature of handlers for routed events about changed items.
 */
namespace DevComponents.WPF.Controls
{
    public delegate void ItemsChangedRoutedEventHandler(object sender, ItemsChangedRoutedEventArgs e);
}
