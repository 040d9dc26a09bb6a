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
}
