/*
 * Shows the values that myApp.extraitMatru extracts from ScheduleSettings.key, and lets the user
 * submit a new key from the everyWhere box. Submitting stores the key, builds a name from NameT
 * and an entry of TVT, and passes both to myApp.matru. It then extracts again, refreshes the boxes
 * and calls searchTVTSC(1) when the extraction succeeds. When myApp.newCloud is set, loading the
 * window runs that submission with newCloudLicence and closes the window at once.
 */
using System;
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
    /// matru1Window
    /// </summary>
    public partial class matru1Window : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {

        public App myApp;

        // true si le bouton OK a été cliqué
        public int com = 0;

        // un constructeur
        public matru1Window()
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();

            string par0=""; string par1=""; string par2=""; string par3=""; string par4="";string par5="";string par6="";
            
            // Only four of the seven extracted values are shown; a non-empty fifth reveals the
            // validity label and date, which otherwise keep their initial visibility.
            myApp.extraitMatru(ScheduleSettings.key, ref par0, ref par1, ref par2, ref par3, ref par4,ref par5,ref par6);
            NameT.Text = par0;
            Var1.Text = par1;
            Var2.Text = par2;
            Var3.Text = par3;

            if(par4!="")
            {
                validText.Visibility = Visibility.Visible;
                validDate.Visibility = Visibility.Visible;
                validDate.Text = par4;
            }
        }

        // bouton CANCEL
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // bouton EVERYWHERE
        private void clickEveryWhere(object sender, RoutedEventArgs e)
        {
            clickEveryWhere1();
        }

        private void clickEveryWhere1()
        {
            ScheduleSettings.key = everyWhere.Text;
            string u = myApp.TVT.tvt.tvto.bufSX[10];
            try
            {
                u = u.ToLower();
                u = u.Replace("http://", "");
                u = u.Replace("https://", "");
                int j = u.LastIndexOf('/');
                if (j != -1)
                {
                    u = u.Substring(0, j);
                }
                u = u.Replace('/', '_');
            }
            catch
            {

            }
            // NameT is read here, before the refresh below overwrites it. If the entry was null,
            // the catch leaves u null and s ends with just the underscore.
            string s = NameT.Text + "_" + u;
            myApp.matru(s, ScheduleSettings.key, 0);

            // recherche des paramètres avec ce nom
            string par0 = ""; string par1 = ""; string par2 = ""; string par3 = ""; string par4 = ""; string par5 = ""; string par6 = "";
            bool res = myApp.extraitMatru(ScheduleSettings.key, ref par0, ref par1, ref par2, ref par3, ref par4, ref par5, ref par6);
            
            if (res)
                myApp.searchTVTSC(1);

            NameT.Text = par0;
            Var1.Text = par1;
            Var2.Text = par2;
            Var3.Text = par3;
            // Unlike the constructor, this path also hides the validity fields when no date comes
            // back.
            if (par4 != "")
            {
                validText.Visibility = Visibility.Visible;
                validDate.Visibility = Visibility.Visible;
                validDate.Text = par4;
            } else
            {
                validText.Visibility = Visibility.Hidden;
                validDate.Visibility = Visibility.Hidden;
                validDate.Text = "";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Close runs right after the submission, so in this mode the window never waits for
            // input.
            if (myApp.newCloud)
            {
                everyWhere.Text = myApp.newCloudLicence;
                clickEveryWhere1();
                Close();
            }
        }
    }
}
