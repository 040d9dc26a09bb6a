using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The base of the property pages shown in the properties panel (Properties*, PageEditNothing ...).
    /// </summary>
    public class CustomPage : Page
    {
        /// <summary>Lets the window repaint while a page waits for an outside program.</summary>
        public static void DoEvents()
        {
            (Application.Current as App).DoEvents();
        }
    }
}
