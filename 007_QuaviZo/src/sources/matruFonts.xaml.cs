/*
 * Edits the font list stored in misc\webaccessFontFiles\<Filename>. Window_Loaded reads that file
 * into hf and lists its fonts. clickUpdate merges directly in Mode 1. Otherwise, in client mode,
 * it first asks the server to refresh fonts and merges 500 ms later through messageTimer.
 * updateFonts reads prive\fontface.xml and passes each entry through traiteFont, which merges by
 * title and raises the shared modifs flag. When something changed, updateFonts sorts the list,
 * saves it as XML and JSON, and refreshes the view.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.XtraRichEdit.Fields;
using DevExpress.XtraCharts;
using System.Windows.Threading;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using DevExpress.Xpf.Core.Native;
using System.Security.Cryptography;
using DevExpress.Office.Utils;
using QuaviZo.BraraLinService;

namespace QuaviZo.sources {
	public partial class matruFontsWindow : Window {
		public App myApp;
		public int com = 0;
		public int Mode = 0;
		public headFonts1 hf = null;
		public DispatcherTimer messageTimer = null;
		public bool modifs = false;
		private string Filename = "";


		public matruFontsWindow(string filename, int mode) {
			Mode = mode;
			Filename = filename;
			myApp = System.Windows.Application.Current as App;
			InitializeComponent();
		}

		private void clickCancel(object sender, RoutedEventArgs e) {
			Close();
		}

		private void clickOK(object sender, RoutedEventArgs e) {
			// Refuses to save an empty or unloaded list, but the window closes either way.
			if ((hf == null || hf.fonts == null) || hf.fonts.Count == 0) {
				MessageBox.Show("cannot save, because there is nothing to save!");
			} else {
				string sformat = hf.saveToString();
				if (sformat != "") {
					myApp.saveFile("misc\\webaccessFontFiles\\" + Filename, 0, sformat, 1);
					// The JSON copy takes the same name with ".xml" replaced by ".json", e.g.
					// fonts.xml gives fonts.json; a name without ".xml" makes both saves write the
					// same path, the JSON last.
					string sf2 = Newtonsoft.Json.JsonConvert.SerializeObject(hf, Formatting.Indented);
					myApp.saveFile("misc\\webaccessFontFiles\\" + Filename.Replace(".xml", ".json"), 0, sf2, 1);
				}
			}
			Close();
		}

		/// <summary>
		/// 0 si trouvé, 1 si nouvelle police créée
		/// </summary>
		int traiteFont(fonts f) {
			// Requires hf and hf.fonts to be set. A title match updates only the style fields that
			// differ, and only such differences set modifs. The largest id seen so far is used
			// only when no title matches. The new font then gets max id + 1, e.g. ids 1, 4, 2 give
			// 5, and an empty list gives 1.
			int maxIndex = 0;
			for (int i = 0; i < hf.fonts.Count; i++) {
				if (hf.fonts[i].id > maxIndex) maxIndex = hf.fonts[i].id;
				if (hf.fonts[i].title == f.title) {
					if (hf.fonts[i].regular != f.regular) {
						modifs = true;
						hf.fonts[i].regular = f.regular;
					}
					if (hf.fonts[i].bold != f.bold) {
						modifs = true;
						hf.fonts[i].bold = f.bold;
					}
					if (hf.fonts[i].italic != f.italic) {
						modifs = true;
						hf.fonts[i].italic = f.italic;
					}
					if (hf.fonts[i].bolditalic != f.bolditalic) {
						modifs = true;
						hf.fonts[i].bolditalic = f.bolditalic;
					}
					return 0;
				}
			}
			// non trouvé
			modifs = true;
			Font newFont = new Font();
			newFont.bold = f.bold;
			newFont.bolditalic = f.bolditalic;
			newFont.italic = f.italic;
			newFont.regular = f.regular;
			newFont.title = f.title;
			newFont.id = maxIndex + 1;
			hf.fonts.Add(newFont);
			return 1;
		}

		public void updateFonts() {
			// modifs is cleared here so that only changes found during this merge count.
			modifs = false;
			try {
				string sformat = myApp.loadFile("prive\\fontface.xml", 2, true, 1);
				if (sformat != "") {
					headFonts h1 = new headFonts();
					h1 = h1.loadFromString(sformat);
					if ((h1 == null || h1.fields == null) || h1.fields.Count == 0) {
						MessageBox.Show("cannot serialize prive\\fontface.xml!");
					} else {
						if (hf == null) hf = new headFonts1();
						int countAdded = 0;
						for (int i = 0; i < h1.fields.Count; i++) {
							// Summing traiteFont's results counts the new fonts, since title
							// matches add 0.
							countAdded += traiteFont(h1.fields[i]);
						}
						if (modifs == true) {
							hf.fonts.Sort();
							sformat = hf.saveToString();
							if (sformat != "") {
								myApp.saveFile("misc\\webaccessFontFiles\\" + Filename, 0, sformat, 1);
								string sf2 = Newtonsoft.Json.JsonConvert.SerializeObject(hf, Formatting.Indented);
								myApp.saveFile("misc\\webaccessFontFiles\\" + Filename.Replace(".xml", ".json"), 0, sf2, 1);
							}
							// Resetting ItemsSource to null first makes the ListBox reread
							// hf.fonts, because assigning the same list again would not refresh
							// it.
							Liste1.ItemsSource = null;
							Liste1.ItemsSource = hf.fonts;
							countSel();
							// Only in Mode 0 are the level parameters loaded, stamped with the
							// current date and time, and saved back.
							if (Mode == 0) {
								myApp.loadEvWLevelParameter();
								if (myApp.evp != null) {
									myApp.evp.lastModifiedFontFace = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
								}
								myApp.saveEvWLevelParameter();
							}
							MessageBox.Show("Changements détectés avec " + countAdded.ToString() + " nouvelles polices");
						} else {
							MessageBox.Show("Aucun changement/nouvelle police détectés");
						}
					}
				} else {
					MessageBox.Show("cannot load prive\\fontface.xml!");
				}
			} catch (Exception ex) {
				// Errors from both the timer and the Update button are logged under this same
				// prefix.
				myApp.TVT.AjouteDebug("messageTimer_Tick error:" + ex.Message.ToString());
			}
		}

		public void messageTimer_Tick(object sender, EventArgs e) {
			// Stopping first makes each Start a single 500 ms delay rather than a repeating tick.
			messageTimer.Stop();
			updateFonts();
		}
		private void clickUpdate(object sender, RoutedEventArgs e) {
			try {
				if (Mode == 1) {
					MessageBox.Show(myApp.TVT.getMessage(2451));
					updateFonts();
				} else {
					// The server request is sent only when TVT.modeServer is 1. The request
					// carries v1 = 15. A reply with v1 = 2 means the scanner is busy and nothing
					// is merged. Any other reply schedules updateFonts through the timer, which is
					// created and hooked once and then reused.
					if (myApp.TVT.modeServer == 1) {
						BraraLinResponseByte tvs = new BraraLinResponseByte();
						myApp.initBraraLinResponseByte(ref tvs);
						tvs.v1 = 15;// rafraîchir les fontes
						BraraLinResponseByte tvr = myApp.generic(BraraLinMsgType.updateFile, tvs);
						if (tvr.error != null) {
							string err = "loadFile service error:  " + tvr.error;
							myApp.TVT.AjouteDebug(err);
							myApp.TVTMessageBox(err);
						} else {
							if (tvr.v1 == 2) {
								MessageBox.Show("le scanner est occupé, veuillez réessayer plus tard: " + tvr.s1);
							} else {
								if (myApp.W1 != null) myApp.W1.statusBox.Content = "Mise à jour des fonts effectuée " + DateTime.Now.ToShortTimeString();
								if (messageTimer == null) {
									messageTimer = new DispatcherTimer();
									messageTimer.Tick += new EventHandler(messageTimer_Tick);
								}
								messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
								messageTimer.Start();
							}
						}
					} else {
						MessageBox.Show("vous ne pouvez utiliser cette option qu'en mode client, pas sur le serveur");
					}
				}
			} catch (Exception ex) {
				if (ex.Message != null) myApp.TVT.AjouteDebug("updateFont error:" + ex.Message);
			}
		}

		void countSel() {
			if (hf != null && hf.fonts != null && hf.fonts.Count > 0) {
				int cnt = 0;
				for (int i = 0; i < hf.fonts.Count; i++) {
					if (hf.fonts[i].isShownInDropdown) {
						cnt++;
					}
				}
				// Shows fonts flagged for the dropdown over all fonts, e.g. 3 flagged out of 10
				// gives "3 / 10".
				countT.Text = cnt.ToString() + " / " + hf.fonts.Count.ToString();
			} else {
				countT.Text = "";
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			string filecontent = myApp.loadFile("misc\\webaccessFontFiles\\" + Filename, 0, false, 1);
			if (filecontent != "") {
				hf = new headFonts1();
				hf = hf.loadFromString(filecontent);
				if ((hf == null || hf.fonts == null) || hf.fonts.Count == 0) {
					MessageBox.Show("cannot load misc\\webaccessFontFiles\\" + Filename + "!!");
					countT.Text = "";
				} else {
					Liste1.ItemsSource = hf.fonts;
					countSel();
				}
			} else {
				countT.Text = "";
			}
		}
	}
}
