using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Sends a day's published schedule to a level's player PC, through QuaviZoCommand.exe.
    /// </summary>
    public partial class sendScheduleToPlayerPC : PlayerPCCommandWindow
    {
        public sendScheduleToPlayerPC(string title, DateTime day, int typeCommande, int level, ScheduleLevels SL, int player, int mode)
        {
            InitializeComponent();
            infoText.Text = SL.name + " : " + day.ToShortDateString();
            start(title, new EcranCommandParams { typeCommande = typeCommande, nomGrille = day.ToString("yyyyMMdd"), nomDiffuseur = SL.name, scheduleLevel = level.ToString(), ID = player, duration = mode }, stateText);
        }
    }
}
