/*
 * Shows the welcome window with the program version, a button that checks for a newer version, and
 * a button that opens a local info text in Notepad. The update check compares versions through
 * getBraraLinVersion1, using either a version string held by the server connection or a text
 * downloaded over the web.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviZo.sources
{
	/// <summary>
	/// Interaction logic for Welcome.xaml
	/// </summary>

	public partial class Welcome : Window
	{
		public App myApp;

		public Welcome()
		{
			myApp = Application.Current as App;
			InitializeComponent();
			// When bit 1 of limitedVersion is set, the info panel is hidden.
			if ((myApp.limitedVersion & 1) == 1)
			{
				myInfo.Visibility = Visibility.Collapsed;
			}
			Version.Text = myApp.TVT.getMessage(531) + ": " + myApp.QuaviZoVersionNumber;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{

		}

		private void clickOK(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void clickUpdate(object sender, RoutedEventArgs e)
		{
			// When modeFenlezo is 1, the update button does nothing.
			if (myApp.modeFenlezo == 1) return;

			int myVersion = myApp.getBraraLinVersion1(myApp.QuaviZoVersionNumber);
			// Uses the server version in bufSX[16] when bit 2 of bufVX[3] is set; holding Ctrl
			// takes the web download path instead.
			if (((myApp.TVT.tvt.tvto.bufVX[3] & 2) == 2) && !(Keyboard.Modifiers == ModifierKeys.Control))
			{
				int version = myApp.getBraraLinVersion1(myApp.TVT.tvt.tvto.bufSX[16]);
				if (version > myVersion)
				{
					// The box asks Yes/No; Yes installs the newer version of the server.
					MessageBoxResult x = myApp.TVTMessageBox(myApp.TVT.getMessage(870), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
					if (x == MessageBoxResult.Yes)
					{
						myApp.updateQuaviZoVersion();
					}
				}
				else MessageBox.Show("Votre version (" + myApp.QuaviZoVersionNumber + ") est plus récente que celle sur le serveur (" + myApp.TVT.tvt.tvto.bufSX[16] + ")");
			}
			else
			{
				string chaine = "";
				string uri = "https://downloads.example/BraraLin-versions/latest/version.txt";
				// Any download error is swallowed, which leaves chaine empty, and the empty result
				// is reported below.
				try
				{
					using (var wc = new System.Net.WebClient())
					{
						chaine = wc.DownloadString(uri);
					}
				}
				catch
				{
				}
				if (chaine == "")
				{
					MessageBox.Show("impossible de récuper la version sur " + uri);
				}
				else
				{
					int version = myApp.getBraraLinVersion1(chaine);
					// Equal versions also fall through to the "your version is more recent"
					// message.
					if (version > myVersion)
					{
						MessageBoxResult x = myApp.TVTMessageBox("Voulez vous vraiment mettre à jour votre version de BraraLin? (votre version=" + myVersion.ToString() + " version serveur=" + chaine + ")", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
						if (x == MessageBoxResult.Yes)
						{
							MessageBox.Show("must update!");
						}
					}
					else MessageBox.Show("Votre version (" + myApp.QuaviZoVersionNumber + ") est plus récente que celle sur le serveur (" + chaine + ")");
				}

			}

		}

		private void clickInfo(object sender, RoutedEventArgs e)
		{
			string dirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
			System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo();
			pi.FileName = "notepad.exe";
			// Notepad opens infos.txt under the prive folder, with the system folder as its
			// working directory.
			pi.Arguments = myApp.TVT.BraraLinLocalDirectory + "\\prive\\infos.txt";
			pi.WorkingDirectory = dirPath;
			pi.UseShellExecute = true;
			System.Diagnostics.Process pr = null;
			pr = System.Diagnostics.Process.Start(pi);
			if (pr != null)
			{
				pr.Close();
				pr.Dispose();
			}
			pr = null;

		}
	}
}
