/*
 * Builds playout statistics reports for one media item, one schedule group or one schedule level.
 * Each report turns a stats configuration string into a conditionStats date range and scans
 * log_*.txt files under the StatsPlayout folder. It gathers the results into statsEnreg records,
 * which the affiche* helpers render as plain text or HTML; the br separator follows modeHTML.
 * Every report builder catches exceptions and appends the message to the text it returns rather
 * than throwing. Also here: spreadsheet column lettering, a readable description of a job's
 * recurrence, and helpers that encrypt or decrypt option, group and schedule payloads through
 * Chilkat RSA and AES objects.
 */
using System;

using System.Windows;
using System.Collections.Generic;
using System.Linq;

using Chilkat;
using System.Globalization;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.Http;

namespace QuaviZo
{
    public partial class App : Application
    {
        /// <summary>
        /// Reports one media item. It reads every log in StatsPlayout\Medias\ID{compteur} that
        /// getIDDiffFromLog accepts for the date range, and passes the nonzero int it returns as
        /// the id to getComputerFromId and loadStatFile. All accepted logs feed a single
        /// statsEnreg, which afficheStatsEnreg and afficheStatsEnregP2 then render below a header
        /// of name, duration and period.
        /// </summary>
        public string getStats(sources.MediaItems mei, bool modeHTML)
        {
            string ret = "";
            string br = "\r\n";
            DateTime startDate, endDate;
            // Dates are always written with an explicit "yyyy-MM-dd" pattern, so this culture does
            // not change the field order of the output.
            CultureInfo cul = new CultureInfo("fr-FR");
            try
            {
                // The separator is chosen before any text is appended, so even the early "no stats
                // config" message ends with the right line break for the mode.
                if (modeHTML) { br = "<br/>\n"; }
                // An empty configuration returns only this message, without the header or the
                // footer lines.
                if (mei.statsConfig == "")
                {
                    ret = "no stats config found!" + br;
                    return ret;
                }
                sources.conditionStats statsconf = new sources.conditionStats();
                statsconf.Param = mei.statsConfig;
                // Param is assigned before these two calls, and startDate and endDate are read
                // only after them, so the reported period comes from this configuration.
                statsconf.metArgument();
                statsconf.putConditions();
                string media_name = "";
                // With no title, name serves as both the heading and media_name. With a title, the
                // title heads the report and name is shown separately as the filename.
                if (mei.title == null || mei.title == "")
                {
                    ret += "Media: " + mei.name + br;
                    media_name = mei.name;
                }
                else
                {
                    ret += "Media: " + mei.title + br;
                    ret += "filename: " + mei.name + br;
                    media_name = mei.title;
                }
                ret += "duration: " + makeDuree(mei.duration) + br;
                ret += getStatsText(statsconf, br);
                ret += br;
                ret += "from " + statsconf.startDate.ToString("yyyy-MM-dd", cul) + " to " + statsconf.endDate.ToString("yyyy-MM-dd", cul) + br;
                startDate = statsconf.startDate;
                endDate = statsconf.endDate;

                int ID = mei.compteur;
                // Example: compteur 42 gives BraraLinDir + "\StatsPlayout\Medias\ID42".
                string statdir = TVT.BraraLinDir + "\\StatsPlayout\\Medias\\ID" + ID.ToString();
                if (!Directory.Exists(statdir))
                {
                    // A missing directory is reported inline, but execution continues to the
                    // footer, so the result is still a complete report.
                    ret += "no stats for id=" + ID.ToString() + " directory not found (" + statdir + ")" + br;
                }
                else
                {
                    sources.statsEnreg ste = new sources.statsEnreg();
                    // The record starts with the configured start date before any log is loaded
                    // into it.
                    ste.startDate = statsconf.startDate;

                    // Directory.GetFiles does not guarantee any order, so logs are merged in
                    // whatever order the file system returns them.
                    var logfiles = Directory.GetFiles(statdir, "log_*.txt");
                    foreach (var file in logfiles)
                    {
                        string fichier = "";
                        // A return value of 0 means the log is skipped. Any other value is treated
                        // as a device id.
                        int ii = getIDDiffFromLog(file, startDate, endDate, ref fichier);
                        if (ii != 0)
                        {
                            // A device is excluded when its PCName begins with "_" or when bit
                            // value 2 is set in doNotSendAlarm. Example: doNotSendAlarm 3 gives 3
                            // & 2 = 2 and is excluded, while 1 gives 0 and is kept. Ids with no
                            // known computer (cmpu null) are still loaded.
                            bool dmodead = true;
                            var cmpu = getComputerFromId(ii);
                            if (cmpu != null)
                            {
                                if (cmpu.PCName.StartsWith("_") || (cmpu.doNotSendAlarm & 2) != 0) { dmodead = false; }
                            }
                            if (dmodead) loadStatFile(file, ii, statsconf, ste);
                        }
                    }

                    // The per-device breakdown comes first, then the second rendering, which also
                    // receives the display name and the id.
                    ret += afficheStatsEnreg(statsconf, ste, br, modeHTML);

                    ret += br;
                    ret += afficheStatsEnregP2(media_name, mei.compteur, statsconf, ste, br, modeHTML);
                }
                ret += br;
                ret += "BraraLin (c) DORRERA 2022" + br;
                ret += "www.signage-app.example";

            }
            catch (Exception e)
            {
                // Whatever text was built before the failure is kept, and the footer lines are
                // skipped.
                ret += br;
                ret += "exception error=" + e.Message + br;
            }
            return ret;
        }


