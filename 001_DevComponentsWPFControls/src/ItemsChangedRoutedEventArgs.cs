using System.Collections.Specialized;
using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Routed event data for a change to the items of a control or one of its rows; carries the
    /// collection change as it was reported.
    /// </summary>
    public class ItemsChangedRoutedEventArgs : RoutedEventArgs
    {
        public ItemsChangedRoutedEventArgs(RoutedEvent routedEvent, NotifyCollectionChangedEventArgs originalArgs, object source)
            : base(routedEvent, source)
        {
            this.OriginalArgs = originalArgs;
        }

        public NotifyCollectionChangedEventArgs OriginalArgs { get; private set; }
    }
}
