/*
 * A WPF window that edits a booking site's tenant, application id and redirect settings and
 * creates online meetings in two ways. The three everyWhere handlers build a BraraLinResponseByte1
 * request with encrypted credentials and a v2 code of 0, 1 or 2, send it with genericMethod1(36,
 * ...) and show the decrypted reply. sboClick instead signs in through Azure AD, discovers the
 * UCWA root, creates a UCWA application and leaves the results in the static sbo fields.
 * listMeetingClick and sboCreateClick read those fields, so sboClick must succeed first;
 * sboCreateClick then hands the new meeting's link to createEWSMeeting, which books an Exchange
 * appointment. The attendee list l and selectedRoom are filled by dialogs and shared by the
 * creation paths, while log text builds up in debug and debugFull until showLog displays one of
 * them.
 */
using DevComponents.WpfEditors;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using QuaviZo.everyWhereService;
using UcwaSfboConsole.UcwaSfbo;

namespace QuaviZo.sources
{
    /// <summary>
    /// Process-wide static state, shared by every instance of the window. sboClick overwrites
    /// tenant, clientId, redirectUri and the two credential fields from the form, then fills the
    /// context, URIs, token and creation result that the listing, creation and Exchange code read
    /// later.
    /// </summary>
    public class sbo
    {
        public static string tenant = "tenant.example"; // Auth tenant
        public static string clientId = "YOUR_CLIENT_ID"; // Application Client Id
        public static string redirectUri = "https://redirect.example/site/"; // Auth redirect
        public static string hardcodedUsername = ""; // hardcoded username
        public static string hardcodedPassword = ""; // hardcoded password
        public static string sfboResourceAppId = "00000004-0000-0ff1-ce00-000000000000"; // SFBO resource app id
        /// <summary>
        /// The {0} placeholder is replaced with the tenant by String.Format in sboClick to form the
        /// authority address.
        /// </summary>
        public static string aadInstance = "https://login.microsoftonline.com/{0}"; // this is an Azure AD endpoint, integral to the auth process...
        /// <summary>
        /// Set by autodiscovery in sboClick; the host form is the protocol and host part only and
        /// serves both as the second token's resource and as the prefix for relative meeting links.
        /// </summary>
        public static string ucwaApplicationsUri = "";
        public static string ucwaApplicationsHost = "";
        /// <summary>
        /// Raw reply of CreateUcwaApps; GetMyOnlineMeetingUri reads it to find the online meetings
        /// address.
        /// </summary>
        public static string createUcwaAppsResults = "";
        /// <summary>
        /// Stays null until a login attempt in sboClick reaches the second token request; the
        /// listing and creation handlers refuse to run while it is null.
        /// </summary>
        public static Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult ucwaAuthenticationResult = null;
        public static Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext authenticationContext = null;

    }

    public partial class specificOptions12V2Skype : Window
    {
        public App myApp;
        /// <summary>
        /// Booking element being edited: its sbo fields back the three text boxes, idBElt
        /// identifies the site in service requests and the room dialog, and url is the Exchange
        /// endpoint.
        /// </summary>
        TVTBookingElt curSite;
        public int com = 0;
        /// <summary>
        /// Attendees picked through the dialog; null until the first addition. Their Uri values
        /// feed the UCWA meeting and the s3 field, their EmailAddress values the Exchange invite
        /// and the s6 field.
        /// </summary>
        List<sboPersonWPF> l=null;

        /// <summary>
        /// Raised while the constructor fills the boxes from curSite and inside clearAll, then
        /// lowered again.
        /// </summary>
        public bool doNot = false;

        /// <summary>
        /// debug collects short status lines; debugFull also receives the traces returned by the
        /// library calls and the HTML meeting body. showLog shows one or the other according to
        /// debugMode.
        /// </summary>
        public string debug = "";
        public string debugFull = "";
        public bool debugMode = false;
        /// <summary>
        /// Set by chooseRoomClick; both sboMeetingClick and createEWSMeeting refuse to create a
        /// meeting while it is null.
        /// </summary>
        public Room selectedRoom = null;
     
