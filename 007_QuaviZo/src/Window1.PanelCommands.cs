/*
 * Ribbon command handlers for the main window, each forwarding a button press to the shared
 * application object myApp. Most handlers check that one of myApp's child window references
 * (weveryWhereWindow, wBDDWindow, wDashboardWindow, wscheduleGroupParameters, wWayFindingWindow,
 * wCinemaWindow, wQuestionWindow) is non-null and then call a single method on it, so a command
 * whose window is not open does nothing and shows no message. RibbonCommand_Windows_Parameters3
 * and RibbonCommand_Windows_Parameters4 both check the current user's rights and a bit in TVT's
 * bufVX buffer before ending in myApp.MAJVersion. Parameters3 takes a .zip chosen in a file
 * dialog; Parameters4 downloads a version file, compares versions, then downloads a package.
 * Shared state lives on myApp: the logged-in user, the SEMode flags (canFloat, evwSendMode,
 * EveryWhereConnect, Connect) and the window references. RibbonCommand_CanExecute sets the enabled
 * state of the commands routed to it.
 */
using QuaviZo.sources;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Resources;
using System.Security.Authentication;
using System.Xml.Serialization;
using System.Management; //for installed SQL
using Microsoft.Win32;
using DevExpress.Xpf.Charts;
using ColorPicker;
using System.Linq.Expressions;
using DevExpress.Xpf.Ribbon;


