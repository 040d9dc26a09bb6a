using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// A file that a publication uses (name, type: 1 media, 2 group ..., id of the item), or, for
    /// a schedule being published, the screen it goes to (s1, the screen's folder) with the
    /// screen's settings copied from its level.
    /// </summary>
    public class TVTSInfoFile
    {
        public string name = "";
        public int type = 0;
        public int id = 0;
        public DateTime date = new DateTime(1900, 1, 1);
        public long len = 0;
        public string s1 = "";
        public int playlistMode = 0;
        public int startHour = 0;
        public int endHour = 24;
        public int scheduleLevelId = 0;
        public int generalSwitchOff = 0;
        public int ChangeOnlyAfterEndOfCycle = 0;
        public string XMLScreenOn = "";
        public string XMLScreenOff = "";
        public string XMLScreenState = "";
        public bool iptv = false;
        public string iptvDir = "";
        public string SamsungScreenCommand = "";
        public string emergencyDatabase = "";
        /// <summary>The publication shown to the user, which receives the outcome; null when none is shown.</summary>
        public TVTSPublishState pel = null;
    }

    /// <summary>Outcome of a screen's publication, as shown in the publication list.</summary>
    public class TVTSPublishState
    {
        public string publishResult = "";
    }

    /// <summary>A screen folder to rebuild after a publication, with the screen's settings.</summary>
    public class TVTSlideExport
    {
        public string Dir = "";
        public int StartHour = 0;
        public int EndHour = 24;
        public int ChangeOnlyAfterEndOfCycle = 0;
        public int generalSwitchOff = 0;
        public List<string> listeGroups = new List<string>();
        public bool find = false;
        public string XMLScreenOn = "";
        public string XMLScreenOff = "";
        public string XMLScreenState = "";
        public int playlistMode = 0;
        public bool iptv = false;
        public string iptvDir = "";
        public string SamsungScreenCommand = "";
        public string emergencyDatabase = "";
        public int scheduleLevelId = 0;
    }
}

namespace QuaviZo
{
    /// <summary>
    /// The folders of a published screen under the publication root: getDir(0) the screen's own
    /// folder (schedules, groups, playlist.tvt, flag.txt), getDir(1) where its media go: the
    /// shared ".Publish." folder of the root, or the screen's own one when playlistMode is not 0.
    /// The screen is given by its folder name under the root or by its full folder.
    /// </summary>
    public class CTVSlideDir
    {
        public string racineTVSlide = "";
        public string scheduleLevel = "";
        public int playlistMode = 0;
        public string error = "";

        public CTVSlideDir(string racine, string dir, int mode)
        {
            racineTVSlide = (racine ?? "").TrimEnd('\\');
            playlistMode = mode;
            dir = dir ?? "";
            if (dir.StartsWith(racineTVSlide + "\\", StringComparison.OrdinalIgnoreCase) && racineTVSlide != "")
                dir = dir.Substring(racineTVSlide.Length + 1);
            scheduleLevel = dir.Trim('\\');
            if (racineTVSlide == "") error = "no publication folder";
            else if (scheduleLevel == "") error = "no screen folder";
        }

        public string getDir(int n)
        {
            string screen = scheduleLevel == "" ? racineTVSlide : racineTVSlide + "\\" + scheduleLevel;
            if (n == 0) return screen;
            return (playlistMode == 0 ? racineTVSlide : screen) + "\\.Publish.";
        }
    }
}
