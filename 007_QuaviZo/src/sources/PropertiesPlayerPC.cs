/*
 * Shows and edits one player computer's properties: identity details, a description, three Kasa
 * text fields, an alarm-exclusion mask, a picture, a schedule level and the settings for one of
 * six remote-access methods. Page_Loaded casts myApp.wTVTProperties.objectEcranParam into the
 * shared computer field, fills the controls from it and then sets vasy so that metRens can lay out
 * the fields for the chosen remote method. updateParams copies any changed control values back
 * into computer and hands it to myApp.SaveModifComputer. The launch handlers read only values
 * already stored on computer, so edits must be applied before they take effect there.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Diagnostics;


namespace QuaviZo.sources
{
    public partial class PropertiesPlayerPC : CustomPage
    {
        /// <summary>
        /// Cached once in the constructor from Application.Current; every handler reaches options,
        /// messages and other windows through it.
        /// </summary>
        App myApp;
        /// <summary>
        /// Guard for metRens: it stays false until Page_Loaded has assigned a non-null computer, so
        /// selection changes fired earlier (for example by SelectedIndex = 0 in the constructor) do
        /// not read computer's fields.
        /// </summary>
        public bool vasy = false;
        /// <summary>
        /// 0 while the page is being built, 1 once Page_Loaded has restored the tab;
        /// mySelectionChanged records tab changes only in mode 1.
        /// </summary>
        public int modeRun = 0;
        /// <summary>
        /// The record being edited, taken from objectEcranParam in Page_Loaded; null until then,
        /// and also null if no record was supplied.
        /// </summary>
        public BraraLinResponseComputersEVW computer = null;

        //---------------------------------------------------------------------------
        public PropertiesPlayerPC()
        {
            // Keeps tab selection events that fire while InitializeComponent builds the controls
            // from overwriting the remembered tab index.
            modeRun = 0;
            myApp = System.Windows.Application.Current as App;
            this.InitializeComponent();
            // Bindings declared in the markup resolve against this page's own public members.
            this.DataContext = this;

            // The title text is message 1282 from the application's message table.
            this.Title = myApp.TVT.getMessage(1282);
            Description.ToolBarUnten.Visibility = Visibility.Collapsed;

            // List order defines the index that is stored as MaintenanceType minus one and
            // dispatched in Button_Click, so reordering or inserting entries would change the
            // meaning of values already saved.
            List<string> myNames = new List<string>();
            myNames.Add("VNC");
            myNames.Add("TeamViewer");
            myNames.Add("Chrome Remote Desktop");
            myNames.Add("ChunkVNC");
            myNames.Add("RDP");
            myNames.Add("Vysor");
            typeCat.ItemsSource = myNames;
            // This can raise the selection-changed handler before any computer is loaded; metRens
            // ignores it because vasy is still false.
            typeCat.SelectedIndex = 0;
        }
        //---------------------------------------------------------------------------
        void metRens()
        {
            //---- Remote Control
            if (vasy)
            {
                // Each branch sets Visible on its own method's controls and Hidden on all others,
                // and Hidden keeps their layout space. The text boxes are refilled from computer,
                // so switching methods discards unsaved typing.
                switch (typeCat.SelectedIndex)
                {
                    case 0: //VNC
                        VNCIPAddress.Visibility = Visibility.Visible;
                        VNCIPPort.Visibility = Visibility.Visible;
                        VNCPassword.Visibility = Visibility.Visible;
                        TVNCIPAddress.Visibility = Visibility.Visible;
                        TVNCIPPort.Visibility = Visibility.Visible;
                        TVNCPassword.Visibility = Visibility.Visible;
                        // The three VNC boxes map to MaintenanceName, MaintenanceLogin and
                        // MaintenancePassword; the port box therefore holds MaintenanceLogin,
                        // which remoteVNC appends after a colon.
                        VNCIPAddress.Text = computer.MaintenanceName;
                        VNCIPPort.Text = computer.MaintenanceLogin;
                        VNCPassword.Password = computer.MaintenancePassword;
                        TeamViewerID.Visibility = Visibility.Hidden;
                        TTeamViewerID.Visibility = Visibility.Hidden;
                        TeamViewerPassword.Visibility = Visibility.Hidden;
                        TTeamViewerPassword.Visibility = Visibility.Hidden;
                        RDPT1.Visibility = Visibility.Hidden;
                        RDPT2.Visibility = Visibility.Hidden;
                        RDPWidth.Visibility = Visibility.Hidden;
                        RDPHeight.Visibility = Visibility.Hidden;
                        RDPUser.Visibility = Visibility.Hidden;
                        RDPUserT.Visibility = Visibility.Hidden;
                        RDPPassword.Visibility = Visibility.Hidden;
                        RDPName.Visibility = Visibility.Hidden;
                        RDPPasswordT.Visibility = Visibility.Hidden;
                        RDPNameT.Visibility = Visibility.Hidden;
                        ADB1.Visibility = Visibility.Hidden;
                        ADB2.Visibility = Visibility.Hidden;
                        ADB3.Visibility = Visibility.Hidden;
                        break;
                    case 1: //TeamViewer
                        VNCIPAddress.Visibility = Visibility.Hidden;
                        VNCIPPort.Visibility = Visibility.Hidden;
                        VNCPassword.Visibility = Visibility.Hidden;
                        TVNCIPAddress.Visibility = Visibility.Hidden;
                        TVNCIPPort.Visibility = Visibility.Hidden;
                        TVNCPassword.Visibility = Visibility.Hidden;
                        TeamViewerID.Visibility = Visibility.Visible;
                        TTeamViewerID.Visibility = Visibility.Visible;
                        TeamViewerPassword.Visibility = Visibility.Visible;
                        TTeamViewerPassword.Visibility = Visibility.Visible;
                        // The ID and password share MaintenanceName and MaintenancePassword with
                        // the other methods, so one computer keeps only one set of connection
                        // values whichever method is chosen.
                        TeamViewerID.Text = computer.MaintenanceName;
                        TeamViewerPassword.Password = computer.MaintenancePassword;
                        RDPT1.Visibility = Visibility.Hidden;
                        RDPT2.Visibility = Visibility.Hidden;
                        RDPWidth.Visibility = Visibility.Hidden;
                        RDPHeight.Visibility = Visibility.Hidden;
                        RDPUser.Visibility = Visibility.Hidden;
                        RDPUserT.Visibility = Visibility.Hidden;
                        RDPPassword.Visibility = Visibility.Hidden;
                        RDPName.Visibility = Visibility.Hidden;
                        RDPPasswordT.Visibility = Visibility.Hidden;
                        RDPNameT.Visibility = Visibility.Hidden;
                        ADB1.Visibility = Visibility.Hidden;
                        ADB2.Visibility = Visibility.Hidden;
                        ADB3.Visibility = Visibility.Hidden;
                        break;
                    // Indexes 2 and 3 have no editable settings here, so every method-specific
                    // control is hidden.
                    case 2: //Chrome Remote Desktop
                    case 3: //ChunkVNC
                        VNCIPAddress.Visibility = Visibility.Hidden;
                        VNCIPPort.Visibility = Visibility.Hidden;
                        VNCPassword.Visibility = Visibility.Hidden;
                        TVNCIPAddress.Visibility = Visibility.Hidden;
                        TVNCIPPort.Visibility = Visibility.Hidden;
                        TVNCPassword.Visibility = Visibility.Hidden;
                        TeamViewerID.Visibility = Visibility.Hidden;
                        TTeamViewerID.Visibility = Visibility.Hidden;
                        TeamViewerPassword.Visibility = Visibility.Hidden;
                        TTeamViewerPassword.Visibility = Visibility.Hidden;
                        RDPT1.Visibility = Visibility.Hidden;
                        RDPT2.Visibility = Visibility.Hidden;
                        RDPWidth.Visibility = Visibility.Hidden;
                        RDPHeight.Visibility = Visibility.Hidden;
                        RDPUser.Visibility = Visibility.Hidden;
                        RDPUserT.Visibility = Visibility.Hidden;
                        RDPPassword.Visibility = Visibility.Hidden;
                        RDPName.Visibility = Visibility.Hidden;
                        RDPPasswordT.Visibility = Visibility.Hidden;
                        RDPNameT.Visibility = Visibility.Hidden;
                        ADB1.Visibility = Visibility.Hidden;
                        ADB2.Visibility = Visibility.Hidden;
                        ADB3.Visibility = Visibility.Hidden;
                        break;
                    case 4: //RDP
                        RDPT1.Visibility = Visibility.Visible;
                        RDPT2.Visibility = Visibility.Visible;
                        RDPWidth.Visibility = Visibility.Visible;
                        RDPHeight.Visibility = Visibility.Visible;
                        RDPUser.Visibility = Visibility.Visible;
                        RDPUserT.Visibility = Visibility.Visible;
                        RDPPassword.Visibility = Visibility.Visible;
                        RDPName.Visibility = Visibility.Visible;
                        RDPPasswordT.Visibility = Visibility.Visible;
                        RDPNameT.Visibility = Visibility.Visible;
                        VNCIPAddress.Visibility = Visibility.Hidden;
                        VNCIPPort.Visibility = Visibility.Hidden;
                        VNCPassword.Visibility = Visibility.Hidden;
                        TVNCIPAddress.Visibility = Visibility.Hidden;
                        TVNCIPPort.Visibility = Visibility.Hidden;
                        TVNCPassword.Visibility = Visibility.Hidden;
                        TeamViewerID.Visibility = Visibility.Hidden;
                        TTeamViewerID.Visibility = Visibility.Hidden;
                        TeamViewerPassword.Visibility = Visibility.Hidden;
                        TTeamViewerPassword.Visibility = Visibility.Hidden;
                        TeamViewerID.Text = computer.MaintenanceName;
                        TeamViewerPassword.Password = computer.MaintenancePassword;
                        // Width and height are shown as integers; 0 is displayed as "0", and
                        // remoteRDP treats it as "use the option default".
                        RDPWidth.Text = computer.RDPWidth.ToString();
                        RDPHeight.Text = computer.RDPHeight.ToString();
                        RDPUser.Text = computer.MaintenanceLogin;
                        RDPPassword.Password = computer.MaintenancePassword;
                        RDPName.Text = computer.MaintenanceName;
                        ADB1.Visibility = Visibility.Hidden;
                        ADB2.Visibility = Visibility.Hidden;
                        ADB3.Visibility = Visibility.Hidden;
                        break;
                    case 5: //Vysor
                        VNCIPAddress.Visibility = Visibility.Hidden;
                        VNCIPPort.Visibility = Visibility.Hidden;
                        VNCPassword.Visibility = Visibility.Hidden;
                        TVNCIPAddress.Visibility = Visibility.Hidden;
                        TVNCIPPort.Visibility = Visibility.Hidden;
                        TVNCPassword.Visibility = Visibility.Hidden;
                        TeamViewerID.Visibility = Visibility.Hidden;
                        TTeamViewerID.Visibility = Visibility.Hidden;
                        TeamViewerPassword.Visibility = Visibility.Hidden;
                        TTeamViewerPassword.Visibility = Visibility.Hidden;
                        RDPT1.Visibility = Visibility.Hidden;
                        RDPT2.Visibility = Visibility.Hidden;
                        RDPWidth.Visibility = Visibility.Hidden;
                        RDPHeight.Visibility = Visibility.Hidden;
                        RDPUser.Visibility = Visibility.Hidden;
                        RDPUserT.Visibility = Visibility.Hidden;
                        RDPPassword.Visibility = Visibility.Hidden;
                        RDPName.Visibility = Visibility.Hidden;
                        RDPPasswordT.Visibility = Visibility.Hidden;
                        RDPNameT.Visibility = Visibility.Hidden;
                        // The three ADB buttons appear only for a master administrator, and only
                        // when index 5 is selected.
                        if (myApp.masterAdmin)
                        {
                            ADB1.Visibility = Visibility.Visible;
                            ADB2.Visibility = Visibility.Visible;
                            ADB3.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            ADB1.Visibility = Visibility.Hidden;
                            ADB2.Visibility = Visibility.Hidden;
                            ADB3.Visibility = Visibility.Hidden;
                        }
                        break;
                }

            }
        }
        //---------------------------------------------------------------------------
        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this page with the main window before any controls are filled.
            myApp.getWMainPage(this, EventArgs.Empty);
            //---- page precedente
            myTabControl.SelectedIndex = selIndex;
            // From here on, tab changes are remembered by mySelectionChanged.
            modeRun = 1;
            // Any exception in this block is swallowed, so a failing step leaves the remaining
            // controls unfilled without telling the user.
            try
            { 
                // A direct cast: an object of another type throws and ends the load at the catch,
                // while a null value goes to the else branch below.
                computer = (BraraLinResponseComputersEVW)myApp.wTVTProperties.objectEcranParam;

                DUIDT.Text = "";
                if (computer != null)
                {

                    // The prefix depends on type: 0 "W:", 2 "A:", 4 "S:", 5 "LG:", 6 "H:". Types 1
                    // and 3 and any other value leave the text empty, so the line begins with " ID
                    // =".
                    switch (computer.type)
                    {
                        case 0:
                            DUIDT.Text = "W: " + computer.machineCode;
                            break;

                        case 1:
                        case 3:  // google TV
                            DUIDT.Text = "";
                            break;

                        case 2:
                            DUIDT.Text = "A: " + computer.machineCode;
                            break;
                        case 4:
                            DUIDT.Text = "S: " + computer.machineCode;
                            break;
                        case 5:
                            DUIDT.Text = "LG: " + computer.machineCode;
                            break;

                        case 6:
                            DUIDT.Text = "H: " + computer.machineCode;
                            break;
                    }

                    // Each optional line below is added only when its value is non-empty or
                    // non-zero, so the block grows from one line up to eight.
                    DUIDT.Text += " ID = " + computer.counterID;
                    if (computer.MAC != "")
                    {
                        DUIDT.Text += "\r\nMAC = " + computer.MAC;
                    }
                    if (computer.ipLocal != "")
                    {
                        DUIDT.Text += "\r\nlocalIP = " + computer.ipLocal;
                    }
                    if (computer.IP != "")
                    {
                        DUIDT.Text += "\r\nIP = " + computer.IP;
                    }
                    if (computer.freeSpace != 0)
                    {
                        // freeSpace is held in tenths; for 123, k is 12 and j is 3, giving
                        // "12.3Go". A negative value would give a minus sign on both parts.
                        int j = computer.freeSpace % 10;
                        int k = computer.freeSpace / 10;
                        DUIDT.Text += "\r\nfreeSpace = " + k.ToString()+"."+j.ToString()+"Go";
                    }
                    
                    if (computer.var0 != "")
                    {
                        DUIDT.Text += "\r\nvar0 = " + computer.var0;
                    }
                    if (computer.var1 != "")
                    {
                        DUIDT.Text += "\r\nvar1 = " + computer.var1;
                    }
                    if (computer.var2 != "")
                    {
                        DUIDT.Text += "\r\nvar2 = " + computer.var2;
                    }
                    // Called before any field is copied into the controls.
                    computer.metArgument();
                    name.Text = computer.PCName;
                    // name and NomBis both display PCName.
                    NomBis.Text = computer.PCName;
                    Description.SetText(computer.Description);
                    Kasa1.Text = computer.Kasa1;
                    Kasa2.Text = computer.Kasa2;
                    Kasa3.Text = computer.Kasa3;
                    // MaintenanceType 0 means not yet set. The option default index is shown and
                    // stored back as index + 1 (default 4 stores 5), but only in memory until
                    // updateParams saves it.
                    if (computer.MaintenanceType == 0)
                    {
                        typeCat.SelectedIndex = myApp.myTVTOptions.EVWMaintenanceType;
                        computer.MaintenanceType = typeCat.SelectedIndex + 1;
                    }
                    else
                        typeCat.SelectedIndex = computer.MaintenanceType - 1;

                    // Level 0 leaves the ScheduleLevel box unchanged.
                    if (computer.level != 0)
                    {
                        ScheduleLevel.Text = myApp.getFullScheduleLevelName(computer.level,"");
                    }
                    // Type 2 gets message 1290 and every other type gets message 1289.
                    if (computer.type != 2)
                        playerType.Text = myApp.TVT.getMessage(1289);
                    else // EL
                        playerType.Text = myApp.TVT.getMessage(1290);
                    // Set only now that computer is non-null, then metRens is called directly
                    // because the SelectedIndex assignment above ran while vasy was still false.
                    vasy = true;
                    metRens();
                }
                else
                {
                    // With no record, the text fields are cleared; name and the Description text
                    // are left as they are.
                    NomBis.Text = "";
                    Kasa1.Text = "";
                    Kasa2.Text = "";
                    Kasa3.Text = "";
                }
                // Bit 12 of bufVX[11] chooses between two sets of message texts for the three
                // exclusion check boxes; their bit meanings below are the same either way.
                bool exMode = myApp.getBitFromValue(myApp.TVT.tvt.tvto.bufVX[11], 12);
                if (!exMode)
                {
                    exclure.Content = myApp.TVT.getMessage(1882);
                    exclure1.Content = myApp.TVT.getMessage(1862);
                    exclure2.Content = myApp.TVT.getMessage(2548);
                }
                else
                {
                    exclure.Content = myApp.TVT.getMessage(1968);
                    exclure1.Content = myApp.TVT.getMessage(1969);
                    exclure2.Content = myApp.TVT.getMessage(2549);
                }
                if (computer != null)
                {
                    // doNotSendAlarm is a bit mask: bit 1 drives exclure, bit 2 exclure1 and bit 4
                    // exclure2; a value of 5 checks the first and third boxes.
                    if ((computer.doNotSendAlarm & 1) != 0)
                        exclure.IsChecked = true;
                    else
                        exclure.IsChecked = false;

                    if ((computer.doNotSendAlarm & 2) != 0)
                        exclure1.IsChecked = true;
                    else
                        exclure1.IsChecked = false;

                    if ((computer.doNotSendAlarm & 4) != 0)
                        exclure2.IsChecked = true;
                    else
                        exclure2.IsChecked = false;
                }
                afficheImage();
            }
            catch
            {
            }
        }
        //---------------------------------------------------------------------------
        public void updateParams(bool update)
        {
            // The update argument forces a save even when nothing differs. clickApply,
            // clickSetDuration and changeLevel all pass true, so this method always saves when
            // called by them.
            if (computer != null)
            {

                // Each comparison marks update only on a real difference, so a call with update
                // false saves only when a field was edited.
                if (computer.Description != Description.text)
                {
                    update = true;
                    computer.Description = Description.text;
                }

                if (computer.Kasa1 != Kasa1.Text)
                {
                    update = true;
                    computer.Kasa1 = Kasa1.Text;
                }

                if (computer.Kasa2 != Kasa2.Text)
                {
                    update = true;
                    computer.Kasa2 = Kasa2.Text;
                }

                if (computer.Kasa3 != Kasa3.Text)
                {
                    update = true;
                    computer.Kasa3 = Kasa3.Text;
                }

                // Stores list index + 1, the same encoding Page_Loaded reads back; choosing index
                // 4 stores 5.
                if (typeCat.SelectedIndex != computer.MaintenanceType - 1)
                {
                    update = true;
                    computer.MaintenanceType = typeCat.SelectedIndex + 1;
                }
                // Rebuilds the alarm mask from the check boxes using the same bits Page_Loaded
                // reads; the first and third checked gives 1 + 4 = 5.
                int v = 0;
                if (exclure.IsChecked == true)
                {
                    v = 1;
                }
                if (exclure1.IsChecked == true)
                {
                    v = v + 2;
                }
                if (exclure2.IsChecked == true)
                {
                    v = v + 4;
                }
                if (computer.doNotSendAlarm != v)
                {
                    computer.doNotSendAlarm = v;
                    update = true;
                }
                // Only the fields of the currently selected method are read back. Indexes 2, 3 and
                // 5 copy nothing, and fields from other methods are not touched.
                switch (typeCat.SelectedIndex)
                {
                    case 0://VNC
                        if (VNCIPAddress.Text != computer.MaintenanceName)
                        {
                            update = true;
                            computer.MaintenanceName = VNCIPAddress.Text;
                        }
                        if (VNCIPPort.Text != computer.MaintenanceLogin)
                        {
                            update = true;
                            computer.MaintenanceLogin = VNCIPPort.Text;
                        }
                        if (VNCPassword.Password != computer.MaintenancePassword)
                        {
                            update = true;
                            computer.MaintenancePassword = VNCPassword.Password;
                        }
                        break;
                    case 1://TeamViewer
                        if (TeamViewerID.Text != computer.MaintenanceName)
                        {
                            update = true;
                            computer.MaintenanceName = TeamViewerID.Text;
                        }
                        if (TeamViewerPassword.Password != computer.MaintenancePassword)
                        {
                            update = true;
                            computer.MaintenancePassword = TeamViewerPassword.Password;
                        }
                        break;
                    case 4://RDP
                        if (RDPName.Text != computer.MaintenanceName)
                        {
                            update = true;
                            computer.MaintenanceName = RDPName.Text;
                        }
                        if (RDPUser.Text != computer.MaintenanceLogin)
                        {
                            update = true;
                            computer.MaintenanceLogin = RDPUser.Text;
                        }
                        if (RDPPassword.Password != computer.MaintenancePassword)
                        {
                            update = true;
                            computer.MaintenancePassword = RDPPassword.Password;
                        }
                        // Compared as text, so "0800" against a stored 800 counts as a change. The
                        // field is zeroed first so that a failed parse, for example "abc", leaves
                        // 0, which remoteRDP replaces with the option default.
                        if (RDPWidth.Text != computer.RDPWidth.ToString())
                        {
                            update = true;
                            computer.RDPWidth = 0;
                            try
                            {
                            computer.RDPWidth = int.Parse(RDPWidth.Text);
                            }
                            catch
                            {

                            }
                        }
                        if (RDPHeight.Text != computer.RDPHeight.ToString())
                        {
                            update = true;
                            computer.RDPHeight = 0;
                            try
                            {
                                computer.RDPHeight = int.Parse(RDPHeight.Text);
                            }
                            catch
                            {

                            }
                        }
                        break;
                }
                // S1 is recomputed from level on every save, giving an empty string for level 0.
                if (update)
                {
                    if (computer.level != 0)
                    {
                        computer.S1 = myApp.getFullScheduleLevelName(computer.level,"");
                    }
                    else
                    {
                        computer.S1 = "";
                    }
                    // Runs after every field has been updated and before the record is saved.
                    computer.faitArgument();

                    myApp.SaveModifComputer(computer);
                }
            }
        }
        //---------------------------------------------------------------------------
        private static int selIndex;
        /// <summary>
        /// selIndex is static, so the remembered tab is shared by every instance of this page and
        /// survives between visits; nothing is recorded until modeRun is 1.
        /// </summary>
        private void mySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeRun == 1)
            {
                selIndex = myTabControl.SelectedIndex;
            }
        }
        //---------------------------------------------------------------------------
        public void afficheImage()
        {
            System.Windows.Controls.Image image1 = new System.Windows.Controls.Image();
            // Picture 0 clears the thumbnail. Otherwise the image name is built from the picture
            // number and the type of entry myApp.mil[picture], and any failure leaves the previous
            // image in place.
            if (computer.picture != 0)
            {
                try
                {
                    String url = myApp.getImageName(computer.picture, myApp.mil[computer.picture].type,0);
                    string tmp1 = "";
                    // tmp1 receives, through ref, the location from which the Uri is built; an
                    // empty or unusable value makes the Uri or bitmap throw, which the catch
                    // absorbs.
                    myApp.downloadEnCache(url, ref tmp1, false); // pas effacable
                    Uri Uri1 = new Uri(tmp1, UriKind.RelativeOrAbsolute);
                    vignetteListBox.Source = new BitmapImage(Uri1);
                }
                catch
                {
                }
            }
            else
            {
                vignetteListBox.Source = null;
            }
        }
        //------------------------------------------------------------------------
        void clickIPOn(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("on");
        }
        //------------------------------------------------------------------------
        void clickIPOff(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("off");
        }
        //------------------------------------------------------------------------
        private void clickSetDuration(object sender, RoutedEventArgs e)
        {
            // param stays 0 when myApp.W1 is null; otherwise its myLoadOnDemand1.selMediaItems
            // value is passed to the dialog.
            int param = 0;
            if (myApp.W1 != null)
            {
                param = myApp.W1.myLoadOnDemand1.selMediaItems;
            }
            AskOneMedia1 aom = new AskOneMedia1(myApp.TVT.getMessage(1578), 1,"",false,false,param,false);
            aom.ShowDialog();

            // com 0 means the dialog was dismissed without a choice, and the picture is then left
            // unchanged.
            if (aom.com != 0)
            {
                computer.picture = aom.res;

                // Saves first so that the new picture number is stored, then redraws the thumbnail
                // from it.
                updateParams(true);
                afficheImage();
            }
        }
        //---------------------------------------------------------------------------
        void clickApply(Object sender, RoutedEventArgs e)
        {
            // Passing true saves the record even if no field differs.
            updateParams(true);
        }
        //---------------------------------------------------------------------------
        void clickCatChanged(Object sender, SelectionChangedEventArgs e)
        {
            // metRens re-lays out the fields for the new index and reloads their values from the
            // stored record.
            metRens();
        }
        //---------------------------------------------------------------------------
        private void remoteChunkVNC()
        {
            myApp.weveryWhereWindow.demarreRemoteChunkVNC(computer);

        }
        //---------------------------------------------------------------------------
        private void remoteVNC()
        {
            // The connection values come from the stored record, not from the text boxes, so
            // unsaved edits are not used.
            if (computer.MaintenanceName == "")
            {
                myApp.TVTMessageBox("Please enter a VNCName!");
            }
            else
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "vncviewer.exe";
                // The argument is "name", then ":port" and then " /password value"; for name
                // "host", login "5901" and password "pw" it becomes "host:5901 /password pw".
                startInfo.Arguments = computer.MaintenanceName;
                if (computer.MaintenanceLogin != "")
                    startInfo.Arguments += ":" + computer.MaintenanceLogin;
                else
                {
                    // With no login, the option port is appended only when it parses to something
                    // other than 0 or 5900; "5901" adds ":5901", while "5900" or a non-numeric
                    // value adds nothing.
                    int p = 0;
                    try
                    {
                        p = int.Parse(myApp.myTVTOptions.EVWVNCPort);
                        if (p != 0 && p != 5900)
                        {
                            startInfo.Arguments += ":" + myApp.myTVTOptions.EVWVNCPort;
                        }
                    }
                    catch
                    {
                    }
                }

                if (computer.MaintenancePassword != "")
                {
                    startInfo.Arguments += " /password " + computer.MaintenancePassword;
                }
                else
                {
                    // An empty record password falls back to the decrypted option password; if
                    // that option is empty too, a message is shown and nothing is launched.
                    if (myApp.myTVTOptions.EVWVNCPassword == "")
                    {
                        myApp.TVTMessageBox("Please setup a VNC password!");
                        return;
                    }
                    startInfo.Arguments += " /password " + myApp.decryptString(myApp.myTVTOptions.EVWVNCPassword);
                }
                // Without a configured directory, a message is shown and no process is started,
                // even though the arguments have already been built.
                if (myApp.myTVTOptions.EVWVNCDir == "")
                {
                    myApp.TVTMessageBox("Please setup a VNC Directory!");
                }
                else
                {
                    startInfo.WorkingDirectory = myApp.myTVTOptions.EVWVNCDir;
                    Process proc = null;
                    // Close and Dispose release only this program's handle to the started process;
                    // the viewer keeps running.
                    startInfo.UseShellExecute = true;
                    proc = Process.Start(startInfo);
                    proc.Close();
                    proc.Dispose();
                    proc = null;
                }
            }
        }
        //---------------------------------------------------------------------------
        private void remoteTeamViewer()
        {
            if (computer.MaintenanceName == "")
            {
                myApp.TVTMessageBox("Please enter an ID for teamViewer Connexion!");
            }
            else
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "teamviewer.exe";
                // The password is appended after " --Password ", from the record or else from the
                // decrypted option; if both are empty, a message is shown and nothing starts.
                startInfo.Arguments = "-i " + computer.MaintenanceName + " --Password ";
                if (computer.MaintenancePassword != "")
                {
                    startInfo.Arguments += computer.MaintenancePassword;
                }
                else
                {
                    if (myApp.myTVTOptions.EVWTeamViewerPassword == "")
                    {
                        myApp.TVTMessageBox("Please setup a TeamViewer password!");
                        return;
                    }
                    startInfo.Arguments += myApp.decryptString(myApp.myTVTOptions.EVWTeamViewerPassword);
                }
                // An empty directory option is replaced by a fixed default and written back into
                // myTVTOptions, so later calls see that value too.
                if (myApp.myTVTOptions.EVWTeamViewerDir == "")
                {
                    myApp.myTVTOptions.EVWTeamViewerDir = "C:\\Program Files (x86)\\TeamViewer";
                }

                startInfo.WorkingDirectory = myApp.myTVTOptions.EVWTeamViewerDir;
                Process proc = null;
                startInfo.UseShellExecute = true;
                proc = Process.Start(startInfo);
                proc.Close();
                proc.Dispose();
                proc = null;
            }

        }
        //---------------------------------------------------------------------------
        private void remoteRDP()
        {
            if (computer.MaintenanceName == "")
            {
                myApp.TVTMessageBox("Please enter a name for RDP Connexion!");
            }
            else
            {
                //----- taille
                int width = computer.RDPWidth;
                // A width or height of 0 on the record falls back to the option value; for example
                // a record width of 0 with an option width of 1280 gives 1280.
                if (width == 0)
                    width = myApp.myTVTOptions.RDPWidth;
                int height = computer.RDPHeight;
                if (height == 0)
                    height = myApp.myTVTOptions.RDPHeight;

                //----- on démarre
                ProcessStartInfo startInfo = new ProcessStartInfo();
                // The helper runs from a fixed folder under the local directory.
                startInfo.WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive\\dotnet\\rdp";
                startInfo.FileName = "rdp.exe";
                // Five values are passed, separated by spaces and in a fixed order: name, login,
                // password, width and height.
                startInfo.Arguments = computer.MaintenanceName + " " + computer.MaintenanceLogin + " " + computer.MaintenancePassword + " "
                                                        + width.ToString() + " " + height.ToString();

                Process proc = null;
                startInfo.UseShellExecute = true;
                proc = Process.Start(startInfo);
                proc.Close();
                proc.Dispose();
                proc = null;
            }
        }
        //---------------------------------------------------------------------------
        private void remoteVysor()
        {
            List<int> ids = new List<int>();
            // executeBat receives a list holding only this computer's counterID.
            ids.Add(computer.counterID);
            myApp.executeBat(ids, "startVysorSession.bat");
        }
        //---------------------------------------------------------------------------
        private void remoteChrome()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "chrome.exe";
            // A fixed extension page is opened; nothing from the record is passed to it.
            startInfo.Arguments = "chrome-extension://gbchcmhmhahfdphkhkmpfmihenigjmpp/main.html";
            // Without a configured directory, a message is shown and nothing is started.
            if (myApp.myTVTOptions.EVWChromeDir == "")
            {
                myApp.TVTMessageBox("Please setup a Chrome Directory!");
            }
            else
            {
                startInfo.WorkingDirectory = myApp.myTVTOptions.EVWChromeDir;
                Process proc = null;
                startInfo.UseShellExecute = true;
                proc = Process.Start(startInfo);
                proc.Close();
                proc.Dispose();
                proc = null;
            }
        }

        //---------------------------------------------------------------------------
        private void ButtonClickADB1(object sender, RoutedEventArgs e)
        {
            //---- on prepare les args
            List<int> ids = new List<int>();
            // Runs the batch file for a list holding only this computer's counterID.
            ids.Add(computer.counterID);
            myApp.executeBat(ids, "AdbConnect.bat");
 
        }
        //---------------------------------------------------------------------------
        private void ButtonClickADB2(object sender, RoutedEventArgs e)
        {
            // Runs only when the remote window exists and EveryWhereConnect is set; otherwise
            // message 1288 is shown.
            if (myApp.weveryWhereWindow != null && myApp.SEMode.EveryWhereConnect)
            {
                myApp.weveryWhereWindow.recuperCleesADB();
            }
            else
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(1288));
            }
        }
        //---------------------------------------------------------------------------
        private void ButtonClickADB3(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("vous devriez avoir de l'aide un de ces jours...");
        }
        //---------------------------------------------------------------------------
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the stored MaintenanceType (list index + 1), so a selection changed
            // but not yet applied still launches the previously saved method; 0 and values above 6
            // do nothing.
            switch (computer.MaintenanceType)
            {
                case 1:
                    remoteVNC();
                    break;
                case 2:
                    remoteTeamViewer();
                    break;
                case 3:
                    remoteChrome();
                    break;
                case 4:// https://chunkvnc.win
                    remoteChunkVNC();
                    break;
                case 5:
                    remoteRDP();
                    break;
                case 6:
                    remoteVysor();
                    break;
            }

        }
        //---------------------------------------------------------------------------
        private void z2e_Click(object sender, RoutedEventArgs e)
        {
            // Needs the same connected state as ButtonClickADB2; otherwise message 1288 is shown.
            if (myApp.weveryWhereWindow != null && myApp.SEMode.EveryWhereConnect)
            {
                // The dialog starts from the application's selected level, not from this
                // computer's current level.
                int level = myApp.selectedScheduleLevel;
                AskOneScheduleLevel aosl = new AskOneScheduleLevel(myApp.TVT.getMessage(1574), level);
                aosl.Owner = Application.Current.MainWindow;
                aosl.ShowDialog();
                // com 0 means the dialog was cancelled, and the level is then left unchanged.
                if (aosl.com == 0)
                    return;
                level = aosl.res;
                changeLevel(level);
            }
            else
            {
                myApp.TVTMessageBox(myApp.TVT.getMessage(1288));
            }
        }
        //------------------------------------------------------------------------
        public void changeLevel(int level)
        {
            // Level 0 is refused with a message and leaves the record untouched.
            if (level == 0)
            {
                MessageBox.Show("You must select a schedule Level!");
            }
            else
            {
                computer.level = level;
                // Saves before the name check below, so the new level is stored even when its name
                // turns out empty; the save also recomputes S1 from it.
                updateParams(true);
                ScheduleLevel.Text = myApp.getFullScheduleLevelName(level,"");
                // ModifierScheduleLevel is called only when the level resolves to a non-empty
                // name.
                if (ScheduleLevel.Text == "")
                {
                    MessageBox.Show("You must re-select level: name is empty!");
                }
                else
                    myApp.weveryWhereWindow.ModifierScheduleLevel(computer);
            }
        }
        //------------------------------------------------------------------------
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Level 0 does nothing; any other level is passed to myselectItem on myApp.W1's
            // myScheduleLevelsControl.
            if (computer.level != 0)
                myApp.W1.myScheduleLevelsControl.myselectItem(computer.level);
        }
        //------------------------------------------------------------------------
        private void archiveLogClick(object sender, System.Windows.RoutedEventArgs e)
        {
            string targetfiles;
            // modeServer 1 lets the user pick one archive on the server and download it; any other
            // mode opens a file browser on the computer's log folder.
            if (myApp.TVT.modeServer == 1)
            {
                //--- mode server
                string repert = myApp.choixFichierSurServeur("logfiles\\Player-PCs\\" + computer.counterID.ToString() , 0, myApp.TVT.getMessage(446), ".zip", "Archive files (.zip)|*.zip", false);
                // An empty result from the picker means nothing was chosen, and no transfer is
                // queued.
                if (repert != "")
                {
                    List<transferClass> ls1 = new List<transferClass>();
                    transferClass z1 = new transferClass();

                    z1._sourceFilename = "logfiles\\Player-PCs\\" + computer.counterID.ToString() + "\\" + repert;
                    string nom = computer.PCName;
                    // Colons in the computer name are replaced for the local folder name: "Hall:2"
                    // with counterID 15 becomes folder "Hall_2_ID15".
                    nom = nom.Replace(":", "_");
                    z1._destFilename = myApp.TVT.BraraLinLocalDirectory + "\\logfiles\\Player-PCs\\" + nom + "_ID"+computer.counterID.ToString()+"\\" + repert;
                    z1._mode = 0;
                    z1._afaire = 1;
                    z1._status = 0;
                    z1._typeSource = 0;
                    z1._mustSetLastModified = false;

                    ls1.Add(z1);

                    // A single-entry list is handed to the transfer window, which carries out the
                    // copy.
                    myApp.openTransferWindow(ls1);
                }
            }
            else
            {
                targetfiles = myApp.TVT.BraraLinDir + "\\\\logfiles\\\\Player-PCs\\\\" + computer.counterID.ToString();
                // "/select," makes the file browser open with the target highlighted instead of
                // opening the target itself.
                string argument = "/select, " + targetfiles;
                System.Diagnostics.Process.Start("explorer.exe", argument);
            }
        }
    }
}
