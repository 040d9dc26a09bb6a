/*
 * Lists the buildings of a booking element by name and edits that list in place. Add and delete
 * change curGroup.Batiments, set its modifs flag and rebuild the list. Floors, rooms and resources
 * each open a dialog on the selected building. The list's selected index is used as the position
 * in Batiments, which holds because show rebuilds the names from that list in order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The buildings of a booking source: added, removed, their floors, rooms and resources.
    /// </summary>
    public partial class batimentsOptions : Window
    {
        private readonly TELREVEXBookingElt curGroup;

        public batimentsOptions(TELREVEXBookingElt curGroup)
        {
            InitializeComponent();
            this.curGroup = curGroup;
            Title = curGroup.Name;
            show();
        }

        private void show()
        {
            // A new list of names is made each time, so the ListBox loses its selection after an
            // add or a delete.
            Liste.ItemsSource = curGroup.Batiments.ConvertAll(b => b.name);
        }

        private Batiment selected()
        {
            // An index of -1 (nothing selected) gives null.
            return Liste.SelectedIndex >= 0 ? curGroup.Batiments[Liste.SelectedIndex] : null;
        }

        private void clickAdd(object sender, RoutedEventArgs e)
        {
            if (nameBox.Text.Trim() == "") return;
            // A blank or all-space name adds nothing, and a name already used is accepted again.
            // The new building is marked modified as well as the group.
            curGroup.Batiments.Add(new Batiment { name = nameBox.Text.Trim(), modifs = true });
            curGroup.modifs = true;
            show();
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            if (selected() == null) return;
            // selected() is read again from the same index, so it returns the building checked
            // above.
            curGroup.Batiments.Remove(selected());
            curGroup.modifs = true;
            show();
        }

        private void clickFloors(object sender, RoutedEventArgs e)
        {
            if (selected() == null) return;
            batimentsFloorsOptions w = new batimentsFloorsOptions(selected());
            w.Owner = this;
            w.ShowDialog();
        }

        /// <summary>The building's rooms: the one chosen opens in roomOptions.</summary>
        private void clickRooms(object sender, RoutedEventArgs e)
        {
            Batiment b = selected();
            if (b == null) return;
            AskOneBookingV2RoomFromBat a = new AskOneBookingV2RoomFromBat(Title, b);
            a.Owner = this;
            a.ShowDialog();
            // The room picker's com is matched against room ids; a value matching no room ends
            // here without opening roomOptions.
            Room r = b.Rooms.Find(x => x.id == a.com);
            if (r == null) return;
            roomOptions w = new roomOptions(r);
            w.Owner = this;
            w.ShowDialog();
        }

        private void clickRessources(object sender, RoutedEventArgs e)
        {
            if (selected() == null) return;
            ressourcesOptions w = new ressourcesOptions(selected(), null);
            w.Owner = this;
            w.ShowDialog();
        }
    }
}
