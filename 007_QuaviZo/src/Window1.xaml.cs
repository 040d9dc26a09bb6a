/*
 * Handles the main window's commands: closing, connecting or disconnecting the database,
 * reconnecting as another user, synchronizing, changing server and opening the options or
 * database-properties dialogs. Whether the session is connected is read from myApp.SEMode.Connect,
 * and most commands branch on it. The sce field lets only one connect run at a time. DirSearch
 * recursively builds a text listing, one line per file with its last-write time and a path rebased
 * under a fixed root.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.IO;
using System.ServiceProcess;
using System.Drawing;
using System.ComponentModel;
using System.Management.Automation;
using DevExpress.XtraSpellChecker;
using DevExpress.Office.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpellChecker.Native;
using DevExpress.XtraSpellChecker.Parser;
using WebSocket4Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Text;

using System.Windows.Markup;
using System.Runtime.InteropServices;

using System.Xml.Serialization;
using DevExpress.Xpf.Docking;

using DevExpress.Xpf.Core;
using DevExpress.XtraSpellChecker.Forms;
using Size = System.Windows.Size;
using System.Windows.Ink;
using System.Security.Policy;
using QuaviZo.sources;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;

using System.Timers;
using DevExpress.Xpf.Ribbon;
using System.Xml.Serialization;
using System.Diagnostics.Tracing;
using System.Net.Sockets;

using System.Web;
using DevExpress.Xpf.Charts;
using System.Reflection.Emit;
using System.Security.Cryptography;
using DevExpress.XtraSpellChecker.API.Native;
using System.DirectoryServices;
using DevExpress.CodeParser;
using Chilkat;
namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour Window1.xaml
    /// </summary>

    public partial class Window1
    {
        public App myApp;

        private static bool loaded;


        /// <summary>
        /// Strings are marshalled to the native function as UTF-16, and the caller cleans the stack
        /// (Cdecl).
        /// </summary>
        [DllImport("BraraLinDLL1.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern IntPtr chercheHandle(string source);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Files placed directly in sDir are never listed; only files inside its accepted
        /// subdirectories are. Racine must be a prefix of every path found, with no trailing
        /// backslash, because exactly Racine.Length + 1 characters are cut from each file path.
        /// </summary>
        private void DirSearch(string Racine, string sDir, ref System.Text.StringBuilder sb)
        {
            try
            {
                foreach (string d in Directory.GetDirectories(sDir))
                {
                    int flg = 1;
                    // This is the folder's own name. The checks are case-insensitive prefix tests,
                    // so "Temporary" or "TRANSFER" are excluded as well.
                    string s1 = d.Substring(d.LastIndexOf('\\') + 1);
                    if (s1.StartsWith("pattern", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (s1.StartsWith("prive", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (s1.StartsWith("trans", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (s1.StartsWith("logfiles", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (s1.StartsWith("pullmode", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (s1.StartsWith("temp", StringComparison.InvariantCultureIgnoreCase)) flg = 0;
                    if (flg == 1)
                    {
                        foreach (string f in Directory.GetFiles(d))
                        {
                            int flg2 = 1;
                            string s2 = f.Substring(f.LastIndexOf('\\') + 1);
                            if (s2.StartsWith("thumbs.db", StringComparison.InvariantCultureIgnoreCase)) flg2 = 0;

                            if (flg2 == 1)
                            {
                                FileInfo fileInfo = new FileInfo(f);


                                // With Racine "D:\data" and file "D:\data\a\b.jpg", the path part
                                // is "c:\braralin\a\b.jpg". The date uses the current culture
                                // format, so it may itself contain commas.
                                sb.AppendLine(fileInfo.LastWriteTime.ToString() + ",c:\\braralin\\" + f.Substring(Racine.Length + 1));
                            }
                        }

                        // Recursion happens only for accepted folders, so the whole subtree under
                        // an excluded folder is skipped.
                        DirSearch(Racine, d, ref sb);
                    }
                }
            }
            catch (Exception ex)
            {
                // Each recursion level has its own try, so an unreadable folder ends only the walk
                // at that level. The caller's loop goes on with the next sibling, and lines
                // already appended stay in sb.
                myApp.TELREVEX.AjouteDebug(ex.Message);
            }
        }

        /// <summary>
        /// Read-only dependency property: outside code can read it, but only code in the same
        /// assembly can set it, through the property key.
        /// </summary>
        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            internal set { SetValue(UserNamePropertyKey, value); }
        }


        private ICollectionView themesCollection;



        public void closecapture(bool fl)
        {

            // Runs only while a capture window exists. Clearing the reference makes any later call
            // a no-op.
            if (ScreenCaptureDoItW != null)
            {
                ScreenCaptureDoItW.closeCapture();
                ScreenCaptureDoItW.Close();
                ScreenCaptureDoItW = null;
                if (fl)
                {
                    WMPLib.WindowsMediaPlayer myPlayer = new WMPLib.WindowsMediaPlayer();

                    // The first entry of bufSX is cast to string and handed to the player as what
                    // to open.
                    myPlayer.openPlayer((string)myApp.TELREVEX.userOptions.bufSX[0]);
                }
            }
        }

        public void OnCloseApplication()
        {
            // Background work and the message timer are stopped before the window closes. The
            // capture is closed with false, so nothing is played.
            myBackgroundWorkerClose();
            messageTimerBackgroundClose();
            closecapture(false);

            Close();
        }

        private void OnCloseApplication(object sender, ExecutedRoutedEventArgs e)
        {
            OnCloseApplication();
        }


        private void ConnectDisconnect_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            myApp.TELREVEX.AjouteDebug("A20");
            // When not connected the command connects (mode 0). When connected it calls
            // regardeModif(1, false) and then disconnects.
            if (!myApp.SEMode.Connect)
            {
                // sce guards against a second connect starting while one is in progress; it is
                // reset however databaseConnect ends.
                if (sce == 0)
                {
                    sce = 1;
                    try { databaseConnect(0); }
                    finally { sce = 0; }
                }
            }
            else
            {
                regardeModif(1, false);
                databaseDisConnect(true);
            }
        }


        /// <summary>
        /// Used for "connect as" after a user is chosen in the properties dialogs. Any open session
        /// is torn down first; the reconnect passes 1 instead of the 0 used by the plain connect
        /// command.
        /// </summary>
        public void ConnectAsExecuted()
        {
            if (myApp.SEMode.Connect)
            {
                regardeModif(1, false);
                databaseDisConnect(true);
            }
            // If another connect is already running, nothing reconnects here, even though the
            // disconnect above has already happened.
            if (sce == 0)
            {
                sce = 1;
                try { databaseConnect(1); }
                finally { sce = 0; }
            }
        }

        private void ConnectAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ConnectAsExecuted();
        }


        private void DatabaseSynchro_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Synchronizing is only attempted while connected; otherwise the command does nothing.
            if (myApp.SEMode.Connect)
            {
                myApp.Synchronize();
            }
        }


        private void ServerListCommand1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The window closes only when changerServeur reports true.
            if (myApp.changerServeur(""))
            {
                Close();
            }
        }

        private void DatabaseBNP_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!myApp.SEMode.Connect)
            {

            }
            else
            {
                // Opens the bnp window, passing true, only while connected.
                myApp.openbnpWindow(true);
            }
        }


        private void DatabaseProperties_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Offline, only the general options screen is shown. Online, admins get the full
            // database properties and other users the admin-level screen, if they have the rights.
            if (!myApp.SEMode.Connect)
            {
                EcranOptions eo = new EcranOptions();
                eo.Owner = System.Windows.Application.Current.MainWindow;
                eo.ShowDialog();
            }
            else
            {

                if (myApp.checkAdmin())
                {
                    // The Shandra setting is read before the dialog so that a change made inside
                    // it can be seen afterwards. It then triggers defaultPositions.
                    bool demande = myApp.SEMode.Shandra;

                    EcranDatabaseProperties eo = new EcranDatabaseProperties();
                    eo.Owner = System.Windows.Application.Current.MainWindow;
                    eo.ShowDialog();
                   
                    if (demande != myApp.SEMode.Shandra)
                    {
                        defaultPositions();
                    }
                    
                    if (eo.logAs != null)
                    {
                        // Choosing a user to log in as drops master-admin status. For typeDB 2 the
                        // password is taken from the user's info field instead of Password.
                        myApp.masterAdmin = false;
                        myApp.loagAsUser = eo.logAs.Name;
                        if (myApp.TELREVEX.typeDB == 2)
                        {
                            myApp.loagAsPassword = eo.logAs.info;
                        }
                        else
                        { 
                            myApp.loagAsPassword = eo.logAs.Password;
                        }
                        ConnectAsExecuted();
                    }
                }
                else
                {
                // Access is granted when a user is loaded and either bit 1 of its flag is set or
                // rights[41] is non-zero. For example, flag 3 passes; flag 2 with rights[41] equal
                // to 0 shows message 490 and returns.
                if (!((myApp.myTELREVEXUser != null) && ((myApp.myTELREVEXUser.flag & 1) == 1) || ((myApp.myTELREVEXUser != null) && (myApp.myTELREVEXUser.R.rights[41] != 0))))
                {
                    myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(490));
                    return;
                }
                EcranDatabasePropertiesAdminLevel eo = new EcranDatabasePropertiesAdminLevel();
                eo.Owner = System.Windows.Application.Current.MainWindow;
                    eo.ShowDialog();
                    if (eo.logAs != null)
                    {
                        myApp.loagAsUser = eo.logAs.Name;
                        // Same password choice as the admin branch, but masterAdmin is left
                        // unchanged here.
                        myApp.loagAsPassword = (myApp.TELREVEX.typeDB == 2) ? eo.logAs.info : eo.logAs.Password;
                        ConnectAsExecuted();
                    }
                }

            }
        }
    }
}
