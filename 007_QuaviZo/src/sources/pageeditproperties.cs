/*
 * Dialog that shows three flags of a template as check boxes and writes them back on confirmation:
 * myLoaded copies bits 8 and 16 of var1 and bit 1 of var4 into cycleMode, pasteMode and
 * showMediaName, and fermer copies them back, sets com to 1 and closes. Cancelling closes with com
 * still 0, so the caller can tell a confirmed edit from an abandoned one.
 */
using System.Windows;
using System.Windows.Controls;


namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour PageEditProperties.xaml
    /// </summary>
    public partial class PageEditProperties : Window
    {
        public App myApp;
        public int com = 0;
        public TELREVEXTemplateDef myTemplate;

        public PageEditProperties(TELREVEXTemplateDef smyTemplate)
        {
            myApp = Application.Current as App;
            myTemplate = smyTemplate;
            InitializeComponent();
            this.Title = myApp.TELREVEX.getMessage(1100);
            com = 0;
        }

        private void fermer(object sender, RoutedEventArgs e)
        {
            // cycle 
            if (cycleMode.IsChecked == true)
            {
                // A bit is added only when absent and subtracted only when present, so the other
                // bits of var1 stay untouched; e.g. var1 = 24 with cycleMode unchecked becomes 24
                // - 8 = 16, keeping the paste flag.
                if ((myTemplate.var1 & 8) != 8) myTemplate.var1 += 8;
            }
            else
            {
                if ((myTemplate.var1 & 8) == 8) myTemplate.var1 -= 8;
            }
            //nom des médias 
            if (showMediaName.IsChecked == true)
            {
                if ((myTemplate.var4 & 1) != 1) myTemplate.var4 += 1;
            }
            else
            {
                if ((myTemplate.var4 & 1) == 1) myTemplate.var4 -= 1;
            }
            // mode collage
            if (pasteMode.IsChecked == true)
            {
                if ((myTemplate.var1 & 16) != 16) myTemplate.var1 += 16;
            }
            else
            {
                if ((myTemplate.var1 & 16) == 16) myTemplate.var1 -= 16;
            }

            com = 1;
            Close();
        }

        private void myLoaded(object sender, RoutedEventArgs e)
        {

            if ((myTemplate.var1 & 8) == 8) cycleMode.IsChecked = true;
            else cycleMode.IsChecked = false;

            if ((myTemplate.var4 & 1) == 1) showMediaName.IsChecked = true;
            else showMediaName.IsChecked = false;

            if ((myTemplate.var1 & 16) == 16) pasteMode.IsChecked = true;
            else pasteMode.IsChecked = false;

        }
        private void mycancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
