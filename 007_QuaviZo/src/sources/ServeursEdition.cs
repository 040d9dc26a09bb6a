/*
 * Edits one SLicense. The constructor shows its company, two keys, problem number and URL, and OK
 * copies the boxes back into sl, sets com to 1 and closes. Cancel closes with com still 0 and sl
 * unchanged.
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
    /// ServeursEdition
    /// </summary>
    public partial class ServeursEdition : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        public App myApp;

        // true si le bouton OK a été cliqué
        public int com = 0;

        public string company = null;
        public string password = null;

        /// <summary>
        /// Kept from the constructor so that clickOK writes into the same value it displayed.
        /// </summary>
        public SLicense sl;

        public ServeursEdition(SLicense _sl)
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();

            sl = _sl;
            Company.Text = sl.Company;
            key1.Text = sl.key1;
            key2.Text = sl.key2;
            Problem.Text = sl.Problem.ToString();
            URL.Text = sl.URL;
        }

        // bouton OK
        private void clickOK(object sender, RoutedEventArgs e)
        {
            sl.Company = Company.Text;
            sl.key1 = key1.Text;
            sl.key2 = key2.Text;
            // Reset before parsing so that empty or non-numeric text stores 0 instead of keeping
            // the old number.
            sl.Problem = 0;
            try {
                sl.Problem = int.Parse(Problem.Text);
            } catch {}
            sl.URL= URL.Text;
            
            com = 1;
            this.Close();
        }
 
        // bouton CANCEL
        private void clickCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