        public specificOptions12V2Skype(TVTBookingElt curSite1)
        {
            myApp = Application.Current as App;
            curSite = curSite1;

 
            doNot = true;
            InitializeComponent();

            // The window title comes from the application's message table rather than a literal.
            this.Title = myApp.TVT.getMessage(947);
            tenantT.Text = curSite.sboTenant;
            appID.Text = curSite.sboAppId;
            redirectURI.Text = curSite.sboRedirect;
            doNot = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        public void clearAll()
        {

            doNot = true;

            doNot = false;
        }

        /// <summary>
        /// Copies the three boxes back into curSite. sboClick calls it before validating, so its
        /// checks test what is on screen, and clickCancel calls it before closing, so edits are
        /// kept there too.
        /// </summary>
        private void putParams()
        {
            curSite.sboTenant = tenantT.Text;
            curSite.sboAppId = appID.Text;
            curSite.sboRedirect = redirectURI.Text;
        }

        /// <summary>
        /// Tries to connect to everyWhere once if not connected, then sends the site id (v1),
        /// request code 0 in v2 and the encrypted user and password. A non-null error in the reply
        /// is shown and stops the handler; otherwise the decrypted s1 is shown and written to the
        /// application debug log.
        /// </summary>
        private void sboServiceClick(object sender, RoutedEventArgs e)
        {

            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }

            // Checked again after the connection attempt: a value still at 0 means the attempt
            // failed.
            if (myApp.connectedEVW == 0)
            {
                MessageBox.Show("cannot connect to everyWhere");
                return;
            }


            BraraLinResponseByte1 req1 = new BraraLinResponseByte1();
            myApp.initBraraLinResponseByte1(ref req1);

            req1.s1 = myApp.encryptStringAndroid(User.Text);
            req1.s2 = myApp.encryptStringAndroid(Password.Password);

            req1.v1 = curSite.idBElt;
            req1.v2 = 0;
            BraraLinResponseByte1 ret = myApp.oserviceEVW.genericMethod1(36, req1);
            if (ret.error != null)
            {
                MessageBox.Show(ret.error);
                return;
            }

            MessageBox.Show(myApp.decryptStringAndroid(ret.s1));

            myApp.TVT.AjouteDebug("sboServiceClick answer:" + myApp.decryptStringAndroid(ret.s1));
        }

        /// <summary>
        /// Same exchange as sboServiceClick, but with code 1 in v2 and an encrypted "j" in s3.
        /// </summary>
        private void sboSearchClick(object sender, RoutedEventArgs e)
        {

            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }

            if (myApp.connectedEVW == 0)
            {
                MessageBox.Show("cannot connect to everyWhere");
                return;
            }


            BraraLinResponseByte1 req1 = new BraraLinResponseByte1();
            myApp.initBraraLinResponseByte1(ref req1);

            req1.s1 = myApp.encryptStringAndroid(User.Text);
            req1.s2 = myApp.encryptStringAndroid(Password.Password);
            req1.s3 = myApp.encryptStringAndroid("j");

            req1.v1 = curSite.idBElt;
            req1.v2 = 1;
            BraraLinResponseByte1 ret = myApp.oserviceEVW.genericMethod1(36, req1);
            if (ret.error != null)
            {
                MessageBox.Show(ret.error);
                return;
            }

            MessageBox.Show(myApp.decryptStringAndroid(ret.s1));

            myApp.TVT.AjouteDebug("sboSearchClick answer:" + myApp.decryptStringAndroid(ret.s1));
        }

