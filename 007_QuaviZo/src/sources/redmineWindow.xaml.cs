namespace QuaviZo.sources
{
    /// <summary>
    /// The document panel of the Redmine tracker, in a browser.
    /// </summary>
    public partial class redmineWindow : WebAccessPanel
    {
        public redmineWindow()
        {
            InitializeComponent();
            start("Redmine", address, browser);
        }
    }
}
