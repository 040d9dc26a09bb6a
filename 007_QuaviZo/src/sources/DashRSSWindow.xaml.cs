/*
 * Shows the RSS media entry chosen by the tile's dashBoardValue as at most one read-only row,
 * filled when the page loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the RSS media of the tile (dashBoardValue).
    /// </summary>
    public partial class DashRSSWindow : UserControl
    {
        public DashRSSWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => clickRefresh(null, null);
        }

        private void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            // The id picks at most one entry from mil. A missing id gives a null that FindAll
            // drops, so the grid shows no rows rather than a null row.
            dataGrid.ItemsSource = new List<MediaItems> { myApp.mil.ContainsKey(myApp.dashBoardValue) ? myApp.mil[myApp.dashBoardValue] : null }.FindAll(m => m != null).ConvertAll(m => new { m.compteur, m.name, m.title, m.description, m.duration });
        }
    }
}
