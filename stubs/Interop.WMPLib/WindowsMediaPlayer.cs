// Stand-in for the Windows Media Player COM interop (WMPLib): a player is not rebuilt; openPlayer hands the
// file to the program the system opens it with.
using System.Diagnostics;

namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        public void openPlayer(string bstrURL)
        {
            Process.Start(new ProcessStartInfo(bstrURL) { UseShellExecute = true });
        }
    }
}
