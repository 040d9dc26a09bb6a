/*
 * A dialog that edits an exchangeCacheServer's activation flag and its device list. Each device is
 * kept twice: as an ecs.elt entry holding its ID and name, and as an everyWhereDatas in Devices,
 * which feeds the list view. On load the dialog connects if needed, rebuilds Devices from ecs.elt
 * against myApp.listeComputers, and drops config entries whose computer is not found. Adding and
 * deleting change ecs.elt in place, so those edits remain even after Cancel. Only the activation
 * flag waits for OK, which also sets com to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using Newtonsoft.Json;
using DevComponents.WpfEditors;
using DevComponents.WpfEditors.Input;
using System.Net.Mail;
using System.Runtime.InteropServices;
namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificOptions12JobDiffs.xaml
    /// </summary>
    public partial class specificOptions12JobDiffs : Window
    {
        public App myApp;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Stays 0 unless OK is clicked; the caller reads it after the dialog closes.
        /// </summary>
        public int com = 0;
        public List<everyWhereDatas> Devices = new List<everyWhereDatas>();
        public exchangeCacheServer ecs = null;
        public specificOptions12JobDiffs(exchangeCacheServer l)
        {
            ecs = l;
            myApp = Application.Current as App;
            InitializeComponent();
            this.Title = "Booking";
            this.DataContext = this;
        }
        private void updateConfig()
        {
            if (activateBox.IsChecked == true) ecs.activate = true;
            else ecs.activate = false;
        }
        private void ClickOK(object sender, RoutedEventArgs e)
        {
            updateConfig();
            com = 1;
            this.Close();
        }
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Compares by computer.counterID and returns true at the first match.
        /// </summary>
        public bool chercheSiDejaLoc(everyWhereDatas loc)
        {
            bool res = false;
            for (int i = 0; i < this.Devices.Count; i++)
            {
                if (this.Devices[i].computer.counterID == loc.computer.counterID)
                    return true;
            }
            return res;
        }

        private void clickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null && this.Devices!=null)
            {
                everyWhereDatas loc = listUser.SelectedItem as everyWhereDatas;
                // Removes only the first config entry with that device ID, then the matching item
                // in Devices.
                for(int i=0;i<ecs.elt.Count;i++)
                {
                    if (ecs.elt[i].deviceID == loc.computer.counterID)
                    {
                        ecs.elt.RemoveAt(i);
                        break;
                    }
                }
                this.Devices.Remove(loc);
                listUser.SelectedItem = null;
                // Setting ItemsSource to null and back makes the list re-read Devices, because a
                // plain List raises no change notifications.
                listUser.ItemsSource = null;
                listUser.ItemsSource = this.Devices;

            }
        }

        private void choisirDeviceClick(object sender, RoutedEventArgs e)
        {
            int i;
            AskOneDevice afm = new AskOneDevice(myApp.TELREVEX.getMessage(1744));
            afm.Owner = Application.Current.MainWindow;
            afm.ShowDialog();
            // Acts only when the picker was confirmed and returned at least one device.
            if (afm.com != 0 && afm.res != null && afm.res.Count > 0)
            {
                exchangeCacheServerElt elt = null;
                for (i = 0; i < afm.res.Count; i++)
                {
                    everyWhereDatas loc = afm.res[i];
                    // Nulls are skipped, as are devices already listed. A device repeated within
                    // afm.res is added once, because after its first addition chercheSiDejaLoc
                    // finds it in Devices.
                    if (loc != null && chercheSiDejaLoc(loc) == false)
                    {
                        elt = new exchangeCacheServerElt();
                        elt.deviceID = afm.res[i].computer.counterID;
                        elt.deviceName = afm.res[i].computer.PCName;
                        ecs.elt.Add(elt);
                        this.Devices.Add(afm.res[i]);
                    }
                }
                // elt is non-null only if at least one device was added, so the list is refreshed
                // only then.
                if (elt != null)
                {
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = this.Devices;
                }
            }
        }
        public void putDevicesInConfig()
        {
            int i, j;
            List<int> idx = new List<int>();
            if (ecs == null)
                return;
            // Devices is reset before the early returns. When the app is disconnected or knows no
            // computers, the list comes out empty while ecs.elt stays untouched.
            this.Devices = new List<everyWhereDatas>();
            if (ecs.elt.Count == 0)
                return;
            if (myApp.connectedEVW == 0)
                return;
            if (myApp.listeComputers == null || myApp.listeComputers.Count == 0)
                return;
            for (i = 0; i < ecs.elt.Count; i++)
            {
                for (j = 0; j < myApp.listeComputers.Count; j++)
                {
                    if (myApp.listeComputers[j].counterID == ecs.elt[i].deviceID)
                    {
                        everyWhereDatas ev = new everyWhereDatas();
                        ev.id = myApp.listeComputers[j].counterID;
                        ev.computer = myApp.listeComputers[j];
                        this.Devices.Add(ev);
                        break;
                    }
                }
                // j reaches Count only when the inner loop ended without a break, meaning no known
                // computer has this device ID.
                if (j >= myApp.listeComputers.Count)
                {
                    idx.Add(i);
                }
            }
            if (idx.Count > 0)
            {
                // Removing in descending order keeps the stored indices valid; with idx [1, 3],
                // index 3 goes first and then index 1.
                for (i = idx.Count - 1; i >= 0; i--)
                {
                    ecs.elt.RemoveAt(idx[i]);
                }
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Connects first so that putDevicesInConfig can see myApp.listeComputers; if the app
            // is still not connected, the list stays empty.
            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }
            if (ecs.activate == true) activateBox.IsChecked = true;
            else activateBox.IsChecked = false;
            putDevicesInConfig();
            listUser.ItemsSource = null;
            listUser.ItemsSource = this.Devices;
        }
    }
}
