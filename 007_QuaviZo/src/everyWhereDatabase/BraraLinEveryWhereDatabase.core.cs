using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using QuaviZo.sources;

namespace everyWhereDatabase
{
    /// <summary>
    /// What the dispatchers of the EveryWhere database call besides the Access (OleDb) code and the SQL Server
    /// methods of the other piece: the SQL log, the opening check (chargeOptions), the licence key reading
    /// (extraitMatru, through CryptorEngine, which refuses every key here: the device limits stay at their
    /// defaults), SQL Server Connect / findAndroid / mapBox items / table definitions, and the SQL Server Compact
    /// (typeDB 1) variants, which run the Access code through SQL Compact's OLE DB provider (Windows only).
    /// </summary>
    public partial class BraraLinEveryWhereDatabase
    {
        private static readonly string[] everyWhereTablesSQL =
        {
            "Customers:Title INT,FirstName NVARCHAR(255),LastName NVARCHAR(255),Address1 NVARCHAR(255),Address2 NVARCHAR(255),Town NVARCHAR(255),ZIP NVARCHAR(255),State NVARCHAR(255),Country INT,Language INT,Location INT,Tariff INT,Status INT,PIN NVARCHAR(255),RightStart DATETIME,RightEnd DATETIME,LocationName NVARCHAR(255),TariffName NVARCHAR(255),customerGroup INT,customerGroupName NVARCHAR(255),company INT,companyName NVARCHAR(255),kodiLanguage INT",
            "MediasI:idTVT INT,Title NVARCHAR(255),filename NVARCHAR(255),startD DATETIME,endD DATETIME,maxCount INT,param1 NVARCHAR(MAX),param2 NVARCHAR(MAX),param3 NVARCHAR(MAX),param4 NVARCHAR(MAX)",
            "subMediasI:idMediasI INT,idComputer INT,startD DATETIME,endD DATETIME,maxCount INT,curCount INT,param1 NVARCHAR(MAX),param2 NVARCHAR(MAX),param3 NVARCHAR(MAX),param4 NVARCHAR(MAX)",
            "Besat:idMEI INT,idSEI INT,nbreP INT,nbreR INT",
            "BesatLogs:idMEI INT,idSEI INT,dateDiff DATETIME,mode INT"
        };

        public void AjouteDebugSQL(string mes)
        {
            AjouteDebug("SQL: " + mes);
        }