        /// <summary>
        /// Code 2 request carrying the whole meeting: subject and description unencrypted in s4 and
        /// s5, attendee URIs and emails in s3 and s6, date in d1, start and end as minutes in v3
        /// and v4, and the room id in v5. The date is validated before the room, so a bad date is
        /// reported first.
        /// </summary>
        private void sboMeetingClick(object sender, RoutedEventArgs e)
        {

            if (myApp.connectedEVW == 0)
            {
                myApp.connectToEveryWhere();
            }

            if (myApp.connectedEVW == 0)
            {
                MessageBox.Show("cannot connect to everyWhere");
                return;
            }


            BraraLinResponseByte1 req1 = new BraraLinResponseByte1();
            myApp.initBraraLinResponseByte1(ref req1);

            req1.s1 = myApp.encryptStringAndroid(User.Text);
            req1.s2 = myApp.encryptStringAndroid(Password.Password);
            req1.s4 = meetingSubject.Text;
            req1.s5 = meetingDescription.Text;
            // With no attendees, s3 and s6 are sent as empty, unencrypted strings.
            req1.s3 = "";
            req1.s6 = "";

            if (l != null && l.Count > 0)
            {
                String le = "";               
                // Joins the URIs with ';' and no trailing separator; two attendees with URIs "a"
                // and "b" give "a;b".
                for (int cl = 0; cl < l.Count; cl++)
                {
                    if (le != "") le = le + ";" + l[cl].Uri;
                    else le += l[cl].Uri;
                }
                if (le != "")
                {
                    req1.s3 = myApp.encryptStringAndroid(le);
                }

                le = "";
                for (int cl = 0; cl < l.Count; cl++)
                {
                    if (le != "") le = le + ";" + l[cl].EmailAddress;
                    else le += l[cl].EmailAddress;
                }
                if (le != "")
                {
                    req1.s6 = myApp.encryptStringAndroid(le);
                }
            }

            if (meetingDate.Text != "")
            {
                CultureInfo provider = new CultureInfo("fr-FR");
                // The format accepts both "01/06/2014" and "1/6/2014", so the dd/MM/yyyy text
                // written by chooseDateClick parses back. Any other text is refused with a message.
                DateTime dm;
                if (!DateTime.TryParseExact(meetingDate.Text, "d/M/yyyy", provider, DateTimeStyles.None, out dm))
                {
                    MessageBox.Show("the date must be in the format dd/MM/yyyy!");
                    return;
                }
                req1.d1 = dm; // 01/06/2014
            }
            else
            {
                // An empty date box sends the current date and time.
                req1.d1 = DateTime.Now;
            }
            req1.v1 = curSite.idBElt;
            req1.v2 = 2;
            // prendTemps turns "9:30" into 570 minutes; text without ':' gives 0.
            req1.v3 = prendTemps(startTime.Text);
            req1.v4 = prendTemps(endTime.Text);

            if (selectedRoom == null)
            {
                MessageBox.Show("you must select a room in order to create a meeting!");
                return;
            }
            req1.v5 = selectedRoom.id;

            BraraLinResponseByte1 ret = myApp.oserviceEVW.genericMethod1(36, req1);
            if (ret.error != null)
            {
                MessageBox.Show(ret.error);
                return;
            }

            MessageBox.Show(myApp.decryptStringAndroid(ret.s1));
            myApp.TVT.AjouteDebug("sboMeetingClick answer:" + myApp.decryptStringAndroid(ret.s1));
        }

