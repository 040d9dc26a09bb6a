/*
 * Docked panel that edits one dashboard from the App's tvapl table: it shows the dashboard's name
 * and tiles, creates new or copied dashboards, saves, deletes and opens the dashboard's IPTV
 * settings. myD is the state every method reads. showTiles redraws the name box and tile list from
 * it, so each change to myD or to its ldi list is followed by showTiles. Adding or removing tiles
 * only changes myD in memory until DSave or a copy writes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// The dashboard designer panel: a dashboard's name and tiles, new, copied, deleted, its IPTV settings.
    /// </summary>
    public partial class DashboardWindow : DevExpress.Xpf.Docking.LayoutPanel
    {
        /// <summary>The dashboard shown.</summary>
        public TELREVEXDashboard myD = null;

        public DashboardWindow()
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            Caption = "Dashboard";
        }

        private void showTiles()
        {
            nameBox.Text = myD == null ? "" : myD.name;
            // Each tile appears as its name, followed by " - " and its Title when Title is not
            // empty, as in "News - Morning". With no dashboard the list is cleared.
            tiles.ItemsSource = myD == null ? null : myD.ldi.ConvertAll(i => i.name + (i.Title != "" ? " - " + i.Title : ""));
        }

        /// <summary>Shows the dashboard id.</summary>
        public void Show(int id)
        {
            App myApp = Application.Current as App;
            // An unknown id sets myD to null, so the panel clears instead of failing.
            myD = myApp.tvapl.ContainsKey(id) ? myApp.tvapl[id] : null;
            showTiles();
        }

        /// <summary>A new dashboard in the database (a copy of the one shown when copy is set), kept with the others.</summary>
        public void DNew(bool copy)
        {
            App myApp = Application.Current as App;
            // A copy needs a dashboard on screen; without one, copy behaves like new, at level 0
            // with an empty name.
            bool fromShown = copy && myD != null;
            int id = myApp.ApplicationsAddSubLevel(fromShown ? myD.level : 0, 0, fromShown ? myD.name : "", false);
            // An id of 0 stops here, leaving the dashboard already shown in place.
            if (id == 0) return;
            TELREVEXDashboard d = myApp.tvapl[id];
            if (fromShown)
            {
                d.Param2 = myD.Param2;
                // The tile list is a new List, so adding or removing tiles on the copy does not
                // change the original's list.
                d.ldi = new List<TELREVEXDashboardItem>(myD.ldi);
                myApp.ApplicationsSave(d);
            }
            myD = d;
            showTiles();
        }

        public void DSave()
        {
            App myApp = Application.Current as App;
            if (myD == null) return;
            // The name box reaches the dashboard only here, so a typed name is dropped if another
            // dashboard is shown before saving.
            myD.name = nameBox.Text;
            myApp.ApplicationsSave(myD);
        }

        public void DDelete()
        {
            App myApp = Application.Current as App;
            if (myD == null) return;
            myApp.ApplicationsDelete(myD.compteur, false);
            // The panel clears only if the dashboard is actually gone from tvapl after the delete
            // call.
            if (!myApp.tvapl.ContainsKey(myD.compteur)) clearAll();
        }

        /// <summary>The dashboard's IPTV settings.</summary>
        public void DParametres()
        {
            if (myD == null) return;
            DashboardIPTVSettings w = new DashboardIPTVSettings(myD, null);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }

        public void clearAll()
        {
            myD = null;
            showTiles();
        }

        private void clickAddTile(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only tile names are ignored.
            if (myD == null || tileName.Text.Trim() == "") return;
            int type, mid;
            int.TryParse(tileType.Text, out type);
            int.TryParse(tileMid.Text, out mid);
            // Type or mid text that is not a number parses to 0. compteur is the tile count plus
            // one, so a dashboard with 3 tiles gives the new tile 4.
            myD.ldi.Add(new TELREVEXDashboardItem { name = tileName.Text.Trim(), type = type, mid = mid, compteur = myD.ldi.Count + 1 });
            showTiles();
        }

        private void clickRemoveTile(object sender, RoutedEventArgs e)
        {
            if (myD == null || tiles.SelectedIndex < 0) return;
            // The tile list shows ldi in the same order, so the selected index is the tile's index
            // in ldi.
            myD.ldi.RemoveAt(tiles.SelectedIndex);
            showTiles();
        }
    }
}