        /// <summary>Opens the database once: when it opens, the methods may use it (ok = 1); else errorT says why. No option row is read from it (bufVX and bufSX keep their values).</summary>
        public void chargeOptions(ref string errorT)
        {
            try
            {
                using (IDbConnection c = typeDB == 2 ? new SqlConnection(myConnectionString) : new OleDbConnection(typeDB == 1 ? oleDbCE(myConnectionString) : myConnectionString))
                    c.Open();
                ok = 1;
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
        }

        /// <summary>
        /// The seven fields of a licence key (the device limits are among them), read with the issuer's secret
        /// (CryptorEngine.Decrypt) and checked by the sum of their characters; false when the key cannot be read.
        /// </summary>
        public bool extraitMatru(string key, ref string f1, ref string f2, ref string f3, ref string f4, ref string f5, ref string f6, ref string f7, ref string errorT)
        {
            string[] p;
            try
            {
                p = CryptorEngine.Decrypt(key, true).Split(',');
            }
            catch (Exception e)
            {
                AjouteDebug("extraitMatru: " + e.Message);
                return false;
            }
            uint sum = 0;
            foreach (char c in string.Join(",", p.Take(7))) sum += c;
            if (p.Length != 8 || p[7] != sum.ToString()) return false;
            f1 = p[0]; f2 = p[1]; f3 = p[2]; f4 = p[3]; f5 = p[4]; f6 = p[5]; f7 = p[6];
            return true;
        }

        /// <summary>The company's id (as text) whose name and password these are, "0" when none; the tables are brought up to date first.</summary>
        public string ConnectSQL(string myPassword, string myCompany, ref string errorT)
        {
            string text = "0";
            if (ok != 1) return text;
            SqlConnection conn = null;
            try
            {
                conn = new SqlConnection(myConnectionString);
                conn.Open();
                updateDatabaseDefinitionSQL(ref conn, ref errorT);
                SqlCommand cmd = new SqlCommand("SELECT companyID FROM Companies WHERE [Name]=@Name AND [password]=@password;", conn);
                cmd.Parameters.AddWithValue("@Name", myCompany ?? "");
                cmd.Parameters.AddWithValue("@password", myPassword ?? "");
                object id = cmd.ExecuteScalar();
                if (id != null && id != DBNull.Value) text = id.ToString();
            }
            catch (Exception e)
            {
                errorT = e.Message;
            }
            finally
            {
                conn?.Dispose();
            }
            return text;
        }

        /// <summary>Creates the tables and columns of the EveryWhere database that are missing (the same as the Access definition).</summary>
        public void updateDatabaseDefinitionSQL(ref SqlConnection conn, ref string errorT)
        {
            try
            {
                foreach (string t in everyWhereTablesSQL)
                {
                    string table = t.Substring(0, t.IndexOf(':'));
                    string sql = "IF OBJECT_ID(N'[dbo].[" + table + "]', N'U') IS NULL CREATE TABLE [" + table + "] ([compteur] INT IDENTITY(1,1) PRIMARY KEY);";
                    foreach (string f in t.Substring(table.Length + 1).Split(','))
                    {
                        string name = f.Substring(0, f.IndexOf(' '));
                        sql += " IF COL_LENGTH(N'" + table + "', N'" + name + "') IS NULL ALTER TABLE [" + table + "] ADD [" + name + "] " + f.Substring(name.Length + 1) + ";";
                    }
                    new SqlCommand(sql, conn).ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                AjouteDebugSQL("updateDatabaseDefinitionSQL error=" + e.Message);
                errorT = e.Message;
            }
        }

        /// <summary>Every mapBox tile request count (table mapBoxMT), all of them whatever param; null when the database cannot be read.</summary>
        public List<mapBoxMTItem> getMapBoxMTItemSQL(string param, ref string errorT)
        {
            try
            {
                List<mapBoxMTItem> l = new List<mapBoxMTItem>();
                using (SqlConnection conn = new SqlConnection(myConnectionString))
                using (SqlCommand cmd = new SqlCommand("SELECT counter, asked, last FROM mapBoxMT ORDER BY counter;", conn))
                {
                    conn.Open();
                    using (SqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                            l.Add(new mapBoxMTItem { counter = r.GetInt32(0), asked = r.IsDBNull(1) ? DateTime.MinValue : r.GetDateTime(1), last = r.IsDBNull(2) ? DateTime.MinValue : r.GetDateTime(2) });
                }
                return l;
            }
            catch (Exception e)
            {
                errorT = e.Message;
                return null;
            }
        }

        /// <summary>
        /// The Android device (type 2) of this name: its counterID as text, or a new row when the licence allows one
        /// more Android, Windows player or other device (types 2, 4, 5: the licence's second field, at least 2).
        /// mustSetIP is set when the device is new, its IP differs from ipC or its MAC from mac.
        /// </summary>
        public string findAndroidSQL(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            int id = 0;
            if (machineCode == "") machineCode = "Android";
            if (ok != 1) return "0";
            int maxNumLoc = 2;
            string key = searchKeySQL(myCompanyID, ref errorT);
            string f1 = "", f2 = "", f3 = "", f4 = "", f5 = "", f6 = "", f7 = "";
            if (key != "0" && extraitMatru(key, ref f1, ref f2, ref f3, ref f4, ref f5, ref f6, ref f7, ref errorT)) maxNumLoc = myIntParse(f2);
            if (maxNumLoc < 2) maxNumLoc = 2;
            try
            {
                using (SqlConnection conn = new SqlConnection(myConnectionString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT counterID, machineCode, S4, S5 FROM Computers WHERE PCName=@PCName AND type=2;", conn);
                    cmd.Parameters.AddWithValue("@PCName", name ?? "");
                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            id = r.GetInt32(0);
                            string oldMachineCode = r["machineCode"].ToString(), oldS4 = r["S4"].ToString(), oldS5 = r["S5"].ToString();
                            if (machineCode != "Android" && machineCode != oldMachineCode && oldMachineCode != "Android")
                                errorT = "findAndroid error: same device name, but not the same uniqueID in database. Cannot connect.";
                            if (oldS4 != "" ? ipC != "" && getArgument(oldS4, 4) != ipC : ipC != "") mustSetIP = true;
                            if (mac != getArgument(oldS5, 1)) mustSetIP = true;
                            return id.ToString();
                        }
                    }
                    int num = Convert.ToInt32(new SqlCommand("SELECT COUNT(counterID) FROM Computers WHERE type IN (2,4,5);", conn).ExecuteScalar());
                    if (num >= maxNumLoc)
                    {
                        errorT = " findAndroid error inserting Device: too many android devices! (" + num + "/" + maxNumLoc + ")";
                        return "0";
                    }
                    mustSetIP = true;
                    cmd = new SqlCommand("INSERT INTO Computers ([PCName],[machineCode],[type],[company_ID]) OUTPUT INSERTED.counterID VALUES (@PCName,@machineCode,2,@company);", conn);
                    cmd.Parameters.AddWithValue("@PCName", name ?? "");
                    cmd.Parameters.AddWithValue("@machineCode", machineCode);
                    cmd.Parameters.AddWithValue("@company", myCompanyID);
                    id = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception e)
            {
                errorT = "findAndroid " + e.Message;
            }
            return id.ToString();
        }

        // SQL Server Compact: the Access code of each method, run on the .sdf file through SQL Compact's OLE DB provider.

        private static string oleDbCE(string cs)
        {
            return "Provider=Microsoft.SQLSERVER.CE.OLEDB.4.0;" + cs.Replace("password=", "SSCE:Database Password=");
        }

        private T onCE<T>(Func<T> f)
        {
            string cs = myConnectionString;
            typeDB = 0;
            myConnectionString = oleDbCE(cs);
            try
            {
                return f();
            }
            finally
            {
                typeDB = 1;
                myConnectionString = cs;
            }
        }

        public string ConnectCE(string myPassword, string myCompany, ref string errorT)
        {
            string e = errorT, r = onCE(() => Connect(myPassword, myCompany, ref e));
            errorT = e;
            return r;
        }

        public string searchKeyCE(int id, ref string errorT)
        {
            string e = errorT, r = onCE(() => searchKey(id, ref e));
            errorT = e;
            return r;
        }

        public string changeCompanyCE(int id, string company, string password, ref string errorT)
        {
            string e = errorT, r = onCE(() => changeCompany(id, company, password, ref e));
            errorT = e;
            return r;
        }

        public bool forceCompanyCE(string company, string password, string key, ref string error)
        {
            string e = error;
            bool r = onCE(() => forceCompany(company, password, key, ref e));
            error = e;
            return r;
        }

        public string changeKeyCE(int id, string name, ref string errorT)
        {
            string e = errorT, r = onCE(() => changeKey(id, name, ref e));
            errorT = e;
            return r;
        }

        public string findCompanyRegisterPasswordCE(int myCompanyID, ref string errorT)
        {
            string e = errorT, r = onCE(() => findCompanyRegisterPassword(myCompanyID, ref e));
            errorT = e;
            return r;
        }

        public string insertPlayerPCCE(string machineCode, string nameComplet, int type, int myCompanyID, ref string errorT)
        {
            string e = errorT, r = onCE(() => insertPlayerPC(machineCode, nameComplet, type, myCompanyID, ref e));
            errorT = e;
            return r;
        }

        public string findAndroidCE(string name, string machineCode, string mac, int myCompanyID, string ipC, ref bool mustSetIP, ref string errorT)
        {
            string e = errorT;
            bool m = mustSetIP;
            string r = onCE(() => findAndroid(name, machineCode, mac, myCompanyID, ipC, ref m, ref e));
            errorT = e;
            mustSetIP = m;
            return r;
        }
    }
}
