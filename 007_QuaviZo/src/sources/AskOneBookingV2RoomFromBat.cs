/*
 * Lets the user pick one room of a building. The rooms of the Batiment passed in fill the list,
 * and OK or a double-click stores the id of the first selected Room in com before closing. Escape
 * and the close handler shut the window without touching com, so it stays 0 when nothing was
 * chosen.
 */
namespace QuaviZo.sources
{
    using Microsoft.Exchange.WebServices.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class AskOneBookingV2RoomFromBat : Window
    {
        public App myApp;
        public int com = 0;
        public Batiment bat = null;

        private bool doNotUpdateBat = false;

        public AskOneBookingV2RoomFromBat(string windowTitle, Batiment bat1)
        {
            myApp = (Application.Current as App);

            doNotUpdateBat = false;

            InitializeComponent();
            this.Title = windowTitle;
            bat = bat1;
            Liste2.ItemsSource = bat.Rooms;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void fermer(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void onOK()
        {
            if (Liste2.SelectedItems.Count > 0)
            {
                // Only the first selected item counts. With no selection, com keeps its value and
                // the window still closes.
                Room curRoom = Liste2.SelectedItems[0] as Room;
                com = curRoom.id;
            }
            this.Close();
        }
        private void fermerOK(object sender, RoutedEventArgs e)
        {
            onOK();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }

        private void Liste1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            onOK();
        }
    }
}