namespace QuaviZo
{
    public partial class Window1 : DXRibbonWindow
    {
        /// <summary>
        /// Hands a .zip picked by the user to myApp.MAJVersion, after a rights gate, a buffer-flag
        /// gate and a Yes/No confirmation, in that order; failing any of them ends the handler
        /// early.
        /// </summary>
        private void RibbonCommand_Windows_Parameters3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The rights check applies only when a user is logged in and bit 0 of its flag is
            // clear. Example: flag = 1 skips the lookup, while flag = 2 with rights[13] = 1 blocks
            // the command. With myTVTUser null, nothing is checked and the handler continues.
            if (myApp.myTVTUser != null)
            {
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[13] != 0)
                    {
                        // A blocked user gets message 490 and the return keeps the later gates and
                        // the dialog from running at all.
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;
                    }
                }
            }

            try
            {
                // Second gate: when the bit with value 2 is set in bufVX[3], two messages are
                // shown, the second followed by myApp.QuaviZoVersionNumber, and the handler stops.
                // Example: bufVX[3] = 6 gives 6 & 2 = 2 and blocks; bufVX[3] = 5 gives 0 and
                // continues. The empty catch means an exception while reading the buffer is
                // ignored and the handler carries on as if the bit were clear.
                if ((myApp.TVT.tvt.tvto.bufVX[3] & 2) == 2)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(873));
                    myApp.TVTMessageBox(myApp.TVT.getMessage(869) + ": " + myApp.QuaviZoVersionNumber);
                    return;
                }
            }
            catch
            {
            }
            try
            {
                // Only a Yes answer opens the file dialog; any other result ends the handler
                // without further messages.
                MessageBoxResult res = myApp.TVTMessageBox(myApp.TVT.getMessage(424), "BraraLin", MessageBoxButton.YesNo);

                if (res == MessageBoxResult.Yes)
                {
                    // The dialog starts in TVT's local directory, suggests the .zip extension, and
                    // takes its title and filter text from messages 421 and 422. The filter text
                    // must follow the description|pattern layout that
                    // Microsoft.Win32.OpenFileDialog expects, or setting Filter throws, which the
                    // catch below would then report.
                    OpenFileDialog openFileDialog1 = new OpenFileDialog();
                    openFileDialog1.Title = myApp.TVT.getMessage(421);
                    openFileDialog1.DefaultExt = ".zip";
                    openFileDialog1.Filter = myApp.TVT.getMessage(422);
                    openFileDialog1.InitialDirectory = myApp.TVT.BraraLinLocalDirectory;
                    // ShowDialog returns a nullable bool; a cancel yields false and skips
                    // everything, and the cast runs inside the try, so any exception here ends in
                    // the catch.
                    if ((bool)openFileDialog1.ShowDialog())
                    {
                        // The chosen path is checked again with TVT.isFileExist before it goes to
                        // MAJVersion; a file that vanished since selection is dropped silently.
                        if (myApp.TVT.isFileExist(openFileDialog1.FileName))
                        {
                            //on lance la MAJ
                            myApp.MAJVersion(openFileDialog1.FileName);
                        }
                    }
                }

            }
            catch (Exception er)
            {
                // Any exception from the dialog or from MAJVersion is shown as its message text
                // plus a fixed " 29" suffix and is not rethrown, so the ribbon stays usable.
                myApp.TVTMessageBox(er.Message.ToString() + " 29");
            }


        }

        /// <summary>
        /// Same rights and buffer gates as Parameters3, but on rights[14]. It then downloads the
        /// file named by message 432, compares the version read from it with the installed one, and
        /// on confirmation downloads the package named by message 433 and passes it to MAJVersion.
        /// </summary>
        private void RibbonCommand_Windows_Parameters4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.myTVTUser != null)
            {
                if ((myApp.myTVTUser.flag & 1) == 0)
                {
                    if (myApp.myTVTUser.R.rights[14] != 0)
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(490));
                        return;
                    }
                }
            }
            // The try/catch covers only this flag test; the download and version steps below run
            // outside any try, so their exceptions leave the handler.
            try
            {
                if ((myApp.TVT.tvt.tvto.bufVX[3] & 2) == 2)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(873));
                    myApp.TVTMessageBox(myApp.TVT.getMessage(869) + ": " + myApp.QuaviZoVersionNumber);
                    return;
                }
            }
            catch
            {
            }

            // DownloadWindow receives a list of URLs; here it holds a single entry, the text of
            // message 432, with the target folder prive\temp under TVT's local directory.
            List<string> lstURL = new List<string>();
            string URLin = myApp.TVT.getMessage(432);
            lstURL.Add(URLin);

            DownloadWindow downloadWindows = new DownloadWindow(lstURL, myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp", null);
            // Owning the dialog by the main window keeps it in front of it; ShowDialog blocks
            // until it closes, and res is read afterwards. False ends the handler with no message.
            downloadWindows.Owner = System.Windows.Application.Current.MainWindow;
            downloadWindows.ShowDialog();
            if (downloadWindows.res)
            {
                // on vérifie la version sur le serveur
                int V1 = myApp.getBraraLinVersion();
                // The local file name is the URL text after its last '/'. For "a/b/c.dat" this
                // gives prive\temp\c.dat. If the text has no '/', LastIndexOf returns -1, the +1
                // makes it 0, and the whole string is used.
                string myFilename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp\\" + URLin.Substring(URLin.LastIndexOf('/') + 1);
                // V1 comes from myApp.getBraraLinVersion and V2 from the file just downloaded,
                // both as packed integers decoded on the next two lines.
                int V2 = myApp.getBraraLinVersionOnServer(myFilename);


                // Each version splits into three dotted fields: V / 4096, (V % 4096) / 256 and V %
                // 256, using integer division. Example: V = 8706 gives 8706 / 4096 = 2, then 514 /
                // 256 = 2, then 8706 % 256 = 2, so "2.2.2". V = 4353 gives "1.1.1". The middle
                // field can only be 0 to 15.
                string sV1 = ((int)(V1 / (256 * 16))).ToString() + "." + ((int)((V1 % (256 * 16)) / 256)).ToString() + "." + ((int)(V1 % 256)).ToString();
                string sV2 = ((int)(V2 / (256 * 16))).ToString() + "." + ((int)((V2 % (256 * 16)) / 256)).ToString() + "." + ((int)(V2 % 256)).ToString();

                // One of messages 429, 430 or 431 is chosen by plain integer comparison of V1 and
                // V2: installed older, newer or equal. For non-negative values this packing makes
                // that comparison match a left-to-right comparison of the dotted fields. Each box
                // asks Yes/No with title message 17 and gets sV1 and sV2 as format arguments, so
                // the user may go on even when the installed version is equal or newer.
                MessageBoxResult res = MessageBoxResult.No;
                if (V1 < V2)
                {
                    res = myApp.TVTMessageBox(string.Format(myApp.TVT.getMessage(429), sV1, sV2), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                }
                else
                {
                    if (V1 > V2)
                    {
                        res = myApp.TVTMessageBox(string.Format(myApp.TVT.getMessage(430), sV1, sV2), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                    }
                    else
                    {
                        res = myApp.TVTMessageBox(string.Format(myApp.TVT.getMessage(431), sV1, sV2), myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
                    }
                }

                // Only Yes starts the second download. The package URL from message 433 differs
                // from the version-file URL, and its local path uses the same after-last-slash
                // rule, so the path given to MAJVersion matches the name taken from that URL.
                if (res == MessageBoxResult.Yes)
                {
                    lstURL = new List<string>();
                    string URLOut = myApp.TVT.getMessage(433);
                    string myLocalFilename = myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp\\" + URLOut.Substring(URLOut.LastIndexOf('/') + 1);
                    lstURL.Add(URLOut);
                    // A new DownloadWindow is created because the first has already been shown and
                    // closed, and a WPF Window cannot be shown again after closing.
                    downloadWindows = new DownloadWindow(lstURL, myApp.TVT.BraraLinLocalDirectory + "\\prive\\temp", null);
                    downloadWindows.Owner = System.Windows.Application.Current.MainWindow;
                    downloadWindows.ShowDialog();
                    // If this second download returns false, MAJVersion is not called and no
                    // message is shown here.
                    if (downloadWindows.res)
                    {
                        // on lance la MAJ
                        myApp.MAJVersion(myLocalFilename);
                    }
                }
            }
        }



        private void RibbonCommand_Windows_canFloat(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Flips SEMode.canFloat; the if/else is the same as negating it, so each press
            // alternates between true and false.
            if (myApp.SEMode.canFloat)
                myApp.SEMode.canFloat = false;
            else
                myApp.SEMode.canFloat = true;
        }

        /// <summary>
        /// This handler and the plain ones after it only delegate to myApp opener methods and make
        /// no checks of their own here.
        /// </summary>
        private void RibbonCommand_Windows_Loop(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openLoopWindow();
        }

        private void RibbonCommand_Windows_logFilesEditor(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openLogFileEditorWindow();
        }

        private void RibbonCommand_Windows_timeBlock(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.opentimeBlockWindow();
        }

        private void RibbonCommand_Windows_userActive(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openuserActiveWindow();
        }

 

        private void RibbonCommand_Windows_scheduler(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openschedulerWindow(0, false);
        }

 
        private void RibbonCommand_Windows_groups(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openScheduleGroupWindow(true, false);
        }




        private void RibbonCommand_Windows_parameters(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openParameters();
        }

 

        /// <summary>
        /// Opens the full info view first and then the ID parameters view, with the same arguments
        /// as RibbonCommand_ID_Parameters, so both ribbon entries behave the same.
        /// </summary>
        private void RibbonCommand_Windows_FullInfo(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openFullInfos(true);
            myApp.openIDParameters(1, 0, -1, 12);
        }

        private void RibbonCommand_Windows_search(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openSearchWindow();
        }

        private void RibbonCommand_Windows_ListesEdit(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openIDListesWindow();
        }

        private void RibbonCommand_Windows_CategoryEdit(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openIDCategoryWindow();
        }

        private void RibbonCommand_Windows_RensManagement(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openIDRensManagementWindow();
        }

        private void RibbonCommand_Windows_EncodingTask(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openeveryJobEncodeWindow(true);
        }


    

        /// <summary>
        /// Identical to RibbonCommand_Windows_FullInfo; keep the two in step when changing either.
        /// </summary>
        private void RibbonCommand_ID_Parameters(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openFullInfos(true);
            myApp.openIDParameters(1, 0, -1, 12);
        }

 

        private void RibbonCommand_everyWhereWindow(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            myApp.openeveryWhereWindow(true);
        }

        private void RibbonCommand_everyWhereConnect(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The everyWhere commands act on myApp.weveryWhereWindow and do nothing while that
            // reference is null; Connect is called here with false.
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.Connect(false);
            }
        }


        private void RibbonCommand_EVW1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The send mode changes only while the everyWhere window exists; with it closed,
            // evwSendMode keeps its old value. EVW1 sets 0 and EVW2 sets 1.
            if (myApp.weveryWhereWindow != null)
            {
                myApp.SEMode.evwSendMode = 0;
            }
        }

        private void RibbonCommand_EVW2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.SEMode.evwSendMode = 1;
            }
        }

        private void RibbonCommand_EVW3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
             // Unlike its neighbours this handler has no null check, because it opens a window
             // itself, passing true twice.
             myApp.openEveryWherePlannedWindows(true, true);
        }

        private void RibbonCommand_EVW3a(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.envoieCommandWebService();
            }
        }

        private void RibbonCommand_EVW3b(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.envoieCommandLogService();
            }
        }

        private void RibbonCommand_EVW4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.showAllAndroids();
            }
        }

        private void RibbonCommand_EVW44(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.printg();
            }
        }

        private void RibbonCommand_EVW5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                // EVW5 and EVW6 both call AffichePlayers and differ only in the argument, 0 here
                // and 1 there.
                myApp.weveryWhereWindow.AffichePlayers(0);
            }
        }

        private void RibbonCommand_EVW55(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                // Export and import are separate commands on the same window, and each needs that
                // window open.
                myApp.weveryWhereWindow.ExporteDatabase();
            }
        }

        private void RibbonCommand_EVW56(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.ImporteDatabase();
            }
        }

        private void RibbonCommand_EVW57(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.updateDefinitionsBDD();
            }
        }

        private void RibbonCommand_EVW58(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.downloadAPK();
            }
        }

        private void RibbonCommand_EVW6(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.AffichePlayers(1);
            }
        }

        private void RibbonCommand_WindowScheduleGroup1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null)
            {
                 // The schedule group commands forward to wscheduleGroupParameters only while it
                 // is open; save passes true to clickSave1, and the others call save-as, view,
                 // undo and redo.
                 myApp.wscheduleGroupParameters.clickSave1(true);
            }
        }

        private void RibbonCommand_WindowScheduleGroup2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null)
            {
                myApp.wscheduleGroupParameters.clickSaveAs();
            }
        }

        private void RibbonCommand_WindowScheduleGroup3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null)
            {
                myApp.wscheduleGroupParameters.clickView();
            }
        }

        private void RibbonCommand_WindowScheduleGroup4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null)
            {
                myApp.wscheduleGroupParameters.clickUndo();
            }
        }

        private void RibbonCommand_WindowScheduleGroup5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wscheduleGroupParameters != null)
            {
                myApp.wscheduleGroupParameters.clickRedo();
            }
        }



        private void RibbonCommand_WindowBDD1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                // BDD1 and BDD3 both call nouvelleBase on wBDDWindow, with true and false
                // respectively; the other BDD commands call one method each.
                myApp.wBDDWindow.nouvelleBase(true);
            }
        }

        private void RibbonCommand_WindowBDD2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.saveXML();
            }
        }

        private void RibbonCommand_WindowBDD3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.nouvelleBase(false);
            }
        }

        private void RibbonCommand_WindowBDD4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.deleteBase();
            }
        }

        private void RibbonCommand_WindowBDD5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.Parametres();
            }
        }

        private void RibbonCommand_WindowBDD6(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
            }
        }

        private void RibbonCommand_WindowBDD7(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
            }
        }

        private void RibbonCommand_WindowBDD8(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.myUndo();
            }
        }

        private void RibbonCommand_WindowBDD9(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.myRedo();
            }
        }

        private void RibbonCommand_WindowBDD10(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                // BDD10 and BDD11 differ only in the view mode passed to modeVue, 0 or 1.
                myApp.wBDDWindow.modeVue(0);
            }
        }

        private void RibbonCommand_WindowBDD11(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wBDDWindow != null)
            {
                myApp.wBDDWindow.modeVue(1);
            }
        }

        private void RibbonCommand_WindowDashboard1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
                // Dashboard1 and Dashboard3 both call DNew, with true and false, following the
                // same pairing as BDD1 and BDD3.
                myApp.wDashboardWindow.DNew(true);
            }
        }

        private void RibbonCommand_WindowDashboard2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
                myApp.wDashboardWindow.DSave();
            }
        }

        private void RibbonCommand_WindowDashboard3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
                myApp.wDashboardWindow.DNew(false);
            }
        }

        private void RibbonCommand_WindowDashboard4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
                myApp.wDashboardWindow.DDelete();
            }
        }

        private void RibbonCommand_WindowDashboard5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
               myApp.wDashboardWindow.DParametres();
            }
        }

        private void RibbonCommand_WindowDashboard6(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
            }
        }

        private void RibbonCommand_WindowDashboard7(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
            }
        }

        private void RibbonCommand_WindowDashboard8(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
                // The head dashboard opens only when a dashboard object is loaded and its compteur
                // is nonzero; otherwise the press has no effect and shows no message. The && stops
                // on a null myD, so compteur is never read from null.
                if (myApp.wDashboardWindow.myD != null && myApp.wDashboardWindow.myD.compteur != 0)
                {
                    myApp.openHeadDashboard(myApp.wDashboardWindow.myD.compteur);
                }
            }
        }


        private void RibbonCommand_WindowDashboard9(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wDashboardWindow != null)
            {
            }
        }


        private void RibbonCommand_WindowWayFinding2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wWayFindingWindow != null)
            {
                // WayFinding2 saves through saveXML and WayFinding3 through saveAsXML, both only
                // while wWayFindingWindow is open.
                myApp.wWayFindingWindow.saveXML();
            }
        }

        private void RibbonCommand_WindowWayFinding3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wWayFindingWindow != null)
            {
                myApp.wWayFindingWindow.saveAsXML();
            }
        }

       


   

        private void RibbonCommand_WindowWayFinding5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wWayFindingWindow != null)
            {
                myApp.wWayFindingWindow.Parametres();
            }
        }



        private void RibbonCommand_WindowCinema2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wCinemaWindow != null)
            {
                myApp.wCinemaWindow.saveXML();
            }
        }

        private void RibbonCommand_WindowCinema3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wCinemaWindow != null)
            {
                // The cinema save-as passes 0 to saveAsXML; parameters are opened through
                // Parametres on the same window.
                myApp.wCinemaWindow.saveAsXML(0);
            }
        }

        private void RibbonCommand_WindowCinema4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wCinemaWindow != null)
            {
                myApp.wCinemaWindow.Parametres();
            }
        }


        private void RibbonCommand_WindowQuestion2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveXML();
            }
        }

        private void RibbonCommand_WindowQuestion3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                // Question3 passes 0 to saveAsXML, and the M2 to M6 variants below pass 1 to 5;
                // the integer is the only difference between these handlers.
                myApp.wQuestionWindow.saveAsXML(0);
            }
        }

        // evaluation
        private void RibbonCommand_WindowQuestion3M2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveAsXML(1);
            }
        }
        private void RibbonCommand_WindowQuestion3M3(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveAsXML(2);
            }
        }

        private void RibbonCommand_WindowQuestion3M4(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveAsXML(3);
            }
        }

        private void RibbonCommand_WindowQuestion3M5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveAsXML(4);
            }
        }

        private void RibbonCommand_WindowQuestion3M6(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.saveAsXML(5);
            }
        }

        private void RibbonCommand_WindowQuestion4a(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                // Printing passes 0 to print, and mailing calls sendmail with false and 0; both
                // need the question window open.
                myApp.wQuestionWindow.print(0);
            }
        }
        
        private void RibbonCommand_WindowQuestion4b(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.sendmail(false, 0);
            }
        }

        private void RibbonCommand_WindowQuestion5(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.Parametres();
            }
        }

        private void RibbonCommand_WindowQuestion6(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                // Question6 and Question7 differ only in the value passed to viewMode, 0 or 1.
                myApp.wQuestionWindow.viewMode(0);
            }
        }

        private void RibbonCommand_WindowQuestion7(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wQuestionWindow != null)
            {
                myApp.wQuestionWindow.viewMode(1);
            }
        }

        private void RibbonCommand_WindowWayFinding8(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wWayFindingWindow != null)
            {
            }
        }

        private void RibbonCommand_WindowWayFinding9(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.wWayFindingWindow != null)
            {
            }
        }

        private void RibbonCommand_everyWhereParams(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                // Parameters, list update, view, find, save and restore each call a single method
                // on the everyWhere window and need no connection check.
                myApp.weveryWhereWindow.OpenParams();
            }
        }

 

        private void RibbonCommand_everyWhereParamsu(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.UpdateListe();
            }
        }

        private void RibbonCommand_everyWhereView(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
           if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.View();
            }
        }
  
        private void RibbonCommand_everyWhereFind(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
           if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.Find();
            }
        }

        private void RibbonCommand_everyWhereSave(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.Save();
            }
        }

        private void RibbonCommand_everyWhereDeletePCPlayer(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                // Deleting a PC player also requires SEMode.EveryWhereConnect; when it is false,
                // message 1247 is shown and nothing is deleted.
                if (myApp.SEMode.EveryWhereConnect)
                {
                    myApp.weveryWhereWindow.DeletePCPlayer();
                }
                else
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(1247)); // Connectez vous au web service !
                }
                
            }
        }

        private void RibbonCommand_everyWhereGererEveryWhere(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                if (myApp.SEMode.EveryWhereConnect)
                {
                    // A new properties dialog is built on each press, owned by the main window and
                    // shown modally; nothing is read back from it afterwards.
                    EcranEveryWhereProperties eop = new EcranEveryWhereProperties();
                    eop.Owner = System.Windows.Application.Current.MainWindow;
                    eop.ShowDialog();
                }
                else
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(1247)); // Connectez vous au web service !
                }
            }
        }

        private void RibbonCommand_everyWhereRestore(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (myApp.weveryWhereWindow != null)
            {
                myApp.weveryWhereWindow.Restore();
            }
        }

        //contrôleur génériques pour Ribbin
        private void RibbonCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the enabled state of the ribbon commands routed here; whatever SEMode.Connect
        /// holds, the value left in e.CanExecute is true on every call, so those commands stay
        /// enabled.
        /// </summary>
        private void RibbonCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (myApp.SEMode.Connect)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            e.CanExecute = false;

            // tout affiché pour le moment
            e.CanExecute = true;
        }
    }
}
