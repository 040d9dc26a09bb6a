/*
 * Edits the remote-maintenance settings kept in myApp.myTVTOptions and manages the server
 * certificate stored as certifEveryWhere.cer in directoryQuaviZo. The constructor copies the
 * options into the controls, decrypting stored secrets with myApp.decryptString. clickOK encrypts
 * them again, writes every field back and calls saveConfig, while Cancel closes without saving.
 * Server parameters can be exported as a zip holding the certificate and a serialized
 * DorvoMexServiceConfig, or imported from such a zip, which fills the server fields and replaces
 * the certificate file. infoCertif refreshes the certificate text whenever that file may have
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Security.Cryptography.X509Certificates;
using System.IO;

using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;


namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour EcranOptionsEveryWhere.xaml
    /// </summary>
    public partial class EcranOptionsEveryWhere : Window
    {
        public int com = 0;

        public string res = null;

        public App myApp;

        public EcranOptionsEveryWhere()
        {
            myApp = Application.Current as App;
            InitializeComponent();
            this.Title = myApp.TVT.getMessage(15);            

            // The position in this list is the value stored in EVWMaintenanceType, so reordering
            // or inserting entries changes the meaning of saved settings.
            List<string> l = new List<string>();
            l.Add("VNC"); // index 0
            l.Add("TeamViewer"); // index 1
            l.Add("Chrome Remote Desktop"); // index 2
            l.Add("ChunkVNC"); // index 3
            l.Add("RDP"); // index 4

            typeCat.ItemsSource = l;


            serverURL.Text = myApp.myTVTOptions.EVWserverURL;
            serverPassword.Password =myApp.decryptString(myApp.myTVTOptions.EVWserverPassword);
            serverCompany.Text = myApp.decryptString(myApp.myTVTOptions.EVWserverCompany);
            if (myApp.myTVTOptions.EVWautoConnect == 1)
            {
                AutoConnect.IsChecked = true;
            }

            // Any EVWType other than 1 selects the local option.
            if (myApp.myTVTOptions.EVWType == 1)
            {
                radioLAN.IsChecked = true;
            }
            else
            {
                radioLocal.IsChecked = true;
            }

            if (myApp.myTVTOptions.EVWDoubleClick == true)
            {
                doubleClick.IsChecked = true;
            }

            if (myApp.myTVTOptions.startEVW == true)
            {
                StartEveryWhereManager.IsChecked = true;
            }

            if (myApp.myTVTOptions.startEVW1 == true)
            {
                StartEveryWhereManager1.IsChecked = true;
            }

            if (myApp.myTVTOptions.startEVW2 == true)
            {
                StartEveryWhereManager2.IsChecked = true;
            }


            typeCat.SelectedIndex = myApp.myTVTOptions.EVWMaintenanceType;


            VNCDir.Text = myApp.myTVTOptions.EVWVNCDir;
            // An empty stored directory is replaced by a default before it is shown; the default
            // goes into the options object itself, not only into the text box.
            if (myApp.myTVTOptions.EVWTeamViewerDir == "") myApp.myTVTOptions.EVWTeamViewerDir = "C:\\Program Files (x86)\\TeamViewer";
            TeamViewerDir.Text = myApp.myTVTOptions.EVWTeamViewerDir;
            // Passwords and the company name are stored encrypted. They are decrypted only for
            // display here and encrypted again in clickOK.
            VNCPassword.Password = myApp.decryptString(myApp.myTVTOptions.EVWVNCPassword);
            VNCPort.Text = myApp.myTVTOptions.EVWVNCPort;
            TeamViewerPassword.Password = myApp.decryptString(myApp.myTVTOptions.EVWTeamViewerPassword);
            chromeDir.Text = myApp.myTVTOptions.EVWChromeDir;
            chunkVNCT.Text = myApp.myTVTOptions.EVWChunkVNCDir;
            ChunkPassword.Password = myApp.decryptString(myApp.myTVTOptions.EVWChunkPassword);
            chunkVNCT1.Text = myApp.myTVTOptions.EVWChunkNumber;
            RDPWidth.Text = myApp.myTVTOptions.RDPWidth.ToString();
            RDPHeight.Text = myApp.myTVTOptions.RDPHeight.ToString();

            infoCertif();
       }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so each check box is compared with true, and an
            // indeterminate state counts as unchecked.
            if (AutoConnect.IsChecked == true) myApp.myTVTOptions.EVWautoConnect = 1;
            else myApp.myTVTOptions.EVWautoConnect = 0;

            if (radioLAN.IsChecked == true)
            {
                myApp.myTVTOptions.EVWType = 1;
            }
            else
            {
                myApp.myTVTOptions.EVWType = 0;
            }

            if (doubleClick.IsChecked == true)
            {
                myApp.myTVTOptions.EVWDoubleClick = true;
            }
            else myApp.myTVTOptions.EVWDoubleClick = false;

            if (StartEveryWhereManager.IsChecked == true)
            {
                myApp.myTVTOptions.startEVW = true;
            }
            else myApp.myTVTOptions.startEVW = false;

            if (StartEveryWhereManager1.IsChecked == true)
            {
                myApp.myTVTOptions.startEVW1 = true;
            }
            else myApp.myTVTOptions.startEVW1 = false;

            if (StartEveryWhereManager2.IsChecked == true)
            {
                myApp.myTVTOptions.startEVW2 = true;
            }
            else myApp.myTVTOptions.startEVW2 = false;


            // Text fields are trimmed before saving, while passwords are kept exactly as typed.
            myApp.myTVTOptions.EVWserverURL = serverURL.Text.Trim();
            myApp.myTVTOptions.EVWserverPassword = myApp.encryptString(serverPassword.Password);
            myApp.myTVTOptions.EVWserverCompany = myApp.encryptString(serverCompany.Text.Trim());

            myApp.myTVTOptions.EVWMaintenanceType = typeCat.SelectedIndex;
            
            myApp.myTVTOptions.EVWVNCDir = VNCDir.Text.Trim();
            myApp.myTVTOptions.EVWTeamViewerDir = TeamViewerDir.Text.Trim();
            myApp.myTVTOptions.EVWVNCPassword =  myApp.encryptString(VNCPassword.Password);
            myApp.myTVTOptions.EVWVNCPort = VNCPort.Text.Trim();
            myApp.myTVTOptions.EVWTeamViewerPassword =  myApp.encryptString(TeamViewerPassword.Password);
            myApp.myTVTOptions.EVWChromeDir = chromeDir.Text.Trim();
            myApp.myTVTOptions.EVWChunkVNCDir = chunkVNCT.Text.Trim();
            myApp.myTVTOptions.EVWChunkPassword =  myApp.encryptString(ChunkPassword.Password);
            myApp.myTVTOptions.EVWChunkNumber = chunkVNCT1.Text.Trim();

            // Resetting to 0 first means any text that int.Parse rejects saves 0. For example,
            // "1280" saves 1280, while "", "abc" or "12.5" save 0.
            myApp.myTVTOptions.RDPWidth = 0;
            try
            {
                myApp.myTVTOptions.RDPWidth = int.Parse(RDPWidth.Text);
            }
            catch
            {

            }

            myApp.myTVTOptions.RDPHeight = 0;
            try
            {
                myApp.myTVTOptions.RDPHeight = int.Parse(RDPHeight.Text);
            }
            catch
            {

            }

            // Persists everything set above; the window then closes, so OK never leaves it open.
            myApp.saveConfig();
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void clickChoisirCertificate(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = myApp.TVT.getMessage(20);
            dlg.DefaultExt = ".cer"; 
            dlg.Filter = myApp.TVT.getMessage(21);

            // ShowDialog returns false or null when the dialog is cancelled, and nothing changes
            // in that case.
            Nullable<bool> result = dlg.ShowDialog();


            if (result == true)
            {              
                string fileName = myApp.directoryQuaviZo + "\\certifEveryWhere.cer";

                try
                {
                    // The chosen file is parsed only to reject an unreadable certificate before it
                    // replaces the stored one. On failure the exception message is shown and the
                    // stored file is kept.
                    X509Certificate.CreateFromCertFile(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }

                // Overwrites any previous certificate under the fixed name that infoCertif and
                // serverSaveParam_Click look for.
                System.IO.File.Copy(dlg.FileName, fileName, true);

                infoCertif();
            }
        }



        /// <summary>
        /// Shows either the certificate's expiry date and issuer, or a no-certificate text, and
        /// switches the button caption between messages 28 and 29 to match. A missing file and an
        /// unreadable file are shown the same way.
        /// </summary>
        private void infoCertif()
        {
            string fileName = myApp.directoryQuaviZo + "\\certifEveryWhere.cer";

            if (myApp.TVT.isFileExist(fileName))
            {
                // CreateFromCertFile throws on an unreadable file rather than returning null; that
                // case is shown like a missing certificate.
                X509Certificate cert = null;
                try
                {
                    cert = X509Certificate.CreateFromCertFile(fileName);
                }
                catch (Exception)
                {
                    cert = null;
                }
                if (cert != null)
                {
                    serverCertificate.Text = myApp.TVT.getMessage(25) + "\n" +  myApp.TVT.getMessage(24) + cert.GetExpirationDateString() + "\n" + myApp.TVT.getMessage(27) + cert.Issuer;
                    choisirCertificate.Content = myApp.TVT.getMessage(28);
                }
                else
                {
                    serverCertificate.Text = myApp.TVT.getMessage(26);
                    choisirCertificate.Content = myApp.TVT.getMessage(29); 
                }
            }
            else
            {
                serverCertificate.Text = myApp.TVT.getMessage(26);
                choisirCertificate.Content = myApp.TVT.getMessage(29); 
            }
        }




        /// <summary>
        /// Zips only the files directly inside sPath, without subdirectories. Each file is stored
        /// under its bare name with its last-write time, after being read whole into memory.
        /// </summary>
        public void CompressZipDir(string zipName, string sPath)
        {
            ZipOutputStream ZipStream = new ZipOutputStream(File.Create(zipName));

            foreach (string s in Directory.GetFiles(sPath))
            {
                FileInfo fi = new FileInfo(s);
                ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fi.Name);

                FileStream fs = File.OpenRead(s);
                byte[] buffer = new byte[Convert.ToInt32(fs.Length)];
                fs.Read(buffer, 0, (int)fs.Length);
                entry.DateTime = fi.LastWriteTime;
                entry.Size = fs.Length;
                fs.Close();
                ZipStream.PutNextEntry(entry);
                ZipStream.Write(buffer, 0, buffer.Length);

            }
            ZipStream.Finish();
            ZipStream.Close();
        }

        /// <summary>
        /// Builds the export archive with the folder layout the import expects: the certificate
        /// under braralin\misc\certif.cer and the config under braralin\prive\ with its own name.
        /// </summary>
        public void CompressZipFile(string zipName, string fName, string fName1)
        {
            // The certificate entry is skipped when that file is missing, but the config file is
            // required. Any failure is only logged through AjouteDebug, so the caller gets no
            // error.
            try
            {
                ZipOutputStream ZipStream = new ZipOutputStream(File.Create(zipName));

                if (myApp.TVT.isFileExist(fName))
                {
                    FileInfo fi = new FileInfo(fName);
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry("braralin\\misc\\certif.cer");

                    FileStream fs = File.OpenRead(fName);
                    byte[] buffer = new byte[Convert.ToInt32(fs.Length)];
                    fs.Read(buffer, 0, (int)fs.Length);
                    entry.DateTime = fi.LastWriteTime;
                    // The size is set from the stream length before PutNextEntry so that the entry
                    // header carries it.
                    entry.Size = fs.Length;
                    fs.Close();
                    ZipStream.PutNextEntry(entry);
                    ZipStream.Write(buffer, 0, buffer.Length);
                }

                FileInfo fi1 = new FileInfo(fName1);
                ICSharpCode.SharpZipLib.Zip.ZipEntry entry1 = new ICSharpCode.SharpZipLib.Zip.ZipEntry("braralin\\prive\\" + fi1.Name);

                FileStream fs1 = File.OpenRead(fName1);
                byte[] buffer1 = new byte[Convert.ToInt32(fs1.Length)];
                fs1.Read(buffer1, 0, (int)fs1.Length);
                entry1.DateTime = fi1.LastWriteTime;
                entry1.Size = fs1.Length;
                fs1.Close();
                ZipStream.PutNextEntry(entry1);
                ZipStream.Write(buffer1, 0, buffer1.Length);

                ZipStream.Finish();
                ZipStream.Close();
            }
             catch ( Exception ex)
            {
                myApp.TVT.AjouteDebug("ERROR in compressZipFile" + ex.Message.ToString());
            }

        }

        /// <summary>
        /// Unpacks a zip made by CompressZipFile into the temp folder under BraraLinLocalDirectory.
        /// It fills the server URL, company and password boxes from the config inside, and copies
        /// the packed certificate over certifEveryWhere.cer. The boxes are saved only when OK is
        /// pressed.
        /// </summary>
        private void serverLoadParam_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Choose a EveryWhere Server parameters config file";
            dlg.DefaultExt = ".zip";
            dlg.InitialDirectory = myApp.TVT.BraraLinLocalDirectory;
            dlg.Filter = "Parameters Config file (.zip)|*.zip";

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                string fileName = dlg.FileName;
                try
                {
                    string targetDir = myApp.TVT.BraraLinLocalDirectory + "\\temp";
                    // CreateDirectory also succeeds when the folder already exists.
                    DirectoryInfo di = System.IO.Directory.CreateDirectory(targetDir);

                    ICSharpCode.SharpZipLib.Zip.FastZip fz = new ICSharpCode.SharpZipLib.Zip.FastZip();
                    // An empty file filter extracts every entry, recreating the braralin\prive and
                    // braralin\misc folders under targetDir.
                    fz.ExtractZip(fileName, targetDir, "");


                    // Fixed path inside the archive, matching the braralin\prive\ entry written by
                    // CompressZipFile.
                    string configFile = targetDir + "\\braralin\\prive\\configWebService.xml";
                    StreamReader s = new StreamReader(configFile);
                    string xmlString = s.ReadToEnd();
                    s.Close();
                    s.Dispose();

                    // When the xsi namespace declaration is absent, the bare <WEBSERVICECONFIG>
                    // start tag is replaced with an XML declaration and a root tag carrying the
                    // xsi and xsd namespaces. A root tag that already has attributes is not
                    // matched and stays unchanged.
                    int pos = xmlString.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
                    if ( pos == -1)
                    {
                        xmlString = xmlString.Replace("<WEBSERVICECONFIG>", "<?xml version=\"1.0\" encoding=\"utf-8\"?><WEBSERVICECONFIG xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                    }

                    DorvoMexServiceConfig s1 = new DorvoMexServiceConfig();
                    s1 = (DorvoMexServiceConfig)myApp.TVT.DeserializeObjectString(xmlString, s1);

                    serverCompany.Text = s1.company;
                    serverPassword.Password = s1.serverPassword;
                    serverURL.Text = s1.serverURL;

                    // The certificate is copied only when the stored path starts with
                    // c:\braralin\misc, where IndexOf returns 0 ignoring case. Any other path
                    // leaves the current certificate in place.
                    pos = s1.serverCertificate.IndexOf("c:\\braralin\\misc", StringComparison.OrdinalIgnoreCase);
                    if (pos == 0)
                    {
                        // 16 is the length of "c:\braralin\misc\" including the trailing backslash,
                        // so "c:\braralin\misc\certif.cer" yields "certif.cer".
                        xmlString = s1.serverCertificate.Substring(16);

                        string fileName1 = targetDir + "\\braralin\\misc\\" + xmlString;

                        string fileName2 = myApp.directoryQuaviZo + "\\certifEveryWhere.cer";

                        File.Copy(fileName1, fileName2, true);

                        infoCertif();

                    }

                }
                catch (Exception ex)
                {
                    // Any failure, such as a missing config entry or a damaged archive, is
                    // reported here. Fields already filled before the failure keep their new
                    // values.
                    MessageBox.Show("error in extracting .zip file: " + ex.Message.ToString());
                }

            }

        }

        /// <summary>
        /// Requires an existing certificate file. It then writes the current server fields into
        /// configWebService.xml under BraraLinLocalDirectory and zips that file with the
        /// certificate into the chosen file.
        /// </summary>
        private void serverSaveParam_Click(object sender, RoutedEventArgs e)
        {
            string fileName = myApp.directoryQuaviZo + "\\certifEveryWhere.cer"; 

            if (myApp.TVT.isFileExist(fileName) == false)
            {
                MessageBox.Show("A valid certificate could not be found. Please choose one, then save parameters.");
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();            
            dlg.InitialDirectory = myApp.TVT.BraraLinDir;
            dlg.FileName = "configEWS.zip"; 
            dlg.DefaultExt = ".zip"; 
            dlg.Filter = "Parameters Config file (.zip)|*.zip"; 
            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {                
                string fileName1 = myApp.TVT.BraraLinLocalDirectory + "\\configWebService.xml";

                DorvoMexServiceConfig cws = new DorvoMexServiceConfig();
                cws.company = serverCompany.Text;
                // The import assigns this value straight to the password box, so it is written
                // here as typed rather than through encryptString.
                cws.serverPassword = serverPassword.Password;
                cws.serverURL = serverURL.Text;
                // This fixed path matches the prefix that serverLoadParam_Click checks and the
                // braralin\misc\certif.cer entry that CompressZipFile writes, so an exported zip
                // can be imported again.
                cws.serverCertificate = "c:\\braralin\\misc\\certif.cer";
                cws.delay = 30;

                // The XML is first written into the local tools directory and then zipped under
                // braralin\prive\.
                myApp.TVT.SerializeObject(cws, fileName1);

                CompressZipFile(dlg.FileName, fileName, fileName1);
            }
        }

        /// <summary>
        /// A null result from choisirDirectory leaves the VNC folder box with its current text.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string result = myApp.choisirDirectory(myApp.TVT.getMessage(1270), "");

            if (result != null)
            {
                VNCDir.Text = result;
            }
        }

        /// <summary>
        /// Same pattern as above, filling the remote-support tool's folder box.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            string result = myApp.choisirDirectory(myApp.TVT.getMessage(1270), "");
            if (result != null)
            {
                TeamViewerDir.Text = result;
            }
        }

        /// <summary>
        /// Same pattern, filling the remote-desktop folder box with its own prompt message.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string result = myApp.choisirDirectory(myApp.TVT.getMessage(1339), "");
            if (result != null)
            {
                chromeDir.Text = result;
            }
        }

        /// <summary>
        /// Same pattern, filling the ChunkVNC folder box; the password and number fields beside it
        /// are set only through typing.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string result = myApp.choisirDirectory(myApp.TVT.getMessage(1481), "");

            if (result != null)
            {
                chunkVNCT.Text = result;
            }
        }
    }
}
