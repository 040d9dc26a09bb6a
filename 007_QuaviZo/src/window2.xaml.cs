/*
 * Window2 loads the IPTV configuration from IPTV\config.xml into the shared App when it opens and
 * keeps a copy as oldConfig. When it closes, it saves the configuration through the App.
 */
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour window2.xaml
    /// </summary>
    public partial class Window2 : System.Windows.Window
    {
        public App myApp;

        public Window2()
        {
            myApp = System.Windows.Application.Current as App;
            InitializeComponent();
        }
       private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            myApp.saveIPTVConfig(true,true,false);

        }


        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            string s;

            s = myApp.loadFile("IPTV\\config.xml", 0, true, 1);
            // An empty string from loadFile leaves the App's current config untouched.
            if (s != "")
            {
                myApp.config = myApp.config.loadFromString(s);
                // Falls back to a fresh IPTVConfig when parsing returns null, so the copy below
                // has an object to work on.
                if (myApp.config == null) myApp.config = new IPTVConfig();
            }
            // Taken after loading, so oldConfig is a snapshot of the configuration as it stood
            // when the window opened.
            myApp.oldConfig = myApp.config.copy();
        }



    }
}
