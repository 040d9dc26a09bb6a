/*
 * Property page that shows the timing of a scheduler item or media item and edits its command
 * parameters. Page_Loaded takes the object from the app's properties window, resolves the media
 * item, keeps a serialized snapshot of it and fills the timecodes and parameter box. EditClick
 * writes the command and duration to a temp ecranCommand.xml and runs QuaviZoCommand.exe. It waits
 * for the tool while pumping UI events, then reads the same file back into the item.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Text;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Threading;

namespace QuaviZo.sources {
	public partial class PropertiesSEILCommande : CustomPage {
		private App myApp;

		/// <summary>
		/// Static, so a reopened page shows the tab chosen last time.
		/// </summary>
		private static int selIndex = 0;

		public timecode duration { get; set; }
		public timecode startTime { get; set; }
		public timecode endTime { get; set; }
		public timecode ID { get; set; }

		public SEItem sei;
		public MediaItems mei;
		public static string oldMeiS = "";

		public MediaItems oldMei;
		public static string oldTitle = "";

		private System.Diagnostics.Process myProcess = null;
		/// <summary>
		/// Stays 0 until Page_Loaded has restored the tab, so mySelectionChanged ignores the change
		/// that restore causes.
		/// </summary>
		public int modeRun = 0;
		public string filename = null;

		public PropertiesSEILCommande() {
			modeRun = 0;
			InitializeComponent();
			myApp = Application.Current as App;

			InitializeComponent();
			duration = new timecode();
			startTime = new timecode();
			endTime = new timecode();
			ID = new timecode();
			this.DataContext = this;
		}

		private void Page_Loaded(Object sender, RoutedEventArgs e) {
			myApp.getWMainPage(this, new EventArgs());

			oldMeiS = "";
			mei = null;
			oldMei = null;
			oldTitle = null;
			ID.TC = 0;

			// An SEItem takes priority, and its media item is found by MediaItemID; otherwise the
			// parameter may itself be the media item.
			sei = myApp.wTELREVEXProperties.objectEcranParam as SEItem;
			if (sei != null) {
				mei = myApp.mil[sei.MediaItemID];
			} else {
				mei = myApp.wTELREVEXProperties.objectEcranParam as MediaItems;
			}
			if (mei != null) {
				// Keeps the item's state at load both as a string and as an object rebuilt from
				// that string.
				oldMeiS = myApp.TELREVEX.SerializeObject(mei);
				oldMei = new MediaItems();
				oldMei = (MediaItems)myApp.TELREVEX.DeserializeObjectString(oldMeiS, oldMei);

				ID.TC = mei.compteur;
				bool isCol = false;
				string name = myApp.getFullMediaItemName(mei.compteur, mei.name, ref isCol, 0, 0, null);
				videoName.Text = videoName.Text = name;
			}
			duration.TC = 0;
			startTime.TC = 0;
			endTime.TC = 0;
			duration.myBool = false;
			if (sei != null) {
				startTime.TC = sei.startTime;
				duration.TC = sei.duration;
				// End time is derived: a start of 1000 plus a duration of 400 gives 1400.
				endTime.TC = startTime.TC + duration.TC;
				parameters.Text = sei._condSEI;
				duration.myBool = sei._uneFois;
			} else if (mei != null) {
				duration.TC = mei.duration;
				parameters.Text = "";
			}

			myTabControl.SelectedIndex = selIndex;
			modeRun = 1;
		}

		private void EditClick(object sender, RoutedEventArgs e)
        {
			// Créait le fichier qui sera exploite par le scheduler
			EcranCommandParams ecp = new EcranCommandParams();
			ecp.duration = duration.TC;
			bool isCol = false;
			string name_c = myApp.getFullMediaItemName(mei.compteur, mei.name, ref isCol, 0, 0, null);
            string extension = Path.GetExtension(name_c);
			// In server mode, an .xml command is loaded from the commands folder. If non-empty, it
			// is written locally as cloudCommand.xml, so the command passed on becomes
			// cloudCommand.
			if (extension == ".xml")
            {
                if (myApp.TELREVEX.modeServer == 1)
                {
					isCol = false;
					string s = "commands\\" + myApp.getFullMediaItemName(mei.compteur, mei.name, ref isCol, 0, 0, null);
					s = myApp.loadFile(s, 0, true,0);
					if (s != "")
					{
						name_c = "cloudCommand.xml";
						string dest = myApp.TELREVEX.BraraLinLocalDirectory + "\\commands\\" + name_c;
						using (StreamWriter outputFile  = new StreamWriter(dest, false, Encoding.Default))
						{
							outputFile.Write(s);
						}
                    }
                }
            }
                // The command is the name without its last extension, so foo.xml gives foo;
                // parameters follow a ¤ separator, as in foo¤abc.
                int i = name_c.LastIndexOf(".");
			ecp.command = name_c.Substring(0, i);
            if (sei != null)
            {
				// The item's duration goes out divided by 40 and comes back multiplied by 40: 400
				// is sent as 10, and a returned 10 becomes 400.
				ecp.duration = sei.duration / 40;
			}
			if (parameters.Text != null && parameters.Text != "")
            {
				ecp.command = ecp.command + "¤" + parameters.Text;
			}
			var wnd = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
			ecp.hwnd = Int32.Parse(wnd.Handle.ToString());
			ecp.write(myApp.TELREVEX.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");

			// Appel l'exécutable pour personaliser les paramètre
			ProcessStartInfo pi = new ProcessStartInfo();
			pi.FileName = "QuaviZoCommand.exe";
			string SAP = myApp.TELREVEX.BraraLinLocalDirectory + "\\prive";
			pi.WorkingDirectory = SAP;
			pi.UseShellExecute = true;
			myProcess = Process.Start(pi);
			if (myProcess != null) {
				// Blocks this handler until the tool exits, sleeping 10 ms per turn and pumping
				// events so the window keeps repainting.
				while (!myProcess.HasExited) {
					System.Threading.Thread.Sleep(10);
					CustomPage.DoEvents();
				}
			}
			if (myProcess != null) {
				if (!myProcess.HasExited) {
					myProcess.Kill();
				}
				myProcess.Close();
				myProcess.Dispose();
				myProcess = null;
			}
			// Récupère les paramètres spécifiques de la commande
			ecp = new EcranCommandParams();
			ecp = ecp.load(myApp.TELREVEX.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml");
			if (ecp != null) {
				if (sei != null) {
					sei.duration = ecp.duration * 40;
					duration.TC = sei.duration;
					endTime.TC = startTime.TC + duration.TC;
				}
				// Parameters are taken back only if the ¤ follows at least one character;
				// BraraLinDir inside them becomes c:\braralin.
				int i1 = ecp.command.IndexOf("¤");
				if (i1 > 0) {
					string s = ecp.command.Substring(i1 + 1);
					string fm = myApp.stringReplace(s, myApp.TELREVEX.BraraLinDir, "c:\\braralin");
					parameters.Text = fm;

					if (sei != null) {
						sei._condSEI = parameters.Text;
					}
				}
			}
		}
        /// <summary>
        /// Kills and releases a tool process that is still running, swallowing any error.
        /// </summary>
        public void closeVLC()
        {
            try
            {
				if (myProcess != null)
				{
					if (!myProcess.HasExited) {
						myProcess.Kill();
					}
					myProcess.Close();
					myProcess.Dispose();
					myProcess = null;
				}
			}
			catch
			{

			}
        }
		private void mySelectionChanged(Object sender, SelectionChangedEventArgs e) {
			if (modeRun == 1) {
				selIndex = myTabControl.SelectedIndex;
			}
		}
		private void OnlyOnceClick(object sender, RoutedEventArgs e) {
			if (sei != null) {
				// Copies the flag into the item, calls faitArgument, and passes the item to the
				// scheduler when one exists.
				sei._uneFois = duration.myBool;
				sei.faitArgument();
				if (myApp.W1 != null && myApp.W1.MyScheduler != null)
					myApp.W1.MyScheduler.updateSEItem(sei);
			}
		}
	}
}
