/*
 * Lets the user pick one of four fixed cloud servers and switches the application's startup
 * options to it. The constructor fills Liste1 with the four choices and, when myApp.mustSetLangue
 * is 1, swaps the French interface texts for English ones. Pressing OK or double-clicking a row
 * runs onOK. onOK copies the chosen options file over the active one, starts the application and
 * opens Window1 as the new main window. com records whether the user pressed OK (1) or Cancel (0).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using DevExpress.XtraRichEdit.Fields;
using System.IO;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using System.Windows.Annotations;

namespace QuaviZo.sources {
	/// <summary>
	/// Logique d'interaction pour ChoixCloudFirstTime.xaml
	/// </summary>
	public partial class ChoixCloudFirstTime : Window {
		public App myApp;
		public int com = 0;
		public string res = null;
		public List<DashboardElement> li;
		private DispatcherTimer messageTimer = null;

		/// <summary>
		/// Lists the four fixed server choices; each compteur picks the startup options file
		/// QuaviZoOptionsProd&lt;compteur&gt;.xml, e.g. compteur 7 selects
		/// QuaviZoOptionsProd7.xml.
		/// </summary>
		public ChoixCloudFirstTime() {
			myApp = System.Windows.Application.Current as App;
			InitializeComponent();
			li = new List<DashboardElement>();
			DashboardElement r = new DashboardElement();
			r.compteur = 6;
			r.name = "Prod6";
			li.Add(r);
			r = new DashboardElement();
			r.compteur = 7;
			r.name = "Prod7";
			li.Add(r);
			r = new DashboardElement();
			r.compteur = 8;
			r.name = "Prod8";
			li.Add(r);
			r = new DashboardElement();
			r.compteur = 9;
			r.name = "Prod9";
			li.Add(r);
			Liste1.ItemsSource = li;
			switch (myApp.mustSetLangue) {
			case 1:
				TextMessage.Text = "Please choose a BraraLin Cloud Server";
				OKButton.Content = "Select";
				CancelButton.Content = "Cancel";
				break;
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Reads the selected row; with no selection it only closes the window. The two
		/// GetDirectoryName calls climb from the executable file to the parent of its folder, e.g.
		/// C:\A\bin\QuaviZo.exe gives C:\A, so the files are looked up under C:\A\prive. The copy
		/// overwrites any existing QuaviZoOptions.xml. A missing source file closes the window
		/// without starting the application. myApp.initApp runs only after a successful copy.
		/// </summary>
		void onOK() {
			DashboardElement r = Liste1.SelectedItem as DashboardElement;
			if (r != null) {
				int i = r.compteur;
				String path = System.Reflection.Assembly.GetExecutingAssembly().Location;
				path = System.IO.Path.GetDirectoryName(path);
				path = System.IO.Path.GetDirectoryName(path);
				string newPath = path + "\\prive\\QuaviZoConfigStartup\\QuaviZoOptionsProd" + i + ".xml";
				if (System.IO.File.Exists(newPath)) {
					System.IO.File.Copy(newPath, path + "\\prive\\QuaviZoOptions.xml", true);
				} else {
					MessageBox.Show("Le programme va quitter: Pas pu trouver fichier " + newPath);
					Close();
					return;
				}
				string mesg = "Vous allez vous connecter sur le cloud BraraLin Prod" + i.ToString() + ". Merci de patienter";
				switch (myApp.mustSetLangue) {
				case 1:
					mesg = "You are going to connect to BraraLin Cloud Server. Please wait";
					break;
				}
				MessageBox.Show(mesg);
				myApp.initApp(0);
				Window1 r1 = new Window1();
				r1.Show();
				System.Windows.Application.Current.MainWindow = r1;
			}
			// Reached both after a successful start and when nothing is selected.
			Close();
		}

		private void clickOK(object sender, RoutedEventArgs e) {
			com = 1;
			onOK();
		}

		private void clickCancel(object sender, RoutedEventArgs e) {
			com = 0;
			Close();
		}

		private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		}

		/// <summary>
		/// Double-click goes straight to onOK without setting com, so com keeps its earlier value.
		/// </summary>
		private void Liste1_MouseDoubleClick_1(object sender, MouseButtonEventArgs e) {
			onOK();
		}
	}
}
