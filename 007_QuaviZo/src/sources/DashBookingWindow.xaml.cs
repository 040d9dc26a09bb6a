/*
 * Booking dashboard page: once InitializeComponent has built dataGrid, the grid is handed to the
 * inherited start.
 */
namespace QuaviZo.sources
{
    public partial class DashBookingWindow : BookingSourcesPage
    {
        public DashBookingWindow()
        {
            InitializeComponent();
            start(dataGrid);
        }
    }
}
