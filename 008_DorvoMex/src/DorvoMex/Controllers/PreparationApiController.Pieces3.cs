using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using DorvoMex.Models;
using QuaviZo.sources;

namespace DorvoMex.Controllers
{
    /// <summary>The members the pieces .2 and .10 call and no piece held (third part).</summary>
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
    }
}