        /// <summary>
        /// Validates the form, copies it into the sbo statics and shows an admin consent URL built
        /// from the client id and redirect URI. It then requests a token for the Skype for Business
        /// Online resource with the entered user and password, discovers the UCWA root, requests a
        /// second token for the UCWA host and creates a UCWA application. Library traces accumulate
        /// in s and go only to debugFull, as does any exception message.
        /// </summary>
        private void sboClick(object sender, RoutedEventArgs e)
        {
            String s = "";
            
            try
            {
                putParams();
                if (curSite.sboTenant == "")
                {
                    MessageBox.Show("you must enter a tenant!");
                    return;
                }

                if (curSite.sboAppId == "")
                {
                    MessageBox.Show("you must enter an application ID!");
                    return;
                }

                if (curSite.sboRedirect == "")
                {
                    MessageBox.Show("you must enter a redirect URL!");
                    return;
                }

                if (User.Text == "")
                {
                    MessageBox.Show("you must enter a user!");
                    return;
                }

                if (Password.Password == "")
                {
                    MessageBox.Show("you must enter a password for the user!");
                    return;
                }


                String u1 = User.Text;
                String p1 = Password.Password;

                sbo.tenant = curSite.sboTenant;
                sbo.clientId = curSite.sboAppId;
                sbo.redirectUri = curSite.sboRedirect;
                sbo.hardcodedUsername = u1;
                sbo.hardcodedPassword = p1;

                adminConsent.Text = "https://login.microsoftonline.com/common/oauth2/authorize?response_type=id_token&client_id=" + sbo.clientId + "&redirect_uri=" + sbo.redirectUri + "&response_mode=form_post&resource=https://webdir.online.lync.com&prompt=admin_consent";



                // get an AAD token
                sbo.authenticationContext = new Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext(String.Format(CultureInfo.InvariantCulture, sbo.aadInstance, sbo.tenant));
                // Emptying the cache makes the token request use the credentials just entered
                // instead of a token cached earlier.
                sbo.authenticationContext.TokenCache.Clear();
                Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult authenticationResult = null;


                Microsoft.IdentityModel.Clients.ActiveDirectory.UserCredential userCredential = null;
                userCredential = new Microsoft.IdentityModel.Clients.ActiveDirectory.UserPasswordCredential(sbo.hardcodedUsername, sbo.hardcodedPassword);
                // The helper appends its trace to s through the ref argument and returns null on
                // failure, which the next check turns into a message box.
                authenticationResult = AzureAdAuth.GetAzureAdToken(sbo.authenticationContext, sbo.sfboResourceAppId, sbo.clientId, sbo.redirectUri, userCredential, ref s);

                if (authenticationResult == null)
                {
                    s += "We encountered an Azure AD error\r\n";
                    s += "Check your tenant, clientID, and credentials\r\n";
                    MessageBox.Show(s);
                    return;
                }

                sbo.ucwaApplicationsUri = UcwaAutodiscovery.GetUcwaRootUri(sbo.authenticationContext, sbo.sfboResourceAppId, sbo.clientId, sbo.redirectUri, userCredential);
                // The reduced host is the resource for the second token and the prefix put in
                // front of relative meeting links in listMeetingClick.
                sbo.ucwaApplicationsHost = Helpers.ReduceUriToProtoAndHost(sbo.ucwaApplicationsUri);
                s += "ucwaApplicationsHost is " + sbo.ucwaApplicationsHost + "\r\n";

                // grab another AAD token ... this one is for the actual UCWA endpoint, so we can 'actually' interact with Skype for Business Online


                sbo.ucwaAuthenticationResult = AzureAdAuth.GetAzureAdToken(sbo.authenticationContext, sbo.ucwaApplicationsHost, sbo.clientId, sbo.redirectUri, userCredential, ref s);
               
                // create a new UCWA apps endpoint for our agent

                UcwaApplications.UcwaMyAppsObject chatAppReqObj = new UcwaApplications.UcwaMyAppsObject
                {
                    UserAgent = "myAgent",
                    EndpointId = "1235",
                    Culture = "fr-FR"
                };
                debug += "You are logged!\r\n";

                s = s + "Making request to ucwaApplicationsUri " + sbo.ucwaApplicationsUri + "\r\n";
               
                String resultString = "";
                // The reply is kept in sbo.createUcwaAppsResults for GetMyOnlineMeetingUri; the
                // request trace comes back through resultString.
                sbo.createUcwaAppsResults = UcwaApplications.CreateUcwaApps(sbo.ucwaAuthenticationResult, sbo.ucwaApplicationsUri, chatAppReqObj, ref resultString);

                s += resultString;

                s = s + "!!! Login result=" + sbo.createUcwaAppsResults + "\r\n";




            }
            catch (System.Exception ex)
            {
                // An exception at any step ends the login sequence; its message is added to the
                // trace, so it shows only in the full debug view.
                s = s + "!!!!!! exception:" + ex.Message.ToString() + "\r\n";
            }

            debugFull += s;
            showLog();

        }

