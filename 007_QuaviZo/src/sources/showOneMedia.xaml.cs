/*
 * A confirmation window that, once OK is clicked, sends each listed device a command to open one
 * media. The constructor gathers the devices' ids and a summary text; clickOK hands them to
 * App.sendEVWMessage and closes, while clickCancel closes without sending anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Shows a media on EveryWhere devices now, once confirmed.
    /// </summary>
    public partial class showOneMedia : Window
    {
        private readonly List<int> ids = new List<int>();
        private readonly int mediaID;

        public showOneMedia(string title, int type, int mediaID, bool planned, int deviceID, List<everyWhereDatas> devices)
        {
            InitializeComponent();
            App myApp = Application.Current as App;
            this.mediaID = mediaID;
            Title = title;
            // A device with a computer record is addressed by that record's counterID, otherwise
            // by its own id. The summary line below uses the same choice to name it, showing the
            // PC name or else the id.
            foreach (everyWhereDatas d in devices) ids.Add(d.computer != null ? d.computer.counterID : d.id);
            infoText.Text = (myApp.mil.ContainsKey(mediaID) ? myApp.mil[mediaID].name : mediaID.ToString()) + " : " + string.Join(", ", devices.ConvertAll(d => d.computer != null ? d.computer.PCName : d.id.ToString()));
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // The devices show the media now (its id, as the players name it).
            (Application.Current as App).sendEVWMessage(ids, App.CMD_OPENMEDIA + "!" + mediaID);
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
