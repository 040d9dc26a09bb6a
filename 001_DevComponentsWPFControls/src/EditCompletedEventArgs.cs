using System.Windows;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Routed event data raised when an edit completes, telling whether the edit was committed.
    /// </summary>
    public class EditCompletedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Identifies the EditCompleted routed event, which bubbles from the edited element.
        /// </summary>
        public static readonly RoutedEvent EditCompletedEvent = EventManager.RegisterRoutedEvent("EditCompleted", RoutingStrategy.Bubble, typeof(EditCompletedEventHandler), typeof(TextBoxBehavior));

        public EditCompletedEventArgs(object source, bool committed)
            : base(EditCompletedEvent, source)
        {
            this.Committed = committed;
        }

        public bool Committed { get; private set; }
    }
}
