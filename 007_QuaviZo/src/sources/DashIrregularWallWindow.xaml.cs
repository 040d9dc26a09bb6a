using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the irregular video wall: the devices of its level (the tile's dashBoardValueS1).
    /// </summary>
    public partial class DashIrregularWallWindow : UserControl
    {
        public DashIrregularWallWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            dataGrid.ItemsSource = myApp.listeComputers == null ? null : myApp.listeComputers.FindAll(c => c.level.ToString() == myApp.dashBoardValueS1).ConvertAll(c => (object)new { c.counterID, c.PCName, c.Description, c.IP, c.level });
        }
    }
}
