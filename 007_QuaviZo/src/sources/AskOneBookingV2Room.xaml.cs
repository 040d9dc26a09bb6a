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
            // The rooms are those of the buildings of the booking source idBElt in the database (getBatimentSQL).
            List<Room> rooms = new List<Room>();
            foreach (Batiment bat in myApp.getBatimentSQL(idBElt) ?? new List<Batiment>()) rooms.AddRange(bat.Rooms);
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
