/*
 * Modal password prompt: the caller supplies a window title, a label and an initial password,
 * shows the window, then reads com and res. OK or Return copy the PasswordBox contents into res
 * and set com to 1. Escape or the close button leave com at 0 and res null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour AskOnePassword.xaml
    /// </summary>
    public partial class AskOnePassword : Window
    {
        public int com = 0;
        /// <summary>
        /// Stays null unless the prompt is confirmed, so callers can also treat null as
        /// cancellation.
        /// </summary>
        public string res = null;
        public AskOnePassword(string windowTitle, string title, string defaultText)
        {
            InitializeComponent();
            TitleBox.Text = title;
            TextBox.Password = defaultText;
            this.Title = windowTitle;
            // Focus goes to the password box so the user can type without clicking first.
            TextBox.Focus();
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape) { Close(); }
        }
        private void fermer(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void fermerOK(object sender, RoutedEventArgs e)
        {
            res = TextBox.Password;
            com = 1;
            this.Close();
        }
        private void textboxKeyDown (object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                res = TextBox.Password;
                com = 1;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }


    }
}
