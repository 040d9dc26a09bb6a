/*
 * A page that hands itself to the running application through getWPageEdit when its load handler
 * runs; the constructor caches that application first, so the handler can use it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Interaction logic for PageEditNothing.xaml
    /// </summary>
    public partial class PageEditNothing : CustomPage
    {
        App myApp;

        public PageEditNothing()
        {
            InitializeComponent();
            myApp = Application.Current as App;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes this page as sender with empty event data, so the application learns which
            // page instance was loaded.
            myApp.getWPageEdit(this, new EventArgs());
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
    }
}
