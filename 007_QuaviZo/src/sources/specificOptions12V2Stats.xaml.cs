/*
 * Shows a read-only summary of a building: a header with its room and sensor counts, and a list
 * pairing each room's name with the number of sensors assigned to it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The building's figures: its rooms and the sensors in each.
    /// </summary>
    public partial class specificOptions12V2Stats : Window
    {
        public specificOptions12V2Stats(Batiment bat)
        {
            InitializeComponent();
            Title = "Statistics";
            nameText.Text = bat.name + " : " + bat.Rooms.Count + " salles, " + bat.capteurs.Count + " capteurs";
            List<KeyValuePair<string, int>> l = new List<KeyValuePair<string, int>>();
            foreach (Room r in bat.Rooms)
            {
                int n = 0;
                // A sensor whose roomID matches no room is counted in the header only.
                foreach (capteur c in bat.capteurs) if (c.roomID == r.id) n++;
                l.Add(new KeyValuePair<string, int>(r.name, n));
            }
            statsList.ItemsSource = l;
        }
    }
}
