/*
 * Handles the list-editing actions of the specificOptions12V2 window: adding and deleting booking
 * elements (Liste1), rooms (Liste2) and capteurs (capteurListe), importing elements from an older
 * XML config, and switching the selected building. The current selection is held in shared fields:
 * curGroup for the element, curSite for the building, and curGroup1 and curGroupCapteur for the
 * room and the capteur. Before one of these is cleared or replaced, the matching putModifs method
 * is called while the field still points at the old item. Rebinding a list's ItemsSource fires
 * SelectionChanged, so a doNotUpdate flag is set first to make that handler skip. Deleted items
 * with a non-zero id are queued in the deleted lists rather than just dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WinInterop = System.Windows.Interop;
using System.Xml.Serialization;
using System.Linq;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificOptions12V2.xaml
    /// </summary>
    public partial class specificOptions12V2 : Window
    {
        private void ledBlueClick(object sender, RoutedEventArgs e)
        {
            String message = "";
            // sendCommande returns "0,OK" on success, and any other text is shown to the user.
            // With no building selected, server id 0 is sent. The target is the IEEE address typed
            // in capteurIEEE. ledWhiteClick differs only in sending "17" instead of "16".
            message = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "16", capteurIEEE.Text, "sending Blue command", false);
            if (message != "0,OK") System.Windows.MessageBox.Show(message);
        }

        private void ledWhiteClick(object sender, RoutedEventArgs e)
        {
            String message = "";
            message = sendCommande((curSite != null ? curSite.domoticServerID : 0), 10, "17", capteurIEEE.Text, "sending White command", false);
            if (message != "0,OK") System.Windows.MessageBox.Show(message);
        }
        
        private void capteurAddClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            if (curGroup != null && curSite != null && curSite.capteurs != null) 
            {
                // putModifsCapteur runs while curGroupCapteur still refers to the old capteur. The
                // field is cleared only afterwards.
                putModifsCapteur();
                capteur cap = new capteur();
                cap.Name    = "New Capteur";
                cap.modifs  = true;
                curSite.capteurs.Add(cap);
                curGroupCapteur = null;
                
                // Setting ItemsSource to null first forces a full rebuild. This list shows only
                // capteurs with ctype below 20, while capteurListeIPX gets those above 20, so a
                // capteur whose ctype is exactly 20 is in neither list.
                capteurListe.ItemsSource = null;
                capteurListe.Focus();
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype<20);
                capteurListe.SelectedItem = cap;
                capteurListe.ScrollIntoView(capteurListe.SelectedItem);
            
            }
        }

        private void capteurDeleteClick(object sender, RoutedEventArgs e)
        {
            stopRefreshCapteur();
            capteur cap = capteurListe.SelectedItem as capteur;
            if (cap != null && curSite != null)
            {
                // The index is taken from the filtered list before removal, so the neighbour that
                // slides into that slot can be selected afterwards.
                int ind = capteurListe.Items.IndexOf(cap);
                curGroupCapteur = null;
                curSite.capteurs.Remove(cap);
                // Only capteurs with a non-zero id are recorded in deletedCapteurs. A capteur with
                // id 0 is just dropped from the list.
                if (cap.id != 0)
                {
                    curSite.deletedCapteurs.Add(cap.id);   
                }

                doNotUpdateCapteur = true;
                capteurListe.ItemsSource = null;
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                capteurListe.Focus();

                int c = capteurListe.Items.Count;


                // The same index is kept if it still exists, otherwise the last item is taken.
                // With three capteurs and index 2 deleted, c is 2, which is not greater than 2, so
                // Items[1] is selected. Deleting index 0 leaves c = 2 > 0 and selects the former
                // second item. With no capteur left, the capteur fields are cleared.
                if (c > 0)
                {
                    if (c > ind)
                    {
                        capteurListe.SelectedItem = capteurListe.Items[ind];
                    }else
                    {
                        capteurListe.SelectedItem = capteurListe.Items[c-1];
                    }
                }
                else
                {
                    clearAllCapteur();
                }
            }
        }
        





        /// <summary>
        /// Creates a booking element named "New File" and selects it. If an element is being
        /// edited, its pending room, capteur and IPX edits are saved first, then the element itself
        /// with putModifs(true). After that, the current element and building are cleared.
        /// </summary>
        private void Nouevau_Click(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                putModifs1();
                putModifsCapteur();
                putModifsCapteurIPX();
                curGroup1 = null;
                curGroupCapteur = null;
                putModifs(true); 
                curGroup = null;
                curSite = null;
            }

            TELREVEXBookingElt Nouveauelt =new TELREVEXBookingElt();
            Nouveauelt.Name = "New File";
            // In mode 1 the element starts at the user's starting level, stored in Param2 as a
            // string, and is marked active. Liste1_SelectionChanged ignores inactive elements in
            // mode 1 while firstTime is set, so without isActive the new element would not be
            // taken up.
            if (mode == 1)
            {
                Nouveauelt.Param2 = myApp.myTELREVEXUser.startingLevel.ToString();
                attribuerSchedulerLevelText.Text = myApp.sll[myApp.myTELREVEXUser.startingLevel].fullName;
                Nouveauelt.isActive = true;
            }else
            {
                 attribuerSchedulerLevelText.Text = "";
            }
            
            p.TELREVEXBookingElts.Add(Nouveauelt);
            curSite=null;

            doNotUpdate1 = true;
            doNotUpdateCapteur = true;
            doNotUpdate2 = true;
            doNotUpdateBat = true;
            // Assigning null to ItemsSource can fire SelectionChanged, and Liste1_SelectionChanged
            // clears doNotUpdate1 after skipping once. The flags are therefore set again before
            // the list is rebound to the same collection.
            Liste1.ItemsSource = null;
            Liste1.Focus();
            doNotUpdate1 = true;
            doNotUpdateCapteur = true;
            doNotUpdate2 = true;
            doNotUpdateBat = true;
            Liste1.ItemsSource = p.TELREVEXBookingElts;
            // The flags are cleared before the new element is selected, so Liste1_SelectionChanged
            // runs in full for it.
            doNotUpdate1 = false;
            doNotUpdateCapteur = false;
            doNotUpdate2 = false;
            doNotUpdateBat = false;
            Liste1.SelectedItem = Nouveauelt;
            Liste1.ScrollIntoView(Liste1.SelectedItem);
        }

        /// <summary>
        /// Imports booking elements from the older XML config at a fixed relative path and appends
        /// them to p.TELREVEXBookingElts, keeping the existing elements. After a Yes confirmation,
        /// current edits are saved and all selection fields cleared. The file is then parsed, each
        /// element is converted, and the window finishes through clickOK and Close.
        /// </summary>
        private void importV1Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult res = myApp.TELREVEXMessageBox("Are you sure? cannot reverse this action.", myApp.TELREVEX.getMessage(17));
            if (res != MessageBoxResult.Yes) return;

            String filePath = @"prive\dotnet\TELREVEXBooking\config.xml";
            String xmlC = myApp.loadFile(filePath,2,false,1);
            // An empty string from loadFile means nothing was read, and the import does nothing.
            if (xmlC != "")
            {
                putModifs1();
                putModifsCapteur();
                putModifsCapteurIPX();
                putModifs(false); 
                curGroup = null;
                curGroupCapteur = null;
                curGroupCapteurIPX = null;
                curSite = null;
                curGroup1 = null;
                try
                {
                    TELREVEXBookingParam param = new TELREVEXBookingParam();
                    param = param.loadFromString(xmlC);
                    // A null result from loadFromString is logged, and the window closes without
                    // adding any element.
                    if (param == null)
                    {
                        myApp.TELREVEX.AjouteDebug("cannot load " + filePath);
                        Close();
                    }
                    else
                    {
                        // merge TELREVEXBookingElt
                        if (param.TELREVEXBookingElts != null && param.TELREVEXBookingElts.Count > 0)
                        {
                            for (int z = 0; z < param.TELREVEXBookingElts.Count; z++)
                            {
                                TELREVEXBookingElt  o = param.TELREVEXBookingElts[z].copie();
                                // The single url field is filled from the mode's own field: modes
                                // 0 and 3 use googleKey, 1 uses exchange2010URL, 2 uses requeaURL
                                // and 4 uses grrURL. Any other mode leaves url as copied. Mode 2
                                // also relabels nomURL.
                                switch (o.mode)
                                {
                                    case 0:
                                        o.url = o.googleKey;
                                        break;
                                    case 1:
                                        o.url = o.exchange2010URL;
                                        break;
                                    case 2:
                                        nomURL.Text = "requea URL";
                                        o.url = o.requeaURL;
                                        break;
                                    case 3:
                                        o.url = o.googleKey;
                                        break;
                                    case 4:
                                        o.url = o.grrURL;
                                        break;
                                    default:
                                        break;

                                }
                                // A non-empty cryptedPassword replaces password. The same rule is
                                // applied to each copied room below.
                                if (o.cryptedPassword != "") o.password = o.cryptedPassword;
                                // Rooms that the older format held directly on the element are
                                // copied into one new building per element. In this window, the
                                // rooms shown for an element come from its Batiments.
                                Batiment bat = new Batiment();
                                bat.name = "New imported Batiment";
                                
                                if (param.TELREVEXBookingElts[z].Rooms != null && param.TELREVEXBookingElts[z].Rooms.Count>0)
                                {
                                    for (int zz = 0; zz < param.TELREVEXBookingElts[z].Rooms.Count; zz++)
                                    {
                                        Room r = param.TELREVEXBookingElts[z].Rooms[zz].copie();
                                        if (r.cryptedPassword != "") r.password = r.cryptedPassword;
                                        bat.Rooms.Add(r);
                                    }
                                }
                                o.Batiments.Add(bat);
                                p.TELREVEXBookingElts.Add(o);
                            }
                        }
                        // All update flags are set before clickOK and Close, so selection handlers
                        // skip any changes made during them.
                        doNotUpdate1 = true;
                        doNotUpdateCapteur = true;
                        doNotUpdate2 = true;
                        doNotUpdateBat = true;
                        clickOK();
                        Close();
                    }
                }
                catch (Exception xx)
                {
                    // An exception while parsing or converting is only logged. The window stays
                    // open, and any elements already appended remain in the list.
                    myApp.TELREVEX.AjouteDebug("!!!!!! error:" + xx.Message.ToString());
                }
            }
        }

        private void statsClick(object sender, RoutedEventArgs e)
        {
            // curSite may be null here and is passed as is to the stats window, which is shown
            // modally over the main window.
            specificOptions12V2Stats a = new specificOptions12V2Stats(curSite);
            a.Owner = Application.Current.MainWindow;
            a.ShowDialog();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            TELREVEXBookingElt sel = Liste1.SelectedItem as TELREVEXBookingElt;
            if (sel != null)
            {
                // Deleting the only element asks for confirmation with message 2260. On Yes, the
                // element is removed, a non-zero id is recorded in deletedBookingElts, clickOK is
                // called and the window closes.
                if (p.TELREVEXBookingElts.Count==1)
                {
                    System.Windows.MessageBoxResult result = myApp.TELREVEXMessageBox(myApp.TELREVEX.getMessage(2260), myApp.TELREVEX.getMessage(17));
                    if (result == System.Windows.MessageBoxResult.Yes)
                    {
                        curGroup = null;
                        curGroup1 = null;
                        curSite = null;
                        p.TELREVEXBookingElts.Remove(sel);
                        if (sel.idBElt != 0)
                        {
                            p.deletedBookingElts.Add(sel.idBElt);
                        }
                        clickOK();
                        Close();
                        return;
                    }
                }

                // Pending room, capteur and IPX edits are saved while their current fields still
                // point at the old items, and those fields are cleared afterwards.
                putModifs1();
                curGroup1 = null;
                putModifsCapteur();
                putModifsCapteurIPX();
                curGroupCapteur = null;
                curGroupCapteurIPX = null;
                
                
                int ind = Liste1.Items.IndexOf(sel);
                curGroup = null;
                curSite = null;
                curGroup1 = null;
                p.TELREVEXBookingElts.Remove(sel);
                if (sel.idBElt != 0)
                {
                    p.deletedBookingElts.Add(sel.idBElt);
                }
                // doNotUpdate1 is set again after the null assignment because a skipped
                // SelectionChanged clears it. It is cleared afterwards so that the selection below
                // runs Liste1_SelectionChanged in full.
                doNotUpdate1 = true;
                Liste1.ItemsSource = null;
                doNotUpdate1 = true;
                Liste1.ItemsSource = p.TELREVEXBookingElts;
                Liste1.Focus();
                doNotUpdate1 = false;
                int c = p.TELREVEXBookingElts.Count;
                

                // The selection rule matches capteur deletion: the same index if it still exists,
                // else the last element. With no element left, every pane is cleared.
                if (c > 0)
                {
                    if (c > ind)
                    {
                        Liste1.SelectedItem = Liste1.Items[ind];
                    }
                    else
                    {
                        Liste1.SelectedItem = Liste1.Items[c - 1];
                    }
                }
                else
                {
                    clearAll0();
                    clearAllCapteur();
                    clearAll();
                }
            }
        }





        /// <summary>
        /// Adds a "New Room" to the current building and selects it, which requires an element and
        /// a building with a room list. Room edits are saved before curGroup1 is cleared.
        /// </summary>
        private void Nouevau1_Click(object sender, RoutedEventArgs e)
        {
            if (curGroup != null && curSite != null && curSite.Rooms != null)
            {
                putModifs1();
                Room Nouveauelt = new Room();
                Nouveauelt.Name = "New Room";
                Nouveauelt.modifs = true;
                curSite.Rooms.Add(Nouveauelt);
                curGroup1 = null;
                Liste2.ItemsSource = null;
                Liste2.Focus();
                Liste2.ItemsSource = curSite.Rooms;
                Liste2.SelectedItem = Nouveauelt;
                Liste2.ScrollIntoView(Liste2.SelectedItem);

            }
        }
        

        /// <summary>
        /// Deletes the selected room from the current building and queues a non-zero id in
        /// deletedRooms. It then reselects by the same rule as the other delete handlers: deleting
        /// index 1 of 2 leaves c = 1, which is not greater than 1, so Items[0] is selected.
        /// </summary>
        private void Delete1_Click(object sender, RoutedEventArgs e)
        {
            Room sel = Liste2.SelectedItem as Room;
            if (sel != null && curSite != null)
            {
                int ind = Liste2.Items.IndexOf(sel);
                curGroup1 = null;
                curSite.Rooms.Remove(sel);
                if (sel.id != 0)
                {
                    curSite.deletedRooms.Add(sel.id);
                }
                doNotUpdate2 = true;
                Liste2.ItemsSource = null;
                Liste2.ItemsSource = curSite.Rooms;
                Liste2.Focus();

                int c = curSite.Rooms.Count;


                if (c > 0)
                {
                    if (c > ind)
                    {
                        Liste2.SelectedItem = Liste2.Items[ind];
                    }
                    else
                    {
                        Liste2.SelectedItem = Liste2.Items[c - 1];
                    }
                }
                else
                {
                    clearAll();
                }
            }
        }
        /// <summary>
        /// Rebuilds the building combobox from curGroup.Batiments, and curGroup must be set. With
        /// first false, it remembers the selected name and reselects it after the rebuild. With
        /// first true, it loads buildings if needed and selects the first one.
        /// </summary>
        public void updateBatimentsList(bool first)
        {
            String previousSel = "";
            int previousSelInd = -1;

            // keep track of previous selection
            if (!first)
            {
                if (bat != null)
                    if (batiments.SelectedIndex != -1)
                        if (batiments.SelectedIndex < bat.Count)
                        {
                            previousSel = bat[batiments.SelectedIndex];
                        }
            }
            else
            { 
                // try to load batiments
                if (!curGroup.loaded)
                {
                    // Buildings are read from SQL only once per element, guarded by loaded. A null
                    // result becomes an empty list, and an empty list gets a "New Batiment", so a
                    // freshly loaded element always has at least one building.
                    curGroup.Batiments = myApp.getBatimentSQL(curGroup.idBElt);
                    if (curGroup.Batiments == null) curGroup.Batiments = new List<Batiment>();
                    if (curGroup.Batiments.Count == 0)
                    {
                        Batiment site = new Batiment();
                        site.name = "New Batiment";
                        curGroup.Batiments.Add(site);
                    }
                    curGroup.loaded = true;
                }
            }

            // update combobox batiments.ItemsSource
            bat = new List<String>();
            // bat holds only names, in the same order as curGroup.Batiments, so a combobox index
            // is also an index into Batiments.
            if (curGroup.Batiments != null && curGroup.Batiments.Count > 0 )
            {
                for (int z = 0; z < curGroup.Batiments.Count; z++)
                {
                    bat.Add(curGroup.Batiments[z].name);
                }
            }
            // doNotUpdateBat is set around the rebind so batiments_SelectionChanged returns early
            // for the intermediate selection changes.
            doNotUpdateBat = true;
            batiments.ItemsSource = null;
            doNotUpdateBat = true;
            batiments.ItemsSource = bat;

            // select previous selection or 0.
            previousSelInd = 0;
            // Reselection is by name, and the first building with the remembered name wins. With
            // one building or no match, index 0 is used.
            if (previousSel != "" && bat.Count > 1)
            {
                for (int z = 0; z < bat.Count; z++)
                {
                    if (bat[z] == previousSel)
                    {
                        previousSelInd = z;
                        break;
                    }
                }
            }
            // The flag is cleared before SelectedIndex is set, so batiments_SelectionChanged runs
            // and loads the chosen building.
            doNotUpdateBat = false;
            batiments.SelectedIndex = previousSelInd;
        }
        
        private void batimentsClick(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                // After the modal dialog on curGroup closes, pending edits are saved. The building
                // list is then rebuilt, keeping the earlier selection by name when it is still
                // present.
                batimentsOptions a = new batimentsOptions(curGroup);
                a.Owner = Application.Current.MainWindow;
                a.ShowDialog();
                putModifs1();
                curGroup1 = null;
                putModifsCapteur();
                putModifsCapteurIPX();
                curGroupCapteur = null;
                curGroupCapteurIPX = null;
                updateBatimentsList(false);
            }
        }






        /// <summary>
        /// Copies display names onto the capteurs of curSite. A non-zero roomID is looked up in
        /// curSite.Rooms and a non-zero ipx800ID in curSite.IPX800s, taking the first item with
        /// that id. When nothing matches, the earlier roomName or IPXName is left unchanged.
        /// curSite must be set.
        /// </summary>
        private void updateCapteursAssociatedRooms()
        {
            if (curSite.capteurs != null && curSite.capteurs.Count > 0)
            {
                for (int z = 0; z < curSite.capteurs.Count; z++)
                {
                    if (curSite.capteurs[z].roomID != 0)
                    {
                        for (int z1 = 0; z1 < curSite.Rooms.Count; z1++)
                        {
                            if (curSite.Rooms[z1].id == curSite.capteurs[z].roomID)
                            {
                                curSite.capteurs[z].roomName = curSite.Rooms[z1].name;
                                break;
                            }
                        }
                    }
                    if (curSite.capteurs[z].ipx800ID != 0)
                    {
                        for (int z1 = 0; z1 < curSite.IPX800s.Count; z1++)
                        {
                            if (curSite.IPX800s[z1].id == curSite.capteurs[z].ipx800ID)
                            {
                                curSite.capteurs[z].IPXName = curSite.IPX800s[z1].name;
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void batiments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // stopRefreshCapteur runs even when doNotUpdateBat suppresses the rest of the handler.
            stopRefreshCapteur();
            if (doNotUpdateBat) return;
            // Before the building changes, room, capteur and IPX edits are saved. All three lists
            // are then emptied with their flags set, so their handlers skip the clearing.
            putModifs1();
            curGroup1 = null;
            doNotUpdate2 = true;
            Liste2.ItemsSource = null;
            Liste2.SelectedIndex=-1;

            putModifsCapteur();
            putModifsCapteurIPX();
            curGroupCapteur = null;
            curGroupCapteurIPX = null;
            doNotUpdateCapteur = true;
            capteurListe.ItemsSource = null;
            capteurListe.SelectedIndex = -1;
            doNotUpdateCapteurIPX = true;
            capteurListeIPX.ItemsSource = null;
            capteurListeIPX.SelectedIndex = -1;
            // With no buildings, curSite keeps its previous value and the lists stay empty.
            if (curGroup.Batiments.Count == 0) return;
            // A SelectedIndex of -1 falls back to the first building.
            int index = 0;
            if (!(batiments.SelectedIndex == -1))
            {
                index = batiments.SelectedIndex;
            }

            curSite = curGroup.Batiments[index];
            curSite.metArgument();
            
            doNotUpdate2 = false;
            Liste2.ItemsSource = curSite.Rooms;
            if (curSite.Rooms == null || curSite.Rooms.Count == 0) clearAll();
            // Room and IPX names are resolved before the capteur lists are bound, so the rows show
            // current names.
            updateCapteursAssociatedRooms();


            if (curSite.capteurs == null || curSite.capteurs.Count==0)
            {
                clearAllCapteur();
            }
            else
            {
                doNotUpdateCapteur = false;
                // The same curSite.capteurs list is split: ctype below 20 goes to capteurListe and
                // ctype above 20 goes to capteurListeIPX.
                capteurListe.ItemsSource = curSite.capteurs.FindAll(x => x.ctype < 20);
                doNotUpdateCapteurIPX = false;
                capteurListeIPX.ItemsSource = curSite.capteurs.FindAll(x => x.ctype>20);
            }
        }

        private void Liste1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // While firstTime is set in mode 1, selecting an inactive element is ignored entirely,
            // and doNotUpdate1 is not consumed in that case.
            if (firstTime)
            {
                if (mode == 1)
                {
                    TELREVEXBookingElt curItem = Liste1.SelectedItem as TELREVEXBookingElt;
                    if (curItem != null && !curItem.isActive)
                    {
                        return;
                    }
                }
            }
            // doNotUpdate1 works once: when it is set, this call is skipped and the flag is
            // cleared, so the next selection change is handled.
            if (doNotUpdate1)
            {
                doNotUpdate1 = false;
            }
            else
            {
                // Room, capteur, IPX and element edits are saved while the current fields still
                // hold the old selection, and only then is metInfos called.
                putModifs1();
                curGroup1 = null;
                putModifsCapteur();
                putModifsCapteurIPX();
                curGroupCapteur = null;
                curGroupCapteurIPX = null;
                putModifs(false);
                metInfos();
            }
        }
    }
}
