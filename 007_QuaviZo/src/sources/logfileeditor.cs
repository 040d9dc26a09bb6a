/*
 * Reads text log files and shows their entries in a DevExpress grid grouped by title. The input is
 * either one chosen file or every log*.txt found under a chosen folder and its subfolders, and
 * only entries dated between the two date pickers are kept. The grid can then be printed or
 * exported to xlsx, csv or pdf. Choosing a path writes it into logfileName and runs
 * clickRecherche, which resets the lf list and hands each file to traiteFichierLog; that method
 * splits the file into lines for traiteFichierLogLine to parse and append to lf, and
 * clickRecherche then rebuilds the columns and binds the grid to lf. traiteFichierLogLine needs lf
 * to have been created by clickRecherche first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using DevExpress.Xpf.Charts;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Printing;
using System.Diagnostics;
using DevExpress.Xpf.Editors.Settings;

namespace QuaviZo.sources
{
	public partial class logFileEditor : Window
	{
		public App myApp;
		/// <summary>
		/// Parsed entries of the current search; it is replaced by a new list on each search and
		/// used directly as the grid's ItemsSource.
		/// </summary>
		List<logFileLine> lf;

		public logFileEditor()
		{
			myApp = Application.Current as App;
			this.DataContext = this; // Les objets déclarés en public dans cette class sont accessibles en Binding
			InitializeComponent();
			this.Title = myApp.TVT.getMessage(941);

			this.logfileName.Text = "";

			// The default range runs from one year ago up to now, so a first search shows a year
			// of entries without touching the pickers.
			DateTime dt = DateTime.Now;
			dateDebut.DateTime = dt.AddYears(-1);

			dateFin.DateTime = DateTime.Now;
		}

		private void onClosed(object sender, EventArgs e)
		{
			// Clears the application's reference to this window once it has closed.
			myApp.wLogFileEditor = null;
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{

		}

		private void clickSelectDir(object sender, RoutedEventArgs e)
		{
			// The dialog starts in the logfiles folder under BraraLinDir; a null result leaves the
			// current path and grid unchanged, otherwise the search runs at once on the chosen
			// folder.
			string file  = myApp.choisirDirectory(myApp.TVT.getMessage(943), myApp.TVT.BraraLinDir+ "\\logfiles");
			if (file != null)
			{
				this.logfileName.Text = file;
				clickRecherche();
			}
		}

		private void clickSelectFile(object sender, RoutedEventArgs e)
		{
			List<String> filters = null;
			string file = myApp.choisirFichier(myApp.TVT.getMessage(942), myApp.TVT.BraraLinDir + "\\logfiles", null, null, ref filters);
			if (file != null)
			{
				this.logfileName.Text = file;
				clickRecherche();
			}
		}

		/// <summary>
		/// Parses one log line and appends it to lf when its day falls in the selected range. Two
		/// layouts are recognised by their prefix: "le &lt;d-m-y&gt; &lt;word&gt; &lt;h:m:s&gt;
		/// &lt;title&gt;" and "on &lt;d/m/y&gt; &lt;h:m:s&gt; &lt;title&gt;"; any other line is
		/// ignored. For example "on 05/03/24 10:15:30 Start" gives day 5, month 3, year 2024, time
		/// 10:15:30 and title "Start". Bad numbers throw, and the caller catches that.
		/// </summary>
		public void traiteFichierLogLine(string line)
		{
			string dStr1 = null;
			string tStr1 = null;
			string s;
			int n;
			int year=0;
			int month=0;
			int day=0;
			int h=0;
			int m=0;
			int sec=0;
			Boolean fFound = false;
			int logModel = 0;
			
			if (line.StartsWith("le "))
			{
				logModel = 1;
			}
			if (line.StartsWith("on "))
			{
				logModel = 2;
			}
			if (logModel==1)
			{
				// Layout 1: the first word is the date, the second word is skipped, the third is
				// the time and the rest is the title; fFound is set only when all three spaces are
				// found.
				line = line.Substring(3);
				line = line.TrimStart(' ');
				n = line.IndexOf(' ');
				if (n!=-1)
				{
					line = line.TrimStart(' ');
					dStr1 = line.Substring(0, n);
					line = line.Substring(n+1);
					n = line.IndexOf(' ');
					if (n != -1)
					{
						line = line.Substring(n+1);
						line = line.TrimStart(' ');
						n = line.IndexOf(' ');
						if (n != -1)
						{
							line = line.TrimStart(' ');
							tStr1 = line.Substring(0, n);
							line = line.Substring(n + 1);
							fFound = true;
						}
					}

				}
			}

			if (logModel == 2)
			{
				// Layout 2 has no word between date and time: the first word is the date, the
				// second is the time and the rest is the title.
				line = line.Substring(3);
				line = line.TrimStart(' ');
				n = line.IndexOf(' ');
				if (n != -1)
				{
					line = line.TrimStart(' ');
					dStr1 = line.Substring(0, n);
					line = line.Substring(n + 1);
					n = line.IndexOf(' ');
					if (n != -1)
					{
						line = line.TrimStart(' ');
						tStr1 = line.Substring(0, n);
						line = line.Substring(n + 1);
						fFound = true;
					}
				}
			}

			if (fFound)
			{
				fFound = false;
				// Layout 1 dates are day-month-year separated by '-', and layout 2 dates use '/'.
				// A year below 2000 gets 2000 added, so "24" becomes 2024. If a separator is
				// missing, day, month or year stays 0, the DateTime constructor below throws, and
				// the line is dropped.
				if (logModel == 1)
				{
					n = dStr1.IndexOf('-');
					if (n != -1)
					{
						s = dStr1.Substring(0, n);
						// int.Parse throws on non-numeric parts; the exception is caught in
						// traiteFichierLog, so only that line is skipped.
						day = int.Parse(s);
						dStr1 = dStr1.Substring(n + 1);
						n = dStr1.IndexOf('-');
						if (n != -1)
						{
							s = dStr1.Substring(0, n);
							month = int.Parse(s);
							dStr1 = dStr1.Substring(n + 1);
							year = int.Parse(dStr1);
							if (year < 2000) year += 2000;
						}
					}
				}

				if (logModel == 2)
				{
					n = dStr1.IndexOf('/');
					if (n != -1)
					{
						s = dStr1.Substring(0, n);
						day = int.Parse(s);
						dStr1 = dStr1.Substring(n + 1);
						n = dStr1.IndexOf('/');
						if (n != -1)
						{
							s = dStr1.Substring(0, n);
							month = int.Parse(s);
							dStr1 = dStr1.Substring(n + 1);
							year = int.Parse(dStr1);
							if (year < 2000) year += 2000;
						}
					}
				}

				// With only one colon, only the hour is read, so "10:15" gives 10:00:00.
				n = tStr1.IndexOf(':');
				if (n != -1)
				{
					s = tStr1.Substring(0, n);
					h = int.Parse(s);
					tStr1 = tStr1.Substring(n + 1);
					n = tStr1.IndexOf(':');
					if (n != -1)
					{
						s = tStr1.Substring(0, n);
						m = int.Parse(s);
						tStr1 = tStr1.Substring(n + 1);
						sec = int.Parse(tStr1);
					}
				}

				// When the title contains this folder prefix in any case, as many leading
				// characters as the prefix has are removed, so "C:\BraraLin\Devices\Screen
				// Control\Off" becomes "Devices\Screen Control\Off".
				s = @"c:\braralin\";
				n = line.IndexOf(s, StringComparison.OrdinalIgnoreCase);
				if (n != -1)
				{
					n = s.Length;
					line = line.Substring(n);
				}

				// d1 holds the day only, at midnight, so the range test compares midnight of the
				// entry's day with the picker values, including any time they carry.
				DateTime d1;
				d1 = new DateTime(year, month, day);
				if (d1 >= dateDebut.DateTime && d1 <= dateFin.DateTime)
				{
					fFound = true;
				}

				// These two titles, matched exactly but ignoring case, are dropped even when their
				// date is inside the range.
				if (string.Compare(line, @"Devices\Screen Control\Off", StringComparison.OrdinalIgnoreCase)==0)
				{
					fFound = false;
				}

				if (string.Compare(line, @"Wait", StringComparison.OrdinalIgnoreCase) == 0)
				{
					fFound = false;
				}

				if (fFound)
				{
					// Three views of the same moment are stored: the day, the full date and time,
					// and the time of day placed on 1 January of year 1 so the time column sorts
					// by hour regardless of date.
					logFileLine l = new logFileLine();
					l._date = d1;
					d1 = new DateTime(year, month, day, h, m, sec);
					l._dateTime = d1;
					d1 = new DateTime(1, 1, 1, h, m, sec);
					l._time = d1;
					l._title = line;
					this.lf.Add(l);
				}
			}
		}

		//https://learn.microsoft.com/fr-fr/dotnet/standard/base-types/custom-date-and-time-format-strings

		public void traiteFichierLog(string file)
		{
			try
			{
				// The whole file is read into memory before it is split; a file that cannot be
				// opened is logged and skipped without stopping the other files of the search.
				StreamReader sr = new StreamReader(file, Encoding.Default);
				String dataIn = sr.ReadToEnd();
				sr.Close();
				sr.Dispose();
				if (dataIn != null && dataIn != "")
				{
					System.IO.StringReader reader1 = new System.IO.StringReader(dataIn);
					while (true)
					{
						string ligne = reader1.ReadLine();
						if (ligne != null)
						{
							// Errors are caught per line, so a malformed line is logged and the
							// rest of the file is still read.
							try
							{
								traiteFichierLogLine(ligne);
							}
							catch (Exception ex)
							{
								myApp.TVT.AjouteDebug("traiteFichierLog:" + ex.Message.ToString());
							}
						}
						else
							break;
					}
					reader1.Close();
					reader1.Dispose();
				}
			}
			catch (Exception e)
			{
				myApp.TVT.AjouteDebug("traiteFichierLog:" + e.Message.ToString());
			}
		}

		private void clickRecherche(object sender, RoutedEventArgs e)
		{
			clickRecherche();
		}

		private void clickRecherche()
		{
			List<String> files=null;
			// The wait cursor stays until the grid is rebound at the end. The list and columns are
			// reset first, so an empty or failed search shows an empty grid rather than the
			// previous result.
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			this.lf = new List<logFileLine>();
			dataGrid1.ItemsSource = null;
			dataGrid1.Columns.Clear();

			try
			{
				
				// A folder path is searched recursively for log*.txt files; otherwise the text is
				// treated as a single file. If neither exists or nothing matches, message 944 is
				// shown. Any exception, such as one from an invalid path, is only logged, and the
				// empty grid is still built.
				DirectoryInfo d  = new DirectoryInfo(logfileName.Text);
				if (d.Exists)
				{
					files = Directory.GetFiles(logfileName.Text, "log*.txt", SearchOption.AllDirectories).ToList();
				}
				else
				{
					if (File.Exists(logfileName.Text))
					{
						files = new List<string>();
						files.Add(logfileName.Text);
					}
				}
				if(files==null || files.Count==0)
				{
					myApp.TVTMessageBox(myApp.TVT.getMessage(944));
				}
				else
				{
					foreach(string file in files)
					{
						traiteFichierLog(file);
					}
				}				
			}
			catch (Exception e)
			{
				if(e.Message != null) myApp.TVT.AjouteDebug("error in clickRecherche: " + e.Message.ToString());
			}

			// Columns are rebuilt on every search between BeginUpdate and EndUpdate, so the grid
			// refreshes once. GroupIndex 0 on the title column groups the rows by title.
			dataGrid1.Columns.BeginUpdate();
			try
			{
				GridColumn column;
				column = new GridColumn();
				column.FieldName = "title";
				column.Header = myApp.TVT.getMessage(918);
				column.Width = 300;
				column.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
				column.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
				column.GroupIndex = 0;
				dataGrid1.Columns.Add(column);

				column = new GridColumn();
				column.FieldName="date";
				column.Header = "Date";
				column.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
				column.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
				dataGrid1.Columns.Add(column);

				column = new GridColumn();
				column.FieldName = "dateTime";
				column.Header = "Date Full";
				DateEditSettings dateEditSettings = new DateEditSettings();
				dateEditSettings.DisplayFormat = "dd/MM/yyyy HH:mm:ss";
				column.EditSettings = dateEditSettings;
				column.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
				column.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
				dataGrid1.Columns.Add(column);

				column = new GridColumn();
				column.FieldName = "time";
				column.Header = "time";
				dateEditSettings = new DateEditSettings();
				dateEditSettings.DisplayFormat = "HH:mm:ss";
				column.EditSettings = dateEditSettings;
				column.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
				column.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
				dataGrid1.Columns.Add(column);
			}

			catch (Exception e)
			{
				if (e != null && e.Message != null) myApp.TVT.AjouteDebug("fabriqueColonnes error="+ e.Message);
			}
			dataGrid1.Columns.EndUpdate();

			dataGrid1.ItemsSource = this.lf;
			Mouse.OverrideCursor = null;
		}

		private void clickPrint(object sender, RoutedEventArgs e)
		{
			// Prints the grid's TableView with the footer template taken from the window
			// resources; myApp.W1 owns the preview dialog.
			var link = new PrintableControlLink((TableView)dataGrid1.View);
			link.PageFooterTemplate = (DataTemplate)Resources["pageFooterTemplate"];
			link.ShowPrintPreviewDialog(myApp.W1);
		}

		private void clickExport(object sender, RoutedEventArgs e)
		{
			List<String> filters = null;
			// After a file is chosen, the grid is exported to xlsx and opened with the shell's
			// default program, but only if the export actually created the file.
			string file = myApp.choisirFichier(myApp.TVT.getMessage(923), null, myApp.TVT.getMessage(922), "xlsx", ref filters);
			if (file != null)
			{
				var link = new PrintableControlLink((TableView)dataGrid1.View);
				link.ExportToXlsx(file);
				if (File.Exists(file) == false)
					return;
				Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });

			}
		}

		private void clickExportCsv(object sender, RoutedEventArgs e)
		{
			List<String> filters = null;
			// Same flow as the xlsx export, writing csv.
			string file = myApp.choisirFichier(myApp.TVT.getMessage(959), null, myApp.TVT.getMessage(958), "csv", ref filters);
			if (file != null)
			{
				var link = new PrintableControlLink((TableView)dataGrid1.View);
				link.ExportToCsv(file);
				if (File.Exists(file) == false)
					return;
				Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
			}
		}

		private void clickExportPDF(object sender, RoutedEventArgs e)
		{
			List<String> filters = null;
			// Same flow as the xlsx export, writing pdf.
			string file = myApp.choisirFichier(myApp.TVT.getMessage(961), null, myApp.TVT.getMessage(960), "pdf", ref filters);
			if (file != null)
			{
				var link = new PrintableControlLink((TableView)dataGrid1.View);
				link.ExportToPdf(file);
				if (File.Exists(file) == false)
					return;
				Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
			}
		}

	}
}