        /// <summary>
        /// Copies the list by serializing it to XML with TVT.SerializeObject and deserializing that
        /// string again, passing the new empty list along and casting the result back to
        /// List&lt;SEItem&gt;.
        /// </summary>
        public List<sources.SEItem> copySEItems(List<sources.SEItem> s)
        {
            string xml = TVT.SerializeObject(s);
            List<sources.SEItem> sl = new List<sources.SEItem>();
            sl = (List<sources.SEItem>)TVT.DeserializeObjectString(xml, sl);
            return sl;
        }
        /// <summary>
        /// Reports a schedule group. It keeps entries of gr.seil with typeSEI 1 whose media in mil
        /// gives true from getBitFromValue(var4, 3), and builds one statsEnreg per such media from
        /// its Medias\ID folder. In HTML mode it adds a device-by-media table of totalDuTotal
        /// values. It then writes a section per media and finishes with afficheStatsEnregP3 over
        /// all records.
        /// </summary>
        public string getStatsGR(sources.ScheduleGroups gr, bool modeHTML)
        {
            string ret = "";
            string br = "\r\n";
            DateTime startDate, endDate;
            CultureInfo cul = new CultureInfo("fr-FR");
            try
            {
                if (modeHTML) { br = "<br/>\n"; }
                if (gr.statsConfig == "")
                {
                    ret = "no stats config found!" + br;
                    return ret;
                }
                sources.conditionStats statsconf = new sources.conditionStats();
                statsconf.Param = gr.statsConfig;
                statsconf.metArgument();
                statsconf.putConditions();
                if (gr.title == null || gr.title == "")
                {
                    ret += "Group: " + gr.name + br;
                }
                else
                {
                    ret += "Group: " + gr.title + br;
                    ret += "filename: " + gr.name + br;
                }
                ret += getStatsText(statsconf, br);
                ret += br;
                // Unlike the single-media report, the period here includes the time of day.
                ret += "from " + statsconf.startDate.ToString("yyyy-MM-dd HH:mm:ss", cul) + " to " + statsconf.endDate.ToString("yyyy-MM-dd HH:mm:ss", cul) + br;
                startDate = statsconf.startDate;
                endDate = statsconf.endDate;

                // A group with no items returns the header alone, without the footer.
                if (gr.seil == null || gr.seil.Count == 0) return ret;

                List<sources.statsEnreg> stel = new List<sources.statsEnreg>();

                for (int j = 0; j < gr.seil.Count; j++)
                {
                    sources.SEItem sei = gr.seil[j];
                    if (sei.typeSEI == 1)
                    {
                        // This inner try means a failure for one item is reported with its
                        // MediaItemID while the remaining items are still processed. A lookup in
                        // mil that throws is one such failure.
                        try
                        {
                            sources.MediaItems mei = mil[sei.MediaItemID];
                            bool ms = getBitFromValue(mei.var4, 3);

                            if (ms)
                            {
                                string media_name = "";
                                string filename = "";
                                // filename stays empty when there is no title. This is why the
                                // filename line is printed further down only for titled media.
                                if (mei.title == null || mei.title == "")
                                {
                                    media_name = mei.name;
                                }
                                else
                                {
                                    media_name = mei.title;
                                    filename = mei.name;
                                }
                                int ID = mei.compteur;
                                string statdir = TVT.BraraLinDir + "\\StatsPlayout\\Medias\\ID" + ID.ToString();
                                // Media without a stats directory are left out silently here,
                                // whereas the single-media report prints a message for them.
                                if (Directory.Exists(statdir))
                                {
                                    sources.statsEnreg ste = new sources.statsEnreg();
                                    ste.startDate = statsconf.startDate;
                                    ste.name = media_name;
                                    ste.filename = filename;
                                    ste.duration = mei.duration;
                                    ste.id = mei.compteur;

                                    var logfiles = Directory.GetFiles(statdir, "log_*.txt");
                                    foreach (var file in logfiles)
                                    {
                                        string fichier = "";
                                        int ii = getIDDiffFromLog(file, startDate, endDate, ref fichier);
                                        if (ii != 0)
                                        {
                                            bool dmodead = true;
                                            var cmpu = getComputerFromId(ii);
                                            if (cmpu != null)
                                            {
                                                if (cmpu.PCName.StartsWith("_") || (cmpu.doNotSendAlarm & 2) != 0) { dmodead = false; }
                                            }
                                            if (dmodead) loadStatFile(file, ii, statsconf, ste);
                                        }
                                    }
                                    // The record is added even if no log was accepted, so that
                                    // media still gets a section, with empty sdiffs.
                                    stel.Add(ste);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            ret += br;
                            ret += "exception for id=" + sei.MediaItemID.ToString()+" error = " + e.Message + br;
                        }
                    }
                }


                if (stel.Count > 0)
                {
                    // The records are ordered by statsEnreg's own comparison, and that order sets
                    // both the table columns and the section order.
                    stel.Sort();
                    // custs collects each distinct device id that occurs in any media's sdiffs. It
                    // is gathered while the header row is written, so a single pass produces both
                    // the columns and the row list.
                    List<sources.deviceAndName> custs = new List<sources.deviceAndName>();

                    if (modeHTML)
                    {
                        ret += "total times" + br;

                        ret += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";

                        ret += "<table>\n";
                        ret += "<tr>\n";
                        ret += "<th>Device Name</th>\n";
                        for (int i = 0; i < stel.Count; i++)
                        {
                            ret += "<th>" + stel[i].name + "</th>\n";
                            foreach (var item in stel[i].sdiffs)
                            {
                                var diff1 = item.Value;
                                // This linear Any check keeps each device once, even when several
                                // media report the same device.
                                if (!custs.Any(cus => cus.id == diff1.id))
                                {
                                    sources.deviceAndName de = new sources.deviceAndName();
                                    de.id = diff1.id;
                                    de.name = getComputerNameFromId(diff1.id);
                                    custs.Add(de);
                                }
                            }

                        }
                        ret += "</tr>";

                        if (custs.Count > 0)
                        {
                            custs.Sort();
                            // One row per device and one cell per media. A cell holds the device's
                            // totalDuTotal for that media, or 0 if the media has no entry for the
                            // device. Example: device 5 with 120 under media A and no entry under
                            // media B gives the row "name | 120 | 0".
                            for (int c = 0; c < custs.Count; c++)
                            {
                                ret += "<tr>";
                                ret += "<td>" + custs[c].name + "</td>\n";
                                for (int i = 0; i < stel.Count; i++)
                                {
                                    bool bfound = false;
                                    foreach (var item in stel[i].sdiffs)
                                    {
                                        var diff1 = item.Value;
                                        if (diff1.id == custs[c].id)
                                        {
                                            ret += "<td>" + diff1.totalDuTotal.ToString() + "</td>\n";
                                            bfound = true;
                                            break;
                                        }
                                    }
                                    if (!bfound)
                                    {
                                        ret += "<td>0</td>\n";
                                    }
                                }
                                ret += "</tr>";

                            }
                        }

                        ret += "</table>\n";
                    }

                    // These text sections are written in both modes. In plain-text mode they
                    // replace the table, which is emitted only for HTML.
                    for (int i = 0; i < stel.Count; i++)
                    {
                        ret += br;
                        ret += "Media: " + stel[i].name + br;
                        if (stel[i].filename != "") ret += "filename: " + stel[i].filename + br;
                        ret += "duration: " + makeDuree(stel[i].duration) + br;
                        ret += afficheStatsEnreg(statsconf, stel[i], br, modeHTML);

                    }
                    ret += br;
                    ret += afficheStatsEnregP3(stel, statsconf, br, modeHTML);
                }
                ret += br;
                ret += "BraraLin (c) DORRERA 2022" + br;
                ret += "www.signage-app.example";

            }
            catch (Exception e)
            {
                ret += br;
                ret += "exception error=" + e.Message + br;
            }
            return ret;
        }

        /// <summary>
        /// Reports a schedule level, by device rather than by media. Devices come from
        /// listeComputers, matched either exactly on level or through
        /// verifieSiLevelDansStartingLevel when includeSubvel is nonzero. Logs come from
        /// StatsPlayout\Diffs\ID{device}, and here sdiffs entries carry media ids. ret receives the
        /// marked-up report. text1, passed by ref, is appended with a French plain-text message
        /// body and the raw data from afficheStatsEnregP4.
        /// </summary>
        public string getStatsSL(sources.ScheduleLevels sl, bool modeHTML, ref string text1,string BraraLinCloudName)
        {
            string ret = "";
            string br = "\r\n";
            DateTime startDate, endDate;
            CultureInfo cul = new CultureInfo("fr-FR");
            try
            {
                if (modeHTML) { br = "<br/>\n"; }
                if (sl.statsConfig == "")
                {
                    ret = "no stats config found!" + br;
                    return ret;
                }
                sources.conditionStats statsconf = new sources.conditionStats();
                statsconf.Param = sl.statsConfig;
                statsconf.metArgument();
                statsconf.putConditions();

               
                // text1 is appended to, not reset, so whatever the caller already put in it is
                // kept before this greeting.
                text1 += "Bonjour," + br+br;
                text1 += "Veuillez trouver les statistiques de diffusion pour le Schedule Level: " + sl.name + br;


                // The <h6> opened here closes only after the date range. These tags are written
                // whatever the value of modeHTML.
                ret += "<h6>Cloud BraraLin: " + BraraLinCloudName + br;
                ret += "Schedule Level: " + sl.name + br;
                // AjouteDebugPart calls record progress markers, which help locate where a long
                // report stopped.
                AjouteDebugPart("getStatsSL Schedule Level: " + sl.name + br);

                string stt = getStatsText(statsconf, br);
                ret += stt;
                text1 += stt;
                AjouteDebugPart(" P1");

                ret += "Du " + statsconf.startDate.ToString("yyyy-MM-dd", cul) + " au " + statsconf.endDate.ToString("yyyy-MM-dd", cul) + "</h6>";
                ret += br;
                ret += br;
                text1 += "Du " + statsconf.startDate.ToString("yyyy-MM-dd", cul) + " au " + statsconf.endDate.ToString("yyyy-MM-dd", cul) + br;
                startDate = statsconf.startDate;
                endDate = statsconf.endDate;

                List<sources.deviceAndName> custs = new List<sources.deviceAndName>();
                List<sources.deviceAndName> medias = new List<sources.deviceAndName>();

                // With no computers, the method returns an empty string and drops the header built
                // so far. The greeting and stats text already added to text1 stay there.
                if (listeComputers == null || listeComputers.Count == 0) return "";

                // A failure while scanning devices is reported, and the report goes on with the
                // devices collected up to that point.
                try { 
                for (int j = 0; j < listeComputers.Count; j++)
                {
                    bool devok = false;
                    // When includeSubvel is 0, only devices whose level equals this level's
                    // compteur are kept. Any other value defers to
                    // verifieSiLevelDansStartingLevel.
                    if (statsconf.includeSubvel == 0)
                    {
                        if (listeComputers[j].level == sl.compteur)
                        {
                            devok = true;
                        }
                    }
                    else
                    {
                        if (verifieSiLevelDansStartingLevel(listeComputers[j].level, sl.compteur)) devok = true;
                    }
                    if (devok)
                    {
                        // Uses the same exclusion rule as the media reports: a PCName starting
                        // with "_" or bit value 2 set in doNotSendAlarm.
                        if (listeComputers[j].PCName.StartsWith("_") || (listeComputers[j].doNotSendAlarm & 2) != 0) { devok = false; }
                        if (devok)
                        {
                            sources.deviceAndName dn = new sources.deviceAndName();
                            dn.id = listeComputers[j].counterID;
                            dn.name = listeComputers[j].PCName;
                            // Only when includeSubvel is 1 does each device carry the full name of
                            // its own schedule level, for use by the renderers.
                            if(statsconf.includeSubvel == 1) { // add schedule level name
                                dn.ScheduleLevel = getFullScheduleLevelName(listeComputers[j].level, "A17");
                            }
                            custs.Add(dn);
                        }
                    }
                }
                }
                catch (Exception e)
                {
                    ret += br;
                    ret += "exception error=" + e.Message + br;
                }

                if (custs.Count > 0)
                {
                    AjouteDebugPart("getStatsSL devs.Count=" + custs.Count.ToString());
                    custs.Sort();
                    AjouteDebugPart("getStatsSL P2");
                    List<sources.statsEnreg> stel = new List<sources.statsEnreg>();

                    {
                            for (int c = 0; c < custs.Count; c++)
                        {
                            sources.statsEnreg ste = new sources.statsEnreg();
                            ste.startDate = statsconf.startDate;
                            ste.name = custs[c].name;
                            ste.id = custs[c].id;
                            ste.ScheduleLevel = custs[c].ScheduleLevel;
                            // Example: device id 7 reads from BraraLinDir +
                            // "\StatsPlayout\Diffs\ID7".
                            string cdir = TVT.BraraLinDir + "\\StatsPlayout\\Diffs\\ID" + custs[c].id.ToString();
                            if (Directory.Exists(cdir))
                            {
                                var consoleClientSGsFiles = Directory.GetFiles(cdir, "log_*.txt");
                                foreach (var file in consoleClientSGsFiles)
                                {
                                    string fichier = "";
                                    string fichdemarrage = "";
                                    // getIDDiffFromLog1 returns a bool rather than an id, because
                                    // the device is already known from the folder. fichdemarrage
                                    // starts empty for each file and is handed to loadStatFile1 by
                                    // ref.
                                    if (getIDDiffFromLog1(file, startDate, endDate, ref fichier))
                                    {
                                        loadStatFile1(file, statsconf, ste, ref fichdemarrage, br);
                                    }
                                }
                            }
                            // Every matching device gets a record, even without a directory, so
                            // each one still appears as a row.
                            stel.Add(ste);
                        }
                        AjouteDebugPart("getStatsSL P4");
                    }

                    // Builds the distinct media list from all devices' sdiffs. Names come from mil
                    // first, then from infos.xml in that media's stats folder. Ids resolved by
                    // neither are not added, so they get no column and no section. Their message
                    // can repeat once for each device that reports them.
                    for (int i = 0; i < stel.Count; i++)
                    {
                        foreach (var item in stel[i].sdiffs)
                        {
                            var diff1 = item.Value;
                            if (!medias.Any(cus => cus.id == diff1.id))
                            {
                                if (mil.ContainsKey(diff1.id))
                                {
                                    sources.deviceAndName de = new sources.deviceAndName();
                                    de.id = diff1.id;
                                    var mei = mil[diff1.id];
                                    if (mei.title == null || mei.title == "")
                                    {
                                        de.name = mei.name;
                                    }
                                    else
                                    {
                                        de.name = mei.title;
                                    }
                                    medias.Add(de);
                                }
                                else
                                {
                                    // try to load infos.xml in statistics folder
                                    string infosfile = TVT.BraraLinDir + "\\StatsPlayout\\Medias\\ID" + diff1.id.ToString() + "\\infos.xml";
                                    if (File.Exists(infosfile))
                                    {
                                        sources.mediaInfo m = new sources.mediaInfo();
                                        // load returns null on failure. That case is reported, and
                                        // the id is left out of medias.
                                        m = m.load(infosfile);
                                        if (m != null)
                                        {
                                            sources.deviceAndName de = new sources.deviceAndName();
                                            de.id = diff1.id;
                                            if (m.title == null || m.title == "")
                                            {
                                                de.name = m.name;
                                            }
                                            else
                                            {
                                                de.name = m.title;
                                            }
                                            medias.Add(de);
                                        }
                                        else
                                        {
                                            ret += "cannot load " + infosfile + br;
                                        }
                                            
                                    }
                                    else
                                    {
                                        ret += "there is no medias for id=" + diff1.id.ToString() + br;
                                    }
                                }
                            }
                        }
                    }
                    AjouteDebugPart("getStatsSL Nbre de medias=" + medias.Count.ToString() + br);
                    // Without any resolvable media, no table and no sections are produced, but the
                    // footers still follow.
                    if (medias.Count == 0)
                    {
                        ret += "there is no medias!" + br;
                    }
                    else
                    {
                        medias.Sort();
                        string medialocal = "";
                        try { 
                        if (modeHTML)
                        {

                            // The cross table appears only in HTML mode and only when sub-levels
                            // are not included.
                            if (statsconf.includeSubvel == 0)
                            {
                                ret += "total times" + br;

                                ret += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";

                                ret += "<table>\n";
                                ret += "<tr>\n";
                                ret += "<th>Device Name</th>\n";
                                for (int i = 0; i < medias.Count; i++)
                                {
                                    ret += "<th>" + medias[i].name + "</th>\n";
                                }
                                ret += "</tr>";
                                for (int c = 0; c < custs.Count; c++)
                                {
                                    int ID = custs[c].id;

                                    ret += "<tr>";
                                    ret += "<td>" + custs[c].name + "</td>\n";
                                    for (int i = 0; i < medias.Count; i++)
                                    {
                                        bool bfound = false;
                                        int j;
                                        // For each cell, the device's record is found by id, and
                                        // then that record's entry for the current media. The
                                        // outer break stops at the first record with that id,
                                        // whether or not the media was found there.
                                        for (j = 0; j < stel.Count; j++)
                                        {
                                            if (stel[j].id == ID)
                                            {
                                                foreach (var item in stel[j].sdiffs)
                                                {
                                                    var diff1 = item.Value;
                                                    if (diff1.id == medias[i].id)
                                                    {
                                                        ret += "<td>" + diff1.totalDuTotal.ToString() + "</td>\n";
                                                        bfound = true;
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        if (!bfound)
                                        {
                                            ret += "<td>0</td>\n";
                                        }
                                    }
                                    ret += "</tr>";

                                }

                                ret += "</table>\n";
                            }


                                for (int i = 0; i < medias.Count; i++)
                            {
                                ret += br;
                                ret += br;
                                ret += br;
                                // The duration from makeDuree is shown only for media present in
                                // mil. Media named from infos.xml show the name alone.
                                sources.MediaItems mei = mil.ContainsKey(medias[i].id) ? mil[medias[i].id] : null;
                                ret += "<h5>Media: " + medias[i].name + (mei != null ? makeDuree(mei.duration) : "")+"</h5>";

                                ret += br;
                                // afficheStatsEnreg1 receives every device and every record and
                                // writes into medialocal by ref. medialocal is cleared after each
                                // media.
                                ret += afficheStatsEnreg1(medias[i].id, custs, statsconf, stel, br, modeHTML, ref medialocal);
                                medialocal = "";
                            }
                            AjouteDebugPart("getStatsSL P7");
                            ret += br;

                                string brutdata = "";
                                // afficheStatsEnregP4 returns the rendered part for ret and fills
                                // brutdata, which is copied into text1 under the raw-data heading.
                                ret += afficheStatsEnregP4(stel, statsconf, br, modeHTML,ref brutdata);
                                text1 += br;
                                text1 += "Données brutes:" + br;
                                text1 += brutdata;

                                AjouteDebugPart("getStatsSL P8");


                            }
                        }
                        catch (Exception e)
                        {
                            // A rendering failure is reported, and the footers that follow are
                            // still written to both ret and text1.
                            ret += br;
                            ret += "exception error=" + e.Message + br;
                        }
                        ret += medialocal;
                    }
                }
                else
                {
                    ret += br;
                    // Reached when listeComputers is not empty but no device matched this level or
                    // every match was excluded.
                    ret += "there is no associated device to this Schedule Level!" + br;
                }

                ret += br;
                ret += "BraraLin © DORRERA 2022" + br;
                ret += "www.signage-app.example";

                // text1 ends with its own signature block, separate from the footer written to
                // ret.
                text1 += br;
                text1 += br;
                text1 += "Généré automatiquement par le serveur Cloud BraraLin" + br;
                text1 += br;
                text1 += "BraraLin © DORRERA 2022" + br;
                text1 += "www.signage-app.example";

            }
            catch (Exception e)
            {
                ret += br;
                ret += "exception error=" + e.Message + br;
            }
            AjouteDebugPart("getStatsSL FIN");
            return ret;
        }


        /// <summary>
        /// Converts a 1-based column number into spreadsheet letters using bijective base 26.
        /// Example: 28 gives mod 1 = 'B' and div 1, then mod 0 = 'A' and div 0, so "AB". 26 gives
        /// 'Z' and then stops. An index of 0 or less returns an empty string.
        /// </summary>
        public static string ColumnIndexToColumnLetter(int colIndex)
        {
            int div = colIndex;
            string colLetter = String.Empty;
            int mod = 0;

            while (div > 0)
            {
                mod = (div - 1) % 26;
                colLetter = (char)(65 + mod) + colLetter;
                div = ((div - mod) / 26);
            }
            return colLetter;
        }
        /// <summary>
        /// Describes a job's recurrence with localized messages from TVT.getMessage. recurType
        /// selects 0 manual, 1 interval, 2 daily, 3 weekly or 4 monthly, following the case
        /// comments. The default text of message 1861 is returned for any other type, or when the
        /// chosen case's fields are all zero.
        /// </summary>
        public string getJobRecurenceText(sources.ScheduledJobs curGroup)
        {
            string customeventtext = TVT.getMessage(1861);

            switch (curGroup.recurType)
            {
                case 0: // manuel

                    // condDate is split with getNumberOfArgument and getSubArgument. An argument
                    // starting with '-' continues the current line, and any other starts a new
                    // one. Example: arguments A, -B, C give "\nA-B\nC".
                    if (curGroup.condDate != "")
                    {
                        int numb = getNumberOfArgument(curGroup.condDate);
                        if (numb > 0)
                        {
                            int start = 0;
                            customeventtext = TVT.getMessage(1857);
                            for (int i = start; i < numb; i++)
                            {
                                string dat = getSubArgument(curGroup.condDate, i, numb);
                                if (dat != "")
                                {
                                    if (dat[0] == '-')
                                    {
                                        customeventtext += dat;
                                    }
                                    else customeventtext += "\n" + dat;
                                }
                            }
                        }
                        // The time line is added whenever condDate is non-empty, even when no
                        // arguments were found and the default text is still in place.
                        customeventtext += "\n" + TVT.getMessage(1858) + ": " + getHeure(curGroup.heure1);
                    }


                    break;
                case 1: // interval

                    // This case is described only when heure2 is nonzero. The three times are
                    // printed in the order heure2, heure3, heure1, each after its own label.
                    if (curGroup.heure2 != 0)
                    {
                        customeventtext = TVT.getMessage(1887) + " " + getHeure(curGroup.heure2);
                        customeventtext += " " + TVT.getMessage(1888) + " " + getHeure(curGroup.heure3);
                        customeventtext += " " + TVT.getMessage(1889) + " " + getHeure(curGroup.heure1);
                    }

                    break;
                case 2: // daily

                    // Only the nonzero values among heure2, heure3 and heure1 are listed, in that
                    // order.
                    if (curGroup.heure1 != 0 || curGroup.heure2 != 0 || curGroup.heure3 != 0)
                    {
                        customeventtext = TVT.getMessage(1854) + ":";
                        if (curGroup.heure2 != 0) customeventtext += " " + getHeure(curGroup.heure2);
                        if (curGroup.heure3 != 0) customeventtext += " " + getHeure(curGroup.heure3);
                        if (curGroup.heure1 != 0) customeventtext += " " + getHeure(curGroup.heure1);

                    }
                    break;
                case 3: // weekly

                    // days is a bitmask: bit values 1 through 64 select messages 329 through 335.
                    // Example: days = 5 sets 1 and 4, which gives messages 329 and 331.
                    if (curGroup.days != 0)
                    {
                        customeventtext = TVT.getMessage(1855) + ":";
                        if ((curGroup.days & 1) != 0) customeventtext += " " + TVT.getMessage(329);
                        if ((curGroup.days & 2) != 0) customeventtext += " " + TVT.getMessage(330);
                        if ((curGroup.days & 4) != 0) customeventtext += " " + TVT.getMessage(331);
                        if ((curGroup.days & 8) != 0) customeventtext += " " + TVT.getMessage(332);
                        if ((curGroup.days & 16) != 0) customeventtext += " " + TVT.getMessage(333);
                        if ((curGroup.days & 32) != 0) customeventtext += " " + TVT.getMessage(334);
                        if ((curGroup.days & 64) != 0) customeventtext += " " + TVT.getMessage(335);
                        customeventtext += "\n" + TVT.getMessage(1858) + " " + getHeure(curGroup.heure1);
                    }

                    break;
                case 4: // monthly
                    // Each nonzero J1, J2 or J3 value is printed as a number, followed by the time
                    // line.
                    if (curGroup.J1 != 0 || curGroup.J2 != 0 || curGroup.J3 != 0)
                    {
                        customeventtext = TVT.getMessage(1856) + ":";
                        if (curGroup.J1 != 0) customeventtext += " " + curGroup.J1.ToString();
                        if (curGroup.J2 != 0) customeventtext += " " + curGroup.J2.ToString();
                        if (curGroup.J3 != 0) customeventtext += " " + curGroup.J3.ToString();
                        customeventtext += "\n" + TVT.getMessage(1858) + " " + getHeure(curGroup.heure1);
                    }

                    break;
            }
            return customeventtext;
        }
        /// <summary>
        /// When encrypted holds a payload (neither "" nor the "new" marker), it is decrypted into a
        /// TVTOptionsSecure and the listed credential fields are copied onto schedule1. Each
        /// non-empty field is then re-encrypted on its own with encryptString, and encrypted is set
        /// to "new", so a later call skips the block. Any exception is swallowed, and schedule1 is
        /// returned in whatever state it reached.
        /// </summary>
        public sources.TVTOptions gereDecryptTVTOptions(sources.TVTOptions schedule)
        {

            sources.TVTOptions schedule1 = schedule;
            try
            {
                if (schedule != null && schedule.encrypted != "" && schedule.encrypted != "new")
                {
                    string xml = decryptString(schedule.encrypted);
                    sources.TVTOptionsSecure sl1 = new sources.TVTOptionsSecure();
                    sl1 = (sources.TVTOptionsSecure)DeserializeObjectString(xml, sl1);
                    if (sl1 != null)
                    {
                        schedule1.serverPassword = sl1.serverPassword;
                        schedule1.serverCompany = sl1.serverCompany;
                        schedule1.EVWserverPassword = sl1.EVWserverPassword;
                        schedule1.EVWserverCompany = sl1.EVWserverCompany;
                        schedule1.EVWVNCPassword = sl1.EVWVNCPassword;
                        schedule1.EVWTeamViewerPassword = sl1.EVWTeamViewerPassword;
                        schedule1.EVWChunkPassword = sl1.EVWChunkPassword;
                        schedule1.proxyUser = sl1.proxyUser;
                        schedule1.proxyPassword = sl1.proxyPassword;
                        schedule1.serviceUser = sl1.serviceUser;
                        schedule1.servicePassword = sl1.servicePassword;
                        schedule1.sqlName = sl1.sqlName;
                        schedule1.sqlOptions = sl1.sqlOptions;
                        schedule1.sqlPrefix = sl1.sqlPrefix;

                        if (schedule1.serverPassword != "") schedule1.serverPassword = encryptString(schedule1.serverPassword);
                        if (schedule1.serverCompany != "") schedule1.serverCompany = encryptString(schedule1.serverCompany);
                        if (schedule1.EVWserverPassword != "") schedule1.EVWserverPassword = encryptString(schedule1.EVWserverPassword);
                        if (schedule1.EVWserverCompany != "") schedule1.EVWserverCompany = encryptString(schedule1.EVWserverCompany);
                        if (schedule1.EVWVNCPassword != "") schedule1.EVWVNCPassword = encryptString(schedule1.EVWVNCPassword);
                        if (schedule1.EVWTeamViewerPassword != "") schedule1.EVWTeamViewerPassword = encryptString(schedule1.EVWTeamViewerPassword);
                        if (schedule1.EVWChunkPassword != "") schedule1.EVWChunkPassword = encryptString(schedule1.EVWChunkPassword);
                        if (schedule1.proxyUser != "") schedule1.proxyUser = encryptString(schedule1.proxyUser);
                        if (schedule1.proxyPassword != "") schedule1.proxyPassword = encryptString(schedule1.proxyPassword);
                        if (schedule1.serviceUser != "") schedule1.serviceUser = encryptString(schedule1.serviceUser);
                        if (schedule1.servicePassword != "") schedule1.servicePassword = encryptString(schedule1.servicePassword);
                        if (schedule1.sqlName != "") schedule1.sqlName = encryptString(schedule1.sqlName);
                        if (schedule1.sqlOptions != "") schedule1.sqlOptions = encryptString(schedule1.sqlOptions);

                        schedule1.encrypted = "new";
                    }

                }
            }
            catch
            {
            }
            return schedule1;
        }

        /// <summary>
        /// encrypted is cleared before serializing so that the old ciphertext is not wrapped inside
        /// the new one. The root's namespace attributes and the &lt;ITEMS&gt; wrapper tags are
        /// removed before encryption, and gereDecryptGroup adds them back.
        /// </summary>
        public void gereEncryptGroup(ref sources.BraraLinGroup schedule)
        {
            schedule.encrypted = "";
            string xml = TVT.SerializeObject(schedule);
            // The Replace matches only this exact root tag text. If the serializer writes the root
            // differently, the namespaces are left in place.
            xml = xml.Replace("<BRARALINGROUP xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">", "<BRARALINGROUP>");
            xml = xml.Replace("<ITEMS>", "");
            xml = xml.Replace("</ITEMS>", "");
            xml = encryptString(xml);
            schedule.encrypted = xml;
        }
        public void gereDecryptGroup(ref sources.BraraLinGroup schedule)
        {

            if (schedule != null && schedule.encrypted != "")
            {
                string xml = decryptString(schedule.encrypted);
                // Puts back the namespace attributes when the decrypted text lacks them.
                int i = xml.IndexOf("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", StringComparison.OrdinalIgnoreCase);
                if (i == -1)
                {
                    xml = xml.Replace("<BRARALINGROUP>", "<BRARALINGROUP xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
                }

                // Puts the <ITEMS> wrapper back when it is missing. Example:
                // "<BRARALINGROUP…><ITEM>x</ITEM></BRARALINGROUP>" becomes
                // "<BRARALINGROUP…><ITEMS><ITEM>x</ITEM></ITEMS></BRARALINGROUP>".
                i = xml.IndexOf("<ITEMS>", StringComparison.OrdinalIgnoreCase);
                if (i == -1)
                {
                    i = xml.IndexOf("<ITEM>", StringComparison.OrdinalIgnoreCase);
                    if (i != -1)
                    {
                        string s1 = xml.Substring(0, i);
                        string s2 = xml.Substring(i);
                        xml = s1 + "<ITEMS>" + s2;
                        xml = xml.Replace("</BRARALINGROUP>", "</ITEMS></BRARALINGROUP>");
                    }
                }

                // Only Items is taken from the decrypted copy. Every other field of schedule keeps
                // its current value.
                sources.BraraLinGroup schedule1 = (sources.BraraLinGroup)TVT.DeserializeObjectString(xml, schedule);
                if (schedule1 != null)
                {
                    schedule.Items = schedule1.Items;
                }
            }
        }
        /// <summary>
        /// myparam.encrypted is emptied before serializing, so the payload does not contain a
        /// previous ciphertext. The whole schedule, Items included, is then encrypted into that
        /// field.
        /// </summary>
        public void gereEncryptSchedule(ref sources.BraraLinSchedule schedule)
        {
            schedule.myparam.encrypted = "";
            string xml = TVT.SerializeObject(schedule);
            xml = encryptString(xml);
            schedule.myparam.encrypted = xml;
        }

        public void gereDecryptSchedule(ref sources.BraraLinSchedule schedule)
        {

            // As with groups, decryption restores only Items and leaves the other fields
            // untouched.
            if (schedule != null && schedule.myparam.encrypted != "")
            {
                string xml = decryptString(schedule.myparam.encrypted);
                sources.BraraLinSchedule schedule1 = (sources.BraraLinSchedule)TVT.DeserializeObjectString(xml, schedule);
                if (schedule1 != null)
                {
                    schedule.Items = schedule1.Items;
                }
            }
        }

        /// <summary>
        /// RSA-encrypts source with the embedded public key, treating the text as UTF-8 and
        /// returning the ciphertext hex-encoded. In Chilkat's EncryptStringENC, a false second
        /// argument selects the imported public key. Null or empty input returns "", and any
        /// exception also returns "".
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string encryptString(string source)
        {
            if (source == null || source == "") return "";
            string ret = "";
            try
            {
                Chilkat.Rsa objRsa = new Chilkat.Rsa();

                
                string publicKey = "<RSAPublicKey><Modulus>7dRc/rNkZnIZYtMc5QnuQGDOsJxLx1K1iryrY9MqRpLG+GTMMnu9MAlsD4Vv+6J5YFCvZNTeN6BRgJOQLom1YWkXHUnIBPjdky4Ho6LyE+6lzh9jAQD3jFOSBu43yHcspIbnUQFpHUpfvG43KLKwIfBNw37HMfI/ExOUO4ukqic=</Modulus><Exponent>AQAB</Exponent></RSAPublicKey>";
                Chilkat.Rsa objRsaPublic = new Chilkat.Rsa(); ;
                objRsaPublic.EncodingMode = "hex";
                objRsaPublic.Charset = "utf-8";
                bool success = objRsaPublic.ImportPublicKey(publicKey);
                bool fOaepPadding = false;
                ret = objRsaPublic.EncryptStringENC(source, fOaepPadding);
            }
            catch (Exception) { }
            return ret;
        }

        /// <summary>
        /// AES-CBC encryption with hex output. The key length comes from the keysize field, and the
        /// IV and key are fixed in the code. decryptStringAndroid uses the same settings, so text
        /// encrypted here can be decrypted there. Errors are logged through AjouteDebugPart and
        /// yield "".
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string encryptStringAndroid(string source)
        {
            string ret = "";
            try
            {

                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";
                crypt.KeyLength = keysize;
                crypt.PaddingScheme = 0;

                crypt.EncodingMode = "hex";
                string ivHex = "000102030405060708090A0B0C0D0E0F";
                crypt.SetEncodedIV(ivHex, "hex");
                string keyHex = "<AES_256_KEY_HEX>";
                crypt.SetEncodedKey(keyHex, "hex");

                ret = crypt.EncryptStringENC(source);
         }
            catch (Exception e) { AjouteDebugPart("encryptStringAndroid Exception: " + e.Message); }
            return ret;
        }
        /// <summary>
        /// Mirror of encryptStringAndroid with the same algorithm, mode, key length, padding, IV
        /// and key. Empty input returns "" without building the crypt object, and errors are logged
        /// and yield "".
        /// </summary>
        [Obfuscation(Feature = "virtualization", Exclude = false)]
        public string decryptStringAndroid(string source)
        {
            string ret = "";

            if (source == "") return ret;
            try
            {
                Chilkat.Crypt2 crypt = new Chilkat.Crypt2();
                crypt.CryptAlgorithm = "aes";
                crypt.CipherMode = "cbc";
                crypt.KeyLength = keysize;
                crypt.PaddingScheme = 0;

                crypt.EncodingMode = "hex";
                string ivHex = "000102030405060708090A0B0C0D0E0F";
                crypt.SetEncodedIV(ivHex, "hex");
                string keyHex = "<AES_256_KEY_HEX>";
                crypt.SetEncodedKey(keyHex, "hex");

                 ret = crypt.DecryptStringENC(source);

            }
            catch (Exception e) { AjouteDebugPart("decryptStringAndroid Exception: " + e.Message); }

            return ret;
        }


 
        /// <summary>
        /// Returns only the first byte of the character's UTF-8 encoding. For ASCII this is the
        /// character code, so 'A' gives 65. For 'é', encoded as 0xC3 0xA9, only the lead byte 0xC3
        /// (195) is returned.
        /// </summary>
        public byte addUTF8Char(char c)
        {
            string s = c.ToString();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            return bytes[0];
        }
    }
}
