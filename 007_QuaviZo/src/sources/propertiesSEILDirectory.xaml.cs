/*
 * Edits one media item in a WPF property page: its name, title, thumbnail, option flags, size
 * limits, access rights, upload users and the devices it is synchronised to. Page_Loaded reads the
 * item from myApp.wTVTProperties.objectEcranParam, fills the controls and keeps a serialized
 * snapshot in oldMeiS. updateParams writes the controls back into mei, serializes it again and
 * saves it through myApp only when that text differs from the snapshot, then refreshes the
 * snapshot. Most click handlers open a modal dialog, change mei or one of the lists bound to it,
 * and then call updateParams or updateList. The static selIndex keeps the chosen tab across every
 * instance of the page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Globalization;

namespace QuaviZo.sources
{
    public partial class PropertiesSEILDirectory : CustomPage
    {
        /// <summary>
        /// Stays 0 while Page_Loaded fills the controls and becomes 1 at its end, so that
        /// mySelectionChanged ignores tab changes made during loading.
        /// </summary>
        public int modeRun = 0;

        App myApp;
        /// <summary>
        /// Exposed for XAML bindings through the DataContext set in the constructor; TC holds the
        /// counter of the item shown, or 0 before one is loaded.
        /// </summary>
        public newThumb ID { get; set; }

        /// <summary>
        /// Serialized form of mei as last loaded or saved; updateParams compares the current
        /// serialization with it to decide whether anything needs saving.
        /// </summary>
        public string oldMeiS = "";

        public string oldTitle = "";
        public string filename = null;
        public VignetteEmissionListe vl = new VignetteEmissionListe();
        /// <summary>
        /// Static, so the tab index chosen on one instance of the page is restored by the next
        /// Page_Loaded.
        /// </summary>
        static int selIndex;
        static int thumbnailId;
        static int thumbnailType;

        public MediaItems mei;
        /// <summary>
        /// Separate copy of mei made by a serialize and deserialize round trip, so edits to mei do
        /// not reach it.
        /// </summary>
        public MediaItems oldMei;
        public PropertiesSEILDirectory()
        {
            modeRun = 0;
            InitializeComponent();
            myApp = Application.Current as App;
            ID = new newThumb();
            // Binding the page to itself lets the XAML bind to its public properties, such as ID.
            this.DataContext = this;
        }


        /// <summary>
        /// Devices shown in listUser1, rebuilt by updateList from mei.listeDiffuseurs.
        /// </summary>
        private List<everyWhereDatasIran> myListeComputer = null;
        /// <summary>
        /// Upload users parsed from mei.descriptionRTF; updateParams writes them back into that
        /// field in the same format.
        /// </summary>
        private List<TVTUploaderUser> userl = null;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            myListeComputer = new List<everyWhereDatasIran>();

            // Runs before the item is read, so myApp knows which page is open before any control
            // is filled.
            myApp.getWMainPage(this, EventArgs.Empty);
            oldMeiS = "";
            mei = null;
            oldMei = null;
            oldTitle = null;
            ID.TC = 0;

            
            // The item is handed over through the shared properties object; if it is not a
            // MediaItems, mei stays null and the whole block below is skipped.
            mei = myApp.wTVTProperties.objectEcranParam as MediaItems;
            if (mei != null)
            {
                mei.putArgument();
                // Each type value shows at most one admin button: 1 for statistics, 5 for database
                // transform, 0 for design check, 4 for the second design transform.
                if (myApp.checkAdmin())
                {
                    if (mei.type == 1) MediaStats.Visibility = System.Windows.Visibility.Visible;
                    if (mei.type == 5) transformeDatabases.Visibility = System.Windows.Visibility.Visible;
                    if (mei.type == 0) transformeDesigns.Visibility = System.Windows.Visibility.Visible;
                    if (mei.type == 4) transformeEDesigns.Visibility = System.Windows.Visibility.Visible;

                }

                userl = new List<TVTUploaderUser>();
                try
                {
                    // descriptionRTF holds users as name,email pairs joined by '$'; for example
                    // "n1,e1$n2,e2" gives two users. updateParams rebuilds the string in the same
                    // format.
                    if (mei.descriptionRTF != "")
                    {
                        string[] u = mei.descriptionRTF.Split('$');
                        if (u.Length != 0)
                        {
                            for (int ieu = 0; ieu < u.Length; ieu++)
                            {
                                string[] v = u[ieu].Split(',');
                                TVTUploaderUser uu = new TVTUploaderUser();
                                uu.name = v[0];
                                // A part without a comma has no v[1], so the exception is caught
                                // below and parsing stops, keeping the users already added.
                                uu.email = v[1];
                                userl.Add(uu);
                            }
                        }
                    }

                }
                catch { }

                // Both tabs stay hidden unless the item is of type 1 and the user passes the check
                // below; updateList can still show tabProperties3 later when diffusers exist.
                tabProperties3.Visibility = System.Windows.Visibility.Hidden;
                tabProperties6.Visibility = System.Windows.Visibility.Hidden;
                if (mei.type == 1)
                {
                    // Passes for the master admin, or for a logged-in user with bit 1 set in flag
                    // or a non-zero entry at index 41 of R.rights; the same test guards the size
                    // and extension fields in updateParams.
                    if (myApp.masterAdmin || (myApp.myTVTUser != null && ((myApp.myTVTUser.flag & 1) == 1 || myApp.myTVTUser.R.rights[41] != 0)))
                    {
                        tabProperties6.Visibility = System.Windows.Visibility.Visible;
                        tabProperties3.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // The snapshot is taken after putArgument and before any edit, so updateParams
                // saves only when the user changed something.
                oldMeiS = myApp.TVT.SerializeObject(mei);

                oldMei =new MediaItems();
                oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei); 

                ID.TC = mei.compteur;
                levelID.Text = "ID=" + mei.compteur.ToString();
                videoName.Text = mei.name;
                title.Text = mei.title;
                thumbnail.Text = mei.description;

                // Each checkbox mirrors one bit of var1: 0x400 crypt, 0x800 copy web access,
                // 0x1000 attached web access, 0x2000 and 0x4000 the two visibility options, 0x8000
                // legal document, 0x10000 licences, 0x20000 diffusion management, 0x40000 video
                // transcoding.
                if ((mei.var1 & 0x400) == 0x400) checkBoxCrypt.IsChecked = true; else checkBoxCrypt.IsChecked = false;
                if ((mei.var1 & 0x800) == 0x800) copyWebAccess.IsChecked = true; else copyWebAccess.IsChecked = false;

                if ((mei.var1 & 0x2000) == 0x2000) visibleWebAccess.IsChecked = true; else visibleWebAccess.IsChecked = false;

                if ((mei.var1 & 0x4000) == 0x4000) visibleWebAccess2.IsChecked = true; else visibleWebAccess2.IsChecked = false;

                if ((mei.var1 & 0x8000) == 0x8000) legalDoc.IsChecked = true; else legalDoc.IsChecked = false;

                string filedoc1 = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
                // The licences option is offered only when that file exists locally; otherwise the
                // box is hidden and updateParams keeps the stored 0x10000 bit as it was.
                if (!System.IO.File.Exists(filedoc1))
                {
                    LicencesDir.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    if ((mei.var1 & 0x10000) == 0x10000) LicencesDir.IsChecked = true; else LicencesDir.IsChecked = false;
                }

                if ((mei.var1 & 0x20000) == 0x20000) gestionDiff.IsChecked = true; else gestionDiff.IsChecked = false;

                if ((mei.var1 & 0x40000) == 0x40000) transcoderVideos.IsChecked = true; else transcoderVideos.IsChecked = false;

                if ((mei.var1 & 0x1000) == 0x1000) allowAttachedWebAccess.IsChecked = true; else allowAttachedWebAccess.IsChecked = false;

                if (myApp.masterAdmin || (myApp.myTVTUser != null && ((myApp.myTVTUser.flag & 1) == 1 || myApp.myTVTUser.R.rights[41] != 0)))
                {
                    if (mei.type == 1)
                    {
                        try
                        {
                            lastML.Visibility = System.Windows.Visibility.Visible;
                            lastM.Visibility = System.Windows.Visibility.Visible;
                            maxWidthL.Visibility = System.Windows.Visibility.Visible;
                            maxHeightL.Visibility = System.Windows.Visibility.Visible;
                            maxWidth.Visibility = System.Windows.Visibility.Visible;
                            maxHeight.Visibility = System.Windows.Visibility.Visible;

                            extension.Visibility = System.Windows.Visibility.Visible;
                            extensionL.Visibility = System.Windows.Visibility.Visible;

                            title.Visibility = System.Windows.Visibility.Visible;
                            titleT.Visibility = System.Windows.Visibility.Visible;

                            thumbnail.Visibility = System.Windows.Visibility.Visible;
                            thumbnailT.Visibility = System.Windows.Visibility.Visible;
                            thumbnailButton.Visibility = System.Windows.Visibility.Visible;

                            int dimension;
                            try
                            {
                                CultureInfo cif = new CultureInfo("fr-FR");
                                // The date is shown as day/month/year with a 24-hour time, for
                                // example 05/03/2024 14:07:09; a failed format leaves the box
                                // unchanged.
                                lastM.Text = mei.lastModified.ToString("dd/MM/yyyy HH:mm:ss", cif);
                            }
                            catch { }
                            

                            dimension = mei.sizex;
                            // A stored size of 0 leaves the box as it is, and updateParams reads a
                            // blank or unparsable box back as 0.
                            if (dimension != 0)
                            {
                                maxWidth.Text = dimension.ToString();
                            }

                            dimension = mei.sizey;
                            if (dimension != 0)
                            {
                                maxHeight.Text = dimension.ToString();
                            }

                            extension.Text = mei.condSEI;

                        }
                        catch { }
                    }
                }

            }

            try
            {
                // When mei is null this access throws, so the message is stored in myApp.errorC
                // and the lists stay unbound.
                listUser.ItemsSource = mei.slRightL;

                listUser2.ItemsSource = userl;
            }
            catch (Exception ex) { myApp.errorC = "Exception:" + ex.Message.ToString(); }

            // Fills the device list after mei is known; it has to run before modeRun is set to 1.
            updateList();

            // Restores the tab chosen last time; modeRun is still 0, so mySelectionChanged does
            // not write the index back.
            myTabControl.SelectedIndex = selIndex;

            modeRun = 1;

        }

        /// <summary>
        /// Copies the controls into mei and saves the item through myApp when its serialized form
        /// has changed. Most handlers below call it to persist their change at once.
        /// </summary>
        public void updateParams()
        {
            if (mei != null)
            {
                int oldFlags = mei.var1;

                // var1 is rebuilt from scratch, so only the bits handled below survive. For
                // example, with only crypt and legal document checked the result is 0x400 + 0x8000
                // = 0x8400.
                mei.var1 = 0;
                if (checkBoxCrypt.IsChecked == true)
                {
                    mei.var1 += 0x400;
                }

                if (copyWebAccess.IsChecked == true)
                {
                    mei.var1 += 0x800;
                }

                if (allowAttachedWebAccess.IsChecked == true)
                {
                    mei.var1 += 0x1000;
                }

                if (visibleWebAccess.IsChecked == true)
                {
                    mei.var1 += 0x2000;
                }

                if (visibleWebAccess2.IsChecked == true)
                {
                    mei.var1 += 0x4000;
                }

                if (legalDoc.IsChecked == true)
                {
                    mei.var1 += 0x8000;
                }


                if (gestionDiff.IsChecked == true)
                {
                    mei.var1 += 0x20000;
                }


                if (transcoderVideos.IsChecked == true)
                {
                    mei.var1 += 0x40000;
                }


                string filedoc1 = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
                if (!System.IO.File.Exists(filedoc1))
                {
                    // Without the local file the licences box is hidden, so the previous bit is
                    // carried over from oldFlags and not read from the control.
                    if ((oldFlags & 0x10000) == 0x10000)
                    {
                        mei.var1 += 0x10000;
                    }
                }
                else
                {
                    if (LicencesDir.IsChecked == true)
                    {
                        mei.var1 += 0x10000;
                    }
                }

                if (myApp.masterAdmin || (myApp.myTVTUser != null && ((myApp.myTVTUser.flag & 1) == 1 || myApp.myTVTUser.R.rights[41] != 0)))
                {
                    if (mei.type == 1)
                    {
                        try
                        {

                            // com becomes 1 when either size changed, and only then is resMax.txt
                            // rewritten.
                            int com = 0;
                            int tyTom = 0;

                            try
                            {
                                // A blank or non-numeric width parses as 0. For example, "1920"
                                // when sizex is 0 sets sizex to 1920 and com to 1.
                                tyTom = int.Parse(maxWidth.Text);
                                
                            }
                            catch { }

                            if (tyTom != mei.sizex)
                            {
                                com = 1;
                                mei.sizex = tyTom;
                            }

                            tyTom = 0;
                            try
                            {
                                tyTom = int.Parse(maxHeight.Text);

                            }
                            catch { }

                            if (tyTom != mei.sizey)
                            {
                                com = 1;
                                mei.sizey = tyTom;
                            }

                            if (mei.condSEI != extension.Text)
                            {
                                mei.condSEI = extension.Text;
                                string xnieiu;

                                // Level 0 items write to Videos\temp; other items write to a temp
                                // folder under the path myApp.getFullName builds from the counter.
                                if (mei.level == 0)
                                {
                                    xnieiu = "Videos\\temp\\extension.txt";
                                }
                                else
                                {
                                    xnieiu = myApp.getFullName(mei.compteur, true, true);
                                    xnieiu = "Videos\\" + xnieiu + "\\temp\\extension.txt";
                                }
                                myApp.saveFile(xnieiu, 0, mei.condSEI, 1);
                            }

                            if (com == 1)
                            {
                                // Written as "width,height", for example "1920,0" when only the
                                // width is set.
                                string resolution = mei.sizex.ToString() + "," + mei.sizey.ToString();
                                string resFileName;

                                if (mei.level == 0)
                                {
                                    resFileName = "Videos\\temp\\resMax.txt";
                                }
                                else
                                {
                                    resFileName = myApp.getFullName(mei.compteur, true, true);
                                    resFileName = "Videos\\" + resFileName + "\\temp\\resMax.txt";
                                }
                                myApp.saveFile(resFileName, 0, resolution, 1);
                            }

                        }
                        catch { }
                    }
                }

                // An empty or null user list clears descriptionRTF, so deleting every upload user
                // is saved as well.
                if (userl != null && userl.Count > 0)
                {
                    string xmlu = "";
                    for (int w = 0; w < userl.Count; w++)
                    {
                        if (xmlu == "") xmlu = userl[w].name + "," + userl[w].email; else xmlu += "$" + userl[w].name + "," + userl[w].email;
                    }
                    mei.descriptionRTF = xmlu;
                }
                else
                {
                    mei.descriptionRTF = "";
                }

                mei.title = title.Text;

                mei.description = thumbnail.Text;

                // paramSEI is cleared before faitArgument runs, and faitArgument runs last so the
                // serialization below includes its result.
                mei.paramSEI = "";

                mei.faitArgument();
            }

            if (mei != null)
            {
                string meiS = myApp.TVT.SerializeObject(mei);
                // An unchanged serialization skips saving entirely, so pressing Apply twice saves
                // only once.
                if (meiS != oldMeiS)
                {
                    // When saving is refused, the message is shown and the method returns with mei
                    // already changed in memory but neither saved nor copied to the snapshot.
                    if (!myApp.autoriseMediaItems(mei, false))
                    {
                        myApp.TVTMessageBox(myApp.TVT.getMessage(1191));
                        return;
                    }

                    mei.change = true;
                    myApp.updateModifsMediaItems(mei, true, false);

                    // The snapshot is refreshed after saving so the next call compares against the
                    // saved state.
                    oldMeiS = myApp.TVT.SerializeObject(mei);
                    oldMei = new MediaItems();
                    oldMei = (MediaItems)myApp.TVT.DeserializeObjectString(oldMeiS, oldMei);                    
                    ID.TC = mei.compteur;
                }
            }

        }

        /// <summary>
        /// Records the tab the user picks so the next Page_Loaded can restore it.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }
        }

        private void googleDriveClick(object sender, RoutedEventArgs e)
        {
            if (mei == null) return;

            // One sync file per item, named after its counter, holds the Google Drive token and
            // email.
            string xmlName = "prive\\dotNET\\TVTBooking\\googleSync\\sync_" + mei.compteur.ToString() + ".xml";

            // Ctrl-click deletes the sync file and returns without opening the dialog;
            // mei.googleSync is not changed here.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                myApp.deleteFile(xmlName, 3);
                MessageBox.Show("synchro Google Drive annulée");
                return;
            }

            string googleToken = "";
            string googleEmail = "";

            int googleLevel = 1;

            TVTAwesomiumParams tap = new TVTAwesomiumParams();

            string res = myApp.loadFile(xmlName, 2, false, 1);
            if (res != null && res != "")
            {
                // A file that loadFromString cannot read gives null, and a fresh parameter object
                // is used with an empty token and email.
                tap = tap.loadFromString(res);
                if (tap != null)
                {
                    googleToken = tap.command2;
                    googleEmail = tap.command3;
                }
                else
                {
                    tap = new TVTAwesomiumParams();
                }
            }

            specificOptions12GoogleForDrive ip2 = new specificOptions12GoogleForDrive(googleToken, googleLevel, googleEmail);
            ip2.Owner = Application.Current.MainWindow;
            ip2.ShowDialog();

            if (ip2.res1 == true)
            {
                googleToken = ip2.token;
                googleEmail = ip2.myEmail;
                if (mei != null)
                {
                    // Sync is marked on only when both the token and the email are non-empty.
                    if (googleToken != "" && googleEmail != "")
                    {
                        mei.googleSync = 1;

                    }
                    else
                    {
                        mei.googleSync = 0;
                    }

                    // Called before the file is written so that the new googleSync value is saved
                    // with the item.
                    updateParams();

                    // command1 holds the item path, command2 the token, command3 the email, and
                    // var1 the item counter.
                    tap.command1 = myApp.getFullName(mei.compteur, true, false);
                    tap.command2 = googleToken;
                    tap.command3 = googleEmail;

                    tap.var1 = mei.compteur;

                    res = tap.saveMyXMLToString();
                    myApp.saveFile(xmlName, 3, res, 1);
                }
            }
        }

        private void statsClick(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                // The item is passed to the statistics dialog; when it reports com 1, updateParams
                // saves whatever the item holds then.
                StatsProperties sp = new StatsProperties(mei, true);
                sp.Owner = Application.Current.MainWindow;
                sp.ShowDialog();
                if (sp.com == 1)
                {
                    updateParams();
                }
            }
        }

        private void transformeClick(object sender, RoutedEventArgs e)
        {
            AskUpdateDatabase au = new AskUpdateDatabase();
            au.Owner = Application.Current.MainWindow;
            au.ShowDialog();
            if (au.com != 0)
            {
                // Runs the database transform for this item with the options chosen in the dialog;
                // a com of 0 means the dialog was cancelled.
                myApp.updateDatabases(mei.compteur, au.updateDatabasesParams, false);
            }
        }

        private void transformeClick1(object sender, RoutedEventArgs e)
        {
            MessageBoxResult msgRes = myApp.TVTMessageBox("Voulez vous vraiment lancer la procédure? (vérifie si les images existent)", myApp.TVT.getMessage(17), MessageBoxButton.YesNo);
            if (msgRes == MessageBoxResult.Yes)
            {
                string res = "";
                // verifieDesign fills res through the ref argument; an empty result means there is
                // nothing to report.
                myApp.verifieDesign(mei.compteur, ref res);

                if (res != "")
                {
                    // The report is written as UTF-8 to a fixed temp path, replacing any earlier
                    // report, and then opened.
                    string reportFileName = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\report.txt";

                    myApp.TVT.creeTousDirectory(reportFileName);
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(reportFileName, false, Encoding.UTF8);
                    writer.Write(res);
                    writer.Close();
                    writer.Dispose();
                        
                    myApp.openLogfile(reportFileName,false);
                }
                else
                {
                    MessageBox.Show("procédure terminée");
                }
            }
        }


        private void transformeClick1b(object sender, RoutedEventArgs e)
        {
            AskUpdateDesign au = new AskUpdateDesign();
            au.Owner = Application.Current.MainWindow;
            au.ShowDialog();
            if (au.com != 0)
            {

                // Both paths are built from the levels chosen in the dialog under the same videos
                // root and passed with this item's counter.
                string edesign = @"c:\braralin\videos\" + myApp.getFullName(au.updateDatabasesParams.oldDesignLevel, true, false);
                string edatabase = @"c:\braralin\videos\" + myApp.getFullName(au.updateDatabasesParams.oldDatabaseLevel, true, false);
                myApp.updateEDesigns(mei.compteur, edesign, edatabase);
            }
        }

        private void ClickGetURL(object sender, RoutedEventArgs e)
        {
            if (listUser2.SelectedItem != null && mei != null)
            {
                TVTUploaderUser uu = listUser2.SelectedItem as TVTUploaderUser;
                // Builds the upload URL for the selected user and this item; the URL is not used
                // here and only a message is shown.
                myApp.getTVTUploaderURL(uu.name, uu.email, mei.compteur);
                myApp.TVTMessageBox(myApp.TVT.getMessage(2305));
            }
        }

        private void clickApply(object sender, RoutedEventArgs e)
        {
            updateParams();

        }

        private void clickAddUser(object sender, RoutedEventArgs e)
        {
            int userId = 0;
            // The current user's counter is passed to the picker, or 0 when no user is logged in.
            if (myApp.myTVTUser != null) userId=myApp.myTVTUser.Compteur;
            choixUsers ipa = new choixUsers(userId);
            ipa.Owner = Application.Current.MainWindow;
            ipa.ShowDialog();
            if (ipa.com != 0)
            {
                SElementRights srr = new SElementRights();
                // The picker returns the chosen user's id in com, and 0 when cancelled; the new
                // entry starts with right 0.
                srr._userID = ipa.com;
                srr._right = 0;

                mei._slRightL.Add(srr);
                // The list does not report changes, so the source is cleared and set again to
                // redraw the rows; the change is saved only when Apply is pressed.
                listUser.ItemsSource = null;
                listUser.ItemsSource = mei.slRightL;

            }
        }

        private void ClickDelete(object sender, RoutedEventArgs e)
        {
            if (listUser.SelectedItem != null)
            {
                SElementRights srr = listUser.SelectedItem as SElementRights;
                // An entry whose user id is 0 cannot be removed here.
                if (srr._userID != 0)
                {
                    mei.slRightL.Remove(srr);
                    listUser.ItemsSource = null;
                    listUser.ItemsSource = mei.slRightL;
                }
            }
        }

        private void ClickDeleteAll(object sender, RoutedEventArgs e)
        {
            listUser.ItemsSource = null;
            // Replaces the rights list with an empty one; as with the other rights edits, it is
            // saved on Apply.
            mei._slRightL = new List<SElementRights>();
        }

        private void clickAddUser2(object sender, RoutedEventArgs e)
        {
            AskTwoString ao = new AskTwoString(myApp.TVT.getMessage(2302), myApp.TVT.getMessage(2303), "", myApp.TVT.getMessage(2304));
            ao.Owner = Application.Current.MainWindow;
            ao.ShowDialog();

            // com 1 means the dialog was confirmed, with the name in res and the email in res1.
            if (ao.com != 1) return;

            TVTUploaderUser uu = new TVTUploaderUser();

            uu.name = ao.res;
            uu.email = ao.res1;

            userl.Add(uu);

            // The URL made for this user and item is mailed to the email just entered, signed with
            // the current user's name or a generic administrator line.
            string uri=myApp.getTVTUploaderURL(uu.name, uu.email,mei.compteur);

            System.Collections.Generic.List<string> qList = new System.Collections.Generic.List<string>();
            qList.Add(uu.email);
            string emailcontent="";
            emailcontent += "A l'attention de "+uu.name+"\r\n";
            emailcontent += "Bonjour,\r\n";
            emailcontent += "URL pour accéder aux Medias BraraLin:\r\n";
            emailcontent += uri+"\r\n";
            emailcontent += "Cordialement\r\n";
            if (myApp.myTVTUser == null)
            {
                emailcontent += "Administrateur BraraLin";
            }
            else
            {
                emailcontent += myApp.myTVTUser.Name;
            }

            myApp.mySendMail(qList, "BraraLin url for TVTUploader", emailcontent, null);

            listUser2.ItemsSource = null;
            listUser2.ItemsSource = userl;

            // Saves the new user into descriptionRTF right away, after the mail has been sent.
            updateParams();

            myApp.TVTMessageBox(myApp.TVT.getMessage(2306));
        }

        private void ClickDelete2(object sender, RoutedEventArgs e)
        {
            if (listUser2.SelectedItem != null)
            {
                TVTUploaderUser uu = listUser2.SelectedItem as TVTUploaderUser;

                // Removing a user saves descriptionRTF at once through updateParams.
                userl.Remove(uu);

                listUser2.ItemsSource = null;
                listUser2.ItemsSource = userl;
                updateParams();
            }
        }

        private void ClickDeleteAll2(object sender, RoutedEventArgs e)
        {
            listUser2.ItemsSource = null;
            // Replaces the list with an empty one, so updateParams clears descriptionRTF.
            userl = new List<TVTUploaderUser>();
            updateParams();
        }

        private void clickAddUser1(object sender, RoutedEventArgs e)
        {
            if (mei == null) return;
            AskOneDevice ipa = new AskOneDevice(myApp.TVT.getMessage(1744));
            ipa.Owner = Application.Current.MainWindow;
            ipa.ShowDialog();

            if (ipa.com != 0 && ipa.res != null && ipa.res.Count > 0)
            {
                // The level parameters are loaded once before the loop and saved once after it, so
                // every added device goes into one write.
                myApp.loadEvWLevelParameter();

                for (int iu = 0; iu < ipa.res.Count; iu++)
                {
                    if (mei != null)
                    {
                        // Each chosen device's counterID is added to the item's diffuser list,
                        // together with a synchro entry that pairs that device with this item's
                        // directory path.
                        mei.listeDiffuseurs.Add(ipa.res[iu].computer.counterID);

                        evWSynchoDirectory evD = new evWSynchoDirectory();
                        evD.pcID = ipa.res[iu].computer.counterID;
                        evD.dir = myApp.getFullName(mei.compteur, true, true);

                        myApp.AddSynchoDirectoryToEvWLevelParameter(evD);

                    }
                }

                myApp.saveEvWLevelParameter();

                // Saves the new diffuser list with the item, then rebuilds the displayed device
                // list from it.
                updateParams();
                updateList();

            }

        }

        /// <summary>
        /// Rebuilds listUser1 from mei.listeDiffuseurs, connecting to EveryWhere first if no
        /// connection is open. Devices are looked up by id and numbered from 1 in list order.
        /// </summary>
        public void updateList()
        {
            myListeComputer = new List<everyWhereDatasIran>();
            if (mei != null && mei.listeDiffuseurs.Count > 0)
            {
                if (myApp.connectedEVW == 0)
                {
                    myApp.connectToEveryWhere();
                }

                // When the connection still fails, the list stays empty but is bound anyway, and
                // the tab is still shown.
                if (myApp.connectedEVW != 0)
                {
                    for (int i = 0; i < mei.listeDiffuseurs.Count; i++)
                    {
                        everyWhereDatasIran e6 = new everyWhereDatasIran();
                        int hzn = mei.listeDiffuseurs[i];
                        e6.computer = myApp.getComputerFromId(hzn);
                        e6.id = myListeComputer.Count + 1;
                        myListeComputer.Add(e6);
                    }
                }
                listUser1.ItemsSource = null;
                listUser1.ItemsSource = myListeComputer;

                // Shows the device tab whenever the item has diffusers, even where Page_Loaded had
                // hidden it.
                tabProperties3.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                listUser1.ItemsSource = null;
            }
        }

        private void ClickDelete1(object sender, RoutedEventArgs e)
        {
            if (listUser1.SelectedItem != null)
            {
                everyWhereDatasIran srr = listUser1.SelectedItem as everyWhereDatasIran;
                // Rows without a computer or with counterID 0 are not removed.
                if (srr.computer != null && srr.computer.counterID != 0)
                {
                    myListeComputer.Remove(srr);

                    myApp.loadEvWLevelParameter();

                    if (mei != null && mei.listeDiffuseurs.Count > 0)
                    {
                        // The scan runs from the end and stops at the first match, so only the
                        // last entry with that id is removed along with its synchro directory.
                        for (int iu = mei.listeDiffuseurs.Count - 1; iu >= 0; iu--)
                        {
                            if (mei.listeDiffuseurs[iu] == srr.computer.counterID)
                            {
                                mei.listeDiffuseurs.RemoveAt(iu);

                                myApp.deleteSynchoDirectoryToEvWLevelParameter(srr.computer.counterID);

                                break;
                            }
                        }
                        // The item is saved only if it still had diffusers; the level parameters
                        // are saved in both cases and the list is rebuilt from mei.
                        updateParams();
                    }
                    myApp.saveEvWLevelParameter();
                    updateList();
                }
            }

        }

        private void ClickView(object sender, RoutedEventArgs e)
        {
            if (mei != null)
            {
                // Runs for the item whether or not a device is selected, before the selection is
                // checked.
                myApp.verifieSiDiffuseurDoitDownloader(mei.compteur);
            }

            if (listUser1.SelectedItem != null)
            {
                everyWhereDatasIran ewr = listUser1.SelectedItem as everyWhereDatasIran;
                if (ewr.computer != null && ewr.computer.counterID != 0)
                {

                    List<everyWhereDatas> eel = new List<everyWhereDatas>();
                    everyWhereDatas ee = new everyWhereDatas();
                    ee.computer = ewr.computer;

                    eel.Add(ee);
                    // Opens a viewer for this item, using ID.TC as its counter, on the selected
                    // device only.
                    showOneMedia iOM = new showOneMedia(myApp.TVT.getMessage(2136), 1, ID.TC, false, ewr.computer.counterID, eel);
                    iOM.Owner = Application.Current.MainWindow;
                    iOM.ShowDialog();
                }
            }
            else
            {
                myApp.TVTMessageBox("Please select a device.");
            }

        }

        private void thumbnailClick2(object sender, RoutedEventArgs e)
        {
            // Browsing starts at the level remembered from the last logo choice when one is set,
            // otherwise at the level given by getStartingLevel(1).
            int level = myApp.getStartingLevel(1);
            if (myApp.levelForLogo != 0) level = myApp.levelForLogo;

            AskOneMedia2 n = new AskOneMedia2(myApp.TVT.getMessage(1701), 1, level, false, false);
            n.Owner = Application.Current.MainWindow;
            n.ShowDialog();
            if (n.com != 0)
            {
                try
                {
                    // Remembers the chosen media's level for the next pick; if res is not a valid
                    // index into mil, the old level is kept.
                    myApp.levelForLogo = myApp.mil[n.res].level;
                }
                catch { }

                int vv = n.res;
                string newname = myApp.getFullName(vv, true, false);

                // The extension check is case-sensitive, so only a name ending in lowercase ".jpg"
                // is accepted.
                if (System.IO.Path.GetExtension(newname) != ".jpg")
                {
                    MessageBox.Show("only .jpg file for thumbnails, please try again");
                }
                else
                {
                    thumbnail.Text = newname;
                    // Copies the chosen image as this item's thumbnail, then saves the new
                    // description text through updateParams.
                    myApp.copyThumbnail(vv, mei.compteur);
                    updateParams();
                }
            }
        }

        

        private void thumbnailClick(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
            }

        }



    }
}
