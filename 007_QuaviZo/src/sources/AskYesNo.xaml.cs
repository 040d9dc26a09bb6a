namespace QuaviZo.sources
{
    /// <summary>
    /// The program's question box (App.TVTMessageBox): a message and Oui/Non, OK or Oui/Non/Annuler.
    /// </summary>
    public partial class AskYesNo : YesNoWindow
    {
        public AskYesNo(string windowTitle, string title, double width, int mode)
        {
            InitializeComponent();
            message.Text = title;
            start(windowTitle, width, mode, FermerOK1, FermerOK, Fermer, Cancel);
        }
    }
}
