/*
 * Edits one IPTV channel. onLoaded copies the channel into the form, the language buttons page
 * through the per-language parts of the title and description, and OK writes each field back to
 * the channel and resolves its XMLId. The title and description are kept as whole multi-language
 * strings in fields, while the text boxes hold only the current language's part. For that reason
 * prendLangage must store the boxes back before curLangage changes or the channel is saved.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class channelConfig : Window
    {
        public App myApp;
        public IPTVChannel myIptv;
        /// <summary>
        /// The logo file name relative to the IPTV logos folder; only the displayed image uses the
        /// full path.
        /// </summary>
        public string logo = "";
        /// <summary>
        /// A zero-based index into IPTVLangues; the argument number passed to getArgument and
        /// modifieArgument is this value plus one.
        /// </summary>
        public int curLangage = 0;
        public string description = "";
        public string title = "";

        public channelConfig(IPTVChannel iptv)
        {
            myApp = App.Current as App;
            myIptv = iptv;
            DataContext = this;
            InitializeComponent();
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            // Combo boxes
            Genre.ItemsSource = myApp.config.IPTVGenres.ToList();

            logo = myIptv.logo;
            channelName.Text = myIptv.name;
            channelNumber.Text = myIptv.number.ToString();
            // Defaults to the first genre, then selects the genre whose compteur equals the
            // channel's category. Index i works because ItemsSource is a list built from
            // IPTVGenres in the same order.
            Genre.SelectedIndex = 0;
            if (myIptv.category != 0)
            {
                if (myApp.config.IPTVGenres != null && myApp.config.IPTVGenres.Count > 0)
                {
                    for (int i = 0; i < myApp.config.IPTVGenres.Count; i++)
                    {
                        if (myApp.config.IPTVGenres[i].compteur == myIptv.category)
                        {
                            Genre.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            if (myIptv.logo != "")
            {
                string pth = myIptv.logo;
                // Modes 1 and 2 build a URL-style path: a logo "my logo.png" becomes BraraLinDir +
                // "/IPTV/logos/my%20logo.png". Other modes join the parts with backslashes.
                if (myApp.TVT.modeServer == 1 || myApp.TVT.modeServer == 2)
                {
                    pth = myApp.TVT.BraraLinDir + "/IPTV/logos/" + pth;
                    pth = pth.Replace('\\', '/');
                    pth = pth.Replace(" ", "%20");
                }
                else
                {
                    pth = myApp.TVT.BraraLinDir + @"\IPTV\logos\" + pth;
                }
                myLogo.Source = myApp.getBitmapImage(pth);
            }
            ProtectedChannel.IsChecked = myIptv.protectedChannel;
            channelURL.Text = myIptv.url;
            description = myIptv.description;
            title = myIptv.title;
            // Starts on the first language. With no languages, the navigation controls are hidden
            // and argument 1 is shown.
            curLangage = 0;
            if (myApp.config.IPTVLangues.Count > 0)
            {
                afficheLangage();
            }
            else
            {
                LangageText.Visibility = Visibility.Hidden;
                LangageFirst.Visibility = Visibility.Hidden;
                LangageMoins.Visibility = Visibility.Hidden;
                LangagePlus.Visibility = Visibility.Hidden;
                LangageFin.Visibility = Visibility.Hidden;
                CurLangage.Visibility = Visibility.Hidden;
                channelDescription.Text = myIptv.getArgument(myIptv.description, 1);
                myTitle.Text = myIptv.getArgument(myIptv.title, 1);
            }
        }

        /// <summary>
        /// Shows the position and language name; for example, curLangage 1 of three languages gives
        /// "2/3 " followed by the name. It then fills the boxes with argument nl of the stored
        /// title and description.
        /// </summary>
        public void afficheLangage()
        {

            if (myApp.config.IPTVLangues.Count > 0)
            {
                int nl = curLangage + 1;
                CurLangage.Text = nl.ToString() + "/" + myApp.config.IPTVLangues.Count.ToString() + " " + myApp.config.IPTVLangues[curLangage].name;
                channelDescription.Text = myIptv.getArgument(description, nl);
                myTitle.Text = myIptv.getArgument(title, nl);
            }
        }

        /// <summary>
        /// Writes the boxes back into the stored description and title at argument nl. It uses 1
        /// when no languages exist, which matches the argument onLoaded displayed.
        /// </summary>
        public void prendLangage()
        {
            int nl = 1;

            if (myApp.config.IPTVLangues.Count > 0)
            {
                nl = curLangage + 1;
            }

            string str = channelDescription.Text;
            if (str.Contains(';')) // il ne faut PAS de ';' car cela fait un séparateur dans la string complete
            {
                str = str.Replace(';', '.');
            }
            description = myIptv.modifieArgument(description, 10, nl, str);

            str = myTitle.Text;
            if (str.Contains(';')) // il ne faut PAS de ';' car cela fait un séparateur dans la string complete
            {
                str = str.Replace(';', '.');
            }
            title = myIptv.modifieArgument(title, 10, nl, str);
        }

        private void onClosed(object sender, EventArgs e)
        {

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Loads XMLTVChannels if they are not loaded yet, before the XMLId lookup at the end.
            if (myApp.config.XMLTVChannels == null)
            {
                myApp.config.XMLTVChannels = myApp.loadXMLTVChannels();
            }

            string str;
            str = channelName.Text;
            // An empty name box leaves the channel's name unchanged.
            if (str != "")
            {
                myIptv.Name = str;
            }
            try
            {
                // Text that does not parse as an int is ignored, and the old number is kept.
                myIptv.Number = int.Parse(channelNumber.Text);
            }
            catch
            { }
            myIptv.Logo = logo;
            try
            {
                // No selection, or an index beyond the genre list, gives category 0; otherwise the
                // chosen genre's compteur is used.
                if (Genre.SelectedIndex == -1) myIptv.Category = 0;
                else
                {
                    if (myApp.config.IPTVGenres != null && Genre.SelectedIndex < myApp.config.IPTVGenres.Count)
                    {
                        myIptv.Category = myApp.config.IPTVGenres[Genre.SelectedIndex].compteur;
                    }
                    else
                    {
                        myIptv.Category = 0;
                    }
                }
            }
            catch
            { }

            if (ProtectedChannel.IsChecked == true)
            {
                myIptv.ProtectedChannel = true;
            }
            else
            {
                myIptv.ProtectedChannel = false;
            }
            myIptv.Url = channelURL.Text;

            // Must run before Description and Title are copied, so that edits in the boxes for the
            // current language are included.
            prendLangage();
            myIptv.Description = description;
            myIptv.Title = title;

            // cherche le XMLId correspondant au nom du channel !!!! important, sinon le programme ne fonctionne plus bien
            myIptv.XMLId = myApp.config.getXMLId(myIptv.name);
            // An empty XMLId only shows a message; the window still closes and the other changes
            // stay applied.
            if (myIptv.XMLId == "")
            {
                MessageBox.Show(myApp.TVT.getMessage(1566));
            }

            Close();
        }

        private void Genre_Click(object sender, RoutedEventArgs e)
        {
            genreConfig win = new genreConfig();
            win.Owner = App.Current.MainWindow;
            win.ShowDialog();
        }

        private void Langage_Click(object sender, RoutedEventArgs e)
        {
            langageConfig win = new langageConfig();
            win.Owner = App.Current.MainWindow;
            win.ShowDialog();
        }

        private void ImageEdit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A null result leaves logo and the image unchanged. Otherwise the bare name is stored
            // in logo, and only the displayed path is expanded, in the same way as in onLoaded.
            string s = myApp.choixFichierSurServeur(@"iptv\logos", 0, myApp.TVT.getMessage(1564), ".xml", myApp.TVT.getMessage(133), false);

            if (s != null)
            {
                logo = s;
                if (myApp.TVT.modeServer == 1 || myApp.TVT.modeServer == 2)
                {
                    s = myApp.TVT.BraraLinDir + "/IPTV/logos/" + s;
                    s = s.Replace('\\', '/');
                    s = s.Replace(" ", "%20");
                }
                else
                {
                    s = myApp.TVT.BraraLinDir + @"\IPTV\logos\" + s;
                }
                myLogo.Source = myApp.getBitmapImage(s);
            }

        }

        private void LangageFirst_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation button saves the current language with prendLangage before moving,
            // and does nothing when already at its limit; LangageFin saves and moves without
            // checking.
            if (curLangage != 0)
            {
                prendLangage();
                curLangage = 0;
                afficheLangage();
            }
        }

        private void LangageMoins_Click(object sender, RoutedEventArgs e)
        {
            if (curLangage > 0)
            {
                prendLangage();
                curLangage--;
                afficheLangage();
            }
        }

        private void LangagePlus_Click(object sender, RoutedEventArgs e)
        {
            if (curLangage < (myApp.config.IPTVLangues.Count - 1))
            {
                prendLangage();
                curLangage++;
                afficheLangage();
            }
        }

        private void LangageFin_Click(object sender, RoutedEventArgs e)
        {
            prendLangage();
            curLangage = myApp.config.IPTVLangues.Count - 1;
            afficheLangage();
        }

        private void choisirNomChannel_Click(object sender, RoutedEventArgs e)
        {
            ChannelNameChooser win = new ChannelNameChooser();
            win.Owner = App.Current.MainWindow;
            win.ShowDialog();
            // An empty result leaves the name box unchanged.
            if (win.com != "")
            {
                channelName.Text = win.com;
            }
        }
    }
}
