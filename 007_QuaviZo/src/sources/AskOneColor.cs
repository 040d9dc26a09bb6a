/*
 * Modal colour picker: the caller passes a starting colour, shows the window with ShowDialog, then
 * reads com and res. Only OK or Return copy the editor's colour into res and set com to 1; Escape
 * or the close button leave com at 0.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour AskOneColor.xaml
    /// </summary>
    public partial class AskOneColor : Window
    {
        /// <summary>
        /// Result flag checked by the caller after ShowDialog returns: 1 means a colour was
        /// confirmed, 0 means res was never assigned.
        /// </summary>
        public int com = 0;
        public System.Windows.Media.Color res;
        public AskOneColor(string windowTitle,System.Windows. Media.Color color)
        {
            
            InitializeComponent();

            this.Title = "";
            colorEdit1.Color = color;
       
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
            res = colorEdit1.Color;

            com = 1;
            this.Close();
        }
        private void textboxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                res = colorEdit1.Color;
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
