/*
 * Lets the user choose rooms from an Exchange room list, using Exchange Web Services and, when bit
 * 15 of the group's Flags1 is set, Microsoft Graph with a bearer token for listing. The
 * constructor connects, loads the room lists into the combo box and selects one. That selection
 * fires batiments_SelectionChanged, which fills cList with the list's rooms as CommonDirInfo
 * entries whose _idt is "mail:" plus the address. onOK then resolves each checked entry through
 * EWS to fill its _rens from the contact notes, sets res to true and closes. After closing, cList
 * and res are left to be read.
 */
namespace QuaviZo.sources
{
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.Graph;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Application = System.Windows.Application;
    using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;
    using Task = System.Threading.Tasks.Task;

    public partial class AskRoomsFromExchangeList : Window
    {
        public App myApp;
        public List<CommonDirInfo> cList;
        public List<CommonDirInfo> cListSource;

        /// <summary>
        /// Supplies the user, the encrypted password, the url and the Flags1 bits, and for Graph
        /// the token in Param6.
        /// </summary>
        private TELREVEXBookingElt curGroup;
        public Room com = null;
        public bool res = false;

        public List<Batiment> bat = null;
        /// <summary>
        /// Holds the room-list entries from EWS in the same order as the names in bats, so the
        /// index chosen in the combo box picks the matching entry for GetRooms.
        /// </summary>
        public List<EmailAddress> bats0 = null;
        public List<String> bats = null;
        private bool doNotUpdateBat = false;

        public Microsoft.Graph.GraphServiceClient graphServiceClient;

        private ExchangeService myService = null;
        public string nomListeSalles = "";
        /// <summary>
        /// Holds the index of the room list whose Name equals nomListeSalles, or -1 when nothing
        /// matched or nomListeSalles is empty. It decides the initial selection and whether choices
        /// from cListSource are pre-checked.
        /// </summary>
        private int curIndex = -1;
        /// <summary>
        /// Is set when EWS reports no room lists. The constructor only records it, and
        /// Window_Loaded closes the window.
        /// </summary>
        private bool doitClose = false;

        public AskRoomsFromExchangeList(string windowTitle, TELREVEXBookingElt curGroup1, List<CommonDirInfo> cList1, string nomListeSalles1)
        {
            // The wait cursor returns to the arrow on the no-list and exception paths, or
            // otherwise once batiments_SelectionChanged has loaded rooms.
            Mouse.OverrideCursor = Cursors.Wait;
            myApp = (Application.Current as App);
            this.curGroup = curGroup1;
            this.cListSource = cList1;
            cList = new List<CommonDirInfo>();
            nomListeSalles = nomListeSalles1;
            res = false;

            doNotUpdateBat = false;

            InitializeComponent();
            this.Title = windowTitle;

            bats = new List<string>();
            bats0 = new List<EmailAddress>();

            // In Graph mode every request carries Param6 as a bearer token. The EWS connection
            // below is still made and is used for name resolution in onOK.
            if (myApp.getBitFromValue(curGroup.Flags1, 15))
            {
                graphServiceClient =
                new GraphServiceClient(new DelegateAuthenticationProvider(x =>
                    {
                        x.Headers.Authorization = new AuthenticationHeaderValue("Bearer", curGroup1.Param6);
                        return Task.FromResult(0);
                    }));
            }

            try
            {
                // The callback is set on the process-wide ServicePointManager, so it applies to
                // later HTTPS connections of the process. It accepts a certificate only when
                // sslPolicyErrors is None.
                ServicePointManager.ServerCertificateValidationCallback =
                                         new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);

                bool nO365 = myApp.getBitFromValue(curGroup.Flags1, 5);

                // With bit 5 of Flags1 set, the Exchange2007_SP1 schema is used; otherwise
                // Exchange2010_SP2 is used.
                if (nO365) myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                else myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);

                string username = curGroup.user;
                string password = "";
                password = myApp.Decrypt(curGroup.password);
                myService.Credentials = new System.Net.NetworkCredential(username, password);
                myService.Url = new Uri(curGroup.url);

