using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Routed event data for an item container that was generated or is about to be virtualized.
    /// Marking it handled vetoes the virtualization.
    /// </summary>
    public class ItemContainerEventArgs : RoutedEventArgs
    {
        public ItemContainerEventArgs(RoutedEvent routedEvent, DependencyObject container, object item, object source)
            : base(routedEvent, source)
        {
            this.Container = container;
            this.Item = item;
        }

        public DependencyObject Container { get; private set; }

        public object Item { get; private set; }
    }
}
