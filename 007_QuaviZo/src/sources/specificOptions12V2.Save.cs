/*
 * Edits and saves one booking group from a settings window: it copies form controls into the
 * shared curGroup, gets Office 365 tokens for it, and writes groups back through
 * myApp.TELREVEXBookingUpdate. tokenButtonClick first calls putModifs and then takes one of two
 * MSAL paths, chosen by bit 15 of Flags1. On the EWS path it reads the procedure field, which
 * getOffice365Token sets as its result code. The putModifs helpers must run before any write:
 * putModifs1, putModifsCapteur and putModifsCapteurIPX come first, then putModifs(false), so that
 * curGroup.modifs is set before the save. Other handlers fetch logs, open dialogs and build
 * per-room resource XML files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using QuaviZo.sources;
using winProps;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;

namespace QuaviZo.sources
{

    public partial class specificOptions12V2 : Window
    {
         /// <summary>
         /// Handles the token button in three ways. Ctrl+Shift copies the credentials and token to
         /// the clipboard. Ctrl alone clears the token in memory. A plain click gets a new token,
         /// and when doit ends up true it saves the group and may export the token to a text file.
         /// </summary>
         private async void tokenButtonClick(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                // Both modifiers must be held. This test runs before the Ctrl-only test because
                // Ctrl+Shift would also pass that one.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    // ctrl + shift pour avoir le token
                    System.Windows.Clipboard.Clear();
                    // The clipboard text has four lines: client id (kept in user), tenant id,
                    // signed-in account, token. The export file written further down uses the same
                    // layout.
                    string s = curGroup.user + "\r\n";
                    s += curGroup.office365TenantId + "\r\n";
                    s += curGroup.tokenIssuer + "\r\n";
                    s += curGroup.Param6;
                    System.Windows.Clipboard.SetData(System.Windows.DataFormats.Text, s);
                    return;
                }

                // Only the in-memory Param6 is cleared here and nothing is saved. A later
                // putModifs sees Param6 differ from oldParam6 and marks the group modified.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    // on efface seulement le token
                    curGroup.Param6 = "";
                    tokenT1.Visibility = Visibility.Hidden;
                    tokenT.Visibility = Visibility.Hidden;
                    tokenT2.Visibility = Visibility.Hidden;

                    return;
                }
                
                // The form is copied into curGroup first, so the client id and tenant used below
                // are the values now in the text boxes.
                putModifs(false);
                
                // Reset before any sign-in. getOffice365Token sets 1 when silent renewal works, 2
                // when nothing comes back and 3 on an exception. It leaves 0 after a successful
                // interactive sign-in.
                procedure = 0;
                bool verifyToken = false;
                // Records whether the group had a token before this click. The EWS branch uses it
                // to choose between a renewal check and a first sign-in.
                if (curGroup.Param6 != "") verifyToken = true;
                bool doit = false;
                // Bit 15 of Flags1 comes from the MicrosoftGraph checkbox in putModifs.
                if (myApp.getBitFromValue(curGroup.Flags1, 15))
                {
                    // via Graph
                    string clientId = curGroup.user;
                    string Tenant = curGroup.office365TenantId;
                    const string redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
                    string[] scopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };

                    IPublicClientApplication app;
                    // A new application object is built on every click and no cache serialization
                    // is attached to it here, unlike in getOffice365Token.
                    app = PublicClientApplicationBuilder.Create(clientId)
                                             .WithRedirectUri(redirectUri)
                                             .WithTenantId(Tenant)
                                             .Build();
                    var accounts = await app.GetAccountsAsync();

                    AuthenticationResult result = null;
                    try
                    {
                        // When there is no account, FirstOrDefault passes null and MSAL answers
                        // with MsalUiRequiredException, which leads to the interactive sign-in
                        // below.
                        result = await app.AcquireTokenSilent(scopes, accounts.FirstOrDefault()).ExecuteAsync();
                    }
                    catch (MsalUiRequiredException ex)
                    {
                        // A MsalUiRequiredException happened on AcquireTokenSilent.
                        // This indicates you need to call AcquireTokenInteractive to acquire a token
                        try
                        {
                            result = await app.AcquireTokenInteractive(scopes).ExecuteAsync();
                        }
                        catch (MsalException)
                        {
                            // A cancelled or failed interactive sign-in leaves result null, and
                            // the else branch below handles that.
                            result = null;
                        }
                    }
                    if (result != null)
                    {
                        // On this path Param6 receives the raw access token from the result.
                        curGroup.tokenIssuer = result.Account.Username;
                        curGroup.tokenOriginalDate = DateTime.Now.ToString("dd/MM/yyyy");
                        curGroup.Param6 = result.AccessToken;
                        doit = true;
                        tokenT1.Text = "got for "+curGroup.tokenIssuer;
                        // The expiry shown is a fixed 90 days after the click. It does not come
                        // from the token result.
                        DateTime dt = DateTime.Now.AddDays(90);
                        System.Globalization.CultureInfo frFR = new System.Globalization.CultureInfo("fr-FR");
                        tokenT.Text = "expire on " + dt.ToString("dd/MM/yyyy", frFR);
                        tokenT1.Visibility = Visibility.Visible;
                        tokenT.Visibility = Visibility.Visible;
                        tokenT2.Visibility = Visibility.Visible;
                        procedure = 1;
                    }
                    else
                    {
                        curGroup.tokenIssuer = "";
                        curGroup.tokenOriginalDate = "";
                        // Clearing is only worth saving when a token was there before. Otherwise
                        // doit stays false and nothing is written.
                        if (curGroup.Param6 != "")
                        {
                            curGroup.Param6 = "";
                            procedure = 2;
                            doit = true;
                        }
                    }
                }
                else
                {
                    // The first call renews silently when Param6 is non-empty, and otherwise opens
                    // an interactive sign-in.
                    await getOffice365Token(curGroup);
                    if (verifyToken)
                    {
                        // Silent renewal did not report success, as 2 or 3. The token fields are
                        // wiped and procedure goes back to 0, so the second call signs in
                        // interactively, and 0 afterwards means that sign-in worked.
                        if (procedure != 1)
                        {
                            curGroup.Param6 = "";
                            curGroup.tokenIssuer = "";
                            curGroup.tokenOriginalDate = "";
                            procedure = 0;
                            await getOffice365Token(curGroup);
                            if (procedure == 0) doit = true;
                        }
                        else
                        {
                            // Silent renewal worked. The message text comes from id 2486, and doit
                            // stays false, so nothing is saved.
                            System.Windows.MessageBox.Show(myApp.TELREVEX.getMessage(2486));
                        }
                        // A failed interactive retry leaves the group with no token and hides
                        // the labels. A silent renewal or a successful retry keeps the token.
                        if (procedure != 1 && !doit)
                        {
                            curGroup.tokenIssuer = "";
                            curGroup.tokenOriginalDate = "";
                            curGroup.Param6 = "";
                            tokenT1.Visibility = Visibility.Hidden;
                            tokenT.Visibility = Visibility.Hidden;
                            tokenT2.Visibility = Visibility.Hidden;
                        }
                    }
                    else
                    {
                        // No token existed, so the first call was interactive. Procedure still 0
                        // means a result came back without an exception.
                        if (procedure == 0) doit = true;
                    }
                }
                if (doit == true)
                {
                    // saveOneConfig applies every tab again through putModifs and writes curGroup
                    // through TELREVEXBookingUpdate.
                    saveOneConfig();
                    // Runs only when a token is left after the save. A cleared token skips the
                    // export and leaves procedure unchanged.
                    if (curGroup.Param6 != "")
                    {
                        string nomCloud = myApp.TELREVEX.telrevex.tvto.bufSX[10];
                        try
                        {
                            nomCloud = nomCloud.ToLower();
                            nomCloud = nomCloud.Replace("http://", "");
                            nomCloud = nomCloud.Replace("https://", "");
                            int x = nomCloud.IndexOf('/');
                            if (x != -1)
                            {
                                nomCloud = nomCloud.Substring(0, x);
                            }
                        }
                        catch
                        {

                        }
                        // The export happens only for one fixed host, and only when the group's
                        // client id or tenant matches this window's ClientID or TenantID.
                        if (nomCloud.ToLower() == "prod7.cloud.example" && (curGroup.user.Trim() == ClientID || curGroup.office365TenantId.Trim() == TenantID))
                        {
                            string s = curGroup.user + "\r\n";
                            s += curGroup.office365TenantId + "\r\n";
                            s += curGroup.tokenIssuer + "\r\n";
                            s += curGroup.Param6;
                            string name = "";
                            // This account is compared case-insensitively. The account checked
                            // next is compared with exact case.
                            if (curGroup.tokenIssuer.ToLower() == "rooms@cloud.example")
                            {
                                // on l'enregistre pour le booking des salles
                                name = "ewsToken2.txt";
                                // Each export file is written twice, once under the scanner folder
                                // with location code 3 and once under prive with code 0.
                                myApp.saveFile("prive\\dotNET\\QuaviZoScanner\\"+name, 3, s, 1);
                                myApp.saveFile("prive\\"+name, 0, s, 1);
                                System.Windows.MessageBox.Show("token sauvé pour système de booking Dorrera");
                            }
                            if (curGroup.tokenIssuer == "mail@cloud.example")
                            {
                                name = "ewsToken.txt";
                                myApp.saveFile("prive\\dotNET\\QuaviZoScanner\\" + name, 3, s, 1);
                                myApp.saveFile("prive\\" + name, 0, s, 1);
                                System.Windows.MessageBox.Show("token sauvé pour système de mail par Office365");
                            }
                        }
                        // Set to 1 whenever a token is left after the save, whichever path
                        // produced it.
                        procedure = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Gets an EWS token through MSAL for BElt, with TokenCacheHelper attached to the user
        /// token cache. Param6 goes into the helper before sign-in and is read back from the helper
        /// afterwards. On this path Param6 therefore holds what the helper keeps, not
        /// result.AccessToken. The outcome is reported only through the procedure field.
        /// </summary>
        private async System.Threading.Tasks.Task getOffice365Token(TELREVEXBookingElt BElt)
        {
            try
            {
                System.Globalization.CultureInfo frFR = new System.Globalization.CultureInfo("fr-FR");
                ExchangeService myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                // Sets TLS 1.2 for the whole process. Every later ServicePointManager connection
                // is affected, not only this sign-in.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                TokenCacheHelper tch = new TokenCacheHelper();
                if (BElt.Param6 != "")
                {
                    // The stored string is given to the helper before EnableSerialization is
                    // called on the cache.
                    tch.token = BElt.Param6;
                }
                const string redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";
                var pca = PublicClientApplicationBuilder.Create(BElt.user)
                          .WithAuthority(AzureCloudInstance.AzurePublic, BElt.office365TenantId)
                          .WithRedirectUri(redirectUri)
                          .Build();
                tch.EnableSerialization(pca.UserTokenCache);
                // The permission scope required for EWS access
                string[] ewsScopes = new string[] { "https://outlook.office.com/EWS.AccessAsUser.All" };

                if (BElt.Param6 != "")
                {
                    // Silent renewal uses the stored account name as login hint. When it fails it
                    // throws, and the catch below shows the message and sets procedure to 3.
                    var result = await pca.AcquireTokenSilent(ewsScopes, BElt.tokenIssuer)
                                            .ExecuteAsync();
                    if (result != null)
                    {
                        procedure = 1;

                    }
                }
                else
                {
                    // With no stored token, the sign-in UI is shown through
                    // AcquireTokenInteractive.
                    var authResult = await pca.AcquireTokenInteractive(ewsScopes)
                                                .ExecuteAsync();

                    if (authResult != null)
                    {
                        var newacct = authResult.Account;
                        if (newacct != null)
                        {
                            BElt.tokenIssuer = newacct.Username;
                            // The date is written as dd/MM/yyyy in fr-FR and parsed back below
                            // with the same format and culture, so it converts back correctly.
                            BElt.tokenOriginalDate = DateTime.Now.ToString("dd/MM/yyyy", frFR)
                                ;
                            // Takes the helper's stored string after the interactive sign-in has
                            // filled the cache.
                            BElt.Param6 = tch.token;
                            AjouteDebug("token received for " + BElt.tokenIssuer);
                            tokenT1.Text = "got for " + BElt.tokenIssuer;
                            if (BElt.tokenOriginalDate != "")
                            {
                                // The expiry label is the stored date plus 90 days.
                                DateTime dt = DateTime.ParseExact(BElt.tokenOriginalDate, "dd/MM/yyyy", frFR);
                                dt = dt.AddDays(90);
                                tokenT.Text = "expire on " + dt.ToString("dd/MM/yyyy", frFR);
                            }
                            else
                            {
                                tokenT.Text = "";
                            }
                        }
                        // The labels become visible even when Account is null, and then they keep
                        // their previous text.
                        tokenT1.Visibility = Visibility.Visible;
                        tokenT.Visibility = Visibility.Visible;
                        tokenT2.Visibility = Visibility.Visible;

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("no token received!");
                        // Procedure 2 tells tokenButtonClick that no token came back.
                        procedure = 2;
                    }
                }

            }
            catch (Exception ex)
            {
                // Every exception ends here, including MsalUiRequiredException from the silent
                // call. Procedure 3 makes tokenButtonClick treat the renewal as failed.
                System.Windows.MessageBox.Show(ex.Message);
                procedure = 3;
            }

        }
        /// <summary>
        /// Closes without calling putModifs. Changes already copied into curGroup, for example by
        /// the token button, stay in memory.
        /// </summary>
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Copies every form control into curGroup and sets curGroup.modifs when any value differs.
        /// With update true and a changed name, it also rebinds Liste1 so the new name shows.
        /// </summary>
        public void putModifs(bool update)
        {
            if (curGroup == null) return;
            bool entet = false;
            bool modif = false;
            // entet tracks only the name change, which is the one field that needs the list
            // refreshed.
            if (taskName.Text != curGroup.Name)
            {
                curGroup.Name = taskName.Text;
                entet = true;
                modif = true;
            }
            // Flags1 is rebuilt from zero. Bit 5 is set only from exchange2007 in calendar mode 1,
            // and bit 16 is never set here, so putModifs clears it on each run.
            int opt = 0;
            int i, j;
            string s;
            bool b;
            string s1;
            // The calendar type's index becomes mode. With no selection, mode and url are left as
            // they were.
            if (calendarType.SelectedIndex != -1) //pour les calendriers
            {
                if (curGroup.mode != calendarType.SelectedIndex)
                {
                    curGroup.mode = calendarType.SelectedIndex;
                    modif = true;
                }
                if (curGroup.url != nomURLT.Text)
                {
                    curGroup.url = nomURLT.Text;
                    modif = true;
                }
                curGroup.url = nomURLT.Text;
                switch (curGroup.mode)
                {
                    case 1:
                        if (exchange2007.IsChecked == true)
                        {
                            opt = myApp.setValueFromBit(opt, 5, true);
                        }
                        break;
                    default:
                        break;
                }
            }
            if (curGroup.mailForReport != mailReportT.Text)
            {
                curGroup.mailForReport = mailReportT.Text;
                modif = true;
            }
            // A non-numeric entry falls back to 2 for daysNumber and 0 for the other two. For
            // example, "abc" becomes 2.
            i = 2;
            try
            {
                i = int.Parse(daysNumber.Text);
            }
            catch
            {
            }
            if (curGroup.nbreJours != i)
            {
                curGroup.nbreJours = i;
                modif = true;
            }
            j = 0;
            try
            {
                j = int.Parse(daysNumber1.Text);
            }
            catch
            {
            }
            if (curGroup.nbreJours1 != j)
            {
                curGroup.nbreJours1 = j;
                modif = true;
            }
            j = 0;
            try
            {
                j = int.Parse(nbreJours2.Text);
            }
            catch
            {
            }
            if (curGroup.nbreJours2 != j)
            {
                curGroup.nbreJours2 = j;
                modif = true;
            }

            // The boxes are written back with the parsed values, so invalid text is replaced by
            // the value actually stored.
            daysNumber.Text = curGroup.nbreJours.ToString();
            daysNumber1.Text = curGroup.nbreJours1.ToString();
            nbreJours2.Text = curGroup.nbreJours2.ToString();
            if (curGroup.user != nomUser.Text)
            {
                curGroup.user = nomUser.Text;
                modif = true;
            }
            // An empty password stays empty. Any other password is encrypted before being compared
            // with the stored encrypted value.
            s = Password.Password;
            if (s != "") s = myApp.Encrypt(s);
            if (curGroup.password != s)
            {
                curGroup.password = s;
                modif = true;
            }
            if (curGroup.office365TenantId != tenantID.Text)
            {
                curGroup.office365TenantId = tenantID.Text;
                modif = true;
            }
                b = false;
            if (autoriser1.IsChecked == true) b = true;
            // Checkbox-to-bit mapping. The bit numbers do not follow the control names' order:
            // autoriser4 sets bit 7, doNotUseNotification bit 6 and useImpersonation bit 8.
            opt = myApp.setValueFromBit(opt, 0, b);
            b = false;
            if (autoriser2.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 1, b);
            b = false;
            if (autoriser3.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 2, b);
            b = false;
            if (tls10.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 3, b);
            b = false;
            if (exchangeBookinPolicy.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 4, b);
            b = false;
            if (doNotUseNotification.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 6, b);
            b = false;
            if (useImpersonation.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 8, b);
            b = false;
            if (autoriser4.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 7, b);
            b = false;
            if (useWebSocket.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 9, b);
            b = false;
            if (mecanisme1.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 10, b);
            b = false;
            if (autoriser5.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 11, b);
            b = false;
            if (autoriser6.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 12, b);
            b = false;
            if (autoriser7.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 13, b);
            b = false;
            if (autoriser8.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 14, b);
            b = false;
            if (MicrosoftGraph.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 15, b);
            b = false;
            if (autoriser9.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 17, b);
            b = false;
            if (autoriser10.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 18, b);
            b = false;
            if (autoriser11.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 19, b);
            b = false;
            if (autoriser12.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 20, b);
            b = false;
            if (autoriser14.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 21, b);
            b = false;
            if (autoriser15.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 22, b);
            b = false;
            if (autoriser16.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 23, b);
            b = false;
            if (disableButton.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 24, b);
            b = false;
            if (autoriser17.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 25, b);
            b = false;
            if (autoriser18.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 26, b);
            b = false;
            if (autoriser19.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 27, b);
            b = false;
            if (autoriser20.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 28, b);
            b = false;
            if (autoriser21.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 29, b);
            b = false;
            if (autoriser22.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 30, b);
            b = false;
            if (autoriser24.IsChecked == true) b = true;
            // Bit 31 is the sign bit of the int, so a checked autoriser24 makes Flags1 negative.
            opt = myApp.setValueFromBit(opt, 31, b);
            if (autoriser18Params.Text != curGroup.halfdayParams) {
                curGroup.halfdayParams = autoriser18Params.Text;
                modif = true;
            }

            // Flags1 is compared as a whole int, so a change in any checkbox marks the group
            // modified.
            if (curGroup.Flags1 != opt)
            {
                curGroup.Flags1 = opt;
                modif = true;
            }
            // Only the low 4 bits of Flags2 are kept as the default mode. A selection replaces opt
            // outright. For example, Flags2 0x23 with no selection gives 3, and then bit 5 comes
            // from the checkbox.
            opt = curGroup.Flags2 & 0xf;
            if (bookingWebMode.SelectedIndex != -1)
            {
                opt = bookingWebMode.SelectedIndex;
            }
            b = false;
            if (doNotUsePersistentConnection.IsChecked == true) b = true;
            opt = myApp.setValueFromBit(opt, 5, b);
            if (curGroup.Flags2 != opt)
            {
                curGroup.Flags2 = opt;
                modif=true;
            }            
            // The stored id is the combo index plus 1, and 0 means none. The offset is worked out
            // again only when the id changes.
            if (timeZoneCombo.SelectedIndex != -1)
            {
                int id = timeZoneCombo.SelectedIndex + 1;
                if (id != curGroup.btimezoneId)
                {
                    curGroup.btimezoneId = id;
                    curGroup.btimezoneStd = timezoneIds[timeZoneCombo.SelectedIndex];
                    // After the first four characters are dropped, the code expects a sign, two
                    // hour digits and two minute digits. A remainder starting "-0330" gives
                    // -(3*60+30) = -210 minutes. If parsing fails, any value already parsed is
                    // kept.
                    var tz = timezones[timeZoneCombo.SelectedIndex];
                    tz = tz.Substring(4);
                    bool sign = false;
                    if (tz[0] == '-') sign = true;
                    var hour = tz.Substring(1, 2);
                    var min = tz.Substring(3, 2);
                    int hourV = 0;
                    int minV = 0;
                    try
                    {
                        hourV = int.Parse(hour);
                        minV = int.Parse(min);
                    }
                    catch { }
                    int minV1 = hourV * 60+minV;
                    if (sign) minV1 = -minV1;
                    
                    curGroup.btimezone = minV1;
                    modif = true;

                     // The IANA name comes from the Windows zone id through TimeZoneConverter.
                     curGroup.btimezoneIANA = TimeZoneConverter.TZConvert.WindowsToIana(curGroup.btimezoneStd);

                }
            }
            else
            {
                // No selection resets the zone to id 0, offset 60 minutes and "Romance Standard
                // Time". btimezoneIANA is not changed.
                if (curGroup.btimezoneId != 0)
                {
                    curGroup.btimezoneId = 0;
                    curGroup.btimezone = 60;
                    curGroup.btimezoneStd = "Romance Standard Time";
                    modif = true;
                }
            }
            // Set to 0 first so invalid text stores 0. Neither this field nor securitySID sets
            // modif on its own.
            curGroup.dureeMaxEvenement = 0;
            try
            {
                curGroup.dureeMaxEvenement = int.Parse(dureeMaxEvenement.Text);
            }
            catch
            {
            }
            curGroup.securitySID = securitySID.Text;
            s1 = curGroup.Param1;
            // faitArgument runs, and Param1 is compared with its value from before the call to
            // find a change.
            curGroup.faitArgument();
            if (s1 != curGroup.Param1)
            {
                modif = true;
            }
            // oldParam2 and oldParam6 hold the last values seen. Updating them here means each
            // change is counted once, and this is how a token cleared with Ctrl-click gets
            // flagged.
            if (oldParam2 != curGroup.Param2)
            {
                oldParam2 = curGroup.Param2;
                modif = true;
            }
            if (oldParam6 != curGroup.Param6)
            {
                oldParam6 = curGroup.Param6;
                modif = true;
            }
            // regardeModifs is asked only when no field compared above has changed.
            if (modif == false)
            {
                modif = curGroup.regardeModifs();
            }
            if (modif == true)
            {
                curGroup.modifs = true;
            }           

            // doNotUpdate1 is set true before the rebinding. Setting ItemsSource to null and back
            // makes the list read the names again.
            if (entet && update == true)
            {
                doNotUpdate1 = true;
                Liste1.ItemsSource = null;
                Liste1.ItemsSource = p.TELREVEXBookingElts;
            }

        }
        
        /// <summary>
        /// Gets an EWS token through ADAL with a fixed authority and ClientID, blocking on .Result.
        /// Errors from the caught exception types are only written to the console.
        /// </summary>
        public void autreEssai()
        {
            string authority = "https://login.windows.net/tenant.example";

            Uri redirectUri = new Uri("https://login.microsoftonline.com/common/oauth2/nativeclient");
            Uri m_ewsUrl = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult authResult = null;

            Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext authContext = new Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext(authority, false);
            string AuthErrorDetails = null;
            
            try
            {
                System.Console.WriteLine("Trying to acquire token");
                Microsoft.IdentityModel.Clients.ActiveDirectory.PlatformParameters pp = new Microsoft.IdentityModel.Clients.ActiveDirectory.PlatformParameters(Microsoft.IdentityModel.Clients.ActiveDirectory.PromptBehavior.Auto, null); 
                authResult = authContext.AcquireTokenAsync("https://outlook.office365.com/EWS/Exchange.asmx", ClientID, redirectUri,
                   
                    pp).Result;

            }
            catch (Microsoft.IdentityModel.Clients.ActiveDirectory.AdalException ex)
            {
                AuthErrorDetails = ex.Message;
                if (ex.InnerException != null)
                {
                    AuthErrorDetails += "\nInnerException : " + ex.InnerException.Message;
                }
            }
            catch (ArgumentException ex1)
            {
                AuthErrorDetails = ex1.Message;
            }

            if (!string.IsNullOrEmpty(AuthErrorDetails))
            {
                System.Console.WriteLine("Failed: {0}", AuthErrorDetails);
            }
        }
      /// <summary>
      /// Opens the Skype options for curGroup as a modal dialog owned by the main window.
      /// </summary>
      private void sboClick(object sender, RoutedEventArgs e)
        {
            if (curGroup != null)
            {
                specificOptions12V2Skype fq = new specificOptions12V2Skype(curGroup);
                fq.Owner = System.Windows.Application.Current.MainWindow;
                fq.ShowDialog();
            }
        }
        /// <summary>
        /// Resets office365Token, marks the group modified and deletes the group's token file,
        /// named by idBElt. It then deletes the temp token.txt and ignores any error from that
        /// delete.
        /// </summary>
        private void tokenClearClick(object sender, RoutedEventArgs e)
        {
            if (curGroup == null) return;
            // SignOut only shows a message, so the user sees it before the clearing happens.
            SignOut();
            curGroup.office365Token = 0;
            curGroup.modifs = true;
            myApp.deleteFileF("prive\\dotNET\\TELREVEXBooking\\token_" + curGroup.idBElt.ToString() + ".txt", 3);

            var logPath = myApp.TELREVEX.BraraLinLocalDirectory + "\\prive\\temp\\token.txt";

            try
            {
                File.Delete(logPath);
            }
            catch { }
        }
        private async void tokenViewClick(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("no more available");
            if (curGroup == null) return;
        }
        private async void tokenClick(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBox.Show("no more available");
        }


        /// <summary>
        /// Only shows the message. The async modifier awaits nothing.
        /// </summary>
        private async void SignOut()
        {
            System.Windows.MessageBox.Show("no more available");
        }

        /// <summary>
        /// Sends a GET request with a Bearer header and returns the response body whatever the
        /// status code. On an exception it returns the exception text, so callers get a string in
        /// both cases.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetHttpContentWithToken(string url, string token)
        {
            var httpClient = new System.Net.Http.HttpClient();
            System.Net.Http.HttpResponseMessage response;
            try
            {
                var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
                //Add the token in Authorization header
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                response = await httpClient.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();
                return content;
            }
            catch (Exception ex)
            {
                return ex.ToString();
            }
        }
        /// <summary>
        /// Loads the current site's stored log. A non-empty log is written as UTF-8 to a temp file
        /// and opened with openLogfile.
        /// </summary>
        private void getLogs1Click(object sender, RoutedEventArgs e)
        {
            if (curSite != null)
            {

                string filename = "prive\\dotNET\\TELREVEXBooking\\Cleode\\logs_" + curSite.id.ToString() + ".txt";
                string s = myApp.loadFile(filename, 2, false, 1);
                if (s != "")
                {
                    filename = myApp.TELREVEX.BraraLinLocalTempDirectory + "\\prive\\temp\\logBatimentBooking.txt";
                    myApp.TELREVEX.creeTousDirectory(filename);
                    // Encoding.UTF8 writes a byte-order mark at the start of the file.
                    StreamWriter sw1 = new StreamWriter(filename, false, System.Text.Encoding.UTF8);
                    sw1.Write(s);
                    sw1.Close();
                    sw1.Dispose();
                    myApp.openLogfile(filename, false);

                }
            }
        }
        private void getLogsClick(object sender, RoutedEventArgs e)
        {
            // Sends command 6 to the site's server, or to id 0 when no site is selected. An empty
            // reply skips everything below.
            string res = sendCommande((curSite != null ? curSite.domoticServerID : 0), 6, "", "", "asking logs", true);
            if (res != "")
            {
                // This assigns the window's filename field, not a local variable.
                filename = myApp.TELREVEX.BraraLinLocalTempDirectory + "\\prive\\temp\\cleodeLog.txt";
                myApp.TELREVEX.creeTousDirectory(filename);
                StreamWriter sw1 = new StreamWriter(filename, false, System.Text.Encoding.UTF8);
                sw1.Write(res);
                sw1.Close();
                sw1.Dispose();
                myApp.openLogfile(filename, false);

                System.Collections.Generic.List<string> l = new List<string>();
                string fil = myApp.TELREVEX.BraraLinDir + "/Cleode.jpg";
                l.Add(fil);
                // Downloads one image to the local directory. When the dialog reports success, the
                // image is opened with the shell's default program.
                DownloadWindow wndw = new DownloadWindow(l, myApp.TELREVEX.BraraLinLocalDirectory, null);
                wndw.Owner = System.Windows.Application.Current.MainWindow;
                wndw.ShowDialog();
                if (wndw.res == true)
                {
                    var argument = "/select, " + myApp.TELREVEX.BraraLinLocalDirectory + "\\Cleode.jpg";
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(myApp.TELREVEX.BraraLinLocalDirectory + "\\Cleode.jpg") { UseShellExecute = true });
                }
            }
        }

        /// <summary>
        /// Saves curGroup alone. The helpers run in the same order as clickOK, and putModifs comes
        /// last so modifs is set before TELREVEXBookingUpdate, whose errors only go to the debug
        /// log.
        /// </summary>
        private void saveOneConfig()
        {
            if (curGroup == null) return;
            putModifs1();
            putModifsCapteur();
            putModifsCapteurIPX();

            putModifs(false);
            
            try
            {
                myApp.TELREVEXBookingUpdate(ref curGroup, myApp.TELREVEX.selectedCompaniesLevel);
            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("!!!!!! error:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Applies the form, deletes removed groups and then writes every new or modified group.
        /// After that it updates the launcher parameters, offers a server restart and writes any
        /// pending resources. An exception stops the rest and is only logged.
        /// </summary>
        private void clickOK()
        {
            putModifs1();
            putModifsCapteur();
            putModifsCapteurIPX();

            putModifs(false);
            bool doRestart = false;
            try
            {
                if (p.deletedBookingElts.Count > 0)
                {
                    for (int i = 0; i < p.deletedBookingElts.Count; i++)
                    {
                        myApp.TELREVEXBookingDelete(p.deletedBookingElts[i]);
                        doRestart = true;
                    }
                }
                if (p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count > 0)
                {
                    for (int i = 0; i < p.TELREVEXBookingElts.Count; i++)
                    {
                        // idBElt 0 marks a group not yet stored, and it is written even when
                        // modifs is false.
                        if (p.TELREVEXBookingElts[i].idBElt == 0 || p.TELREVEXBookingElts[i].modifs)
                        {
                            TELREVEXBookingElt TBE = p.TELREVEXBookingElts[i];
                            myApp.TELREVEX.AjouteDebug("clickOK " + TBE.idBElt.ToString() + " " + TBE.Name);
                            myApp.TELREVEXBookingUpdate(ref TBE, myApp.TELREVEX.selectedCompaniesLevel);
                            // The element returned through ref is stored back into the list, so
                            // any id assigned by the update is kept.
                            p.TELREVEXBookingElts[i] = TBE;
                            doRestart = true;
                        }
                    }
                }
                if (myApp.TELREVEX.telrevex.tvto.braralinLocalDir != "") p.mediasDir = myApp.TELREVEX.telrevex.tvto.braralinLocalDir;
                else p.mediasDir = myApp.TELREVEX.BraraLinDir;
                p.mediasDirURL = myApp.TELREVEX.telrevex.tvto.bufSX[10];
                // A client that is not the server is offered the restart only when
                // quavizoScannerLauncherParamsChange returns false.
                bool b = myApp.quavizoScannerLauncherParamsChange(p, true);
                if (b == false)
                {
                    if (doRestart == true && !myApp.jeSuisLeServeur())
                    {
                        MessageBoxResult b1 = myApp.TELREVEXMessageBox("Do you want to restart TELREVEXBooking2 on server? Do not restart it too often...", myApp.TELREVEX.getMessage(17), 0);
                        if (b1 == MessageBoxResult.Yes)
                        {
                            // The restart request is the write of reloadBooking.txt with location
                            // code 3.
                            myApp.saveFile("prive\\dotNET\\TELREVEXBooking\\reloadBooking.txt", 3, "coucou", 1);
                        }
                    }
                }
                // On the server itself, any change offers the restart, whatever
                // quavizoScannerLauncherParamsChange returned.
                if (doRestart == true)
                {
                    if (myApp.jeSuisLeServeur())
                    {
                        // le serveur lui-même
                        MessageBoxResult b1 = myApp.TELREVEXMessageBox("Do you want to restart TELREVEXBooking2 on server? Do not restart it too often...", myApp.TELREVEX.getMessage(17), 0);
                        if (b1 == MessageBoxResult.Yes)
                        {
                            myApp.saveFile("prive\\dotNET\\TELREVEXBooking\\reloadBooking.txt", 3, "coucou", 1);
                        }
                    }
                }
                // Pending resources are written once, and the field is cleared so the next OK does
                // not write them again.
                if (myApp.mustSaveRessources != null)
                {
                    updateRessources(myApp.mustSaveRessources);
                    myApp.mustSaveRessources = null;
                }
            }
            catch (Exception e)
            {
                myApp.TELREVEX.AjouteDebug("!!!!!! error:" + e.Message.ToString());
            }
        }
        
        /// <summary>
        /// Appends copies of ress to rh, each tagged with the room, building and booking ids. For
        /// videos (type 1) a non-empty path gets the TELREVEXCloud:/Videos/ prefix, with
        /// backslashes turned into '/' and spaces into %20.
        /// </summary>
        public void addRessources(ref ressourceHead rh, List<ressource> ress, int idRoom, int idBat, int idBElt)
        {
            for (int i = 0; i < ress.Count; i++)
            {
                ressourceD r = ress[i].copie();
                switch (r.Type)
                {
                    case 1: // video
                        if (r.Param1 != "")
                        {
                            r.Param1 = "TELREVEXCloud:/Videos/" + r.Param1;
                            r.Param1 = r.Param1.Replace('\\', '/');
                            r.Param1 = r.Param1.Replace(" ", "%20");
                        }
                        break;
                }
                r.idRoom = idRoom;
                r.idBat = idBat;
                r.idBElt = idBElt;
                rh.ressources.Add(r);
            }
        }

        //modifie le ficheir est ressource pour r avec toutes les ressources de r et du batiment bat.
        public void updateRessource(TELREVEXBookingElt n, Batiment bat, Room r)
        {
            //charge ressource de r
            System.Collections.Generic.List<Room> lr = myApp.getRoomSQL(r.id,1); //1 signifie tous niveaux
            // The r parameter is replaced by the room reloaded from the database, and only the
            // first result is used.
            if (lr != null && lr.Count > 0)
            {
                r = lr[0];
                // A room with no resources gets no file, even when its building has resources.
                if (r.ressources != null && r.ressources.Count > 0)
                {
                    // metRT is applied to the room list before the entries are copied into rh.
                    myApp.metRT(r.ressources);
                    ressourceHead rh = new ressourceHead();
                    //enregistre d'abord lesressources de r
                    addRessources(ref rh, r.ressources, r.id, bat.id, n.idBElt);

                    //a-t-on le droit  de mettre en plus les ressources du batiment?
                    bool autoriseB = myApp.getBitFromValue(r.Flags2, 1);
                    // Building resources are added only when bit 1 of the room's Flags2 is clear.
                    // They are tagged with the room id like the room's own resources.
                    if (autoriseB == false)
                    {
                        System.Collections.Generic.List<Batiment> lb = myApp.getBatimentSQL(bat.id, 1);
                        if (lb != null && lb.Count > 0 && lb[0].ressources != null && lb[0].ressources.Count > 0)
                        {
                            myApp.metRT(lb[0].ressources);
                            //on prend les ressources du batiment
                            addRessources(ref rh, lb[0].ressources, r.id, bat.id, n.idBElt);
                        }
                    }
                    string s = rh.saveMyXMLToString();
                    // Writes one file per room id with location code 0, replacing the previous
                    // content.
                    myApp.saveFile("misc\\Ressources\\Rooms\\r_" + r.id.ToString() + ".xml", 0, s, 1);
                }
            }
        }
    }
}
