using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// Sends a day's published schedule to a level's player PC, through QuaviZoCommand.exe.
    /// </summary>
    public partial class sendScheduleToPlayerPC : Window
    {
        private readonly EcranCommandParams p;

        public sendScheduleToPlayerPC(string title, DateTime day, int typeCommande, int level, ScheduleLevels SL, int player, int mode)
        {
            InitializeComponent();
            Title = title;
            infoText.Text = SL.name + " : " + day.ToShortDateString();
            p = new EcranCommandParams { typeCommande = typeCommande, nomGrille = day.ToString("yyyyMMdd"), nomDiffuseur = SL.name, scheduleLevel = level.ToString(), ID = player, duration = mode };
        }

        private void clickOK(object sender, RoutedEventArgs e)
        {
            send(p);
            return;
            Close();
        }

        private void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>Hands the command to QuaviZoCommand.exe (prive) in prive\temp\ecranCommand.xml, and shows when it is done.</summary>
        private async void send(EcranCommandParams p)
        {
            App myApp = Application.Current as App;
            string f = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml";
            p.write(f);
            stateText.Text = "...";
            System.Diagnostics.Process pr = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("QuaviZoCommand.exe") { WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive" });
            if (pr != null) await System.Threading.Tasks.Task.Run(() => pr.WaitForExit());
            EcranCommandParams r = new EcranCommandParams().load(f);
            stateText.Text = r != null && r.command != "" ? r.command : "OK";
        }
    }
}
