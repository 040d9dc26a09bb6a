/*
 * Builds a tile launcher from the dashboard items held by the running App, and turns tile clicks
 * into page navigations inside Window2W's frame. On first load the control finds its
 * TELREVEXDashboard in myApp.tvapl by myApp.dashBoardID. initDashBoard then runs chercheAdmin
 * (separator text, admin and signage IDs) before addtile, which filters each item through
 * valideTile and adds zero, one or several tiles to headTiles under the current group header. Each
 * command tile carries a numeric Tag and a Name ending in "X" plus the item's compteur; clickNew
 * reads both back to find the item and passes it to startCommand. startCommand copies item values
 * into App fields and navigates to a page created on first use and then reused. startCommandHead
 * gives the same dispatch without a click and is used once per process for the automatic start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace QuaviZo.sources
{

    /// <summary>
    /// Logique d'interaction pour MainDashboard.xaml
    /// </summary>
    public partial class MainDashboard : UserControl
    {
        /// <summary>
        /// Application object shared with the dashboard pages; startCommand hands item values to
        /// pages through its dashBoardValue fields, because those pages are created without
        /// arguments and stored on the App for reuse.
        /// </summary>
        public App myApp;
        /// <summary>
        /// Dashboard taken from myApp.tvapl on first load. It stays null when no ID is set, when
        /// the ID is not in tvapl, or when loading throws; in those cases no tiles are built, so
        /// clickNew and startCommand only run while it is set.
        /// </summary>
        public TELREVEXDashboard myD = null;

        #region "pour les groupes"

        /// <summary>
        /// Group headers that already have a tile. The first tile placed under a header gets
        /// IsFlowBreak, so the layout starts a new run for that group, and later tiles under the
        /// same header flow after it. Reset at every initDashBoard.
        /// </summary>
        private List<string> generatedGroups = new List<string>();

        #endregion

        /// <summary>
        /// Header given to each new tile. It starts as a localized message, is replaced by the
        /// user's separateur in chercheAdmin when that is non-empty, and changes again whenever
        /// addtile meets a mid 5 separator item, so each change affects only tiles added after it.
        /// </summary>
        public string groupName;

        /// <summary>
        /// Guards UserControl_Loaded_1 so tiles are built once per instance. WPF can raise Loaded
        /// again when the control re-enters the visual tree, and a second pass would call
        /// RegisterName with names that are already registered.
        /// </summary>
        public bool veryFirstTime = true;

        /// <summary>
        /// Static, so shared by all instances: the automatic start through wallConfig.txt is tried
        /// by the first instance that finds its dashboard, and never again in the process, even if
        /// that attempt launched nothing.
        /// </summary>
        public static bool autoStart;
        /// <summary>
        /// signageID1 to signageID3 receive userID1 to userID3 of the last type 20, mid 7 item that
        /// chercheAdmin walks over.
        /// </summary>
        public int signageID1 = 0;
        public int signageID2 = 0;

        public int signageID3 = 0;

        /// <summary>
        /// Separator text of the current user, set by chercheAdmin. When non-empty it becomes
        /// groupName before any tile is built, and it also outranks the Title of a separator item
        /// at index 0.
        /// </summary>
        public string separateur = "";

        public MainDashboard()
        {
            // The cast gives null if the running application is not App, and the next line would
            // then throw.
            myApp = Application.Current as App;
            myApp.TELREVEX.AjouteDebug("Maindashboard");
            // Registered on the App before InitializeComponent, so the App can reach this control
            // as soon as it is constructed.
            myApp.wMainDashboard = this;
            InitializeComponent();
            // Default group header until chercheAdmin or a separator item replaces it.
            groupName = myApp.TELREVEX.getMessage(1790);
            veryFirstTime = true;
            myApp.TELREVEX.AjouteDebug("Maindashboard1");
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (veryFirstTime)
            {
                myApp.TELREVEX.AjouteDebug("Maindashboard2");

                // Cleared before the work starts, so a first load that fails is not retried on
                // later Loaded events.
                veryFirstTime = false;
                try
                {
                    // An ID of 0 means no dashboard was chosen, and an ID missing from tvapl is
                    // logged as an unset starting level. Both leave myD null and the control
                    // empty.
                    if (myApp.dashBoardID != 0)
                    {
                        if (myApp.tvapl.ContainsKey(myApp.dashBoardID))
                        {
                            myD = myApp.tvapl[myApp.dashBoardID];
                            initDashBoard();

                            if (!autoStart)
                            {
                                autoStart = true;
                                // Auto start needs prive\wallConfig.txt under
                                // BraraLinLocalDirectory to exist and the item list to have at
                                // least two entries. Only ldi[1], the second item, is launched,
                                // and startCommandHead does nothing unless that item is type 20
                                // with a mid it maps to a tag. autoStart is set before these
                                // checks, so a failed check is not tried again.
                                string fnleu = myApp.TELREVEX.BraraLinLocalDirectory + @"\prive\wallConfig.txt"; // fichier local 
                                if (System.IO.File.Exists(fnleu) && myD.ldi != null && myD.ldi.Count > 1)
                                {
                                    startCommandHead(myD.ldi[1]);
                                }
                            }
                        }
                        else
                        {
                            myD = null;
                            myApp.TELREVEX.AjouteDebug("Dashboard: starting level not set in user profile, signage profile, or dashboard admin profile");
                        }
                    }
                    else
                    {
                        myD = null;
                        myApp.TELREVEX.AjouteDebug("Dashboard: No dashboard ID!");

                    }
                }
                catch (Exception err)
                {
                    // Any exception in the lookup, the tile build or the auto start is logged and
                    // clears myD. Tiles already added to headTiles before the exception stay on
                    // screen.
                    if (err.Message != null) myApp.TELREVEX.AjouteDebug("MainDashboard error:" + err.Message);
                    myD = null;
                }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Adds the tiles for one item at list position i. For type 20 the mid decides: mid 3 and
        /// mid 4 add fixed sets of five and six command tiles, mid 5 adds none and only changes
        /// groupName, mids 6 to 12 and 14 to 26 add one tile each, and any other mid adds nothing.
        /// Items of other types add one tile whose Tag is i. Every tile gets the current header,
        /// the flow-break check against generatedGroups, clickNew as its Click handler, and a
        /// registered name.
        /// </summary>
        public void addtile(TELREVEXDashboardItem it, int i)
        {
            // Items rejected by valideTile add no tile; a rejected mid 5 item also leaves
            // groupName unchanged.
            if (!valideTile(it)) return;
            string title = "";
            // Only the default branch uses this title. Each single-tile type 20 case recomputes it
            // from Title or from its own default text, and the mid 3 and mid 4 bundles ignore it.
            if (it.Title == "")
            {
                title = it.name;
            }
            else
            {
                title = it.Title;
            }
            // compteur ends every command tile's Name after "X", and clickNew parses it back to
            // find this item. Example: i = 2, Tag 106, compteur 57 gives "MyTile2106X57".
            int comp = it.compteur;
            switch (it.type)
            {
                case 20:
                    switch (it.mid)
                    {
                        // Mid 3 adds five small tiles in this order: Tags 100, 105, 103, 108 and
                        // 104. Each name embeds its own tag, so the five names stay distinct for
                        // RegisterName. Headers come from getMessage or fixed text, never from the
                        // item's Title.
                        case 3:
                            DevExpress.Xpf.LayoutControl.Tile IPTVM1 = new DevExpress.Xpf.LayoutControl.Tile { Header = myApp.TELREVEX.getMessage(1761), Name = "MyTile" + i.ToString() + (100).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TM1 = IPTVM1;
                            TM1.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            // Only the first tile under a header gets IsFlowBreak; inside this
                            // bundle that is the first tile, and only if no earlier item already
                            // used the header.
                            if (!generatedGroups.Contains(groupName))
                            {
                                TM1.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TM1.Tag = 100;
                            TM1.Content = getThumb(0, "bt_channel_a.png");
                            TM1.Click += clickNew;
                            // The name goes into this control's name scope. RegisterName throws on
                            // a name that is already registered, which happens if the same index,
                            // tag and compteur combination is added twice.
                            this.headTiles.Children.Add(TM1);
                            RegisterName(TM1.Name, TM1);
                            DevExpress.Xpf.LayoutControl.Tile IPTVRM1 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Radios", Name = "MyTile" + i.ToString() + (105).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TRM1 = IPTVRM1;
                            TRM1.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TRM1.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TRM1.Tag = 105;
                            TRM1.Content = getThumb(0, "bt_radio.png");
                            TRM1.Click += clickNew;
                            this.headTiles.Children.Add(TRM1);
                            RegisterName(TRM1.Name, TRM1);
                            DevExpress.Xpf.LayoutControl.Tile IPTVDM1 = new DevExpress.Xpf.LayoutControl.Tile { Header = myApp.TELREVEX.getMessage(1759), Name = "MyTile" + i.ToString() + (103).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TDM1 = IPTVDM1;
                            TDM1.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TDM1.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TDM1.Tag = 103;
                            TDM1.Content = getThumb(0, "bt_locations_a.png");
                            TDM1.Click += clickNew;
                            this.headTiles.Children.Add(TDM1);
                            RegisterName(TDM1.Name, TDM1);
                            DevExpress.Xpf.LayoutControl.Tile IPTVMASM1 = new DevExpress.Xpf.LayoutControl.Tile { Header = myApp.TELREVEX.getMessage(1982), Name = "MyTile" + i.ToString() + (108).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TMASM1 = IPTVMASM1;
                            TMASM1.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TMASM1.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TMASM1.Tag = 108;
                            TMASM1.Content = getThumb(0, "bt_message.png");
                            TMASM1.Click += clickNew;
                            this.headTiles.Children.Add(TMASM1);
                            RegisterName(TMASM1.Name, TMASM1);
                            // In server mode with a non-zero userID, the message design list for
                            // that user is fetched while the tiles are built, between the message
                            // tile and the settings tile.
                            if ((myApp.TELREVEX.modeServer == 1) && (it.userID != 0))
                            {
                                myApp.getDesignListForMessages(it.userID);
                            }
                            DevExpress.Xpf.LayoutControl.Tile IPTVPM1 = new DevExpress.Xpf.LayoutControl.Tile { Header = myApp.TELREVEX.getMessage(1760), Name = "MyTile" + i.ToString() + (104).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TPM1 = IPTVPM1;
                            TPM1.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TPM1.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TPM1.Tag = 104;
                            TPM1.Content = getThumb(0, "bt_parametres_a.png");
                            TPM1.Click += clickNew;
                            this.headTiles.Children.Add(TPM1);
                            RegisterName(TPM1.Name, TPM1);
                            break;

                        // Mid 4 adds six small tiles with fixed headers: Tags 100, 105, 101, 124,
                        // 102 and 103. The Tag 105 tile here uses the channel image.
                        case 4:
                            DevExpress.Xpf.LayoutControl.Tile IPTVM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Channels", Name = "MyTile" + i.ToString() + (100).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TM2 = IPTVM2;
                            TM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TM2.Tag = 100;
                            TM2.Content = getThumb(0, "bt_channel_a.png");
                            TM2.Click += clickNew;
                            this.headTiles.Children.Add(TM2);
                            RegisterName(TM2.Name, TM2);
                            DevExpress.Xpf.LayoutControl.Tile IPTVRM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Radios", Name = "MyTile" + i.ToString() + (105).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TRM2 = IPTVRM2;
                            TRM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TRM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TRM2.Tag = 105;
                            TRM2.Content = getThumb(0, "bt_channel_a.png");
                            TRM2.Click += clickNew;
                            this.headTiles.Children.Add(TRM2);
                            RegisterName(TRM2.Name, TRM2);
                            DevExpress.Xpf.LayoutControl.Tile IPTVCGM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Channels Groups", Name = "MyTile" + i.ToString() + (101).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TCGM2 = IPTVCGM2;
                            TCGM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TCGM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TCGM2.Tag = 101;
                            TCGM2.Content = getThumb(0, "bt_channel_groups_a.png");
                            TCGM2.Click += clickNew;
                            this.headTiles.Children.Add(TCGM2);
                            RegisterName(TCGM2.Name, TCGM2);
                            DevExpress.Xpf.LayoutControl.Tile IPTVmDRMM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Drms", Name = "MyTile" + i.ToString() + (124).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TmDRMM2 = IPTVmDRMM2;
                            TmDRMM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TmDRMM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TmDRMM2.Tag = 124;
                            TmDRMM2.Content = getThumb(0, "bt_channel_groups_a.png");
                            TmDRMM2.Click += clickNew;
                            this.headTiles.Children.Add(TmDRMM2);
                            RegisterName(TmDRMM2.Name, TmDRMM2);
                            DevExpress.Xpf.LayoutControl.Tile IPTVBM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Bouquets", Name = "MyTile" + i.ToString() + (102).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TBM2 = IPTVBM2;
                            TBM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TBM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TBM2.Tag = 102;
                            TBM2.Content = getThumb(0, "bt_tariffs_a.png");
                            TBM2.Click += clickNew;
                            this.headTiles.Children.Add(TBM2);
                            RegisterName(TBM2.Name, TBM2);
                            DevExpress.Xpf.LayoutControl.Tile IPTVLM2 = new DevExpress.Xpf.LayoutControl.Tile { Header = "Locations", Name = "MyTile" + i.ToString() + (103).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TLM2 = IPTVLM2;
                            TLM2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TLM2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TLM2.Tag = 103;
                            TLM2.Content = getThumb(0, "bt_locations_a.png");
                            TLM2.Click += clickNew;
                            this.headTiles.Children.Add(TLM2);
                            RegisterName(TLM2.Name, TLM2);
                            break;

                        // Separator item: it sets groupName for the tiles that follow and adds
                        // none itself. At index 0 a non-empty user separateur wins over the item's
                        // Title; at any other index a non-empty Title wins. An empty Title keeps
                        // the current header. Example: separateur "Admin" with ldi[0] titled "TV"
                        // keeps "Admin", and a later separator titled "Walls" puts the tiles after
                        // it under "Walls".
                        case 5:
                            if (i == 0)
                            {
                                if (separateur != "")
                                    groupName = separateur;
                                else
                                {
                                    if (it.Title != "")
                                        groupName = it.Title;
                                }
                            }
                            else
                            {
                                if (it.Title != "")
                                    groupName = it.Title;
                            }
                            break;

                        // From here each case adds a single tile in the same way: the item's Title
                        // if non-empty, else a message or fixed text, as header; a fixed Tag that
                        // clickNew passes to startCommand; and that tag inside the Name. Mid 6 is
                        // Tag 106.
                        case 6:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1903);
                            DevExpress.Xpf.LayoutControl.Tile IPTVChannelGroups2 = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (106).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXRechercheEverywhere = IPTVChannelGroups2;
                            GIDXRechercheEverywhere.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXRechercheEverywhere.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXRechercheEverywhere.Tag = 106;
                            GIDXRechercheEverywhere.Content = getThumb(0, "bt_gerer_diffuseur.png");
                            GIDXRechercheEverywhere.Click += clickNew;
                            this.headTiles.Children.Add(GIDXRechercheEverywhere);
                            RegisterName(GIDXRechercheEverywhere.Name, GIDXRechercheEverywhere);
                            break;

                        case 7:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1981);
                            DevExpress.Xpf.LayoutControl.Tile IPTVChannelGroupsChannels = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (107).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXRechercheChannel = IPTVChannelGroupsChannels;
                            GIDXRechercheChannel.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXRechercheChannel.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXRechercheChannel.Tag = 107;
                            GIDXRechercheChannel.Content = getThumb(0, "bt_channel_a.png");
                            GIDXRechercheChannel.Click += clickNew;
                            this.headTiles.Children.Add(GIDXRechercheChannel);
                            RegisterName(GIDXRechercheChannel.Name, GIDXRechercheChannel);
                            break;

                        case 8:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1761);
                            // Mids 8 to 12 reuse the bundle tags 100, 105, 103, 108 and 104, so
                            // they open the same pages as the matching mid 3 and mid 4 tiles.
                            DevExpress.Xpf.LayoutControl.Tile IPTVIPTVChannel = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (100).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXChannels = IPTVIPTVChannel;
                            GIDXChannels.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXChannels.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXChannels.Tag = 100;
                            GIDXChannels.Content = getThumb(0, "bt_channels.png");
                            GIDXChannels.Click += clickNew;
                            this.headTiles.Children.Add(GIDXChannels);
                            RegisterName(GIDXChannels.Name, GIDXChannels);
                            break;

                        case 9:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Radios";
                            DevExpress.Xpf.LayoutControl.Tile IPTVIPTVRadios = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (105).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXRadios = IPTVIPTVRadios;
                            GIDXRadios.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXRadios.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXRadios.Tag = 105;
                            GIDXRadios.Content = getThumb(0, "bt_radio.png");
                            GIDXRadios.Click += clickNew;
                            this.headTiles.Children.Add(GIDXRadios);
                            RegisterName(GIDXRadios.Name, GIDXRadios);
                            break;

                        case 10:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1759);
                            DevExpress.Xpf.LayoutControl.Tile IPTVIPTVDisplays = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (103).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXDisplays = IPTVIPTVDisplays;
                            GIDXDisplays.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXDisplays.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXDisplays.Tag = 103;
                            GIDXDisplays.Content = getThumb(0, "bt_localisation.png");
                            GIDXDisplays.Click += clickNew;
                            this.headTiles.Children.Add(GIDXDisplays);
                            RegisterName(GIDXDisplays.Name, GIDXDisplays);
                            break;

                        case 11:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1982);
                            DevExpress.Xpf.LayoutControl.Tile IPTVMessageAdmin = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (108).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXMessageAdmin = IPTVMessageAdmin;
                            GIDXMessageAdmin.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXMessageAdmin.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXMessageAdmin.Tag = 108;
                            GIDXMessageAdmin.Content = getThumb(0, "bt_messages.png");
                            GIDXMessageAdmin.Click += clickNew;
                            this.headTiles.Children.Add(GIDXMessageAdmin);
                            RegisterName(GIDXMessageAdmin.Name, GIDXMessageAdmin);
                            break;

                        case 12:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(1760);
                            DevExpress.Xpf.LayoutControl.Tile IPTVParameters = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (104).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXParameters = IPTVParameters;
                            GIDXParameters.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXParameters.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXParameters.Tag = 104;
                            GIDXParameters.Content = getThumb(0, "bt_parametres.png");
                            GIDXParameters.Click += clickNew;
                            this.headTiles.Children.Add(GIDXParameters);
                            RegisterName(GIDXParameters.Name, GIDXParameters);
                            break;

                        case 14:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(2015);
                            // Mid 14 also marks the dashboard admin: chercheAdmin takes this
                            // item's userID as dashAdminID, which valideTile then uses to filter
                            // tiles.
                            DevExpress.Xpf.LayoutControl.Tile IPTVUserAdmin = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (109).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXUserAdmin = IPTVUserAdmin;
                            GIDXUserAdmin.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXUserAdmin.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXUserAdmin.Tag = 109;
                            GIDXUserAdmin.Content = getThumb(0, "bt_utilisateurs.png");
                            GIDXUserAdmin.Click += clickNew;
                            this.headTiles.Children.Add(GIDXUserAdmin);
                            RegisterName(GIDXUserAdmin.Name, GIDXUserAdmin);
                            break;

                        case 15:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = myApp.TELREVEX.getMessage(2030);
                            DevExpress.Xpf.LayoutControl.Tile IPTVRD = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (110).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile GIDXRD = IPTVRD;
                            GIDXRD.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                GIDXRD.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            GIDXRD.Tag = 110;
                            GIDXRD.Content = getThumb(0, "bt_channel_a.png");
                            GIDXRD.Click += clickNew;
                            this.headTiles.Children.Add(GIDXRD);
                            RegisterName(GIDXRD.Name, GIDXRD);
                            break;

                        case 16:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "TELREVEXUploader";
                            DevExpress.Xpf.LayoutControl.Tile IPTVUploader = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (111).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TU = IPTVUploader;
                            TU.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TU.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TU.Tag = 111;
                            TU.Content = getThumb(0, "bt_channel_a.png");
                            TU.Click += clickNew;
                            this.headTiles.Children.Add(TU);
                            RegisterName(TU.Name, TU);
                            break;

                        case 17:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "SDIS";
                            DevExpress.Xpf.LayoutControl.Tile IPTVSDIS = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (112).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TS = IPTVSDIS;
                            TS.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TS.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TS.Tag = 112;
                            TS.Content = getThumb(0, "bt_channel_a.png");
                            TS.Click += clickNew;
                            this.headTiles.Children.Add(TS);
                            RegisterName(TS.Name, TS);
                            break;

                        case 18:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "RSS Feeds";
                            DevExpress.Xpf.LayoutControl.Tile IPTVRSS = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (114).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TR = IPTVRSS;
                            TR.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TR.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TR.Tag = 114;
                            TR.Content = getThumb(0, "bt_actualites.png");
                            TR.Click += clickNew;
                            this.headTiles.Children.Add(TR);
                            RegisterName(TR.Name, TR);
                            break;

                        case 19:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Groups";
                            DevExpress.Xpf.LayoutControl.Tile IPTVGROUP = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (115).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TG = IPTVGROUP;
                            TG.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TG.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TG.Tag = 115;
                            TG.Content = getThumb(0, "bt_groupes_chambres.png");
                            TG.Click += clickNew;
                            this.headTiles.Children.Add(TG);
                            RegisterName(TG.Name, TG);
                            break;

                        case 20:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Booking";
                            DevExpress.Xpf.LayoutControl.Tile IPTVBOOK = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (116).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TB = IPTVBOOK;
                            TB.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TB.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TB.Tag = 116;
                            TB.Content = getThumb(0, "bt_groupes_chambres.png");
                            TB.Click += clickNew;
                            this.headTiles.Children.Add(TB);
                            RegisterName(TB.Name, TB);
                            break;
                        // Mid 26 gets Tag 122, which startCommand routes to the booking V2
                        // handling. Its Name carries 116, but clickNew reads only the part after
                        // "X" from the name, so dispatch follows the Tag.
                        case 26:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Booking V2";
                            DevExpress.Xpf.LayoutControl.Tile IPTVBOOK2 = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (116).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TB2 = IPTVBOOK2;
                            TB2.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TB2.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TB2.Tag = 122;
                            TB2.Content = getThumb(0, "bt_groupes_chambres.png");
                            TB2.Click += clickNew;
                            this.headTiles.Children.Add(TB2);
                            RegisterName(TB2.Name, TB2);
                            break;

                        case 21:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Licences";
                            DevExpress.Xpf.LayoutControl.Tile IPTVLIC = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (117).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TL = IPTVLIC;
                            TL.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TL.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TL.Tag = 117;
                            TL.Content = getThumb(0, "bt_groupes_chambres.png");
                            TL.Click += clickNew;
                            this.headTiles.Children.Add(TL);
                            RegisterName(TL.Name, TL);
                            break;
                        case 22:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Zones";
                            DevExpress.Xpf.LayoutControl.Tile IPTVZONES = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (118).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TZ = IPTVZONES;
                            TZ.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TZ.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TZ.Tag = 118;
                            TZ.Content = getThumb(0, "bt_localisation.png");
                            TZ.Click += clickNew;
                            this.headTiles.Children.Add(TZ);
                            RegisterName(TZ.Name, TZ);
                            break;
                        case 23:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Télécommande";
                            DevExpress.Xpf.LayoutControl.Tile IPTVTELZone = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (119).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TTELZ = IPTVTELZone;
                            TTELZ.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TTELZ.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TTELZ.Tag = 119;
                            TTELZ.Content = getThumb(0, "bt_telecommande_device.png");
                            TTELZ.Click += clickNew;
                            this.headTiles.Children.Add(TTELZ);
                            RegisterName(TTELZ.Name, TTELZ);
                            break;
                        case 24:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "PlayList Manager";
                            DevExpress.Xpf.LayoutControl.Tile IPTVPlaylistManager = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (120).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TPM = IPTVPlaylistManager;
                            TPM.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TPM.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TPM.Tag = 120;
                            TPM.Content = getThumb(0, "bt_telecommande_device.png");
                            TPM.Click += clickNew;
                            this.headTiles.Children.Add(TPM);
                            RegisterName(TPM.Name, TPM);
                            break;
                        case 25:
                            if (it.Title != "")
                                title = it.Title;
                            else
                                title = "Irregular Wall";
                            DevExpress.Xpf.LayoutControl.Tile IPTVIrregularWall = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString() + (121).ToString() + "X" + comp.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                            DevExpress.Xpf.LayoutControl.Tile TIW = IPTVIrregularWall;
                            TIW.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                            if (!generatedGroups.Contains(groupName))
                            {
                                TIW.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                                generatedGroups.Add(groupName);
                            }
                            TIW.Tag = 121;
                            TIW.Content = getThumb(0, "bt_telecommande_device.png");
                            TIW.Click += clickNew;
                            this.headTiles.Children.Add(TIW);
                            RegisterName(TIW.Name, TIW);
                            break;
                    }
                    break;

                default:
                    // Items of any type other than 20 get one tile whose Tag is their list index
                    // and whose Name has no "X". clickNew sends Tags below 100 to its index
                    // branch, which reads the item's type there. The image comes from the item's
                    // imageID.
                    DevExpress.Xpf.LayoutControl.Tile IPTVDefault = new DevExpress.Xpf.LayoutControl.Tile { Header = title, Name = "MyTile" + i.ToString(), Size = DevExpress.Xpf.LayoutControl.TileSize.Small };
                    DevExpress.Xpf.LayoutControl.Tile TD = IPTVDefault;
                    TD.SetValue(DevExpress.Xpf.LayoutControl.TileLayoutControl.GroupHeaderProperty, groupName);
                    if (!generatedGroups.Contains(groupName))
                    {
                        TD.SetValue(DevExpress.Xpf.LayoutControl.FlowLayoutControl.IsFlowBreakProperty, true);
                        generatedGroups.Add(groupName);
                    }
                    TD.Tag = i;
                    TD.Content = getThumb(it.imageID, "");
                    TD.Click += clickNew;
                    this.headTiles.Children.Add(TD);
                    RegisterName(TD.Name, TD);
                    break;
            }
        }

        public System.Windows.Controls.Image getThumb(int imageID, string uriSource)
        {
            bool fini = true;
            System.Windows.Controls.Image image1 = new System.Windows.Controls.Image();
            if (imageID != 0)
            {
                try
                {
                    string name = myApp.getFullName(imageID, false, false);
                    // In server mode the resolved name is put in URL form: backslashes become
                    // slashes and spaces become %20, so "dir\my pic.png" becomes
                    // "dir/my%20pic.png". Other characters are left as they are.
                    if (myApp.TELREVEX.modeServer == 1 && name != null)
                    {
                        name = name.Replace('\\', '/');
                        name = name.Replace(" ", "%20");
                    }
                    string ncache = "";
                    // downloadEnCache writes the local cached path into ncache, and the bitmap is
                    // loaded from that path rather than from name.
                    myApp.downloadEnCache(name, ref ncache, false);
                    Uri uri = new Uri(ncache, UriKind.RelativeOrAbsolute);
                    image1.Source = new BitmapImage(uri);
                    fini = false;
                }
                catch (Exception ex)
                {
                    // Any failure here is logged and leaves fini true, so the resource image or
                    // the default image is used instead. This covers an unresolved name, a failed
                    // download, a bad URI and an unreadable image.
                    if (ex.Message != null) myApp.TELREVEX.AjouteDebug("getThumb error:" + ex.Message);
                }
            }
            // An empty uriSource, which is what default tiles pass, skips straight to the default
            // image.
            if (fini && uriSource != "")
            {
                // url file
                Uri uri = new Uri("pack://application:,,,/Images1/" + uriSource, UriKind.RelativeOrAbsolute);
                image1.Source = new BitmapImage(uri);
                fini = false;
            }

            if (fini) //default value
            {
                string source = myApp.TELREVEX.BraraLinLocalDirectory + "\\QuaviZo\\Images1\\";
                string name = source + "defaultTile.png";
                BitmapImage default1 = myApp.getBitmapImage(name);
                image1.Source = default1;
            }
            return image1;
        }

        /// <summary>
        /// Routes a tile click by its Tag. Tags of 100 and above are commands: the compteur after
        /// the first 'X' in the Name picks the item, and startCommand runs with the Tag. Lower tags
        /// are list indexes, and the item's type picks a page here.
        /// </summary>
        private void clickNew(object sender, System.EventArgs e)
        {

            DevExpress.Xpf.LayoutControl.Tile tile = sender as DevExpress.Xpf.LayoutControl.Tile;
            if (tile != null)
            {
                // addtile always stores an int in Tag, and this unboxing cast relies on that.
                int t = (int)tile.Tag;
                if (t >= 100)
                {
                    TELREVEXDashboardItem d = null;
                    string s = tile.Name;
                    // "MyTile" contains no 'X', so the first X is the one placed before compteur.
                    // Example: "MyTile2106X57" gives s = "57" and num = 57.
                    int index = s.IndexOf('X');
                    if (index != -1)
                    {
                        s = s.Substring(index + 1);
                        int num = 0;
                        try
                        {
                            // A failed parse leaves num at 0, so the first item whose compteur is
                            // 0, if any, is used.
                            num = Int32.Parse(s);
                        }
                        catch
                        {

                        }
                        // The first item with a matching compteur wins. If none matches, the click
                        // does nothing.
                        for (int i = 0; i < myD.ldi.Count; i++)
                        {
                            if (myD.ldi[i].compteur == num)
                            {
                                d = myD.ldi[i];
                                startCommand(d, t);
                                break;
                            }

                        }
                    }
                }
                else
                {
                    // t must be a valid index into ldi, otherwise the click does nothing. Before
                    // navigating, the item's mid goes into App.dashBoardValue and its Title, or
                    // Name when Title is empty, goes into dashboardTitle for the page that opens.
                    if (myD.ldi != null && myD.ldi.Count > t)
                    {

                        myApp.dashBoardValue = myD.ldi[t].mid;
                        if (myD.ldi[t].Title != "") myApp.dashboardTitle = myD.ldi[t].Title; else myApp.dashboardTitle = myD.ldi[t].Name;
                        // Type 4 opens DasheDesignWindow and type 5 opens DashBDDWindow, each
                        // created on first use and kept on the App; any other type only shows a
                        // message box.
                        switch (myD.ldi[t].type)
                        {
                            case 4:
                                if (myApp.wDasheDesignWindow == null) myApp.wDasheDesignWindow = new DasheDesignWindow();
                                myApp.Window2W.myFrame.Navigate(myApp.wDasheDesignWindow);
                                break;
                            case 5:
                                if (myApp.wDashBDDWindow == null) myApp.wDashBDDWindow = new DashBDDWindow();
                                myApp.Window2W.myFrame.Navigate(myApp.wDashBDDWindow);
                                break;
                            default:
                                MessageBox.Show("not supported right now");
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs an item's command without a click, as the automatic start does. It maps mid to the
        /// same Tag that addtile gives the single-tile mids 6 to 12 and 14 to 19. Any other mid,
        /// and any type other than 20, leaves t at 0, and nothing runs. Example: type 20, mid 10
        /// gives t = 103, which opens the locations page.
        /// </summary>
        public void startCommandHead(TELREVEXDashboardItem it)
        {
            int comp = it.compteur;
            int t = 0;
            switch (it.type)
            {
                case 20:
                    switch (it.mid)
                    {
                        case 6:
                            t = 106;
                            break;
                        case 7:
                            t = 107;
                            break;
                        case 8:
                            t = 100;
                            break;
                        case 9:
                            t = 105;
                            break;
                        case 10:
                            t = 103;
                            break;
                        case 11:
                            t = 108;
                            break;
                        case 12:
                            t = 104;
                            break;
                        case 14:
                            t = 109;
                            break;
                        case 15:
                            t = 110;
                            break;
                        case 16:
                            t = 111;
                            break;
                        case 17:
                            t = 112;
                            break;
                        case 18:
                            t = 114;
                            break;
                        case 19:
                            t = 115;
                            break;
                    }
                    break;
            }
            if (t != 0)
            {
                startCommand(it, t);
            }
        }

        /// <summary>
        /// Opens the page for one command Tag. Most cases call loadIPTVConfig with the dashboard,
        /// copy item fields into the App's dashBoardValue fields, create the page into its App
        /// field if it is null, and navigate Window2W.myFrame to it. Each page is therefore built
        /// once, and later visits reuse the same instance with fresh App values. A null item or an
        /// unknown tag does nothing.
        /// </summary>
        private void startCommand(TELREVEXDashboardItem d, int tag)
        {
            if (d != null)
            {
                switch (tag)
                {
                    case 100: // IPTV channels
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashIPTVChannelsWindow == null) myApp.wDashIPTVChannelsWindow = new DashIPTVChannelsWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIPTVChannelsWindow);
                        break;
                    case 101: // IPTV channel groups
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashIPTVChannelGroupsWindow == null) myApp.wDashIPTVChannelGroupsWindow = new DashIPTVChannelGroupsWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIPTVChannelGroupsWindow);
                        break;
                    case 102: // IPTV tariffs
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashIPTVChannelTarrifsWindow == null) myApp.wDashIPTVChannelTarrifsWindow = new DashIPTVChannelTarrifsWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIPTVChannelTarrifsWindow);
                        break;
                    case 103: // IPTV locations
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashLocationsWindow == null) myApp.wDashLocationsWindow = new DashLocationsWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashLocationsWindow);
                        break;
                    case 104:
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashConfigurationWindow == null) myApp.wDashConfigurationWindow = new DashConfigurationWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashConfigurationWindow);
                        break;
                    case 105:
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashIPTVRadiosWindow == null) myApp.wDashIPTVRadiosWindow = new DashIPTVRadiosWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIPTVRadiosWindow);
                        break;
                    case 106:
                        // Tag 106 passes the item's userID and userIDS1 to the App before the
                        // configuration load and navigation.
                        myApp.dashBoardValue = d.userID;
                        myApp.dashBoardValueS1 = d.userIDS1;
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashEveryWhereWindow == null) myApp.wDashEveryWhereWindow = new DashEveryWhereWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashEveryWhereWindow);
                        break;
                    case 107:
                        // Tag 107 does not navigate: it hides Window2W, shows W1 and sets W1's
                        // doitOpening flag.
                        myApp.Window2W.Hide();
                        myApp.W1.Show();
                        myApp.W1.doitOpening = true;
                        break;
                    case 108: // IPTV message admin
                        myApp.loadIPTVConfig(myD);
                        // Tag 108 also passes the item's userID after the configuration load.
                        myApp.dashBoardValue = d.userID;
                        if (myApp.wDashMessagesWindow == null) myApp.wDashMessagesWindow = new DashMessagesWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashMessagesWindow);

                        break;
                    case 109: // IPTV user admin
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashAdministrationWindow == null) myApp.wDashAdministrationWindow = new DashAdministrationWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashAdministrationWindow);
                        break;

                    case 110: // IPTV rd

                        // Tag 110 copies userID to userID4 into dashBoardValue to dashBoardValue4,
                        // and Param2 to Param4 into dashBoardValueS1 to S3. Mouse.OverrideCursor
                        // stays Wait when this case returns, unless the template download branch
                        // below ran, which sets it back to Arrow.
                        Mouse.OverrideCursor = Cursors.Wait;
                        myApp.dashBoardValue = d.userID;
                        myApp.dashBoardValue1 = d.userID1;
                        myApp.dashBoardValue2 = d.userID2;
                        myApp.dashBoardValue3 = d.userID3;
                        myApp.dashBoardValue4 = d.userID4;
                        myApp.dashBoardValueS1 = d.Param2;
                        myApp.dashBoardValueS2 = d.Param3;
                        myApp.dashBoardValueS3 = d.Param4;
                        if (myApp.TELREVEX.modeServer == 1)
                        {
                            // mise a jour des walls templates si nécessaire
                            bool continuer = true;
                            if (d.Param2 != "")
                            {
                                // The template refresh is tried only in server mode, with a
                                // non-empty Param2, and while Control is held at click time.
                                // getArgument(Param2, 14) gives the template list.
                                if (Keyboard.Modifiers == ModifierKeys.Control)
                                {
                                    string wtlist = myApp.getArgument(d.Param2, 14);

                                    // mustLoadTemplateWall is updated before the download, so a
                                    // later click with the same list skips it. Trace: a first
                                    // Ctrl-click with list "A" and an unfinished download shows
                                    // the message and stops; a second Ctrl-click finds
                                    // mustLoadTemplateWall already "A", keeps continuer true and
                                    // opens the wall page.
                                    if (wtlist != "" && myApp.mustLoadTemplateWall != wtlist)
                                    {


                                        // download files                          
                                        myApp.mustLoadTemplateWall = wtlist;
                                        Mouse.OverrideCursor = Cursors.Wait;
                                        bool fini = myApp.getFilesForWallTemplatesList();
                                        Mouse.OverrideCursor = Cursors.Arrow;
                                        if (!fini)
                                        {
                                            MessageBox.Show("click again when download done");
                                            continuer = false;
                                        }
                                    }
                                }
                            }
                            if (continuer)
                            {
                                // Bit 2 of bufVX2[8] chooses between the two wall pages. When set,
                                // DashWallWindowOrange opens and userIDS1 overwrites the Param4
                                // value in dashBoardValueS3; otherwise DashWallWindow opens.
                                bool ftl = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 2);
                                if (ftl)
                                {
                                    myApp.dashBoardValueS3 = d.userIDS1;
                                    if (myApp.wDashWallWindowOrange == null) myApp.wDashWallWindowOrange = new DashWallWindowOrange();
                                    myApp.Window2W.myFrame.Navigate(myApp.wDashWallWindowOrange);

                                }
                                else
                                {
                                    if (myApp.wDashWallWindow == null) myApp.wDashWallWindow = new DashWallWindow();
                                    myApp.Window2W.myFrame.Navigate(myApp.wDashWallWindow);
                                }
                            }
                        } // fin mode serveur
                        else
                        {
                            // Same page choice as in server mode, without the template step.
                            bool ftl = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 2);
                            if (ftl)
                            {
                                myApp.dashBoardValueS3 = d.userIDS1;
                                if (myApp.wDashWallWindowOrange == null) myApp.wDashWallWindowOrange = new DashWallWindowOrange();
                                myApp.Window2W.myFrame.Navigate(myApp.wDashWallWindowOrange);
                            }
                            else
                            {
                                if (myApp.wDashWallWindow == null) myApp.wDashWallWindow = new DashWallWindow();
                                myApp.Window2W.myFrame.Navigate(myApp.wDashWallWindow);
                            }
                        }
                        break;


                    case 111: // TELREVEXUploader 
                        // Tag 111 only starts the uploader through the App, with no navigation and
                        // no item values passed.
                        myApp.startTELREVEXUploader();
                        break;

                    case 112:
                        // Tags 112 and 114 pass userID and userID1 and skip loadIPTVConfig.
                        myApp.dashBoardValue = d.userID;
                        myApp.dashBoardValue1 = d.userID1;
                        if (myApp.wDashSDISWindow == null) myApp.wDashSDISWindow = new DashSDISWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashSDISWindow);
                        break;
                    case 114:
                        myApp.dashBoardValue = d.userID;
                        myApp.dashBoardValue1 = d.userID1;
                        if (myApp.wDashRSSWindow == null) myApp.wDashRSSWindow = new DashRSSWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashRSSWindow);
                        break;

                    case 115:
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashGroupWindow == null) myApp.wDashGroupWindow = new DashGroupWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashGroupWindow);
                        break;

                    case 116:
                        // Tag 116 passes only userIDS1, and Tag 117 below passes userID1 and
                        // userIDS1; neither loads the configuration.
                        myApp.dashBoardValueS1 = d.userIDS1;
                        if (myApp.wDashBookingWindow == null) myApp.wDashBookingWindow = new DashBookingWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashBookingWindow);
                        break;

                    case 117:
                        myApp.dashBoardValue1 = d.userID1;
                        myApp.dashBoardValueS1 = d.userIDS1;
                        if (myApp.wDashLicencesWindow == null) myApp.wDashLicencesWindow = new DashLicencesWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashLicencesWindow);
                        break;
                    case 118:
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashZonesWindow == null) myApp.wDashZonesWindow = new DashZonesWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashZonesWindow);
                        break;

                    case 119:
                        myApp.loadIPTVConfig(myD);
                        // Tag 119 loads the configuration, then passes userID1 and userIDS1.
                        myApp.dashBoardValue1 = d.userID1;
                        myApp.dashBoardValueS1 = d.userIDS1;
                        if (myApp.wDashEHPADCommandDevices == null) myApp.wDashEHPADCommandDevices = new DashEHPADCommandDevices();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashEHPADCommandDevices);
                        break;
                    case 120:
                        myApp.loadIPTVConfig(myD);
                        // Tag 120 passes userIDS1, userIDS2, userID1 and userID2 after the
                        // configuration load.
                        myApp.dashBoardValueS1 = d.userIDS1;
                        myApp.dashBoardValueS2 = d.userIDS2;
                        myApp.dashBoardValue1 = d.userID1;
                        myApp.dashBoardValue2 = d.userID2;
                        if (myApp.wDashPlaylistManager == null) myApp.wDashPlaylistManager = new DashPlaylistManager();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashPlaylistManager);
                        break;
                    case 121:
                        // Tag 121 passes userIDS1 and skips loadIPTVConfig.
                        myApp.dashBoardValueS1 = d.userIDS1;
                        if (myApp.wDashIrregularWallWindow == null) myApp.wDashIrregularWallWindow = new DashIrregularWallWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIrregularWallWindow);
                        break;
                    case 122:
                        // Tag 122: when the signed-in user has a non-zero bookingConfigurationNum,
                        // a modal specificOptions12V2 dialog for that configuration opens, owned
                        // by the main window and blocking until closed. Otherwise userID1 is
                        // passed and the booking V2 page opens.
                        if(myApp.myTELREVEXUser!=null && myApp.myTELREVEXUser.bookingConfigurationNum != 0)
                        {
                            specificOptions12V2 editDlg = new specificOptions12V2(myApp.myTELREVEXUser.bookingConfigurationNum,0);
                            editDlg.Owner = Application.Current.MainWindow;
                            editDlg.ShowDialog();

                        }else
                        {
                            myApp.dashBoardValue1 = d.userID1;
                            if (myApp.wDashBookingWindowV2 == null) myApp.wDashBookingWindowV2 = new DashBookingWindowV2();
                            myApp.Window2W.myFrame.Navigate(myApp.wDashBookingWindowV2);

                        }


                        break;
                    case 124:
                        myApp.loadIPTVConfig(myD);
                        if (myApp.wDashIPTVDrmsWindow == null) myApp.wDashIPTVDrmsWindow = new DashIPTVDrmsWindow();
                        myApp.Window2W.myFrame.Navigate(myApp.wDashIPTVDrmsWindow);
                        break;
                }
            }
        }



        /// <summary>
        /// Loads the item list from the App when the dashboard has none, and logs and returns if it
        /// is still empty. It then resets group tracking, runs chercheAdmin and adds tiles in list
        /// order. chercheAdmin must come first, because valideTile reads the dashAdminID it sets
        /// and groupName takes the user's separator. List order matters, since separators change
        /// the header of every later tile. Tile names depend only on index, tag and compteur, so a
        /// second call on the same control repeats names and RegisterName throws.
        /// </summary>
        public void initDashBoard()
        {
            if (myD.ldi == null || myD.ldi.Count == 0)
            {
                // The fetched list is stored on myD, so clickNew and startCommand later read the
                // same items.
                myD.ldi = myApp.getTELREVEXDashboardItemList(myApp.dashBoardID);
                if (myD.ldi == null || myD.ldi.Count == 0)
                {
                    myApp.TELREVEX.AjouteDebug("initDashBoard null!");
                    return;
                }
            }
            // A fresh list, so the first tile of each header gets its flow break again in this
            // build.
            this.generatedGroups = new List<string>();


            chercheAdmin();

            myApp.TELREVEX.AjouteDebug("initDashBoard myD.ldi.Count=" + myD.ldi.Count.ToString());


            for (int i = 0; i < myD.ldi.Count; i++)
            {
                addtile(myD.ldi[i], i);
            }

        }

        /// <summary>
        /// Parses each string with Int32.Parse and keeps the results in their original order.
        /// Failures are logged and skipped, so the result can be shorter than the input. Example:
        /// ["3", " 7", "x"] gives [3, 7] and one log line, because surrounding whitespace and a
        /// leading sign are accepted.
        /// </summary>
        public List<int> convertToInt(List<string> sl)
        {
            List<int> l = new List<int>();
            for (int i = 0; i < sl.Count; i++)
            {
                int ret = 0;
                try
                {
                    ret = Int32.Parse(sl[i]);
                    l.Add(ret);
                }
                catch (Exception ex)
                {
                    if (ex.Message != null) myApp.TELREVEX.AjouteDebug("convertToInt error:" + ex.Message);
                }
            }
            return l;

        }

        /// <summary>
        /// Reads user and item settings before the tiles are built, calling putArgument on the user
        /// and on every item before their fields are read. The admin ID and signage IDs are reset,
        /// then taken from the last matching items: type 20 mid 14 gives dashAdminID, and type 20
        /// mid 7 gives the signage IDs. It walks myD.ldi without a null check, and initDashBoard
        /// returns before calling it when that list is null or empty.
        /// </summary>
        public void chercheAdmin()
        {

            if (myApp.myTELREVEXUser != null)
            {
                myApp.myTELREVEXUser.putArgument();
                separateur = myApp.myTELREVEXUser.separateur;
                // A non-empty separator becomes the header for the tiles that come before any
                // separator item.
                if (separateur != "") groupName = separateur;
            }
            // Reset so that a dashboard without a mid 14 item leaves the admin filter in
            // valideTile turned off.
            myApp.dashAdminID = 0;
            signageID1 = 0;
            signageID1 = 0;
            signageID3 = 0;
            int i = 0;
            if (myD != null)
            {
                TELREVEXDashboardItem titledb = null;
                for (i = 0; i < myD.ldi.Count; i++)
                {

                    titledb = myD.ldi[i];
                    titledb.putArgument();
                    if (titledb.type == 20 && titledb.mid == 14)
                    {
                        myApp.dashAdminID = titledb.userID;
                    }
                    if (titledb.type == 20 && titledb.mid == 7)
                    {
                        signageID1 = titledb.userID1;
                        signageID2 = titledb.userID2;
                        signageID3 = titledb.userID3;
                    }
                }



            }
        }
        /// <summary>
        /// Decides whether the current user sees an item. It is visible when there is no admin item
        /// (dashAdminID 0), when no user is signed in, when the user's Compteur equals the admin
        /// ID, or when param1 is empty. Otherwise param1 is a comma list of item compteur values,
        /// read without sign, and only listed items are visible. Example: with param1 "12,-15,abc",
        /// compteur 15 is visible, compteur 20 is hidden, and "abc" is dropped by convertToInt.
        /// </summary>
        public bool valideTile(TELREVEXDashboardItem it)
        {
            if (myApp.dashAdminID == 0) return true;

            if (myApp.myTELREVEXUser != null)
            {
                if (myApp.myTELREVEXUser.Compteur == myApp.dashAdminID) return true;
                if (myApp.myTELREVEXUser.param1 != "")
                {
                    List<string> listAdmins = myApp.myTELREVEXUser.param1.Split(',').ToList();
                    if (listAdmins != null && listAdmins.Count > 0)
                    {
                        List<int> listAdminsInt = convertToInt(listAdmins);
                        if (listAdminsInt.Count > 0)
                        {
                            for (int i = 0; i < listAdminsInt.Count; i++)
                            {
                                int v = 0;
                                // Negative entries count by absolute value, so "-15" admits
                                // compteur 15.
                                if (listAdminsInt[i] < 0)
                                {
                                    v = -listAdminsInt[i];
                                }
                                else
                                {
                                    v = listAdminsInt[i];
                                }
                                if (it.compteur == v) return true;
                            }
                        }
                    }
                    // A non-empty param1 with no match, or with nothing that parses, hides the
                    // item.
                    return false;
                }
            }
            return true;
        }
    }


}
