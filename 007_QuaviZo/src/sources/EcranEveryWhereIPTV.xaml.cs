/*
 * Two WPF dialogs and a token data class. The first window takes its title from the TELREVEX
 * message table and offers a button that clears the application's message items. The second window
 * fills myListBox with CommonDirInfo entries: Google calendars when myMode is 0, Google contacts
 * otherwise. It gets an OAuth user credential either from a stored refresh token or through an
 * interactive browser sign-in, and writes the refresh token into the userToken text box. On OK it
 * copies that token, the email and the checked entries into its public fields and sets res1, so
 * the caller can read them after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Plus.v1;
using Google.Apis.Plus.v1.Data;

using Microsoft.Identity.Client;
using System.Net.Http.Headers;
using Google.Contacts;

using Google.GData.Contacts;




namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour EcranEveryWhereIPTV.xaml
    /// </summary>
    public partial class EcranEveryWhereIPTV : Window
    {
        /// <summary>
        /// Taken from Application.Current cast to App. If the running application is not an App,
        /// the cast gives null and the title lookup in the constructor throws.
        /// </summary>
        public App myApp;
        public int com = 0;
        
        public EcranEveryWhereIPTV()
        {
            this.myApp = System.Windows.Application.Current as App;
            this.InitializeComponent();
            
          

            // The title is looked up by numeric message id through TELREVEX, not written as a
            // literal.
            this.Title =myApp.TELREVEX.getMessage(2063);
             
        }
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void clickOK()
        {
           
            
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            this.clickOK();   
            this.Close();
        }

        private void effacerClick(object sender, RoutedEventArgs e)
        {
           
            // The message items are cleared first, and the confirmation text, also fetched by id,
            // is shown afterwards.
            this.myApp.MMessageItemClear();
            System.Windows.MessageBox.Show(myApp.TELREVEX.getMessage(682));
        }
    }
    /// <summary>
    /// Logique d'interaction pour specificOptions12Google.xaml
    /// </summary>
    /// 
    public partial class specificOptions12Google : Window
    {
        /// <summary>
        /// On input, this holds the selections made earlier, which mode 1 matches by name to
        /// restore check marks. After OK it is replaced by the checked entries of res.
        /// </summary>
        public List<CommonDirInfo> cList;
        /// <summary>
        /// These are the entries bound to myListBox. ClickOK reads their _checked flags, so this
        /// must stay the same list object as the ItemsSource.
        /// </summary>
        public List<CommonDirInfo> res = new List<CommonDirInfo>();
        /// <summary>
        /// 0 lists calendars; any other value lists contacts instead.
        /// </summary>
        public int myMode;
        public App myApp;
        private string path = "";
        /// <summary>
        /// Holds the refresh token in both directions: it is passed in by the caller and returned
        /// after OK from the userToken text box.
        /// </summary>
        public string token = "";
        public string myEmail = "";
        /// <summary>
        /// Set to true only by ClickOK. Cancel or closing the window leaves it false, so the caller
        /// can tell whether cList, token and myEmail were updated.
        /// </summary>
        public bool res1 = false;
        public int com = 0;
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int PostMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        public specificOptions12Google(string token1, List<CommonDirInfo> cList1, int mode1, string myEmail1)
        {
            this.myMode = mode1;
            this.cList = cList1;
            this.token = token1;
            this.myApp = System.Windows.Application.Current as App;
            this.InitializeComponent();

            this.Title = "Booking";
            // With the window as its own DataContext, XAML bindings resolve against the public
            // members of this class.
            this.DataContext = this;
            this.myEmail = myEmail1;
            if(myEmail != "")
                this.email.Text = myEmail;
            

           
            // With a stored token, the list loads at once in mode 1, which restores earlier check
            // marks without a browser sign-in. Exceptions are swallowed so the window still opens.
            try
            {
                if (token != "")
                {
                    this.userToken.Text = token;
                    this.getNewCalendarList(1);
                }
            }
            catch
            {

            }
        }

       
        private void chooseCalendar(object sender, RoutedEventArgs e)
        {
            // Mode 0 always asks for confirmation and runs the interactive sign-in, and it does
            // not re-check earlier selections.
            this.getNewCalendarList(0);
            
        }

        private void ClickOK(object sender, RoutedEventArgs e)
        {
            // Both values are read back from the text boxes. That way a refresh token written by
            // getNewCalendarList, or one typed by the user, is what the caller receives.
            this.token = this.userToken.Text;
            this.myEmail = this.email.Text;
            this.res1 = true;
            // Rebuilt from scratch: only checked entries survive. If res is empty or null, the
            // caller gets an empty list.
            this.cList = new List<CommonDirInfo>();
            if (this.res != null && this.res.Count > 0)
            {
                for (int i = 0; i < this.res.Count; i++)
                {
                    CommonDirInfo cd = this.res[i];
                    if (cd._checked)
                    {
                        this.cList.Add(cd);
                    }
                }
            }
            this.Close();
        }
        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
           
        }
        /// <summary>
        /// mode 1 with a non-empty token reuses the stored refresh token. Any other case asks the
        /// user and, on Yes, starts the interactive authorization. The credential then feeds either
        /// the contacts query or the calendar list, depending on myMode.
        /// </summary>
        public void getNewCalendarList(int mode)
        {
            try
            {
                // res is replaced at the start, so a failure leaves it empty. As a result, ClickOK
                // returns an empty cList in that case.
                this.res = new List<CommonDirInfo>();

                Google.Apis.Auth.OAuth2.UserCredential uc = null;
                bool newToken = false;

                if (mode == 1 && token != "")
                {
                    StoredResponse dr = new StoredResponse(token);
                    // The stored refresh token is wrapped in a StoredResponse and handed over
                    // through a SavedDataStore. .Result blocks the UI thread until authorization
                    // finishes.
                    uc = GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
                    {

                        ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",

                        ClientSecret = "YOUR_CLIENT_SECRET",

                    },
                    new[] { CalendarService.Scope.Calendar, Google.Apis.Drive.v2.DriveService.Scope.Drive, Google.Apis.Drive.v2.DriveService.Scope.DriveFile, "https://www.google.com/m8/feeds/" },
                    "calendar.owner@scheduler.example",
                    CancellationToken.None, new SavedDataStore(dr)).Result;

                }
                else
                {
                    MessageBoxResult dr = MessageBox.Show("Pour vous permettre de choisir un calendrier, Vous allez être redirigé vers une page d'authentification google. Attention, si vous êtes déjà connecté à google+, vous allez prendre par défaut les calendriers associés à ce compte. Si vous voulez choisir des calendriers en provenance d'un autre compte, il faut vous déconnecter au préalable de votre compte google+. A la fin de la procédure, vous devez fermer votre navigateur. Voulez-vous poursuivre la procédure? ", "Message important", MessageBoxButton.YesNo);
                    // If the user declines, res is pointed back at whatever the list box already
                    // shows, so ClickOK still sees the earlier entries. If ItemsSource is not a
                    // List<CommonDirInfo>, for example null, res stays empty.
                    if (dr != MessageBoxResult.Yes)
                    {
                        this.res = this.myListBox.ItemsSource as List<CommonDirInfo> ?? this.res;
                        return;
                    }


                    this.myApp.TELREVEX.AjouteDebug("before Auth");
                    // Unlike the stored-token request, this one also asks for the email scope,
                    // which the later email lookup relies on.
                    uc = GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
                    {

                        ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",

                        ClientSecret = "YOUR_CLIENT_SECRET",

                    },
                    new[] { "email", CalendarService.Scope.Calendar, Google.Apis.Drive.v2.DriveService.Scope.Drive, Google.Apis.Drive.v2.DriveService.Scope.DriveFile, "https://www.google.com/m8/feeds/" },
                    "calendar.owner@scheduler.example",
                    CancellationToken.None, new SavedDataStore()).Result;
                    this.myApp.TELREVEX.AjouteDebug("after Auth");
                    // Marks that a fresh sign-in happened. In calendar mode, this triggers the
                    // email lookup below.
                    newToken = true;

                }
                // The refresh token is shown only when the credential carries one. Otherwise the
                // text box keeps its previous value, which ClickOK returns.
                if (uc != null && uc.Token != null && uc.Token.RefreshToken != null)
                {
                    this.userToken.Text = uc.Token.RefreshToken;
                }
                this.myApp.TELREVEX.AjouteDebug("pass1");
                if (this.myMode != 0)
                {
                    Google.GData.Client.OAuth2Parameters parameters = new Google.GData.Client.OAuth2Parameters();
                    parameters.AccessToken = uc.Token.AccessToken;
                    parameters.RefreshToken = uc.Token.RefreshToken;
                    // When the credential holds no access token, one is fetched by posting the
                    // refresh token directly to the token endpoint. Errors there propagate to the
                    // outer catch.
                    if (parameters.AccessToken == null)
                    {
                        parameters.AccessToken = this.GetAccessTokenDataFromRefreshToken(uc.Token.RefreshToken);
                    }

                    try
                    {
                        Google.GData.Client.RequestSettings settings = new Google.GData.Client.RequestSettings("BraraLin contacts", parameters);
                        Google.Contacts.ContactsRequest cr = new Google.Contacts.ContactsRequest(settings);
                        Google.GData.Contacts.ContactsQuery query = new Google.GData.Contacts.ContactsQuery(Google.GData.Contacts.ContactsQuery.CreateContactsUri("default"));
                        // At most 2000 contacts are requested, least recently modified first.
                        // Since res is sorted afterwards, the server order only decides which
                        // contacts are included when there are more.
                        query.NumberToRetrieve = 2000;
                        query.OrderBy = "lastmodified";
                        query.SortOrder = "ascending";
                        Google.GData.Client.Feed<Google.Contacts.Contact> feed = cr.Get<Google.Contacts.Contact>(query);
                        if (feed != null && feed.Entries != null && feed.Entries.Count() > 0)
                        {
                            // Shows the number of contacts received in a message box before they
                            // are processed.
                            MessageBox.Show(feed.Entries.Count().ToString());
                            foreach (Google.Contacts.Contact c in feed.Entries)
                            {
                                this.myApp.TELREVEX.AjouteDebug((c.Name == null ? "" : c.Name.FullName) + " " + (c.PhotoUri == null ? "" : c.PhotoUri.ToString()) + " " + c.PhotoEtag);
                                
                                CommonDirInfo cdx = new CommonDirInfo();
                                        // Contacts without a full name are logged and skipped.
                                        // Kept ones store the photo URI in _idt, and their photo
                                        // is written to disk as a side effect.
                                        if (c.Name != null && c.Name.FullName != null && c.Name.FullName != "")
                                        {
                                            cdx._dirName = c.Name.FullName;
                                            cdx._idt = c.PhotoUri == null ? "" : c.PhotoUri.ToString();
                                            this.DownloadPhoto(cr, c);
                                            this.res.Add(cdx);
                                        }
                                        else
                                        {
                                            this.myApp.TELREVEX.AjouteDebug(c.Name == null ? "" : c.Name.ToString());
                                        }
                            }
                        }
                        // Sorting uses CommonDirInfo's default comparison, so its ordering decides
                        // the display order.
                        this.res.Sort();
                        this.myListBox.ItemsSource = this.res; 
                    }
                    catch (Exception e)
                    {
                        // Contact errors only reach the console. If one occurs mid-loop, res can
                        // be partly filled and unsorted while the list box keeps its earlier
                        // items.
                        Console.WriteLine("A Google Apps error occurred." + e.Message);
                        Console.WriteLine();
                    }
                }
                else
                {
                    if (newToken)
                    {
                        // Must run after the text box update above, because getUserEMail builds
                        // its credential from userToken.Text. An empty result blanks the email
                        // box.
                        this.email.Text = this.getUserEMail();
                    }
                    var service = new CalendarService(
                    new Google.Apis.Services.BaseClientService.Initializer()
                    {
                        HttpClientInitializer = uc,
                        ApplicationName = "Calendar API Sample"
                    });
                    // A single CalendarList request. Each returned entry becomes one
                    // CommonDirInfo, with the display name in _dirName and the calendar id in
                    // _idt.
                    CalendarList cl = service.CalendarList.List().Execute();
                    var calendarList = cl.Items;
                    this.myApp.TELREVEX.AjouteDebug("pass2");
                    if (calendarList != null && calendarList.Count > 0)
                    {
                        
                        for (int i = 0; i < calendarList.Count; i++)
                        {
                            CalendarListEntry cle = calendarList[i];
                            CommonDirInfo cd = new CommonDirInfo();
                            cd._dirName = cle.Summary;
                            cd._idt = cle.Id;
                            // Earlier selections are matched by display name, not by id. A match
                            // is checked, and a changed id is written back into cList. Example:
                            // cList holds Work/abc and the server returns Summary Work with id
                            // xyz, so the new entry is checked and the cList entry's _idt becomes
                            // xyz. Every calendar sharing a selected name gets checked.
                            if (mode == 1)
                            {
                                if (this.cList.Count > 0)
                                {
                                    for (int j = 0; j < this.cList.Count; j++)
                                    {
                                        if (this.cList[j]._dirName == cd._dirName)
                                        {
                                            cd._checked = true;
                                            if (this.cList[j]._idt != cd._idt)
                                            {
                                                this.cList[j]._idt = cd._idt;
                                            }
                                        }
                                    }
                                }
                            }
                            this.res.Add(cd);
                        }
                        this.res.Sort();
                    }
                    // Assigned even when no calendars came back, which empties the list box.
                    this.myListBox.ItemsSource = this.res;
                }
            }
            catch (Exception e)
            {
                // The error is logged and shown, then the top stack frame's method and position
                // are reported. Line and column are 0 when no symbol file is available.
                this.myApp.TELREVEX.AjouteDebug("getNewCalendarList error:" + e.Message);
                MessageBox.Show(e.Message);
                StackTrace st = new StackTrace(e, true);
                if (st != null)
                {
                    StackFrame sf = st.GetFrame(0);
                    if (sf != null)
                    {
                        string method = sf.GetMethod().Name;
                        int line = sf.GetFileLineNumber();
                        int column = sf.GetFileColumnNumber();
                        this.myApp.TELREVEX.AjouteDebug("error in " + method + " line=" + line.ToString() + " column=" + column.ToString());
                        MessageBox.Show("error in " + method + " line=" + line.ToString() + " column=" + column.ToString());

                    }
                }

            }





        }



       

        /// <summary>
        /// Returns the first email of the signed-in profile, or "" on any failure. A null or empty
        /// Emails collection throws inside the inner try and also ends in "". This uses its own
        /// user key and only the email scope.
        /// </summary>
        public string getUserEMail()
        {
            try
            {
                Google.Apis.Auth.OAuth2.UserCredential uc = null;
                
                // The credential is built from the text box, which holds the latest refresh token.
                StoredResponse dr = new StoredResponse(this.userToken.Text);

                uc = GoogleWebAuthorizationBroker.AuthorizeAsync(new ClientSecrets
                {

                    ClientId = "YOUR_CLIENT_ID.apps.googleusercontent.com",

                    ClientSecret = "YOUR_CLIENT_SECRET",

                },
                    new[] { "email" },
                    "user",
                    CancellationToken.None, new SavedDataStore(dr)).Result;

                Google.GData.Client.OAuth2Parameters parameters = new Google.GData.Client.OAuth2Parameters();
                parameters.AccessToken = uc.Token.AccessToken;
                parameters.RefreshToken = uc.Token.RefreshToken;
                if (parameters.AccessToken == null)
                {
                    parameters.AccessToken = this.GetAccessTokenDataFromRefreshToken(uc.Token.RefreshToken);
                }

                var plusService = new PlusService(
                new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = uc,
                    ApplicationName = "Google Plus Sample"

                });
                if (plusService != null)
                {
                    try
                    {
                        Google.Apis.Plus.v1.Data.Person p = plusService.People.Get("me").Execute();
                        if (p != null)
                        {
                            string em = p.Emails.FirstOrDefault().Value;
                            return em;
                        }
                    }
                    catch (Exception e)
                    {
                        this.myApp.TELREVEX.AjouteDebug("plusService error:" + e.Message);
                    }
                }

            }
            catch (Exception e)
            {
                this.myApp.TELREVEX.AjouteDebug("getNewCalendarList error:" + e.Message);
            }
            return "";
            

        }


        /// <summary>
        /// Performs a refresh_token grant as a form-encoded POST and returns the access_token field
        /// of the JSON reply. A non-success HTTP status makes GetResponse throw a WebException,
        /// which reaches the caller.
        /// </summary>
        public string GetAccessTokenDataFromRefreshToken(string refreshToken)
        {

            string url = @"https://accounts.google.com/o/oauth2/token";
            string p = "client_id={0}&client_secret={1}&refresh_token={2}&grant_type=refresh_token";
            string clientId = "YOUR_CLIENT_ID.apps.googleusercontent.com";
            string clientSecret = "YOUR_CLIENT_SECRET";
            HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
            string y = null;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";

            string data = string.Format(p, clientId, clientSecret, refreshToken);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
            using (var stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            using (WebResponse webResponse = httpWebRequest.GetResponse())
            {
                StreamReader streamReader = new StreamReader(webResponse.GetResponseStream());
                y = streamReader.ReadToEnd();
                streamReader.Close();
            }
            this.myApp.TELREVEX.AjouteDebug("GetAccessTokenDataFromRefreshToken: response received");
            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // JSON fields map by name onto the public fields of GoogleAccessTokenData; fields
            // missing from the reply keep their defaults.
            GoogleAccessTokenData data1 = serializer.Deserialize<GoogleAccessTokenData>(y);
            return data1.access_token;

        }

        /// <summary>
        /// Returns a copy of the contact's photo, or null when there is no stream or on a GData or
        /// any other error. Only the last case is logged.
        /// </summary>
        public System.Drawing.Image downloadImage(Google.Contacts.ContactsRequest cr, Contact contact)
        {
            System.Drawing.Image img = null;
            try
            {
                // The contact's photo etag is blanked before GetPhoto is called.
                contact.PhotoEtag = "";
                Stream imageStream = cr.GetPhoto(contact);
                if (imageStream != null)
                {
                    using (System.Drawing.Image tmp = System.Drawing.Image.FromStream(imageStream))
                    {
                        // Image.FromStream needs its stream for the image's whole lifetime.
                        // Copying into a new Bitmap lets tmp and the stream be released safely.
                        img = new System.Drawing.Bitmap(tmp);
                    }
                    imageStream.Close();
                }
                
            }
            catch (Google.GData.Client.GDataNotModifiedException)
            {
                // Photo not updated.
               
            }
            catch(Google.GData.Client.GDataRequestException)
            {
                
            }
            catch (Exception ex)
            {
                this.myApp.TELREVEX.AjouteDebug("downloadImage error1: " + ex.Message);
            }
            return img;

        }

        /// <summary>
        /// Saves the photo as JPEG in a fixed folder, named after the contact object's hash code.
        /// With no image nothing is written, and save failures such as a missing folder are only
        /// logged.
        /// </summary>
        public void DownloadPhoto(Google.Contacts.ContactsRequest cr, Google.Contacts.Contact entry)
        {

            string filename = "c:\\temp\\" + entry.GetHashCode().ToString() + ".jpg";
            System.Drawing.Image img = this.downloadImage(cr, entry);
            if (img != null)
            {
                try
                {
                    img.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                catch (Exception ex)
                {
                    this.myApp.TELREVEX.AjouteDebug("DownloadPhoto error: " + ex.Message);
                }
            }

        }
    }
    /// <summary>
    /// Field names match the JSON keys of the token endpoint reply so the serializer can fill them.
    /// Only access_token is read here.
    /// </summary>
    public class GoogleAccessTokenData
    {
        public string access_token = "";
        
        public int expires_in = 0;
        public string token_type = "";
    }

}
