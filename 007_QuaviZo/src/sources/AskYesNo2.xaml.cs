/*
 * Modal confirmation box with three lines of message text and a button layout chosen by mode.
 * After it closes, the caller reads com: fermerOK sets it to 1, ClickCancel to 2, and fermer or
 * Escape leave it at 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour AskYesNo2.xaml
    /// </summary>
    public partial class AskYesNo2 : Window
    {
        public int com = 0;
        public string res = null;
        public AskYesNo2(string windowTitle, string title, string title1, string title2, double width, int mode)
        {
            this.Width = width; 
            InitializeComponent ();
            message.Text = title;
            message1.Text = title1;
            message2.Text = title2;
            this.Title = windowTitle;
            // Mode 0 shows FermerOK and Fermer; mode 1 shows only FermerOK1; mode 2 shows the mode
            // 0 pair plus Cancel. Any other value keeps the visibilities declared in XAML.
            switch (mode)
            {
                case 0: FermerOK1.Visibility = Visibility.Hidden; FermerOK.Visibility = Visibility.Visible; Fermer.Visibility = Visibility.Visible; Cancel.Visibility = Visibility.Hidden; break;
                case 1: FermerOK.Visibility = Visibility.Hidden; Fermer.Visibility = Visibility.Hidden; FermerOK1.Visibility = Visibility.Visible; Cancel.Visibility = Visibility.Hidden; break;
                case 2: FermerOK1.Visibility = Visibility.Hidden; FermerOK.Visibility = Visibility.Visible; Fermer.Visibility = Visibility.Visible; Cancel.Visibility = Visibility.Visible; break;
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape ) { Close(); }
        }
        private void fermer(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void fermerOK(object sender, RoutedEventArgs e)
        {
            com = 1;
            this.Close();
        }

        

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            // The value 2 lets callers tell Cancel apart from a plain close, which leaves com at
            // 0.
            com = 2;
            this.Close();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }
       

    }
}
