/*
 * A docking layout panel that keeps a handle to the running application; its onClosed handler
 * clears the application's three edit references together, so none of them is left pointing at
 * this panel or its pages.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Interaction logic for PageEditWindow.xaml
    /// </summary>
    public partial class PageEditWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        public int com = 0;
        public object parameter = null;

        public App myApp;
        
        /// <summary>
        /// Static, so one value is shared by every PageEditWindow instance.
        /// </summary>
        public static Point position = new Point(-1000, -1000);


        public PageEditWindow()
        {
            myApp = Application.Current as App;
            InitializeComponent();
        }

        private void onClosed(object sender, EventArgs e)
        {
            myApp.wPageEditWindow = null;
            myApp.wPageEditNothing = null;
            myApp.wPageEdit = null;
        }



    }
}
