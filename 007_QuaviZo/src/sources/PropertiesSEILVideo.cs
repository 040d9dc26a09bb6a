using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>A position of the video being previewed, in milliseconds; Flag is 1 while the user drags the slider.</summary>
    public class videoPosition : timecode
    {
        public int Flag = 0;
    }

    /// <summary>
    /// The property page of a video (PropertiesSEILVideo1 is its XAML) and the media information page (IDParameters):
    /// the preview in VLC (vlc.exe, which tells its window, size, duration and position through Window1's messages),
    /// its position slider (positionSlider in the XAML).
    /// </summary>
    public class PropertiesSEILVideo : PropertiesSEILBase
    {
        public Process myProcess = null;
        public int hwndVideoLAN = 0;
        public videoPosition curPosition = new videoPosition();
        public timecode videoW = new timecode();
        public timecode videoH = new timecode();

        public Slider positionSlider { get { return FindName("positionSlider") as Slider; } }

        /// <summary>The video's length (seconds) as the player found it.</summary>
        public void setDuration(int seconds)
        {
            positionSlider.Maximum = seconds * 1000;
            if (mei != null && mei.duration == 0) mei.duration = seconds * 1000;
        }

        /// <summary>The position (seconds) the Medialooks player is at.</summary>
        public void receivePsFromMedialooks(int seconds)
        {
            if (curPosition.Flag != 0) return;
            curPosition.TC = seconds * 1000;
            positionSlider.Value = seconds * 1000;
        }

        protected void clickPlay(object sender, RoutedEventArgs e)
        {
            if (mei == null) return;
            closeVLC();
            myProcess = Process.Start(new ProcessStartInfo("vlc.exe", "\"" + myApp.getFullName(mei.compteur) + "\"") { UseShellExecute = true });
        }

        /// <summary>Writes the page back; closePreview also stops the VLC preview first.</summary>
        public void updateParams(bool closePreview)
        {
            if (closePreview) closeVLC();
            updateParams();
        }

        public void closeVLC()
        {
            if (myProcess != null && !myProcess.HasExited) myProcess.Kill();
            myProcess = null;
            hwndVideoLAN = 0;
        }
    }
}
