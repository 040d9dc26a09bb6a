namespace QuaviZo.sources
{
    /// <summary>
    /// The core of the local database object (App.TVT.tvtEVW): the engine it reports to, the
    /// connection strings built from the engine's database settings, the last error and the SQL log.
    /// The SQL methods are in the other BraraLinLocalDatabase pieces.
    /// </summary>
    public partial class BraraLinLocalDatabase
    {
        public masterTVTClass TVT;
        public string myConnectionString;
        public string myConnectionStringRead;
        /// <summary>The EveryWhere database beside it (catalog braralinEVW, after the prefix): the players' tables Computers and DeviceStates.</summary>
        public string myConnectionStringEVW;
        public string error;
        /// <summary>The SQL Server catalog the set-up (App.startNormal) creates and fills.</summary>
        public const string catalogName = "BraraLin";

        /// <summary>
        /// dataSource is the database file (typeDB 0: Access, 1: SQL CE) or the SQL Server name
        /// (typeDB 2, whose catalog is the one the set-up creates, catalogName, after TVT.sqlPrefix and "_" when
        /// there is one; databaseName, "TVTS" at every caller, does not name it).
        /// </summary>
        public BraraLinLocalDatabase(masterTVTClass tvt, string dataSource, string databaseName)
        {
            TVT = tvt;
            switch (TVT.typeDB)
            {
                case 1:
                    myConnectionString = "Data Source=" + dataSource + ";Persist Security Info=false;";
                    break;
                case 2:
                    string prefix = string.IsNullOrEmpty(TVT.sqlPrefix) ? "" : TVT.sqlPrefix + "_";
                    string server = "Data Source = " + dataSource + ";" + (string.IsNullOrEmpty(TVT.sqlOptions) ? " Trusted_Connection = true" : TVT.sqlOptions) + "; Initial Catalog = ";
                    myConnectionString = server + prefix + catalogName;
                    myConnectionStringEVW = server + prefix + "braralinEVW";
                    break;
                default:
                    myConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dataSource + ";Mode=3;user id=admin;password=;";
                    break;
            }
            myConnectionStringRead = myConnectionString;
        }

        public void AjouteDebugSQL(string mes)
        {
            TVT.AjouteDebug("SQL: " + mes);
        }

        /// <summary>Whether SQL Server (connectionString, no catalog) holds database databaseName; error tells why it could not be asked.</summary>
        public static bool CheckDatabaseExists(string connectionString, string databaseName, out string error)
        {
            error = "";
            try
            {
                using (System.Data.SqlClient.SqlConnection c = new System.Data.SqlClient.SqlConnection(connectionString))
                using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("SELECT COUNT(*) FROM sys.databases WHERE name=@name;", c))
                {
                    cmd.Parameters.AddWithValue("@name", databaseName);
                    c.Open();
                    return System.Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
            catch (System.Exception e)
            {
                error = e.Message;
                return false;
            }
        }
    }

    /// <summary>A company of the database (table Companies): its name and its password.</summary>
    public class CompaniesLevels
    {
        public int compteur = 0;
        public string name = "";
        public string password = "";
    }

    /// <summary>The logical names of a SQL Server backup's data and log files.</summary>
    public class DatabaseFileList
    {
        public string DataName = "";
        public string LogName = "";
    }
}
