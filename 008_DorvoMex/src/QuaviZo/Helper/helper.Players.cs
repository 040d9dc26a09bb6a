using System.Collections.Generic;
using System.Data.SqlClient;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    /// <summary>The players (devices) as the web pages read and write them.</summary>
    public partial class helper
    {
        /// <summary>The player of this id in its stored form (the values still packed in infos), its level's name set; null when there is none.</summary>
        public BraraLinResponseComputersEVW getComputer(int id)
        {
            List<BraraLinResponseComputersEVW> l = TVT.tvtEVW.getComputersSQL(id);
            if (l == null || l.Count == 0) return null;
            BraraLinResponseComputersEVW c = l[0];
            if (c.level != 0)
            {
                List<ScheduleLevels> sl = TVT.tvtEVW.getScheduleLevelsListSQL(TVT.myCompanyID, null, c.level, 0);
                if (sl != null && sl.Count > 0) c.levelName = sl[0].name;
            }
            return c;
        }

        /// <summary>Writes the player (its values packed by faitArgument) back to the database.</summary>
        public bool saveComputer(BraraLinResponseComputersEVW c)
        {
            return TVT.tvtEVW.saveComputerSQL(c);
        }

        /// <summary>Every player of the everyWhere database, null when it cannot be read.</summary>
        public List<BraraLinResponseComputersEVW> connectToEveryWhere()
        {
            return TVT.tvtEVW.getComputersSQL(0);
        }

        /// <summary>
        /// The everyWhere database of tvtEVW (myConnectionStringEVW) as BraraLinEveryWhereDatabase opens it: from
        /// its server, its other options and the prefix of its catalog ({prefix}_braralinEVW or braralinEVW).
        /// </summary>
        public everyWhereDatabase.BraraLinEveryWhereDatabase openEveryWhereDatabase(ref string errorT)
        {
            SqlConnectionStringBuilder b = new SqlConnectionStringBuilder(TVT.tvtEVW.myConnectionStringEVW);
            string server = b.DataSource, catalog = b.InitialCatalog;
            b.Remove("Data Source");
            b.Remove("Initial Catalog");
            return new everyWhereDatabase.BraraLinEveryWhereDatabase(server, 2, b.ConnectionString, catalog.EndsWith("_braralinEVW") ? catalog.Substring(0, catalog.Length - "_braralinEVW".Length) : "", ref errorT);
        }
    }
}
