/*
 * Modal palette-slot chooser: it shows a list preselected at the caller's index and, on OK,
 * returns the selected index in res with com set to 1. The modify handler recolours one slot by
 * opening AskOneColor on the value stored in myApp's bufVX buffer at offset 12 plus the index. It
 * then writes the confirmed colour back, rebuilds the palette and saves the options. doitSauverPal
 * marks a pending save that the Escape, close and OK paths persist.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace QuaviZo.sources
{
    /// <summary>
    /// Logique d'interaction pour AskOneColor1.xaml
    /// </summary>
    public partial class AskOneColor1 : Window
    {
        public App myApp;
        public int com = 0;
        public int res = 0;
        public bool doitSauverPal = false;
        public AskOneColor1(string windowTitle, int sel)
        {
            InitializeComponent();
            myApp = System.Windows.Application.Current as App;
            this.Title = "";
            
            Liste1.SelectedIndex = sel ;
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape) { if (doitSauverPal) { myApp.sauveOptions(); }; Close(); }
        }
        private void fermer(object sender, RoutedEventArgs e)
        {
            if (doitSauverPal) { myApp.sauveOptions(); };
            this.Close();
        }
        private void modify(object sender, RoutedEventArgs e)
        {
            // No selection and index 0 are ignored, so only slots from 1 upwards can be recoloured
            // here.
            if (Liste1.SelectedIndex != -1 && Liste1.SelectedIndex != 0)
            {
                int sel = Liste1.SelectedIndex;
                // Slot sel is stored at bufVX[12 + sel] as an int and is reinterpreted as an
                // unsigned packed colour.
                uint couleur = (uint)myApp.TVT.tvt.tvto.bufVX[ 12 + sel];
                // A zero slot is shown with a fixed default colour instead.
                if (couleur == 0) couleur = 4286611584;
                // Bytes are read from high to low as A, R, G, B: 0x80FF0000 gives A=0x80, R=0xFF,
                // G=0, B=0.
                System.Windows.Media.Color theColor = System.Windows.Media.Color.FromArgb((byte)(couleur >> 24), (byte)(couleur >> 16), (byte)(couleur >> 8), (byte)(couleur));
                AskOneColor askCol = new AskOneColor("", theColor);
                askCol.Owner = System.Windows.Application.Current.MainWindow;
                askCol.ShowDialog();
                // Only a confirmed pick changes the buffer; if the picker is cancelled, the slot
                // is left as it was and this dialog stays open.
                if (askCol.com == 1)
                {
                    myApp.TVT.tvt.tvto.bufVX[ 12 + sel] = (int)myApp.convertColorToUInt32(askCol.res);
                    myApp.fabriquePaletteCouleur();
                    doitSauverPal = true;
                    res = Liste1.SelectedIndex;
                    myApp.sauveOptions();

                    com = 1;
                    this.Close();
                }
            }

        }
        private void fermerOK(object sender, RoutedEventArgs e)
        {
            if (Liste1.SelectedIndex != -1)
            {
                res = Liste1.SelectedIndex;
            }
            if (doitSauverPal) { myApp.sauveOptions(); };
            com = 1;
            this.Close();
        }
        private void textboxKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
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
