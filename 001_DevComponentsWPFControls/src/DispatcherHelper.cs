using System.Windows.Threading;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Dispatcher helpers.
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// Processes the current dispatcher's queue until it reaches the given priority, so that
        /// work queued above it (layout, rendering) is done when this returns.
        /// </summary>
        public static void WaitForPriority(DispatcherPriority priority)
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(priority, new DispatcherOperationCallback(delegate(object f)
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
