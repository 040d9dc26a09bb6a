using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using DorvoMex.Models;
using Newtonsoft.Json;
using QuaviZo.Helper;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>
    /// The other handlers genericCommand and genericCommand2 dispatch to, in the answer form of
    /// the first ones: command1 "OK" or an error text, ids in var1/var2, lists as Base64 of their
    /// JSON in command2. An outside service is reached at the URL of its settings file under
    /// BraraLinDir\prive (the way mail.xml and coffres.xml are kept).
    /// </summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>The value of column MulticastParamsField of a database: a record's multicast parameters (Base64 of a TVTAwesomiumParams).</summary>
        private const int MulticastParamsField = 13;

        /// <summary>The settings of an outside service: BraraLinDir\prive\{name}.xml (command1 its URL); null when there are none.</summary>
        private GeneralParams outsideSettings(string name)
        {
            GeneralParams gp = xmlSerial.load<GeneralParams>(BraraLinDir + "\\prive\\" + name + ".xml");
            return gp == null || string.IsNullOrEmpty(gp.command1) ? null : gp;
        }

        /// <summary>Hands a job to the scanner: BraraLinDir\prive\dotNET\QuaviZoScanner\jobs\{prefix}_n.xml (n the first free); its file, null when it cannot be written.</summary>
        private string writeScannerJob(string prefix, GeneralParams gp)
        {
            string jobs = BraraLinDir + "\\prive\\dotNET\\QuaviZoScanner\\jobs\\";
            int n = 1;
            while (File.Exists(jobs + prefix + "_" + n + ".xml")) n++;
            creeTousDirectory(jobs + prefix + "_" + n + ".xml");
            if (xmlSerial.save(gp, jobs + prefix + "_" + n + ".xml")) return jobs + prefix + "_" + n + ".xml";
            AjouteDebug("writeScannerJob cannot write " + jobs + prefix + "_" + n + ".xml");
            return null;
        }

        private static T fromBase64Json<T>(string s) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(s ?? "")));
            }
            catch (Exception e) when (e is FormatException || e is JsonException)
            {
                return null;
            }
        }

        // ---------------------------------------------------------------- databases (myXML)

        /// <summary>The folder of database directory id (below misc\Databases, ending with a backslash), null when the caller may not reach it.</summary>
        private string databaseDir(myViewBag v, int id)
        {
            MediaItems mi = getAccessibleMediaItem(v, id);
            if (mi == null || mi.type != 5 || mi.dirType != TVTConst.mediaItemDirType.directory) return null;
            return mediasDir + "\\misc\\Databases\\" + getFullMediaItemName1(v, id);
        }

        /// <summary>The index of the record whose first column is id, -1 when there is none.</summary>
        private static int recordIndex(myXML x, int id)
        {
            if (x == null || x.fields.Count == 0) return -1;
            return x.fields[0].records.FindIndex(r => r.val == id.ToString());
        }

        /// <summary>
        /// com 34: record var2 of database var1 (its masterDb.xml) is kept as the model named
        /// command1 (models\{name}.xml beside it: the columns with that one record).
        /// </summary>
        private TVTAwesomiumParams saveRecordAsModel(myViewBag v, TVTAwesomiumParams p)
        {
            string dir = databaseDir(v, p.var1);
            if (dir == null) return answer(p, "Error: not authorized");
            return answer(p, saveModel(dir, p.command1, p.var2));
        }

        /// <summary>
        /// Model name of the database in folder dir: models\{name}.xml beside its masterDb.xml, the
        /// columns with one record, the values of record (by id) or empty ones when it is null. "OK"
        /// or an error text.
        /// </summary>
        private string saveModel(string dir, string name, int? record)
        {
            name = Path.GetFileName(name ?? "");
            if (name == "") return "Error: missing parameters";
            myXML db = new myXML().loadMyXML(dir + "masterDb.xml");
            if (db == null) return "Error: database not found";
            int i = record.HasValue ? recordIndex(db, record.Value) : -1;
            if (record.HasValue && i < 0) return "Error: record not found";
            myXML model = new myXML();
            foreach (myXMLField f in db.fields)
                model.fields.Add(new myXMLField { name = f.name, type = f.type, records = new List<myXMLRecord> { new myXMLRecord { val = i >= 0 && i < f.records.Count ? f.records[i].val : "" } } });
            creeTousDirectory(dir + "models\\" + name + ".xml");
            model.saveMyXML(dir + "models\\" + name + ".xml", false, false);
            return "OK";
        }

        /// <summary>com 36: a new record in database var1 with the values of model command1; its id (the next one) in var2.</summary>
        private TVTAwesomiumParams createNewModel(myViewBag v, TVTAwesomiumParams p)
        {
            string dir = databaseDir(v, p.var1);
            if (dir == null) return answer(p, "Error: not authorized");
            myXML model = new myXML().loadMyXML(dir + "models\\" + Path.GetFileName(p.command1 ?? "") + ".xml");
            myXML db = new myXML().loadMyXML(dir + "masterDb.xml");
            if (model == null || db == null || db.fields.Count == 0) return answer(p, "Error: model or database not found");
            int id = db.fields[0].records.Select(r => int.TryParse(r.val, out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
            foreach (myXMLField f in db.fields)
            {
                myXMLField mf = model.fields.FirstOrDefault(x => x.name == f.name);
                f.records.Add(new myXMLRecord { id = id, val = mf != null && mf.records.Count > 0 ? mf.records[0].val : "" });
            }
            db.fields[0].records[db.fields[0].records.Count - 1].val = id.ToString();
            db.saveMyXML(dir + "masterDb.xml", true, false);
            p.var2 = id;
            return answer(p, "OK");
        }

        /// <summary>The multicast parameters of record i (column MulticastParamsField), null when it has none.</summary>
        private static TVTAwesomiumParams multicastParams(myXML x, int i)
        {
            if (x == null || i < 0 || x.fields.Count <= MulticastParamsField || i >= x.fields[MulticastParamsField].records.Count || x.fields[MulticastParamsField].records[i].val == "") return null;
            try
            {
                return new TVTAwesomiumParams().loadFromString(Encoding.UTF8.GetString(Convert.FromBase64String(x.fields[MulticastParamsField].records[i].val)));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// com 65: record var2 of database var1 is multicast to the databases listed in its own
        /// parameters (com 0, command1 their ids); those of them not in command1 any more lose
        /// their copy of it (the records whose parameters are com 1, var1 the source, var2 the
        /// record), and the record keeps command1 as its list. The number of copies deleted in var3.
        /// </summary>
        private TVTAwesomiumParams deleteMulticastRecordsNotSelectedAnymore(myViewBag v, TVTAwesomiumParams p)
        {
            string dir = databaseDir(v, p.var1);
            if (dir == null) return answer(p, "Error: not authorized");
            myXML db = new myXML().loadMyXML(dir + "masterDb.xml");
            int i = recordIndex(db, p.var2);
            TVTAwesomiumParams mp = multicastParams(db, i);
            if (mp == null || mp.com != 0) return answer(p, "Error: not a multicast record");
            List<int> keep = idList(p.command1);
            int deleted = 0;
            foreach (int target in idList(mp.command1).Where(t => !keep.Contains(t)))
            {
                string tdir = databaseDir(v, target);
                myXML tdb = tdir == null ? null : new myXML().loadMyXML(tdir + "masterDb.xml");
                if (tdb == null) continue;
                for (int j = tdb.fields[0].records.Count - 1; j >= 0; j--)
                {
                    TVTAwesomiumParams c = multicastParams(tdb, j);
                    if (c == null || c.com != 1 || c.var1 != p.var1 || c.var2 != p.var2) continue;
                    foreach (myXMLField f in tdb.fields)
                        if (j < f.records.Count) f.records.RemoveAt(j);
                    deleted++;
                }
                tdb.saveMyXML(tdir + "masterDb.xml", true, false);
            }
            mp.command1 = string.Join(",", keep);
            db.fields[MulticastParamsField].records[i].val = Convert.ToBase64String(Encoding.UTF8.GetBytes(mp.saveMyXMLToString()));
            db.saveMyXML(dir + "masterDb.xml", true, false);
            p.var3 = deleted;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 72: player var1 takes the values of record var3 of database var2: each column named
        /// as one of the player's values (PCName, Description, level ...) sets it. The player and
        /// the level it ends at must both be in the caller's tree.
        /// </summary>
        private TVTAwesomiumParams configureDeviceFromDatabase(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinResponseComputersEVW c = v.myTVTHelper.getComputer(p.var1);
            if (c == null || !verifieSiScheduleLevelEstAccessible(v, c.level, 0)) return answer(p, "Error: not authorized");
            string dir = databaseDir(v, p.var2);
            if (dir == null) return answer(p, "Error: not authorized");
            myXML db = new myXML().loadMyXML(dir + "masterDb.xml");
            int i = recordIndex(db, p.var3);
            if (i < 0) return answer(p, "Error: record not found");
            foreach (myXMLField f in db.fields)
            {
                System.Reflection.FieldInfo fi = typeof(BraraLinResponseComputersEVW).GetField(f.name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                if (fi == null || fi.Name == "counterID" || i >= f.records.Count) continue;
                try
                {
                    fi.SetValue(c, Convert.ChangeType(f.records[i].val, fi.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    return answer(p, "Error: bad value for " + f.name);
                }
            }
            if (!verifieSiScheduleLevelEstAccessible(v, c.level, 0)) return answer(p, "Error: not authorized");
            return answer(p, v.myTVTHelper.saveComputer(c) ? "OK" : "Error: database");
        }

        // ---------------------------------------------------------------- off days (bank holidays)

        /// <summary>The off days database of a level, where the publication looks for it (misc\Databases\_misc\offDays\offDays_{level}.xml).</summary>
        private string offDaysFile(int level)
        {
            return mediasDir + "\\misc\\Databases\\_misc\\offDays\\offDays_" + level + ".xml";
        }

        /// <summary>com 47: the off days database that applies to level var1 (its own or the nearest above it): its name in command2, its level in var2 (0: none).</summary>
        private TVTAwesomiumParams getOffDaysDatabaseName(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            Dictionary<int, ScheduleLevels> all = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
            p.var2 = 0;
            p.command2 = "";
            for (int level = p.var1, n = 0; level != 0 && n < 100; n++)
            {
                if (File.Exists(offDaysFile(level)))
                {
                    p.var2 = level;
                    p.command2 = "offDays_" + level;
                    break;
                }
                level = all.TryGetValue(level, out ScheduleLevels sl) ? sl.level : 0;
            }
            return answer(p, "OK");
        }

        /// <summary>com 48: level var1 gets its own off days database, a copy of the default one (offDays_0.xml).</summary>
        private TVTAwesomiumParams createOffDaysDatabaseFromDefault(myViewBag v, TVTAwesomiumParams p)
        {
            if (p.var1 == 0 || !verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            if (File.Exists(offDaysFile(p.var1))) return answer(p, "Error: already exists");
            if (!File.Exists(offDaysFile(0))) return answer(p, "Error: no default database");
            creeTousDirectory(offDaysFile(p.var1));
            File.Copy(offDaysFile(0), offDaysFile(p.var1));
            p.command2 = "offDays_" + p.var1;
            return answer(p, "OK");
        }

        /// <summary>com 49: the off days database of level var1 is deleted (the one above it applies again).</summary>
        private TVTAwesomiumParams deleteOffDaysDatabase(myViewBag v, TVTAwesomiumParams p)
        {
            if (p.var1 == 0 || !verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            if (!File.Exists(offDaysFile(p.var1))) return answer(p, "Error: not found");
            File.Delete(offDaysFile(p.var1));
            return answer(p, "OK");
        }

        // ---------------------------------------------------------------- schedules

        /// <summary>
        /// com 33: the items of time block (schedule element) var1 are copied into time block var2,
        /// after its own when var3 is 0, in their place when var3 is 1; var4 1 copies them with
        /// their conditions cleared. "OK" or the error.
        /// </summary>
        private string pasteTimeBlockContent(myViewBag v, int source, int dest, int replace, int withoutConditions)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            foreach (int id in new int[] { source, dest })
            {
                SElement se = db.getSElementSQL(id);
                Schedule s = se == null ? null : db.getScheduleSQL(se.ScheduleID, 0);
                if (s == null || !verifieSiScheduleLevelEstAccessible(v, s.SLevel, 0)) return "Error: not authorized";
            }
            if (source == dest) return "Error: same time block";
            return db.copySEItemsSQL(source, dest, replace == 1, withoutConditions == 1) ? "OK" : "Error: database";
        }

        /// <summary>
        /// com 118: the start and end hours of the schedules of level var1 are copied to the levels
        /// under it (those whose hours are not locked). var2 0 requires the levels to have the same
        /// configuration, 2 aligns their time slot on the head's, 1 does the same for simple schedules.
        /// All levels are checked first; nothing is written when one of them refuses, and its
        /// reason comes back in command1.
        /// </summary>
        private TVTAwesomiumParams pasteScheduleStartAndEndHours(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels head = getScheduleLevel(v, p.var1);
            List<ScheduleLevels> all = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
            if (head == null || all == null) return answer(p, "Error: level not found");
            head.putArgument();
            Func<bool, string> paste = write => p.var2 == 1 ? pasteScheduleStartAndEndHoursOne1(v, all, head, head.compteur, write)
                : p.var2 == 2 ? pasteScheduleStartAndEndHoursOne2(v, all, head, head.compteur, write)
                : pasteScheduleStartAndEndHoursOne(v, all, head, head.compteur, write);
            string res = paste(false);
            if (res == "") res = paste(true);
            return answer(p, res == "" ? "OK" : "Error: " + res);
        }

        /// <summary>com 54: the players of level var1 and of the levels under it are switched on (var2 1) or off (var2 0) by the generalSwitchOff line of their flag.txt.</summary>
        private TVTAwesomiumParams generalSwitchOn(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            List<ScheduleLevels> all = v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
            if (all == null) return answer(p, "Error: database");
            List<int> levels = new List<int> { p.var1 };
            for (int i = 0; i < levels.Count; i++)
                levels.AddRange(all.Where(sl => sl.level == levels[i] && !levels.Contains(sl.compteur)).Select(sl => sl.compteur));
            foreach (int level in levels)
                modifieFlagTXT(v, tvtslideDir + "\\" + v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, level) + "\\flag.txt", p.var2 == 1 ? 0 : 1);
            p.var2 = levels.Count;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 83: the schedule levels the caller follows in its screens' views (visioscreen):
        /// var1 0 reads them (command2), var1 1 keeps those of command1 (ids joined by commas) that
        /// are in its tree.
        /// </summary>
        private TVTAwesomiumParams handleSelectedLevelsForVS(myViewBag v, TVTAwesomiumParams p)
        {
            string f = BraraLinDir + "\\prive\\visioscreen\\selectedLevels_" + v.tvtUser.Compteur + ".xml";
            if (p.var1 == 1)
            {
                List<int> levels = idList(p.command1).Where(l => verifieSiScheduleLevelEstAccessible(v, l, 0)).Distinct().ToList();
                creeTousDirectory(f);
                if (!xmlSerial.save(levels, f)) return answer(p, "Error: cannot write");
                p.var2 = levels.Count;
                return answer(p, "OK");
            }
            List<int> l0 = xmlSerial.load<List<int>>(f) ?? new List<int>();
            p.command2 = toBase64Json(l0.Where(l => verifieSiScheduleLevelEstAccessible(v, l, 0)).Select(l => new { id = l, fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, l) }));
            return answer(p, "OK");
        }

        // ---------------------------------------------------------------- users and rights

        /// <summary>
        /// com 6: user var1 (under the caller) takes the rights of command1 ("index:value" joined
        /// by commas; the others are 0); the caller can only give a right it holds itself.
        /// </summary>
        private TVTAwesomiumParams setUserRights2(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            TVTUser u = db.getTVTUserFromIdSQL(p.var1);
            if (u == null) return answer(p, "Error: user not found");
            if (u.Compteur == v.tvtUser.Compteur || !verifieSiUserEstAccessible(v, u)) return answer(p, "Error: not authorized");
            int[] rights = new int[u.R.rights.Length];
            foreach (string pair in (p.command1 ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] x = pair.Split(':');
                if (x.Length != 2 || !int.TryParse(x[0], out int i) || !int.TryParse(x[1], out int val) || i < 0 || i >= rights.Length) return answer(p, "Error: bad parameters");
                if (val != 0 && v.tvtUser.R.rights[i] == 0) return answer(p, "Error: not authorized");
                rights[i] = val;
            }
            u.R.rights = rights;
            u.rightString = u.R.saveRights();
            db.TVTUserUpdate(u);
            return answer(p, "OK");
        }

        /// <summary>com 117: the caller keeps API key command2 for service command1 (prive\apiKeys\{user}.xml); the key is not sent back.</summary>
        private TVTAwesomiumParams storeAPIKey(myViewBag v, TVTAwesomiumParams p)
        {
            string service = p.command1 ?? "";
            if (service == "" || service.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return answer(p, "Error: missing parameters");
            string f = BraraLinDir + "\\prive\\apiKeys\\" + v.tvtUser.Compteur + ".xml";
            List<GeneralParams> keys = xmlSerial.load<List<GeneralParams>>(f) ?? new List<GeneralParams>();
            keys.RemoveAll(k => k.command1 == service);
            if (!string.IsNullOrEmpty(p.command2)) keys.Add(new GeneralParams { command1 = service, command2 = p.command2, command3 = DateTime.UtcNow.ToString("o") });
            creeTousDirectory(f);
            p.command2 = "";
            return answer(p, xmlSerial.save(keys, f) ? "OK" : "Error: cannot write");
        }

        /// <summary>
        /// com 3: the caller's consent (prive\consent\{user}.xml): var1 0 reads it, 1 gives it to
        /// the text version command1, 2 withdraws it. var2 1 when given, the version in command2
        /// and its date in command3.
        /// </summary>
        private TVTAwesomiumParams gereConsent(myViewBag v, TVTAwesomiumParams p)
        {
            string f = BraraLinDir + "\\prive\\consent\\" + v.tvtUser.Compteur + ".xml";
            GeneralParams c = xmlSerial.load<GeneralParams>(f);
            if (p.var1 == 1)
            {
                if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
                c = new GeneralParams { var1 = 1, command1 = p.command1, command2 = DateTime.UtcNow.ToString("o"), command3 = v.tvtUser.email };
                creeTousDirectory(f);
                if (!xmlSerial.save(c, f)) return answer(p, "Error: cannot write");
            }
            else if (p.var1 == 2 && c != null)
            {
                c.var1 = 0;
                c.command2 = DateTime.UtcNow.ToString("o");
                if (!xmlSerial.save(c, f)) return answer(p, "Error: cannot write");
            }
            p.var2 = c != null && c.var1 == 1 ? 1 : 0;
            p.command2 = c?.command1 ?? "";
            p.command3 = c?.command2 ?? "";
            return answer(p, "OK");
        }

        /// <summary>com 53: the single sign-on providers offered (prive\sso.xml: name, address), without their secrets.</summary>
        private TVTAwesomiumParams getSSOList(myViewBag v, TVTAwesomiumParams p)
        {
            List<GeneralParams> l = xmlSerial.load<List<GeneralParams>>(BraraLinDir + "\\prive\\sso.xml") ?? new List<GeneralParams>();
            p.var1 = l.Count;
            p.command2 = toBase64Json(l.Select(x => new { name = x.command1, url = x.command2 }));
            return answer(p, "OK");
        }

        // ---------------------------------------------------------------- mails and directory

        /// <summary>
        /// The mails of com 94 (welcome, password asked, forgotten password, login ...; com gives
        /// which) are queued for the scanner, which sends them: a job lCommande_n.xml with the
        /// parameters. Its file, null when it cannot be written.
        /// </summary>
        private string getLCommandes(TVTAwesomiumParams p)
        {
            return writeScannerJob("lCommande", new GeneralParams
            {
                com = p.com, var1 = p.var1, var2 = p.var2, var3 = p.var3, var4 = p.var4, var5 = p.var5,
                command1 = p.command1, command2 = p.command2, command3 = p.command3, command4 = p.command4, command5 = p.command5
            });
        }

        /// <summary>The directory (LDAP) of prive\activeDirectory.xml: command1 host[:port], command2 base, command3 user, command4 password.</summary>
        private System.DirectoryServices.Protocols.LdapConnection directoryConnection(out string baseDN)
        {
            GeneralParams s = outsideSettings("activeDirectory");
            baseDN = s?.command2 ?? "";
            if (s == null) return null;
            System.DirectoryServices.Protocols.LdapConnection c = new System.DirectoryServices.Protocols.LdapConnection(s.command1);
            c.SessionOptions.ProtocolVersion = 3;
            if (!string.IsNullOrEmpty(s.command3))
            {
                c.AuthType = System.DirectoryServices.Protocols.AuthType.Basic;
                c.Credential = new System.Net.NetworkCredential(s.command3, s.command4 ?? "");
            }
            return c;
        }

        /// <summary>The entries of the directory matching filter (their attributes asked), null when the directory cannot be reached.</summary>
        private List<Dictionary<string, string>> directorySearch(string filter, params string[] attributes)
        {
            try
            {
                using (System.DirectoryServices.Protocols.LdapConnection c = directoryConnection(out string baseDN))
                {
                    if (c == null) return null;
                    System.DirectoryServices.Protocols.SearchResponse r = (System.DirectoryServices.Protocols.SearchResponse)c.SendRequest(
                        new System.DirectoryServices.Protocols.SearchRequest(baseDN, filter, System.DirectoryServices.Protocols.SearchScope.Subtree, attributes));
                    List<Dictionary<string, string>> l = new List<Dictionary<string, string>>();
                    foreach (System.DirectoryServices.Protocols.SearchResultEntry e in r.Entries)
                    {
                        Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "dn", e.DistinguishedName } };
                        foreach (string a in attributes)
                            d[a] = e.Attributes.Contains(a) && e.Attributes[a].Count > 0 ? e.Attributes[a][0].ToString() : "";
                        l.Add(d);
                    }
                    return l;
                }
            }
            catch (Exception e) when (e is System.DirectoryServices.Protocols.DirectoryException || e is InvalidOperationException || e is PlatformNotSupportedException || e is DllNotFoundException)
            {
                AjouteDebug("directorySearch " + filter + " error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// com 92/93: the distributors of the directory (its groups, command1 a part of their name
        /// to keep): var1 7 lists each one's users too (name, mail, whether a user here holds that
        /// mail); var2 the level they are shown for, which must be in the caller's tree.
        /// </summary>
        private async Task<TVTAwesomiumParams> ADGetDistributors(myViewBag v, TVTAwesomiumParams p)
        {
            if (p.var2 != 0 && !verifieSiScheduleLevelEstAccessible(v, p.var2, 0)) return answer(p, "Error: not authorized");
            string filter = string.IsNullOrEmpty(p.command1) ? "(objectClass=group)" : "(&(objectClass=group)(cn=*" + ldapEscape(p.command1) + "*))";
            List<Dictionary<string, string>> groups = await Task.Run(() => directorySearch(filter, "cn", "description"));
            if (groups == null) return answer(p, "Error: directory not reachable");
            List<object> res = new List<object>();
            foreach (Dictionary<string, string> g in groups)
            {
                object users = null;
                if (p.var1 == 7)
                    users = (await Task.Run(() => directorySearch("(&(objectClass=user)(memberOf=" + ldapEscape(g["dn"]) + "))", "cn", "mail")) ?? new List<Dictionary<string, string>>())
                        .Select(u => new { name = u["cn"], mail = u["mail"], known = u["mail"] != "" && v.myTVTHelper.TVT.tvtEVW.getTVTUserSQL(u["mail"], v.myTVTHelper.TVT.myCompanyID, 0) != null }).ToList();
                res.Add(new { name = g["cn"], description = g["description"], users });
            }
            p.var3 = res.Count;
            p.command2 = toBase64Json(res);
            return answer(p, "OK");
        }

        private static string ldapEscape(string s)
        {
            return s.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// com 94 var2 8: the users of the directory that have a mail and are not users here yet
        /// are added under the caller (its levels, a new password each, sent by the scanner's
        /// welcome mail, com 26 of getLCommandes).
        /// </summary>
        private void verifieADUser(myViewBag v)
        {
            List<Dictionary<string, string>> l = directorySearch("(&(objectClass=user)(mail=*))", "cn", "mail");
            if (l == null) return;
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            foreach (Dictionary<string, string> e in l)
            {
                if (e["mail"] == "" || db.getTVTUserSQL(e["mail"], v.myTVTHelper.TVT.myCompanyID, 0) != null) continue;
                TVTUser u = new TVTUser { Name = e["cn"], email = e["mail"], Admin = v.tvtUser.Compteur, startingLevel = v.tvtUser.startingLevel, startingLevelVideos = v.tvtUser.startingLevelVideos, startingLevelDatabase = v.tvtUser.startingLevelDatabase };
                if (!addUserWithWelcome(v, u)) AjouteDebug("verifieADUser cannot add " + e["mail"] + ": " + db.error);
            }
        }

        /// <summary>Adds user u with a new password, sent by the scanner's welcome mail (com 26 of getLCommandes); false when the insert fails.</summary>
        private bool addUserWithWelcome(myViewBag v, TVTUser u)
        {
            u.password = v.myTVTHelper.passwordHash(v.myTVTHelper.generatePassword());
            if (v.myTVTHelper.TVT.tvtEVW.TVTUserAdd(u, v.myTVTHelper.TVT.myCompanyID) == 0) return false;
            getLCommandes(new TVTAwesomiumParams { com = 26, var1 = u.Compteur, command1 = u.email });
            return true;
        }

        /// <summary>com 103: the lines of command1 are added to the publications' log of the day (BraraLinDir\logs\publications\yyyyMMdd.txt), with the caller and the time.</summary>
        private TVTAwesomiumParams AdPublishLogs(myViewBag v, TVTAwesomiumParams p)
        {
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            string f = BraraLinDir + "\\logs\\publications\\" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            creeTousDirectory(f);
            StringBuilder sb = new StringBuilder();
            foreach (string line in p.command1.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                sb.Append(DateTime.Now.ToString("s")).Append(';').Append(v.tvtUser.email).Append(';').Append(line).Append(Environment.NewLine);
            File.AppendAllText(f, sb.ToString());
            p.command1 = "OK";
            return p;
        }

        // ---------------------------------------------------------------- medias

        /// <summary>com 99: the picture command1 (Base64 PNG) becomes the strip (reglette) thumbnail of database var1: temp\{name}_reglette.png beside it.</summary>
        private TVTAwesomiumParams sendThumbnailForReglette(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems mi = getAccessibleMediaItem(v, p.var1);
            if (mi == null || mi.type != 5) return answer(p, "Error: not authorized");
            byte[] png;
            try
            {
                png = Convert.FromBase64String(p.command1 ?? "");
            }
            catch (FormatException)
            {
                return answer(p, "Error: bad parameters");
            }
            if (png.Length == 0) return answer(p, "Error: bad parameters");
            string path = mediasDir + "\\misc\\Databases\\" + getFullMediaItemName1(v, mi.compteur).TrimEnd('\\');
            string f = path.Substring(0, path.LastIndexOf('\\')) + "\\temp\\" + Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOf('\\') + 1)) + "_reglette.png";
            creeTousDirectory(f);
            File.WriteAllBytes(f, png);
            p.command1 = "OK";
            return p;
        }

        /// <summary>
        /// com 119: the media sent by another cloud (var1 its id on the main cloud, command1 its
        /// name) in directory var2: the item of that directory that already carries that id (var4;
        /// the last one when several do), else the one of that name, which is given that id, else a
        /// new one; then it takes the properties of command2 (Base64 of their JSON, as
        /// saveMediaPropertiesFromId takes them). Its id in var1.
        /// </summary>
        private TVTAwesomiumParams saveMediaPropertiesFromIdPartial(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems dir = getAccessibleMediaItem(v, p.var2);
            if (dir == null || dir.dirType != TVTConst.mediaItemDirType.directory) return answer(p, "Error: not authorized");
            if (p.var1 <= 0 || string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            List<TelrevexMediaProperties> props = fromBase64Json<List<TelrevexMediaProperties>>(p.command2);
            if (props == null) return answer(p, "Error: bad parameters");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            List<MediaItems> children = db.getMediaItemFromLevelSQL(0, dir.compteur, null, "", false) ?? new List<MediaItems>();
            MediaItems mi = children.Where(c => c.var4 == p.var1).OrderBy(c => c.compteur).LastOrDefault()
                ?? children.FirstOrDefault(c => string.Equals(c.name, p.command1, StringComparison.OrdinalIgnoreCase));
            if (mi == null)
            {
                int id = db.MediaItemsAddFileSQL(dir.compteur, dir.type, p.command1);
                mi = id == 0 ? null : db.getMediaItemFromIdSQL(v.myTVTHelper.TVT.myCompanyID, id);
                if (mi == null) return answer(p, "Error: database");
            }
            if (mi.var4 != p.var1)
            {
                mi.var4 = p.var1;
                db.updateModifsMediaItems(mi, v.tvtUser.Compteur);
            }
            props.RemoveAll(x => x.name == "var4");
            string res = saveProperties(new TelrevexMediaPropertiesSave { id = mi.compteur, properties = props }, false);
            p.var1 = mi.compteur;
            p.command2 = "";
            return answer(p, res);
        }

        /// <summary>
        /// com 120: the folders attached to media item var1 (those beside its file named after it,
        /// such as a web page's name_files) are copied beside media item var2, named after it.
        /// The number of folders in var3.
        /// </summary>
        private TVTAwesomiumParams copyAttachedDirectories(myViewBag v, TVTAwesomiumParams p)
        {
            MediaItems source = getAccessibleMediaItem(v, p.var1);
            MediaItems dest = getAccessibleMediaItem(v, p.var2);
            if (source == null || dest == null || source.dirType != TVTConst.mediaItemDirType.file || dest.dirType != TVTConst.mediaItemDirType.file) return answer(p, "Error: not authorized");
            string from = mediasDir + "\\" + mediaTypeDir(source.type) + "\\" + getFullMediaItemName1(v, source.compteur);
            string to = mediasDir + "\\" + mediaTypeDir(dest.type) + "\\" + getFullMediaItemName1(v, dest.compteur);
            string fromDir = Path.GetDirectoryName(from.Replace('\\', Path.DirectorySeparatorChar));
            string fromName = Path.GetFileNameWithoutExtension(from.Replace('\\', Path.DirectorySeparatorChar));
            string toDir = Path.GetDirectoryName(to.Replace('\\', Path.DirectorySeparatorChar));
            string toName = Path.GetFileNameWithoutExtension(to.Replace('\\', Path.DirectorySeparatorChar));
            int n = 0;
            if (Directory.Exists(fromDir))
                foreach (string d in Directory.GetDirectories(fromDir, fromName + "*"))
                {
                    string name = Path.GetFileName(d);
                    if (name == fromName || !name.StartsWith(fromName, StringComparison.OrdinalIgnoreCase)) continue;
                    v.myTVTHelper.TVT.DirectoryCopy(d, Path.Combine(toDir, toName + name.Substring(fromName.Length)), true);
                    n++;
                }
            p.var3 = n;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 107: the fonts the designs may use (misc\fonts): var1 0 lists them (command2), 1
        /// adds the upload command1 (.ttf, .otf, .woff, .woff2), 2 deletes font command1.
        /// </summary>
        private TVTAwesomiumParams handleCustomFonts(myViewBag v, TVTAwesomiumParams p)
        {
            string dir = mediasDir + "\\misc\\fonts\\";
            string name = Path.GetFileName(p.command1 ?? "");
            string[] kinds = { ".ttf", ".otf", ".woff", ".woff2" };
            switch (p.var1)
            {
                case 0:
                    List<string> l = Directory.Exists(dir) ? Directory.GetFiles(dir).Select(Path.GetFileName).Where(f => kinds.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToList() : new List<string>();
                    p.var2 = l.Count;
                    p.command2 = toBase64Json(l);
                    return answer(p, "OK");
                case 1:
                    if (!kinds.Contains(Path.GetExtension(name).ToLowerInvariant())) return answer(p, "Error: not a font");
                    string upload = uploadedFile(name);
                    if (upload == null) return answer(p, "Error: file not found");
                    creeTousDirectory(dir + name);
                    File.Copy(upload, dir + name, true);
                    File.Delete(upload);
                    return answer(p, "OK");
                case 2:
                    if (name == "" || !File.Exists(dir + name)) return answer(p, "Error: not found");
                    File.Delete(dir + name);
                    return answer(p, "OK");
            }
            return answer(p, "Error: bad parameters");
        }

        /// <summary>
        /// com 2: the certificate uploaded as command1 (a .pfx, password command2) is kept in
        /// BraraLinDir\prive\certificates\{thumbprint}.pfx when it opens and is valid today: its
        /// thumbprint in command2, its subject in command3, its end date in command4.
        /// </summary>
        private TVTAwesomiumParams getImportCertificate(myViewBag v, TVTAwesomiumParams p)
        {
            string upload = uploadedFile(p.command1);
            if (upload == null) return answer(p, "Error: file not found");
            byte[] data = File.ReadAllBytes(upload);
            System.Security.Cryptography.X509Certificates.X509Certificate2 c;
            try
            {
                c = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadPkcs12(data, p.command2);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                p.command2 = "";
                return answer(p, "Error: " + e.Message);
            }
            using (c)
            {
                p.command2 = "";
                if (DateTime.Now < c.NotBefore || DateTime.Now > c.NotAfter) return answer(p, "Error: certificate not valid today");
                string f = BraraLinDir + "\\prive\\certificates\\" + c.Thumbprint + ".pfx";
                creeTousDirectory(f);
                File.WriteAllBytes(f, data);
                File.Delete(upload);
                p.command2 = c.Thumbprint;
                p.command3 = c.Subject;
                p.command4 = c.NotAfter.ToString("s");
                return answer(p, "OK");
            }
        }

        // ---------------------------------------------------------------- other clouds

        /// <summary>The token of cloud name (coffres.xml), through connectToOtherCloud; null with error when it cannot be had.</summary>
        private coffreCredential otherCloud(myViewBag v, string name, out string error)
        {
            error = "";
            coffreCredential c = connectToOtherCloud(v, name, ref error);
            if (c == null && error == "") error = "cannot connect to " + name;
            return c;
        }

        /// <summary>Posts p to genericCommand of the cloud c (its token as bearer); its answer, null with error when it fails.</summary>
        private async Task<TVTAwesomiumParams> postToOtherCloud(coffreCredential c, TVTAwesomiumParams p)
        {
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", c.token);
                HttpResponseMessage r = await client.PostAsync(c.url.TrimEnd('/') + "/genericCommand", new StringContent(JsonConvert.SerializeObject(p), Encoding.UTF8, "application/json"));
                r.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<TVTAwesomiumParams>(await r.Content.ReadAsStringAsync());
            }
        }

        /// <summary>
        /// com 100: command var8 of genericCommand is run on the cloud named command8 (coffres.xml)
        /// with the other values as they are; its answer comes back. Only for a caller holding the
        /// right SpecialAdminCV.
        /// </summary>
        private async Task<TVTAwesomiumParams> commandFromOtherCloud(myViewBag v, TVTAwesomiumParams p)
        {
            if (v.tvtUser.R.rights[(int)UsersEVW.RIGHTS.SpecialAdminCV] == 0) return answer(p, "Error: not authorized");
            if (string.IsNullOrEmpty(p.command8) || p.var8 == 0) return answer(p, "Error: missing parameters");
            coffreCredential c = otherCloud(v, p.command8, out string error);
            if (c == null) return answer(p, "Error: " + error);
            TVTAwesomiumParams q = JsonConvert.DeserializeObject<TVTAwesomiumParams>(JsonConvert.SerializeObject(p));
            q.com = p.var8;
            q.var8 = 0;
            q.command8 = "";
            try
            {
                TVTAwesomiumParams res = await postToOtherCloud(c, q);
                return res ?? answer(p, "Error: no answer from " + p.command8);
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                return answer(p, "Error: " + e.Message);
            }
        }

        /// <summary>
        /// com 79: each cloud of coffres.xml answers whether it can be reached and who this cloud
        /// is there (its com 55): name, address, user id or the error. Only for a caller holding
        /// the right SpecialAdminCV.
        /// </summary>
        private TVTAwesomiumParams getInfosFromClouds(myViewBag v, TVTAwesomiumParams p)
        {
            if (v.tvtUser.R.rights[(int)UsersEVW.RIGHTS.SpecialAdminCV] == 0) return answer(p, "Error: not authorized");
            coffreCredentialsHead h = new coffreCredentialsHead().load(BraraLinDir + "\\coffres.xml");
            List<object> l = new List<object>();
            foreach (coffreCredential cc in h?.coffres ?? new List<coffreCredential>())
            {
                coffreCredential c = otherCloud(v, cc.name, out string error);
                int id = 0;
                if (c != null)
                    try
                    {
                        id = postToOtherCloud(c, new TVTAwesomiumParams { com = 55 }).GetAwaiter().GetResult()?.var1 ?? 0;
                    }
                    catch (Exception e) when (e is HttpRequestException || e is JsonException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
                    {
                        error = e.Message;
                    }
                l.Add(new { cc.name, cc.url, ok = c != null && error == "", userId = id, error });
            }
            p.var1 = l.Count;
            p.command2 = toBase64Json(l);
            return answer(p, "OK");
        }

        // ---------------------------------------------------------------- Facebook

        /// <summary>
        /// com 32: the short token command1 of a Facebook page is exchanged for a long-life one
        /// (prive\facebook.xml: command1 the Graph address, command2 the application id, command3
        /// its secret), kept as token var1 (prive\facebook\token{var1}.xml); its days left in var2.
        /// </summary>
        private TVTAwesomiumParams getlonglifeToken(myViewBag v, int id, string shortToken)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            GeneralParams s = outsideSettings("facebook");
            if (s == null) return answer(p, "Error: no Facebook settings");
            if (string.IsNullOrEmpty(shortToken)) return answer(p, "Error: missing parameters");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    string url = s.command1.TrimEnd('/') + "/oauth/access_token?grant_type=fb_exchange_token&client_id=" + Uri.EscapeDataString(s.command2) + "&client_secret=" + Uri.EscapeDataString(s.command3) + "&fb_exchange_token=" + Uri.EscapeDataString(shortToken);
                    HttpResponseMessage r = client.GetAsync(url).GetAwaiter().GetResult();
                    string body = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!r.IsSuccessStatusCode) return answer(p, "Error: " + body);
                    Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(body);
                    int seconds = (int?)o["expires_in"] ?? 0;
                    GeneralParams t = new GeneralParams { var1 = id, command1 = (string)o["access_token"] ?? "", command2 = DateTime.UtcNow.AddSeconds(seconds).ToString("o") };
                    if (t.command1 == "") return answer(p, "Error: no token");
                    string f = BraraLinDir + "\\prive\\facebook\\token" + id + ".xml";
                    creeTousDirectory(f);
                    if (!xmlSerial.save(t, f)) return answer(p, "Error: cannot write");
                    p.var1 = id;
                    p.var2 = seconds / 86400;
                    return answer(p, "OK");
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                return answer(p, "Error: " + e.Message);
            }
        }

        /// <summary>
        /// com 86: the last posts (message, date, picture, link) of Facebook page page, read with
        /// token (null: the long-life token 0 of getlonglifeToken); as Base64 of their JSON, or as
        /// the Graph's own JSON when raw. "Error: ..." when they cannot be read.
        /// </summary>
        private string getFacebookDatas(string page, string token, bool raw)
        {
            GeneralParams s = outsideSettings("facebook");
            if (s == null) return "Error: no Facebook settings";
            if (token == null) token = xmlSerial.load<GeneralParams>(BraraLinDir + "\\prive\\facebook\\token0.xml")?.command1;
            if (string.IsNullOrEmpty(page) || string.IsNullOrEmpty(token)) return "Error: missing parameters";
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage r = client.GetAsync(s.command1.TrimEnd('/') + "/" + Uri.EscapeDataString(page) + "/posts?fields=message,created_time,full_picture,permalink_url&access_token=" + Uri.EscapeDataString(token)).GetAwaiter().GetResult();
                    string body = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!r.IsSuccessStatusCode) return "Error: " + body;
                    if (raw) return body;
                    var posts = (Newtonsoft.Json.Linq.JObject.Parse(body)["data"] as Newtonsoft.Json.Linq.JArray ?? new Newtonsoft.Json.Linq.JArray())
                        .Select(x => new { message = (string)x["message"] ?? "", date = (string)x["created_time"] ?? "", picture = (string)x["full_picture"] ?? "", link = (string)x["permalink_url"] ?? "" });
                    return toBase64Json(posts);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is JsonException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                return "Error: " + e.Message;
            }
        }

        // ---------------------------------------------------------------- booking (calendars)

        /// <summary>The room roomId of a booking source the caller may reach, with its building and source; null when there is none.</summary>
        private Room getBookingRoom(myViewBag v, int roomId, out Batiment site, out TELREVEXBookingElt elt, out TELREVEXBookingParam param)
        {
            string error = "";
            param = braraLinXml.load<TELREVEXBookingParam>(bookingConfigFile, ref error) ?? new TELREVEXBookingParam();
            foreach (TELREVEXBookingElt e in param.TELREVEXBookingElts)
            {
                if (v.tvtUser.bookingConfigurationNum != 0 && v.tvtUser.bookingConfigurationNum != e.idBElt) continue;
                foreach (Batiment b in e.Batiments)
                {
                    Room r = b.Rooms.FirstOrDefault(x => x.id == roomId);
                    if (r == null) continue;
                    site = b;
                    elt = e;
                    return r;
                }
            }
            site = null;
            elt = null;
            return null;
        }

        /// <summary>The events of a room from now to days later, read from its calendar by the booking service.</summary>
        private async Task<List<TELREVEXRoomEvent>> readRoomEvents(myViewBag v, Room r, Batiment site, TELREVEXBookingElt elt, TELREVEXBookingParam param, int days)
        {
            QuaviZo.booking.bookingSystem bs = new QuaviZo.booking.bookingSystem(v.myTVTHelper, param);
            r.tvtr.Clear();
            DateTime start = DateTime.Today;
            await bs.getAppointmentsForRoomForMicrosoftGraph2(r, site, elt, new List<GeneralParams>(), start, start.AddDays(Math.Max(1, days)), false);
            return r.tvtr;
        }

        /// <summary>com 30: the calendar of room roomId (building siteId of source idBElt) is read for today: "OK" and its number of events in var1, or why it cannot be read.</summary>
        private async Task<TVTAwesomiumParams> testBookingRoom(myViewBag v, int idBElt, int siteId, int roomId)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            Room r = getBookingRoom(v, roomId, out Batiment site, out TELREVEXBookingElt elt, out TELREVEXBookingParam param);
            if (r == null || elt.idBElt != idBElt || site.id != siteId) return answer(p, "Error: room not found");
            try
            {
                p.var1 = (await readRoomEvents(v, r, site, elt, param, 1)).Count;
                return answer(p, "OK");
            }
            catch (Exception e) when (e is HttpRequestException || e is Microsoft.Identity.Client.MsalException || e is ArgumentException || e is FormatException || e is JsonException || e is TaskCanceledException || e is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                return answer(p, "Error: " + e.Message);
            }
        }

        /// <summary>com 69: the events of room var3 from today for var4 days (1 when 0) in command2 (name, start, end, organizer, id).</summary>
        private TVTAwesomiumParams getBookingEventList(myViewBag v, TVTAwesomiumParams p)
        {
            Room r = getBookingRoom(v, p.var3, out Batiment site, out TELREVEXBookingElt elt, out TELREVEXBookingParam param);
            if (r == null) return answer(p, "Error: room not found");
            try
            {
                List<TELREVEXRoomEvent> l = readRoomEvents(v, r, site, elt, param, p.var4).GetAwaiter().GetResult();
                p.var2 = l.Count;
                p.command2 = toBase64Json(l.Select(e => new { e.name, e.start_time, e.end_time, e.author, e.idEvent }));
                return answer(p, "OK");
            }
            catch (Exception e) when (e is HttpRequestException || e is Microsoft.Identity.Client.MsalException || e is ArgumentException || e is FormatException || e is JsonException || e is TaskCanceledException || e is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
            {
                return answer(p, "Error: " + e.Message);
            }
        }

        /// <summary>
        /// com 37: event eventId of the calendar of room roomId is cancelled (its attendees told,
        /// with comment) when cancel, else deleted; with onlyCheck nothing is changed and "OK" says
        /// the event exists. Through Microsoft Graph (prive\graph.xml command1 its address) with
        /// the source's application credentials.
        /// </summary>
        private async Task<TVTAwesomiumParams> deleteBookingEvent(myViewBag v, int roomId, string eventId, string comment, bool cancel, bool onlyCheck)
        {
            TVTAwesomiumParams p = new TVTAwesomiumParams();
            Room r = getBookingRoom(v, roomId, out Batiment site, out TELREVEXBookingElt elt, out TELREVEXBookingParam param);
            if (r == null) return answer(p, "Error: room not found");
            GeneralParams s = outsideSettings("graph");
            if (s == null) return answer(p, "Error: no Graph settings");
            if (string.IsNullOrEmpty(eventId)) return answer(p, "Error: missing parameters");
            try
            {
                string token = (await Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(elt.user).WithClientSecret(v.myTVTHelper.Decrypt(elt.password)).WithTenantId(elt.office365TenantId).Build()
                    .AcquireTokenForClient(new[] { s.command1.TrimEnd('/') + "/.default" }).ExecuteAsync()).AccessToken;
                string url = s.command1.TrimEnd('/') + "/v1.0/users/" + Uri.EscapeDataString(r.calendarName.Replace("mail:", "")) + "/events/" + Uri.EscapeDataString(eventId);
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
                    HttpResponseMessage res = onlyCheck ? await client.GetAsync(url)
                        : cancel ? await client.PostAsync(url + "/cancel", new StringContent(JsonConvert.SerializeObject(new { comment = comment ?? "" }), Encoding.UTF8, "application/json"))
                        : await client.DeleteAsync(url);
                    return answer(p, res.IsSuccessStatusCode ? "OK" : "Error: " + (int)res.StatusCode + " " + await res.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is Microsoft.Identity.Client.MsalException || e is ArgumentException || e is TaskCanceledException || e is FormatException)
            {
                return answer(p, "Error: " + e.Message);
            }
        }

        // ---------------------------------------------------------------- devices

        /// <summary>
        /// com 96: the multizone command command1 (the zones' layout the player applies) is kept
        /// for player var1 (misc\multizone\{id}.xml) and handed to it as its pending command.
        /// </summary>
        private TVTAwesomiumParams saveMultizoneCommand(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinResponseComputersEVW c = v.myTVTHelper.getComputer(p.var1);
            if (c == null || !verifieSiScheduleLevelEstAccessible(v, c.level, 0)) return answer(p, "Error: not authorized");
            if (string.IsNullOrEmpty(p.command1)) return answer(p, "Error: missing parameters");
            string f = mediasDir + "\\misc\\multizone\\" + c.counterID + ".xml";
            creeTousDirectory(f);
            File.WriteAllText(f, p.command1, Encoding.UTF8);
            return answer(p, v.myTVTHelper.TVT.tvtEVW.setPendingCommandSQL(new int[] { c.counterID }, "multizone") > 0 ? "OK" : "Error: database");
        }

        // ---------------------------------------------------------------- legal solutions

        /// <summary>The legal solutions (misc\LegalParameters\config_{media}.xml) whose schedule level is in the caller's tree.</summary>
        private List<legalParameters> legalSolutions(myViewBag v)
        {
            string dir = mediasDir + "\\misc\\LegalParameters\\";
            if (!Directory.Exists(dir)) return new List<legalParameters>();
            return Directory.GetFiles(dir, "config_*.xml").Select(f => new legalParameters().load(f))
                .Where(lp => lp != null && verifieSiScheduleLevelEstAccessible(v, lp.scheduleLevelId, 0)).ToList();
        }

        /// <summary>com 56: the legal solutions of the caller's tree (their media, level and playlist names) in command2.</summary>
        private TVTAwesomiumParams returnLegalSolutionNames(myViewBag v, TVTAwesomiumParams p)
        {
            List<legalParameters> l = legalSolutions(v);
            p.var1 = l.Count;
            p.command2 = toBase64Json(l);
            return answer(p, "OK");
        }

        /// <summary>
        /// com 57: a new legal solution named command1 from the solution of media var1: its
        /// schedule level is copied under level var2, its legal media folder beside the template's,
        /// and the new configuration ties them; the level is published and its legal documents
        /// brought up to date. onlyCheck stops once the checks are passed. The new level in var1,
        /// the new media folder in var2.
        /// </summary>
        private TVTAwesomiumParams createLegalSolution(myViewBag v, TVTAwesomiumParams p, bool onlyCheck)
        {
            string name = (p.command1 ?? "").Trim();
            if (name == "" || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return answer(p, "Error: missing parameters");
            legalParameters lp = legalSolutions(v).FirstOrDefault(x => x.id == p.var1);
            MediaItems media = getAccessibleMediaItem(v, p.var1);
            if (lp == null || media == null || !verifieSiScheduleLevelEstAccessible(v, p.var2, 0)) return answer(p, "Error: not authorized");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            if (db.getMediaItemFromNameSQL(media.level, name) != null) return answer(p, "Error: already exists");
            if (onlyCheck) return answer(p, "OK");
            List<ScheduleLevels> levels = db.getScheduleLevelsList(v.myTVTHelper.TVT.myCompanyID, v.tvtUser);
            int level = levels == null ? 0 : pasteScheduleLevel1(v, levels, lp.scheduleLevelId, p.var2, name, true);
            if (level == 0) return answer(p, "Error: cannot copy the level");
            pasteDirectoryTELREVEX(media.level, media.compteur, media.type, name, true, false, false);
            MediaItems copy = db.getMediaItemFromNameSQL(media.level, name);
            if (copy == null) return answer(p, "Error: cannot copy the medias");
            ScheduleLevels sl = getScheduleLevel(v, level);
            lp.id = copy.compteur;
            lp.scheduleLevelId = level;
            lp.scheduleLevelName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, level);
            lp.write(mediasDir + "\\misc\\LegalParameters\\config_" + copy.compteur + ".xml");
            publishSchedule(v, 0, level, 0, sl, 0, 1, "", "", "", "");
            legalDocVerifeSiDoitMettreAJourFichier(v, copy.compteur);
            p.var1 = level;
            p.var2 = copy.compteur;
            return answer(p, "OK");
        }

        // ---------------------------------------------------------------- Zenbetec stores

        /// <summary>The masters under which stores are made (the users above the stores' owners, as deleteZenbetecStore checks them).</summary>
        private static readonly int[] zenbetecMasters = { 1216, 18, 5253 };

        /// <summary>
        /// com 59: a store named command1 for the owner of mail command2, under master user var1
        /// (a user under one of the masters, in the caller's tree): its schedule level, playlist,
        /// media and design folders are made under the master's, named after it, and its user is
        /// made with them (a new password, sent by the scanner's welcome mail). The user's id in var1.
        /// </summary>
        private TVTAwesomiumParams createZenbetecStore(myViewBag v, TVTAwesomiumParams p)
        {
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            string name = (p.command1 ?? "").Trim();
            if (name == "" || string.IsNullOrEmpty(p.command2) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return answer(p, "Error: missing parameters");
            TVTUser master = db.getTVTUserFromIdSQL(p.var1);
            if (master == null || !zenbetecMasters.Contains(master.Admin) || !verifieSiUserEstAccessible(v, master)) return answer(p, "Error: not authorized");
            if (db.getTVTUserSQL(p.command2, v.myTVTHelper.TVT.myCompanyID, 0) != null) return answer(p, "Error: user already exists");
            TVTUser u = new TVTUser { Name = name, email = p.command2.Trim(), Admin = master.Compteur };
            u.startingLevel = db.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, master.startingLevel, name, "", 0);
            u.startingLevelDatabase = v.myTVTHelper.createMediaItemsDirectory(master.startingLevelDatabase, 5, name, false);
            u.startingLevelVideos = v.myTVTHelper.createMediaItemsDirectory(master.startingLevelVideos, 1, name, false);
            u.startingLevelDesigns = master.startingLevelDesigns == 0 ? 0 : v.myTVTHelper.createMediaItemsDirectory(master.startingLevelDesigns, 0, name, false);
            if (u.startingLevel == 0 || u.startingLevelDatabase == 0 || u.startingLevelVideos == 0) return answer(p, "Error: cannot create the store's levels");
            u.startingLevelGroups = master.startingLevelGroups;
            if (!addUserWithWelcome(v, u)) return answer(p, "Error: cannot create the user");
            p.var1 = u.Compteur;
            return answer(p, "OK");
        }

        /// <summary>com 63: store user var1 (in the caller's tree): its name, mail and levels, and the customer values of its schedule level, in command2.</summary>
        private TVTAwesomiumParams getZenbetecStoreDatas(myViewBag v, TVTAwesomiumParams p)
        {
            TVTUser u = v.myTVTHelper.TVT.tvtEVW.getTVTUserFromIdSQL(p.var1);
            if (u == null || !verifieSiUserEstAccessible(v, u)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, u.startingLevel);
            p.command2 = toBase64Json(new
            {
                id = u.Compteur, u.Name, u.email, u.Admin,
                scheduleLevel = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, u.startingLevel),
                playlists = getFullMediaItemName1(v, u.startingLevelDatabase).TrimEnd('\\'),
                medias = getFullMediaItemName1(v, u.startingLevelVideos).TrimEnd('\\'),
                designs = getFullMediaItemName1(v, u.startingLevelDesigns).TrimEnd('\\'),
                customer = sl == null ? null : new { sl.Societe, sl.clientName, sl.clientMail, sl.clientTel, sl.DistributeurId, sl.InstallateurId, sl.jjID, sl.licence }
            });
            return answer(p, "OK");
        }

        /// <summary>
        /// com 64: the licence of store level var1 as the licence server gives it
        /// (prive\zenbetecLicence.xml, command1 its address): POST {address}/Licences/Etat with
        /// the level's customer id; "OK" with the number of licences in var2 and the end date in
        /// command2 only when the server says it is valid; no licence is made here.
        /// </summary>
        private async Task<TVTAwesomiumParams> handleZenbetecLicence(myViewBag v, TVTAwesomiumParams p)
        {
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            ScheduleLevels sl = getScheduleLevel(v, p.var1);
            if (sl == null || sl.jjID == 0) return answer(p, "Error: no customer for this level");
            GeneralParams s = outsideSettings("zenbetecLicence");
            if (s == null) return answer(p, "Error: licence refused (no licence server)");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    HttpResponseMessage r = await client.PostAsync(s.command1.TrimEnd('/') + "/Licences/Etat", new FormUrlEncodedContent(new Dictionary<string, string> { { "client", sl.jjID.ToString() } }));
                    string body = await r.Content.ReadAsStringAsync();
                    System.Xml.Linq.XElement x = r.IsSuccessStatusCode ? System.Xml.Linq.XElement.Parse(body) : null;
                    if (x == null || (string)x.Element("statut") != "ok") return answer(p, "Error: licence refused " + ((string)x?.Element("message") ?? body));
                    p.var2 = (int?)x.Element("nb_licences") ?? 0;
                    p.command2 = (string)x.Element("expiration") ?? "";
                    return answer(p, "OK");
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Xml.XmlException || e is TaskCanceledException || e is UriFormatException || e is FormatException)
            {
                return answer(p, "Error: licence refused " + e.Message);
            }
        }

        // ---------------------------------------------------------------- NORVANIX stores

        /// <summary>The stores' head levels (named norvanix_... or ikeadm_...) of the caller's tree.</summary>
        private List<ScheduleLevels> norvanixHeads(myViewBag v)
        {
            Dictionary<int, ScheduleLevels> all = v.myTVTHelper.getScheduleLevels(v.tvtUser, false);
            return all.Values.Where(sl => (sl.name.StartsWith("norvanix_", StringComparison.OrdinalIgnoreCase) || sl.name.StartsWith("ikeadm_", StringComparison.OrdinalIgnoreCase))
                && v.myTVTHelper.verifieSiLevelDansStartingLevel(all, v.tvtUser, sl.compteur, v.tvtUser.startingLevel)).OrderBy(sl => sl.name).ToList();
        }

        /// <summary>The level of the stores' specific projects (Projet_Specifique) under head, null when there is none.</summary>
        private ScheduleLevels norvanixSpecific(myViewBag v, int head)
        {
            return v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, head, 1, "")?.FirstOrDefault(sl => sl.name.Equals("Projet_Specifique", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>com 84: the stores' head levels of the caller's tree in command2 (id, name, full name).</summary>
        private TVTAwesomiumParams returnNORVANIXLevels(myViewBag v, TVTAwesomiumParams p)
        {
            List<ScheduleLevels> l = norvanixHeads(v);
            p.var1 = l.Count;
            p.command2 = toBase64Json(l.Select(sl => new { id = sl.compteur, sl.name, fullName = v.myTVTHelper.getFullScheduleLevelName(v.tvtUser, sl.compteur) }));
            return answer(p, "OK");
        }

        /// <summary>com 70: the specific projects (levels under Projet_Specifique) of store head var1 in command2; var2 the Projet_Specifique level (0: none yet).</summary>
        private TVTAwesomiumParams returnNORVANIXSpecificProject(myViewBag v, TVTAwesomiumParams p)
        {
            if (!norvanixHeads(v).Any(sl => sl.compteur == p.var1)) return answer(p, "Error: not authorized");
            ScheduleLevels spe = norvanixSpecific(v, p.var1);
            p.var2 = spe?.compteur ?? 0;
            List<ScheduleLevels> l = spe == null ? new List<ScheduleLevels>() : v.myTVTHelper.TVT.tvtEVW.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, spe.compteur, 1, "") ?? new List<ScheduleLevels>();
            p.command2 = toBase64Json(l.Select(sl => new { id = sl.compteur, sl.name }));
            return answer(p, "OK");
        }

        /// <summary>
        /// com 71: specific project command1 for store head var1, made under its Projet_Specifique
        /// level (made when missing): "Borne: name" a kiosk of that template (var5 1 portrait),
        /// "Checkout" the checkout screens, "Tableau de presence" the staff presence board, "Tablettes
        /// Matelas" the HFB05 tablets of an IKEA store (var2 its database folder). With onlyCheck
        /// nothing is made once the checks are passed. The answer is the project's.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXSpecificProject(myViewBag v, TVTAwesomiumParams p, bool onlyCheck)
        {
            ScheduleLevels head = norvanixHeads(v).FirstOrDefault(sl => sl.compteur == p.var1);
            if (head == null) return answer(p, "Error: not authorized");
            string project = (p.command1 ?? "").Trim().ToLowerInvariant();
            int kind = project.StartsWith("borne: ") ? 1 : project == "checkout" ? 2 : project.Replace('_', ' ').StartsWith("tableau de presence") ? 3 : project == "tablettes matelas" ? 4 : 0;
            if (kind == 0) return answer(p, "Error: unknown project");
            if (onlyCheck) return answer(p, "OK");
            ScheduleLevels spe = norvanixSpecific(v, head.compteur);
            if (spe == null)
            {
                int id = v.myTVTHelper.TVT.tvtEVW.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, head.compteur, "Projet_Specifique", "", 0);
                spe = id == 0 ? null : getScheduleLevel(v, id);
                if (spe == null) return answer(p, "Error: cannot create level");
            }
            if (kind == 2) return createNORVANIXCheckout(v, p, head, spe);
            if (kind == 3) return createNORVANIXTableauDePresence(v, p, head, spe);
            if (kind == 4) return createIKEAHFB5Tablette(v, p, head, spe);
            return createNORVANIXBorne(v, p, head, spe);
        }

        /// <summary>com 75: a store head level norvanix_{command1} under level var1 with its Projet_Specifique level; their ids in var1 and var2.</summary>
        private TVTAwesomiumParams createNORVANIXScheduleLevel(myViewBag v, TVTAwesomiumParams p)
        {
            string name = (p.command1 ?? "").Trim();
            if (name == "") return answer(p, "Error: missing parameters");
            if (!verifieSiScheduleLevelEstAccessible(v, p.var1, 0)) return answer(p, "Error: not authorized");
            if (!name.StartsWith("norvanix_", StringComparison.OrdinalIgnoreCase)) name = "norvanix_" + name;
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            if ((db.getScheduleLevelsListSQL(v.myTVTHelper.TVT.myCompanyID, v.tvtUser, p.var1, 1, "") ?? new List<ScheduleLevels>()).Any(sl => sl.name.Equals(name, StringComparison.OrdinalIgnoreCase))) return answer(p, "Error: already exists");
            int head = db.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, p.var1, name, "", 0);
            int spe = head == 0 ? 0 : db.ScheduleLevelsAddSubLevel(v.myTVTHelper.TVT.myCompanyID, head, "Projet_Specifique", "", 0);
            if (spe == 0) return answer(p, "Error: cannot create level");
            p.var1 = head;
            p.var2 = spe;
            return answer(p, "OK");
        }

        /// <summary>The kinds of store users (prive\norvanixUserTypes.xml: profiles as the rights window keeps them, a name and the indexes of its rights joined by commas).</summary>
        private List<TELREVEXUserProfile> norvanixUserTypes()
        {
            return xmlSerial.load<List<TELREVEXUserProfile>>(BraraLinDir + "\\prive\\norvanixUserTypes.xml") ?? new List<TELREVEXUserProfile>();
        }

        /// <summary>com 81: the kinds of store users (their names, by index) in command2.</summary>
        private TVTAwesomiumParams returnNORVANIXUserType(myViewBag v, TVTAwesomiumParams p)
        {
            List<TELREVEXUserProfile> l = norvanixUserTypes();
            p.var1 = l.Count;
            p.command2 = toBase64Json(l.Select((t, i) => new { id = i, name = t.Name }));
            return answer(p, "OK");
        }

        /// <summary>
        /// com 82: a user of kind var2 for store head var1: mail command1, name command2, the
        /// store's level as its starting level, the kind's rights (those the caller holds), a new
        /// password sent by the scanner's welcome mail. Its id in var1.
        /// </summary>
        private TVTAwesomiumParams createNORVANIXUserType(myViewBag v, TVTAwesomiumParams p)
        {
            List<TELREVEXUserProfile> types = norvanixUserTypes();
            if (p.var2 < 0 || p.var2 >= types.Count || string.IsNullOrEmpty(p.command1)) return answer(p, "Error: bad parameters");
            if (!norvanixHeads(v).Any(sl => sl.compteur == p.var1)) return answer(p, "Error: not authorized");
            BraraLinLocalDatabase db = v.myTVTHelper.TVT.tvtEVW;
            if (db.getTVTUserSQL(p.command1, v.myTVTHelper.TVT.myCompanyID, 0) != null) return answer(p, "Error: user already exists");
            TVTUser u = new TVTUser { email = p.command1.Trim(), Name = string.IsNullOrEmpty(p.command2) ? p.command1.Trim() : p.command2, Admin = v.tvtUser.Compteur, startingLevel = p.var1, startingLevelVideos = v.tvtUser.startingLevelVideos, startingLevelDatabase = v.tvtUser.startingLevelDatabase };
            foreach (int i in idList(types[p.var2]._srights))
                if (i < u.R.rights.Length && v.tvtUser.R.rights[i] != 0) u.R.rights[i] = -1;
            u.rightString = u.R.saveRights();
            if (!addUserWithWelcome(v, u)) return answer(p, "Error: cannot create the user");
            p.var1 = u.Compteur;
            return answer(p, "OK");
        }

        /// <summary>
        /// com 85 (genericCommand and genericCommand2): database var1 (its masterDb.xml: a store's
        /// presence or checkout records) as an Excel-readable CSV (columns separated by ';'), in
        /// command2 as Base64, its file name in command3.
        /// </summary>
        private TVTAwesomiumParams norvanixExportDatas(myViewBag v, TVTAwesomiumParams p)
        {
            string dir = databaseDir(v, p.var1);
            if (dir == null) return answer(p, "Error: not authorized");
            myXML db = new myXML().loadMyXML(dir + "masterDb.xml");
            if (db == null) return answer(p, "Error: database not found");
            Func<string, string> cell = s => s.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Join(";", db.fields.Select(f => cell(f.name)))).Append("\r\n");
            int rows = db.fields.Count == 0 ? 0 : db.fields.Max(f => f.records.Count);
            for (int i = 0; i < rows; i++)
                sb.Append(string.Join(";", db.fields.Select(f => cell(i < f.records.Count ? f.records[i].val ?? "" : "")))).Append("\r\n");
            p.var2 = rows;
            p.command2 = Convert.ToBase64String(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray());
            p.command3 = Path.GetFileName(dir.TrimEnd('\\').Replace('\\', '/')) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";
            return answer(p, "OK");
        }
    }
}