                // A failure here, or in the credential and url setup, only gets logged in the
                // catch. On the EWS path bats then stays empty and doitClose stays false, so the
                // window opens with an empty combo box.
                EmailAddressCollection roomLists = myService.GetRoomLists();
                if ((roomLists != null) && (roomLists.Count > 0))
                {
                    Int32 n = 0;
                    foreach (EmailAddress address in roomLists)
                    {
                        myApp.TELREVEX.AjouteDebug("List Email Address: " + address.Address + " Mailbox Type: " + address.MailboxType.ToString());
                        this.bats0.Add(address);
                        // For example, with lists named A, B, C and nomListeSalles equal to B,
                        // curIndex becomes 1. If names repeat, the last match wins.
                        if (nomListeSalles != "")
                        {
                            if (address.Name == nomListeSalles) this.curIndex = n;
                        }
                        bats.Add(address.Name);
                        n++;
                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBox.Show("there is no rooms list!");
                    doitClose = true;
                }
            }
            catch (Exception ex)
            {
                myApp.TELREVEX.AjouteDebug("gerRoomListExchange Exception: " + ex.Message);
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            myApp.TELREVEX.AjouteDebug("fin de gerRoomListExchange");

            // On the Graph path, bats is replaced by the room-list email addresses before the
            // combo box is filled, so the list selected below loads its rooms by address, which
            // Get_All_Rooms puts into its URL. bats0 keeps the Exchange entries.
            if (myApp.getBitFromValue(curGroup.Flags1, 15))
            {
                Task<List<string>> t1 = Task<List<string>>.Run(() => Get_rooms_lists(curGroup1, bats, graphServiceClient));
                bats = t1.Result;
            }

            // doNotUpdateBat keeps batiments_SelectionChanged quiet during the ItemsSource reset.
            // It is cleared before SelectedIndex is set, so that assignment loads the rooms of the
            // chosen list.
            doNotUpdateBat = true;
            batiments.ItemsSource = null;
            doNotUpdateBat = true;
            batiments.ItemsSource = bats;
            doNotUpdateBat = false;
            if (!(curIndex == -1))
                batiments.SelectedIndex = curIndex;
            else batiments.SelectedIndex = 0;
        }

