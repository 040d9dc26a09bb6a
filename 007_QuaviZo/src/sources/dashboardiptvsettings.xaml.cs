/*
 * Window that edits the IPTV directory of an IPTVDefinition and can import channel and radio lists
 * from an XML file picked on disk. The constructor copies the definition's directory into the text
 * box. Saving writes it back and sets com to 1, while cancel just closes. Importing parses the
 * file into a TVTIPTVConfig, rebuilds the dashboard's Param2 from the current directory and
 * reloads the IPTV configuration. It then replaces the app's channel and radio collections and
 * saves the configuration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Text;

namespace QuaviZo.sources {
    public partial class DashboardIPTVSettings : Window {
        public App myApp;
        /// <summary>
        /// Becomes 1 only through clickSaveModif; cancel or closing the window any other way leaves
        /// it 0.
        /// </summary>
        public int com = 0;
        public IPTVDefinition iptvD;
        private TVTDashboard myD;

        public DashboardIPTVSettings(TVTDashboard myD1, IPTVDefinition iptvD1) {
            myApp = System.Windows.Application.Current as App;
            this.iptvD = iptvD1;
            this.myD = myD1;
            // Bindings in the markup resolve against this window's own public members.
            this.DataContext = this;
            InitializeComponent();
            this.Title = myApp.TVT.getMessage(1734);
            iptvDirectory.Text = iptvD.iptvDirectory;
        }


        private void onClosed(object sender, EventArgs e) {
        }

        private void clickImport(object sender, RoutedEventArgs e) {
            OpenFileDialog op = new OpenFileDialog();
            op.Title = myApp.TVT.getMessage(2516);
            op.DefaultExt = ".xml";
            op.Filter = myApp.TVT.getMessage(2517);

            if (op.ShowDialog().GetValueOrDefault()) {
                // The whole file is read as UTF-8 text and handed to loadFromString; a null result
                // means it could not be read as a TVTIPTVConfig and only the message box follows.
                StreamReader sr = new StreamReader(op.FileName, Encoding.UTF8);
                String s0 = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                TVTIPTVConfig obj = new TVTIPTVConfig();
                obj = obj.loadFromString(s0);
                if (obj != null) {
                    // The directory currently in the text box is copied into the definition before
                    // faitArgument builds Param2, so the import also uses an edit that has not
                    // been saved yet.
                    iptvD.iptvDirectory = iptvDirectory.Text;
                    myD.Param2 = iptvD.faitArgument();
                    myApp.loadIPTVConfig(myD);
                    // Each list is replaced only when the imported one is non-null and non-empty,
                    // so a file without radios keeps the existing radios; compteur is 1-based, so
                    // the third channel gets 3.
                    if (obj.Channels != null && obj.Channels.Count > 0) {
                        myApp.config.IPTVChannels = new System.Collections.ObjectModel.ObservableCollection<IPTVChannel>();
                        for(int i=0;i<obj.Channels.Count;i++) {
                            IPTVChannel iv = new IPTVChannel();
                            iv.compteur = i + 1;
                            iv.name = obj.Channels[i].name;
                            iv.url = obj.Channels[i].uri;
                            iv.logo = obj.Channels[i].logo;
                            iv.number = obj.Channels[i].number;
                            myApp.config.IPTVChannels.Add(iv);
                        }
                    }
                    if (obj.Radios != null && obj.Radios.Count>0) {
                        myApp.config.IPTVRadios = new System.Collections.ObjectModel.ObservableCollection<IPTVChannel>();
                        for (int i = 0; i < obj.Radios.Count; i++) {
                            IPTVChannel iv = new IPTVChannel();
                            iv.compteur = i + 1;
                            iv.name = obj.Radios[i].name;
                            iv.url = obj.Radios[i].uri;
                            iv.logo = obj.Radios[i].logo;
                            iv.number = obj.Radios[i].number;
                            myApp.config.IPTVRadios.Add(iv);
                        }
                    }
                    // Saving runs after both collections are rebuilt, so it sees the imported
                    // lists.
                    myApp.saveIPTVConfig(false, false, false);
                } else {
                    MessageBox.Show("cannot import "+op.FileName+" as a TVTIPTVConfig file");
                }
            }
        }

        private void clickSaveModif(object sender, RoutedEventArgs e) {
            iptvD.iptvDirectory = iptvDirectory.Text;
            com = 1;
            this.Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e) {
            // A null return keeps the text box unchanged.
            String p=myApp.choixFichierSurServeur("iptv", 0, myApp.TVT.getMessage(1735), null, myApp.TVT.getMessage(133), false);
            if (p != null) {
                iptvDirectory.Text = p;
            }
        }
    }
}
