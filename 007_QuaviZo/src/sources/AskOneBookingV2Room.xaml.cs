using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Asks for a room of a booking source's buildings.
    /// </summary>
    public partial class AskOneBookingV2Room : Window
    {
        /// <summary>The room chosen among the booking source's buildings, null when cancelled.</summary>
        public Room com = null;

        public AskOneBookingV2Room(string title, int idBElt)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Title = title;
            TitleBox.Text = title;
            // The rooms are those of the booking source idBElt in the booking configuration (prive\dotnet\TELREVEXBooking\config.xml).
            List<Room> rooms = new List<Room>();
            string filename = myApp.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\config.xml";
            TELREVEXBookingParam p = System.IO.File.Exists(filename) ? new TELREVEXBookingParam().loadFromString(System.IO.File.ReadAllText(filename)) : null;
            if (p != null)
                foreach (TELREVEXBookingElt b in p.TELREVEXBookingElts)
                    if (b.idBElt == idBElt)
                        foreach (Batiment bat in b.Batiments) rooms.AddRange(bat.Rooms);
            Liste.ItemsSource = PickerList.named(rooms, r => r.name);
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            com = Liste.SelectedValue as Room;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listeDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            clickOK(sender, e);
        }
    }
}