        /// <summary>
        /// Requires a completed login, derives the online meetings URI from the stored UCWA
        /// application reply and logs each meeting's id, subject and full link.
        /// </summary>
        private void listMeetingClick(object sender, RoutedEventArgs e)
        {
            String s = "";

            try
            {

                if (sbo.ucwaAuthenticationResult == null)
                {
                    MessageBox.Show("You haven't logged in yet!");
                    return;
                }



                String testMeetingUri = UcwaMyOnlineMeetings.GetMyOnlineMeetingUri(sbo.createUcwaAppsResults, sbo.ucwaApplicationsHost);

                s = "meetings list\r\n";
                debugFull += s;
                debug += s;
                s = "";

                // list meetings
                List<sboMeeting> myMeetings = UcwaMyOnlineMeetings.ListMyOnlineMeetings(sbo.ucwaAuthenticationResult, testMeetingUri, ref s);
                if (myMeetings != null && myMeetings.Count > 0)
                {
                    s = "count= " + myMeetings.Count.ToString() + "\r\n";

                    debugFull += s;
                    debug += s;
                    for (int i = 0; i < myMeetings.Count; i++)
                    {
                        String ml = sbo.ucwaApplicationsHost + myMeetings[i].Links.self.href;
                        s = "meeting[" + i.ToString() + "] id=" + myMeetings[i].onlineMeetingId + " subject=" + myMeetings[i].subject + " url:"+ml+ "\r\n";
                        debugFull += s;
                        debug += s;
                    }


                }
                else
                {

                    debug += "no meeting found!\r\n";
                    debugFull += "no meeting found!\r\n";
                }

            }
            catch (System.Exception ex)
            {
                s = "!!!!!! exception:" + ex.Message.ToString() + "\r\n";
                debug += s;
                debugFull += s;
            }
            showLog();
        }
        /// <summary>
        /// Builds an Exchange Web Services appointment in the signed-in user's calendar. The HTML
        /// body carries the join link, the location is the room name, and the attendees are the
        /// email addresses from l plus the room's calendar address. Failures are logged, not
        /// rethrown, so sboCreateClick still reaches showLog.
        /// </summary>
        private void createEWSMeeting(String meetingURI)
        {
            String s = "";
         
                if (selectedRoom == null)
                {
                    MessageBox.Show("you must select a room in order to create a meeting!");
                }
                else
                {
             
                    try
                    {
                    Room r1 = selectedRoom;
                        s += "create exchange meeting\r\n";
                    debugFull += s;
                    debug += s;

                    // try to create an EWS meeting

                    Microsoft.Exchange.WebServices.Data.ExchangeService service = new Microsoft.Exchange.WebServices.Data.ExchangeService(Microsoft.Exchange.WebServices.Data.ExchangeVersion.Exchange2016);
                   
                    // Sets TLS 1.2 for the whole process through ServicePointManager, which also
                    // affects every later connection it governs.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                   
                   
                    String domain = null;
                    // Reuses the user name and password stored by sboClick, with a null domain.
                    service.Credentials = new System.Net.NetworkCredential(sbo.hardcodedUsername, sbo.hardcodedPassword, domain);
                    service.Url = new System.Uri(curSite.url);

               
                   
                Microsoft.Exchange.WebServices.Data.Appointment appointment = new Microsoft.Exchange.WebServices.Data.Appointment(service);
                    if (meetingSubject.Text != "") appointment.Subject = meetingSubject.Text;
                    else appointment.Subject = "Meeting from Cloud BraraLin";

                    // put the join URL in the body
                    System.Text.StringBuilder joinLinkBody = new System.Text.StringBuilder();
                    String lB = "<div class='WordSection1'><p class='MsoNormal' style='text-autospace:none'><a name='OutJoinLink'><span style='font-size:14.0pt;font-family:Wingdings;color:#0066CC'>à</span></a><span style='mso-bookmark:OutJoinLink'><span style='font-size:14.0pt;font-family:C?l?b?i;color:#0066CC'></span></span><a href='XXXX'><span style='mso-bookmark:OutJoinLink'><span style='font-size:16.0pt;font-family:C?l?b?i;color:#0066CC'>Participer à une Réunion Skype</span></span><span style='mso-bookmark:OutJoinLink'></span></a><span style='mso-bookmark:OutJoinLink'><span style='font-size:14.0pt;font-family:C?l?b?i'>&nbsp;&nbsp;<a name='OutSharedNoteBorder'>&nbsp;</a>&nbsp;&nbsp;<a name='OutSharedNoteLink'>&nbsp;</a></span></span><span style='font-size:14.0pt;font-family:C?l?b?i'><o:p></o:p></span></p><p class='MsoNormal' style='mso-margin-top-alt:3.0pt;margin-right:0cm;margin-bottom:12.0pt;margin-left:16.0pt;line-height:125%;text-autospace:none'><span style='font-size:10.0pt;line-height:125%;font-family:C?l?b?i'>Vous n&#8217;arrivez pas à rejoindre cette réunion ?<u><a href='XXXX?sl=1'><span style='color:windowtext'>Essayer l&#8217;App web Skype</span></a></u><o:p></o:p></span></p><p class='MsoNormal' style='text-autospace:none'><span style='font-size:3.0pt;font-family:C?l?b?i'>&nbsp;</span><span lang='EN' style='font-family:C?l?b?i'><o:p></o:p></span></p><p class='MsoNormal' style='text-autospace:none'><span lang='EN' style='font-size:8.0pt;font-family:C?l?b?i'><o:p>&nbsp;</o:p></span></p><p class='MsoNormal' style='text-autospace:none'><span lang='EN' style='font-size:10.0pt;font-family:C?l?b?i;color:#0066CC'><a href='http://go.microsoft.com/fwlink/?LinkId=389737'><span style='color:#0066CC'>Il s&#8217;agit de votre première Réunion Skype&nbsp;?</span></a></span><span lang='EN' style='font-size:3.0pt;font-family:C?l?b?i'>&nbsp;</span><span lang='EN' style='font-size:8.0pt;font-family:C?l?b?i'><o:p></o:p></span></p><p class='MsoNormal' style='text-autospace:none'><span lang='EN' style='font-size:14.0pt;font-family:C?l?b?i'><o:p>&nbsp;</o:p></span></p></div>";
                    // Replaces every XXXX placeholder, so the second link becomes the meeting URI
                    // followed by "?sl=1".
                    lB = lB.Replace("XXXX", meetingURI);
                    debugFull = debugFull + "message body= " + lB + "\r\n";
                    joinLinkBody.AppendLine(lB);
                    appointment.Body = joinLinkBody.ToString();
                    appointment.Body.BodyType = Microsoft.Exchange.WebServices.Data.BodyType.HTML;

                    DateTime d1 = DateTime.Now;
                    if (meetingDate.Text != "")
                    {
                        CultureInfo provider = new CultureInfo("fr-FR");
                        // ParseExact throws on bad text; the catch below logs it and no
                        // appointment is saved.
                        d1 = DateTime.ParseExact(meetingDate.Text, "d/M/yyyy", provider); // 01/06/2014
                    }

                    // With no start time, the meeting runs from one minute before d1 to one hour
                    // after it. A typed date parses to midnight, so "01/06/2014" gives 31/05/2014
                    // 23:59 to 01/06/2014 01:00.
                    if (startTime.Text == "")
                    {
                        appointment.Start = d1.AddMinutes(-1);
                        appointment.End = d1.AddHours(1);


                    }
                    else
                    {
                        int t1 = prendTemps(startTime.Text);
                        // A result of 0 (missing colon, unparsable text or "0:00") falls back to
                        // d1 minus one minute.
                        if (t1 != 0)
                        {
                            // Minutes are split back into hour and minute: 570 becomes 9:30 on the
                            // chosen day.
                            appointment.Start = new DateTime(d1.Year, d1.Month, d1.Day, t1 / 60, t1 % 60, 0);
                        }
                        else
                        {
                            appointment.Start = d1.AddMinutes(-1);
                        }
                        int t2 = prendTemps(endTime.Text);
                        // The typed end is used only when it is non-zero and later than the start;
                        // start 10:00 with end 9:00 gives an end of d1 plus one hour.
                        if ((t2 != 0) && (t2 > t1))
                        {
                            appointment.End = new DateTime(d1.Year, d1.Month, d1.Day, t2 / 60, t2 % 60, 0);
                        }
                        else
                        {
                            appointment.End = d1.AddHours(1);
                        }

                    }
                    appointment.Location = r1.Name;

                    // add a reminder, 15 mins before the start of the meeting
                    appointment.ReminderMinutesBeforeStart = 15;

                    if (l != null && l.Count > 0)
                    {
                        for (int cl = 0; cl < l.Count; cl++)
                        {
                            appointment.RequiredAttendees.Add(l[cl].EmailAddress);
                        }

                    }
                    
                    // The room's calendar name is added as a required attendee. A "mail:" prefix
                    // is removed only when the value has no comma, so "mail:abc" becomes "abc",
                    // while any other value is added unchanged.
                    String caday = r1.calendarName;
                    // not to add the calendar, but the boss
                    if (!caday.Contains(',') && caday.StartsWith("mail:"))
                    {
                        caday = caday.Substring(5);
                    }
                    s = s + "add calendar email: " + caday + "\r\n";
                    debugFull += s;
                    debug += s;
                    appointment.RequiredAttendees.Add(caday);


                    // get the user's calendar folder
                Microsoft.Exchange.WebServices.Data.Folder inbox = Microsoft.Exchange.WebServices.Data.Folder.Bind(service, new Microsoft.Exchange.WebServices.Data.FolderId(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.Calendar, sbo.hardcodedUsername));
                    // send invites (if attendees)
                    if (appointment.RequiredAttendees.Count > 0)
                    {
                        // SendToAllAndSaveCopy emails the invitations and keeps a copy in the
                        // calendar folder bound above.
                        appointment.Save(inbox.Id, Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToAllAndSaveCopy);
                    }
                    else // use ews to create a calendar event without attendees
                    {
                        appointment.Save(inbox.Id, Microsoft.Exchange.WebServices.Data.SendInvitationsMode.SendToNone);
                    }



                }
                catch (System.Exception ex)
                {
                    s = "!!!!!! createEWSMeeting exception:" + ex.Message.ToString() + "\r\n";
                    debug += s;
                    debugFull += s;
                }
            }
        }

