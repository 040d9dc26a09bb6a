namespace QuaviZo.sources
{
    /// <summary>The FTP/HTTP transfer settings of the EveryWhere and database publication.</summary>
    public class everyWhereFTPParameters
    {
        public string ServerName = "";
        public string FTPRoot = "";
        public string userName = "";
        public string userPassword = "";
        public string proxyName = "";
        public bool PASVMode = true;
        public int speedLimit = 0;
        public bool uploadMD5 = false;
        public bool ActivateHTTP = false;
        public bool ActivateFTP = true;
        public bool chilkatMode = false;
        public bool httpsValidation = false;
        public bool VarU = false;
        public string var0 = "";
        public string var1 = "";
        public int d1 = 0;
        public int f1 = 0;
        public int d2 = 0;
        public int f2 = 0;
        public evWLevelParameter evWDefaultParameters = new evWLevelParameter();
    }

    /// <summary>
    /// When a player level uploads and downloads: up to four upload times, an interval (uploadEvery:
    /// minutes in bits 0-11, speed above) between two hours, forbidden days (uploadForbid bits).
    /// </summary>
    public class evWLevelParameter
    {
        public int uploadForbid = 0;
        public int daysNumber = 0;
        public int uploadTime1 = 0;
        public int uploadTime2 = 0;
        public int uploadTime3 = 0;
        public int uploadTime4 = 0;
        public int uploadEvery = 0;
        public int uploadEveryFrom = 0;
        public int uploadEveryTo = 0;
        public int downloadFromMedias = 0;
        public int doNotBreakCycle = 0;
        /// <summary>When the web access fonts last changed (the fonts window sets it).</summary>
        public string lastModifiedFontFace = "";
        /// <summary>The media folders kept in step on players.</summary>
        public System.Collections.Generic.List<evWSynchoDirectory> synchoDirectories = new System.Collections.Generic.List<evWSynchoDirectory>();
    }
}
