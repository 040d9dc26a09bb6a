/*
 * A WPF window that manages the list of downloadable video files attached to one media item, kept
 * in a parameter object loaded from the app by `mei.compteur`. The list `gp.ytFiles` is bound to
 * `youTubeList1`. The user picks qualities in a second dialog; that adds or refreshes entries and
 * then issues download requests. In server mode (`modeServer == 1`), downloads, deletions and
 * resets go to the server as zipped, serialized requests through `myApp.generic(112, …)`, and a
 * 5-second timer polls a server status file to know when to reload the list. Otherwise files are
 * fetched through the app's transfer window and deleted locally. The integer `_status` on each
 * entry decides which files get sent and what text `statusYTConverter` shows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;
using QuaviZo.BraraLinService;

namespace QuaviZo.sources
{
    public partial class StreamEdit : Window
    {
        #region externe

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
                    [MarshalAs(UnmanagedType.LPTStr)]
                    string path, [MarshalAs(UnmanagedType.LPTStr)]
                    StringBuilder shortPath, int shortPathLength);

        #endregion externe

        #region variables

        public int masterLevel = 0;
        public int defautLevel = 0;
        public string defautRacine = "";

        public int specialSelectionNiveau = 0;

        public Process myProcess = null;
        public int hwndVideoLAN = 0;

        public App myApp = null;

        public int modeRun = 0;

        public int selIndex = 0;
        public String resName;

        public string filename = null;
        public string lowResfilename = null;

        public SEItem sei = null;
        public MediaItems oldMei = null;
        public MediaItems mei = null;

        public bool firstTime = false;

        public int doitFaireStop = 0;
        public TVTAwesomiumParams gp = null;

        #endregion variables

        #region constructeur

        public StreamEdit(MediaItems mei1)
        {
            myApp = Application.Current as App;
            mei = mei1;
            // Parameters are per media item, keyed by `compteur`; a null file list is replaced
            // with an empty one so the binding and every loop below can rely on a list.
            gp = myApp.getTVTAwesomiumParams(mei.compteur);
            if (gp.ytFiles == null) gp.ytFiles = new List<ytDownloadedFile>();
            InitializeComponent();
            Title = myApp.TVT.getMessage(1406);
            resName = "";
            modeRun = 0;
            myApp = Application.Current as App;
            // Bindings in the window's markup resolve against this window instance.
            DataContext = this;
        }

        #endregion constructeur

        #region timer
        /// <summary>
        /// Stops and drops the current timer so that `startTimer` never leaves two timers ticking.
        /// </summary>
        private void stopTimer()
        {
            if (messageTimer != null)
            {
                messageTimer.Stop();
            }
            messageTimer = null;
        }

        /// <summary>
        /// Always replaces any running timer, so calling it twice still gives a single 5-second
        /// poll.
        /// </summary>
        private void startTimer()
        {
            stopTimer();
            messageTimer = new DispatcherTimer();
            messageTimer.Tick += new EventHandler(messageTimer_Tick);
            // Milliseconds argument: 5000 ms is one poll every 5 seconds.
            messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 5000);
            messageTimer.Start();
        }


        /// <summary>
        /// Only does anything in server mode: asks the server (call 63, `v1 = 2`) for the
        /// downloader's status text file and unzips the reply into `serverStatus`. On an error or
        /// an empty reply it shows a fixed message and passes "" to `gereStatus`, which reloads the
        /// list if a file was being tracked.
        /// </summary>
        public void updateStatus()
        {
            if (myApp.TVT.modeServer == 1)
            {
                BraraLinResponseByte t = new BraraLinResponseByte();
                myApp.initBraraLinResponseByte(ref t);
                t.s1 = "prive\\dotnet\\TVTDownloader\\status.txt";
                t.v1 = 2;
                BraraLinResponseByte tr = myApp.generic(63, t);
                if (tr.error == null && tr.res != null)
                {
                    serverStatus.Text = myApp.TVT.unzipString(tr.res);
                    gereStatus(serverStatus.Text);
                }
                else
                {
                    serverStatus.Text = "nothing is downloading on server";
                    gereStatus("");
                }
            }
        }

        private DispatcherTimer messageTimer = null;
        /// <summary>
        /// Stopping before the server call and starting after it restarts the interval, so 5
        /// seconds pass between the end of one poll and the next, however long the call takes.
        /// </summary>
        private void messageTimer_Tick(object sender, EventArgs e)
        {
            messageTimer.Stop();
            updateStatus();
            messageTimer.Start();
        }


        #endregion

        /// <summary>
        /// Set to 1 by `fermer`, the closing path that saves the parameters.
        /// </summary>
        public int com = 0;
        public int mustUpdate = 0;

        /// <summary>
        /// File name most recently found in the server status text; a change or disappearance means
        /// a download moved on, so the list is reloaded.
        /// </summary>
        public string updateFile = "";
        /// <summary>
        /// Example: the status first mentions `clip_720p.mp4`, so `updateFile` takes that name with
        /// no reload. A later status mentioning `clip_360p.mp4` reloads the list and switches to
        /// that name. An empty status then reloads once more and clears `updateFile`. If one status
        /// text names several listed files, each match is handled in list order, so several reloads
        /// can happen in one call.
        /// </summary>
        public void gereStatus(string mes)
        {
            if (mes != "")
            {
                if (gp.ytFiles != null && gp.ytFiles.Count > 0)
                {
                    for (int i = 0; i < gp.ytFiles.Count; i++)
                    {
                        ytDownloadedFile ytf = gp.ytFiles[i];
                        // Only the file-name part of the stored path is searched for, so the
                        // folder prefix in `_filename` plays no part in the match.
                        string filename1 = System.IO.Path.GetFileName(ytf._filename);
                        if (mes.Contains(filename1))
                        {
                            if (updateFile == "")
                            {
                                updateFile = filename1;
                            }
                            else
                            {
                                if (updateFile != filename1)
                                {
                                    updateList();
                                    updateFile = filename1;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (updateFile != "")
                {
                    updateList();
                    updateFile = "";
                }
            }
        }

        /// <summary>
        /// Stops the poll so the timer no longer calls the server after the window is gone.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (messageTimer != null)
            {
                messageTimer.Stop();
                messageTimer = null;
            }
        } 

        /// <summary>
        /// Persists `gp` before closing; `mycancel` closes without saving here, though
        /// `sendCommand` and the clear button save on their own.
        /// </summary>
        private void fermer(object sender, RoutedEventArgs e)
        {
            myApp.saveTVTAwesomiumParams(gp, mei.compteur);
            com = 1;
            myApp.wStreamEdit = null;
            Close();
        }

        /// <summary>
        /// Registers this window as the app's `wStreamEdit`, shows the stored URL HTML-decoded, and
        /// starts status polling only in server mode.
        /// </summary>
        private void myLoaded(object sender, RoutedEventArgs e)
        {
            myApp.wStreamEdit = this;
            youTubeList1.ItemsSource = gp.ytFiles;
            streamURL.Text = HttpUtility.HtmlDecode(gp.command1);
            streamName.Text = gp.command6;
            if (myApp.TVT.modeServer == 1)
            {
                updateStatus();
                startTimer();
            }
        }

        private void mycancel(object sender, RoutedEventArgs e)
        {
            myApp.wStreamEdit = null;
            Close();
        }

        /// <summary>
        /// Linear search on the `name` member; returns the first match through `yf1`, which is left
        /// untouched when nothing matches or the list is empty.
        /// </summary>
        public bool isYtDownloadedFileExist(string name, ref ytDownloadedFile yf1)
        {
            if (gp.ytFiles == null || gp.ytFiles.Count == 0) return false;

            for (int i = 0; i < gp.ytFiles.Count; i++)
            {
                ytDownloadedFile yf = gp.ytFiles[i];
                if (yf.name == name)
                {
                    yf1 = yf;
                    return true;
                }
            }
            return false;
        }

        private List<YouTubeVideoQuality> urls = null;

        /// <summary>
        /// Opens the quality dialog on the same parameters and acts only if it closed with `com ==
        /// 1`. Each checked quality either becomes a new entry or refreshes the existing entry with
        /// the same name. The list is then rebound and download requests are sent.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            StreamEdit1 w = new StreamEdit1(gp);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
            if (w.com == 1)
            {
                List<YouTubeVideoQuality> youtubeUrl1 = new List<YouTubeVideoQuality>();
                if (w.urls != null && w.urls.Count > 0)
                {
                    for (int i = 0; i < w.urls.Count; i++)
                    {
                        if (w.urls[i]._myChecked)
                        {
                            YouTubeVideoQuality yut = w.urls[i];
                            ytDownloadedFile yf = null;
                            if (!isYtDownloadedFileExist(yut.name, ref yf))
                            {
                                yf = new ytDownloadedFile();
                                // URLs are stored HTML-encoded; `sendCommand` decodes them again
                                // for local transfers.
                                yf._downloadUrl = HttpUtility.HtmlEncode(yut.DownloadUrl);
                                yf._name = yut.name;
                                yf._extension = yut.Extention;
                                string folder = myApp.getFullName(mei.compteur, true, true);
                                // Example: folder "Films\Clip", `mei.name` "clip.avi", name
                                // "720p", extension "mp4" gives "Films\Clip\temp\clip_720p.mp4".
                                // An empty folder gives the relative "temp\clip_720p.mp4".
                                if (folder == "") folder = "temp\\"; else folder += "\\temp\\";
                                yf._filename = folder + System.IO.Path.GetFileNameWithoutExtension(mei.name) + "_" + yf._name + "." + yf._extension;
                                if (gp.ytFiles == null) gp.ytFiles = new List<ytDownloadedFile>();
                                gp.ytFiles.Add(yf);
                            }
                            else
                            {
                                if (yf != null)
                                {
                                    // Any entry not yet downloaded (status other than 2) is reset
                                    // to 0, so `sendCommand` picks it up again; finished files
                                    // keep status 2 and are not fetched again.
                                    if (yf._status != 2) yf._status = 0;
                                    yf._downloadUrl = HttpUtility.HtmlEncode(yut.DownloadUrl);
                                    yf._name = yut.name;
                                    yf._extension = yut.Extention;
                                    string folder = myApp.getFullName(mei.compteur, true, true);
                                    if (folder == "") folder = "temp\\"; else folder += "\\temp\\";
                                    yf._filename = folder + System.IO.Path.GetFileNameWithoutExtension(mei.name) + "_" + yf._name + "." + yf._extension;
                                }
                            }
                        }
                    }
                }
                // Setting the source to null first forces the list to re-read the same collection,
                // which reassigning the same instance would not do.
                youTubeList1.ItemsSource = null;
                youTubeList1.ItemsSource = gp.ytFiles;
                sendCommand();
            }
        }

        /// <summary>
        /// Chooses entries at status 0 (not downloaded) or 4 (error), plus 1 outside server mode.
        /// In server mode it marks them 1 and batches them into one server request. Otherwise it
        /// marks them 3 and queues one local transfer each. Parameters are saved and the list
        /// rebound whenever any entry changed.
        /// </summary>
        private void sendCommand()
        {
            if (gp.ytFiles != null && gp.ytFiles.Count > 0)
            {
                bool haveToUpdate = false;
                List<transferClass> tcl = new List<transferClass>();
                TVTSYoutubeDownload ydown = new TVTSYoutubeDownload();
                for (int i = 0; i < gp.ytFiles.Count; i++)
                {
                    bool canDownLoad = false;
                    ytDownloadedFile yf = gp.ytFiles[i];
                    if (yf._status == 0) canDownLoad = true;
                    if (yf._status == 4) canDownLoad = true;
                    if (myApp.TVT.modeServer != 1)
                    {
                        if (yf._status == 1) canDownLoad = true;
                    }
                    if (canDownLoad)
                    {
                        haveToUpdate = true;
                        if (myApp.TVT.modeServer == 1)
                        {
                            yf._status = 1;
                            // The `name`, `filename` and `url` lists are filled together, one item
                            // each per entry, so their indexes stay aligned.
                            ydown.name.Add(myApp.getFullName(mei.compteur, true, false));
                            ydown.filename.Add(yf._filename);
                            ydown.url.Add(yf._downloadUrl);
                        }
                        else
                        {
                            yf._status = 3;
                            transferClass tc = new transferClass();
                            tc._sourceFilename = yf._name;
                            // The local destination is the stored relative path placed under the
                            // app's videos folder.
                            tc._destFilename = myApp.TVT.VideosDir + "\\" + yf._filename;
                            tc._mode = 7;
                            tc._afaire = 23;
                            tc._status = 0;
                            tc._typeSource = 0;
                            tc._serverFileName = HttpUtility.HtmlDecode(yf._downloadUrl);
                            tc._mei = mei;
                            tcl.Add(tc);
                        }
                    }
                }
                if (haveToUpdate)
                {
                    myApp.saveTVTAwesomiumParams(gp, mei.compteur);
                    youTubeList1.ItemsSource = null;
                    youTubeList1.ItemsSource = gp.ytFiles;
                }
                if(myApp.TVT.modeServer == 1 && ydown.name.Count>0)
                {
                    BraraLinResponseByte t = new BraraLinResponseByte();
                    myApp.initBraraLinResponseByte(ref t);

                    // The batch is serialized, zipped into `res`, and sent with `v1 = 1` on call
                    // 112; errors are logged and shown, and the entries stay at status 1.
                    string s = myApp.TVT.SerializeObject(ydown);
                    t.res = myApp.TVT.zipString(s);
                    t.v1 = 1;
                    BraraLinResponseByte tr = myApp.generic(112, t);
                    if (tr.error != null)
                    {
                        myApp.TVT.AjouteDebug(tr.error);
                        myApp.TVTMessageBox(tr.error);
                    }
                }
                if (tcl.Count > 0)
                {
                    myApp.openTransferWindow(tcl);
                }
            }
        }

        /// <summary>
        /// Clears every entry. In server mode it sends the stored paths to call 112 with `v1 = 2`;
        /// otherwise it deletes each existing file under the videos folder. The save and rebind run
        /// even when the list was already empty.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (gp.ytFiles != null && gp.ytFiles.Count > 0)
            {
                TVTSYoutubeDownload ydown = new TVTSYoutubeDownload();
                for (int i = 0; i<gp.ytFiles.Count; i++)
                {
                    if(myApp.TVT.modeServer == 1)
                    {
                        ydown.name.Add(gp.ytFiles[i]._filename);
                    }
                    else
                    {
                        string orig = myApp.TVT.VideosDir + "\\" + gp.ytFiles[i]._filename;
                        if (orig != "" && myApp.TVT.isFileExist(orig))
                        {
                            File.Delete(orig);
                        }
                    }
                }
                if(myApp.TVT.modeServer == 1 && ydown.name.Count > 0)
                {
                    BraraLinResponseByte t = new BraraLinResponseByte();
                    myApp.initBraraLinResponseByte(ref t);

                    string s = myApp.TVT.SerializeObject(ydown);
                    t.res = myApp.TVT.zipString(s);
                    t.v1 = 2;
                    BraraLinResponseByte tr = myApp.generic(112, t);
                    if (tr.error != null)
                    {
                        myApp.TVT.AjouteDebug(tr.error);
                        myApp.TVTMessageBox(tr.error);
                    }                
                }
                // The list is emptied even if the server reported an error.
                gp.ytFiles = new List<ytDownloadedFile>();
            }
            myApp.saveTVTAwesomiumParams(gp, mei.compteur);
            youTubeList1.ItemsSource = null;
            youTubeList1.ItemsSource = gp.ytFiles;
        }

        /// <summary>
        /// Reloads `gp` from the app's stored copy, replacing the in-memory object; changes not yet
        /// saved are lost, and later actions in this window use the reloaded object.
        /// </summary>
        public void updateList()
        {
            gp = myApp.getTVTAwesomiumParams(mei.compteur);
            youTubeList1.ItemsSource = null;
            youTubeList1.ItemsSource = gp.ytFiles;
        }

        /// <summary>
        /// The selected row index is used directly on `gp.ytFiles`, which holds because the list is
        /// bound to that collection.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (youTubeList1.SelectedIndex == -1) return;
            int selected = youTubeList1.SelectedIndex;
            if (gp.ytFiles != null && gp.ytFiles.Count > selected)
            {
                ytDownloadedFile yf = gp.ytFiles[selected];
                if (myApp.TVT.modeServer == 1)
                {
                    // In server mode the user picks a local target, and a single transfer (`_mode`
                    // 0, `_afaire` 1, `_typeSource` 1) copies the server file there; a cancelled
                    // dialog returns null and stops here.
                    string filename1 = myApp.saveFileDialog(myApp.TVT.getMessage(812), System.IO.Path.GetFileName(yf._filename), null, null, null);
                    if (filename1 == null) return;
                    transferClass tc = new transferClass();
                    tc._sourceFilename = yf._filename;
                    tc._destFilename = filename1;
                    tc._mode = 0;
                    tc._afaire = 1;
                    tc._status = 0;
                    tc._typeSource = 1;
                    List<transferClass> tcl = new List<transferClass>();
                    tcl.Add(tc);
                    myApp.openTransferWindow(tcl);
                }
                else
                {
                    string filename = myApp.TVT.VideosDir + "\\" + yf._filename;
                    if (myApp.TVT.isFileExist(filename))
                    {
                        // Explorer's `/select,` switch opens the containing folder with the file
                        // highlighted; nothing happens if the file is missing.
                        string reveler = "/select, \"" + filename + "\"";
                        System.Diagnostics.Process.Start("explorer.exe", reveler);
                    }
                }
            }
        }

        /// <summary>
        /// Server mode only: after a yes to the confirmation, it sends call 112 with `v1 = 3` and,
        /// if no error comes back, re-sends the download requests.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (myApp.TVT.modeServer == 1)
            {
                MessageBoxResult mbr = myApp.TVTMessageBox(myApp.TVT.getMessage(1412), myApp.TVT.getMessage(17), 0);
                if(mbr == MessageBoxResult.Yes)
                {
                    BraraLinResponseByte t = new BraraLinResponseByte();
                    myApp.initBraraLinResponseByte(ref t);
                    t.v1 = 3;
                    BraraLinResponseByte tr = myApp.generic(112, t);
                    if (tr.error != null)
                    {
                        myApp.TVT.AjouteDebug(tr.error);
                        myApp.TVTMessageBox(tr.error);
                    }
                    else
                    {
                        // Blocks the UI thread for 5 seconds before re-sending, so the window does
                        // not respond during the wait. After it, `sendCommand` in server mode
                        // picks up only entries at status 0 or 4.
                        Thread.Sleep(5000);
                        sendCommand();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Turns an entry's integer status into display text: 1 sent, 2 downloaded, 3 in progress, 4
    /// error, and 0 or any other number "not downloaded". A value that is not a boxed int makes the
    /// cast throw; the error is logged and an empty string is returned.
    /// </summary>
    public class statusYTConverter : IValueConverter
    {
        private App myApp = Application.Current as App;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int i = (int)value;
                switch (i)
                {
                    case 1: return "download command sent";
                    case 2: return "downloaded";
                    case 3: return "download in progress";
                    case 4: return "download error";
                    default: return "not downloaded";
                }
            }
            catch (Exception ex)
            {
                if(ex.Message != null) myApp.TVT.AjouteDebug("statusYTConverter Error: " + ex.Message);
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; the bound status text is never turned back into a number.
            throw new NotSupportedException();
        }
    }
}
