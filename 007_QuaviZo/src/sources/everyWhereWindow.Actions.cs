using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The EveryWhere devices panel's commands (ribbon EVW*, WindowC20-C24): the devices of the EveryWhere server
    /// (App.listeComputers) in dataGrid1, all of them or the players only, the Android ones only; their properties,
    /// level, remote control, commands, printing and export.
    /// </summary>
    public partial class everyWhereWindow
    {
        /// <summary>A row of dataGrid1: a device shown through properties.</summary>
        public class deviceRow
        {
            public everyWhereDatas data;
            public int ID { get { return data.computer.counterID; } }
            public string Name { get { return data.computer.PCName; } }
            public string Description { get { return data.computer.Description; } }
            public string IP { get { return data.computer.IP; } }
            public int Level { get { return data.computer.level; } }
        }

        /// <summary>Connects to the EveryWhere server the first time, then shows its devices; print prints them.</summary>
        public void Connect(bool print)
        {
            if (myApp.connectedEVW == 0) myApp.connectToEveryWhere();
            connected = myApp.listeComputers != null ? 1 : 0;
            UpdateListe();
            if (print) printg();
        }

        /// <summary>Shows the devices: the players only unless afficheTousLesPlayers, the Android ones only when onlyAndroid (type 1).</summary>
        public void UpdateListe()
        {
            myList = new List<everyWhereDatas>();
            if (myApp.listeComputers != null)
                foreach (BraraLinResponseComputersEVW c in myApp.listeComputers)
                    if ((afficheTousLesPlayers || c.type >= 0) && (!onlyAndroid || c.type == 1))
                        myList.Add(new everyWhereDatas { id = c.counterID, computer = c });
            dataGrid1.ItemsSource = myList.Select(d => new deviceRow { data = d }).ToList();
        }

        public void AffichePlayers(int all)
        {
            afficheTousLesPlayers = all == 1;
            UpdateListe();
        }

        public void showAllAndroids()
        {
            onlyAndroid = !onlyAndroid;
            UpdateListe();
        }

        private List<everyWhereDatas> selection()
        {
            return dataGrid1.SelectedItems.OfType<deviceRow>().Select(r => r.data).ToList();
        }

        /// <summary>Opens the selected device's properties page (page 14).</summary>
        public void View()
        {
            everyWhereDatas d = selection().FirstOrDefault();
            if (d != null) myApp.openProperties(14, 0, d.computer, 0);
        }

        private void dataGrid1DoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            View();
        }

        /// <summary>Selects the first device whose name or description holds the text asked.</summary>
        public void Find()
        {
            AskOneString a = new AskOneString("EveryWhere", "Rechercher", "");
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
            if (a.com != 1 || a.res == "") return;
            deviceRow r = dataGrid1.Items.OfType<deviceRow>().FirstOrDefault(x => (x.Name + " " + x.Description).IndexOf(a.res, StringComparison.OrdinalIgnoreCase) >= 0);
            if (r == null) return;
            dataGrid1.SelectedItem = r;
            dataGrid1.ScrollIntoView(r);
        }

        /// <summary>Saves the devices shown as a CSV file.</summary>
        public void Save()
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = "CSV|*.csv", FileName = "everywhere.csv" };
            if (d.ShowDialog() != true) return;
            List<string> lines = new List<string> { "ID;Name;Description;IP;Level" };
            foreach (deviceRow r in dataGrid1.Items.OfType<deviceRow>()) lines.Add(r.ID + ";" + r.Name + ";" + r.Description + ";" + r.IP + ";" + r.Level);
            System.IO.File.WriteAllLines(d.FileName, lines, System.Text.Encoding.UTF8);
        }

        /// <summary>Writes the devices' records to an XML file.</summary>
        public void ExporteDatabase()
        {
            Microsoft.Win32.SaveFileDialog d = new Microsoft.Win32.SaveFileDialog { Filter = "XML|*.xml", FileName = "everywhere.xml" };
            if (d.ShowDialog() == true && myApp.listeComputers != null) xmlSerial.save(myApp.listeComputers, d.FileName);
        }

        /// <summary>Reads devices' records written by ExporteDatabase, and shows them.</summary>
        public void ImporteDatabase()
        {
            Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog { Filter = "XML|*.xml" };
            if (d.ShowDialog() != true) return;
            List<BraraLinResponseComputersEVW> l = xmlSerial.load<List<BraraLinResponseComputersEVW>>(d.FileName);
            if (l == null) return;
            myApp.listeComputers = l;
            UpdateListe();
        }

        /// <summary>Deletes the selected devices from the database the list is read from, takes them out of the list, and their levels out of the levels tree.</summary>
        public void DeletePCPlayer()
        {
            List<everyWhereDatas> sel = selection();
            if (sel.Count == 0 || myApp.listeComputers == null) return;
            foreach (everyWhereDatas d in sel)
                if (myApp.TVT.tvtEVW == null || myApp.TVT.tvtEVW.ComputersDeleteSQL(d.computer.counterID)) myApp.listeComputers.Remove(d.computer);
            myApp.deleteScheduleLevelsFromEVW(true);
            UpdateListe();
        }

        /// <summary>Shows the whole list again, as it came from the server.</summary>
        public void Restore()
        {
            afficheTousLesPlayers = false;
            onlyAndroid = false;
            myApp.connectToEveryWhere();
            UpdateListe();
        }

        public void OpenParams()
        {
            EcranOptionsEveryWhere w = new EcranOptionsEveryWhere();
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }

        private void envoieCommand(string title)
        {
            List<everyWhereDatas> sel = selection();
            if (sel.Count == 0) return;
            AskOneString a = new AskOneString("EveryWhere", title, "");
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
            if (a.com == 1 && a.res != "") myApp.sendEVWMessage(sel.Select(d => d.id).ToList(), a.res);
        }

        /// <summary>The media shown over the selected devices' screens (EcranEveryWhereMediaOverlay).</summary>
        public void MediaOverlay()
        {
            List<everyWhereDatas> sel = selection();
            if (sel.Count == 0) return;
            EcranEveryWhereMediaOverlay w = new EcranEveryWhereMediaOverlay(sel.Select(d => d.id).ToList(), sel);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }

        /// <summary>Sends a command to the selected devices' web service.</summary>
        public void envoieCommandWebService()
        {
            envoieCommand("Commande (web service)");
        }

        /// <summary>Sends a command to the selected devices' log service.</summary>
        public void envoieCommandLogService()
        {
            envoieCommand("Commande (log service)");
        }

        /// <summary>Prints the devices shown.</summary>
        public void printg()
        {
            PrintDialog p = new PrintDialog();
            if (p.ShowDialog() == true) p.PrintVisual(dataGrid1, "EveryWhere");
        }

        /// <summary>Prints the devices of a level (the command line's print job): the list is narrowed to the level first.</summary>
        public void printg(int level, object vue, int mode)
        {
            dataGrid1.ItemsSource = myList.Where(d => d.computer.level == level).Select(d => new deviceRow { data = d }).ToList();
            new PrintDialog().PrintVisual(dataGrid1, "EveryWhere");
            UpdateListe();
        }

        /// <summary>Updates the tables of an EveryWhere database file (chosen) to the program's definition.</summary>
        public void updateDefinitionsBDD()
        {
            Microsoft.Win32.OpenFileDialog d = new Microsoft.Win32.OpenFileDialog { Filter = "EveryWhere|*.mdb;*.sdf" };
            if (d.ShowDialog() != true) return;
            string errorT = "";
            int type = d.FileName.EndsWith(".sdf", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
            everyWhereDatabase.BraraLinEveryWhereDatabase db = new everyWhereDatabase.BraraLinEveryWhereDatabase(d.FileName, type, "", "", ref errorT);
            if (errorT == "") db.updateDatabaseDefinition(ref errorT);
            myApp.TVTMessageBox(errorT == "" ? "OK" : errorT);
        }

        /// <summary>Downloads the players' Android application (its address asked) into prive\temp.</summary>
        public void downloadAPK()
        {
            AskOneString a = new AskOneString("EveryWhere", "APK", "https://");
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
            if (a.com != 1 || a.res.Trim() == "") return;
            DownloadWindow w = new DownloadWindow(new List<string> { a.res.Trim() }, myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp", null);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }

        /// <summary>Copies this station's adb keys (%USERPROFILE%\.android\adbkey, adbkey.pub) into prive, for the Android players.</summary>
        public void recuperCleesADB()
        {
            string from = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android");
            foreach (string f in new[] { "adbkey", "adbkey.pub" })
                if (System.IO.File.Exists(System.IO.Path.Combine(from, f)))
                    System.IO.File.Copy(System.IO.Path.Combine(from, f), myApp.TVT.BraraLinLocalDirectory + "\\prive\\" + f, true);
        }

        /// <summary>Starts the ChunkVNC viewer (options' folder, repeater number) on the device.</summary>
        public void demarreRemoteChunkVNC(BraraLinResponseComputersEVW computer)
        {
            ProcessStartInfo p = new ProcessStartInfo(System.IO.Path.Combine(myApp.myTVTOptions.EVWChunkVNCDir, "vncviewer.exe"),
                "ID:" + myApp.myTVTOptions.EVWChunkNumber + computer.counterID);
            p.WorkingDirectory = myApp.myTVTOptions.EVWChunkVNCDir;
            p.UseShellExecute = true;
            Process.Start(p);
        }

        /// <summary>Moves the device to another level.</summary>
        public void ModifierScheduleLevel(BraraLinResponseComputersEVW computer)
        {
            AskOneScheduleLevel a = new AskOneScheduleLevel(myApp.TVT.getMessage(1574), computer.level);
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
            if (a.com == 0) return;
            myApp.playerPCChangeLevelEVW(computer.counterID, a.res);
            computer.level = a.res;
            UpdateListe();
        }
    }
}
