// Stand-in for the CircularProgressBar control (Progress.CircularProgressBar): a busy indicator, here WPF's
// indeterminate progress bar.
using System.Windows.Controls;

namespace Progress
{
    public class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            Content = new ProgressBar { IsIndeterminate = true, Width = 60, Height = 12 };
        }
    }
}
