using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>The members the MediaActions and FentavanPublishing pieces call and no piece held.</summary>
    public partial class PreparationApiController : ApiController
    {
        /// <summary>
        /// The file of the masterDb.xml of salon salonId's sub-folder sub ("Playlist", "OP" or
        /// "Local", as fentavanCreeSalon makes them), "" when the salon has none.
        /// </summary>
        private string fentavanSalonDatabase(myViewBag v, int salonId, string sub)
        {
            List<MediaItems> ml = v.myTELREVEXHelper.TELREVEX.telrevexEVW.getMediaItemFromLevelSQL(v.myTELREVEXHelper.TELREVEX.myCompanyID, salonId, null, "", false, "");
            MediaItems f = ml?.FirstOrDefault(m => m.name.ToLower() == sub.ToLower());
            int id = f == null ? 0 : getmasterDbId(v, f.compteur);
            if (id == 0)
            {
                AjouteDebug("fentavanSalonDatabase no " + sub + "\\masterDb.xml in salon " + salonId);
                return "";
            }
            return (mediasDir + "\\misc\\Databases\\" + getFullMediaItemName1(v, id, "")).TrimEnd('\\');
        }

        /// <summary>
        /// Salon salonId's database sub loaded, with its file; null when it is missing or does not
        /// have the brand database's fields.
        /// </summary>
        private myXML fentavanLoadSalonDatabase(myViewBag v, int salonId, string sub, myXML brand, out string file)
        {
            file = fentavanSalonDatabase(v, salonId, sub);
            myXML db = file == "" ? null : new myXML().loadMyXML(file);
            if (db == null || db.fields == null || db.fields.Count < 2 || (brand != null && brand.fields.Count != db.fields.Count))
            {
                AjouteDebug("fentavanLoadSalonDatabase cannot load " + file + " or its fields differ from the brand's");
                return null;
            }
            return db;
        }

        /// <summary>A link record of a salon's Playlist database ("Playlist : OP", "Playlist : Local"), which publishing keeps.</summary>
        private static bool fentavanIsLink(myXML db, int i)
        {
            return db.fields.Count > 10 && i < db.fields[10].records.Count && db.fields[10].records[i].val.StartsWith("Playlist : ");
        }

        /// <summary>Removes from db the records for which remove is true.</summary>
        private static void fentavanRemoveRecords(myXML db, Func<int, bool> remove)
        {
            for (int i = db.fields[0].records.Count - 1; i >= 0; i--)
                if (remove(i))
                    foreach (myXMLField f in db.fields)
                        if (i < f.records.Count) f.records.RemoveAt(i);
        }

        /// <summary>Adds to db a copy of every record of source, except its link records.</summary>
        private static void fentavanAddRecords(myXML db, myXML source)
        {
            for (int i = 0; i < source.fields[0].records.Count; i++)
            {
                if (fentavanIsLink(source, i)) continue;
                for (int j = 0; j < db.fields.Count; j++)
                {
                    myXMLRecord r = i < source.fields[j].records.Count ? source.fields[j].records[i] : new myXMLRecord();
                    db.fields[j].records.Add(new myXMLRecord { id = r.id, val = r.val });
                }
            }
        }

        /// <summary>
        /// Publishes the brand's database into salon salonId: the records of the salon's
        /// Playlist\masterDb.xml become the brand's, and its links to the salon's OP and Local
        /// databases stay. Guess: nothing tells whether the salon's own records are replaced or
        /// kept beside the brand's; they are replaced, so that publishing again gives the same
        /// database. Returns "" or the error.
        /// </summary>
        private string fentavanPublishPlaylistOne(myViewBag v, myXML brand, int salonId)
        {
            myXML db = fentavanLoadSalonDatabase(v, salonId, "Playlist", brand, out string file);
            if (db == null) return "fentavanPublishPlaylistOne cannot load the Playlist database of " + salonId;
            fentavanRemoveRecords(db, i => !fentavanIsLink(db, i));
            fentavanAddRecords(db, brand);
            db.saveMyXML(file, false, false);
            AjouteDebug("fentavanPublishPlaylistOne " + file + " records=" + db.fields[0].records.Count);
            return "";
        }

        /// <summary>
        /// Publishes the brand's operation database (file, loaded as op) into salon salonId's
        /// OP\masterDb.xml: its records become op's, its own options stay. Guess: the salon's OP
        /// database holds only the operation published last. Returns "" or the error.
        /// </summary>
        private string fentavanPublishPlaylistOP(myViewBag v, string file, myXML op, int salonId)
        {
            myXML db = fentavanLoadSalonDatabase(v, salonId, "OP", op, out string dest);
            if (db == null) return "fentavanPublishPlaylistOP cannot load the OP database of " + salonId;
            fentavanRemoveRecords(db, i => true);
            fentavanAddRecords(db, op);
            db.saveMyXML(dest, false, false);
            AjouteDebug("fentavanPublishPlaylistOP " + file + " published in " + dest);
            return "";
        }

        /// <summary>
        /// Withdraws what was published into salon salonId: its Playlist\masterDb.xml keeps only
        /// its links to the OP and Local databases. Returns "" or the error.
        /// </summary>
        private string fentavanPublishPlaylistDeleteOne(myViewBag v, int salonId)
        {
            myXML db = fentavanLoadSalonDatabase(v, salonId, "Playlist", null, out string file);
            if (db == null) return "fentavanPublishPlaylistDeleteOne cannot load the Playlist database of " + salonId;
            fentavanRemoveRecords(db, i => !fentavanIsLink(db, i));
            db.saveMyXML(file, false, false);
            return "";
        }

        /// <summary>
        /// Withdraws operation op from salon salonId: the records of its OP\masterDb.xml that are
        /// the same as one of op's (every field equal) are removed, the others stay. Returns "" or
        /// the error.
        /// </summary>
        private string fentavanPublishPlaylistDeleteOPOne(myViewBag v, myXML op, int salonId)
        {
            myXML db = fentavanLoadSalonDatabase(v, salonId, "OP", op, out string file);
            if (db == null) return "fentavanPublishPlaylistDeleteOPOne cannot load the OP database of " + salonId;
            Func<myXML, int, string> key = (x, i) => string.Join("\u0001", x.fields.Select(f => i < f.records.Count ? f.records[i].val : ""));
            HashSet<string> ops = new HashSet<string>(Enumerable.Range(0, op.fields[0].records.Count).Select(i => key(op, i)));
            fentavanRemoveRecords(db, i => ops.Contains(key(db, i)));
            db.saveMyXML(file, false, false);
            return "";
        }

        /// <summary>
        /// The hours of headId's schedules copied onto scheduleLevelId's as they stand: the daily
        /// one and those of the seven weekdays that both levels have, whatever the day mask
        /// (pasteScheduleStartAndEndHoursOne copies only the days of the head's mask). Guess: the
        /// name tells only that it is the plain copy.
        /// </summary>
        private void pasteScheduleStartAndEndHoursOneSEScheduleSimple(myViewBag v, int headId, int scheduleLevelId)
        {
            copyScheduleHours(v, 1, headId, scheduleLevelId);
            for (int day = 1; day <= 7; day++)
                copyScheduleHours(v, 9 + day, headId, scheduleLevelId);
        }

        /// <summary>
        /// The start and end of the day that a level's timeSlot packs: the low byte counts
        /// half-hours from midnight, the end hour stands from bit 16 up; 0 is a whole day from 03:00.
        /// </summary>
        private static void timeSlotHours(int timeSlot, out TimeSpan start, out TimeSpan end)
        {
            if (timeSlot == 0)
            {
                start = end = TimeSpan.FromHours(3);
                return;
            }
            start = TimeSpan.FromMinutes((timeSlot & 255) * 30);
            end = TimeSpan.FromHours((timeSlot / 65536) % 24);
        }

        /// <summary>
        /// After level sl's time slot went from oldTimeSlot to sl.timeSlot, the elements of its
        /// schedules (the daily one and the weekdays') that began at the old start of the day begin
        /// at the new one, and those that ended at the old end end at the new one, so that the
        /// schedule still fills the day. Guess: the elements inside the day are left where they are.
        /// </summary>
        private void verifieStartHourSchedule(myViewBag v, ScheduleLevels sl, int oldTimeSlot)
        {
            timeSlotHours(oldTimeSlot, out TimeSpan oldStart, out TimeSpan oldEnd);
            timeSlotHours(sl.timeSlot, out TimeSpan newStart, out TimeSpan newEnd);
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            DateTime now = DateTime.Now;
            foreach (int type in new[] { 1, 10, 11, 12, 13, 14, 15, 16 })
            {
                int sid = db.trouveSiScheduleExiste(type, "", sl.compteur, false);
                Schedule sc = sid == 0 ? null : db.getScheduleSQL(sid, 1);
                if (sc?.sel == null) continue;
                for (int i = 0; i < sc.sel.Count; i++)
                {
                    SElement se = sc.sel[i];
                    bool changed = false;
                    if (se._StartTime.TimeOfDay == oldStart && oldStart != newStart)
                    {
                        se._StartTime = se._StartTime.Date + newStart;
                        changed = true;
                    }
                    if (se._EndTime.TimeOfDay == oldEnd && oldEnd != newEnd)
                    {
                        se._EndTime = se._EndTime.Date + newEnd;
                        changed = true;
                    }
                    if (changed) db.updateSElementSQL(ref se, now);
                }
            }
            AjouteDebug("verifieStartHourSchedule " + sl.compteur + " " + oldStart + "-" + oldEnd + " -> " + newStart + "-" + newEnd);
        }

        /// <summary>
        /// The logo that a design shows for database databaseName (a path under the databases'
        /// root): the first value of the database's field named "logo", "" when it has none; null
        /// without a signed-in user, "error: ..." when the database is out of reach or unreadable.
        /// Guess: no file tells where the logo is kept; a database field is where the designs take
        /// their values from. designName is only logged, since nothing tells what it changes.
        /// </summary>
        private string getLogoForDesignTELREVEX(string databaseName, string designName)
        {
            myViewBag v = getViewBag(true);
            if (v == null || v.userEmail == "") return null;
            databaseName = transString(databaseName, false);
            AjouteDebug("getLogoForDesignTELREVEX database=" + databaseName + " design=" + designName);
            if (verifyIfUserCanAccessMedia(v, databaseName, 5, true, null) == null) return "error: not authorized";
            myXML db = new myXML().loadMyXML(mediasDir + "\\misc\\Databases\\" + databaseName.TrimStart('\\'));
            if (db == null || db.fields == null) return "error: cannot load " + databaseName;
            myXMLField f = db.fields.FirstOrDefault(x => string.Equals(x.name, "logo", StringComparison.OrdinalIgnoreCase));
            return f?.records.Select(r => r.val).FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? "";
        }

        /// <summary>
        /// Creates the e-design eDesignName (an empty page template, media type 4) in media
        /// directory name, renamed eDesignName1, eDesignName2 ... when the name is taken, as the
        /// desktop program names a new design. Answers "OK: id" or "error: ...", null without a
        /// signed-in user. Guess: its file starts empty, to be written by the page editor.
        /// </summary>
        private string createEDesign1(string name, string eDesignName)
        {
            myViewBag v = getViewBag(true);
            if (v == null || v.userEmail == "") return null;
            name = transString(name ?? "", false).Trim('\\');
            MediaItems dir = verifyIfUserCanAccessMedia(v, name, 0, true, null);
            if (dir == null || dir.dirType != 1 || string.IsNullOrWhiteSpace(eDesignName)) return "error: not authorized";
            BraraLinLocalDatabase db = v.myTELREVEXHelper.TELREVEX.telrevexEVW;
            string n = null;
            for (int i = 0; i < 100 && n == null; i++)
                if (db.getMediaItemFromNameSQL(dir.compteur, eDesignName + (i == 0 ? "" : i.ToString())) == null) n = eDesignName + (i == 0 ? "" : i.ToString());
            if (n == null) return "error: name taken";
            int id = db.MediaItemsAddFileSQL(dir.compteur, 4, n);
            if (id == 0) return "error: " + db.error;
            string file = mediasDir + "\\" + mediaTypeDir(4) + "\\" + (name == "" ? "" : name + "\\") + n;
            creeTousDirectory(file);
            if (!System.IO.File.Exists(file)) System.IO.File.WriteAllText(file, "");
            AjouteDebug("createEDesign1 " + file + " id=" + id);
            return "OK: " + id;
        }
    }
}
