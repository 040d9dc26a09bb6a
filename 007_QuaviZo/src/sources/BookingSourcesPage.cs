using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Head dashboard page of the booking sources (DashBookingWindow and DashBookingWindowV2, one XAML view each,
    /// the grid named dataGrid): one opens in the booking settings (specificOptions12V2).
    /// </summary>
    public class BookingSourcesPage : UserControl
    {
        private DataGrid dataGrid;

        protected void start(DataGrid grid)
        {
            dataGrid = grid;
            Loaded += (s, e) => clickRefresh(null, null);
        }

        protected void clickRefresh(object sender, RoutedEventArgs e)
        {
            App myApp = Application.Current as App;
            dataGrid.ItemsSource = null;
            sources = bookingSources(myApp);
            dataGrid.ItemsSource = sources.ConvertAll(b => new { b.idBElt, b.Name, b.url });
        }

        protected void clickOpen(object sender, RoutedEventArgs e)
        {
            TELREVEXBookingElt b = dataGrid.SelectedIndex >= 0 ? sources[dataGrid.SelectedIndex] : null;
            specificOptions12V2 w = new specificOptions12V2(b == null ? 0 : b.idBElt, 0);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            clickRefresh(null, null);
        }

        private List<TELREVEXBookingElt> sources;

        /// <summary>The booking sources of the company level in the database, as specificOptions12V2 reads them.</summary>
        private static List<TELREVEXBookingElt> bookingSources(App myApp)
        {
            return myApp.getTELREVEXRoomBookingElts(myApp.TELREVEX.selectedCompaniesLevel, 0) ?? new List<TELREVEXBookingElt>();
        }
    }
}
