using System.Collections.Generic;

namespace DorvoMex.Models
{
    /// <summary>The pie charts of a playlist's share of categories (visioscreenPlaylistPieChart): one chart a day.</summary>
    public class visioPieChartHead
    {
        public int databaseId;
        public List<visioPieChart> pies = new List<visioPieChart>();
    }

    public class visioPieChart
    {
        public string name = "";
        public List<visioPieChartElt> elts = new List<visioPieChartElt>();
    }

    /// <summary>One category of a chart and its share in percent.</summary>
    public class visioPieChartElt
    {
        public string name = "";
        public int pc;
    }

    /// <summary>Values of the media items' fields.</summary>
    public static class TVTConst
    {
        /// <summary>MediaItems.dirType: a file (the standard item) or a directory.</summary>
        public static class mediaItemDirType
        {
            public const int file = 0;
            public const int directory = 1;
        }
    }

    /// <summary>A file of a media folder as the list of its files gives it: its path below the folder and its dates (none: 1 January 2000, as in timeConditions), ordered by path.</summary>
    public class getAllMediasFromLevelItem : System.IComparable<getAllMediasFromLevelItem>
    {
        public string name = "";
        public System.DateTime sd = new System.DateTime(2000, 1, 1);
        public System.DateTime ed = new System.DateTime(2000, 1, 1);

        public int CompareTo(getAllMediasFromLevelItem other)
        {
            return string.Compare(name, other?.name, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
