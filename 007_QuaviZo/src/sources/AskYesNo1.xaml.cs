namespace QuaviZo.sources
{
    /// <summary>
    /// The program's question box (App.TVTMessageBox): a message and Oui/Non, OK or Oui/Non/Annuler.
    /// </summary>
    public partial class AskYesNo1 : YesNoWindow
    {
        public AskYesNo1(string windowTitle, string title, string title1, double width, int mode)
        {
            InitializeComponent();
            message.Text = title;
            message1.Text = title1;
            start(windowTitle, width, mode, FermerOK1, FermerOK, Fermer, Cancel);
        }
    }
}
