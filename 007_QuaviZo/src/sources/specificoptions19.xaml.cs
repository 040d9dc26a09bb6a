/*
 * Shows the list of media info records passed to the constructor in a grid and lets the user
 * print-preview it; OK and Cancel both just close the window, and export builds an A4 landscape
 * document from the grid view.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;

//Interactions logique pour specificOptions.xaml
namespace QuaviZo.sources
{
    public partial class specificOptions19 : Window
    {
        public App myApp;
        public int com = 0;
        List<BraraLinResponseMediasInfoEVW> l = null;

        //Constructeur
        public specificOptions19(List<BraraLinResponseMediasInfoEVW> l1)
        {
            // The title lookup on the next lines depends on this cast, so the window must run
            // under App.
            myApp = Application.Current as App;
            l = l1;
            InitializeComponent();
            this.Title = myApp.TVT.getMessage(947);
            dataGrid.ItemsSource = l;

        }


        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Empty, so OK currently ends the same way as Cancel.
        /// </summary>
        private void clickOK()
        {

        }
        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();
            Close();
        }



        private void clickExport(object sender, RoutedEventArgs e)
        {
            // Lets columns keep their own widths on the page rather than being squeezed to fit.
            view.PrintAutoWidth = false;

            DevExpress.Xpf.Printing.PrintableControlLink link = new DevExpress.Xpf.Printing.PrintableControlLink(view);
            link.Landscape = true;
            link.PaperKind = PaperKind.A4;
            link.Margins = new System.Drawing.Printing.Margins(40, 40, 40, 40);
            // False builds the pages at once rather than in the background.
            link.CreateDocument(false);
            // Without W1, the document is built but no preview appears.
            if (myApp.W1 != null) link.ShowPrintPreviewDialog(myApp.W1);
        }


    }
}
