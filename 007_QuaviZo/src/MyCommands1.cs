using System.Windows.Input;

namespace QuaviZo
{
    /// <summary>The text editor's routed commands (PageRTF): font size up and down, bound by instance like MyCommands.</summary>
    public static class MyCommands1
    {
        public static RoutedCommand fontPlusC = new RoutedCommand();
        public static RoutedCommand fontMoinsC = new RoutedCommand();
    }
}
