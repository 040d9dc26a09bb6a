/*
 * Edits the FTP connection settings held in an everyWhereFTPParameters value. The constructor
 * copies the server, root, user, password, passive mode, speed limit and proxy into the controls.
 * OK writes them back into evp, sets com to 1 and closes. Cancel closes without touching evp, so a
 * caller can tell the two outcomes apart because com stays 0. A separate button deletes two local
 * synchronisation directories; the constructor makes it visible only when the caller asks for it.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using QuaviZo;


namespace QuaviZo.sources
{
    /// <summary>
    /// EcranDatabasePropertiesFTP
    /// </summary>
    public partial class EcranDatabasePropertiesFTP : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public App myApp;

        // true si le bouton OK a été cliqué
        public int com = 0;

        // résultat transmis par les cases de la boite de dialogue
        public string res = null;

        // evp
        everyWhereFTPParameters evp;

        public EcranDatabasePropertiesFTP(everyWhereFTPParameters evp1,bool mustShowCleanSynchro)
        {
            myApp = System.Windows.Application.Current as App;
            evp=evp1;
            InitializeComponent();

            Title = myApp.TVT.getMessage(1520);
            // checkBox1 stays hidden but is loaded from uploadMD5, so clickOK writes the loaded
            // value back unchanged.
            checkBox1.Visibility = Visibility.Hidden;
            checkBox1.IsChecked = evp.uploadMD5;
            // on remplit les champs
            ServerName.Text = evp.ServerName;
            FTPRoot.Text = evp.FTPRoot;
            userName.Text = evp.userName;
            userPassword.Password = evp.userPassword;
            PASVMode.IsChecked = evp.PASVMode;
            speedLimit.Text = evp.speedLimit.ToString();
            ProxyName.Text = evp.proxyName;
            // Only a true mustShowCleanSynchro makes CleanSynchro visible here.
            if(mustShowCleanSynchro) CleanSynchro.Visibility = Visibility.Visible;
        }

        // bouton OK
        private void clickOK(object sender, RoutedEventArgs e)
        {
            evp.ServerName = ServerName.Text;
            evp.FTPRoot = FTPRoot.Text;
            evp.userName = userName.Text;
            evp.userPassword = userPassword.Password;

            if (PASVMode.IsChecked == true) evp.PASVMode = true; else evp.PASVMode = false;
            if (checkBox1.IsChecked == true) evp.uploadMD5 = true; else evp.uploadMD5 = false;
            // Reset first so that an empty or non-numeric speed limit, which makes int.Parse
            // throw, stores 0 rather than the old value.
            evp.speedLimit = 0;
            try {
                evp.speedLimit = int.Parse(speedLimit.Text);
            } catch {}
            evp.proxyName = ProxyName.Text;

            com = 1;
            this.Close();
        }

        // bouton CANCEL
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void CleanSynchro_Click(object sender, RoutedEventArgs e)
        {
            // Both deletions go through TVT.deleteDirectory with different second arguments, and
            // the message box is shown afterwards whatever they did.
            myApp.TVT.deleteDirectory(myApp.TVT.BraraLinLocalDirectory + "\\prive\\DistantsF\\pullMode", false);
            myApp.TVT.deleteDirectory(myApp.TVT.BraraLinDir + "\\trans", true);
            MessageBox.Show("Synchro directory cleared.");
        }
    }
}
