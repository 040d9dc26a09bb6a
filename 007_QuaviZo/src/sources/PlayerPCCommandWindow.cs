/*
 * Derived windows call start with a title, the command's parameters and a status text block. OK
 * writes the parameters to prive\temp\ecranCommand.xml under the local temp directory and starts
 * QuaviZoCommand.exe in prive. It then waits for that process without blocking the window, reads
 * the same file back and shows its command text, or "OK" when there is none.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// What sendCommandToPlayerPC and sendScheduleToPlayerPC share: OK hands their command to QuaviZoCommand.exe
    /// (prive) in prive\temp\ecranCommand.xml and shows when it is done.
    /// </summary>
    public class PlayerPCCommandWindow : Window
    {
        private EcranCommandParams p;
        private TextBlock stateText;

        /// <summary>
        /// Must run before OK is clicked, since clickOK and send use p and stateText.
        /// </summary>
        protected void start(string title, EcranCommandParams p, TextBlock stateText)
        {
            Title = title;
            this.p = p;
            this.stateText = stateText;
        }

        protected void clickOK(object sender, RoutedEventArgs e)
        {
            send(p);
        }

        protected void clickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private async void send(EcranCommandParams p)
        {
            App myApp = Application.Current as App;
            string f = myApp.TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand.xml";
            p.write(f);
            stateText.Text = "...";
            System.Diagnostics.Process pr = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("QuaviZoCommand.exe") { WorkingDirectory = myApp.TVT.BraraLinLocalDirectory + "\\prive", UseShellExecute = true });
            // The wait runs on a pool thread so the window stays responsive. When Start returns
            // null, nothing is awaited and the file is read at once.
            if (pr != null) await System.Threading.Tasks.Task.Run(() => pr.WaitForExit());
            EcranCommandParams r = new EcranCommandParams().load(f);
            // A non-empty command read back from the file is shown. A null load result or an empty
            // command shows "OK".
            stateText.Text = r != null && r.command != "" ? r.command : "OK";
        }
    }
}