        private static bool RemoteCertificateValidationCallback(object sender,
                                            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                            System.Security.Cryptography.X509Certificates.X509Chain chain,
                                            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Requests places/microsoft.graph.roomlist and returns the emailAddress value from each
        /// Place's AdditionalData in page order. A Place without that key makes the dictionary
        /// indexer throw, and the error surfaces through t1.Result in the constructor.
        /// </summary>
        private static async Task<List<string>> Get_rooms_lists(TELREVEXBookingElt curGroup1, List<string> bats, GraphServiceClient graphServiceClient)
        {

            List<string> bat_R = new List<string>();
            string placesUrl = graphServiceClient.Places.AppendSegmentToRequestUrl("microsoft.graph.roomlist");
            IGraphServicePlacesCollectionPage roomlist = await new GraphServicePlacesCollectionRequestBuilder(placesUrl, graphServiceClient).Request().GetAsync();


            Place[] AR = roomlist.ToArray();

            var mail = AR.Length > 0 ? AR[0].AdditionalData["emailAddress"].ToString() : "";
            foreach (Place pl in AR)
            {
                bat_R.Add(pl.AdditionalData["emailAddress"].ToString());
            }
            return bat_R;
        }

        /// <summary>
        /// Appends the address to the places URL, so a room-list address m yields
        /// places/m/microsoft.graph.roomlist/rooms. It returns the Place objects of the returned
        /// page, or null when the client is null.
        /// </summary>
        private static async Task<Array> Get_All_Rooms(GraphServiceClient graphServiceClient, string mail)
        {

            if (graphServiceClient == null)
            {
                return null;
            }

            // Requête pour obtenir les lieux
            string placesUrl = graphServiceClient.Places.AppendSegmentToRequestUrl(mail + "/microsoft.graph.roomlist/rooms");
            Console.WriteLine(placesUrl.ToString());
            IGraphServicePlacesCollectionPage roomlist = await new GraphServicePlacesCollectionRequestBuilder(placesUrl, graphServiceClient).Request().GetAsync();

            Place[] AR = roomlist.ToArray();
            return AR;
        }
        private void batiments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early only during the constructor's reset. After that, each selection change
            // rebuilds cList from scratch, dropping checks made on the previous list.
            if (doNotUpdateBat) return;
            Mouse.OverrideCursor = Cursors.Wait;
            Liste2.ItemsSource = null;
            Liste2.SelectedIndex = -1;
            cList = new List<CommonDirInfo>();
            int n = 0;
            if (!(batiments.SelectedIndex == -1))
            {
                n = batiments.SelectedIndex;
                if (myApp.getBitFromValue(curGroup.Flags1, 15))
                {
                    // Here bats[n] is a room-list email address, because the constructor replaced
                    // bats on the Graph path. Entries built on this path start unchecked.
                    Task<Array> t1 = Task<Array>.Run(() => Get_All_Rooms(graphServiceClient, bats[n]));
                    Array AR = t1.Result;
                    foreach (Place pl in AR)
                    {
                        CommonDirInfo nb = new CommonDirInfo();
                        nb._dirName = pl.DisplayName;
                        // onOK strips the five-character prefix "mail:" with Substring(5) before
                        // resolving the address.
                        nb._idt = "mail:" + pl.AdditionalData["emailAddress"].ToString();
                        cList.Add(nb);
                    }
                    Liste2.ItemsSource = cList;
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
                else
                {
                    n = batiments.SelectedIndex;
                    // On the EWS path nomListeSalles follows the current choice, so after closing
                    // it holds the name of the last list selected.
                    nomListeSalles = bats[n];
                    Collection<EmailAddress> roomAddresses = myService.GetRooms(bats0[n]);
                    foreach (EmailAddress address in roomAddresses)
                    {
                        myApp.TELREVEX.AjouteDebug("Room Email Address:" + address.Address);
                        CommonDirInfo nb = new CommonDirInfo();
                        nb._dirName = address.Name;
                        nb._idt = "mail:" + address.Address;
                        // Earlier choices are restored only for the list that matched
                        // nomListeSalles at construction. A room is checked when any cListSource
                        // item has the same _idt, which is "mail:" plus the room's address.
                        if ((curIndex == n) && (this.cListSource != null) && (this.cListSource.Count > 0))
                        {
                            for (int j = 0; j < this.cListSource.Count; j++)
                            {
                                if (this.cListSource[j]._idt == nb._idt) nb._checked = true;
                            }
                        }
                        cList.Add(nb);
                    }
                    Liste2.ItemsSource = cList;
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
        }


        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void fermer(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void onOK()
        {
            // Only checked rooms are resolved, searching the directory only and asking for contact
            // data. When a name resolves to several entries, the notes of the last one end up in
            // _rens.
            try
            {
                if ((cList != null) && (cList.Count > 0))
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    for (int y = 0; y < cList.Count; y++)
                    {
                        if (cList[y]._checked)
                        {
                            PropertySet ps1 = new PropertySet(BasePropertySet.FirstClassProperties);
                            NameResolutionCollection ncCol = myService.ResolveName(cList[y]._idt.Substring(5), ResolveNameSearchLocation.DirectoryOnly, true, ps1);
                            foreach (NameResolution nc in ncCol)
                            {
                                cList[y]._rens = nc.Contact.Notes;
                            }

                        }
                    }
                    Mouse.OverrideCursor = Cursors.Arrow;
                }
            }
            catch (Exception ex)
            {
                myApp.TELREVEX.AjouteDebug("gerRoomListExchange onOK Exception: " + ex.Message);
            }
            res = true;
            this.Close();
        }
        private void fermerOK(object sender, RoutedEventArgs e)
        {
            onOK();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
            if (doitClose)
            {
                this.Close();
            }
        }
    }
}
