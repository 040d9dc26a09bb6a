namespace QuaviZo.sources
{
    /// <summary>
    /// Sends a command (reset ...) to a level's player PC, through QuaviZoCommand.exe.
    /// </summary>
    public partial class sendCommandToPlayerPC : PlayerPCCommandWindow
    {
        public sendCommandToPlayerPC(string title, ScheduleLevels SL, int typeCommande)
        {
            InitializeComponent();
            infoText.Text = SL.name;
            start(title, new EcranCommandParams { typeCommande = typeCommande, nomDiffuseur = SL.name, scheduleLevel = SL.compteur.ToString() }, stateText);
        }
    }
}
