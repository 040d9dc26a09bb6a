namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the web access (DorvoMex) site, in a browser.
    /// </summary>
    public partial class dorvimexWindow : WebAccessPanel
    {
        public dorvimexWindow()
        {
            InitializeComponent();
            start("Web access", address, browser);
        }
    }
}
