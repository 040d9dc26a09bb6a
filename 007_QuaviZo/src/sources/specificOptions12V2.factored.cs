/*
 * Reads a room's bookings from Exchange Web Services into the room's event list, and saves
 * Exchange file attachments to a local folder. getAppointmentsForRoom builds an ExchangeService
 * and picks one of three ways to sign in: app-only OAuth, a stored or refreshed OAuth token, or a
 * user name and password. It may then impersonate a mailbox, resolves one or more calendar
 * folders, and hands each folder to getAppointments, which fills r.tvtr. A folder id found by name
 * or given as "ID:" is written back to r.calendarId, so later calls skip the lookup. The
 * process-wide ServicePointManager.SecurityProtocol is set at the start and set to TLS 1.2 after
 * the folders are read, and the steps log through AjouteDebug.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;


namespace QuaviZo.sources
{
    public partial class specificOptions12V2
        : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Trades a stored refresh token for a new access token with a form-encoded POST to the
        /// tenant's OAuth 2.0 v2 token endpoint, and returns the access_token field of the JSON
        /// reply. The token must look like "refreshToken#other": the text before the first '#' is
        /// sent, and the next field is read but not sent. Any failure gives an empty string, which
        /// the caller passes to OAuthCredentials as is. This includes a non-success HTTP status,
        /// where GetResponse throws WebException, and a null token, where Contains throws.
        /// </summary>
        private string Refresh_token_Morgan(string tenantId, string clientId, string client_secret, string token)
        {
            try
            {
                // Only empty strings are turned away here; a null id gets past this check and
                // throws later inside the try, for example in Uri.EscapeDataString, which also
                // ends in the catch.
                if(tenantId == "" || clientId == "" || client_secret == "")
                {
                    AjouteDebug("Refresh_token_Morgan invalid credentials");
                    return ("");
                }
                String result1 = "";
                String url1 = "https://login.microsoftonline.com/" + tenantId + "/oauth2/v2.0/token";
                string request1 = "";
                string refresh_token = "";
                myApp.TELREVEX.AjouteDebug("token received");
                // Split below needs at least one '#' so that tabs[1] exists; for example "abc#xyz"
                // gives the refresh token "abc", and "#xyz" gives an empty one.
                if (token == "" || !token.Contains('#'))
                {
                    AjouteDebug("Refresh_token_Morgan token is empty or invalid");
                    return ("");
                }
                string[] tabs = token.Split('#');
                request1 = tabs[1];
                refresh_token = tabs[0];
				
                string grant_type = "refresh_token";
                HttpWebRequest http1 = (HttpWebRequest)WebRequest.Create(url1);
                // Each value is percent-escaped so that '+', '&' or '=' in the secret or token
                // cannot break the form body; the escaped text is pure ASCII, which is why ASCII
                // encoding is enough for the bytes.
                string values1 = "client_id=" + Uri.EscapeDataString(clientId);
                values1 += "&refresh_token=" + Uri.EscapeDataString(refresh_token);
                values1 += "&grant_type=" + Uri.EscapeDataString(grant_type);
                values1 += "&client_secret=" + Uri.EscapeDataString(client_secret);
                byte[] byteArray1 = System.Text.Encoding.ASCII.GetBytes(values1);
                http1.Method = "POST";
                http1.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must match the bytes written to the request stream, so it is taken
                // from the same array.
                http1.ContentLength = byteArray1.Length;
                AjouteDebug("Refresh_token_Morgan P1");
                // Disposing the request stream completes the body before GetResponse sends the
                // request.
                using (Stream dataStream = http1.GetRequestStream())
                {
                    dataStream.Write(byteArray1, 0, byteArray1.Length);
                }

                AjouteDebug("Refresh_token_Morgan P2");
                // A 4xx or 5xx reply, such as a rejected refresh token, makes GetResponse throw
                // WebException, which lands in the catch below and returns an empty string.
                HttpWebResponse response1 = (HttpWebResponse)http1.GetResponse();
                AjouteDebug("Refresh_token_Morgan P3");
                if (response1 != null)
                {
                    AjouteDebug("Refresh_token_Morgan P4");
                    var encoding1 = System.Text.Encoding.ASCII;
                    using (var reader1 = new System.IO.StreamReader(response1.GetResponseStream(), encoding1))
                    {
                        result1 = reader1.ReadToEnd();
                        AjouteDebug("Refresh_token_Morgan receiving " + result1.Length + " chars");
                    }
                    if (result1 == null || result1 == "")
                    {
                        AjouteDebug("Refresh_token_Morgan datas is null!! for " + url1);
                        return ("");
                    }
                    else
                    {
                        // The reply is parsed as dynamic and only its access_token member is read.
                        dynamic output = JsonConvert.DeserializeObject(result1);
                        AjouteDebug("Refresh_token_Morgan token updated");
                        return (output.access_token);
                    }
                }
                else
                {
                    AjouteDebug("Refresh_token_Morgan response is null!! for " + url1);
                    return ("");
                }
            }
            catch (Exception e1)
            {
                AjouteDebug("Refresh_token_Morgan Exception:" + e1.Message);
                return ("");
            }
        }

        // Exchange Web Service
        public async System.Threading.Tasks.Task getAppointmentsForRoom(TELREVEXBookingElt BElt, Room r)
        {
            // Every exception in the body is logged and shown in a MessageBox, and none is
            // rethrown, so the returned Task completes normally. This covers failed token calls
            // and errors on the calendarId and ID paths.
            try
            {
                // doNotSaveID stops getAppointments from writing the found folder id back to
                // r.calendarId. It is set by mailbox and public-folder lookups and, once true,
                // stays true for every later entry of the calendar list. mustI records that the
                // app-only path was taken, which forces impersonation below.
                Boolean doNotSaveID = false;
                Boolean mustI = false;
                AjouteDebug("getAppointmentsForRoom " + r.name);
                string PublicFolder = r.calendarName;
                ExchangeService myService;
                // exchange2007Mode picks the older EWS schema; the stored-token branch below
                // replaces this service with an Exchange2010_SP2 one whatever the room says.
                if (r.exchange2007Mode)
                    myService = new ExchangeService(ExchangeVersion.Exchange2007_SP1);
                else
                    myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);

                // previous implementations used Tls;
                // however, this is no longer available, as Microsoft will disable support for Transport Layer Security
                // (TLS) 1.0 and TLS 1.1 in Exchange Online in October 2020
                // for details see: https://techcommunity.microsoft.com/t5/exchange-team-blog/preparing-for-the-depreciation-of-tls-1-0-and-tls-1-1-in/ba-p/1576977
                // source: https://github.com/OfficeDev/ews-managed-api/issues/98#issuecomment-681688482
                if (tls10.IsChecked == true)
                {
                    // SecurityProtocol is process-wide, so this choice also governs every other
                    // HTTP connection the application opens until it is set to TLS 1.2 after the
                    // calendars are read.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                }
                else
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                String url = "";
                // A room's own URL overrides the source's; an empty room URL falls back to
                // BElt.url, and a URL that new Uri cannot parse ends in the outer catch.
                if (r.url != "")
                {
                    url = r.url;
                }
                else
                {
                    url = BElt.url;
                }
                myService.Url = new Uri(url);
                // There are three ways to sign in. App-only OAuth is used when impersonation is
                // off and the URL contains outlook.office365.com, with case ignored. Token-based
                // OAuth is used when the source has both a tenant id and Param6. Otherwise Windows
                // network credentials are used.
                if (useImpersonation.IsChecked == false && url.ToLower().Contains("outlook.office365.com"))
                {
                    // Office365 but User without impersonating right
                    // https://docs.microsoft.com/en-us/exchange/client-developer/exchange-web-services/how-to-authenticate-an-ews-application-by-using-oauth
                    // https://github.com/OfficeDev/ews-managed-api/issues/101
                    string secret = myApp.Decrypt(BElt.password);
                    AjouteDebug("Mode Application without impersonate right");
                    // This is the client-credentials flow: BElt.user serves as the application id
                    // and the decrypted BElt.password as its secret. The .default scope asks for
                    // the permissions granted to the application. GetAwaiter().GetResult() blocks
                    // until the token arrives, and MSAL errors throw to the outer catch.
                    IConfidentialClientApplication cca = ConfidentialClientApplicationBuilder.Create(BElt.user)
                        .WithClientSecret(secret)
                        .WithTenantId(BElt.office365TenantId)
                        .Build();
                    // Construct the scope property.
                    String[] ewsScopes = new string[] { "https://outlook.office365.com/.default" };
                    // Retrieve an access token for Exchange Online.            
                    AuthenticationResult authResult = cca.AcquireTokenForClient(ewsScopes).ExecuteAsync().GetAwaiter().GetResult();
                    if(authResult == null)
                    {
                        AjouteDebug("cannot get token");
                        return;
                    }
                    myService.Credentials = new OAuthCredentials(authResult.AccessToken);
                    // An app-only token belongs to no mailbox, so mustI forces impersonation and
                    // the X-AnchorMailbox header for a "mail:" calendar below.
                    mustI = true;
                }
                else if (BElt.office365TenantId != "" && BElt.Param6 != "")
                {
                    // https://msdn.microsoft.com/EN-US/library/office/dn903761%28v=exchg.150%29.aspx
                    myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                    // A fresh Exchange2010_SP2 service replaces the one built above, so this
                    // branch ignores exchange2007Mode and forces TLS 1.2 over the checkbox choice.
                    myService.Url = new Uri(url);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    // 1: we check if we can take an other token
                    String token = myApp.loadEWSToken2(BElt.user, BElt.office365TenantId);
                    // A token returned by myApp.loadEWSToken2 for this client and tenant takes
                    // precedence, and Param6 is the fallback when it is empty.
                    if (token == "")
                    {
                        token = BElt.Param6;
                    }
                    else
                    {
                        AjouteDebug("Mode token get by prod7");
                    }
                    // A "webToken," prefix, nine characters removed by Substring(9), marks a token
                    // in the "refresh#other" form. It is traded for an access token by the refresh
                    // method above, with BElt.user as the client id and the decrypted
                    // BElt.password as the secret.
                    if (token.StartsWith("webToken,"))
                    {
                        // detect webToken
                        String result1 = Refresh_token_Morgan(BElt.office365TenantId, BElt.user, myApp.Decrypt(BElt.password), token.Substring(9));
                        myService.Credentials = new OAuthCredentials(result1);
                        AjouteDebug("Mode webtoken + impersonate");
                    }
                    else
                    {
                        AjouteDebug("Mode token + impersonate");
                        // The cache helper is given Param6, and EnableSerialization binds it to
                        // the public client's user token cache before the silent call reads that
                        // cache. The branch condition already guarantees Param6 is not empty.
                        TokenCacheHelper TokenCacheHelper = new TokenCacheHelper();
                        if (BElt.Param6 != "")
                        {
                            TokenCacheHelper.token = BElt.Param6;
                        }
                        IPublicClientApplication pca = PublicClientApplicationBuilder
                            .Create(BElt.user)
                            .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                            .WithAuthority(AzureCloudInstance.AzurePublic, BElt.office365TenantId, true)
                            .Build();
                        TokenCacheHelper.EnableSerialization(pca.UserTokenCache);
                        // Construct the scope property.            
                        // Requests consent for all scopes for the resource to create calendar events.
                        String[] ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };
                        // Retrieve an access token for Exchange Online.            
                        var result = await pca.AcquireTokenSilent(ewsScopes, (BElt.tokenIssuer)).ExecuteAsync();
                        // AcquireTokenSilent throws MsalUiRequiredException instead of returning
                        // null when it cannot get a token without a prompt, which ends in the
                        // outer catch and its MessageBox. A null result would leave the service
                        // without credentials.
                        if (result != null)
                        {
                            myService.Credentials = new OAuthCredentials(result.AccessToken);
                        }
                    }
                }
                else
                {
                    // The room's user and password override the source's, each chosen on its own,
                    // so a room may supply only a password and keep the source's user.
                    AjouteDebug("Mode user+password");
                    String user = "";
                    String pass = "";
                    if (r.password != "")
                    {
                        pass = myApp.Decrypt(r.password);
                    }
                    else
                    {
                        pass = myApp.Decrypt(BElt.password);
                    }
                    if (r.user != "")
                    {
                        user = r.user;
                    }
                    else
                    {
                        user = BElt.user;
                    }
                    string domain = null;
                    int ix = user.IndexOf('\\');
                    if (ix != -1)
                    {
                        domain = user.Substring(0, ix);
                        user = user.Substring(ix + 1);
                    }
                    myService.Credentials = new NetworkCredential(user, pass, domain);
                }
                // Impersonation applies only when calendarName is a single "mail:address" entry. A
                // comma-separated list skips it, and its "mail:" entries are read below through a
                // FolderId naming that mailbox under the current credentials.
                if (r.calendarName.Contains(',') == false && r.calendarName.StartsWith("mail:"))
                {
                    String name = r.calendarName.Substring(5);
                    if (useImpersonation.IsChecked == true || mustI == true)
                    {
                        // X-AnchorMailbox routes the request to the impersonated mailbox. It is
                        // added when a tenant id is set or the app-only path ran, and otherwise
                        // ImpersonatedUserId is used alone.
                        if (BElt.office365TenantId != "" || mustI == true)
                        {
                            myService.HttpHeaders.Add("X-AnchorMailbox", name);
                        }
                        myService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, name);
                    }
                }
                else
                {
                    AjouteDebug("not there");
                }

                // The same variable is reused for each root folder bound during the name search,
                // and only its Id is used.
                Microsoft.Exchange.WebServices.Data.Folder myPublicFoldersRoot = null;

                // A stored calendarId wins over calendarName. getAppointments gets a null fId, so
                // it reads r.calendarId itself, and doNotSaveID keeps the stored id. Exceptions
                // here reach the outer catch.
                if (r.calendarId != "")
                {
                    FolderId fId = r.calendarId;
                    getAppointments(myService, BElt, null, r, r.nbreJour, true);
                }
                else
                {
                    // An empty calendarName reads the Calendar well-known folder of the account
                    // used, and its errors are logged without the MessageBox.
                    if (PublicFolder == "")
                    {
                        try
                        {
                            AjouteDebug("take default calendar");
                            getAppointments(myService, BElt, null, r, r.nbreJour, true);
                        }
                        catch (Exception exception2)
                        {
                            Exception exception3 = exception2;
                            AjouteDebug("Exception2B:" + exception3.Message);
                        }
                    }
                    else
                    {
                        // Several calendars can be listed with commas, as in
                        // "ID:id,mail:address,Meeting Room". Entries are not trimmed, so a space
                        // after a comma becomes part of the next entry and stops "ID:" or "mail:"
                        // from matching.
                        List<string> folderPaths = PublicFolder.Split(new char[] { ',' }).ToList();
                        AjouteDebug("folderPaths count="+ folderPaths.Count);
                        if (folderPaths.Count > 0)
                        {
                            for (int fp = 0; fp < folderPaths.Count; fp++)
                            {
                                AjouteDebug("Calendar[" + fp + "]=" + folderPaths[fp]);
                                // Each entry has its own try, so an entry that fails is logged and
                                // the loop moves on to the next one.
                                try
                                {
                                    FolderId fId = null;
                                    if (folderPaths[fp].StartsWith("ID:"))
                                    {
                                        // The implicit string-to-FolderId conversion takes the
                                        // text after "ID:" as a folder unique id. The server sees
                                        // it only when getAppointments runs, and the id is saved
                                        // to r.calendarId unless an earlier entry set doNotSaveID.
                                        fId = folderPaths[fp].Substring(3);
                                        AjouteDebug("dot not find calendar, take from uniqueID:" + fId.UniqueId);
                                        if (fId == null) AjouteDebug("cannot find uniqueID!");
                                    }
                                    else
                                    {
                                        if (folderPaths[fp].StartsWith("mail:"))
                                        {
                                            AjouteDebug("take from mail address:" + folderPaths[fp].Substring(5));
                                            doNotSaveID = true;
                                            try
                                            {
                                                // This builds the id of the Calendar folder of the
                                                // mailbox given by address; it is never null here,
                                                // and a bad address only fails when getAppointments
                                                // queries it.
                                                fId = new FolderId(WellKnownFolderName.Calendar, folderPaths[fp].Substring(5));
                                                if (fId == null) AjouteDebug("cannot find Id for mail address");
                                            }
                                            catch (Exception exception11)
                                            {
                                                Exception ex11 = exception11;
                                                AjouteDebug("Exception11:" + ex11.Message);
                                            }
                                        }
                                        else
                                        {
                                            // A name is looked up under three roots in turn,
                                            // stopping at the first match: the user's Calendar,
                                            // then the public folders root, then MsgFolderRoot.
                                            // Only direct children of each root are searched. Each
                                            // attempt has its own catch, so a root that cannot be
                                            // bound just passes on to the next.
                                            if (fId == null)
                                            {
                                                // we go first to the user Calendars
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.Calendar);
                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            AjouteDebug("find Calendar in user Calendars");
                                                        }
                                                    }
                                                }
                                                catch (Exception exception12)
                                                {
                                                    Exception ex12 = exception12;
                                                    AjouteDebug("Exception12:" + ex12.Message);
                                                }
                                            }
                                            if (fId == null)
                                            {
                                                // we go to Calendar PublicFolderRoot
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.PublicFoldersRoot);
                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            // Public-folder ids are not saved to r.calendarId,
                                                            // so this name search runs again on every call.
                                                            doNotSaveID = true;
                                                            AjouteDebug("find Calendar in Public Calendars");
                                                        }
                                                    }
                                                }
                                                catch (Exception exception13)
                                                {
                                                    Exception ex13 = exception13;
                                                    AjouteDebug("Exception13:" + ex13.Message);
                                                }
                                            }
                                            if (fId == null)
                                            {
                                                // we go to MsgFolderRoot
                                                try
                                                {
                                                    myPublicFoldersRoot = Microsoft.Exchange.WebServices.Data.Folder.Bind(myService, WellKnownFolderName.MsgFolderRoot);
                                                    if (myPublicFoldersRoot != null)
                                                    {
                                                        fId = FindPublicFolder(myService, myPublicFoldersRoot.Id, folderPaths[fp]);
                                                        if (fId != null)
                                                        {
                                                            AjouteDebug("find Calendar in MsgFolderRoot");
                                                        }
                                                    }
                                                }
                                                catch (Exception exception14)
                                                {
                                                    Exception ex14 = exception14;
                                                    AjouteDebug("Exception14:" + ex14.Message);
                                                }
                                            }
                                        }
                                    }
                                    // The error message shows the whole calendarName, not only the
                                    // entry that failed.
                                    if (fId == null)
                                    {
                                        AjouteDebug(string.Format("ERROR: Can't find calendar folder {0}", PublicFolder));
                                    }
                                    if (fId != null)
                                    {
                                        AjouteDebug("OK, found Calendar " + folderPaths[fp] + " ID:"+ (fId==null?"NULL":fId.ToString()));
                                        // Exceptions from getAppointments, such as an unknown ID:
                                        // value or missing rights on a mailbox, are caught by this
                                        // entry's catch.
                                        getAppointments(myService, BElt, fId, r, r.nbreJour, doNotSaveID);
                                    }
                                    fId = null;
                                }
                                catch (Exception exception16)
                                {
                                    Exception ex = exception16;
                                    AjouteDebug("Exception2:" + ex.Message);
                                }
                            }
                        }
                    }
                }
                // Puts the process-wide protocol back to TLS 1.2, whatever the checkbox chose,
                // once all folders are read.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch (Exception exception17)
            {
                Exception ex = exception17;
                AjouteDebug("getAppointmentsForRoom Exception: " + ex.Message);
                // The error is shown in a modal MessageBox as well as logged, and the method then
                // returns normally.
                MessageBox.Show(ex.Message);
            }
            AjouteDebug("fin de getAppointmentsForRoom");
        }

        /// <summary>This window's lines go to the program's debug log.</summary>
        public void AjouteDebug(string mes)
        {
            myApp.TELREVEX.AjouteDebug("specificOptions12V2 " + mes);
        }

        /// <summary>The id of the sub-folder of baseFolderId named folderName (case ignored), read page by page; null when none.</summary>
        public FolderId FindPublicFolder(ExchangeService myService, FolderId baseFolderId, String folderName)
        {
            try
            {
                // Pages of 50 folders carrying only the display name and id keep each FindFolders
                // reply small; the default shallow traversal lists direct children only.
                FolderView view = new FolderView(50);
                view.PropertySet = new PropertySet(FolderSchema.DisplayName, FolderSchema.Id);
                FindFoldersResults found;
                do
                {
                    found = myService.FindFolders(baseFolderId, view);
                    if (found == null) return null;
                    // The first match wins; case is ignored but spaces are not, so "meeting room"
                    // matches "Meeting Room" while " Meeting Room" does not.
                    Folder f = found.FirstOrDefault(x => String.Compare(x.DisplayName, folderName, StringComparison.OrdinalIgnoreCase) == 0);
                    if (f != null) return f.Id;
                    // NextPageOffset moves the view to the next page, and MoreAvailable being
                    // false ends the loop; with 120 subfolders the offsets run 0, 50 and 100.
                    if (found.NextPageOffset != null) view.Offset = (int)found.NextPageOffset;
                } while (found.MoreAvailable);
            }
            catch (Exception e)
            {
                // Errors such as having no access to the root give null, as if the name were
                // absent, which lets the caller try the next root.
                AjouteDebug("FindPublicFolder " + folderName + " Exception:" + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Reads the appointments of a calendar from today 00:00 for nbreJours days into r.tvtr (an appointment
        /// already there is not added twice). fId null reads the room's stored calendarId, else the default
        /// calendar. A folder found by name is remembered in r.calendarId unless doNotSaveID. A room with no number
        /// of days of its own (0) takes the source's.
        /// </summary>
        public void getAppointments(ExchangeService myService, TELREVEXBookingElt BElt, FolderId fId, Room r, int nbreJours, bool doNotSaveID)
        {
            FolderId folder = fId;
            // An explicit fId comes first, then the room's stored calendarId, then the default
            // Calendar.
            if (folder == null) folder = r.calendarId != "" ? new FolderId(r.calendarId) : new FolderId(WellKnownFolderName.Calendar);
            DateTime start = DateTime.Today;
            // For example, nbreJours 0 with BElt.nbreJours 7 gives a window from today 00:00,
            // local time, to 00:00 seven days later.
            if (nbreJours == 0) nbreJours = BElt.nbreJours;
            // CalendarView returns the appointments that overlap the window, and recurring
            // meetings come back as separate occurrences.
            FindItemsResults<Appointment> found = myService.FindAppointments(folder, new CalendarView(start, start.AddDays(nbreJours)));
            if (found == null)
            {
                AjouteDebug("getAppointments no answer for " + r.name);
                return;
            }
            // r.tvtr is appended to and never cleared here, so events from several calendars of
            // the same room pile up in one list.
            if (r.tvtr == null) r.tvtr = new List<TELREVEXRoomEvent>();
            foreach (Appointment a in found)
            {
                string idEvent = a.Id == null ? "" : a.Id.UniqueId;
                // Duplicates are found by EWS unique id, so an appointment already in the list
                // from an earlier read is skipped; items without an id are always added.
                if (idEvent != "" && r.tvtr.Exists(x => x.idEvent == idEvent)) continue;
                TELREVEXRoomEvent ev = new TELREVEXRoomEvent();
                ev.id = r.id;
                ev.idEvent = idEvent;
                ev.name = a.Subject ?? "";
                ev.description = a.Body == null ? "" : a.Body.Text ?? "";
                // Each required attendee appears by display name, or by address when the name is
                // null, and the entries are joined with commas.
                ev.participants = string.Join(",", a.RequiredAttendees.Select(x => x.Name ?? x.Address));
                ev.author = a.Organizer == null ? "" : a.Organizer.Name ?? "";
                ev.authorMail = a.Organizer == null ? "" : a.Organizer.Address ?? "";
                ev.room_name = r.name;
                ev.signage_name = r.signageName;
                ev.startTime = a.Start;
                ev.endTime = a.End;
                // Both times are kept as DateTime and as 24-hour "yyyy-MM-dd HH:mm:ss" text.
                ev.start_time = a.Start.ToString("yyyy-MM-dd HH:mm:ss");
                ev.end_time = a.End.ToString("yyyy-MM-dd HH:mm:ss");
                r.tvtr.Add(ev);
            }
            AjouteDebug("getAppointments " + r.name + ": " + r.tvtr.Count + " appointments");
            // The folder id is written back only when the caller gave it, saving is allowed and it
            // differs from the stored one; r.modifs then flags the room as changed.
            if (!doNotSaveID && fId != null && fId.UniqueId != null && fId.UniqueId != r.calendarId)
            {
                r.calendarId = fId.UniqueId;
                r.modifs = true;
            }
        }

        /// <summary>
        /// Saves an Exchange file attachment under BraraLinLocalDirectory\misc\booking\files\ with
        /// its own name. The download is skipped when a file there already has the same last-write
        /// time. Errors are logged rather than thrown, and a null attachment does nothing.
        /// </summary>
        public string downloadFileExchange(FileAttachment fileAttachment)
        {
            String destFile = "";
            String ret="";
            try
            {
                if (fileAttachment != null)
                {
                    String name = fileAttachment.Name;
                    String filesDir = myApp.TELREVEX.BraraLinLocalDirectory + "\\misc\\booking\\files\\";
                    destFile = filesDir + name;
                    String fullFilesDir = Path.GetFullPath(filesDir);
                    String fullDestFile = Path.GetFullPath(destFile);
                    // Names that resolve outside the files folder are turned away, such as
                    // "..\x.png", which GetFullPath places in the parent folder. So is an empty
                    // name, which resolves to the folder itself and so has the same length.
                    if (!fullDestFile.StartsWith(fullFilesDir, StringComparison.OrdinalIgnoreCase) || fullDestFile.Length == fullFilesDir.Length)
                    {
                        AjouteDebug("downloadFileExchange invalid attachment name " + name);
                        return ret;
                    }

                    AjouteDebug("downloadFileExchange must download " + destFile);
                    bool mustDownload = true;
                    DateTime origDT = fileAttachment.LastModifiedTime;
                    // An existing copy is kept only when its last-write time equals the
                    // attachment's LastModifiedTime; any difference, newer or older, downloads
                    // again.
                    if (File.Exists(destFile))
                    {
                        FileInfo fi = new FileInfo(destFile);
                        if (fi.LastWriteTime == origDT)
                        {
                            mustDownload = false;
                            AjouteDebug("downloadFileMain same date, do not download");
                        }
                    }
                    if (mustDownload)
                    {
                        // ONLY if diff
                        myApp.TELREVEX.creeTousDirectory(destFile);
                        // myApp.TELREVEX.creeTousDirectory has already been given the full
                        // destination path before Load writes the file there.
                        fileAttachment.Load(destFile);
                        if (File.Exists(destFile))
                        {
                            FileInfo fi = new FileInfo(destFile);
                            // Stamping the attachment's time on the file makes the next call's
                            // date check find the times equal and skip the download.
                            fi.LastWriteTime = origDT;
                        }
                    }

                }
            }
            catch (Exception e)
            {
                AjouteDebug("downloadFileExchange Exception: " + e.Message);
            }
            return ret;
        }
    }
}
