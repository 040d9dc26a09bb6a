/*
 * Shows the EveryWhere computers known to the App, filtered by the dashboard tile's level, and
 * lets the user connect and then reload the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the EveryWhere devices of the tile's level (dashBoardValue, all when 0).
    /// </summary>
    public partial class DashEveryWhereWindow : UserControl
    {
        public DashEveryWhereWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            // A dashBoardValue of 0 keeps every computer; any other value keeps only matching
            // levels, so 2 keeps level-2 computers. Each one becomes five read-only columns, and a
            // null listeComputers leaves the grid empty.
            dataGrid.ItemsSource = myApp.listeComputers == null ? null : myApp.listeComputers.FindAll(c => myApp.dashBoardValue == 0 || c.level == myApp.dashBoardValue).ConvertAll(c => (object)new { c.counterID, c.PCName, c.Description, c.IP, c.level });
        }

        private void clickConnect(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).connectToEveryWhere();
            // The refresh shows whatever listeComputers holds once the connect call has returned.
            clickRefresh(null, null);
        }
    }
}
