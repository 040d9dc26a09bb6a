/*
 * Wraps one database behind a single set of company, key and device calls, with the backend chosen
 * by the type number passed to the constructor. Most public methods send type 1 to a CE-suffixed
 * counterpart and type 2 to an SQL-suffixed one; any other type runs the inline OLE DB code
 * against a Jet file. The constructor builds the connection string, allocates the option buffers,
 * then runs the schema update and, if that leaves errorT null, the option load. Each inline Jet
 * entry point opens its own connection and returns a default value unless the ok field is 1. It
 * reports failures through a reference string rather than throwing, and closes the connection in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Windows.Controls;
using System.Data;
using Microsoft.Win32;
using System.IO;
using QuaviZo.sources;
using System.Data.SqlClient;

namespace everyWhereDatabase
{
    public partial class BraraLinEveryWhereDatabase
    {
        string dataSource;                      // Name of data file being accessed. 
        string provider;        // Provider changes with different versions of Access
        string databaseUser;                    // Admin has full rights to the Access file by default, but only read rights to the mdb file.
        string databasePassword;
        public string myConnectionString;           // Variable for the connection string.
        /// <summary>
        /// Holds 30, the same count the constructor uses when it allocates bufSX and bufVX.
        /// </summary>
        private int optionsNumber = 30;
        /// <summary>
        /// Allocated by the constructor with 30 entries, as is bufSX, so valid indexes are 0 to 29.
        /// </summary>
        public int[] bufVX;
        public string[] bufSX;
        /// <summary>
        /// Gate for the inline Jet entry points: each returns its default result ("0", "not ok" or
        /// false) unless ok equals 1. The constructor resets it to 0.
        /// </summary>
        public int ok;

        /// <summary>
        /// Converts text to an int, treating null, empty, non-numeric and out-of-range input alike
        /// as 0. For example "12" gives 12, while "abc" and "99999999999" both make int.Parse throw
        /// and give 0. Callers therefore cannot tell a stored 0 from unreadable text.
        /// </summary>
        public int myIntParse(string source)
        {
            int ret;

            // Returns early so int.Parse is never asked to handle null or an empty string.
            if (source == null || source == "") return (0);
            try
            {
                ret = int.Parse(source);
            }
            catch
            {
                ret = 0;
            }

            return (ret);
        }

        /// <summary>
        /// Appends one line, stamped with the current local date and time and a colon, to a log
        /// file at a fixed path. It creates the file if it is absent. Every exception is swallowed,
        /// so a missing folder or a locked file makes the call a silent no-op rather than breaking
        /// the caller.
        /// </summary>
        public void AjouteDebug(string mes)
        {
            try
            {
                string path = "c:\\braralin\\log.txt";
                StreamWriter sw;
                if (File.Exists(path))
                {
                    sw = File.AppendText(path);
                }
                else
                {
                    sw = File.CreateText(path);
                }

                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);
                // Flushes and closes on each call, so every message reaches disk before the method
                // returns and no writer is held between calls.
                sw.Flush();
                sw.Close();
            }
            catch
            {
            }
        }

        public string debugS = "";
        /// <summary>
        /// Backend selector copied from the constructor's type argument. Most public methods branch
        /// on it: 1 and 2 go to the CE and SQL variants, and any other value runs the Jet code in
        /// this class.
        /// </summary>
        public int typeDB = 0;
        // Constructor
        public BraraLinEveryWhereDatabase(string mdataSource, int type, string sqlOptions, string sqlPrefix, ref string errorT)
        {
            typeDB = type;
            dataSource = mdataSource;

            string sqlpassword = "<sqlce-password>";
            // The connection string built here is the one every later connection of this instance
            // uses, so the type and data source cannot change after construction.
            switch (type)
            {
                // Type 1 passes the data source path and a fixed password in the connection string
                // and does not persist security info.
                case 1:
                    sqlpassword = "<sqlce-password>";
                    myConnectionString = "Data Source=" + dataSource + ";" +
                        "Persist Security Info=false;" +
                        "password=" + sqlpassword + ";";
                    break;
                // Type 2 treats mdataSource as a server name and appends a catalog built from
                // sqlPrefix. For example, server "srv", prefix "abc" and empty options give "Data
                // Source = srv; Trusted_Connection = true; Initial Catalog = abc_" followed by the
                // fixed catalog name. Non-empty sqlOptions replace the Trusted_Connection part and
                // are inserted verbatim between semicolons.
                case 2:
                    myConnectionString = "Data Source = " + mdataSource;
                    if (sqlOptions == "")
                    {
                        if (sqlPrefix != "") myConnectionString += "; Trusted_Connection = true; Initial Catalog = " + sqlPrefix + "_braralinEVW";
                        else myConnectionString += "; Trusted_Connection = true; Initial Catalog = braralinEVW";
                    }
                    else
                    {
                        if (sqlPrefix != "") myConnectionString += ";" + sqlOptions + "; Initial Catalog = " + sqlPrefix + "_braralinEVW";
                        else myConnectionString += ";" + sqlOptions + "; Initial Catalog = braralinEVW";
                    }
                    break;
                // Any other type opens the data source file through the Jet 4.0 OLE DB provider as
                // user admin with an empty password; Mode=3 requests read/write access.
                default:
                    provider = "Microsoft.Jet.OLEDB.4.0";
                    databaseUser = "admin";
                    sqlpassword = "";
                    myConnectionString = "Provider=" + provider + ";Data Source=" + dataSource + ";" +
                            "Mode=3;user id=" + databaseUser + ";" +
                            "password=" + sqlpassword + ";";
                    break;
            }


            // The buffers get fresh arrays on every construction, so nothing carries over between
            // instances.
            bufSX = new string[30];
            bufVX = new int[30];
            // Starts with the Jet entry points closed; they keep returning their defaults until ok
            // is set to 1.
            ok = 0;

            // The string overload of updateDatabaseDefinition only does work for type 2 and
            // otherwise leaves errorT untouched. chargeOptions runs only when errorT is still null
            // afterwards, so a caller that passes an empty string instead of null skips the option
            // load.
            updateDatabaseDefinition(ref errorT);
            if (errorT == null)
                chargeOptions(ref errorT);

        }

        // Destructor
        ~BraraLinEveryWhereDatabase()
        {
        }

        /// <summary>
        /// Looks up a company by name and password and returns its companyID as text, or "0" when
        /// no row matches, ok is not 1, or any step throws; in the last case errorT holds the
        /// exception message. On the Jet path it also brings the schema up to date before the
        /// lookup.
        /// </summary>
        public string Connect(string myPassword, string myCompany, ref string errorT)
        {
            if (typeDB == 1) return (ConnectCE(myPassword, myCompany, ref errorT));
            else if (typeDB == 2) return (ConnectSQL(myPassword, myCompany, ref errorT));
            else
            {
                string text = "0";
                OleDbConnection myConnection = null;

                if (ok != 1)
                {
                    return (text);
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // Runs the schema upgrade on every login. The lookup below still runs even
                        // if this call put a message in errorT.
                        updateDatabaseDefinition(ref myConnection, ref errorT);

                        // OLE DB binds "?" placeholders by position, not by name, so the two
                        // parameters below must be added in the same order as Name and password
                        // appear in the WHERE clause. A null argument is sent as an empty string.
                        string mySelectQuery1 = "SELECT * FROM Companies WHERE (((Companies.Name)=?) AND ((Companies.password)=?));";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Parameters.AddWithValue("@Name", myCompany ?? "");
                        myCommand1.Parameters.AddWithValue("@password", myPassword ?? "");
                        myCommand1.Connection = myConnection;
                        // CloseConnection makes closing the reader also close the connection. The
                        // finally block therefore checks State before calling Close.
                        OleDbDataReader myReader1 = myCommand1.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        if (myReader1.Read())
                        {
                            // Only the first matching row is read; if several companies share a
                            // name and password, the first one the provider returns wins.
                            text = myReader1["companyID"].ToString();
                        }
                        myReader1.Close();
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }
                return (text);
            }
        }

        /// <summary>
        /// Only type 2 has an implementation; every other type gets null back and errorT is left
        /// unchanged.
        /// </summary>
        public List<mapBoxMTItem> getMapBoxMTItem(string param, ref string errorT)
        {
            if (typeDB == 2) return (getMapBoxMTItemSQL(param, ref errorT));
            return (null);
        }
        /// <summary>
        /// Returns null and leaves errorT untouched for every type except 2. The constructor relies
        /// on that to go on to chargeOptions on the CE and Jet paths.
        /// </summary>
        public string updateDatabaseDefinition(ref string errorT)
        {
            if (typeDB == 2) return (updateDatabaseDefinitionSQL(ref errorT));
            return (null);
        }

        /// <summary>
        /// Asks the OLE DB schema for tables whose name equals tblName. In the Tables restriction
        /// array, index 2 is the table name; the null catalog and schema entries mean no filter on
        /// those. Any returned row counts as existing.
        /// </summary>
        public bool DoesTableExist(ref OleDbConnection myConnection, string tblName)
        {
            bool ret = false;
            string[] restrictions = new string[3];

            restrictions[2] = tblName;
            var exists = myConnection.GetSchema("Tables", restrictions);
            if (exists.Rows.Count == 0)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            exists.Dispose();
            return (ret);
        }
        /// <summary>
        /// Reports whether tblName has a column called fldName by reading one row with SELECT TOP 1
        /// * into a DataTable. The column set is filled even when the table is empty. An unknown
        /// table makes Fill throw, and the exception goes back to the caller.
        /// </summary>
        public bool DoesFieldExist(ref OleDbConnection myConnection, string tblName, string fldName)
        {
            bool ret = false;
            DataTable colTbl = new DataTable();
            // tblName is concatenated into the SQL text, so it must be a plain table name that Jet
            // accepts unbracketed.
            string sSQL = "Select TOP 1 * from " + tblName;
            OleDbDataAdapter colAdp = new OleDbDataAdapter(sSQL, myConnection);
            colAdp.Fill(colTbl);
            int colex = colTbl.Columns.IndexOf(fldName);
            if (colex == -1)
            {
                ret = false;
            }
            else
            {
                ret = true;
            }
            colTbl.Dispose();
            return (ret);
        }
        /// <summary>
        /// Creates tableName with a single autonumber primary key column when the table is not
        /// already there, so repeated calls are harmless. For example ("Customers", "compteur")
        /// runs CREATE TABLE Customers ([compteur] COUNTER CONSTRAINT ndxcompteur PRIMARY KEY);.
        /// Exceptions are not caught here and reach the caller.
        /// </summary>
        public void createTable(ref OleDbConnection myConnection, string tableName, string indexName)
        {
            if (!DoesTableExist(ref myConnection, tableName))
            {
                string query = "CREATE TABLE " + tableName + " ([" + indexName + "] COUNTER CONSTRAINT ndx" + indexName + " PRIMARY KEY);";
                OleDbCommand commandInsertAdvert = new OleDbCommand(query);
                commandInsertAdvert.Connection = myConnection;
                commandInsertAdvert.ExecuteNonQuery();
                commandInsertAdvert.Dispose();
            }
        }
        /// <summary>
        /// Adds one column of the given Jet type when it is missing; fieldType is inserted
        /// verbatim, e.g. "Long", "Text(255)", "datetime" or "Memo". Every exception, from the
        /// existence check or from ALTER TABLE, is swallowed, so a failed column add leaves no
        /// trace in errorT.
        /// </summary>
        public void createField(ref OleDbConnection myConnection, string tableName, string fieldName, string fieldType)
        {
            try
            {
                if (!DoesFieldExist(ref myConnection, tableName, fieldName))
                {
                    string query = "ALTER TABLE " + tableName + " ADD COLUMN [" + fieldName + "] " + fieldType + ";";
                    OleDbCommand commandInsertAdvert = new OleDbCommand(query);
                    commandInsertAdvert.Connection = myConnection;
                    commandInsertAdvert.ExecuteNonQuery();
                    commandInsertAdvert.Dispose();
                }
            }
            catch (System.Exception) { }
        }
        /// <summary>
        /// Brings a Jet file up to schema version 8. It keeps a version number in the
        /// databaseVersion table and, whenever it stores a new version, runs the block that creates
        /// or extends the data tables. Because createTable and createField skip what already
        /// exists, the block can run again on a database that has part of the schema.
        /// </summary>
        public void updateDatabaseDefinition(ref OleDbConnection myConnection, ref string errorT)
        {
            // The table is created with compteur first, so version becomes column ordinal 1, which
            // GetInt32(1) below depends on.
            createTable(ref myConnection, "databaseVersion", "compteur");
            createField(ref myConnection, "databaseVersion", "version", "Long");

            string mySelectQuery = "SELECT * FROM databaseVersion;";
            OleDbCommand myCommand = new OleDbCommand(mySelectQuery);
            myCommand.Connection = myConnection;
            // Target schema version. A column added to the block below reaches files that already
            // store 8 only if this number is also raised, because the block runs only when the
            // stored version is lower.
            int thisVersion = 8;
            int databaseVersion = 0;
            int needUpdate = 0;
            try
            {
                OleDbDataReader myReader = myCommand.ExecuteReader();
                if (myReader.Read())
                {
                    string txt = myReader["version"].ToString();
                    // A NULL version is read as 0 and so triggers the upgrade. Jet Long is 32-bit,
                    // so GetInt32 matches the column type.
                    if (!myReader.IsDBNull(1)) databaseVersion = myReader.GetInt32(1);
                    myReader.Close();
                    // Example: a stored 5 is below 8, so every row is set to 8 and needUpdate
                    // becomes 1; a stored 8 or higher leaves the schema block skipped.
                    if (databaseVersion < thisVersion)
                    {
                        // The UPDATE has no WHERE clause, so it writes 8 to every row in
                        // databaseVersion.
                        mySelectQuery = "UPDATE databaseVersion SET databaseVersion.[version]=" + thisVersion.ToString() + ";";
                        myCommand = new OleDbCommand(mySelectQuery);
                        myCommand.Connection = myConnection;
                        myCommand.ExecuteNonQuery();
                        myCommand.Dispose();
                        needUpdate = 1;
                    }
                }
                else
                {
                    myReader.Close();
                    // An empty table gets its first row. The number is sent as quoted text, and
                    // Jet converts it into the Long column.
                    mySelectQuery = "INSERT INTO databaseVersion([version]) VALUES (";
                    mySelectQuery = mySelectQuery + "'" + thisVersion.ToString() + "');";
                    myCommand = new OleDbCommand(mySelectQuery);
                    myCommand.Connection = myConnection;
                    myCommand.ExecuteNonQuery();
                    myCommand.Dispose();
                    needUpdate = 1;
                }
            }
            catch (System.Exception e)
            {
                // A failure in the read or the version write is reported here and leaves
                // needUpdate at 0, so the schema block does not run on this call.
                errorT = e.Message;
            }
            // The version has already been written at this point, so if a step below fails, a
            // later call that reads 8 will not come back to it. createTable errors escape this
            // method; createField errors are swallowed.
            if (needUpdate == 1)
            {
                createTable(ref myConnection, "Customers", "compteur");
                createField(ref myConnection, "Customers", "Title", "Long");
                createField(ref myConnection, "Customers", "FirstName", "Text(255)");
                createField(ref myConnection, "Customers", "LastName", "Text(255)");
                createField(ref myConnection, "Customers", "Address1", "Text(255)");
                createField(ref myConnection, "Customers", "Address2", "Text(255)");
                createField(ref myConnection, "Customers", "Town", "Text(255)");
                createField(ref myConnection, "Customers", "ZIP", "Text(255)");
                createField(ref myConnection, "Customers", "State", "Text(255)");
                createField(ref myConnection, "Customers", "Country", "Long");
                createField(ref myConnection, "Customers", "Language", "Long");
                createField(ref myConnection, "Customers", "Location", "Long");
                createField(ref myConnection, "Customers", "Tariff", "Long");
                createField(ref myConnection, "Customers", "Status", "Long");
                createField(ref myConnection, "Customers", "PIN", "Text(255)");
                createField(ref myConnection, "Customers", "RightStart", "datetime");
                createField(ref myConnection, "Customers", "RightEnd", "datetime");
                createField(ref myConnection, "Customers", "LocationName", "Text(255)");
                createField(ref myConnection, "Customers", "TariffName", "Text(255)");
                createField(ref myConnection, "Customers", "customerGroup", "Long");
                createField(ref myConnection, "Customers", "customerGroupName", "Text(255)");
                createField(ref myConnection, "Customers", "company", "Long");
                createField(ref myConnection, "Customers", "companyName", "Text(255)");
                createField(ref myConnection, "Customers", "kodiLanguage", "Long");


                createTable(ref myConnection, "MediasI", "compteur");
                createField(ref myConnection, "MediasI", "idTVT", "Long");
                createField(ref myConnection, "MediasI", "Title", "Text(255)");
                createField(ref myConnection, "MediasI", "filename", "Text(255)");
                createField(ref myConnection, "MediasI", "startD", "datetime");
                createField(ref myConnection, "MediasI", "endD", "datetime");
                createField(ref myConnection, "MediasI", "maxCount", "Long");

                createField(ref myConnection, "MediasI", "param1", "Memo");
                createField(ref myConnection, "MediasI", "param2", "Memo");
                createField(ref myConnection, "MediasI", "param3", "Memo");
                createField(ref myConnection, "MediasI", "param4", "Memo");

                createTable(ref myConnection, "subMediasI", "compteur");
                createField(ref myConnection, "subMediasI", "idMediasI", "Long");
                createField(ref myConnection, "subMediasI", "idComputer", "Long");
                createField(ref myConnection, "subMediasI", "startD", "datetime");
                createField(ref myConnection, "subMediasI", "endD", "datetime");
                createField(ref myConnection, "subMediasI", "maxCount", "Long");
                createField(ref myConnection, "subMediasI", "curCount", "Long");

                createField(ref myConnection, "subMediasI", "param1", "Memo");
                createField(ref myConnection, "subMediasI", "param2", "Memo");
                createField(ref myConnection, "subMediasI", "param3", "Memo");
                createField(ref myConnection, "subMediasI", "param4", "Memo");

                createTable(ref myConnection, "Besat", "compteur");
                createField(ref myConnection, "Besat", "idMEI", "Long");
                createField(ref myConnection, "Besat", "idSEI", "Long");
                createField(ref myConnection, "Besat", "nbreP", "Long");
                createField(ref myConnection, "Besat", "nbreR", "Long");

                createTable(ref myConnection, "BesatLogs", "compteur");
                createField(ref myConnection, "BesatLogs", "idMEI", "Long");
                createField(ref myConnection, "BesatLogs", "idSEI", "Long");
                createField(ref myConnection, "BesatLogs", "dateDiff", "datetime");
                createField(ref myConnection, "BesatLogs", "mode", "Long");

            }
        }

        /// <summary>
        /// Returns the key column of the company with the given ID, or "0" when there is no such
        /// row, ok is not 1, or the query throws. insertPlayerPC and findAndroid treat "0" as
        /// having no key and keep their default device limit.
        /// </summary>
        public string searchKey(int id, ref string errorT)
        {
            if (typeDB == 1) return (searchKeyCE(id, ref errorT));
            else if (typeDB == 2) return (searchKeySQL(id, ref errorT));
            else
            {
                string text = "0";
                OleDbConnection myConnection = null;

                if (ok != 1)
                {
                    return (text);
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // The id is an int, so building the WHERE clause from its ToString gives
                        // only digits and an optional minus sign.
                        string mySelectQuery1 = "SELECT * FROM Companies WHERE ((Companies.companyID)=" + id.ToString() + ");"; ;
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Connection = myConnection;
                        OleDbDataReader myReader1 = myCommand1.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        if (myReader1.Read())
                        {
                            text = myReader1["key"].ToString();
                        }
                        myReader1.Close();
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }
                return (text);
            }
        }

        /// <summary>
        /// Sets the name and password of the company row with the given ID. A non-Jet type goes to
        /// the CE or SQL variant.
        /// </summary>
        public string changeCompany(int id, string company, string password, ref string errorT)
        {
            if (typeDB == 1) return (changeCompanyCE(id, company, password, ref errorT));
            else if (typeDB == 2) return (changeCompanySQL(id, company, password, ref errorT));
            else
            {
                OleDbConnection myConnection = null;
                // Returns "not ok" without touching the database when ok is not 1.
                if (ok != 1)
                {
                    return ("not ok");
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // The two ? placeholders are filled in order, first Name then password, by
                        // the parameters added below.
                        string mySelectQuery1 = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=? WHERE ((Companies.companyID)=" + id.ToString() + ");";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Parameters.AddWithValue("@Name", company ?? "");
                        myCommand1.Parameters.AddWithValue("@password", password ?? "");
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }

                // "OK changeCompany" is returned even after an exception or when no row matched
                // the ID, so success can only be judged from errorT.
                return ("OK changeCompany");
            }
        }
        /// <summary>
        /// Writes the company name, password and key and returns true only after the UPDATE
        /// statement has run without throwing. Unlike the other methods it clears the error string
        /// at the start, so an empty error after the call means no failure was caught.
        /// </summary>
        public bool forceCompany(string company, string password, string key, ref string error)
        {
            if (typeDB == 1) return (forceCompanyCE(company, password, key, ref error));
            else if (typeDB == 2) return (forceCompanySQL(company, password, key, ref error));
            else
            {
                bool ret = false;
                OleDbConnection myConnection = null;
                error = "";
                if (ok != 1)
                {
                    return (false);
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // The UPDATE has no WHERE clause, so it sets these three values on every
                        // row of Companies.
                        string mySelectQuery1 = "UPDATE Companies SET Companies.[Name]=?, Companies.[password]=?,Companies.[key]=?;";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Parameters.AddWithValue("@Name", company ?? "");
                        myCommand1.Parameters.AddWithValue("@password", password ?? "");
                        // An empty or null key is sent as an empty Char parameter of size 50.
                        // Otherwise the size is (length + 1) * 2; a 10-character key gives 22.
                        if (key == null || key == "") myCommand1.Parameters.Add("@key", System.Data.OleDb.OleDbType.Char, 50).Value = "";
                        else
                        {
                            int len = key.Length;
                            len++;
                            myCommand1.Parameters.Add("@key", System.Data.OleDb.OleDbType.Char, len * 2).Value = key;
                        }
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();
                        ret = true;
                    }
                }
                catch (System.Exception e)
                {
                    error = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }

                return (ret);
            }
        }
        /// <summary>
        /// Sets the key column of the company with the given ID, using the same parameter sizing as
        /// forceCompany: size 50 for empty, else (length + 1) * 2. It returns "OK changeCompany"
        /// after the attempt whether or not it succeeded, and "not ok" when ok is not 1.
        /// </summary>
        public string changeKey(int id, string name, ref string errorT)
        {
            if (typeDB == 1) return (changeKeyCE(id, name, ref errorT));
            else if (typeDB == 2) return (changeKeySQL(id, name, ref errorT));
            else
            {
                OleDbConnection myConnection = null;
                if (ok != 1)
                {
                    return ("not ok");
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        string mySelectQuery1 = "UPDATE Companies SET Companies.[key]=?";
                        mySelectQuery1 += " WHERE ((Companies.companyID)=" + id.ToString() + ");";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        if (name == null || name == "") myCommand1.Parameters.Add("@key", System.Data.OleDb.OleDbType.Char, 50).Value = "";
                        else
                        {
                            int len = name.Length;
                            len++;
                            myCommand1.Parameters.Add("@key", System.Data.OleDb.OleDbType.Char, len * 2).Value = name;
                        }
                        myCommand1.Connection = myConnection;
                        myCommand1.ExecuteNonQuery();
                        myCommand1.Dispose();
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }

                return ("OK changeCompany");
            }
        }


        /// <summary>
        /// Returns the passwordforRegister column of the company with the given ID as text, or "0"
        /// when not found, gated or failed.
        /// </summary>
        public string findCompanyRegisterPassword(int myCompanyID, ref string errorT)
        {
            if (typeDB == 1) return (findCompanyRegisterPasswordCE(myCompanyID, ref errorT));
            else if (typeDB == 2) return (findCompanyRegisterPasswordSQL(myCompanyID, ref errorT));
            else
            {
                string text = "0";
                OleDbConnection myConnection = null;

                if (ok != 1)
                {
                    return (text);
                }

                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        string mySelectQuery1 = "SELECT * FROM Companies WHERE (((Companies.companyID)=" + myCompanyID.ToString() + "));";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Connection = myConnection;
                        OleDbDataReader myReader1 = myCommand1.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        if (myReader1.Read())
                        {
                            text = myReader1["passwordforRegister"].ToString();
                        }
                        myReader1.Close();
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }

                return (text);
            }
        }


        /// <summary>
        /// Finds or registers a device of the given type and returns its counterID as text, or "0"
        /// when refused or failed. nameComplet may hold extra names after '¤' separators; when a
        /// new device is inserted, each one becomes an extra row. The number of devices allowed
        /// comes from the company key, with a floor of 2.
        /// </summary>
        public string insertPlayerPC(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            if (typeDB == 1) return (insertPlayerPCCE(machineCode, nameComplet, type, myCompanyID, ref errorT));
            else if (typeDB == 2) return (insertPlayerPCSQL(machineCode, nameComplet, type, myCompanyID, ref errorT));
            else
            {
                int text = 0;
                OleDbConnection myConnection = null;

                if (ok != 1)
                {
                    return (text.ToString());
                }

                try
                {
                    string name;
                    int n;
                    // Only the text before the first '¤' is the device name used in the lookup and
                    // the first insert.
                    n = nameComplet.IndexOf('¤');
                    if (n != -1) name = nameComplet.Substring(0, n); else name = nameComplet;
                    int maxNumLoc = 2;
                    // searchKey opens and closes its own connection before this method opens its
                    // own, and may overwrite errorT.
                    string mLocation = searchKey(myCompanyID, ref errorT);
                    if (mLocation == "0")
                    {
                        // should not come here, database has been changed deeply
                    }
                    else
                    {
                        string mydateEnd = "";
                        string mynumLoc = "";
                        string procInfo = "";
                        string myip = "";
                        string macBT = "";
                        string serial = "";
                        string stationID = "";
                        bool ret = extraitMatru(mLocation, ref mydateEnd, ref mynumLoc, ref procInfo, ref myip, ref macBT, ref serial, ref stationID, ref errorT);
                        if (ret == false)
                        {

                        }
                        else
                        {
                            try
                            {
                                // The limit comes from the procInfo output of extraitMatru;
                                // findAndroid reads its limit from the numLoc output instead.
                                maxNumLoc = myIntParse(procInfo);
                            }
                            catch { }
                        }
                    }
                    // An unreadable or small value (0 from myIntParse, or 1) and any failure to
                    // read the key all end at the minimum of 2 devices.
                    if (maxNumLoc < 2) maxNumLoc = 2;
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();
                        // An existing device matches on name, machineCode and type together; if
                        // one is found, its counterID is returned and nothing is inserted.
                        string mySelectQuery1 = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.machineCode)=?) AND ((Computers.type)=" + type.ToString() + "));";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Parameters.AddWithValue("@PCName", name ?? "");
                        myCommand1.Parameters.AddWithValue("@machineCode", machineCode ?? "");
                        myCommand1.Connection = myConnection;
                        OleDbDataReader myReader1 = myCommand1.ExecuteReader();
                        if (myReader1.Read())
                        {
                            text = myIntParse(myReader1["counterID"].ToString());
                            myReader1.Close();
                        }
                        else
                        {
                            myReader1.Close();
                            int num = 0;
                            // The count covers every row of this type, with no filter on company.
                            mySelectQuery1 = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type)=" + type.ToString() + ");";
                            try
                            {
                                myCommand1 = new OleDbCommand(mySelectQuery1);
                                myCommand1.Connection = myConnection;
                                // If the count query throws, num stays 0, so the limit check below
                                // passes and the insert still proceeds.
                                num = (int)myCommand1.ExecuteScalar();
                            }
                            catch (System.Exception e)
                            {
                                errorT = "insertPlayerPC error getting number of devices in Computers " + e.Message;
                            }
                            // Example: 2 existing rows of this type with a limit of 2 gives 2 >=
                            // 2, so nothing is inserted and the method returns "0" with the
                            // message in errorT.
                            if (num >= maxNumLoc)
                            {
                                errorT = "insertPlayerPC error inserting Device: too many devices! (" + num.ToString() + "/" + maxNumLoc.ToString() + ")";
                            }
                            else
                            {
                                // type and myCompanyID are ints written as quoted literals that
                                // Jet converts into the numeric columns; name and machineCode go
                                // through Char(50) parameters.
                                mySelectQuery1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                                myCommand1 = new OleDbCommand(mySelectQuery1);
                                myCommand1.Parameters.Add("@PCName", System.Data.OleDb.OleDbType.Char, 50).Value = name;
                                myCommand1.Parameters.Add("@machineCode", System.Data.OleDb.OleDbType.Char, 50).Value = machineCode;
                                myCommand1.Connection = myConnection;
                                myCommand1.ExecuteNonQuery();
                                // @@Identity is read on the same connection right after the
                                // insert, because Jet returns the last autonumber generated by
                                // that connection.
                                string myquery = "Select @@Identity";
                                myCommand1.CommandText = myquery;
                                text = (int)myCommand1.ExecuteScalar();
                                myCommand1.Dispose();
                                // Each further '¤' part adds a row named base-part with the same
                                // machineCode. For example "PC1¤A¤B" inserts "PC1" (whose ID is
                                // returned), then "PC1-A" and "PC1-B". These extra rows are not
                                // checked against the device limit.
                                n = nameComplet.IndexOf('¤');
                                if (n != -1)
                                {
                                    nameComplet = nameComplet.Substring(n + 1);
                                    while (nameComplet != null)
                                    {
                                        string partSup;
                                        n = nameComplet.IndexOf('¤');
                                        if (n != -1)
                                        {
                                            partSup = nameComplet.Substring(0, n);
                                            nameComplet = nameComplet.Substring(n + 1);
                                        }
                                        else
                                        {
                                            partSup = nameComplet;
                                            nameComplet = null;
                                        }

                                        mySelectQuery1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + type.ToString() + "','" + myCompanyID.ToString() + "');";
                                        myCommand1 = new OleDbCommand(mySelectQuery1);
                                        myCommand1.Parameters.Add("@PCName", System.Data.OleDb.OleDbType.Char, 50).Value = name + "-" + partSup;
                                        myCommand1.Parameters.Add("@machineCode", System.Data.OleDb.OleDbType.Char, 50).Value = machineCode;
                                        myCommand1.Connection = myConnection;
                                        myCommand1.ExecuteNonQuery();
                                        myCommand1.Dispose();


                                    }

                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    errorT = e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }
                return (text.ToString());
            }
        }

        /// <summary>
        /// Finds or registers an Android-style device (type 2) by name and returns its counterID as
        /// text, or "0" when refused or failed. It sets mustSetIP to true when the stored address
        /// in S4 or the MAC in S5 differs from what the caller sent, or when a new row is inserted.
        /// It never sets mustSetIP back to false, so the caller's initial value is kept otherwise.
        /// </summary>
        public string findAndroid(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            if (typeDB == 1) return (findAndroidCE(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT));
            else if (typeDB == 2) return (findAndroidSQL(name, machineCode, mac, myCompanyID, ipC, ref mustSetIP, ref errorT));
            else
            {
                int text = 0;
                OleDbConnection myConnection = null;

                // An empty machineCode is replaced with "Android", which the name-match check
                // below treats as a placeholder that matches any stored code.
                if (machineCode == "") machineCode = "Android";
                int askedType = 2;
                if (ok != 1)
                {
                    return (text.ToString());
                }
                string myDateEnd = "";
                string myNumLoc = "";
                string procInfo = "";
                string ipServer = "";
                string mymac = "";
                string serial = "";
                string stationID = "";
                int maxNumLoc = 2;
                string mLocation = searchKey(myCompanyID, ref errorT);
                if (mLocation == "0")
                {
                }
                else
                {
                    bool ret = extraitMatru(mLocation, ref myDateEnd, ref myNumLoc, ref procInfo, ref ipServer, ref mymac, ref serial, ref stationID, ref errorT);
                    if (ret == false)
                    {

                    }
                    else
                    {
                        try
                        {
                            // The limit comes from the numLoc output of extraitMatru, with a floor
                            // of 2 applied below.
                            maxNumLoc = myIntParse(myNumLoc);
                        }
                        catch { }
                    }
                }

                if (maxNumLoc < 2) maxNumLoc = 2;
                try
                {
                    myConnection = new OleDbConnection(myConnectionString);
                    if (myConnection != null)
                    {
                        myConnection.Open();

                        // The lookup matches on name and type 2 only; machineCode is compared
                        // afterwards.
                        string mySelectQuery1 = "SELECT * FROM Computers WHERE (((Computers.PCName)=?) AND ((Computers.type)=" + askedType.ToString() + "));";
                        OleDbCommand myCommand1 = new OleDbCommand(mySelectQuery1);
                        myCommand1.Parameters.AddWithValue("@PCName", name ?? "");
                        myCommand1.Connection = myConnection;
                        string oldMachinecode = "";
                        string oldS4 = "";
                        string oldS5 = "";
                        OleDbDataReader myReader1 = myCommand1.ExecuteReader();
                        if (myReader1.Read())
                        {
                            try
                            {
                                text = myIntParse(myReader1["counterID"].ToString());

                                oldMachinecode = myReader1["machineCode"].ToString();
                                oldS4 = myReader1["S4"].ToString();
                                oldS5 = myReader1["S5"].ToString();
                                myReader1.Close();
                            }
                            catch (System.Exception e)
                            {
                                errorT = "findAndroid: error in Parse " + e.Message;
                            }
                            // The mismatch is only reported: errorT is set, yet the found
                            // counterID is still returned, so callers must check errorT as well as
                            // the result.
                            if (machineCode != "Android")
                            {
                                if (machineCode != oldMachinecode && oldMachinecode != "Android")
                                {
                                    errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                                }

                            }

                            // getArgument(oldS4, 4) extracts the stored address. An empty or
                            // missing S4 forces mustSetIP whenever the caller supplied an address;
                            // an empty ipC never forces it by itself.
                            string oldip = "";
                            if (oldS4 != null && oldS4 != "")
                            {
                                oldip = getArgument(oldS4, 4);
                                if (ipC != "" && oldip != ipC)
                                {
                                    mustSetIP = true;
                                }
                            }
                            else
                            {
                                if (ipC != "")
                                {
                                    mustSetIP = true;
                                }
                            }
                            // Entry 1 of S5 is the stored MAC; any difference from mac, including
                            // an empty stored value against a non-empty one, sets mustSetIP.
                            string oldmac = getArgument(oldS5, 1);
                            if (mac != oldmac)
                            {
                                mustSetIP = true;
                            }

                        }
                        else
                        {
                            myReader1.Close();
                            int num = 0;
                            // The limit is checked against rows of types 2, 4 and 5 together,
                            // across all companies.
                            mySelectQuery1 = "SELECT Count(Computers.counterID) as amount FROM Computers WHERE ((Computers.type=2) OR (Computers.type=4) OR (Computers.type=5)) ;";
                            try
                            {
                                myCommand1 = new OleDbCommand(mySelectQuery1);
                                myCommand1.Connection = myConnection;
                                num = (int)myCommand1.ExecuteScalar();
                            }
                            catch (System.Exception e)
                            {
                                errorT = " findAndroid error getting number of device in Computers " + e.Message;
                            }

                            if (num >= maxNumLoc)
                            {
                                // The refusal message also carries the three values read from the
                                // key, which shows which limit was applied.
                                errorT = " findAndroid error inserting Device: too many android devices! (" + num.ToString() + "/" + maxNumLoc.ToString() + ") var=" + myNumLoc + " var2=" + procInfo + " var3=" + ipServer;
                            }
                            else
                            {
                                // Set before the insert runs, so it stays true even if the insert
                                // below fails.
                                mustSetIP = true;
                                mySelectQuery1 = "INSERT INTO Computers([PCName], [machineCode],[type],[company_ID]) VALUES (?, ?,'" + askedType.ToString() + "','" + myCompanyID.ToString() + "');";
                                myCommand1 = new OleDbCommand(mySelectQuery1);
                                myCommand1.Parameters.Add("@PCName", System.Data.OleDb.OleDbType.Char, 50).Value = name;
                                myCommand1.Parameters.Add("@machineCode", System.Data.OleDb.OleDbType.Char, 50).Value = machineCode;
                                try
                                {
                                    myCommand1.Connection = myConnection;
                                    myCommand1.ExecuteNonQuery();
                                    string myquery = "Select @@Identity";
                                    myCommand1.CommandText = myquery;
                                    // As in insertPlayerPC, @@Identity is read on the inserting
                                    // connection to get the new counterID. An insert failure
                                    // leaves text at 0 with the message in errorT.
                                    text = (int)myCommand1.ExecuteScalar();
                                    myCommand1.Dispose();
                                }
                                catch (System.Exception e)
                                {
                                    errorT = " findAndroid error inserting Device: must be already inserted with a different company or different machine code error=" + e.Message;
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    errorT = "findAndroid " + e.Message;
                }
                finally
                {
                    if (myConnection != null && myConnection.State == ConnectionState.Open)
                        myConnection.Close();
                }
                return (text.ToString());
            }
        }

        /// <summary>
        /// Reads one value from text shaped like "num,value¤num,value¤...". It returns the value
        /// whose number equals num, or "" when the number is missing, a number before the comma is
        /// not an integer, or the text is null or empty. The numbers must be in ascending order,
        /// because a larger number stops the search.
        /// </summary>
        public string getArgument(string source, int num)
        {
            int position1 = -1, position2 = -1, num2 = -1;
            try
            {
                if (source == null || source == "") return ("");
                while (true)
                {
                    // position1 starts at -1, so the first number begins at index 0. After that it
                    // points at the '¤' ending the previous entry.
                    position2 = source.IndexOf(',', position1 + 1);

                    if (position2 == -1) return ("");
                    // A non-numeric number here makes int.Parse throw; the catch below turns that
                    // into "".
                    string sx = source.Substring(position1 + 1, position2 - (position1) - 1);
                    num2 = int.Parse(sx);
                    // Example: in "1,aa¤4,bcd¤7,x", asking for 3 skips 1, then meets 4 > 3 and
                    // returns "" without reading further.
                    if (num2 > num) return ("");
                    if (num2 == num)
                    {
                        // The value runs from the comma to the next '¤' or the end of the text, so
                        // it may contain commas but not '¤'. Asking for 4 in "1,aa¤4,bcd¤7,x"
                        // finds the comma at index 6 and the '¤' at 10, and returns Substring(7,
                        // 3) = "bcd".
                        position1 = source.IndexOf('¤', position2 + 1);
                        if (position1 == -1)
                        {
                            return (source.Substring(position2 + 1));
                        }
                        return (source.Substring(position2 + 1, position1 - (position2) - 1));
                    }

                    // With no further '¤', no entries remain, and the search ends with "".
                    position1 = source.IndexOf('¤', position2 + 1);

                    if (position1 == -1)
                    {
                        return ("");
                    }
                }
            }
            catch
            {
            }
            return ("");
        }
    }
}
