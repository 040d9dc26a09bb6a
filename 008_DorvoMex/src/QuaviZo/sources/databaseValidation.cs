using System;

namespace QuaviZo.sources
{
    /// <summary>A record of a data table waiting for a moderator's validation (table databaseValidation, key compteur).</summary>
    public class databaseValidation
    {
        public int id;
        public int databaseId;
        public int databaseLevelId;
        public int type;
        public string databaseName = "";
        public DateTime dt;
        public string Param1 = "";
        public string Param2 = "";
        public int recordId;
    }
}
