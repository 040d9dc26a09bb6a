/*
 * Handles window messages sent to the main window by companion processes and turns each into UI
 * updates or a file-based request and reply. WndProc splits messages into a private range of five
 * codes starting at WM_USER + 117, where wParam picks a command and lParam carries its value, and
 * a block of fixed numbers where wParam is passed on as an int handle, device number or command.
 * Most request handlers follow one handshake through the temp folder. They read and delete a
 * requester text file, show a dialog owned by the caller's window, and write the choice back into
 * that file. They then write a fixed completion text to a separate result file, even when a step
 * failed. Some commands post a follow-up message to this window, or reply to the caller with
 * PostMessage.
 */
namespace QuaviZo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using QuaviZo.everyWhereService;
    using QuaviZo.sources;

    public partial class Window1 : DevExpress.Xpf.Ribbon.DXRibbonWindow, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        /// <summary>
        /// Empty event handler: collapsing the navigation pane triggers nothing here.
        /// </summary>
        private void myNavigationPane_Collapse(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Every branch falls through to the single return of zero, and handled is never assigned,
        /// so the flag keeps whatever value the caller passed in.
        /// </summary>
        private System.IntPtr WndProc(System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // WM_USER is the Windows base value for application-defined messages, so codes from
            // here upward do not clash with system messages.
            const int WM_USER = 0x0400;
            // Base of the private range: 0x0400 + 117 = 1141, so the cases below answer 1141 to
            // 1145, and senders must post exactly these values.
            const int M_MLPLAYER = WM_USER + 117;
            // Both locals are reused across cases and hold either wParam or lParam depending on
            // the branch.
            int command;
            int TVTcommand;

            switch (msg)
            {
                // In this range wParam selects the action and lParam carries its argument, such as
                // a window handle or a number.
                case M_MLPLAYER:
                    command = (int)wParam;
                    switch (command)
                    {
                        case 20:
                            myApp.TVT.AjouteDebug("reçu hwndMedialooks=" + ((int)lParam).ToString());
                            // The handle arrives in lParam and is kept as an int; command 22
                            // resets it to 0.
                            hwndMedialooks = (int)lParam;
                            break;
                        case 21:
                            myApp.TVT.AjouteDebug("reçu OK quit de Medialooks");
                            break;
                        case 22:
                            myApp.TVT.AjouteDebug("reçu quit de Medialooks");
                            // The stored handle is cleared before the close routine runs, so that
                            // routine already sees 0.
                            hwndMedialooks = 0;
                            closeMedialooks();
                            break;
                        case 23:
                            // Command 23 reads nothing from lParam; the receiving routine is
                            // called with no argument.
                            myApp.TVT.AjouteDebug("reçu message from Medialooks=");
                            receiveMessageFromMedialooks();
                            break;
                        case 24:
                            myApp.TVT.AjouteDebug("reçu set ps de Medialooks=" + ((int)lParam).ToString());

                            // Without an open properties window the value in lParam is dropped.
                            if (myApp.wPropertiesSEILVideo != null)
                            {
                                myApp.wPropertiesSEILVideo.receivePsFromMedialooks((int)lParam);
                            }

                            break;
                        default:
                            break;
                    }
                    break;

                // Second range: wParam is the command and lParam its value. Most commands update
                // both the properties window and the ID parameters window, each only when it
                // exists and, in most cases, has a running process.
                case M_MLPLAYER + 1:
                    TVTcommand = (int)wParam;
                    // Commands with no case here, such as 7 or 11, pass through the switch with no
                    // effect.
                    switch (TVTcommand)
                    {
                        case 0:
                            // Command 0 stores the video window handle in the properties window
                            // only when its process exists, but in the ID parameters window
                            // whenever that window exists.
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null)) myApp.wPropertiesSEILVideo.hwndVideoLAN = (int)lParam;
                            if (myApp.wIDParameters != null) myApp.wIDParameters.hwndVideoLAN = (int)lParam;
                            break;

                        case 1://close VLAN
                            // Closing resets the stored handle to 0 in each window that exists and
                            // has a process.
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null))
                            {
                                myApp.wPropertiesSEILVideo.hwndVideoLAN = 0;
                            }
                            if ((myApp.wIDParameters != null) && (myApp.wIDParameters.myProcess != null))
                            {
                                myApp.wIDParameters.hwndVideoLAN = 0;
                            }
                            break;

                        // Command 2 is accepted and ignored.
                        case 2:
                            break;

                        case 3://HWND durée
                            // Each window's setDuration is queued on this window's dispatcher at
                            // background priority, so it runs after the current message returns
                            // and after higher-priority work; the delegate captures lParam.
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null))
                            {
                                // Delegate - execute on primary thread
#pragma warning disable CS0618 // Le type ou le membre est obsolète
                                Dispatcher.BeginInvoke(DispatcherPriority.Background,
#pragma warning restore CS0618 // Le type ou le membre est obsolète
                                new SendOrPostCallback(delegate (object a)
                                {
                                    myApp.wPropertiesSEILVideo.setDuration((int)lParam);
                                }), null);
                            }
                            if ((myApp.wIDParameters != null) && (myApp.wIDParameters.myProcess != null))
                            {
#pragma warning disable CS0618 // Le type ou le membre est obsolète
                                Dispatcher.BeginInvoke(DispatcherPriority.Background,
#pragma warning restore CS0618 // Le type ou le membre est obsolète
                                new SendOrPostCallback(delegate (object a)
                                {
                                    myApp.wIDParameters.setDuration((int)lParam);
                                }), null);
                            }
                            break;

                        case 4: //curmseconds
                            // The position is lParam multiplied by 1000, so 12 gives 12000 for
                            // both TC and the slider value.
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null))
                            {
                                // A nonzero Flag leaves both the stored position and the slider
                                // untouched, so incoming values do not overwrite them while Flag
                                // is set.
                                if (myApp.wPropertiesSEILVideo.curPosition.Flag == 0)
                                {
                                    myApp.wPropertiesSEILVideo.curPosition.TC = (int)lParam * 1000;
                                    myApp.wPropertiesSEILVideo.positionSlider.Value = (int)lParam * 1000;
                                }
                            }
                            // The same message can update both windows when both exist with
                            // processes.
                            if ((myApp.wIDParameters != null) && (myApp.wIDParameters.myProcess != null))
                            {
                                if (myApp.wIDParameters.curPosition.Flag == 0)
                                {
                                    myApp.wIDParameters.curPosition.TC = (int)lParam * 1000;
                                    myApp.wIDParameters.positionSlider.Value = (int)lParam * 1000;
                                }
                            }
                            break;

                        case 5://videoW
                            // Width (command 5) and height (command 6) are stored as received,
                            // unlike the position in command 4, which is scaled.
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null))
                            {
                                myApp.wPropertiesSEILVideo.videoW.TC = (int)lParam;
                            }
                            if ((myApp.wIDParameters != null) && (myApp.wIDParameters.myProcess != null))
                            {
                                myApp.wIDParameters.videoW.TC = (int)lParam;
                            }
                            break;

                        case 6://videoH
                            if ((myApp.wPropertiesSEILVideo != null) && (myApp.wPropertiesSEILVideo.myProcess != null))
                            {
                                myApp.wPropertiesSEILVideo.videoH.TC = (int)lParam;
                            }
                            if ((myApp.wIDParameters != null) && (myApp.wIDParameters.myProcess != null))
                            {
                                myApp.wIDParameters.videoH.TC = (int)lParam;
                            }
                            break;

                        case 8://closed from datatalk
                            closecapture(true);
                            break;

                        case 9://RibbonCommand_MediaUpdate
                            RibbonCommand_MediaUpdate();
                            break;

                        case 10://openPageEdit en validant dans printOn
                            // The page edit arguments come from fields on myApp, not from the
                            // message. They must already be set when this message is posted.
                            myApp.openPageEdit1(myApp.numForPageEdit, myApp.nameForPageEdit, myApp.flForPageEdit, myApp.idForPageEdit);
                            break;

                        case 12://excelModify
                            // The update runs only when the server mode is neither NO_SERVER nor
                            // SQLSERVER_SERVER. excelCurrentID picks the item from mil, and any
                            // exception from the lookup or the update is discarded.
                            if ((myApp.TVT.modeServer != masterTVTClass.BraraLin_mode_server.NO_SERVER) && (myApp.TVT.modeServer != masterTVTClass.BraraLin_mode_server.SQLSERVER_SERVER))
                            {
                                try
                                {
                                    myApp.updateExcelFile(myApp.mil[myApp.excelCurrentID]);
                                }
                                catch
                                {
                                }
                            }
                            break;

                    }

                    break;

                case M_MLPLAYER + 2:

                    // Every command in this range is dropped while the page edit window is not
                    // open.
                    if (myApp.wPageEdit != null)
                    {
                        command = (int)wParam;
                        switch (command)
                        {
                            case 1:
                                // Command 1 keeps the player's window handle from lParam for later
                                // use by the page edit window.
                                myApp.TVT.AjouteDebug("reçu hwndPlayer=" + ((int)lParam).ToString());
                                myApp.wPageEdit.hwndPlayer = (int)lParam;
                                break;

                            case 2:
                                // The value comes from lParam here, because wParam has already
                                // chosen command 2.
                                TVTcommand = (int)lParam;
                                // lParam is one-based: 3 selects list index 2, and 0 or a negative
                                // value leaves the selection unchanged.
                                if (TVTcommand > 0)
                                {
                                    myApp.wPageEdit.myListe.SelectedIndex = TVTcommand - 1;
                                    myApp.wPageEdit.myListe.ScrollIntoView(myApp.wPageEdit.myListe.SelectedItem);
                                    // The item is scrolled into view first, and selectionneChamp
                                    // then acts on the new selection.
                                    myApp.wPageEdit.selectionneChamp();
                                }
                                break;

                            case 3:
                                TVTcommand = (int)lParam;
                                if (TVTcommand > 0)
                                {
                                    myApp.wPageEdit.myListe.SelectedIndex = TVTcommand - 1;
                                    // The selection is set and pushed with putSelection before the
                                    // image parameters are loaded.
                                    myApp.wPageEdit.putSelection();

                                    QuaviZo.sources.EcranCommandParams TVTCP = new QuaviZo.sources.EcranCommandParams();
                                    // The image name comes from an XML file in the temp folder,
                                    // not from the message. A null result from load skips the
                                    // import.
                                    TVTCP = TVTCP.load(myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\messagePlayerForTVTS.xml");
                                    if (TVTCP != null)
                                    {
                                        myApp.wPageEdit.importeImage(TVTCP.nomGrille);
                                    }
                                }
                                break;

                            case 4:
                                //player.currenttime simulé avec cette fonction timer
                                myApp.wPageEdit.progressTimer.Start();
                                break;
                        }
                    }
                    break;

                // Third range: only wParam matters, and none of these cases reads lParam.
                case M_MLPLAYER + 3:
                    command = (int)wParam;
                    switch (command)
                    {
                        case 10:
                            myApp.gereURL();
                            break;
                        case 11:
                            myApp.gereURLDeleteCache();
                            break;
                        case 12:// CrwURL pour SLIDE_HTML widgetimport
                            // The editor is opened on a fixed url.htm path under the temp folder,
                            // with mode 0.
                            string fname = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\dotnet\CefSharp\url.htm";
                            myApp.opentimemyRTFEditor(fname, 0);
                            break;

                        case 14://startTVT_LANGUAGE pour fin de saisie de nom pour les vues
                            var source14 = PresentationSource.FromVisual(this) as HwndSource;
                            // Command 14 posts command 15 back to this window. The removal in
                            // messageFromZone therefore runs on a later pass of the message loop,
                            // not inside the current message.
                            PostMessage(source14.Handle, (M_MLPLAYER + 3), (System.IntPtr)15, (System.IntPtr)0);
                            break;

                        case 15://SupprimeItem pour vues
                            messageFromZone(0);

                            break;
                        case 16://showtvtprocess.. pour ouvrir les choix multiple champs
                            // The window is shown, restored and activated before the modal dialog
                            // opens. Setting Topmost to true and then false raises it above other
                            // windows without leaving it on top.
                            if (!IsVisible)
                            {
                                Show();
                            }
                            if (WindowState == WindowState.Minimized)
                            {
                                WindowState = WindowState.Normal;
                            }
                            Activate();
                            Topmost = true;  // important
                            Topmost = false; // important
                            Focus();         // important

                            ChoixChampsXML champsXML = new ChoixChampsXML();
                            // The dialog is owned by the application main window, and ShowDialog
                            // blocks this handler until it closes.
                            champsXML.Owner = System.Windows.Application.Current.MainWindow;
                            champsXML.ShowDialog();
                            break;


                        default:
                            break;
                    }
                    break;

                // Fourth range: one wParam can reach both database windows. Command 1 stores the
                // player handle on each open window, while command 4 starts the timer only on
                // wBDDWindow.
                case M_MLPLAYER + 4:
                    if (myApp.wBDDWindow != null)
                    {
                        command = (int)wParam;
                        switch (command)
                        {
                            case 1:
                                myApp.TVT.AjouteDebug("reçu hwndPlayer=" + ((int)lParam).ToString());
                                myApp.wBDDWindow.hwndPlayer = (int)lParam;
                                break;
                            case 4:
                                myApp.wBDDWindow.progressTimer.Start();
                                break;

                        }
                    }
                    if (myApp.wDashBDDWindow != null)
                    {
                        command = (int)wParam;
                        switch (command)
                        {
                            case 1:
                                myApp.TVT.AjouteDebug("reçu hwndPlayer=" + ((int)lParam).ToString());
                                myApp.wDashBDDWindow.hwndPlayer = (int)lParam;
                                break;


                        }
                    }

                    break;

                // Messages 12378 and 12379 are both reposted as 12380 with the same wParam, so
                // both reach messageFromDesigner once the current message has returned.
                case 12378://TVXUSER1 - Just Received
                    var source = PresentationSource.FromVisual(this) as HwndSource;
                    PostMessage(source.Handle, 12380, (System.IntPtr)(int)wParam, (System.IntPtr)0);
                    break;

                case 12379://TVXUSER2 - Stopped
                    var source1 = PresentationSource.FromVisual(this) as HwndSource;
                    PostMessage(source1.Handle, 12380, (System.IntPtr)(int)wParam, (System.IntPtr)0);
                    break;

                case 12380://TVXUSER1&2 - Received or Stopped
                    messageFromDesigner(0, (int)wParam);
                    break;

                // From here wParam is passed on as an int. For most requests it is the requester's
                // window handle, used as a dialog owner or reply target. The device preview
                // (12386) reads it as a device number, and 12392 reads it as a command.
                case 12381://l'appli qui demande de sélectionner un media pour les designs
                    choisirMedia((int)wParam);
                    break;

                case 12382://l'appli qui demande de sélectionner un design
                    choisirDesign((int)wParam);
                    break;

                case 12383://l'appli qui demande de sélectionner un design pour sauver
                    sauverDesign((int)wParam);
                    break;

                case 12384://l'appli qui demande de sélectionner un chart
                    choisirChart((int)wParam);
                    break;

                case 12385://l'appli qui demande de sélectionner un Android Device
                    choisirAndroidDevice((int)wParam);
                    break;

                case 12386://l'appli qui demande la preview d'un Android Device
                    previewAndroidDevice((int)wParam);
                    break;

                case 12387://l'appli qui demande le client Everywhere de quavizo 
                    // The connection is made on demand. Message 1101, with wParam 3 and this
                    // instance's myNumID as lParam, is posted to the window in wParam only if a
                    // connection exists afterwards, so a failed connect sends no reply.
                    if (myApp.connectedEVW == 0)
                    {
                        myApp.connectToEveryWhere();
                    }
                    if (myApp.connectedEVW != 0)
                    {
                        PostMessage((System.IntPtr)wParam, 1101, (System.IntPtr)3, (System.IntPtr)myApp.myNumID);
                    }
                    break;
                case 12388://l'appli qui demande la sélection d'une source BDD 
                    choisirBDD((int)wParam);
                    break;

                case 12389://l'appli qui demande de sélectionner un multizone
                    choisirMZ((int)wParam);
                    break;

                case 12390://l'appli qui demande de sélectionner un multizone pour sauver
                    sauverMZ((int)wParam);
                    break;

                // wParam is a command number for gereMessageFromPlayer here, not a handle.
                case 12392:
                    gereMessageFromPlayer((int)wParam);
                    break;

                // 12391 is accepted and ignored.
                case 12391:
                    break;



                default:
                    break;
            }

            return System.IntPtr.Zero;

        }

        /// <summary>
        /// Lets the requester pick one media item. Any name already in the requester file is passed
        /// to the dialog, and the file is deleted first, so it only reappears after a confirmed
        /// pick whose download succeeds.
        /// </summary>
        public void choisirMedia(int handle)
        {
            try
            {
                string myFilename = "";
                string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                // The file is read whole and deleted before the dialog opens. A cancelled dialog
                // or a failed download therefore leaves the requester with no file.
                if (myApp.TVT.isFileExist(mediaFilename))
                {
                    StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                    myFilename = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                    System.IO.File.Delete(mediaFilename);
                }

                AskOneMedia1 aom = new AskOneMedia1(myApp.TVT.getMessage(1578), 1, myFilename, false, false, 0, false);
                var helper = new System.Windows.Interop.WindowInteropHelper(aom);
                // Setting the interop owner to the requester's handle ties the modal dialog to
                // that other window.
                helper.Owner = new IntPtr(handle);

                aom.ShowDialog();
                // Only a nonzero com continues. res is then an item number, which
                // downloadFichierDepuisServer fetches for the requester handle.
                if (aom.com != 0)
                {
                    if (myApp.downloadFichierDepuisServer(aom.res, handle))
                    {
                        // The full name built by getFullName, not the item number, is what the
                        // requester receives.
                        string fullname = myApp.getFullName(aom.res, true, false);
                        StreamWriter swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                        swa.Write(fullname);
                        swa.Close();
                        swa.Dispose();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Each handler uses its own message prefix, so the source of an error can be told
                // apart.
                myApp.TVTMessageBox("testeRequester1:" + e.Message.ToString());
            }

            // The completion file is written after the try block, so it is written after success,
            // cancellation or an exception alike. Only the requester file tells the outcome.
            string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
            StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
            sw.Write("c'est fait");
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// wParam carries the device number here, not a window handle. The design file name is read
        /// from the first line of QuaviZoDesign.txt, and a missing or empty name ends the preview
        /// with no other effect.
        /// </summary>
        public void previewAndroidDevice(int numDevice)
        {
            // The window is restored and raised the same way as for the field-choice dialog before
            // the preview work starts.
            if (!IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
            Topmost = true;  // important
            Topmost = false; // important
            Focus();  

            int schedID = myApp.myNumID;
            // A zero myNumID is replaced by a fixed fallback number, so the preview path never
            // becomes ID0.
            if (schedID == 0) schedID = 991000;
            string contentFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoDesign.txt";
            string myFilename = "";
            if (System.IO.File.Exists(contentFilename))
            {
                StreamReader reader = new StreamReader(contentFilename, System.Text.Encoding.Default);
                myFilename = reader.ReadLine();
                reader.Close();
                reader.Dispose();
            }
            if ((myFilename == null) || (myFilename == "")) return;

            contentFilename = myApp.TVT.BraraLinLocalDirectory + @"\prive\scheduleForPreviewAndroid.xml";
            if (myApp.TVT.isFileExist(contentFilename))
            {
                StreamReader reader = new StreamReader(contentFilename, System.Text.Encoding.UTF8);
                string scheduleContent = reader.ReadToEnd();
                // Every #P in the template becomes the schedule ID. With ID 57 the result is saved
                // as schedules\Preview\ID57\schedule.xml. Without the template only a debug line
                // is written, and the flow goes on.
                scheduleContent = scheduleContent.Replace("#P", schedID.ToString());
                reader.Close();
                reader.Dispose();
                myApp.saveFile(@"schedules\Preview\ID" + schedID.ToString() + "\\schedule.xml", 0, scheduleContent, 1);
            }
            else
            {
                myApp.TVT.AjouteDebug("scheduleForPreviewAndroid.xml doesn't exist!");
            }

            // In client-server mode the design is only uploaded, and only when its path starts
            // with the local user directory, ignoring case. The device number is stored on myApp
            // before saveDesignToServer is called.
            if (myApp.TVT.modeServer == masterTVTClass.BraraLin_mode_server.CLIENT_SERVER_MODE)
            {
                if (myFilename.StartsWith(myApp.TVT.BraraLinLocalUserDirectory, StringComparison.CurrentCultureIgnoreCase))
                {
                    myApp.numDeviceForPreviewAndroid = numDevice;
                    myApp.saveDesignToServer(myFilename, 0, 1, 0);
                }
                else
                {
                    myApp.TVT.AjouteDebug("messageFromDesigner doesn't start with:" + myApp.TVT.BraraLinLocalUserDirectory);
                }

            }
            else
            {
                // Otherwise one info entry describing the preview schedule is published.
                TVTSInfoFile ti = new TVTSInfoFile();
                ti.id = 0;
                ti.name = @"c:\braralin\schedules\Preview\ID" + schedID.ToString() + @"\schedule.xml";
                ti.s1 = myApp.TVT.tvt.tvto.bufSX[14] + @"\Preview\ID" + schedID.ToString();
                ti.startHour = 3;
                ti.endHour = 3;
                ti.playlistMode = 2;
                ti.scheduleLevelId = schedID;
                List<TVTSInfoFile> lti = new List<TVTSInfoFile>();
                lti.Add(ti);
                myApp.publishTVSlide(lti);
                myApp.TVT.AjouteDebug("preview Android for device id:" + numDevice.ToString() + " for schedule Level:Preview\\ID" + schedID.ToString());
                List<int> devices = new List<int>();
                devices.Add(numDevice);
                // The device list holds just this one device. The text is 107, the ¤ separator and
                // the schedule level, for example 107¤Preview\ID57.
                myApp.sendEVWMessage(devices, "107" + '¤' + @"Preview\ID" + schedID.ToString());
                // The window is minimized only in this branch; the client-server branch leaves it
                // visible.
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Lets the user pick a device for the requesting window, then reports the pick through a
        /// file and a posted message.
        /// </summary>
        public void choisirAndroidDevice(int handle)
        {
            if (!IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
            Activate();
            Topmost = true;  // important
            Topmost = false; // important
            Focus();

            AskOneDevice aom = new AskOneDevice(myApp.TVT.getMessage(1744));
            aom.Owner = System.Windows.Application.Current.MainWindow;
            aom.ShowDialog();
            // Only the first chosen device is used. A cancelled or empty choice writes and posts
            // nothing, yet the window is still minimized afterwards.
            if ((aom.com != 0) && (aom.res != null) && (aom.res.Count > 0))
            {
                int nuser = aom.res[0].computer.counterID;
                string pcname = aom.res[0].computer.PCName;
                // The reply file sits in the local directory, not the temp folder. It holds
                // counterID and PCName joined by a comma, for example 42,HALL-PC, in the system
                // default encoding.
                string resFilename = myApp.TVT.BraraLinLocalDirectory + @"\prive\androidDevice.txt";
                StreamWriter sw = new StreamWriter(resFilename, false, Encoding.Default);
                sw.Write(nuser.ToString() + "," + pcname);
                sw.Close();
                sw.Dispose();
                // Message 1101 with wParam 2 is posted only after the file is closed, so the
                // requester can read the file once the message arrives.
                PostMessage((System.IntPtr)handle, 1101, (System.IntPtr)2, (System.IntPtr)0);
            }
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Uses its own pair of temp files, QuaviZoChart.txt for the name and QuaviZoChartRes.txt
        /// for completion, instead of the shared requester files.
        /// </summary>
        public void choisirChart(int handle)
        {
            try
            {
                string myFilename = "";
                string chartFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoChart.txt";
                if (myApp.TVT.isFileExist(chartFilename))
                {
                    StreamReader reader = new StreamReader(chartFilename, System.Text.Encoding.UTF8);
                    myFilename = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                    System.IO.File.Delete(chartFilename);
                }

                ChartCreate chartc = new ChartCreate();
                // The dialog gets a WPF owner, and then an interop owner set to the requester's
                // handle.
                chartc.Owner = System.Windows.Application.Current.MainWindow;
                var helper = new System.Windows.Interop.WindowInteropHelper(chartc);
                helper.Owner = new IntPtr(handle);
                chartc.ShowDialog();
                // The name is written only when it is non-empty. The old file was already deleted,
                // so an empty result leaves no file behind.
                if (chartc.resName != null && chartc.resName != "")
                {
                    StreamWriter swa = new StreamWriter(chartFilename, false, Encoding.UTF8);
                    swa.Write(chartc.resName);
                    swa.Close();
                    swa.Dispose();
                }
            }
            catch (System.Exception e)
            {
                myApp.TVTMessageBox("testeRequester2:" + e.Message.ToString());
            }

            // As with the other requests, completion is signalled whatever happened above.
            string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoChartRes.txt";
            StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
            sw.Write("c'est fait");
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Works like the media pick, but for designs: after a pick it compares the local copy with
        /// the server's last-modified time and downloads only when the local copy is judged stale.
        /// </summary>
        public void choisirDesign(int handle)
        {
            try
            {
                string myFilename = "";
                string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                if (myApp.TVT.isFileExist(mediaFilename))
                {
                    StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                    myFilename = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                    System.IO.File.Delete(mediaFilename);
                }
                AskOneMedia1 aom = new AskOneMedia1(myApp.TVT.getMessage(1582), 0, myFilename, false, false, 0, false);
                var helper = new System.Windows.Interop.WindowInteropHelper(aom);
                helper.Owner = new IntPtr(handle);
                aom.ShowDialog();
                if (aom.com != 0)
                {
                    int num = aom.res;
                    string fullname = myApp.getFullName(num, true, false);
                    // tooOld starts true, so a missing local file or a null reply from the server
                    // leads to a download.
                    bool tooOld = true;
                    DateTime lastModifiedDate = System.DateTime.Now;
                    string designFilename = myApp.TVT.BraraLinLocalDirectory + "\\" + fullname; //dlink local directory
                    TVTSInfoFile ti = myApp.getLastModifiedFromServer(fullname, (int)1);
                    if (ti != null)
                    {
                        lastModifiedDate = ti.date;
                        if (System.IO.File.Exists(designFilename))
                        {
                            System.IO.FileInfo fi = new System.IO.FileInfo(designFilename);
                            // delta is the server time minus the local write time. A gap of
                            // exactly plus or minus 3600 seconds counts as current, as does any
                            // gap under 10 seconds: 3600 and 7 mean current, while -30 means
                            // stale.
                            System.TimeSpan delta = ti.date.Subtract(fi.LastWriteTime);
                            double ds = delta.TotalSeconds;
                            if ((ds == 3600) || (ds == -3600))
                            {
                                tooOld = false;
                            }

                            if (ds < 0) ds = -ds;
                            if (ds < 10) tooOld = false;
                        }
                    }

                    // The result file is written when the local copy is current, or after a
                    // successful download. When the server returns no information, the design is
                    // downloaded.
                    if (!tooOld || myApp.loadDesignFromServer(myApp.mil[num], 7))
                    {
                        // With a current local copy, loadDesignFromServer is never called, because
                        // the condition short-circuits.
                        StreamWriter swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                        swa.Write(fullname);
                        swa.Close();
                        swa.Dispose();
                    }
                }
            }
            catch (System.Exception e)
            {
                myApp.TVTMessageBox("testeRequester3:" + e.Message.ToString());
            }

            string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
            StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
            sw.Write("c'est fait");
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Lets the requester pick a database source from the media list and returns it as a
        /// slash-separated path with a fixed prefix.
        /// </summary>
        public void choisirBDD(int handle)
        {
            try
            {
                string myFilename = "";
                string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                if (myApp.TVT.isFileExist(mediaFilename))
                {
                    StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                    reader.Close();
                    reader.Dispose();
                    System.IO.File.Delete(mediaFilename);
                }
                AskOneMedia1 aom = new AskOneMedia1(myApp.TVT.getMessage(34), 5, myFilename, false, false, 0, false);
                var helper = new System.Windows.Interop.WindowInteropHelper(aom);
                helper.Owner = new IntPtr(handle);
                aom.ShowDialog();
                if (aom.com != 0)
                {
                    int num = aom.res;
                    string fullname = myApp.getFullName(num, true, false);
                    // Only spaces are escaped, then backslashes become slashes and the prefix goes
                    // in front. For example, dir\My File.csv becomes dir/My%20File.csv behind the
                    // prefix.
                    fullname = fullname.Replace(@" ", @"%20");
                    fullname = fullname.Replace('\\', '/');
                    fullname = @"TVTCloud:/Medias/" + fullname;
                    StreamWriter swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                    swa.Write(fullname);
                    swa.Close();
                    swa.Dispose();
                }
            }
            catch (System.Exception e)
            {
                myApp.TVTMessageBox("testeRequester3:" + e.Message.ToString());
            }

            // Completion is written even when the dialog is cancelled or throws.
            string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
            StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
            sw.Write("c'est fait");
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Lets the requester open a multizone XML from the server. The file is copied into the
        /// local user multiZones folder, and its relative name goes to the requester file.
        /// </summary>
        public void choisirMZ(int handle)
        {
            // A restricted user in a nonzero Fenlezo mode who has no multizone level is refused
            // before any file exchange, and no completion file is written in that case.
            if ((myApp.myTVTUser != null) && !myApp.masterAdmin && (myApp.modeFenlezo != 0) && (myApp.myTVTUser.startingLevelmz == ""))
            {
                System.Windows.MessageBox.Show(myApp.TVT.getMessage(2495));
            }
            else
            {
                try
                {
                    string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                    if (myApp.TVT.isFileExist(mediaFilename))
                    {
                        StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                        reader.Close();
                        reader.Dispose();
                        System.IO.File.Delete(mediaFilename);
                    }
                    string folder = "multiZones";
                    if (myApp.myTVTUser != null)
                    {
                        // startingLevelmz is read again after putArgument. If the level is now
                        // empty for a restricted user, the method returns here, inside the try, so
                        // no completion file is written.
                        myApp.myTVTUser.putArgument();
                        if (myApp.myTVTUser.startingLevelmz != "")
                        {
                            folder = folder + "\\" + myApp.myTVTUser.startingLevelmz;
                            // A path to a file inside the level folder is given to
                            // creeTousDirectory before anything is saved under that level.
                            string dirFilename = myApp.TVT.BraraLinLocalUserDirectory + @"\multiZones\" + myApp.myTVTUser.startingLevelmz + @"\toto.txt";
                            myApp.TVT.creeTousDirectory(dirFilename);
                        }
                        else
                        {
                            if (!myApp.masterAdmin && (myApp.modeFenlezo != 0))
                            {
                                System.Windows.MessageBox.Show(myApp.TVT.getMessage(2495));
                                return;
                            }
                        }
                    }
                    // An empty choice means nothing was picked, and the already deleted requester
                    // file stays absent.
                    string choice = myApp.choixFichierSurServeur(folder, 0, myApp.TVT.getMessage(446), ".xml", myApp.TVT.getMessage(447), false);
                    if (choice != "")
                    {
                        string relativeName = "";
                        if ((myApp.myTVTUser != null) && (myApp.myTVTUser.startingLevelmz != ""))
                        {
                            // The level goes in front of the chosen name. Level A and choice
                            // zone1.xml give A\zone1.xml, which serves as both the server path
                            // multiZones\A\zone1.xml and the local copy's path.
                            relativeName = myApp.myTVTUser.startingLevelmz + "\\" + choice;
                        }
                        else
                        {
                            relativeName = choice;
                        }
                        string content = myApp.loadFile(@"multiZones\" + relativeName, 0, true, 0);
                        string localFilename = myApp.TVT.BraraLinLocalUserDirectory + @"\multiZones\" + relativeName;
                        myApp.TVT.creeTousDirectory(localFilename);
                        // The local copy is written in the system default encoding, while the
                        // requester file holds the relative name in UTF-8.
                        StreamWriter swa = new StreamWriter(localFilename, false, Encoding.Default);
                        swa.Write(content);
                        swa.Close();
                        swa.Dispose();
                        swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                        swa.Write(relativeName);
                        swa.Close();
                        swa.Dispose();
                    }
                }
                catch (System.Exception e)
                {
                    myApp.TVTMessageBox("testeRequester3:" + e.Message.ToString());
                }

                string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
                StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
                sw.Write("c'est fait");
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Same gatekeeping and folder choice as choisirMZ, but it picks a name to save under.
        /// Nothing is loaded or copied; only the relative name goes to the requester file.
        /// </summary>
        public void sauverMZ(int handle)
        {
            if ((myApp.myTVTUser != null) && !myApp.masterAdmin && (myApp.modeFenlezo != 0) && (myApp.myTVTUser.startingLevelmz == ""))
            {
                System.Windows.MessageBox.Show(myApp.TVT.getMessage(2495));
            }
            else
            {
                try
                {
                    string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                    if (myApp.TVT.isFileExist(mediaFilename))
                    {
                        StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                        reader.Close();
                        reader.Dispose();
                        System.IO.File.Delete(mediaFilename);
                    }
                    string folder = "multiZones";
                    if (myApp.myTVTUser != null)
                    {
                        myApp.myTVTUser.putArgument();
                        if (myApp.myTVTUser.startingLevelmz != "")
                        {
                            folder = folder + "\\" + myApp.myTVTUser.startingLevelmz;
                            string dirFilename = myApp.TVT.BraraLinLocalUserDirectory + @"\multiZones\" + myApp.myTVTUser.startingLevelmz + @"\toto.txt";
                            myApp.TVT.creeTousDirectory(dirFilename);
                        }
                        else
                        {
                            if (!myApp.masterAdmin && (myApp.modeFenlezo != 0))
                            {
                                System.Windows.MessageBox.Show(myApp.TVT.getMessage(2495));
                                return;
                            }
                        }
                    }
                    string choice = myApp.choixFichierSurServeur(folder, 0, myApp.TVT.getMessage(446), ".xml", myApp.TVT.getMessage(447), true);
                    if (choice != "")
                    {
                        string relativeName = "";
                        if ((myApp.myTVTUser != null) && (myApp.myTVTUser.startingLevelmz != ""))
                        {
                            relativeName = myApp.myTVTUser.startingLevelmz + "\\" + choice;
                        }
                        else
                        {
                            relativeName = choice;
                        }
                        // The check uses Contains, not EndsWith: zone1 becomes zone1.xml, while a
                        // name holding .xml anywhere is kept as is.
                        if (!relativeName.Contains(".xml"))
                        {
                            relativeName += ".xml";
                        }
                        StreamWriter swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                        swa.Write(relativeName);
                        swa.Close();
                        swa.Dispose();
                    }
                }
                catch (System.Exception e)
                {
                    myApp.TVTMessageBox("testeRequester3:" + e.Message.ToString());
                }

                string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
                StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
                sw.Write("c'est fait");
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Asks for a design name to save under, and writes the dialog's resFilename, not an item
        /// number, back to the requester file.
        /// </summary>
        public void sauverDesign(int handle)
        {
            try
            {
                string myFilename = "";
                string mediaFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequester.txt";
                if (myApp.TVT.isFileExist(mediaFilename))
                {
                    StreamReader reader = new StreamReader(mediaFilename, System.Text.Encoding.UTF8);
                    myFilename = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                    System.IO.File.Delete(mediaFilename);
                }
                AskOneMedia1 aom = new AskOneMedia1(myApp.TVT.getMessage(1581), 0, myFilename, false, true, 0, true);
                var helper = new System.Windows.Interop.WindowInteropHelper(aom);
                helper.Owner = new IntPtr(handle);

                aom.ShowDialog();
                if (aom.com != 0)
                {
                    StreamWriter swa = new StreamWriter(mediaFilename, false, Encoding.UTF8);
                    swa.Write(aom.resFilename);
                    swa.Close();
                    swa.Dispose();
                }
            }
            catch (System.Exception e)
            {
                myApp.TVTMessageBox("testeRequester4:" + e.Message.ToString());
            }

            string resFilename = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\QuaviZoRequesterRes.txt";
            StreamWriter sw = new StreamWriter(resFilename, false, Encoding.UTF8);
            sw.Write("c'est fait");
            sw.Close();
            sw.Dispose();
        }

        /// <summary>
        /// Forwards a request text from the temp folder to the EVW service's generic method, and
        /// writes the service's reply to a result file.
        /// </summary>
        private void gereMapBox()
        {
            try
            {
                string fname = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\mapbox.txt";
                if (System.IO.File.Exists(fname))
                {
                    // A StreamReader built without an encoding reads UTF-8 and detects a
                    // byte-order mark.
                    StreamReader sr = new StreamReader(fname);
                    string r = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    // The connection is made on demand; if it still fails, the request file stays
                    // in place.
                    if (myApp.connectedEVW == 0)
                    {
                        myApp.connectToEveryWhere();
                    }
                    if (myApp.connectedEVW != 0)
                    {
                        // Operation 43 gets the file text as its string argument. Only a non-null,
                        // non-empty res counts as a reply.
                        BraraLinResponse tr = myApp.oserviceEVW.genericMethod(43, 0, 0, r, "");
                        if ((tr.res != "") && (tr.res != null))
                        {
                            myApp.TVT.AjouteDebug("gereMapBox result for genericMethod(43): " + tr.res);
                            try
                            {
                                // The request file is deleted only after a reply arrives. A failed
                                // delete is ignored, and the reply is still written.
                                System.IO.File.Delete(fname);
                            }
                            catch
                            {
                            }

                            fname = myApp.TVT.BraraLinLocalTempDirectory + @"\prive\temp\mapboxRes.txt";
                            // The reply is written as ASCII, so any non-ASCII character becomes
                            // '?'.
                            StreamWriter sw = new StreamWriter(fname, false, Encoding.ASCII);
                            sw.Write(tr.res);
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                // Errors here are only logged to the debug output, whereas the other request
                // handlers show a message box.
                myApp.TVT.AjouteDebug("gereMapBox Error:" + exc.Message);
            }
        }

        /// <summary>
        /// Dispatches the command from message 12392: 1 runs the request forwarding above, while 0
        /// and unknown values do nothing.
        /// </summary>
        public void gereMessageFromPlayer(int command)
        {
            try
            {
                switch (command)
                {
                    case 0:
                        break;

                    case 1://gereMapBox
                        gereMapBox();
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception exc)
            {
                myApp.TVTMessageBox("gereMessageFromPlayer:" + exc.Message.ToString());
            }
        }
    }
}
