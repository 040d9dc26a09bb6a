/*
 * Runs the login window: the constructor fills the name and password from the remembered options,
 * then from an entry for the current schedule name in an XML credentials file. clickOK checks the
 * typed values against the pair in bufSX, against configureUser, or, in client-server mode,
 * against a guest profile. Every successful path sets com to 1, calls remember(true),
 * sayIAmConnected and sauvePourDorrera, then closes the window. Cancel calls remember(false),
 * which clears the remembered credentials when the remember option is on. When wallConfig.txt
 * exists, the window submits the prefilled values by itself once it is loaded.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Newtonsoft.Json;


using System.Windows;
using System.Windows.Controls; 

namespace QuaviZo.sources
{    
    public partial class EcranDatabaseAuthentification : Window
    {
        /// <summary>
        /// Application object through which options, users, messages and the session state are read
        /// and written.
        /// </summary>
        public App myApp;
        /// <summary>
        /// Stays 0 unless a login path succeeds, since each successful path sets it to 1 just
        /// before Close; after the window closes it tells whether the login went through.
        /// </summary>
        public int com = 0;
        public EcranDatabaseAuthentification()
        {
            myApp = Application.Current as App; // recuperation de la classe principale
            InitializeComponent();
            // When a schedule name is set it becomes the title, and only then can
            // chargePourDorrera fill in credentials saved under that name.
            if ( ScheduleSettings.name != "")
            {
                this.Title = ScheduleSettings.name;
            }
            else
            {
               this.Title = myApp.TVT.getMessage(62);              
            }
            // Bit value 16 of bufVX[3] is tested again in clickOK, and only in that mode does the
            // guest path exist. The guest text and profile selector are shown here, with index 0
            // selected so a plain guest is the default.
            if ((myApp.TVT.tvt.tvto.bufVX[3] & (int)16) == (int)16) // mode client server        
            {
                guestTextBox.Visibility = Visibility.Visible;
                ProfileT.Visibility = Visibility.Visible;
                ProfileT.SelectedIndex = 0;
            }
            else
            {
                guestTextBox.Visibility = Visibility.Collapsed;
                ProfileT.Visibility = Visibility.Collapsed;
            }
            // The remember checkbox is shown only when bit 0x4000000 of bufVX[3] is set;
            // remember() tests the same bit to decide whether anything is stored.
            if ((myApp.TVT.tvt.tvto.bufVX[3] & 0x4000000) == 0x4000000) // souvenir de l'identifiant
            {
            }
            else
            {
                Souvenir.Visibility = Visibility.Collapsed;
            }
            if ((myApp.TVT.tvt.tvto.bufVX[3] & 0x4000000) == 0x4000000) // souvenir de l'identifiant
            {
                // The stored password is kept encrypted and is decrypted into the box; an empty
                // stored password leaves the box empty. With a remembered user, focus goes to OK
                // instead of the name box.
                if (myApp.myTVTOptions.remembered)
                {
                    Souvenir.IsChecked = true;
                    NameTVT.Text = myApp.myTVTOptions.user;
                    if(myApp.myTVTOptions.password != "")
                    {
                        Password.Password = everyWhereDatabase.CryptorEngine.TVTDecrypt(myApp.myTVTOptions.password);
                    }
                    ButtonOK.Focus();
                }
            }
            // Runs after the remembered options, so a matching entry for the schedule name
            // overwrites the values just filled in.
            chargePourDorrera();
        }
        public void chargePourDorrera()
        {
            // The file is read only if it already exists and a schedule name is set; this window
            // never creates it, because sauvePourDorrera has the same condition.
            string st = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
            if (File.Exists(st) && ScheduleSettings.name != "")
            {
                HeadDorreraCredentials head = new HeadDorreraCredentials();
                head = head.load(st);
                // When load returns null an empty head is used, so nothing is filled in.
                if (head == null) head = new HeadDorreraCredentials();
                if(head.credentials.Count > 0)
                {
                    DorreraCredential credential;
                    for (int i = 0; i < head.credentials.Count; i++)
                    {
                        credential = head.credentials[i];
                        // The first entry whose cloud equals the schedule name wins, and the loop
                        // stops there.
                        if (credential.cloud == ScheduleSettings.name)
                        {
                            NameTVT.Text = credential.user;

                            if(credential.password != "")
                            {
                                Password.Password = everyWhereDatabase.CryptorEngine.TVTDecrypt(credential.password);
                            }
                            ButtonOK.Focus();
                            break;
                        }
                    }
                }
            }
        }
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            // Cancel passes false, so when the remember option is on, the stored user and password
            // are cleared and the config is saved.
            remember(false);
            Close();
        } 
        /// <summary>
        /// Return in the name box submits at once for the name guest, matched in any case, because
        /// the guest path needs no password; any other name moves focus to the password box.
        /// </summary>
        private void textboxKeyDown1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ( e.Key == System.Windows.Input.Key.Return)
            {
                if (String.Compare(NameTVT.Text,"guest", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    clickOK();
                }
                else
                {
                    Password.Focus();
                }
            }
        }
        private void textboxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                clickOK();
            }
        }
        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
        }
        /// <summary>
        /// When bit 0x4000000 is set, a ticked box with fl true stores the name, the encrypted
        /// password (empty stays empty) and remembered=true. A ticked box with fl false, or an
        /// unticked box, clears all three. saveConfig runs in each of these cases.
        /// </summary>
        public void remember(bool fl)
        {
            if ((myApp.TVT.tvt.tvto.bufVX[3] & 0x4000000) == 0x4000000) // souvenir de l'identifiant
            {
                if (Souvenir.IsChecked == true)
                {
                    if(fl)
                    {
                       myApp.myTVTOptions.user = NameTVT.Text;
                       if (Password.Password != "")
                       {
                           myApp.myTVTOptions.password = everyWhereDatabase.CryptorEngine.TVTEncrypt(Password.Password);
                       }
                       else
                       {
                           myApp.myTVTOptions.password = "";
                       }
                       myApp.myTVTOptions.remembered = true;
                    }
                    else
                    {
                       myApp.myTVTOptions.user = "";
                       myApp.myTVTOptions.password = "";
                       myApp.myTVTOptions.remembered = false;
                    }
                }
                else
                {
                        myApp.myTVTOptions.user = "";
                        myApp.myTVTOptions.password = "";
                        myApp.myTVTOptions.remembered = false;
                }
                myApp.saveConfig();
            }
            else
            {
                // With the option off, leftover stored values are cleared, and the config is saved
                // only when there was something to clear.
                if(myApp.myTVTOptions.user != "" || myApp.myTVTOptions.password != "")
                {
                    myApp.myTVTOptions.user = "";
                    myApp.myTVTOptions.password = "";
                    myApp.myTVTOptions.remembered = false;
                    myApp.saveConfig();
                }
            }
        }
        public void sauvePourDorrera()
        {
            string st = myApp.TVT.BraraLinLocalDirectory + "\\prive\\bonRetablissement.xml";
            if (File.Exists(st) && ScheduleSettings.name != "")
            {
                HeadDorreraCredentials head = new HeadDorreraCredentials();
                head = head.load(st);
                if (head == null) head = new HeadDorreraCredentials();
                // Stays true unless an entry for the schedule name is found. An entry with the
                // same user and the same encrypted password causes no write. A different user
                // updates the entry and rewrites the file. With no entry, a new one is appended
                // and written.
                bool added = true;
                // The typed password is encrypted once and compared with the already encrypted
                // stored value.
                string psswd = everyWhereDatabase.CryptorEngine.TVTEncrypt(Password.Password);
                if (head.credentials.Count > 0)
                {
                    DorreraCredential credential;
                    for (int i = 0; i < head.credentials.Count; i++)
                    {
                        credential = head.credentials[i];
                        if (credential.cloud == ScheduleSettings.name)
                        {
                            if (NameTVT.Text != credential.user || psswd != credential.password)
                            {
                                credential.user = NameTVT.Text;
                                credential.password = psswd;
                                head.write(st);
                            }
                            added = false;
                        }
                    }
                }
                if(added)
                {
                    DorreraCredential credential = new DorreraCredential();
                    credential.user = NameTVT.Text;
                    credential.password = psswd;
                    credential.cloud = ScheduleSettings.name;
                    head.credentials.Add(credential);
                    head.write(st);
                }
            }
        }
        private void clickOK()
        {
            string user = NameTVT.Text;
            string passwd = Password.Password;
            // Is the Ctrl or Shift modifier active
            if ((System.Windows.Input.Keyboard.Modifiers & (System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift)) != 0)
            {
                // The ribbon flag is set before the credentials are checked and is not reset if
                // the login fails.
                myApp.SEMode.SuperModeRibbon = true;
            }
            // Session state is reset before each attempt, so a failed attempt leaves no earlier
            // user or administrator right active.
            myApp.user = 0;
            myApp.userGroup = 0;
            myApp.masterAdmin = false;
            myApp.myTVTUser = null;
            int userN;            
            // With typeDB 2, the password is checked through verifieHash against bufSX[1];
            // otherwise it is compared as plain text. Empty passwords are refused up front here,
            // so this branch has no guest path.
            if (myApp.TVT.typeDB == 2)
            {
                // si le mot de passe est vide c'est inacceptable
                if (passwd == "" || passwd == null)
                {
                    myApp.TVTMessageBox(myApp.TVT.getMessage(599));
                    return;
                }
                if (String.Compare(user, myApp.TVT.tvt.tvto.bufSX[0], StringComparison.OrdinalIgnoreCase) == 0 && myApp.verifieHash(passwd, myApp.TVT.tvt.tvto.bufSX[1]))
                {
                    myApp.masterAdmin = true;
                    // Administrator login moves modeFenlezo from 2 to 0; other values stay.
                    if (myApp.modeFenlezo == 2) myApp.modeFenlezo = 0;
                    com = 1;
                    remember(true);
                    myApp.sayIAmConnected();
                    sauvePourDorrera();
                    Close();
                    return;
                }
                if (myApp.configureUser(user, passwd))
                {
                    if (myApp.myTVTUser != null)
                    {
                        // Bit 2 of the user's flag grants administrator rights, with the same
                        // modeFenlezo change as the bufSX login.
                        bool adminA = myApp.getBitFromValue(myApp.myTVTUser.flag, 2);
                        if (adminA)
                        {
                            myApp.masterAdmin = true;
                            if (myApp.modeFenlezo == 2) myApp.modeFenlezo = 0;
                        }

                    }
                    remember(true);
                    myApp.sayIAmConnected();
                    com = 1;
                    sauvePourDorrera();
                    Close();
                    return;
                }                
            }
            else
            {
                // The name in bufSX[0] is matched ignoring case, and the password must equal
                // bufSX[1] exactly.
                if (String.Compare(user, myApp.TVT.tvt.tvto.bufSX[0], StringComparison.OrdinalIgnoreCase) == 0 && passwd == myApp.TVT.tvt.tvto.bufSX[1])
                {
                    // si le mot de passe est vide c'est inacceptable
                    if (passwd == "" || passwd == null)
                    {
                        // Reached only when bufSX[1] is empty too, so an empty stored password
                        // still cannot open this login.
                        myApp.TVTMessageBox(myApp.TVT.getMessage(599));
                        return;
                    }
                    myApp.masterAdmin = true;
                    if (myApp.modeFenlezo == 2) myApp.modeFenlezo = 0;
                    com = 1;
                    remember(true);
                    myApp.sayIAmConnected();
                    sauvePourDorrera();
                    Close(); 
                    return;
                }
                if ((myApp.TVT.tvt.tvto.bufVX[3] & 16) == 16) // mode client server
                {
                    if (String.Compare(user, "guest", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Profile index 0 keeps guest, 1 picks guest1 and 2 picks guest2. The
                        // chosen name is looked up ignoring case in TVTUserL and, if found, logs
                        // in with no password check; if not found, control falls through to the
                        // password checks.
                        int gst = ProfileT.SelectedIndex;
                        if (gst == 1) user = "guest1";
                        if (gst == 2) user = "guest2";
                        for (userN = 0; userN < myApp.TVT.tvt.TVTUserL.Count; userN++)
                        {
                            if (String.Compare(user, myApp.TVT.tvt.TVTUserL[userN].Name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                myApp.myTVTUser = myApp.TVT.tvt.TVTUserL[userN];
                                myApp.configureUserFinal(userN);
                                remember(true);
                                myApp.sayIAmConnected();
                                com = 1;
                                sauvePourDorrera();
                                Close();
                                return;
                            }
                        }
                    }
                }
                // si le mot de passe est vide c'est inacceptable
                if (passwd == "" || passwd == null)
                {
                    // Unlike the typeDB 2 branch, this refusal also clears the remembered
                    // credentials through remember(false).
                    myApp.TVTMessageBox(myApp.TVT.getMessage(599));
                    remember(false);
                    return;
                }
                if (myApp.configureUser(user, passwd))
                {
                    if (myApp.myTVTUser != null)
                    {
                        bool adminA = myApp.getBitFromValue(myApp.myTVTUser.flag, 2);
                        if (adminA)
                        {
                            myApp.masterAdmin = true;
                            if (myApp.modeFenlezo == 2) myApp.modeFenlezo = 0;
                        }

                    }
                    remember(true);
                    myApp.sayIAmConnected();
                    com = 1;
                    sauvePourDorrera();
                    Close();
                    return;
                }
            }
            // Reached when no check succeeded: message 63 is shown, the password box is emptied,
            // and the name is kept for a retry.
            myApp.TVTMessageBox(myApp.TVT.getMessage(63));
            Password.Password = "";
        }

        private void NameTVT_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When this file exists the prefilled credentials are submitted on load; if they fail,
            // the usual message is shown and the window stays open.
            string st = myApp.TVT.BraraLinLocalDirectory + "\\prive\\wallConfig.txt";
            if (File.Exists(st)) // lorsque l'on travail en wall il ne faut pas montrer des infos personelles sur l'ecran, donc connexion automatique.
            {
                clickOK();
            }
        }
    }
}
