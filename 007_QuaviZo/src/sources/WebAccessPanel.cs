using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// What dorvimexWindow and redmineWindow share: a document panel with an address box over a browser, showing
    /// the web access address of the options (bufSX[10]).
    /// </summary>
    public class WebAccessPanel : DevExpress.Xpf.Docking.LayoutPanel
    {
        private TextBox address;
        private WebBrowser browser;

        protected void start(string caption, TextBox address, WebBrowser browser)
        {
            this.address = address;
            this.browser = browser;
            Caption = caption;
            update();
        }

        public void update()
        {
            App myApp = Application.Current as App;
            string url = myApp.TELREVEX.telrevex.tvto.bufSX[10];
            if (string.IsNullOrEmpty(url)) return;
            address.Text = url;
            browser.Navigate(url);
        }

        protected void addressKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return && address.Text.Trim() != "") browser.Navigate(address.Text.Trim());
        }
    }
}
