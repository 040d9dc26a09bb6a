/*
 * Handles Visioscreen commands that arrive as a TVTAwesomiumParams bag and hands the same bag
 * back, with command1 set to "OK" or an "Error: ..." text and any result placed in var1 or
 * command2. visioscreenTechniciens reads var1 to create, delete or update EveryWhereTechnicien
 * records after checking the caller's rights and that both named users are reachable.
 * visioscreenDemand reads var1 to pick one of five demand handlers. The other methods find or
 * create a per-user media folder, build a pie chart of active playlist entries by category from a
 * database XML file, and list files under fixed media items. Every method catches its exceptions
 * and logs them through AjouteDebug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using System.IO;
using DorvoMex.Models;
using QuaviZo.sources;
using System.Globalization;
using System.Threading.Tasks;

namespace DorvoMex.Controllers
{
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// Creates a technician assignment from var2 (technician user id), var3 (level user id) and
        /// the dates in command2 and command3. On success it puts the new record's compteur in
        /// var1, overwriting the action code that the dispatcher read from it. The checks run in a
        /// fixed order and each has its own error text, so the first one that fails decides the
        /// message: missing ids, caller rights, date order, user lookups, reachability, then the
        /// company user list.
        /// </summary>
        TVTAwesomiumParams visioscreenTechniciensNew(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                CultureInfo myCInfo = new CultureInfo("fr-FR");
                int technicienId = tvtParams.var2;
                int userLevelId = tvtParams.var3;
                // ParseExact with fr-FR accepts only day, month, then four-digit year separated by
                // slashes. Any other shape throws, and the catch answers "Error: bad datas".
                DateTime startDate = DateTime.ParseExact(tvtParams.command2, "dd/MM/yyyy", myCInfo);
                DateTime endDate = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", myCInfo);

                // A zero id means the parameter was not sent. This check runs after date parsing,
                // so a malformed date wins over missing ids and gives "Error: bad datas".
                if (technicienId == 0 || userLevelId == 0 )
                {
                    tvtParams.command1 = "Error: missing parameters";
                    return tvtParams;
                }

                // The call is refused if any one of three things holds: the level user is the
                // caller, the caller's rights entry 41 is zero, or the caller's Admin value is
                // nonzero.
                if (( userLevelId == v.tvtUser.Compteur || v.tvtUser.R.rights[41] == 0 )  ||  v.tvtUser.Admin != 0)
                {
                    tvtParams.command1 = "Error: not authorized";
                    return tvtParams;
                }

                // Equal start and end dates are refused too, so the period must span at least one
                // day.
                if (startDate >= endDate)
                {
                    tvtParams.command1 = "Error: bad dates2";
                    return tvtParams;
                }

                TVTUser tvtUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(technicienId);
                if (tvtUser == null)
                {
                    tvtParams.command1 = "Error: not authorized1";
                    return tvtParams;
                }
                // putArgument is called on each loaded user before the name and access helpers
                // below use it.
                tvtUser.putArgument();

                TVTUser tvtUserLevelParent = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userLevelId);
                if (tvtUserLevelParent == null)
                {
                    tvtParams.command1 = "Error: not authorized2";
                    return tvtParams;
                }
                tvtUserLevelParent.putArgument();

                // The technician and the level user must each pass verifieSiUserEstAccessible for
                // the caller. The two checks have distinct messages (3 and 4), so the answer shows
                // which user failed.
                if (!verifieSiUserEstAccessible(v, tvtUser))
                {
                    tvtParams.command1 = "Error: not authorized3";
                    return tvtParams;
                }
                if (!verifieSiUserEstAccessible(v, tvtUserLevelParent))
                {
                    tvtParams.command1 = "Error: not authorized4";
                    return tvtParams;
                }

                // The whole company user list is loaded once and passed to getFullUserName2 for
                // both names. A null or empty list stops the creation.
                List<TVTUser> tvtUsers = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 0);
                if (tvtUsers == null || tvtUsers.Count == 0)
                {
                    tvtParams.command1 = "Error: not authorized5";
                    return tvtParams;
                }

                EveryWhereTechnicien technicien = new EveryWhereTechnicien();
                technicien.TechnicienId = technicienId;
                technicien.TechnicienFullName = getFullUserName2(v, tvtUser, tvtUsers);
                technicien.userLevelId = userLevelId;
                technicien.userLevelName = getFullUserName2(v, tvtUserLevelParent, tvtUsers);
                // Created and LastUpdated both get the current UTC time and the caller's Compteur
                // and Name, so a new record starts as created and last touched by the caller.
                technicien.Created = DateTime.UtcNow;
                technicien.CreatedId = v.tvtUser.Compteur;
                technicien.CreatedName = v.tvtUser.Name;
                technicien.LastUpdated = DateTime.UtcNow;
                technicien.LastUpdatedId = v.tvtUser.Compteur;
                technicien.LastUpdatedName = v.tvtUser.Name;
                technicien.StartDate = startDate;
                technicien.EndDate = endDate;

                // The add call returns the stored record, and that record's compteur is what the
                // client receives. A null result is reported as a creation error.
                technicien = v.myTVTHelper.TVT.tvtEVW.EveryWhereTechnicienAddSQL( technicien);

                if (technicien == null)
                {
                    tvtParams.command1 = "Error: cannot create EveryWhereTechnicien";
                    return tvtParams;
                }

                AjouteDebug("visioscreenTechniciensNew res=" + SerializeObject(technicien));

                tvtParams.var1 = technicien.compteur;

                tvtParams.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenTechniciensNew Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: bad datas";
            }
            return tvtParams;
        }
        /// <summary>
        /// Deletes technician records named by var4 and by a comma-separated id list in command1;
        /// command1 is then overwritten with the status. Example: var4=5 and command1 "3,0,7" give
        /// ids 5, 3 and 7, because zero and negative entries are dropped. A non-numeric or empty
        /// entry, as in "3,a" or "3,", makes int.Parse throw, so the call answers "Error:
        /// exception" before anything is deleted. Duplicates are not removed, so an id listed twice
        /// is processed twice.
        /// </summary>
        TVTAwesomiumParams visioscreenTechniciensDelete(myViewBag v, TVTAwesomiumParams tvtParams)
        { 
            try
            {
                CultureInfo myCInfo = new CultureInfo("fr-FR");
                int technicienId = tvtParams.var4;
                List<int> ids = new List<int>();

                if (technicienId != 0)
                {
                    ids.Add(technicienId);
                }

                if (tvtParams.command1 != null && tvtParams.command1 != "")
                {
                    List<string> ids1 = tvtParams.command1.Split(',').ToList();

                    if (ids1 != null && ids1.Count > 0)
                    {
                        for (int i = 0; i < ids1.Count; i++)
                        {
                            int x = int.Parse(ids1[i]);
                            if (x > 0)
                            {
                                ids.Add(x);
                            }
                        }

                    }
                }

                // When neither var4 nor command1 yields an id, nothing is looked up.
                if (ids.Count == 0)
                {
                    tvtParams.command1 = "Error: missing parameters";
                    return tvtParams;
                }

                AjouteDebug("visioscreenTechniciensDelete count=" + ids.Count);

                for (int j = 0; j < ids.Count; j++)
                {
                    technicienId = ids[j];
                    AjouteDebug("visioscreenTechniciensDelete id=" + technicienId);

                    // Each id is first looked up with the arguments "" and 3 and is deleted only
                    // if exactly one record comes back. Otherwise the id is skipped with a log
                    // line and the loop goes on, so the answer is still "OK" even when some ids
                    // were not found.
                    List<EveryWhereTechnicien> techniciens = v.myTVTHelper.TVT.tvtEVW.getEveryWhereTechnicienSQL(technicienId, "", 3);

                    if (techniciens != null && techniciens.Count == 1)
                    {
                        v.myTVTHelper.TVT.tvtEVW.EveryWhereTechnicienDeleteSQL(technicienId);

                    }
                    else
                    {
                        AjouteDebug("visioscreenTechniciensDelete cannot get etl");
                    }
                }


                tvtParams.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenTechniciensDelete Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Rewrites an existing record chosen by var4 with the technician (var2), the level user
        /// (var3) and the dates (command2, command3). It keeps the record's Created fields and
        /// stamps LastUpdated with the caller. It runs the same checks with the same messages as
        /// the create path, and it also refuses a zero var4 as not authorized and requires the
        /// lookup to return exactly one record.
        /// </summary>
        TVTAwesomiumParams visioscreenTechniciensUpdate(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                CultureInfo myCInfo = new CultureInfo("fr-FR");
                int technicienId = tvtParams.var4;
                int userId = tvtParams.var2;
                int levelId = tvtParams.var3;
                DateTime startDate = DateTime.ParseExact(tvtParams.command2, "dd/MM/yyyy", myCInfo);
                DateTime endDate = DateTime.ParseExact(tvtParams.command3, "dd/MM/yyyy", myCInfo);
                if (userId == 0 || levelId == 0)
                {
                    tvtParams.command1 = "Error: missing parameters";
                    return tvtParams;
                }

                if (( levelId == v.tvtUser.Compteur || v.tvtUser.R.rights[41] == 0 )  || v.tvtUser.Admin != 0  || technicienId == 0 )
                {
                    tvtParams.command1 = "Error: not authorized";
                    return tvtParams;
                }

                if (startDate >= endDate)
                {
                    tvtParams.command1 = "Error: bad dates2";
                    return tvtParams;
                }

                TVTUser tvtUser = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(userId);
                if (tvtUser == null)
                {
                    tvtParams.command1 = "Error: not authorized1";
                    return tvtParams;
                }
                tvtUser.putArgument();

                TVTUser tvtUserLevelParent = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(levelId);
                if (tvtUserLevelParent == null)
                {
                    tvtParams.command1 = "Error: not authorized2";
                    return tvtParams;
                }
                tvtUserLevelParent.putArgument();

                if (!verifieSiUserEstAccessible(v, tvtUser))
                {
                    tvtParams.command1 = "Error: not authorized3";
                    return tvtParams;
                }
                if (!verifieSiUserEstAccessible(v, tvtUserLevelParent))
                {
                    tvtParams.command1 = "Error: not authorized4";
                    return tvtParams;
                }

                // The existing record is fetched, not rebuilt, so any field not set below keeps
                // its stored value.
                List<EveryWhereTechnicien> technicien1 = v.myTVTHelper.TVT.tvtEVW.getEveryWhereTechnicienSQL(technicienId, "", 3);
                if( technicien1 == null || technicien1.Count != 1 )
                {
                    tvtParams.command1 = "Error: nothing found";
                    return tvtParams;
                }

                List<TVTUser> tvtUsers = v.myTVTHelper.TVT.tvtEVW.getTVTUserListSQL(v.myTVTHelper.TVT.myCompanyID, false, 0, 0);
                if (tvtUsers == null || tvtUsers.Count == 0)
                {
                    tvtParams.command1 = "Error: not authorized5";
                    return tvtParams;
                }

                EveryWhereTechnicien technicien = technicien1[0];
                technicien.TechnicienId = userId;
                technicien.TechnicienFullName = getFullUserName2(v, tvtUser, tvtUsers);
                technicien.userLevelId = levelId;
                technicien.userLevelName = getFullUserName2(v, tvtUserLevelParent, tvtUsers);
                technicien.LastUpdated = DateTime.UtcNow;
                technicien.LastUpdatedId = v.tvtUser.Compteur;
                technicien.LastUpdatedName = v.tvtUser.Name;
                technicien.StartDate = startDate;
                technicien.EndDate = endDate;

                // The update returns the stored record, and var1 then carries its compteur. A null
                // result is reported as "cannot update demand".
                technicien = v.myTVTHelper.TVT.tvtEVW.EveryWhereTechnicienUpdateSQL( technicien);

                if (technicien == null)
                {
                    tvtParams.command1 = "Error: cannot update demand";
                    return tvtParams;
                }

                AjouteDebug("visioscreenTechniciensUpdate res=" + SerializeObject(technicien));

                tvtParams.var1 = technicien.compteur;

                tvtParams.command1 = "OK";
            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenTechniciensUpdate Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Chooses the technician action from var1: 1 creates, 2 deletes, 3 updates. Any other
        /// value answers plain "Error" with the bag otherwise unchanged.
        /// </summary>
        TVTAwesomiumParams visioscreenTechniciens(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                switch (tvtParams.var1)
                {
                    case 1:
                        return visioscreenTechniciensNew(v, tvtParams);
                    case 2:
                        return visioscreenTechniciensDelete(v, tvtParams);
                    case 3:
                        return visioscreenTechniciensUpdate(v, tvtParams);
                }
                tvtParams.command1 = "Error";

            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenDemand Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Async dispatcher for demands. var1 values 1 to 5 select new, delete, add answer, update
        /// and answer update. Delete is the only synchronous handler, so its result is returned
        /// without await. Unknown codes answer "Error".
        /// </summary>
        async Task< TVTAwesomiumParams> visioscreenDemand(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                switch (tvtParams.var1)
                {
                    case 1:
                        return await visioscreenDemandNew(v, tvtParams);
                    case 2:
                        return visioscreenDemandDelete(v, tvtParams);
                    case 3:
                        return await visioscreenDemandAddAnswer(v, tvtParams);
                    case 4:
                        return await visioscreenDemandUpdate(v, tvtParams);
                    case 5:
                        return await visioscreenDemandAnswerUpdate(v, tvtParams);
                }
                tvtParams.command1 = "Error";

            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenDemand Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Returns in var1 the media item id of the folder "videos\_users\" followed by var2,
        /// creating that folder when it is missing. It looks the folder up by name first. Only when
        /// that gives 0 does it look up the parent "videos\_users", creating the parent under the
        /// company's root media item if it is absent, and then create the user folder under it.
        /// </summary>
        TVTAwesomiumParams getUserMediaDirectoryID(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int userId = tvtParams.var2;
                if ( userId == 0 )
                {
                    tvtParams.command1 = "Error: missing parameters";
                    return tvtParams;
                }

                string uit = "videos\\_users\\" + userId;

                // creeTousDirectory gets a path that ends in a file name inside the user folder.
                // The log line that follows records that same path.
                string filename = mediasDir + "\\" + uit + "\\toto.xml";
                creeTousDirectory(filename);

                AjouteDebug("getUserMediaDirectoryID should have created " + filename);

                // A result of 0 is treated as not found here and starts the creation branch.
                int userDirectoryId = getIDFromName(v, uit);

                if (userDirectoryId == 0)
                {
                    AjouteDebug("getUserMediaDirectoryID must create user directory");

                    string uitRoot = "videos\\_users";
                    int userRootDirectoryId = getIDFromName(v, uitRoot);
                    if (userRootDirectoryId == 0)
                    {
                        AjouteDebug("getUserMediaDirectoryID must create head user Directory");

                        // The parent is created under the company's root media item fetched with
                        // type 1. The same 1 is passed to createMediaItemsDirectory for both new
                        // folders.
                        int companyVideosPath1 = v.myTVTHelper.TVT.tvtEVW.getRootMediaItemIDSQL(v.myTVTHelper.TVT.myCompanyID, 1);
                        userRootDirectoryId = v.myTVTHelper.createMediaItemsDirectory(companyVideosPath1, 1, "_users", false);
                    }
                    // "missing parameters1" means the parent folder still has no id. "missing
                    // parameters2" below means the user folder could not be obtained.
                    if (userRootDirectoryId == 0)
                    {
                        tvtParams.command1 = "Error: missing parameters1";
                        return tvtParams;
                    }

                    userDirectoryId = v.myTVTHelper.createMediaItemsDirectory(userRootDirectoryId, 1, userId.ToString(), false);
                }
                if (userDirectoryId == 0)
                {
                    tvtParams.command1 = "Error: missing parameters2";
                    return tvtParams;
                }

                AjouteDebug("getUserMediaDirectoryID user directoryId=" + userDirectoryId);
                tvtParams.command1 = "OK";
                tvtParams.var1 = userDirectoryId;

            }
            catch (Exception e)
            {
                AjouteDebug("getUserMediaDirectoryID Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Returns 1 as soon as the current local time breaks one of the rules that prendConditions
        /// parses from cond, and 0 otherwise. A null parse result or an exception also gives 0.
        /// Times of day are compared in minutes since midnight: at 14:05, tx is 14*60+5 = 845, so a
        /// start st of 900 fails and an end et of 840 fails. A zero st or et, a date equal to the
        /// default d0, or a zero jj turns that rule off.
        /// </summary>
        int verifieConditions(myViewBag v, string cond)
        {
            try
            {
                QuaviZo.sources.timeConditions cx = prendConditions(v, cond);

                if (cx != null)
                {
                    DateTime dx = System.DateTime.Now;
                    int tx = dx.Hour * 60 + dx.Minute;
                    if (cx.st != 0)
                    {
                        if (tx < cx.st)
                        {
                            return 1;
                        }
                    }
                    if (cx.et != 0)
                    {
                        if (tx > cx.et)
                        {
                            return 1;
                        }
                    }

                    DateTime d0 = new DateTime(2000, 01, 01);

                    if (cx.sd != d0)
                    {
                        if (dx < cx.sd)
                        {
                            return 1;
                        }
                    }
                    if (cx.ed != d0)
                    {
                        if (dx > cx.ed)
                        {
                            return 1;
                        }
                    }

                    if (cx.jj != 0)
                    {
                        // DayOfWeek casts to 0 for Sunday through 6 for Saturday, and that number
                        // indexes days directly.
                        int d1 = (int)dx.DayOfWeek;
                        if (!cx.days[d1])
                        {
                            return 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("verifieConditions for " + cond + "  Exception error:" + ex.Message.ToString());
            }
            return 0; //OK
        }
        /// <summary>
        /// Counts the rows of a playlist XML file that are active and allowed right now. Field 8
        /// must read "true" in any letter case. Field 5 must be empty or, with trailing commas
        /// trimmed, pass verifieConditions. Example: three rows with field 8 set to true, false and
        /// TRUE, and field 5 set to empty, anything, and a time window closed now, give 1. A
        /// missing or unloadable file, fewer than two fields or no rows give 0. An exception
        /// partway through keeps the count reached so far.
        /// </summary>
        int getCountForValidRecod(myViewBag v, string filename)
        {
            int res = 0;
            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    AjouteDebug(" getCountForValidRecod cannot find it");
                    return 0; ;
                }

                QuaviZo.sources.myXML myXmldoc = new QuaviZo.sources.myXML();
                myXmldoc = myXmldoc.loadMyXML(filename);

                if (myXmldoc == null)
                {
                    AjouteDebug(" getCountForValidRecod cannot load " + filename);
                    return 0; ;
                }

                if (myXmldoc.fields == null || myXmldoc.fields.Count < 2 || myXmldoc.fields[0].records == null || myXmldoc.fields[0].records.Count == 0)
                {
                    AjouteDebug(" getCountForValidRecod nothing in " + filename);
                    return 0;
                }

                AjouteDebug(" getCountForValidRecod loading " + filename + " count=" + myXmldoc.fields[0].records.Count);

                // The row count comes from field 0, and fields 5 and 8 are read at the same row
                // index j.
                for (int j = 0; j < myXmldoc.fields[0].records.Count; j++)
                {
                    string isactive = myXmldoc.fields[8].records[j].val.ToLower();

                    if (isactive == "true")
                    {
                        string conditions = myXmldoc.fields[5].records[j].val;
                        if (conditions != "")
                        {
                            int r1 = verifieConditions(v, conditions.TrimEnd(','));

                            if (r1 == 0)
                            {
                                res++;
                            }
                        }
                        else
                        {
                            res++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AjouteDebug(" getCountForValidRecod Exception error:" + e.Message.ToString());
            }

            AjouteDebug(" getCountForValidRecod count=" + res);
            return res;
        }
        /// <summary>
        /// Builds a one-pie chart for the database file named by media item var1. Each row whose
        /// field 10 starts with "Playlist : " points, through field 9, to a playlist whose valid
        /// rows are added to the news, promotions or generic totals. The totals become whole
        /// percentages, and a fourth "Annonceurs" slice is always 0. The chart is returned as
        /// base64 of indented UTF-8 JSON in command2, with command1 set to "OK". If access fails,
        /// the file is missing or unloadable, or the table is empty, the method returns null
        /// instead of tvtParams.
        /// </summary>
        TVTAwesomiumParams visioscreenPlaylistPieChart(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                int userDirectroyId = tvtParams.var1;

                string name11 = getFullMediaItemName1(v, userDirectroyId, "");
                name11 = name11.TrimEnd('\\');

                // Access is checked on the resolved name before the file path is built from it
                // under mediasDir\misc\databases.
                if (verifyIfUserCanAccessMedia(v, name11, 5, true, null, true) == null)
                {
                    AjouteDebug("visioscreenPlaylistPieChart error0 " + name11);
                    return null;
                }

                string filename = mediasDir + "\\misc\\databases\\" + name11;
                AjouteDebug("handleCommandSpecialType16 filename=" + filename);

                if (!System.IO.File.Exists(filename) )
                {
                    AjouteDebug("visioscreenPlaylistPieChart cannot find it");
                    return null;
                }

                QuaviZo.sources.myXML myXmldoc = new QuaviZo.sources.myXML();
                myXmldoc = myXmldoc.loadMyXML(filename);

                if( myXmldoc == null)
                {
                    AjouteDebug("visioscreenPlaylistPieChart cannot load " + filename);
                    return null;
                }

                if (myXmldoc.fields == null || myXmldoc.fields.Count < 2 || myXmldoc.fields[0].records == null || myXmldoc.fields[0].records.Count ==0)
                {
                    AjouteDebug("visioscreenPlaylistPieChart nothing in " + filename);
                    return null ;
                }

                int actuc = 0;
                int promoc = 0;
                int genc = 0;

                for (int j = 0; j < myXmldoc.fields[0].records.Count; j++)
                {
                    AjouteDebug("visioscreenPlaylistPieChart val=" + myXmldoc.fields[10].records[j].val);
                    if (myXmldoc.fields[10].records[j].val.StartsWith("Playlist : "))
                    {

                        // pname is the local disk path used to read the playlist. pname1 is a
                        // lowercased copy with forward slashes, used only for matching, so paths
                        // in mixed case or with backslashes still match.
                        string pname = getLocalPath(mediasDir, myXmldoc.fields[9].records[j].val);

                        string pname1 = myXmldoc.fields[9].records[j].val.ToLower().Replace('\\', '/');

                        AjouteDebug("visioscreenPlaylistPieChart name=" + pname1 + " Playlist : found " + pname);

                        // Only paths containing "automatiques" or "_rubriques" are counted. The
                        // three category tests are separate ifs, so a path matching two of them
                        // adds its count to both totals. A path matching none is logged and
                        // ignored.
                        if (pname1.Contains("automatiques") || pname1.Contains("_rubriques"))
                        {
                           bool cat = false;

                            if (pname1.Contains("/actualites/") || pname1.Contains("/actualites_de_la_semaine/"))
                            {
                                //semaine
                                AjouteDebug("visioscreenPlaylistPieChart semaine");

                                actuc += getCountForValidRecod(v, pname);

                                cat = true;

                            }
                            if (pname1.Contains("/promotions/"))
                            {
                                //promo
                                AjouteDebug("visioscreenPlaylistPieChar promotion");

                                promoc += getCountForValidRecod(v, pname);

                                cat = true;

                            }
                            if (pname1.Contains("/generiques/") || pname1.Contains("/publications_generiques/"))
                            {
                                //generique
                                AjouteDebug("visioscreenPlaylistPieChart generique");

                                genc += getCountForValidRecod(v, pname);

                                cat = true;

                            }
                            if (!cat)
                            {
                                AjouteDebug("visioscreenPlaylistPieChart automatiques  is found but no category found!!!!");
                            }
                        }
                    }
                }

                AjouteDebug("visioscreenPlaylistPieChart actualites=" + actuc + " promotions=" + promoc + " generiques=" + genc);

                // Percentages are truncated, not rounded. With 1, 1 and 1 valid rows the total is
                // 3, so each share is 33.33 and is stored as 33, and the slices add up to 99. A
                // zero total takes the first branch, which avoids dividing by zero.
                int totalc = actuc + promoc + genc;
                DateTime now = DateTime.Now;
                CultureInfo enUS = new CultureInfo("fr-FR");

                // The pie is named with the current local date written in French as weekday, day
                // and month, with no year.
                string date = DateTime.Now.ToString("dddd d MMMM", enUS);

                visioPieChartHead visioPieChartHead = new visioPieChartHead();

                visioPieChart piechart = null;
                visioPieChartElt juice = null;

                // databaseId echoes var2 unchanged; var2 plays no part in finding the file.
                visioPieChartHead.databaseId = tvtParams.var2;

                if (totalc == 0)
                {

                    piechart = new visioPieChart();
                    piechart.name = date;

                    juice = new visioPieChartElt();
                    juice.name = "Actualités";
                    juice.pc = 0;
                    piechart.elts.Add(juice);


                    juice = new visioPieChartElt();
                    juice.name = "Promotions";
                    juice.pc = 0;
                    piechart.elts.Add(juice);

                    juice = new visioPieChartElt();
                    juice.name = "Com Génériques";
                    juice.pc = 0;
                    piechart.elts.Add(juice);

                    juice = new visioPieChartElt();
                    juice.name = "Annonceurs";
                    juice.pc = 0;
                    piechart.elts.Add(juice);

                    visioPieChartHead.pies.Add(piechart);
                }
                else
                {

                    float fact =  (float)actuc / (float)totalc * 100.0f;
                    float fpromo = (float)promoc / (float)totalc * 100.0f;
                    float fgen = (float)genc / (float)totalc * 100.0f;

                    actuc = (int)fact;
                    promoc = (int)fpromo;
                    genc = (int)fgen;
                    piechart = new visioPieChart();
                    piechart.name = date;

                    juice = new visioPieChartElt();
                    juice.name = "Actualités";
                    juice.pc = actuc;
                    piechart.elts.Add(juice);


                    juice = new visioPieChartElt();
                    juice.name = "Promotions";
                    juice.pc = promoc;
                    piechart.elts.Add(juice);

                    juice = new visioPieChartElt();
                    juice.name = "Com Génériques";
                    juice.pc = genc;
                    piechart.elts.Add(juice);

                    juice = new visioPieChartElt();
                    juice.name = "Annonceurs";
                    juice.pc = 0;
                    piechart.elts.Add(juice);

                    visioPieChartHead.pies.Add(piechart );
                }

                tvtParams.command1 = "OK";

                string json = Newtonsoft.Json.JsonConvert.SerializeObject(visioPieChartHead, Newtonsoft.Json.Formatting.Indented);
                AjouteDebug("visioscreenPlaylistPieChart json" + json);
                var postDataBytes = Encoding.UTF8.GetBytes(json);

                // The JSON travels base64-encoded in command2, so the accented slice names are
                // carried as plain ASCII.
                tvtParams.command2 = Convert.ToBase64String(postDataBytes);

                AjouteDebug("visioscreenPlaylistPieChart command2" + tvtParams.command2);


            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenPlaylistPieChart Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
        /// <summary>
        /// Returns one "directory;file" line ending in CRLF for each file among the children that
        /// getAllChildMedias gives for media item id. Example: a full name "videos\clips\v.mp4\" is
        /// trimmed to "videos\clips\v.mp4" and produces "videos\clips;v.mp4". An unknown id or a
        /// null child list gives an empty string, and an exception keeps the lines built so far.
        /// </summary>
        string visioscreenGetList1(myViewBag v, int id)
        {
            string res = "";
            int resCount = 0;
            try
            {
                string name11 = getFullMediaItemName1(v, id, "");
                    QuaviZo.sources.MediaItems myMediaItem;

                    myMediaItem = v.myTVTHelper.TVT.tvtEVW.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                    if (myMediaItem == null)
                    {
                        AjouteDebug("visioscreenGetList user cannot mi=null for  id=" + id + " for user " + v.tvtUser.email);
                        return "";
                    }

                    myMediaItem.putArgument();

                    List<MediaItems> mis = v.myTVTHelper.getAllChildMedias(myMediaItem, null);

                    if (mis == null)
                    {
                        AjouteDebug("visioscreenGetList no child");
                        return "";
                    }

                    List<getAllMediasFromLevelItem> mlis = new List<getAllMediasFromLevelItem>();

                    AjouteDebug("visioscreenGetList marque=" + name11 + " id=" + id + " total Count=" + mis.Count);

                    for (int i = 0; i < mis.Count; i++)
                    {
                        MediaItems mi1 = mis[i];
                        string name2 = mi1.name.ToLower();
                        AjouteDebug("visioscreenGetList name=" + name2);

                        // Folders and other children that are not files add no line.
                        if (mi1.dirType == TVTConst.mediaItemDirType.file)
                        {
                            string mn = getFullMediaItemName1(v, mi1.compteur, "");
                            mn = mn.TrimEnd(new char[] { '\\' });
                            string fn = Path.GetFileName(mn);
                            mn = Path.GetDirectoryName(mn);

                            res += mn + ";" + fn + "\r\n";
                            resCount++;
                        }
                    }
            }
            catch (Exception ex)
            {
                AjouteDebug("visioscreenGetListException error:" + ex.Message.ToString());
            }
            return res;
        }
        /// <summary>
        /// Concatenates the listings of four fixed media items in call order and logs the
        /// accumulated text after each call.
        /// </summary>
        TVTAwesomiumParams visioscreenGetList(myViewBag v, TVTAwesomiumParams tvtParams)
        {
            try
            {
                AjouteDebug("visioscreenGetList\r\n P1");

                string res = "";
                res += visioscreenGetList1(v, 13296);
                AjouteDebug("visioscreenGetList1\r\n" + res);
                res += visioscreenGetList1(v, 432382);
                AjouteDebug("visioscreenGetList2\r\n" + res);
                res += visioscreenGetList1(v, 442915);
                AjouteDebug("visioscreenGetList3\r\n" + res);
                res += visioscreenGetList1(v, 497273);
                AjouteDebug("visioscreenGetList4\r\n" + res);
                
            }
            catch (Exception e)
            {
                AjouteDebug("visioscreenGetLi Exception error:" + e.Message.ToString());
                tvtParams.command1 = "Error: exception";
            }
            return tvtParams;
        }
    }
}
