using System.Windows;

namespace QuaviZo.sources
{
    /// <summary>
    /// The program's question box (AskYesNo, AskYesNo1): its message and Oui/Non, OK or Oui/Non/Annuler.
    /// </summary>
    public class YesNoWindow : Window
    {
        /// <summary>0 for Non, Escape or the title bar, 1 for Oui or OK, 2 for Annuler.</summary>
        public int com = 0;

        /// <summary>Mode 0 shows Oui/Non, 1 only OK, 2 Oui/Non/Annuler.</summary>
        protected void start(string windowTitle, double width, int mode, UIElement FermerOK1, UIElement FermerOK, UIElement Fermer, UIElement Cancel)
        {
            Width = width;
            Title = windowTitle;
            FermerOK1.Visibility = mode == 1 ? Visibility.Visible : Visibility.Collapsed;
            FermerOK.Visibility = mode == 1 ? Visibility.Collapsed : Visibility.Visible;
            Fermer.Visibility = mode == 1 ? Visibility.Collapsed : Visibility.Visible;
            Cancel.Visibility = mode == 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == System.Windows.Input.Key.Escape) Close();
        }

        protected void fermer(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void fermerOK(object sender, RoutedEventArgs e)
        {
            com = 1;
            Close();
        }

        protected void ClickCancel(object sender, RoutedEventArgs e)
        {
            com = 2;
            Close();
        }
    }
}
