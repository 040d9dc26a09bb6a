/*
 * Holds two WPF windows: a Google Drive connector and a two-way import chooser. ImportGoogle gets
 * OAuth credentials through GoogleWebAuthorizationBroker in one of two ways: interactively after a
 * yes/no prompt (getToken), or from a refresh token held in token (connectToGoogleDrive). It then
 * builds a Drive v2 service, lists every file into the debug log and shows the account email.
 * Window_Loaded chooses the path: no token means the interactive path, and the window closes if
 * that is declined or fails. credential, service, token and succeeded are shared across the
 * methods. service is set only by initialiseService and must exist before GetFiles or DownloadFile
 * run. ImportChoix only records which button was pressed in com.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Download;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;

namespace QuaviZo.sources
{

    public partial class ImportGoogle : Window
    {
        /// <summary>
        /// Set to 1 by clickOrdinateur and to 2 by clickGoogleDrive; it stays 0 when the window is
        /// cancelled or closed.
        /// </summary>
        public int com = 0;
        /// <summary>
        /// Refresh token supplied by or returned to the caller; empty means an interactive
        /// authorization is needed.
        /// </summary>
        public String token = "";
        public int myMode = 0;
        public Google.Apis.Auth.OAuth2.UserCredential credential = null;
        private Google.Apis.Drive.v2.DriveService service;

        public string userEMail = "";
        /// <summary>
        /// Set only after an authorization call returns without throwing.
        /// </summary>
        public Boolean succeeded = false;
        public App myApp;

        public ImportGoogle()
        {
            myApp = System.Windows.Application.Current as App;

            InitializeComponent();
            this.Title = "Google Drive";


        }


        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void clickOrdinateur(object sender, RoutedEventArgs e)
        {
            com = 1;
            Close();
        }
        private void clickGoogleDrive(object sender, RoutedEventArgs e)
        {
            com = 2;
            Close();
        }
        /// <summary>
        /// Returns false if the user answers anything but Yes, or if authorization throws; it
        /// blocks on .Result. succeeded becomes true even when no refresh token came back, in which
        /// case token is left unchanged.
        /// </summary>
        public bool getToken()
        {

            try
            {
                MessageBoxResult m = MessageBox.Show("Pour vous permettre de vous connecter à votre Google Drive, vous allez être redirigé vers une page d'authentification google. A la fin de la procédure, vous devez fermer votre navigateur. Voulez-vous poursuivre la procédure? ", "Message important", MessageBoxButton.YesNo);
                if (m != MessageBoxResult.Yes) return false;
                myApp.TVT.AjouteDebug("before Auth");
                this.credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                        new ClientSecrets
                        {
                            ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                        },
                     new[] { DriveService.Scope.Drive, DriveService.Scope.DriveFile },
                     "user",
                     CancellationToken.None,
                     new SavedDataStore(),
                     null
                 ).Result;
                myApp.TVT.AjouteDebug("after Auth");
                if (this.credential != null)
                {
                    if (this.credential.Token != null)
                    {
                        if (this.credential.Token.RefreshToken != null)
                        {
                            // Only the refresh token is kept, so that connectToGoogleDrive can
                            // reuse it later through the token field.
                            this.token = this.credential.Token.RefreshToken;
                        }
                    }
                }
                this.succeeded = true;
                return true;
            }
            catch (Exception exception)
            {
                // Logs the exception and the method, line and column of its first stack frame;
                // line and column are 0 when no debug symbols are available.
                myApp.TVT.AjouteDebug("getNewCalendarList error:" + exception.Message);

                MessageBox.Show(exception.Message);
                StackTrace st = new StackTrace(exception, true);
                if (st != null)
                {
                    StackFrame sf = st.GetFrame(0);
                    if (sf != null)
                    {
                        string methodName = sf.GetMethod().Name;
                        int line = sf.GetFileLineNumber();
                        int column = sf.GetFileColumnNumber();
                        myApp.TVT.AjouteDebug("error in " + methodName + " line=" + line.ToString() + " column=" + column.ToString());
                        MessageBox.Show("error in " + methodName + " line=" + line.ToString() + " column=" + column.ToString());
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing for an empty token. Otherwise it wraps the token in a StoredResponse and
        /// hands it to the broker through SavedDataStore. On an exception, succeeded stays false
        /// and Window_Loaded skips the service setup.
        /// </summary>
        public void connectToGoogleDrive()
        {
            try
            {
                if (this.token == "") return;
                StoredResponse r = new StoredResponse(this.token);
                this.credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                        new ClientSecrets
                        {
                            ClientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com",
                            ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET"
                        },
                     new[] { DriveService.Scope.Drive, DriveService.Scope.DriveFile },
                     "user",
                     CancellationToken.None,
                     new SavedDataStore(r),
                     null
                 ).Result;
                this.succeeded = true;
                myApp.TVT.AjouteDebug("pass2");
            }
            catch (Exception exception)
            {
                myApp.TVT.AjouteDebug("getNewCalendarList error:" + exception.Message);

                MessageBox.Show(exception.Message);
                StackTrace st = new StackTrace(exception, true);
                if (st != null)
                {
                    StackFrame sf = st.GetFrame(0);
                    if (sf != null)
                    {
                        string methodName = sf.GetMethod().Name;
                        int line = sf.GetFileLineNumber();
                        int column = sf.GetFileColumnNumber();
                        myApp.TVT.AjouteDebug("error in " + methodName + " line=" + line.ToString() + " column=" + column.ToString());
                        MessageBox.Show("error in " + methodName + " line=" + line.ToString() + " column=" + column.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Needs credential from one of the two authorization paths. It fetches the About resource,
        /// lists all files with no filter, shows their count, and logs each file and its parents.
        /// It returns the account email, and exceptions from these calls reach the caller.
        /// </summary>
        string initialiseService()
        {

            this.service = new Google.Apis.Drive.v2.DriveService(new Google.Apis.Services.BaseClientService.Initializer()
            {
                HttpClientInitializer = this.credential,
                ApplicationName = "Drive API Sample",
            });
            Google.Apis.Drive.v2.Data.About a = this.service.About.Get().Execute();

            List<Google.Apis.Drive.v2.Data.File> files = GetFiles(null);
            if (files != null && files != null)
            {
                MessageBox.Show(files.Count.ToString());
                for (int i = 0; i < files.Count; i++)
                {


                    myApp.TVT.AjouteDebug("file[" + i.ToString() + "] uri=" + files[i].DownloadUrl + " kind=" + files[i].MimeType + " ID=" + files[i].Id + " title=" + files[i].Title);
                    // Each parent reference records whether it is the root and its ID, which lets
                    // the log show where each file sits.
                    List<Google.Apis.Drive.v2.Data.ParentReference> parents = files[i].Parents.ToList();
                    if (parents != null)
                    {
                        for (int j = 0; j < parents.Count; j++)
                        {
                            Google.Apis.Drive.v2.Data.ParentReference p = parents[j];

                            myApp.TVT.AjouteDebug("parent[" + j.ToString() + "] root=" + p.IsRoot.ToString() + " ID=" + p.Id);
                        }
                    }
                }
            }
            return a.User.EmailAddress;
        }
        /// <summary>
        /// Reads pages of up to 1000 results until there is no NextPageToken or a page has no
        /// Items; search, if not null, is passed as the Drive query. An exception is written to the
        /// console and the files gathered so far are returned. For example, 2500 files take three
        /// requests: 1000, 1000 and 500.
        /// </summary>
        public List<Google.Apis.Drive.v2.Data.File> GetFiles(string search)
        {
            List<Google.Apis.Drive.v2.Data.File> all = new List<Google.Apis.Drive.v2.Data.File>();
            try
            {
                // List all of the files and directories for the current user.  
                Google.Apis.Drive.v2.FilesResource.ListRequest list = service.Files.List();
                list.MaxResults = 1000;
                if (search != null)
                {
                    list.Q = search;
                }
                FileList filesFeed = list.Execute();
                while (filesFeed.Items != null)
                {
                    foreach (Google.Apis.Drive.v2.Data.File file in filesFeed.Items)
                    {
                        all.Add(file);
                    }
                    // Get the next page  
                    if (filesFeed.NextPageToken == null)
                    {
                        break;
                    }
                    list.PageToken = filesFeed.NextPageToken;
                    filesFeed = list.Execute();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            return all;
        }
        /// <summary>
        /// Sends a refresh_token grant as a form-encoded POST to the OAuth token endpoint, reads
        /// the whole JSON body, and returns its access_token field. Network errors and non-success
        /// responses throw out of GetResponse to the caller.
        /// </summary>
        public string GetAccessTokenDataFromRefreshToken(string refreshToken)
        {


            // Url to request new access token  
            string url = "https://accounts.google.com/o/oauth2/token";



            // Build the request.  
            string clientId = "YOUR_GOOGLE_CLIENT_ID.apps.googleusercontent.com";
            string clientSecret = "YOUR_GOOGLE_CLIENT_SECRET";
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            string accessToken = null;
            webRequest.Method = "POST";
            webRequest.KeepAlive = true;
            webRequest.ContentType = "application/x-www-form-urlencoded";

            var requestData =
            string.Format(
                "client_id={0}&client_secret={1}&refresh_token={2}&grant_type=refresh_token", clientId, clientSecret, refreshToken);
            // The form body is sent as UTF-8 bytes, with no Content-Length set explicitly.
            var requestDataArray = Encoding.UTF8.GetBytes(requestData);
            // start the stream writer  
            using (var stream = webRequest.GetRequestStream())
            {
                stream.Write(requestDataArray, 0, requestDataArray.Length);
            }

            // do the get response.  
            using (WebResponse webResponse = webRequest.GetResponse())
            {
                System.IO.StreamReader streamReader = new System.IO.StreamReader(webResponse.GetResponseStream());
                accessToken = streamReader.ReadToEnd();
                streamReader.Close();
            }
            myApp.TVT.AjouteDebug("access token response received");
            // get the access token data.  
            System.Web.Script.Serialization.JavaScriptSerializer javaScriptSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();  // Get access token data from JSON.  


            return javaScriptSerializer.Deserialize<GoogleAccessTokenData>(accessToken).access_token;
        }

        /// <summary>
        /// Always runs the interactive authorization, even when a token is already held, then
        /// replaces the shown email.
        /// </summary>
        private void chooseCalendar(object sender, RoutedEventArgs e)
        {
            if (getToken())
            {
                this.userEMail = this.initialiseService();
                user.Text = userEMail;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.token == "")
            {
                // Without a token, declining or failing the interactive step closes the window
                // before anything else runs.
                if (!this.getToken())
                {
                    this.Close();
                    return;
                }
            }
            if (!this.succeeded)
            {
                // With a token, the stored one is tried; getToken has already set succeeded on the
                // interactive path, so this step is skipped there.
                if (this.token != "")
                {
                    this.connectToGoogleDrive();
                }
            }

            if (this.succeeded)
            {
                try
                {
                    this.userEMail = this.initialiseService();
                    user.Text = userEMail;
                }
                catch (Exception exception)
                {
                    // Errors from building the service or listing files are logged and shown, and
                    // the window stays open without an email.
                    myApp.TVT.AjouteDebug("initialiseService error:" + exception.Message);
                    MessageBox.Show(exception.Message);
                }
            }
        }
        /// <summary>
        /// Downloads the file's content into a memory stream. The Completed progress event writes
        /// that stream to saveTo, while Failed is only logged, so no file is created on failure.
        /// </summary>
        private void DownloadFile(Google.Apis.Drive.v2.Data.File file, string saveTo)
        {
            var request = service.Files.Get(file.Id);

            var stream = new System.IO.MemoryStream();

            // Add a handler which will be notified on progress changes.
            // It will notify on each chunk download and when the
            // download is completed or failed.
            request.MediaDownloader.ProgressChanged +=
                    (IDownloadProgress progress) =>
                    {
                        switch (progress.Status)
                        {
                            case Google.Apis.Download.DownloadStatus.Downloading:
                                {
                                    myApp.TVT.AjouteDebug(progress.BytesDownloaded.ToString());
                                    break;
                                }
                            case Google.Apis.Download.DownloadStatus.Completed:
                                {
                                    myApp.TVT.AjouteDebug("Download complete.");
                                    SaveStream(stream, saveTo);
                                    break;
                                }
                            case Google.Apis.Download.DownloadStatus.Failed:
                                {
                                    myApp.TVT.AjouteDebug("Download failed.");
                                    break;
                                }
                        }
                    };
            request.Download(stream);
        }
        private void SaveStream(System.IO.MemoryStream stream, string saveTo)
        {
            using (System.IO.FileStream file = new System.IO.FileStream(saveTo, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                // WriteTo copies the whole buffer regardless of the stream's position;
                // FileMode.Create overwrites any existing file.
                stream.WriteTo(file);
            }
        }

    }




    public partial class ImportChoix : Window
    {
        /// <summary>
        /// Set to 1 for the computer and 2 for Google Drive; it stays 0 on cancel.
        /// </summary>
        public int com = 0;
        public App myApp;

        public ImportChoix()
        {
            myApp = System.Windows.Application.Current as App;

            InitializeComponent();
            // The title comes from message 2193 in the app's message table.
            this.Title = myApp.TVT.getMessage(2193); 

        }


        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void clickOrdinateur(object sender, RoutedEventArgs e)
        {
            com = 1;
            Close();
        }
        private void clickGoogleDrive(object sender, RoutedEventArgs e)
        {
            com = 2;
            Close();
        }
    }
}
