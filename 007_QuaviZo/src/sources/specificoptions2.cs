/*
 * Options window that loads one flag from bufVX[11], three flags and a count from bufVX2, and a
 * text from bufSX1[27] into its controls. On OK it writes them back into the same buffers and
 * calls sauveOptions to persist them. Cancel closes without writing anything, and the stats button
 * only hands off to chercheBesatLogs.
 */
using System.Windows;
using System.Windows.Controls;
using ColorPicker;
using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour specificOptions2.xaml
    /// </summary>
    public partial class specificOptions2 : Window
    {
        public int com = 0;
        public App myApp;
       
        public specificOptions2()
        {
            myApp = Application.Current as App;

            InitializeComponent();
            this.Title = myApp.TELREVEX.getMessage(947);
            // Boxes are only ever checked here, never unchecked, so an unset flag leaves the box
            // in the state it was created with.
            bool a = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX[11], 0);
            if (a == true) option1.IsChecked = true;

            a = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 0);
            if (a == true) optionKiss.IsChecked = true;

            a = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 1);
            if (a == true) optionBesat.IsChecked = true;

            KissURL.Text = myApp.TELREVEX.telrevex.tvto.bufSX1[27];
            nbrePassageInitial.Text = myApp.TELREVEX.telrevex.tvto.bufVX2[10].ToString();

            a = myApp.getBitFromValue(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 2);
            if (a == true) optionOCD.IsChecked = true;
        }

        private void clickStats(object sender, RoutedEventArgs e)
        {
            myApp.chercheBesatLogs(0, 0, "");
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
       
        private void clickOK()
        {
            bool a = false;
            if (option1.IsChecked == true) a=true;
            myApp.TELREVEX.telrevex.tvto.bufVX[11] = myApp.setValueFromBit(myApp.TELREVEX.telrevex.tvto.bufVX[11],0,a);

            a = false;
            if (optionKiss.IsChecked == true) a=true;
            // All three flags share bufVX2[8]; each setValueFromBit call takes the value left by
            // the previous one, so the flags accumulate instead of overwriting each other.
            myApp.TELREVEX.telrevex.tvto.bufVX2[8] = myApp.setValueFromBit(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 0, a);
            a = false;
            if (optionBesat.IsChecked == true) a=true;
            myApp.TELREVEX.telrevex.tvto.bufVX2[8] = myApp.setValueFromBit(myApp.TELREVEX.telrevex.tvto.bufVX2[8],1, a);
           
            myApp.TELREVEX.telrevex.tvto.bufSX1[27] = KissURL.Text;
            // Non-numeric or out-of-range text makes Int32.Parse throw; the exception is swallowed
            // and bufVX2[10] keeps its previous value.
            try
            {
                myApp.TELREVEX.telrevex.tvto.bufVX2[10] = Int32.Parse(nbrePassageInitial.Text);
            } catch { };

            a = false;
            if (optionOCD.IsChecked == true) a = true;
            myApp.TELREVEX.telrevex.tvto.bufVX2[8] = myApp.setValueFromBit(myApp.TELREVEX.telrevex.tvto.bufVX2[8], 2, a);

            myApp.sauveOptions();
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            clickOK();

            Close();
            return;
        }
    }
}
