/*
 * Runs QuaviZoCommand.exe with a command file and closes itself when that process ends. A 100 ms
 * timer drives the flow. The first tick stops the timer, writes the command file with command type
 * 7 and the main window handle, starts the process and restarts the timer. Later ticks poll
 * whether the process has exited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Security.Cryptography;

namespace QuaviZo.sources
{
	/// <summary>
	/// Interaction logic for localoptions.xaml
	/// </summary>
	public partial class localOptions : Window
	{
		private App myApp;
		public int com = 0;
		public int doitQuit = 0;
		public int enCours = 0;

		Process myProcess = null;

		DispatcherTimer messageTimer = null;
		public int firstTime = 0;

		public localOptions()
		{
			InitializeComponent();

			myApp = Application.Current as App;

			messageTimer = new DispatcherTimer();
			messageTimer.Tick += new EventHandler(messageTimer_Tick);
			messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); // miliseconds
			messageTimer.Start();

		}
		private void messageTimer_Tick(object sender, EventArgs e)
		{

			// firstTime makes sure the process is launched only once.
			if (firstTime == 0)
			{
				firstTime = 1;
				messageTimer.Stop();

				EcranCommandParams command = new EcranCommandParams();
				command.typeCommande = 7;
				var hwndSource = PresentationSource.FromVisual(Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
				// The handle is turned into an int by formatting it as a string and parsing that
				// string.
				command.hwnd = int.Parse(hwndSource.Handle.ToString());
				command.write(myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");

				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.FileName = "QuaviZoCommand.exe";
				string workingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive";
				startInfo.WorkingDirectory = workingDirectory;
				startInfo.UseShellExecute = true;
				// When Start returns null, later ticks do nothing and the window stays open until
				// a button closes it.
				myProcess = Process.Start(startInfo);
				messageTimer.Start();
			}
			else
			{
				if (myProcess != null)
				{
					if (myProcess.HasExited)
					{
						messageTimer.Stop();
						ferme();
						Close();
					}
				}
			}
		}

		/// <summary>
		/// Kills the process if it is still running and then releases it; because myProcess is set
		/// to null, a second call does nothing.
		/// </summary>
		public void ferme()
		{
			if (myProcess != null)
			{
				if (!myProcess.HasExited)
				{
					myProcess.Kill();
				}
				myProcess.Close();
				myProcess.Dispose();
				myProcess = null;
			}
		}

		private void fermer(object sender, RoutedEventArgs e)
		{
			ferme();
			Close();
		}
		private void fermerOK(object sender, RoutedEventArgs e)
		{
			ferme();
			Close();
		}

	}
}
