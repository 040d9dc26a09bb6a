using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The program's question box (App.TVTMessageBox): a message and Oui/Non, OK or Oui/Non/Annuler.
    /// </summary>
    public partial class AskYesNo1 : Window
    {
        /// <summary>0 for Non, Escape or the title bar, 1 for Oui or OK, 2 for Annuler.</summary>
        public int com = 0;

        public AskYesNo1(string windowTitle, string title, string title1, double width, int mode)
        {
            InitializeComponent();
            Width = width;
            Title = windowTitle;
            message.Text = title;
            message1.Text = title1;
            // Mode 0 shows Oui/Non, 1 only OK, 2 Oui/Non/Annuler.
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

        private void fermer(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void fermerOK(object sender, RoutedEventArgs e)
        {
            com = 1;
            Close();
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            com = 2;
            Close();
        }
    }
}
