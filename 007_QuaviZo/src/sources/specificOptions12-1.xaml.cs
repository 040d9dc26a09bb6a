/*
 * Manages a site's sensors in a WPF window through two lists: one shows sensors with ctype below
 * 20, addressed by IEEE text, and the other shows those with ctype above 20, addressed by an
 * IPX800 id and port. Changing the selection first writes the edited controls back into the
 * current sensor (putModifs*) and then loads the new one (metInfos*). The doNotUpdateCapteur*
 * flags let code rebind a list while skipping that round trip once. Commands go to the site's
 * domotic server, and a non-null messageTimer marks a refresh mode in which edits are not written
 * back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;
using System.Globalization;

namespace QuaviZo.sources
{
    public partial class specificOptions12V2 : Window
    {
        /// <summary>
        /// Walks the field p's booking elements, then their buildings, then their rooms, looking
        /// for the room whose id matches. The first match is passed with its element and building
        /// to the three-argument overload, and the method returns at once, so a later room with the
        /// same id is never updated. Elements with idBElt 0 and buildings with id 0 are skipped,
        /// and so are their rooms.
        /// </summary>
        public void updateRessource(int id)
        {
            try
            {
                if (p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
                {
                    for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                    {
                        if (p.TELREVEXBookingElts[i].idBElt != 0)
                        {
                            TELREVEXBookingElt bElt = p.TELREVEXBookingElts[i];
                            if (bElt.Batiments != null && bElt.Batiments.Count > 0)
                            {
                                for (int j = 0; j < bElt.Batiments.Count; j++)
                                {
                                    if (bElt.Batiments[j].id != 0)
                                    {
                                        Batiment bat = bElt.Batiments[j];
                                        if (bat.Rooms != null && bat.Rooms.Count > 0)
                                        {
                                            for (int k = 0; k < bat.Rooms.Count; k++)
                                            {
                                                if (bat.Rooms[k].id == id)
                                                {
                                                    updateRessource(bElt, bat, bat.Rooms[k]);
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the walk or the overload is only logged with the room id; the
                // caller gets no signal.
                if(ex.Message != null) myApp.TELREVEX.AjouteDebug("updateRessource["+id.ToString()+"] error:" + ex.Message);
            }
        }
        /// <summary>
        /// A null or empty list does nothing. Each id runs a full scan of the tree, so a duplicate
        /// id updates the same room twice.
        /// </summary>
        public void updateRessources(List<int> ids)
        {
            if (ids == null) return;
            if (ids.Count == 0) return;
            for (int i = 0; i < ids.Count; i++)
            {
                updateRessource(ids[i]);
            }
        }

        private void clickConfig(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Runs the parameterless clickOK overload before closing, so its work happens while the
        /// window is still open.
        /// </summary>
        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
            Close();
        }
        /// <summary>
        /// Probes the domotic server over the web socket and turns the reply into
        /// statutDomoticServer: 2 for "ok", 1 for "NOTFOUND", 0 for anything else or for no reply.
        /// It returns silently when no site is loaded or the site has no server id.
        /// </summary>
        public void sendCommandeTest()
        {
            try
            {
                if (curSite == null) return;
                if (curSite.domoticServerID == 0) return;

                // With no EveryWhere connection, this connects, starts the socket and waits 4 s on
                // the calling thread before going on.
                if (myApp.connectedEVW == 0)
                {
                    myApp.connectToEveryWhere();
                    myApp.startWebSocket("");
                    Thread.Sleep(4000);
                }

                // If the socket is not in state 2 after that, it is restarted and the call returns
                // without sending, so the status stays unchanged until a later call finds the
                // socket ready.
                if (myApp.connectedWS != 2)
                {
                    myApp.endWebSocket();
                    myApp.startWebSocket("");
                    Thread.Sleep(4000);
                    return;
                }
                commandWS com = new commandWS();
                com.destID = new List<int>();

                com.destID.Add(curSite.domoticServerID);
                com.com = 1;
                com.v2 = 1;
                com.module = 5;

                // This local p hides the field p that updateRessource reads; only the local is
                // serialized here.
                GeneralParams p = new GeneralParams();
                p.com = 9;
                p.var1 = myApp.myNumID;
                p.var2 = 2;
                p.var3 = 7;
                // The current tick count is sent as a text value, so every probe message carries a
                // different value.
                p.command2 = DateTime.Now.Ticks.ToString();

                // The GeneralParams object goes through the serializer, then UTF-8, then Base64
                // into s1 of the web-socket command.
                var b = System.Text.Encoding.UTF8.GetBytes(myApp.TELREVEX.SerializeObject(p));
                com.s1 = Convert.ToBase64String(b);
                // The reply slot is cleared before sending so the poll below only sees an answer
                // to this message.
                myApp.answerWebSocket1 = "";
                myApp.wsSendMsg(com);
                // Polls up to 20 times at 100 ms, so the wait for an answer is about 2 s at most.
                // Example: with no reply the loop ends, the slot is still empty, and newV becomes
                // 0.
                for (int i = 0; i < 20; i++)
                {
                    if (myApp.answerWebSocket1 != "")
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
                int newV = 0;
                if (myApp.answerWebSocket1 == "ok")
                {
                    newV = 2;
                }
                else
                {
                    if (myApp.answerWebSocket1 == "NOTFOUND")
                    {
                        newV = 1;
                    }
                    else
                    {
                        newV = 0;
                    }
                }
                // The status display is refreshed only on a change; stopRefreshCapteur sets -1, so
                // the next probe after a stop always triggers a redraw.
                if (statutDomoticServer != newV)
                {
                    statutDomoticServer = newV;
                    metVisibiliteStatutWall();
                }
            }
            catch (Exception e)
            {
                AjouteDebug("sendCommandeTest Exception: " + e.Message);
            }

        }

        /// <summary>
        /// Checks the preconditions in order and returns "" after showing a message box for the
        /// first one that fails. Otherwise it returns whatever myApp.sendCommandeToDomoticServeur
        /// answers. With force true the sensor and IEEE checks are skipped, which lets site-wide
        /// commands such as association or restart run with no sensor selected. The site and
        /// server-id checks always apply.
        /// </summary>
        public string sendCommande(int diffID, int com, string param, string IEEE, string title, bool force)
        {
            if (curSite == null)
            {
                MessageBox.Show("no batiment!");
                return "";
            }
            if (!force)
            {
                if (curGroupCapteur == null)
                {
                    MessageBox.Show("no sensor!");
                    return "";
                }
                if (capteurIEEE.Text == "")
                {
                    MessageBox.Show("no IEEE!");
                    return "";
                }
            }
            if (curSite.domoticServerID == 0)
            {
                MessageBox.Show("please configure a domotic server!");
                return "";
            }
            return myApp.sendCommandeToDomoticServeur(diffID, com, param, IEEE, title);
        }

        private void capteurOpenAssociationClick(object sender, RoutedEventArgs e)
        {

            // Reads curSite.domoticServerID only when a site is loaded, so sendCommande can show
            // its 'no site' message. The same holds for the other handlers that
            // pass curSite.domoticServerID.
            string str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 3, "", "", "opening assocation", true);
            // An empty result means either a rejected precondition, whose message was already
            // shown, or an empty answer; only non-empty answers are displayed.
            if (str != "")
                MessageBox.Show(str);
        }

        /// <summary>
        /// The command depends on the selected sensor's ctype. Type 1 sends command 10 with the
        /// current text of batteryT as its parameter, and type 0 sends command 4 with no parameter.
        /// Any other type, or no selection, sends nothing.
        /// </summary>
        private void capteurBlinkClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            if (curGroupCapteur != null)
            {
                switch (curGroupCapteur.ctype)
                {
                    case 1:
                        str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, batteryT.Text, capteurIEEE.Text, "sending lum command "+batteryT.Text, false);
                        if (str != "")
                            MessageBox.Show(str);
                        break;
                    case 0:
                        str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 4, "", capteurIEEE.Text, "sending blink command", false);
                        if (str != "")
                            MessageBox.Show(str);
                        break;
                }
            }
        }
        /// <summary>
        /// The answer string is not shown here. If no refresh timer is running, polling is started
        /// so the requested state can reach the controls through the timer ticks.
        /// </summary>
        private void capteurGetStateClick(object sender, RoutedEventArgs e)
        {
            myApp.TELREVEX.AjouteDebug("capteurGetStateClick");
            string str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 5, "", capteurIEEE.Text, "asking state", false);
            if (messageTimer == null)
            {
                refreshList();
            }
        }

        /// <summary>
        /// Both delays fall back to their defaults (300 and 120) when the site is missing, the text
        /// is empty, or int.Parse throws. Example: occupancyDelay "abc" throws, the empty catch
        /// swallows it, and 120 stays.
        /// </summary>
        private void capteurBindClick(object sender, RoutedEventArgs e)
        {
            int delay1 = 300;
            int delay2 = 120;
            if (curSite != null && curSite.heartBeatDelay != "")
            {
                try
                {
                    delay1 = int.Parse(curSite.heartBeatDelay);
                }
                catch
                { }
            }
            if (curSite != null && curSite.occupancyDelay != "")
            {
                try
                {
                    delay2 = int.Parse(curSite.occupancyDelay);
                }
                catch
                { }
            }
            // Only delay2, taken from occupancyDelay, goes out as the bind command's parameter,
            // written as decimal text.
            string str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 1, delay2.ToString(), capteurIEEE.Text, "sending bind command", false);
            if (str != "")
                MessageBox.Show(str);
        }

        private void restartUBEEClick(object sender, RoutedEventArgs e)
        {
            // Forced, so only the site and server checks in sendCommande apply and no sensor needs
            // to be selected.
            string str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 2, "", "", "sending restart ubee command", true);
            if (str != "")
                MessageBox.Show(str);
        }
        /// <summary>
        /// Starts refresh mode with a new 1 s DispatcherTimer whose ticks go to messageTimer_Tick.
        /// While messageTimer is non-null, putModifsCapteur and putModifsCapteurIPX return false
        /// without touching the sensors. Both start buttons are hidden, and other handlers read
        /// their Visibility to tell whether refresh mode is on.
        /// </summary>
        public void refreshList()
        {
            messageTimer = new DispatcherTimer();
            messageTimer.Tick += new EventHandler(messageTimer_Tick);
            messageTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            messageTimer.Start();
            startRefresh.Visibility = Visibility.Hidden;
            startRefreshIPX.Visibility = Visibility.Hidden;
        }
        private void capteurRefreshListClick(object sender, RoutedEventArgs e)
        {
            refreshList();
        }
        /// <summary>
        /// Leaves refresh mode. The timer is stopped and nulled so that edits are written back
        /// again and refreshList can be started anew. Both start buttons are shown, and the server
        /// status is reset to -1 and redrawn.
        /// </summary>
        private void stopRefreshCapteur()
        {
            if (messageTimer != null)
            {
                messageTimer.Stop();
                messageTimer = null;
            }
            startRefresh.Visibility = Visibility.Visible;
            startRefreshIPX.Visibility = Visibility.Visible;
            statutDomoticServer = -1;
            metVisibiliteStatutWall();
        }
        private void capteurRefreshList1Click(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
        }
        /// <summary>
        /// Refresh is stopped first so the putModifsCapteur call below is not ignored. The dialog
        /// returns a room id in com, where 0 means cancelled.
        /// </summary>
        private void capteurRoomChooseClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            if (curGroupCapteur != null && curSite != null && curSite.Rooms != null)
            {
                AskOneBookingV2RoomFromBat wnd = new AskOneBookingV2RoomFromBat(myApp.TELREVEX.getMessage(2262), curSite);
                wnd.Owner = Application.Current.MainWindow;
                wnd.ShowDialog();
                if (wnd.com == 0) return;
                curGroupCapteur.roomID = wnd.com;
                curGroupCapteur.modifs = true;
                // The room name is copied from the site's room with that id. If none matches,
                // roomID changes but the old roomName stays.
                for (int k = 0; k < curSite.Rooms.Count; k++)
                {
                    if (curSite.Rooms[k].id == wnd.com)
                    {
                        curGroupCapteur.roomName = curSite.Rooms[k].name;
                        break;
                    }
                }
                putModifsCapteur();
                // The flag absorbs the SelectionChanged raised by clearing the selection, so the
                // stale controls are not written into the sensor again. The list is then rebound
                // to a fresh filtered copy so the new room shows, and the same sensor is
                // reselected.
                doNotUpdateCapteur = true;
                capteurListe.SelectedIndex = -1;
                capteurListe.ItemsSource = null;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                capteurListe.SelectedItem = curGroupCapteur;
            }
        }
        /// <summary>
        /// Clears the room of the selected sensor. The controls are saved first, then the list is
        /// rebound as in capteurRoomChooseClick.
        /// </summary>
        private void capteurRoomDeleteClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            if (curGroupCapteur != null)
            {
                capteurRoomName.Text = "";
                curGroupCapteur.roomID = 0;
                curGroupCapteur.roomName = "";
                curGroupCapteur.modifs = true;
                putModifsCapteur();
                doNotUpdateCapteur = true;
                capteurListe.SelectedIndex = -1;
                capteurListe.ItemsSource = null;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                capteurListe.SelectedItem = curGroupCapteur;
            }
        }
        /// <summary>
        /// Every sensor, in both lists, gets modeAffichage 0 before List.Sort, which orders with
        /// capteur's own default comparison. The list is then rebound and the first sensor of the
        /// sorted site list is selected.
        /// </summary>
        private void capteurChangeTriClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            if (curSite.capteurs != null && curSite.capteurs.Count > 0)
            {
                putModifsCapteur();
                doNotUpdateCapteur = true;
                capteurListe.SelectedIndex = -1;
                int k = 0;
                for (int i = 0; i < curSite.capteurs.Count; i++)
                {
                    curSite.capteurs[i].modeAffichage = k;
                }
                curSite.capteurs.Sort();
                capteurListe.ItemsSource = null;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                capteurListe.SelectedItem = curSite.capteurs[0];
            }
        }
        /// <summary>
        /// Same as capteurChangeTriClick but with modeAffichage 1 on every sensor before sorting.
        /// </summary>
        private void capteurChangeTri1Click(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            if (curSite.capteurs != null && curSite.capteurs.Count > 0)
            {
                putModifsCapteur();
                doNotUpdateCapteur = true;
                capteurListe.SelectedIndex = -1;
                int k = 1;
                for (int i = 0; i < curSite.capteurs.Count; i++)
                {
                    curSite.capteurs[i].modeAffichage = k;
                }
                curSite.capteurs.Sort();
                capteurListe.ItemsSource = null;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                capteurListe.SelectedItem = curSite.capteurs[0];
            }
        }
        /// <summary>
        /// Sends command 12 with the text "id,port,1" built from the selected IPX sensor. Example:
        /// ipx800ID 3 and ipx800Port 7 give "3,7,1". When the main window W1 exists, "3,7" is also
        /// put in its status box.
        /// </summary>
        private void ledRedIPXClick(object sender, RoutedEventArgs e)
        {
            if (curGroupCapteurIPX != null)
            {
                string str = "";
                if (myApp.W1 != null)
                    myApp.W1.statusBox.Content = curGroupCapteurIPX.ipx800ID.ToString() + "," + curGroupCapteurIPX.ipx800Port.ToString();
                str = myApp.sendCommandeToDomoticServeur(curSite.domoticServerID, 12, curGroupCapteurIPX.ipx800ID.ToString() + "," + curGroupCapteurIPX.ipx800Port.ToString() + ",1", "", "sending Red command");
                // Here success is the exact answer "OK"; any other text, including an empty one,
                // is shown.
                if (str != "OK")
                    MessageBox.Show(str);
                // A visible start button means no refresh timer is running, so polling starts only
                // then, and the new state can be read back.
                if (startRefreshIPX.Visibility == Visibility.Visible)
                {
                    refreshList();
                }
            }
        }
        /// <summary>
        /// Same as ledRedIPXClick but the third value is 0, for example "3,7,0", and the status box
        /// is not updated.
        /// </summary>
        private void ledGreenIPXClick(object sender, RoutedEventArgs e)
        {
            if (curGroupCapteurIPX != null)
            {
                string str = "";
                str = myApp.sendCommandeToDomoticServeur(curSite.domoticServerID, 12, curGroupCapteurIPX.ipx800ID.ToString() + "," + curGroupCapteurIPX.ipx800Port.ToString() + ",0", "", "sending Green command");
                if (str != "OK")
                    MessageBox.Show(str);
                if (startRefreshIPX.Visibility == Visibility.Visible)
                {
                    refreshList();
                }
            }
        }
        /// <summary>
        /// The flag absorbs one event raised by code that rebinds the list. Otherwise the order
        /// matters: putModifsCapteurIPX writes the controls into curGroupCapteurIPX, which still
        /// refers to the previous sensor, before metInfosCapteurIPX switches it to the new
        /// selection.
        /// </summary>
        private void capteurListeIPX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (doNotUpdateCapteurIPX)
            {
                doNotUpdateCapteurIPX = false;
                return;
            }
            putModifsCapteurIPX();
            metInfosCapteurIPX(false);
        }
        /// <summary>
        /// The dialog gives com (0 means cancelled) and res, which becomes the new sensor's ctype.
        /// The new sensor appears in this list only if res is above 20, since ctype 20 itself is in
        /// neither list.
        /// </summary>
        private void capteurAddIPXClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
            if (curGroup != null && curSite != null && curSite.capteurs != null)
            {
                putModifsCapteurIPX();
                AskOneCapteur wnd = new AskOneCapteur(myApp.TELREVEX.getMessage(2458));
                wnd.Owner = Application.Current.MainWindow;
                wnd.ShowDialog();
                if (wnd.com == 0) return;
                capteur p2 = new capteur();
                p2.name = "New Capteur";
                p2.modifs = true;
                p2.ctype = wnd.res;
                curSite.capteurs.Add(p2);
                // curGroupCapteurIPX is cleared before rebinding so the selection events cannot
                // copy the old sensor's controls into any sensor.
                curGroupCapteurIPX = null;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.SelectedItem = null;
                capteurListeIPX.ItemsSource = null;
                capteurListeIPX.Focus();
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                capteurListeIPX.SelectedItem = p2;
                capteurListeIPX.ScrollIntoView(capteurListeIPX.SelectedItem);
                metInfosCapteurIPX(false);
            }
        }
        /// <summary>
        /// The removed sensor's position o is kept so the sensor that takes its place can be
        /// selected. Only sensors with a non-zero id are added to deletedCapteurs; a sensor never
        /// given an id is just dropped from the list.
        /// </summary>
        private void capteurDeleteIPXClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
            capteur xRt = capteurListeIPX.SelectedItem as capteur;
            if (xRt != null && curSite != null)
            {
                int o = capteurListeIPX.Items.IndexOf(xRt);
                curGroupCapteurIPX = null;
                curSite.capteurs.Remove(xRt);
                if (xRt.id != 0)
                {
                    curSite.deletedCapteurs.Add(xRt.id);
                }
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = null;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                capteurListeIPX.Focus();
                int l = capteurListeIPX.Items.Count;
                // Example: 3 entries and the last one (o = 2) removed leaves l = 2, so l > o fails
                // and Items[1], the new last entry, is selected. An emptied list clears the IPX
                // controls instead.
                if (l > 0)
                {
                    if (l > o)
                    {
                        capteurListeIPX.SelectedItem = capteurListeIPX.Items[o];
                    }
                    else
                    {
                        capteurListeIPX.SelectedItem = capteurListeIPX.Items[l - 1];
                    }
                }
                else
                {
                    clearAllCapteurIPX();
                }
            }
        }
        private void capteurRefreshIPXListClick(object sender, RoutedEventArgs e)
        {
            refreshList();
        }
        private void stopRefreshCapteurIPX()
        {
            if (messageTimer != null)
            {
                messageTimer.Stop();
                messageTimer = null;
            }
            startRefresh.Visibility = Visibility.Visible;
            startRefreshIPX.Visibility = Visibility.Visible;
            statutDomoticServer = -1;
            metVisibiliteStatutWall();
        }
        private void capteurRefreshList1IPXClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
        }
        /// <summary>
        /// Sets the IPX800 id and port of the selected sensor. With exactly one IPX800 on the site
        /// its id is taken directly and only the port is asked for. Otherwise a dialog returns the
        /// id in com and the port in com1.
        /// </summary>
        private void capteurChooseIPXClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
            if (curGroupCapteurIPX != null && curSite != null && curSite.Rooms != null)
            {
                putModifsCapteurIPX();
                if (curSite.IPX800s != null && curSite.IPX800s.Count == 1)
                {
                    curGroupCapteurIPX.ipx800ID = curSite.IPX800s[0].id;
                    AskOneString wnd = new AskOneString(myApp.TELREVEX.getMessage(2462), myApp.TELREVEX.getMessage(2463), "");
                    wnd.ShowDialog();
                    if (wnd.com == 0) return;
                    // A non-numeric answer leaves com at 0. Only ports 1 to 54 are accepted;
                    // anything else returns without marking the sensor modified.
                    int com = 0;
                    try
                    {
                        com = int.Parse(wnd.res);
                    }
                    catch
                    { }
                    if(com > 0 && com < 55)
                    {
                        curGroupCapteurIPX.ipx800Port = com;
                    }
                    else return;
                }
                else
                {
                    AskOneBookingV2IPXFromBat wnd = new AskOneBookingV2IPXFromBat(myApp.TELREVEX.getMessage(2459), curSite);
                    wnd.Owner = Application.Current.MainWindow;
                    wnd.ShowDialog();
                    if (wnd.com == 0) return;
                    curGroupCapteurIPX.ipx800ID = wnd.com;
                    curGroupCapteurIPX.ipx800Port = wnd.com1;
                }
                curGroupCapteurIPX.modifs = true;
                capteurIPX.Text = "";
                // The label is rebuilt from the matching IPX800: "I" for ctype 21, "O" for 22,
                // then port and name. Example: ctype 22, port 5 and IPX800 name "Hall" give
                // "O5/Hall". With no match the label stays empty and IPXName keeps its old value.
                for (int k = 0; k < curSite.IPX800s.Count; k++)
                {
                    if (curSite.IPX800s[k].id == curGroupCapteurIPX.ipx800ID)
                    {
                        capteurIPX.Text = "";
                        curGroupCapteurIPX.IPXName = curSite.IPX800s[k].name;
                        switch (curGroupCapteurIPX.ctype)
                        {
                            case 21:
                                capteurIPX.Text += "I";
                                break;
                            case 22:
                                capteurIPX.Text += "O";
                                break;
                        }
                        capteurIPX.Text += curGroupCapteurIPX.ipx800Port.ToString() + "/" + curGroupCapteurIPX.IPXName;
                        break;
                    }
                }
                // Each list change can raise SelectionChanged, and the handler clears the flag
                // when it consumes it, so the flag is set again before each step.
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.SelectedIndex = -1;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = null;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                capteurListeIPX.SelectedItem = curGroupCapteurIPX;
            }
        }
        /// <summary>
        /// Copies the name box and the flag checkbox (bit 1 of Flags) into the current IPX sensor
        /// and returns true if either changed. While refresh mode is on it returns false without
        /// touching anything. modifs is only ever set to true here, never cleared.
        /// </summary>
        public bool putModifsCapteurIPX()
        {
            if (messageTimer != null) return false;
            bool rt = false;
            if (curGroupCapteurIPX != null && curGroup != null && curSite != null)
            {
                bool pList = false;
                if (capteurNameIPX.Text != curGroupCapteurIPX.name)
                {
                    curGroupCapteurIPX.name = capteurNameIPX.Text;
                    rt = true;
                    pList = true;
                }
                bool v = false;
                if (occupancyFlagButtonIPX.IsChecked == true)
                    v = true;
                bool m = myApp.getBitFromValue(curGroupCapteurIPX.Flags, 1);
                if (m != v)
                {
                    curGroupCapteurIPX.Flags = myApp.setValueFromBit(curGroupCapteurIPX.Flags, 1, v);
                    rt = true;
                }
                if (rt)
                {
                    curGroupCapteurIPX.modifs = rt;
                }
                // Only a name change rebinds the list, so the entry shows its new name; a flag
                // change alone leaves the list as it is.
                if (pList)
                {
                    doNotUpdateCapteurIPX = true;
                    capteurListeIPX.ItemsSource = null;
                    doNotUpdateCapteurIPX = true;
                    capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                    capteurListeIPX.SelectedItem = curGroupCapteurIPX;
                }
            }
            return rt;
        }
        /// <summary>
        /// Loads the selected IPX sensor into the controls and makes it the current one. With mode
        /// true, the name, room, id, IPX label and flag checkbox are rewritten only when the
        /// displayed name differs from the sensor's, so those controls keep their content
        /// otherwise. With no selection, the four text fields are cleared.
        /// </summary>
        public void metInfosCapteurIPX(bool mode)
        {
            capteur p = capteurListeIPX.SelectedItem as capteur;
            if (p != null)
            {
                CultureInfo frFR = new CultureInfo("fr-FR");
                curGroupCapteurIPX = p;
                switch(curGroupCapteurIPX.ctype)
                {
                    // Type 22 shows the state text: occupancy 1 is "Green", 2 is "Red" and 0 is
                    // "Unkn". Any other value leaves the previous text. All other types show
                    // occupancy as a checkbox that is checked only for 1.
                    case 22:
                        gridMovIPX.Visibility = Visibility.Hidden;
                        gridLumIPX.Visibility = Visibility.Visible;
                        if (curGroupCapteurIPX.occupancy == 1) stateLumIPXT.Text = "Green";
                        if (curGroupCapteurIPX.occupancy == 2) stateLumIPXT.Text = "Red";
                        if (curGroupCapteurIPX.occupancy == 0) stateLumIPXT.Text = "Unkn";
                        break;
                    default:
                        gridMovIPX.Visibility = Visibility.Visible;
                        gridLumIPX.Visibility = Visibility.Hidden;
                        if (curGroupCapteurIPX.occupancy == 1) occupancyIPXButton.IsChecked = true;
                        else occupancyIPXButton.IsChecked = false;
                        break;
                }
                // A date of 1900-01-01 means no reading and is shown as an empty field. Other
                // dates use a fixed pattern, so the culture affects only the digits, for example
                // "2020-03-04 05:06:07".
                if (curGroupCapteurIPX.occupancyDate != new DateTime(1900, 1, 1))
                {
                    occupancyIPXDateT.Text = curGroupCapteurIPX.occupancyDate.ToString("yyyy-MM-dd HH:mm:ss", frFR);
                }
                else
                {
                    occupancyIPXDateT.Text = "";
                }
                if (!mode || capteurNameIPX.Text != curGroupCapteurIPX.name)
                {
                    capteurNameIPX.Text = curGroupCapteurIPX.name;
                    capteurRoomNameIPX.Text = curGroupCapteurIPX.roomName;
                    capteurIDIPX.Text = curGroupCapteurIPX.id.ToString();
                    capteurIPX.Text = "";
                    // The IPX label is built only when both a port and an IPX800 name are set,
                    // with the same "I" or "O" prefix rule as in capteurChooseIPXClick.
                    if (curGroupCapteurIPX.ipx800Port != 0 && curGroupCapteurIPX.IPXName != "")
                    {
                        switch (curGroupCapteurIPX.ctype)
                        {
                            case 21:
                                capteurIPX.Text += "I";
                                break;
                            case 22:
                                capteurIPX.Text += "O";
                                break;
                        }
                        capteurIPX.Text += curGroupCapteurIPX.ipx800Port.ToString() + "/" + curGroupCapteurIPX.IPXName;
                    }
                    bool b = myApp.getBitFromValue(curGroupCapteurIPX.Flags, 1);
                    occupancyFlagButtonIPX.IsChecked = b;

                }
                return;
            }
            capteurNameIPX.Text = "";
            capteurRoomNameIPX.Text = "";
            capteurIDIPX.Text = "";
            capteurIPX.Text = "";
        }
        /// <summary>
        /// Room picker for the IPX list. It works like capteurRoomChooseClick, then reloads the
        /// controls from the reselected sensor.
        /// </summary>
        private void capteurRoomIPXChooseClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
            if (curGroupCapteurIPX != null && curSite != null && curSite.Rooms != null)
            {
                AskOneBookingV2RoomFromBat wnd = new AskOneBookingV2RoomFromBat(myApp.TELREVEX.getMessage(2262), curSite);
                wnd.Owner = Application.Current.MainWindow;
                wnd.ShowDialog();
                if (wnd.com == 0) return;
                curGroupCapteurIPX.roomID = wnd.com;
                curGroupCapteurIPX.modifs = true;
                for (int k = 0; k < curSite.Rooms.Count; k++)
                {
                    if (curSite.Rooms[k].id == wnd.com)
                    {
                        curGroupCapteurIPX.roomName = curSite.Rooms[k].name;
                        break;
                    }
                }
                putModifsCapteurIPX();
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.SelectedIndex = -1;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = null;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                capteurListeIPX.SelectedItem = curGroupCapteurIPX;
                metInfosCapteurIPX(false);
            }
        }
        /// <summary>
        /// Clears the room of the selected IPX sensor, saves the controls, and rebinds with the
        /// flag set again before each list change.
        /// </summary>
        private void capteurRoomIPXDeleteClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteurIPX();
            if (curGroupCapteurIPX != null)
            {
                capteurRoomNameIPX.Text = "";
                curGroupCapteurIPX.roomID = 0;
                curGroupCapteurIPX.roomName = "";
                curGroupCapteurIPX.modifs = true;
                putModifsCapteurIPX();
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.SelectedIndex = -1;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = null;
                doNotUpdateCapteurIPX = true;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype > 20);
                capteurListeIPX.SelectedItem = curGroupCapteurIPX;
            }
        }
        /// <summary>
        /// Same guard and same save-then-load order as capteurListeIPX_SelectionChanged, for the
        /// list with ctype below 20.
        /// </summary>
        private void capteurListe_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (doNotUpdateCapteur)
            {
                doNotUpdateCapteur = false;
                return;
            }
            putModifsCapteur();
            metInfosCapteur(false);
        }
        /// <summary>
        /// Copies the IEEE box, the name box and the flag checkbox into the current sensor and
        /// returns true if any changed. While refresh mode is on it returns false without changes.
        /// An IEEE or name change rebinds the list, since either can alter how the entry is shown.
        /// </summary>
        public bool putModifsCapteur()
        {
            if (messageTimer != null) return false;
            bool rt = false;
            if (curGroupCapteur != null && curGroup != null && curSite != null)
            {
                bool pList = false;
                bool mail = false;
                if (capteurIEEE.Text != curGroupCapteur.IEEE)
                {
                    curGroupCapteur.IEEE = capteurIEEE.Text;
                    pList = true;
                    rt = true;
                }
                if (capteurName.Text != curGroupCapteur.name)
                {
                    curGroupCapteur.name = capteurName.Text;
                    rt = true;
                    pList = true;
                }
                bool v = false;
                if (occupancyFlagButton.IsChecked == true)
                    v = true;
                bool m = myApp.getBitFromValue(curGroupCapteur.Flags, 1);
                if (m != v)
                {
                    curGroupCapteur.Flags = myApp.setValueFromBit(curGroupCapteur.Flags, 1, v);
                    rt = true;
                }

                if (rt)
                {
                    curGroupCapteur.modifs = rt;
                }

                if (pList)
                {
                    doNotUpdateCapteur = true;
                    capteurListe.ItemsSource = null;
                    doNotUpdateCapteur = true;
                    capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                    capteurListe.SelectedItem = curGroupCapteur;
                }
            }
            return rt;
        }
        /// <summary>
        /// Maps a raw battery reading to a percentage: 32 or more gives 100, 20 or less gives 0, 21
        /// gives 5, 31 gives 95, and 22 to 30 step by 10. Example: 27 gives 60 and 23 gives 20.
        /// </summary>
        public int getPCBattery(int num)
        {
            if (num >= 32) return 100;
            if (num <= 20) return 0;
            switch (num)
            {
                case 31: return 95;
                case 30: return 90;
                case 29: return 80;
                case 28: return 70;
                case 27: return 60;
                case 26: return 50;
                case 25: return 40;
                case 24: return 30;
                case 23: return 20;
                case 22: return 10;
                case 21: return 5;
            }
            return 0;
        }
        /// <summary>
        /// Loads the selected sensor into the controls. The IEEE box is always rewritten, while
        /// name, room, id and flag follow the same mode rule as metInfosCapteurIPX. Type 1 shows
        /// the colour state with its date. Other types show occupancy, its date and the battery.
        /// </summary>
        public void metInfosCapteur(bool mode)
        {
            capteur p = capteurListe.SelectedItem as capteur;
            if (p != null)
            {
                curGroupCapteur = p;
                capteurIEEE.Text = curGroupCapteur.IEEE;
                CultureInfo frFR = new CultureInfo("fr-FR");
                switch (curGroupCapteur.ctype)
                {
                    case 1:
                        gridMov.Visibility = Visibility.Hidden;
                        gridLum.Visibility = Visibility.Visible;
                        if (curGroupCapteur.occupancy == 1) stateLumT.Text = "Green";
                        if (curGroupCapteur.occupancy == 2) stateLumT.Text = "Red";
                        if (curGroupCapteur.occupancy == 0) stateLumT.Text = "Unkn";
                        if (curGroupCapteur.occupancyDate != new DateTime(1900, 1, 1))
                        {
                            stateDateT.Text = curGroupCapteur.occupancyDate.ToString("yyyy-MM-dd HH:mm:ss", frFR);
                        }
                        else
                        {
                            stateDateT.Text = "";
                        }

                        break;
                    default:
                        gridMov.Visibility = Visibility.Visible;
                        gridLum.Visibility = Visibility.Hidden;
                        if (curGroupCapteur.occupancy == 1) occupancyButton.IsChecked = true;
                        else occupancyButton.IsChecked = false;
                        if (curGroupCapteur.occupancyDate != new DateTime(1900, 1, 1))
                        {
                            occupancyDateT.Text = curGroupCapteur.occupancyDate.ToString("yyyy-MM-dd HH:mm:ss", frFR);
                        }
                        else
                        {
                            occupancyDateT.Text = "";
                        }
                        if (curGroupCapteur.batDate != new DateTime(1900, 1, 1))
                        {
                            batteryDateT.Text = curGroupCapteur.batDate.ToString("yyyy-MM-dd HH:mm:ss", frFR);
                        }
                        else
                        {
                            batteryDateT.Text = "";
                        }
                        // A battery value of 0 is shown as empty. Otherwise the raw value goes
                        // through getPCBattery, for example 29 becomes "80%".
                        if (curGroupCapteur.bat != 0)
                        {
                            batteryT.Text = getPCBattery(curGroupCapteur.bat).ToString() + "%";
                        }
                        else
                        {
                            batteryT.Text = "";
                        }
                        break;
                }
                if (!mode || capteurName.Text != curGroupCapteur.name)
                {
                    capteurName.Text = curGroupCapteur.name;
                    capteurRoomName.Text = curGroupCapteur.roomName;
                    capteurID.Text = curGroupCapteur.id.ToString();
                    bool b = myApp.getBitFromValue(curGroupCapteur.Flags, 1);
                    occupancyFlagButton.IsChecked = b;
                }
                return;
            }
            // With no selection, the text fields, the occupancy checkbox and the battery fields
            // are cleared; the flag checkbox and the state fields keep their values.
            capteurIEEE.Text = "";
            capteurName.Text = "";
            capteurRoomName.Text = "";
            capteurID.Text = "";
            occupancyButton.IsChecked = false;
            occupancyDateT.Text = "";
            batteryDateT.Text = "";
            batteryT.Text = "";
        }

        /// <summary>
        /// The LED buttons from here down all send command 10 with the selected IEEE and differ
        /// only in the parameter code and title. Success is the exact answer "0,OK", and any other
        /// text is shown in a message box.
        /// </summary>
        private void ledSwitchONClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "14", capteurIEEE.Text, "sending ON command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }

        private void ledSwitchOffClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "15", capteurIEEE.Text, "sending OFF command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }

        private void ledCycleClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "10", capteurIEEE.Text, "sending Cycle command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }
        private void ledRedClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "11", capteurIEEE.Text, "sending Red command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }

        private void ledGreenClickClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "12", capteurIEEE.Text, "sending Green command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }

        private void ledGetStateClick(object sender, RoutedEventArgs e)
        {
            string str = "";
            str = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "0", capteurIEEE.Text, "sending State command", false);
            if (str != "0,OK")
                MessageBox.Show(str);
        }

    }
}
