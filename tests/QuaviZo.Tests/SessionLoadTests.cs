/*
 * Checks how a sign-in session is stored and loaded. An options row is written as SQL parameters
 * and read back, a session is zipped, unzipped and applied to an engine, a ScheduleGroups row is
 * read, and the connection string is built for SQL Server. The readers get in-memory DataTable
 * rows whose column names and types match what they query, so no database is needed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace QuaviZo.Tests
{
    /// <summary>The sign-in's session (Window1.databaseConnect): the options row, the session put in the engine, the database's catalog.</summary>
    public class SessionLoadTests
    {
        /// <summary>
        /// Moves the reader onto the first row, because readOptionsRowSQL reads the current row.
        /// Each table passed here holds one row.
        /// </summary>
        private static TVTBufOptions readRow(DataTable t)
        {
            using (DataTableReader r = t.CreateDataReader())
            {
                r.Read();
                return BraraLinLocalDatabase.readOptionsRowSQL(r);
            }
        }

        [Fact]
        public void OptionsRowIsReadIntoTvtoAndWrittenBack()
        {
            TVTBufOptions o = new TVTBufOptions { braralinLocalDir = @"C:\BraraLin" };
            o.bufVX[9] = 0x405;
            o.bufVX1[29] = -7;
            o.bufSX[0] = "admin";
            // The test expects this value to come back unchanged, commas included.
            o.bufSX[1] = "$2a$10$hash,with,commas";
            o.bufSX1[27] = "http://kiss";

            // written: @company_ID and a parameter a field; read back from a row of those columns
            DataTable t = new DataTable();
            List<System.Data.SqlClient.SqlParameter> p = BraraLinLocalDatabase.optionsParametersSQL(4, o).ToList();
            Assert.Equal(4, p.Single(x => x.ParameterName == "@company_ID").Value);
            // Each parameter becomes a column named without its @ and typed by its value. The
            // values fill the one row, so the reader sees what a row written with these parameters
            // would hold.
            foreach (var x in p) t.Columns.Add(x.ParameterName.TrimStart('@'), x.Value.GetType());
            t.Rows.Add(p.Select(x => x.Value).ToArray());
            TVTBufOptions back = readRow(t);
            Assert.Equal(0x405, back.bufVX[9]);
            Assert.Equal(-7, back.bufVX1[29]);
            Assert.Equal("admin", back.bufSX[0]);
            Assert.Equal("$2a$10$hash,with,commas", back.bufSX[1]);
            Assert.Equal("http://kiss", back.bufSX1[27]);
            Assert.Equal(@"C:\BraraLin", back.braralinLocalDir);
            // bufSX[2] was never set and comes back as an empty string, not null.
            Assert.Equal("", back.bufSX[2]);

            // a row of other columns (bufMemo1) or without a field's column leaves the defaults
            t = new DataTable();
            t.Columns.Add("company_ID", typeof(int));
            t.Columns.Add("bufMemo1", typeof(string));
            t.Columns.Add("BUFSX", typeof(string));
            // The test expects the upper-case BUFSX column holding "1,hash" to give bufSX[1] ==
            // "hash". Fields without a column keep 0 and "".
            t.Rows.Add(4, "memo", "1,hash");
            back = readRow(t);
            Assert.Equal("hash", back.bufSX[1]);
            Assert.Equal(0, back.bufVX[9]);
            Assert.Equal("", back.braralinLocalDir);
        }

        [Fact]
        public void ServerSessionFillsTheEngineAndOpensNoLicenceFeature()
        {
            // The engine starts with bufVX[3] = 2, while the sent options carry 16 | 0x4000000
            // there. This shows which option values apply copies and which it keeps.
            masterTVTClass tvt = new masterTELREVEXClass { debugFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "qz-session-log.txt") };
            tvt.tvt.tvto.bufVX[3] = 2;
            TVTBufOptions row = new TVTBufOptions();
            row.bufVX[3] = 16 | 0x4000000;
            row.bufVX[12] = 0x7F00FF00;
            row.bufSX[0] = "admin";
            TVTSession sent = new TVTSession
            {
                companyID = 4, options = row,
                users = new List<TVTUser> { new TVTUser { Compteur = 1, Name = "bob", rightString = "49,1" } },
                medias = new List<MediaItems> { new MediaItems { compteur = 3, name = "clip", paramSEI = "13,1¤30,1:2" } },
                levels = new List<ScheduleLevels> { new ScheduleLevels { compteur = 2, name = "Lobby" } },
                groups = new List<ScheduleGroups> { new ScheduleGroups { compteur = 5, _name = "Morning", paramSEI = "1,8" } }
            };

            // the server's answer as the client reads it, then put in the engine
            TVTSession got = TVTSession.fromZip(tvt, tvt.zipString(xmlSerial.saveToString(sent)));
            // After apply, the company, users, media, bufSX[0] and bufVX[12] come from the
            // session, but bufVX[3] stays at the engine's 2.
            got.apply(tvt);
            Assert.Equal(4, tvt.myCompanyID);
            Assert.Equal("bob", tvt.tvt.TVTUserL.Single().Name);
            Assert.Equal("admin", tvt.tvt.tvto.bufSX[0]);
            Assert.Equal(0x7F00FF00, tvt.tvt.tvto.bufVX[12]);
            Assert.Equal(2, tvt.tvt.tvto.bufVX[3]);
            MediaItems m = tvt.tvt.list_mil.Single();
            // The media's paramSEI "13,1¤30,1:2" is expected to give _logoOn 1 and a single right
            // of 2.
            Assert.Equal(1, m._logoOn);
            Assert.Equal(2, m.slRightL.Single()._right);
            Assert.Equal("Lobby", got.levels.Single().name);
            Assert.Equal("Morning", got.groups.Single().name);
            // The group's paramSEI "1,8" is expected to yield Flags 8, and its _name reads back
            // through name.
            Assert.Equal(8, got.groups.Single().Flags);

            // a session not read: nobody to sign in, no media, the options as they were
            new TVTSession().apply(tvt);
            Assert.Empty(tvt.tvt.TVTUserL);
            Assert.Empty(tvt.tvt.list_mil);
            Assert.Equal("admin", tvt.tvt.tvto.bufSX[0]);
            // fromZip given null returns null rather than throwing.
            Assert.Null(TVTSession.fromZip(tvt, null));
        }

        [Fact]
        public void ScheduleGroupsRowKeepsItsNameDurationAndFlags()
        {
            DataTable t = new DataTable();
            t.Columns.Add("compteur", typeof(int));
            t.Columns.Add("name", typeof(string));
            t.Columns.Add("duration", typeof(int));
            t.Columns.Add("paramSEI", typeof(string));
            t.Columns.Add("level", typeof(int));
            t.Rows.Add(5, "Morning", 90, "1,8", 0);
            using (DataTableReader r = t.CreateDataReader())
            {
                r.Read();
                ScheduleGroups g = BraraLinLocalDatabase.readScheduleGroupsSQL(r);
                Assert.Equal("Morning", g.name);
                Assert.Equal(90, g.duration);
                Assert.Equal(8, g.Flags);
            }
        }

        [Fact]
        public void SqlServerCatalogIsTheOneTheSetUpCreates()
        {
            masterTVTClass tvt = new masterTVTClass { typeDB = 2, sqlPrefix = "acme" };
            // With typeDB 2 the catalog is the prefix, an underscore and BraraLin, so "acme" gives
            // acme_BraraLin. An empty prefix drops the underscore.
            Assert.EndsWith("Initial Catalog = acme_BraraLin", new BraraLinLocalDatabase(tvt, "127.0.0.1", "TVTS").myConnectionString);
            tvt.sqlPrefix = "";
            Assert.EndsWith("Initial Catalog = BraraLin", new BraraLinLocalDatabase(tvt, "127.0.0.1", "TVTS").myConnectionString);
        }
    }
}
