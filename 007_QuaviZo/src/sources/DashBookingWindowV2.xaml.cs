/*
 * Second booking dashboard page: its dataGrid goes to the inherited start once InitializeComponent
 * has created it.
 */
namespace QuaviZo.sources
{
    public partial class DashBookingWindowV2 : BookingSourcesPage
    {
        public DashBookingWindowV2()
        {
            InitializeComponent();
            start(dataGrid);
        }
    }
}