        /// <summary>
        /// Converts "H:M" text into minutes since midnight: "14:05" gives 845. Empty text or text
        /// without ':' gives 0, and a failed parse is swallowed. If the hour part parses but the
        /// minutes do not, as in "9:xx", r already holds 9 and that value is returned.
        /// </summary>
        public int prendTemps(String s)
        {
            int r = 0;
            int r2 = 0;
            try
            {
                int pos = 0;
                if (s != "")
                {
                    pos = s.IndexOf(':');
                    if (pos != -1)
                    {
                        String s1 = s.Substring(0, pos);
                        s = s.Substring(pos + 1);
                        r = int.Parse(s1);
                        r2 = int.Parse(s);
                        r = r * 60 + r2;
                    }
                }
            }
            catch
            {

            }
            return r;
        }

        private void deleteAllMettingsClick(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// A com value of 1 means a date was confirmed; it is written as dd/MM/yyyy so the
        /// "d/M/yyyy" parses elsewhere accept it.
        /// </summary>
        private void chooseDateClick(object sender, RoutedEventArgs e)
        {
            AskOneDate dlg = new AskOneDate(myApp.TVT.getMessage(284));

            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
            if (dlg.com == 1)
            {
                CultureInfo provider = new CultureInfo("fr-FR");
                meetingDate.Text = dlg.res.ToString("dd/MM/yyyy", provider);
            }


        }

        /// <summary>
        /// Requires a completed login, creates a UCWA online meeting with the subject (or a
        /// default), the optional description and the attendee URIs, then passes the value returned
        /// by CreateMyOnlineMeeting to createEWSMeeting as the link for the appointment body.
        /// </summary>
        private void sboCreateClick(object sender, RoutedEventArgs e)
        {
                        String s = "";
            try
            {

                if (sbo.ucwaAuthenticationResult== null)
                {
                    MessageBox.Show("You haven't logged in yet!");
                    return;
                }



                String testMeetingUri = UcwaMyOnlineMeetings.GetMyOnlineMeetingUri(sbo.createUcwaAppsResults, sbo.ucwaApplicationsHost);

                s = "create a meeting\r\n";

                debug += s;
                debugFull += s;
                // create a new online meeting
                UcwaMyOnlineMeetings.UcwaMyOnlineMeetingObject newMeeting = new UcwaMyOnlineMeetings.UcwaMyOnlineMeetingObject();
                if (meetingSubject.Text != "")
                    newMeeting.subject = meetingSubject.Text;
                else
                    newMeeting.subject = "Meeting from Cloud BraraLin";
                if (meetingDescription.Text != "")
                    newMeeting.description = meetingDescription.Text;
                
                newMeeting.attendees = new List<String>();

                if (l != null && l.Count > 0)
                {
                    for (int cl = 0; cl < l.Count; cl++)
                    {
                        newMeeting.attendees.Add(l[cl].Uri);
                    }
                   
                }

                s = "";

                String obj = UcwaMyOnlineMeetings.CreateMyOnlineMeeting(sbo.ucwaAuthenticationResult, testMeetingUri, sbo.ucwaApplicationsHost, newMeeting, ref s);
                // The creation trace goes only to debugFull; debug gets the short "Meeting
                // created" line.
                debugFull = debugFull + s + "\r\n" ;
                s = "Meeting created: " + obj + "\r\n";

                debug += s;
                debugFull += s;
                // create also an Exchange meeting
                createEWSMeeting(obj);
           
            }
            catch (System.Exception ex)
            {
                s = "!!!!!! exception:" + ex.Message.ToString() + "\r\n";
                debug += s;
                debugFull += s;
            }
            showLog();
        }

        /// <summary>
        /// Shows debug or debugFull according to debugMode, then puts the caret at the end and
        /// scrolls so the newest lines are visible.
        /// </summary>
        public void showLog()
        {
            if (!debugMode)
                this.logs.Text = debug;
            else this.logs.Text = debugFull;
            this.logs.Focus();
            this.logs.CaretIndex = this.logs.Text.Length;
            this.logs.ScrollToEnd();

        }

        /// <summary>
        /// A null person means the dialog was closed without a choice. Setting ItemsSource to null
        /// and back makes the list redraw, because List&lt;T&gt; raises no change notifications.
        /// </summary>
        private void addAttendeeClick(object sender, RoutedEventArgs e)
        {
            specificOptions12V2SkypeAttendees dlg = new specificOptions12V2SkypeAttendees();
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();
            if (dlg.person != null)
            {
                if (l == null) l = new List<sboPersonWPF>();

                l.Add(dlg.person);
                Liste1.ItemsSource = null;
                Liste1.ItemsSource = l;
            }
        }

        private void deleteAttendeeClick(object sender, RoutedEventArgs e)
        {
            // A selected item can only come from l, so l is not null when Remove runs.
            sboPersonWPF sw = Liste1.SelectedItem as sboPersonWPF;
            if (sw != null)
            {
                l.Remove(sw);
                Liste1.ItemsSource = null;
                Liste1.ItemsSource = l;
            }

        }

        private void statusClick(object sender, RoutedEventArgs e)
        {

            debugMode = false;
            showLog();
        }

        /// <summary>
        /// The room dialog is scoped to this site's idBElt; a null result leaves the current room
        /// in place.
        /// </summary>
        private void chooseRoomClick(object sender, RoutedEventArgs e)
        {
            AskOneBookingV2Room dlg = new AskOneBookingV2Room(myApp.TVT.getMessage(2262), curSite.idBElt);
            dlg.Owner = Application.Current.MainWindow;
            dlg.ShowDialog();

            if (dlg.com == null) return;
            selectedRoom = dlg.com;

            selectedRoom.metArgument();
            
            roomName.Text = selectedRoom.name;
        }

        private void fullDebugClick(object sender, RoutedEventArgs e)
        {
            debugMode = true;
            showLog();
        }

        /// <summary>
        /// Saves the boxes into curSite, calls faitArgument and marks the site modified when Param1
        /// differs from the value read before these calls, then closes the window.
        /// </summary>
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            String s1 = curSite.Param1;
            putParams();
            curSite.faitArgument();
            if (curSite.Param1 != s1)
            {
                curSite.modifs = true;
            }
            Close();
        }
    }
}
