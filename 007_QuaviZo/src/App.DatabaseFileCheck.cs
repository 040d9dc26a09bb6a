/*
 * Checks and repairs one XML database file on disk, and provides small helpers for logging, UTF-8
 * XML serialization, time and calendar arithmetic, and statistics text. verifieDatabase1 loads the
 * file as a myXML whose fields each hold one record per row. It walks every row to remap ids, fix
 * paths, refresh modification stamps and register media links, then runs per-row PDF, multicast
 * and expiry checks on master databases. Failing rows are queued by index, their thumbnails are
 * copied, and they are removed from every field in descending order; the file is saved and a
 * reason logged only when a change flag was raised. getStatsText builds on the week and month
 * helpers to describe a conditionStats, while loadStatFile filters timestamped lines into a
 * statsEnreg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using QuaviZo.sources;
using Newtonsoft.Json;
using Microsoft.WindowsAPICodePack.Shell;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Returns a verifieDatabaseResult that gathers (name, id, label) entries from master rows;
        /// catchFL is set whenever a row or the whole pass threw. myParams is only read for the
        /// tvtparam2 remapping and may be null, which skips that remapping. doitRemoveCondBdd
        /// enables the expiry check on the tvtcond field. The file is rewritten only when fl ends
        /// true, so a pass that finds nothing to change leaves it untouched. A missing or
        /// unloadable file yields an empty result without catchFL.
        /// </summary>
        private verifieDatabaseResult verifieDatabase1(MediaItems mi, exportDatabaseParameters myParams = null, bool doitRemoveCondBdd = false) {
            verifieDatabaseResult res = new verifieDatabaseResult();

            string url1 = TVT.tvt.tvto.bufSX[10];
            // Lowering first lets the case-sensitive scheme Replace calls below also match an
            // upper-case scheme.
            url1 = url1.ToLower();
            url1 = url1.Replace("http://", "");
            url1 = url1.Replace("https://", "");
            // Without a slash the whole remainder is kept, including any port suffix.
            int idx = url1.IndexOf('/');
            if (idx != -1) {
                url1 = url1.Substring(0, idx).ToLower();
            }
            url1 = url1.ToLower();

            // name stays relative and is what res and several log lines report, while name2
            // becomes the absolute path under BraraLinDir. The deletedRecords code later relies on
            // exactly this BraraLinDir plus backslash prefix to recover the relative part.
            string name = getFullName(mi.compteur, true, false);
            string name2 = name;
            try {
                // traiteNorvanix1 receives the relative name, before the folder prefix is added,
                // and only for names containing one of these two file names.
                if (name2.Contains("TVRDJ.xml") || name2.Contains("TVRDJV2.xml")) {
                    traiteNorvanix1(name2);
                }
                AjouteDebugPart("verifieDatabase1 doit traiter: " + name2);
                // Every later existence check, master test and save uses this absolute form.
                name2 = TVT.BraraLinDir + "\\" + name2;

                if (System.IO.File.Exists(name2)) {
                    bool fl = false;
                    MediaItems mi2 = null;
                    string last1 = "";
                    myXML mx = new myXML();
                    // loadMyXML returns the loaded instance, or null when the file cannot be read,
                    // which only logs a message.
                    mx = mx.loadMyXML(name2);
                    if (mx != null) {
                        if (mx.tvtcond != "") {
                            timeConditions tc = prendConditions(mx.tvtcond);
                        }
                        // Field 0 decides the row count for every field, so all fields are
                        // expected to hold the same number of records. A file with a single field
                        // or no rows is neither checked nor saved.
                        if (mx.fields.Count > 1 && mx.fields[0].records.Count > 0) {
                            // désynchro
                            List<int> tbd = new List<int>();
                            // Each row has its own try, so an exception in one row is logged and
                            // sets catchFL. The loop then moves on to the next row, keeping any
                            // edits already made.
                            for (int ii1 = 0; ii1 < mx.fields[0].records.Count; ii1++) {
                                try {
                                    string tvtpreview = "";
                                    // The master test is a case-insensitive substring match on the
                                    // full path, repeated wherever master-only behaviour applies.
                                    // Fields 1, 2, 10 and 12 are read by position here, so a
                                    // master file with fewer fields throws into the row catch.
                                    if (name2.ToLower().Contains("masterdb.xml")) {
                                        int iiDE = 0;
                                        string iiDN = mx.fields[1].records[ii1].val;
                                        try {
                                            // A missing or non-numeric value leaves iiDE at 0,
                                            // which keeps the row out of the result list.
                                            iiDE = int.Parse(mx.fields[2].records[ii1].val);
                                        }
                                        catch {}
                                        if(iiDE != 0 && iiDN != "") {
                                            res.AjouteAListe(name, iiDE, iiDN);
                                        }
                                        // Field 12 of such a row is base64 of UTF-8 JSON, parsed
                                        // with Json.NET into an ePLVScreenHead2. The screen list
                                        // only serves to log when it is missing or empty. Bad
                                        // base64 throws FormatException into the row catch.
                                        if (mx.fields[10].records[ii1].val.StartsWith("TVTWidgetEplv2")) {
                                            AjouteDebugPart("!!!! for " + name + " TVTWidgetEplv detected");
                                            ePLVScreenHead2 head = null;
                                            List<ePLVScreen2> screens2 = null;
                                            string iipi1 = mx.fields[12].records[ii1].val;
                                            if (iipi1 != "") {
                                                byte[] iibase64 = System.Convert.FromBase64String(iipi1);
                                                iipi1 = System.Text.Encoding.UTF8.GetString(iibase64);
                                                head = JsonConvert.DeserializeObject<ePLVScreenHead2>(iipi1);
                                                if (head != null && head.screen != null) {
                                                    screens2 = head.screen.ToList();
                                                }
                                            }
                                            if (screens2 == null || screens2.Count == 0) {
                                              AjouteDebugPart("createZenbetecPied screens2 == null");
                                            }
                                        }
                                    }
                                    // Fields are matched by name for every row, so tvtpreview,
                                    // tvtparam1 and tvtparam2 may sit at any position in the file.
                                    for (int kk = 0; kk < mx.fields.Count; kk++) {
                                        if (mx.fields[kk].name == "tvtpreview") {
                                            tvtpreview = mx.fields[kk].records[ii1].val;
                                        }
                                        // For non-master files, tvtparam1 is base64 UTF-8 text
                                        // that may embed several base64 zones between
                                        // addMediaObjectbase64 tags. Each zone is decoded, and a
                                        // cloud media URL inside it is turned into a local path
                                        // whose id, when known, is linked to mi.compteur. This
                                        // branch never rewrites the stored field.
                                        if (mx.fields[kk].name == "tvtparam1" && !name2.ToLower().Contains("masterdb.xml")) {
                                            string rr1 = mx.fields[kk].records[ii1].val;
                                            if (rr1 != "") {
                                                byte[] base64 = System.Convert.FromBase64String(rr1);
                                                string ts = System.Text.Encoding.UTF8.GetString(base64);
                                                string tsbuf1 = ts;
                                                if (ts.Contains("<addMediaObjectbase64>")) {
                                                    string tsres = "";
                                                    // Each pass consumes one opening tag and leaves ts
                                                    // starting at the matching closing tag, so the next
                                                    // search finds the following zone. A missing closing
                                                    // tag ends the scan.
                                                    while (ts.Contains("<addMediaObjectbase64>")) {
                                                        int po = ts.IndexOf("<addMediaObjectbase64>");
                                                        if (po != -1) {
                                                            // 22 is the length of "<addMediaObjectbase64>", so
                                                            // ts is cut just after the opening tag and the
                                                            // closing-tag search starts inside the zone.
                                                            tsres += ts.Substring(0, po + 22);
                                                            ts = ts.Substring(po + 22);
                                                            po = ts.IndexOf("</addMediaObjectbase64>");

                                                            if (po != -1) {
                                                                string tsb64zone = ts.Substring(0, po);
                                                                // ts keeps the closing tag itself. The next pass
                                                                // does not stop on it because only the opening tag,
                                                                // which starts with "<add", is searched.
                                                                ts = ts.Substring(po);
                                                                // The zone text is itself base64; invalid content
                                                                // throws into the row catch and abandons the rest of
                                                                // this row.
                                                                byte[] base64v1 = System.Convert.FromBase64String(tsb64zone);
                                                                string ts1 = System.Text.Encoding.UTF8.GetString(base64v1);
                                                                string tsnd = "<mediaURL>TVTCloud:";
                                                                if (ts1.Contains(tsnd)) {
                                                                    po = ts1.IndexOf(tsnd);
                                                                    if (po != -1) {
                                                                        int po2 = ts1.IndexOf("</mediaURL>");
                                                                        // 10 is the length of "<mediaURL>", so media runs
                                                                        // from the cloud prefix up to the closing tag. With
                                                                        // the opening tag at index 0 and the closing tag at
                                                                        // 30, media is the 20 characters from index 10. A
                                                                        // closing tag found before the opening one gives a
                                                                        // negative length, which throws into the row catch.
                                                                        string media = ts1.Substring(po + 10, po2 - po - 10);
                                                                        string tsbefore = media;
                                                                        // The same cloud-to-local rewriting as in the master
                                                                        // branch, producing the lower-case c:\braralin form
                                                                        // that getIDFromName is queried with.
                                                                        tsbefore = tsbefore.Replace("TVTCloud:/medias/", "c:\\braralin\\");
                                                                        tsbefore = tsbefore.Replace("TVTCloud:/Medias/", "c:\\braralin\\");
                                                                        tsbefore = tsbefore.Replace('/', '\\');
                                                                        tsbefore = tsbefore.Replace("%20", " ");
                                                                        // Type 1 is the same lookup kind used for ordinary
                                                                        // media in the master branch. A result of 0 means no
                                                                        // id is known for the path, and nothing is counted.
                                                                        int idn = getIDFromName(1, tsbefore, false);
                                                                        if (idn != 0) {
                                                                            // The O counter counts every link attempted, while
                                                                            // the other counter grows only when
                                                                            // createTVTMediasDatabasesSQL reports success, so
                                                                            // their difference shows failed links.
                                                                            mediasDatabasesCountO++;
                                                                            // c’est un fichier du dossier medias pas database.On va le mettre dans tvtmediasdatabases au nom du databse a l’id corespondante
                                                                            if (TVT.tvtEVW.createTVTMediasDatabasesSQL(idn, mi.compteur, true)) {
                                                                                mediasDatabasesCount++;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else {
                                                                break;
                                                            }
                                                        }
                                                        else {
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        // tvtparam2 is only rewritten for master files when
                                        // myParams is given. Its base64 text holds a
                                        // TVTAwesomiumParams whose command1 is a comma list of old
                                        // compteur values, each mapped to the tempId of the
                                        // matching entry in myParams.mediaItems.
                                        if (mx.fields[kk].name == "tvtparam2" && name2.ToLower().Contains("masterdb.xml") && myParams != null) {
                                            string qq1 = mx.fields[kk].records[ii1].val;
                                            if (qq1 != "") {
                                                byte[] bb1 = System.Convert.FromBase64String(qq1);
                                                string st1 = System.Text.Encoding.UTF8.GetString(bb1);
                                                TVTAwesomiumParams tap = new TVTAwesomiumParams();

                                                // loadFromString returns a new instance, or null,
                                                // which leaves the field as it was.
                                                tap = tap.loadFromString(st1);
                                                if (tap != null) {
                                                    if (tap.command1 != "") {
                                                        // For example, command1 "5,x,7,9" with items 5→12
                                                        // and 7→7 and no item 9 becomes "12,7". "x" parses
                                                        // to 0 and is dropped, 9 is dropped with a log line,
                                                        // and fl is set because 5 changed.
                                                        List<string> s1 = tap.command1.Split(',').ToList();
                                                        // command1 is rebuilt from scratch, so every entry
                                                        // that cannot be mapped disappears from it.
                                                        tap.command1 = "";
                                                        if (s1 != null && s1.Count > 0) {
                                                            for (int oo1 = 0; oo1 < s1.Count; oo1++) {
                                                                int iii1 = 0;
                                                                try {
                                                                    iii1 = int.Parse(s1[oo1]);
                                                                }
                                                                catch {}
                                                                if (iii1 != 0) {
                                                                    int iii2 = -1;
                                                                    // A linear search where the first item with that
                                                                    // compteur wins.
                                                                    if (myParams.mediaItems != null && myParams.mediaItems.Count > 0) {
                                                                        for (int pps1 = 0; pps1 < myParams.mediaItems.Count; pps1++) {
                                                                            if (myParams.mediaItems[pps1].compteur == iii1) {
                                                                                iii2 = myParams.mediaItems[pps1].tempId;
                                                                                break;
                                                                            }
                                                                        }
                                                                    }
                                                                    if (iii2 == -1) {
                                                                        AjouteDebugPart("tvtparam2 pas pu trouver ancien index=" + iii1.ToString());
                                                                    }
                                                                    else {
                                                                        // The comma goes only between kept entries, so the
                                                                        // rebuilt list never starts with a comma.
                                                                        if (tap.command1 != "") tap.command1 += ",";
                                                                        if (iii2 != iii1) {
                                                                            fl = true;
                                                                            tap.command1 += iii2.ToString();
                                                                            AjouteDebugPart("tvtparam2 ancien index=" + iii1.ToString() + " nouveau=" + iii2.ToString());
                                                                        }
                                                                        else {
                                                                            tap.command1 += iii1.ToString();
                                                                            AjouteDebugPart("tvtparam2 même index=" + iii1.ToString());
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // The field is re-encoded even when nothing changed.
                                                        // It reaches disk only if fl is raised by this row
                                                        // or by another check.
                                                        mx.fields[kk].records[ii1].val = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tap.saveMyXMLToString()));
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // Only master files get the per-field media pass, which looks
                                    // at every field of this row whose type is "media".
                                    if (name2.ToLower().Contains("masterdb.xml")) {
                                        // si c’est le master DB : on fait tous les xml
                                        for (int jj1 = 0; jj1 < mx.fields.Count; jj1++) {
                                            switch (mx.fields[jj1].type) {
                                                case "media":
                                                    string val1 = mx.fields[jj1].records[ii1].val;
                                                    // Empty values, values containing a semicolon and
                                                    // records whose id is 0 are left untouched.
                                                    if (val1 != "" && !val1.Contains(";")) {
                                                        int idn = mx.fields[jj1].records[ii1].id;
                                                        if (idn != 0) {
                                                            // création des fichiers pour le flash
                                                            if (val1.ToLower().Contains("misc/databases/misc/databases/")) {
                                                                val1 = val1.Replace("misc/databases/misc/Databases/", "misc/databases/");
                                                                AjouteDebugPart("verifieDatabases ADPublish duplicate found for " + name2 + " val=" + val1);
                                                                mx.fields[jj1].records[ii1].val = val1;
                                                                fl = true;
                                                            }

                                                            // Turns a cloud URL into a local path. For example
                                                            // "TVTCloud:/medias/img/a%20b.jpg" becomes
                                                            // "c:\braralin\img\a b.jpg". Only the "medias" and
                                                            // "Medias" spellings are rewritten.
                                                            val1 = val1.Replace("TVTCloud:/medias/", "c:\\braralin\\");
                                                            val1 = val1.Replace("TVTCloud:/Medias/", "c:\\braralin\\");
                                                            val1 = val1.Replace('/', '\\');
                                                            val1 = val1.Replace("%20", " ");
                                                            // tp classifies the path: 1 for ordinary media, 0
                                                            // for a ".emi" extension (compared
                                                            // case-sensitively), and 5 for anything under
                                                            // misc\databases, which wins over 0. Paths left at 0
                                                            // get no further handling.
                                                            int tp = 1;
                                                            if (Path.GetExtension(val1) == ".emi") tp = 0;     // % rouge
                                                            if (val1.ToLower().Contains("\\misc\\databases")) tp = 5;   // xml rouge
                                                                                                                        // on vérifie l'idn
                                                            if (tp == 1) {
                                                                // The stored id is checked against the id currently
                                                                // known for the path. A different known id replaces
                                                                // the stored one, is noted in last1, and is used for
                                                                // the link and the weight lookup that follow; an
                                                                // unknown path keeps the stored id.
                                                                int idn1 = getIDFromName(tp, val1, false);
                                                                if (idn1 != 0) {
                                                                    if (idn != idn1) {
                                                                        // l'idn est changé
                                                                        last1 += "strange idn != id for media:" + val1 + " idn = " + idn1.ToString() + " id = " + idn.ToString() + "\r\n";
                                                                        mx.fields[jj1].records[ii1].id = idn1;
                                                                        fl = true;
                                                                    }

                                                                    mediasDatabasesCountO++;

                                                                    if (TVT.tvtEVW.createTVTMediasDatabasesSQL(idn1, mi.compteur, true)) {
                                                                        mediasDatabasesCount++;
                                                                    }

                                                                    // From here the current id, not the stored one, is
                                                                    // used for the mil lookup.
                                                                    idn = idn1;
                                                                }
                                                                // on recherche les poids
                                                                if (mi2 == null && idn != 0) {
                                                                    if (mil != null && mil.ContainsKey(idn)) {
                                                                        if (mil[idn].sizex != 0 && mil[idn].sizey != 0) {
                                                                            mi2 = mil[idn];
                                                                        }
                                                                    }
                                                                }

                                                                // The path built above uses lower-case "c:\braralin",
                                                                // so this case-sensitive Replace maps it onto the
                                                                // real install folder.
                                                                val1 = val1.Replace("c:\\braralin", TVT.BraraLinDir);
                                                                // A media file that no longer exists on disk marks
                                                                // its row for deletion rather than being edited.
                                                                if (!System.IO.File.Exists(val1)) {
                                                                    // on doit effacer ce fichier
                                                                    last1 += "cannot find " + val1 + ". Need to delete record at pos " + ii1.ToString() + "\r\n";
                                                                    tbd.Add(ii1);
                                                                    fl = true;
                                                                }
                                                                else {
                                                                    // on met a jour la date de modification
                                                                    if (mx.fields[3].records[ii1].val == "" || mx.fields[3].records[ii1].val.StartsWith("MediaLastModified:")) {
                                                                        try {
                                                                            FileInfo fi = new FileInfo(val1);
                                                                            DateTime date = fi.LastWriteTimeUtc;
                                                                            CultureInfo frFR1 = new CultureInfo("fr-FR");
                                                                            // The stamp uses the file's UTC last write time in
                                                                            // day/month/year hour:minute:second form, with fr-FR
                                                                            // culture supplying the slash separator.
                                                                            string dn = "MediaLastModified:" + date.ToString("dd/MM/yyyy HH:mm:ss", frFR1);
                                                                            // Writing only on a difference keeps an unchanged
                                                                            // media file from forcing a save of the playlist.
                                                                            if (mx.fields[3].records[ii1].val != dn) {
                                                                                AjouteDebugPart("verifieDatabases set lastModified for " + val1 + " to " + dn);
                                                                                mx.fields[3].records[ii1].val = dn;
                                                                                fl = true;
                                                                            }
                                                                        }
                                                                        catch { }
                                                                    }
                                                                }
                                                            }
                                                            // A database entry with a negative id is treated as
                                                            // a widget, and any other id as a sub-playlist file
                                                            // that must exist.
                                                            if (tp == 5) {
                                                                AjouteDebugPart("name11=" + name + " id=" + idn.ToString() + " " + mx.fields[10].records[ii1].val);
                                                                if (idn < 0) {
                                                                    // c’est un widget !
                                                                    string pt = "Widget : ";
                                                                    // unique turns true when another row carries the
                                                                    // same label. When no other row does, the text after
                                                                    // "Widget : " is extracted and logged, so "Widget :
                                                                    // Menu" gives "Menu". Nothing in the file changes in
                                                                    // this branch.
                                                                    if (mx.fields[10].records[ii1].val.StartsWith(pt)) {
                                                                        // c’est un subPlaylist
                                                                        bool unique = false;
                                                                        for (int kkk = 0; kkk < mx.fields[0].records.Count; kkk++) {
                                                                            if (kkk != ii1 && mx.fields[10].records[kkk].val == mx.fields[10].records[ii1].val) {
                                                                                unique = true;
                                                                                break;
                                                                            }
                                                                        }
                                                                        if(!unique) {
                                                                            pt = mx.fields[10].records[ii1].val.Substring(pt.Length);
                                                                            AjouteDebugPart("AjouteAListe temp=" + pt);
                                                                        }
                                                                    }
                                                                }
                                                                else {
                                                                    val1 = val1.Replace("c:\\braralin", TVT.BraraLinDir);
                                                                    // A missing sub-playlist is first retried under two
                                                                    // renamed folders. Only when its path contains
                                                                    // neither old folder name is the row queued for
                                                                    // deletion.
                                                                    if (!System.IO.File.Exists(val1)) {
                                                                        bool corre = false;
                                                                        AjouteDebugPart("verifieDatabases cannot find subPlaylist " + val1 + " in playlist " + name2);
                                                                        // Matching runs on the lower-cased path, which
                                                                        // File.Exists accepts on a case-insensitive Windows
                                                                        // file system. The stored value is then rewritten
                                                                        // with case-sensitive Replace calls and forward
                                                                        // slashes.
                                                                        string smal = val1.ToLower();
                                                                        string xtra = "\\Actualites_de_la_semaine\\".ToLower();
                                                                        if (smal.Contains(xtra)) {
                                                                            corre = true;
                                                                            smal = smal.Replace(xtra, "\\Actualites\\".ToLower());
                                                                            if (!System.IO.File.Exists(smal)) {
                                                                                AjouteDebugPart("verifieDatabases cannot find2 " + smal);
                                                                            } else {
                                                                                string before = mx.fields[jj1].records[ii1].val;
                                                                                // Only the exact mixed-case folder spelling is
                                                                                // replaced, after which backslashes become slashes
                                                                                // to match the stored URL form.
                                                                                mx.fields[jj1].records[ii1].val = mx.fields[jj1].records[ii1].val.Replace("Actualites_de_la_semaine", "Actualites");
                                                                                mx.fields[jj1].records[ii1].val = mx.fields[jj1].records[ii1].val.Replace('\\', '/');
                                                                                AjouteDebugPart("verifieDatabases found2!! replace with " + mx.fields[jj1].records[ii1].val + " from " + before);
                                                                                fl = true;
                                                                            }
                                                                        }
                                                                        // This second rename is tried on the path already
                                                                        // transformed by the first, so a path containing
                                                                        // both old names is checked with both replaced.
                                                                        xtra = "\\Publications_Generiques\\".ToLower();
                                                                        if (smal.Contains(xtra)) {
                                                                            corre = true;
                                                                            smal = smal.Replace(xtra, "\\Generiques\\".ToLower());
                                                                            if (!System.IO.File.Exists(smal)) {
                                                                                AjouteDebugPart("verifieDatabases cannot find3 " + smal);
                                                                            }
                                                                            else {
                                                                                string before = mx.fields[jj1].records[ii1].val;
                                                                                mx.fields[jj1].records[ii1].val = mx.fields[jj1].records[ii1].val.Replace("Publications_Generiques", "Generiques");
                                                                                mx.fields[jj1].records[ii1].val = mx.fields[jj1].records[ii1].val.Replace('\\', '/');
                                                                                AjouteDebugPart("verifieDatabases found3!! replace with " + mx.fields[jj1].records[ii1].val + " from " + before);
                                                                                fl = true;
                                                                            }
                                                                        }
                                                                        // Once either old folder name has matched, the row
                                                                        // is kept even if the renamed file is not found
                                                                        // either.
                                                                        if (!corre) {
                                                                            last1 += "cannot find subPlaylist " + val1 + " in playlist " + name2 + ".\r\n";
                                                                            tbd.Add(ii1);
                                                                            fl = true;
                                                                        }
                                                                    }
                                                                    else {
                                                                        // c’est un fichier du dossier medias pas database.On va le mettre dans tvtmediasdatabases au nom du playlist a l’id correspondante
                                                                        mediasDatabasesCountO++;
                                                                        AjouteDebugPart("verifieDatabases subplaylist createTVTMediasDatabasesSQL " + idn.ToString() + " " + mi.compteur.ToString() + " for " + val1 + " in " + name2);

                                                                        if (TVT.tvtEVW.createTVTMediasDatabasesSQL(idn, mi.compteur, true)) {
                                                                            mediasDatabasesCount++;
                                                                        }

                                                                        // Cas particulier pour un serveur donné
                                                                        if (url1 == "signage.customer.example") {
                                                                            AjouteDebugPart("verifieDatabases subplaylist zenbetec trouvé " + val1);
                                                                            string vval = val1.ToLower();
                                                                            if (vval.Contains("_diffusion") || vval.Contains("_rubrique")) {
                                                                                // Trailing commas are trimmed before parsing. A
                                                                                // non-empty condition string goes through
                                                                                // prendConditions and is re-serialized with
                                                                                // metConditions only when setIN was not already 1,
                                                                                // while an empty one becomes "setIN:1".
                                                                                string tval = mx.fields[5].records[ii1].val.TrimEnd(',');
                                                                                AjouteDebugPart("verifieDatabases subplaylist diff auto=" + val1 + " cond=" + tval);
                                                                                if (tval != "") {
                                                                                    timeConditions tc = prendConditions(tval);
                                                                                    if (tc.setIN != 1) {
                                                                                        tc.setIN = 1;
                                                                                        fl = true;
                                                                                        mx.fields[5].records[ii1].val = metConditions(tc); 
                                                                                    }
                                                                                }
                                                                                else {
                                                                                    mx.fields[5].records[ii1].val = "setIN:1";
                                                                                    fl = true;
                                                                                }
                                                                                AjouteDebugPart("verifieDatabases après cond=" + mx.fields[5].records[ii1].val);
                                                                            }
                                                                        }


                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    break;
                                            }
                                        }

                                    }

                                }
                                catch (Exception e) {
                                    // A row-level failure is recorded in catchFL but neither stops
                                    // later rows nor prevents the save.
                                    if (e.Message != null) AjouteDebugPart("updateDatabases error1:" + e.Message);
                                    res.catchFL = true;
                                }
                            }

                            // A second pass over master rows. verifieSiRecordValidePDF and
                            // verifieSiRecordValideMulticast return 1 to have the row deleted and
                            // 2 to have the file saved with their edits, and their messages are
                            // appended to last1. Unlike the first pass, this loop has no per-row
                            // try, so any exception goes to the outer catch and the file is not
                            // saved.
                            if (name2.ToLower().Contains("masterdb.xml")) {

                                int mxfc = mx.fields.Count;
                                int condi = 0;
                                // condi stays 0, which disables the expiry check, unless
                                // doitRemoveCondBdd is set and a field named tvtcond is found. The
                                // search starts at 1, so field 0 is never chosen.
                                if (doitRemoveCondBdd) {
                                    for (int ii2 = 1; ii2 < mxfc; ii2++) {
                                        if (mx.fields[ii2].name == "tvtcond") {
                                            condi = ii2;
                                            break;
                                        }
                                    }
                                }
                                // Rows already queued in the first pass are checked again and may
                                // be queued twice.
                                for (int ii3 = 0; ii3 < mx.fields[0].records.Count; ii3++) {
                                    string last2 = "";
                                    int op1 = verifieSiRecordValidePDF(name2, mx, ii3, ref last2);
                                    if (op1 == 1) {
                                        last1 += "doit supprimer enregistrement pos=" + ii3.ToString() + "\r\n" + last2;
                                        tbd.Add(ii3);
                                        fl = true;
                                    }
                                    if (op1 == 2) {
                                        fl = true;
                                        last1 += "doit sauvegarder modif pour pdf pos=" + ii3.ToString() + "\r\n" + last2;
                                    }
                                    last2 = "";
                                    op1 = verifieSiRecordValideMulticast(mi, name2, mx, ii3, ref last2);
                                    if (op1 == 1) {
                                        last1 += "doit supprimer enregistrement1 pos=" + ii3.ToString() + "\r\n" + last2;
                                        tbd.Add(ii3);
                                        fl = true;
                                    }
                                    if (op1 == 2) {
                                        fl = true;
                                        last1 += "doit sauvegarder modif pour multiDiffusion pos=" + ii3.ToString() + "\r\n" + last2;
                                    }
                                    if (condi != 0) {
                                        // recherche de failextended 
                                        string hog = mx.fields[condi].records[ii3].val;
                                        int po = hog.IndexOf("ed:");
                                        if (po != -1) {
                                            // on vérifie si la date est < aujourdhui
                                            List<string> qq = hog.Split(',').ToList();
                                            if (qq != null && qq.Count > 0) {
                                                for (int ii4 = 0; ii4 < qq.Count; ii4++) {
                                                    if (qq[ii4].StartsWith("ed:")) {
                                                        string dojo = qq[ii4].Substring(3);
                                                        CultureInfo frFR1 = new CultureInfo("fr-FR");
                                                        DateTime dt = DateTime.ParseExact(dojo, @"d\/M\/yyyy", frFR1);
                                                        DateTime dcu = DateTime.Now;
                                                        dcu = new DateTime(dcu.Year, dcu.Month, dcu.Day);
                                                        if (dt < dcu) {
                                                            last1 += "doit supprimer pour condition dépassée pos = " + ii3.ToString() + " id = " + mx.fields[0].records[ii3].val + " cond = " + hog + "\r\n";
                                                            tbd.Add(ii3);
                                                            fl = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Nothing is written to disk unless some step set fl. tbd can only be
                            // non-empty for master files, since every deletion check above is
                            // master-only.
                            if (fl) {
                                // re suppression des records non valides
                                if (tbd.Count > 0) {
                                    if (name2.ToLower().Contains("masterdb.xml")) {
                                        // on sauvegarde les enregistrements supprimés dans deletedRecords
                                        string path1 = TVT.BraraLinDir + "\\";
                                        // Builds the name used in the deletedRecords file names,
                                        // which relies on name2 lying under
                                        // BraraLinDir\misc\Databases. For example
                                        // "misc\Databases\shop\masterdb.xml" becomes
                                        // "misc_Databases_shop_masterdb", and cutting the 15
                                        // characters of "misc\Databases\" leaves "shop_masterdb".
                                        // A shorter path makes Substring throw into the outer
                                        // catch, so nothing is saved for this file.
                                        int le = path1.Length;
                                        path1 = name2.Substring(le);
                                        AjouteDebugPart("verifieDatabases name1=" + path1);
                                        string lastName = path1.Replace('\\', '_');
                                        lastName = lastName.Replace('/', '_');
                                        lastName = Path.GetFileNameWithoutExtension(lastName);
                                        string misc1 = @"misc\Databases\";
                                        lastName = lastName.Substring(misc1.Length);
                                        CultureInfo frFR1 = new CultureInfo("fr-FR");
                                        // fixedName is a prefix built from the local time,
                                        // "_delete_", the shortened name and "_pos_". It is handed
                                        // to verifieDatabases_copyThumbnail together with the row
                                        // index.
                                        string fixedName = TVT.BraraLinDir + "\\deletedRecords\\" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss", frFR1) + "_delete_" + lastName + "_pos_";
                                        // Rows are visited from last to first so that RemoveAt
                                        // does not shift indexes not yet visited. The break after
                                        // the first match makes duplicate entries in tbd harmless.
                                        for (int ii5 = mx.fields[0].records.Count - 1; ii5 >= 0; ii5--) {
                                            for (int jj1 = 0; jj1 < tbd.Count; jj1++) {
                                                if (tbd[jj1] == ii5) {
                                                    // base1 is the relative folder plus the file name
                                                    // without extension, for example
                                                    // "misc\Databases\shop\masterdb".
                                                    string base1 = Path.GetDirectoryName(path1) + "\\" + Path.GetFileNameWithoutExtension(name2);
                                                    verifieDatabases_copyThumbnail(mx, base1, fixedName, ii5);                             
                                                    int ddn = 0;
                                                    try {
                                                        ddn = int.Parse(mx.fields[0].records[ii5].val);
                                                    }
                                                    catch { }
                                                    string tvtdb = "";
                                                    int tvtid = 0;
                                                    // tvtdb and tvtid are read from the row while it is
                                                    // removed from every field in the same loop, so all
                                                    // fields keep the same length.
                                                    for (int kk = 0; kk < mx.fields.Count; kk++) {
                                                        if (mx.fields[kk].name == "tvtdb") {
                                                            tvtdb = mx.fields[kk].records[ii5].val;
                                                        }
                                                        if (mx.fields[kk].name == "tvtid") {
                                                            try {
                                                                tvtid = int.Parse(mx.fields[kk].records[ii5].val);
                                                            }
                                                            catch { }
                                                        }
                                                        mx.fields[kk].records.RemoveAt(ii5);
                                                    }
                                                    // When the deleted row came from another database in
                                                    // the same folder, that file, named tvtdb plus
                                                    // ".xml", is asked to drop its old conditions for
                                                    // tvtid. The current file is skipped by comparing
                                                    // full paths.
                                                    if (tvtdb != "" && tvtid != 0) {
                                                        string ss2 = Path.GetDirectoryName(name2) + "\\" + tvtdb + ".xml";
                                                        if (ss2 != name2) {
                                                            removeOldConditionsDansOriginalDatabase(ss2, tvtid);
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The save happens whether or not rows were deleted, since fl can
                                // come from edits alone. saveReason then records last1 under
                                // "playlist".
                                mx.saveMyXML(name2, false, false);
                                AjouteDebugPart("verifieDatabases playlist=" + name2 + " Updated");
                                // on a modifié la playlist, il faudra la télécharger
                                saveReason("playlist updated name=" + name2 + "\r\n" + last1 + "\r\n", "playlist");
                            }
                            else {
                                // An unchanged file still leaves a trace when a check produced
                                // messages.
                                if (last1 != "") {
                                    saveReason("playlist not updated with message name=" + name2 + "\r\n" + last1 + "\r\n", "playlist");
                                }
                            }
                        }
                    }
                    else {
                        AjouteDebugPart("verifieDatabase1 pas pu charger1 " + name2);
                    }
                }
                else {
                    AjouteDebugPart("verifieDatabase1 pas pu charger " + name2);
                }
            }
            catch (Exception e1) {
                // Any exception outside the per-row try, including one from the second pass or the
                // deletion step, ends processing without saving and sets catchFL.
                if (e1.Message != null) AjouteDebugPart("verifieDatabase1 error:" + e1.Message);
                res.catchFL = true;
            }
            return res;
        }
        /// <summary>
        /// Appends one line to a fixed log file, prefixed with the local time in the current
        /// culture's default format, and creates the file when isFileExist reports it missing.
        /// Every failure is swallowed, so logging never interrupts the caller.
        /// </summary>
        private void AjouteDebugTemp(string mes)
        {
            try
            {

                StreamWriter sw;
                string log = @"c:\braralin\logscanner.txt";

                if (isFileExist(log))
                {
                    sw = File.AppendText(log);
                }
                else
                {
                    sw = File.CreateText(log);
                }
                sw.WriteLine(DateTime.Now.ToString() + ":" + mes);

                sw.Flush();
                sw.Close();
                sw.Dispose();
            }
            catch
            {
            }
        }


        //****************** fonctions a part


        public byte[] StringToUTF8ByteArray(string pXmlString)
        {
            // Encodes the whole string as UTF-8 without a byte-order mark; a null argument throws.
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        // Convert a UTF8 byte array to string
        public string UTF8ByteArrayToString(Byte[] characters)
        {

            // Decodes the whole array; invalid byte sequences become replacement characters rather
            // than throwing.
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters, 0, characters.Length);
            return (constructedString);
        }

        // Deserialize a XML string to object
        public object DeserializeObjectString(String filename, Object pObject)
        {
            // The filename parameter actually carries the XML text, which is re-encoded to UTF-8
            // and read by an XmlSerializer built for the runtime type of pObject. pObject only
            // supplies that type, and a new instance is returned. Malformed XML throws to the
            // caller.
            XmlSerializer bf = new XmlSerializer(pObject.GetType());
            MemoryStream memStream = new MemoryStream(StringToUTF8ByteArray(filename));
            return bf.Deserialize(memStream);

        }

        // Serialize an object to a string
        public string SerializeObject(Object pObject)
        {
            string XmlString = "";
            try
            {
                // Serializes with indentation into memory through a UTF-8 XmlTextWriter and
                // decodes the buffer back into a string. Any failure is logged and an empty string
                // is returned.
                MemoryStream memoryStream = new MemoryStream();
                XmlSerializer xs = new XmlSerializer(pObject.GetType());
                XmlTextWriter xmlTextWriter =
                   new XmlTextWriter(memoryStream, Encoding.UTF8);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                xs.Serialize(xmlTextWriter, pObject);
                // BaseStream is the same MemoryStream passed to the writer, so this cast only
                // reads it back.
                memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
                XmlString = UTF8ByteArrayToString(memoryStream.ToArray());
            }
            catch (Exception e)
            {
                AjouteDebugPart("ERROR2:" + e.Message.ToString());
            }
            return XmlString;
        }

        /// <summary>
        /// h is a count of minutes turned into hours and minutes, so 125 becomes "2:05" and 600
        /// becomes "10:00". 0 returns message 1861 instead.
        /// </summary>
        public string getHeure(int h)
        {
            if (h == 0) return TVT.getMessage(1861);            // indifferent
            {
                // The minutes are taken before h is divided, and D2 pads them to two digits.
                int mi = h % 60; h /= 60;
                int sc = 0;
                return (string.Format("{0:D}:{1:D2}", h, mi));
            }
        }
        // Fonctions pour la création des stats
        // attention on considère que samedi et dimanche sont des WEEKEND
        // on considère que les semaines commencent le lundi
        // dt : une DateTime
        // pour trouver le lundi de la semaine de dt
        //
        //  0:Lundi;1:Mardi;2:Mercredi;3:Jeudi;4:Vendredi;5:Samedi;6:Dimanche
        //
        public DateTime getDateDebutSemaine(DateTime dt, int debut)        // 0 = lundi 1 = mardi . . .
        {
            // debut 0 to 6 selects Monday to Sunday as the first day of the week; any other value
            // keeps Monday.
            DayOfWeek lundi = DayOfWeek.Monday;
            switch (debut) {
                case 0:
                    lundi = DayOfWeek.Monday;
                    break;
                case 1:
                    lundi = DayOfWeek.Tuesday;
                    break;
                case 2:
                    lundi = DayOfWeek.Wednesday;
                    break;
                case 3:
                    lundi = DayOfWeek.Thursday;
                    break;
                case 4:
                    lundi = DayOfWeek.Friday;
                    break;
                case 5:
                    lundi = DayOfWeek.Saturday;
                    break;
                case 6:
                    lundi = DayOfWeek.Sunday;
                    break;
            }
            // DayOfWeek numbers Sunday as 0, so a negative difference wraps by 7. For a Sunday
            // with Monday as the start, diff is 0 - 1 = -1, becomes 6, and the result is the
            // Monday six days earlier. A date already on the start day returns itself.
            int diff = (int)dt.DayOfWeek - (int)lundi;
            if (diff < 0)
            {
                diff += 7;
            }
            // .Date drops the time of day, so the result is at midnight.
            return dt.AddDays(-1 * diff).Date;
        }
        // pour trouver le dimanche de la semaine de dt
        // quand debut = lundi (semaine commence le lundi)
        public DateTime getDateFinSemaine(DateTime dt)
        {
            // The week always starts on Monday here. For a Wednesday, diff is 2, giving that
            // week's Monday and then the Sunday six days later; a Sunday input returns itself.
            DayOfWeek lundi = DayOfWeek.Monday;
            int diff = (int)dt.DayOfWeek - (int)lundi;
            if (diff < 0)
            {
                diff += 7;
            }
            dt = dt.AddDays(-1 * diff).Date;
            return dt.AddDays(6).Date;
        }
        // pour trouver le premier jour du mois de dt
        public DateTime getDateDebutMois(DateTime dt)
        {
            // The time of day is dropped along with the day.
            return new DateTime(dt.Year, dt.Month, 1);
        }
        // pour trouver le dernier jour du mois de dt
        public DateTime getDateFinMois(DateTime dt)
        {
            DateTime de = new DateTime(dt.Year, dt.Month, 1);
            // Steps to the first of the next month and back one day, so AddMonths supplies month
            // lengths and leap years; any date in a 30-day month gives day 30.
            return de.AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Builds display text for a conditionStats, with every piece followed by sr. Type 2
        /// describes a week from getDateDebutSemaine, type 3 a calendar month, and type 4 a range
        /// between two dates. Type 1 adds fixed messages, plus the date when type1 is 2.
        /// </summary>
        public string getStatsText(conditionStats stat, string sr)
        {
            string res = "";
            CultureInfo frFR = new CultureInfo("fr-FR");
            // A date equal to this value counts as not set and produces message 2209 instead of a
            // date.
            DateTime n1 = new DateTime(1900, 1, 1);
            switch (stat.type)
            {
                case 1:
                    res += TVT.getMessage(2197) + sr;
                    switch(stat.type1)
                    {
                        case 0:
                            res += TVT.getMessage(2201) + sr;
                            break;
                        case 1:
                            res += TVT.getMessage(2202) + sr;
                            break;
                        case 2:
                            res += TVT.getMessage(2203) + sr;
                            if (stat.maDate != n1)
                            {
                                res += TVT.getMessage(2203) + "=" + stat.maDate.ToString("yyyy-MM-dd", frFR) + sr;
                            }
                            else
                            {
                                res += TVT.getMessage(2209);
                            }
                            break;
                    }
                    break;
                case 2:
                    res += TVT.getMessage(2198) + sr;
                    switch (stat.type1)
                    {
                        case 0:
                            res += TVT.getMessage(2204) + sr;
                            break;
                        case 1:
                            res += TVT.getMessage(2205) + sr;
                            break;
                        case 2:
                            if (stat.maDate != n1)
                            {
                                // type2 serves both as the week start passed to
                                // getDateDebutSemaine and as the day message chosen below, so both
                                // always agree. The range spans seven days inclusive.
                                DateTime du = getDateDebutSemaine(stat.maDate, stat.type2);
                                DateTime da = du.AddDays(6);
                                res += TVT.getMessage(1884) + " " + du.ToString("yyyy-MM-dd", frFR) + " " + TVT.getMessage(1880) + " " + da.ToString("yyyy-MM-dd", frFR) + sr;
                            }
                            else
                            {
                                res +=TVT.getMessage(2209) + sr;
                            }
                            break;
                    }
                    res += TVT.getMessage(2211)+":";
                    // Values 0 to 5 map to messages 330 to 335 and 6 maps to 329; any other value
                    // adds nothing before the separator.
                    switch(stat.type2)
                    {
                        case 0:
                            res += TVT.getMessage(330);
                            break;
                        case 1:
                            res += TVT.getMessage(331);
                            break;
                        case 2:
                            res += TVT.getMessage(332);
                            break;
                        case 3:
                            res += TVT.getMessage(333);
                            break;
                        case 4:
                            res += TVT.getMessage(334);
                            break;
                        case 5:
                            res += TVT.getMessage(335);
                            break;
                        case 6:
                            res += TVT.getMessage(329);
                            break;
                    }
                    res += sr;
                    break;
                case 3:
                    res += TVT.getMessage(2199) + sr;
                    switch (stat.type1)
                    {
                        case 0:
                            res += TVT.getMessage(2207) + sr;
                            break;
                        case 1:
                            if (stat.maDate != n1)
                            {
                                // The range runs from the first to the last day of stat.maDate's
                                // month.
                                res += TVT.getMessage(1884) + " " + getDateDebutMois(stat.maDate).ToString("yyyy-MM-dd", frFR) + " " + TVT.getMessage(1880) + " " + getDateFinMois(stat.maDate).ToString("yyyy-MM-dd", frFR) + sr;
                            }
                            else
                            {
                                res += TVT.getMessage(2209) + sr;
                            }
                            break;
                    }
                    break;
                case 4:
                    res += TVT.getMessage(2200) + sr;
                    // Both dates must be set; otherwise only message 2209 is added.
                    if(stat.maDate == n1 || stat.maDate1 == n1)
                    {
                        res += TVT.getMessage(2209) + sr;
                    }
                    else
                    {
                        res += TVT.getMessage(1884) + " " + stat.maDate.ToString("yyyy-MM-dd", frFR) + " " + TVT.getMessage(1880) + " " + stat.maDate1.ToString("yyyy-MM-dd", frFR) + sr;
                    }
                    break;
            }
            // Added for any type when message 2480 is non-empty, so an unknown type yields just
            // this line or an empty string.
            if(stat.includeSubvel == 1)
            {
                string txt1 = TVT.getMessage(2480);
                if(txt1 != null && txt1 != "")
                {
                    res += txt1 + sr;
                }
            }
            return res;
        }

        /// <summary>
        /// Reads one "yyyy-MM-dd HH:mm:ss" timestamp per line and adds each one within [startDate,
        /// endDate) to enreg under id, lower bound included and upper bound excluded. A missing
        /// file or an unparseable line silently ends reading, and logs already added are kept. The
        /// returned string is always empty.
        /// </summary>
        public string loadStatFile(string filename, int id, conditionStats stat, statsEnreg enreg)
        {
            CultureInfo frFR = new CultureInfo("fr-FR");
            string buf = "";
            try
            {
                StreamReader f = new StreamReader(filename, Encoding.UTF8);
                while (true)
                {
                    string s = f.ReadLine();
                    if (s != null)
                    {
                        // The pattern must match exactly, with hyphens and colons, so any extra
                        // text on a line throws and stops the read.
                        DateTime a = DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", frFR);
                        if (a >= stat.startDate && a < stat.endDate)
                        {
                            enreg.AddLog(id, a);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                f.Close();
                f.Dispose();
            }
            catch
            {
            }
            return buf;

        }
    }
}
