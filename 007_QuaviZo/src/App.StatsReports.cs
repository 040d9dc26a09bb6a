/*
 * Reads comma-separated log lines that fall inside a date window into a statsEnreg, then turns the
 * collected records into reports. afficheStatsEnreg1 and afficheStatsEnreg render per-device count
 * tables, as HTML or as semicolon-separated text. The layout depends on stat.type: 1 is a single
 * total, 2 is seven weekday columns, 3 is 31 columns, and 4 is up to nbreJour day columns capped
 * at 31. The P2, P3 and P4 methods list one row per recorded timestamp. They put the rows in the
 * returned text when there are fewer than 100, otherwise they pass them to creeStatsFile.
 * creeStatsFile writes a text file, zips it with createZip, deletes the text file and returns a
 * path built from TELREVEX settings. The remaining helpers test log file names against a date
 * window and format a millisecond duration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using QuaviZo.sources;

namespace QuaviZo
{
    public partial class App : Application
    {
        /// <summary>
        /// Streams the file and hands each in-window record to enreg.AddLog as a device ID and
        /// timestamp pair. The results live in enreg and in the error1 trace. The returned string
        /// is always empty, because textOut is never assigned.
        /// </summary>
        public string loadStatFile1(string filename, conditionStats stat, statsEnreg enreg, ref string error1,string sr)
        {
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");
            string textOut = "";

            try
            {
                
                // Reads the file as UTF-8, one line per pass, until ReadLine returns null at end
                // of file.
                System.IO.StreamReader file = new System.IO.StreamReader(filename, Encoding.UTF8);
                while (true)
                {

                    string line = file.ReadLine();
                    // Every line read, including the final null (which concatenates as nothing),
                    // is appended to error1, so the trace grows with the size of the file.
                    error1 = error1 + "ligne:" + line + sr;
                    if (line != null)
                    {
                        // Only the first two comma-separated fields are used, the timestamp and
                        // the device ID. The Count > 1 test guarantees that items[1] exists.
                        List<string> items = line.Split(',').ToList();
                        if (items != null && items.Count > 1)
                        {
                            // A line whose date does not match the format is skipped and the read
                            // goes on with the next line.
                            DateTime d1;
                            if (!DateTime.TryParseExact(items[0], "yyyy-MM-dd HH:mm:ss", cultureinfo, System.Globalization.DateTimeStyles.None, out d1)) continue;
                            // The window is half-open: a record stamped exactly at stat.startDate
                            // is kept, and one stamped exactly at stat.endDate is dropped.
                            if (d1 >= stat.startDate && d1 < stat.endDate)
                            {
                                // If the second field does not parse as an integer (for example
                                // "abc"), devid stays 0 and the record is still passed to AddLog
                                // under ID 0.
                                int devid = 0;
                                try
                                {
                                    devid = int.Parse(items[1]);
                                }
                                catch
                                {

                                }
                                enreg.AddLog(devid, d1);
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // The reader is closed here only when the loop ends normally at end of file.
                file.Close();
                file.Dispose();
                
            }
            catch (Exception ex)
            {
                // On any exception, the message is appended to error1. Records already passed to
                // AddLog before the failure remain in enreg.
                error1 = error1 + "loadStatFile exception error =" + ex.Message.ToString() + sr;
            }
            return textOut;
        }

        /// <summary>
        /// Builds one table for a single media: for each device in devs, it emits that device's
        /// counts for mediaID. It looks up the device's statsEnreg in enregs by id, then the
        /// statsEnregDiff whose id equals mediaID. Column layout follows stat.type. Only HTML mode
        /// produces a table; in every mode, a final "devices count=" line reports how many rows
        /// were written.
        /// </summary>
        public string afficheStatsEnreg1(int mediaID,List<deviceAndName> devs, conditionStats stat, List<statsEnreg> enregs, string sr, bool modeHTML, ref string error)
        {
            string textOut = "";
            int i=0; int j=0;
            int nbre;
            DateTime d1;
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");

            int nbredevs = 0;

            // The media ID is recorded in the caller's error trace before any output is built.
            error = error + "afficheStatsEnreg1 mediaID=" + mediaID.ToString() + sr;
            TimeSpan ts = stat.endDate.Subtract(stat.startDate);
            // A stat.type other than 1 to 4 matches no case, so the result is only the closing
            // count line.
            switch (stat.type)
            {
                case 1:
                    if (modeHTML)
                    {
                        // With type 1, each row carries one counts cell, sd.total[0], under the
                        // "total" header. Types 2 to 4 use sd.listDt.Count for that cell instead.
                        nbre = 1;
                        textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;}</style>\n";
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        // The optional Schedule Level column is added in the header and in every
                        // row under the same includeSubvel test, so cells stay aligned.
                        if (stat.includeSubvel == 1)
                        {
                            textOut += "<th>Schedule Level</th>\n";
                        }
                        textOut += "<th>Device Name</th>\n";
                        textOut += "<th>total</th>\n";
                        
                        textOut += "</tr>\n";

                        // Row order follows the order of devs. A device with no matching
                        // statsEnreg, or with no entry for mediaID, gets no row.
                        for(int devIndex=0; devIndex<devs.Count; devIndex++){

                        for (i = 0; i < enregs.Count; i++)
                        {
                            // Only the first statsEnreg whose id matches is examined: the break
                            // after the inner loop stops the search even when that statsEnreg has
                            // no entry for mediaID.
                            if (enregs[i].id == devs[devIndex].id)
                            {
                                foreach (var loi in enregs[i].sdiffs)
                                {
                                    statsEnregDiff sd = loi.Value;
                                    // The first statsEnregDiff whose id equals mediaID produces
                                    // the row, and the break that follows limits each device to at
                                    // most one row.
                                    if (sd.id == mediaID)
                                    {
                                        textOut += "<tr>";
                                        if (stat.includeSubvel == 1)
                                        {
                                            textOut = textOut + "<td>" + devs[devIndex].ScheduleLevel + "</td>\n";
                                        }
                                        textOut = textOut + "<td>" + devs[devIndex].name + "</td>\n";
                                        for (j = 0; j < nbre; j++)
                                        {
                                            textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                                        }
                                        textOut += "</tr>";
                                        // nbredevs counts the rows actually written and is
                                        // reported in the closing "devices count=" line.
                                        nbredevs++;
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                        }

                        textOut += "</table>\n";
                    }
            
                    
                    break;
                case 2:
                        if (modeHTML)
                        {
                            // Seven day columns follow the total, filled from sd.total[0] to
                            // sd.total[6].
                            nbre = 7;
                            textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                            textOut += "<table>\n";
                            textOut += "<tr>\n";
                            if (stat.includeSubvel == 1)
                            {
                                textOut += "<th>Schedule Level</th>\n";
                            }
                            textOut += "<th>Device Name</th>\n";
                            textOut += "<th>total</th>\n";
                            // The header rotation starts at Monday plus type2 days. For example,
                            // type2 = 3 starts at Thu and wraps through Wed. A type2 outside 0 to
                            // 6 writes no day headers, but each row still writes seven day cells.
                            switch (stat.type2)
                            {
                                case 0:
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    break;
                                case 1:
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    break;
                                case 2:
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    break;
                                case 3:
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    break;
                                case 4:
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    break;
                                case 5:
                                    textOut += "<th>Sat</th>\n";
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    break;
                                case 6:
                                    textOut += "<th>Sun</th>\n";
                                    textOut += "<th>Mon</th>\n";
                                    textOut += "<th>Tue</th>\n";
                                    textOut += "<th>Wed</th>\n";
                                    textOut += "<th>Thu</th>\n";
                                    textOut += "<th>Fri</th>\n";
                                    textOut += "<th>Sat</th>\n";
                                    break;
                            }
                            textOut += "</tr>\n";

                            for (int devIndex = 0; devIndex < devs.Count; devIndex++)
                            {

                                for (i = 0; i < enregs.Count; i++)
                                {

                                    if (enregs[i].id == devs[devIndex].id)
                                {
                                    foreach (var loi in enregs[i].sdiffs)
                                    {
                                        statsEnregDiff sd = loi.Value;
                                        if (sd.id == mediaID)
                                        {
                                            textOut += "<tr>";
                                            if (stat.includeSubvel == 1)
                                            {
                                                textOut = textOut + "<td>" + devs[devIndex].ScheduleLevel + "</td>\n";
                                            }
                                            textOut = textOut + "<td>" + devs[devIndex].name + "</td>\n";
                                            // The total cell is the number of recorded timestamps
                                            // for this media on this device, and the day cells
                                            // that follow come from sd.total.
                                            textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                                            for (j = 0; j < nbre; j++)
                                            {
                                                textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                                            }
                                            textOut += "</tr>";
                                        nbredevs++;
                                        break;
                                        }
                                    }
                                    break;
                                }
                            }  
                            }
                            textOut += "</table>\n";
                        }
                    break;
                case 3:
                        if (modeHTML)
                        {
                            // Type 3 always shows 31 day columns, whatever the length of the
                            // window.
                            nbre = 31;
                            textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                            textOut += "<table>\n";
                            textOut += "<tr>\n";
                            if (stat.includeSubvel == 1)
                            {
                                textOut += "<th>Schedule Level</th>\n";
                            }
                            textOut += "<th>Device Name</th>\n";
                            textOut += "<th>total</th>\n";
                            // Header dates start at stat.startDate and advance one day per column,
                            // printed as month-day. The columns run from startDate to startDate
                            // plus 30 days.
                            d1 = stat.startDate;

                            for (j = 0; j < nbre; j++)
                            {
                                textOut = textOut + "<th>"+d1.ToString("MM-dd", cultureinfo) + "</th>\n";
                                d1 = d1.AddDays(1);
                            }
                            textOut += "</tr>\n";
                            for (int devIndex = 0; devIndex < devs.Count; devIndex++)
                            {

                                for (i = 0; i < enregs.Count; i++)
                                {

                                    if (enregs[i].id == devs[devIndex].id)
                                    {
                                        foreach (var loi in enregs[i].sdiffs)
                                        {
                                            statsEnregDiff sd = loi.Value;

                                            if (sd.id == mediaID)
                                            {
                                                textOut += "<tr>";
                                                if (stat.includeSubvel == 1)
                                                {
                                                    textOut = textOut + "<td>" + devs[devIndex].ScheduleLevel + "</td>\n";
                                                }
                                                textOut = textOut + "<td>" + devs[devIndex].name + "</td>\n";
                                                textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                                                for (j = 0; j < nbre; j++)
                                                {
                                                    textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                                                }
                                                textOut += "</tr>";
                                            nbredevs++;
                                            break;
                                            }
                                        }
                                   break;
                                }
                            }
                        }

                            textOut += "</table>\n";
                        }
                        break;
                    case 4:
                        // nbre is computed before the mode test and capped at 31. An nbreJour of
                        // 45 gives 31 columns; an nbreJour of 10 gives 10 columns, reading
                        // sd.total[0] to sd.total[9].
                        nbre = stat.nbreJour;
                        if (nbre > 31)
                        {
                            nbre = 31;
                        }
                        if (modeHTML)
                        {
                            textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                            textOut += "<table>\n";
                            textOut += "<tr>\n";
                            if (stat.includeSubvel == 1)
                            {
                                textOut += "<th>Schedule Level</th>\n";                            
                            }
                            textOut += "<th>Device Name</th>\n";
                            textOut += "<th>total</th>\n";
                            d1 = stat.startDate;

                            for (j = 0; j < nbre; j++)
                            {
                                textOut = textOut + "<th>"+d1.ToString("MM-dd", cultureinfo) + "</th>\n";
                                d1 = d1.AddDays(1);
                            }
                            textOut += "</tr>\n";
                            for (int devIndex = 0; devIndex < devs.Count; devIndex++)
                            {

                                for (i = 0; i < enregs.Count; i++)
                                {
                                    if (enregs[i].id == devs[devIndex].id)
                                    {

                                        foreach (var loi in enregs[i].sdiffs)
                                        {
                                            statsEnregDiff sd = loi.Value;
                                            if (sd.id == mediaID)
                                            {
                                                textOut += "<tr>";
                                                if (stat.includeSubvel == 1)
                                                {
                                                    textOut = textOut + "<td>" + devs[devIndex].ScheduleLevel + "</td>\n";
                                                }
                                                textOut = textOut + "<td>" + devs[devIndex].name + "</td>\n";
                                                textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                                                for (j = 0; j < nbre; j++)
                                                {
                                                    textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                                                }
                                                textOut += "</tr>";
                                            nbredevs++;
                                            break;
                                            }
                                        }
                                    break;
                                }
                            }
                        }

                            textOut += "</table>\n";
                        }
                        break;
            }
            // The count line is appended in both modes and ends with sr. When modeHTML is false,
            // this line is the whole result for every type.
            textOut=textOut+"devices count="+nbredevs.ToString()+sr;
            return textOut;
        }

        /// <summary>
        /// Renders one statsEnreg as a table with one row per statsEnregDiff entry, naming each row
        /// with getComputerNameFromId(sd.id). Unlike afficheStatsEnreg1, it does not filter by
        /// media and also has a semicolon-separated text form. Layout follows stat.type, as in
        /// afficheStatsEnreg1.
        /// </summary>
        public string afficheStatsEnreg(conditionStats stat, statsEnreg enreg, string sr, bool modeHTML)
        {
            string textOut = "";
            int i=0; int j=0;
            int nbre;
            DateTime d1;
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");
            // An enreg with no entries returns the fixed marker text instead of an empty table.
            if (enreg.sdiffs.Count == 0)
            {
                return "no stats!";
            }
        
            // The reported count is the number of sdiffs entries in this one statsEnreg.
            textOut=textOut+"devices count="+enreg.sdiffs.Count.ToString()+sr;
            TimeSpan ts = stat.endDate.Subtract(stat.startDate);
            switch (stat.type)
            {
                case 1:
                    textOut += sr;
                    textOut=textOut+"times per day"+sr;
                    if (modeHTML)
                    {
                        textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut += "<th>Device Name</th>\n";
                        textOut += "<th>total</th>\n";
                        textOut += "</tr>\n";
                        // Rows appear in the enumeration order of enreg.sdiffs. Each row shows the
                        // number of timestamps collected for that entry.
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut +"<tr><td>"+ getComputerNameFromId(sd.id) + "</td>\n";
                            textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                            textOut += "</tr>";
                        }
                        textOut += "</table>\n";
                    }
                    else
                    {
                        // In text mode, fields are separated by ';' and each record ends with sr.
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut =textOut+ "Device Name;total;Mon" + sr;
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut + getComputerNameFromId(sd.id) +";" + sd.listDt.Count.ToString() + sr;
                        }
                    }
                    break;
                case 2:
                    textOut += sr;
                    textOut=textOut+"times per day"+sr;
                    if (modeHTML)
                    {
                        textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut += "<th>Device Name</th>\n";
                        textOut += "<th>total</th>\n";
                        switch (stat.type2)
                        {
                            case 0:
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                break;
                            case 1:
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                break;
                            case 2:
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                break;
                            case 3:
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                break;
                            case 4:
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                break;
                            case 5:
                                textOut += "<th>Sat</th>\n";
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                break;
                            case 6:
                                textOut += "<th>Sun</th>\n";
                                textOut += "<th>Mon</th>\n";
                                textOut += "<th>Tue</th>\n";
                                textOut += "<th>Wed</th>\n";
                                textOut += "<th>Thu</th>\n";
                                textOut += "<th>Fri</th>\n";
                                textOut += "<th>Sat</th>\n";
                                break;
                        }
                        textOut += "</tr>\n";
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut +"<tr><td>"+ getComputerNameFromId(sd.id) + "</td>\n";
                            textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                            // The HTML weekday columns always read sd.total[0] to sd.total[6], in
                            // the order the counts are stored. Only the header labels depend on
                            // type2.
                            for (j = 0; j < 7; j++)
                            {
                                textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                            }
                            textOut += "</tr>";
                        }
                        textOut += "</table>\n";
                    }
                    else
                    {
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        // The text header is rotated by type2, like the HTML header; the counts
                        // are in range order in both.
                        string[] jours = { "Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun" };
                        textOut += "Device Name;total";
                        for (j = 0; j < 7; j++)
                        {
                            // The double modulo keeps the index between 0 and 6, even for a
                            // negative type2. For example, type2 = 2 and j = 5 gives 7 % 7 = 0,
                            // which is Mon. type2 = -1 and j = 0 gives ((-1 % 7) + 7) % 7 = 6,
                            // which is Sun.
                            textOut += ";" + jours[((stat.type2 + j) % 7 + 7) % 7];
                        }
                        textOut += sr;
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut + getComputerNameFromId(sd.id) + ";" + sd.listDt.Count.ToString();
                            for (j = 0; j < 7; j++)
                            {
                                textOut = textOut + ";" + sd.total[j].ToString();
                            }
                            textOut += sr;
                        }
                    }
                    break;
                case 3:
                    textOut += sr;
                    textOut = textOut + "times per day" + sr;
                    if (modeHTML)
                    {
                        textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut += "<th>Device Name</th>\n";
                        textOut += "<th>total</th>\n";        

                        // Here the 31 day columns are labelled with their index, 0 to 30, rather
                        // than with dates as in afficheStatsEnreg1.
                        for (j = 0; j < 31; j++)
                        {
                            textOut = textOut +"<th>"+j.ToString()+"</th>\n";
                        }
                        textOut += "</tr>\n";
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut +"<tr><td>"+ getComputerNameFromId(sd.id) + "</td>\n";
                            textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                            for (j = 0; j < 31; j++)
                            {
                                textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                            }
                            textOut += "</tr>";
                        }

                        textOut += "</table>\n";
                    }
                    else
                    {
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut = textOut + "Device Name;total";
                        for (j = 0; j < 31; j++)
                        {
                            textOut = textOut +";" + j.ToString();
                        }
                        textOut += sr;
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut + getComputerNameFromId(sd.id) + ";" + sd.listDt.Count.ToString();
                            for (int j2 = 0; j2<31; j2++)
                            {
                                textOut = textOut + ";" + sd.total[j2].ToString();
                            }
                            textOut += sr;
                        }
                    }

                    break;
                case 4:
                    // As in afficheStatsEnreg1, at most 31 day columns are shown; here the cut is
                    // also announced in the output text.
                    nbre = stat.nbreJour;
                    if (nbre > 31)
                    {
                        nbre = 31;
                        textOut=textOut+"show only first 31 days"+sr;
                    }

                    textOut = textOut + "times per day" + sr;
                    if (modeHTML)
                    {
                        textOut += "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                        textOut += "<table>\n";
                        textOut += "<tr>\n";
                        textOut += "<th>Device Name</th>\n";
                        textOut += "<th>total</th>\n";
                        d1 = stat.startDate;

                        for (j = 0; j < nbre; j++)
                        {
                            textOut = textOut + "<th>"+d1.ToString("MM-dd", cultureinfo)+"</th>\n";
                            d1 = d1.AddDays(1);
                        }
                        textOut += "</tr>\n";
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut +"<tr><td>"+ getComputerNameFromId(sd.id) + "</td>\n";
                            textOut = textOut + "<td>" + sd.listDt.Count.ToString() + "</td>\n";
                            for (j = 0; j < nbre; j++)
                            {
                                textOut = textOut + "<td>" + sd.total[j].ToString() + "</td>\n";
                            }
                            textOut += "</tr>";
                        }
                        textOut += "</table>\n";
                    }
                    else
                    {
                        textOut += "<table>\n";
                        textOut += "<tr>\n"; 
                        textOut = textOut + "Device Name;total";
                        d1 = stat.startDate;

                        for (j = 0; j < nbre; j++)
                        {
                            textOut = textOut +";"+ d1.ToString("MM-dd", cultureinfo);
                            d1 = d1.AddDays(1);
                        }
                        textOut += sr;
                        foreach (var loi in enreg.sdiffs)
                        {
                            statsEnregDiff sd = loi.Value;
                            textOut = textOut + getComputerNameFromId(sd.id) + ";" + sd.listDt.Count.ToString();
                            for (j = 0; j < nbre; j++)
                            {
                                textOut = textOut + ";" + sd.total[j].ToString();
                            }
                            textOut += sr;
                        }
                    }
                    break;
            }
            return textOut;
        }

        /// <summary>
        /// Lists every recorded timestamp of one statsEnreg as a row of the form
        /// mediasName;id;device name;device ID;date. Each listDt entry of each statsEnregDiff
        /// becomes one row. Small results are returned inline; large ones are written to a file
        /// through creeStatsFile, and the returned text then carries its path.
        /// </summary>
        public string afficheStatsEnregP2(string mediasName,int id, conditionStats stat, statsEnreg enreg, string sr, bool modeHTML)
        {
            string textOut = "";
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");
            if (enreg.sdiffs.Count == 0)
            {
                return "no stats!";
            }
            int nbre = 0;

            // Threshold between inline output and file output: up to 99 rows are returned inline,
            // and 100 or more go to a file.
            int nbreTotalMax = 100;

            string tpf = "";


            foreach (var loi in enreg.sdiffs)
            {
                statsEnregDiff sd = loi.Value;
                // The per-device prefix is built once, then reused for each of that device's
                // timestamps.
                string lign = getComputerNameFromId(sd.id) + ";" + sd.id.ToString() + ";";
                if (sd.listDt.Count > 0)
                {
                    for (int i = 0; i < sd.listDt.Count; i++)
                    {
                        // Each timestamp is written as yyyy-MM-dd HH:mm:ss and ends with sr, so
                        // every row is one record.
                        string lign2 = lign + sd.listDt[i].ToString("yyyy-MM-dd HH:mm:ss", cultureinfo) + sr;
                        tpf = tpf + mediasName + ";" + id.ToString() + ";" + lign2;

                        nbre++;
                    }
                }
            }

            // When sdiffs has entries but none of them holds a timestamp, nbre is 0 and only the
            // header lines are returned.
            if (nbre < nbreTotalMax)
            {
                textOut = textOut + "row datas (P2)" + sr;
                textOut = textOut + "device Name;device ID;date" + sr;
                textOut = textOut + "media Name;media ID;device Name;device ID;date" + sr;
                

                textOut += tpf;
                
            }
            else
            {
                textOut += sr;
                textOut = textOut + "total row number is " + nbre.ToString() + sr;
                textOut = textOut + "full stats can be found at:" + sr;
                string textOut2 = "";
                // The text returned by creeStatsFile is the path followed by sr, or empty if
                // writing the file failed.
                textOut += creeStatsFile(tpf, modeHTML, sr, ref textOut2);
            }





            return textOut;
        }

        /// <summary>
        /// Lists every timestamp across several statsEnreg objects, one row each, as statsEnreg
        /// name;statsEnreg id;name from getComputerNameFromId(sd.id);sd.id;date. It applies the
        /// same 100-row threshold as afficheStatsEnregP2 to choose between inline text and a file.
        /// </summary>
        public string afficheStatsEnregP3(List<statsEnreg> enregs, conditionStats stat, string sr, bool modeHTML)
        {
            // A null or empty list returns an empty string. A list whose entries hold no
            // timestamps falls through and returns only the headers.
            if (enregs == null || enregs.Count == 0) return "";
            string textOut = "";
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");

            int nbre = 0;

            int nbreTotalMax = 100;

            string tpf = "";

            for (int h = 0; h < enregs.Count; h++)
            {
                foreach (var loi in enregs[h].sdiffs)
                {
                    statsEnregDiff sd = loi.Value;
                    // In this layout, the statsEnreg supplies the first two fields, and the
                    // statsEnregDiff ID is resolved with getComputerNameFromId.
                    string lign = enregs[h].name + ";" + enregs[h].id.ToString() + ";" + getComputerNameFromId(sd.id) + ";" + sd.id.ToString() + ";";
                    if (sd.listDt.Count > 0)
                    {
                        for (int i = 0; i < sd.listDt.Count; i++)
                        {
                            string lign2 = lign + sd.listDt[i].ToString("yyyy-MM-dd HH:mm:ss", cultureinfo) + sr;
                            tpf = tpf + lign2;

                            nbre++;
                        }
                    }
                }
            }

            if (nbre < nbreTotalMax)
            {
                textOut = textOut + "row datas (P3)" + sr;
                textOut = textOut + "media Name;media ID;device Name;device ID;date" + sr;
                textOut = textOut + "media Name;media ID;device Name;device ID;date" + sr;
                textOut += tpf;

            }
            else
            {
                textOut += sr;
                textOut = textOut + "total row number is " + nbre.ToString() + sr;
                textOut = textOut + "full stats can be found at:" + sr;
                string textOut2 = "";
                textOut += creeStatsFile(tpf, modeHTML, sr, ref textOut2);
            }





            return textOut;
        }

        /// <summary>
        /// Collects every timestamp across the given statsEnreg objects and always writes them to a
        /// file. Rows take the form media name;sd.id;statsEnreg name;statsEnreg id;date. The file
        /// path is returned in the text and also stored in textToAdd.
        /// </summary>
        public string afficheStatsEnregP4(List<statsEnreg> enregs, conditionStats stat, string sr, bool modeHTML, ref string textToAdd)
        {
            if (enregs == null || enregs.Count == 0) return "";
            string textOut = "";
            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");

            int nbre = 0;

            int nbreTotalMax = 100;

            string tpf = "";

            for (int h = 0; h < enregs.Count; h++)
            {
                foreach (var loi in enregs[h].sdiffs)
                {
                    statsEnregDiff sd = loi.Value;
                    string mediaName = "Unknown";
                    // The first field comes from the mil dictionary keyed by sd.id. An ID missing
                    // from mil is written as "Unknown" rather than failing.
                    if (mil.ContainsKey(sd.id))
                    {
                        mediaName = mil[sd.id].name;
                    }
                    // The field order here is statsEnregDiff first, then statsEnreg, which is the
                    // reverse of afficheStatsEnregP3.
                    string lign = mediaName + ";" + sd.id.ToString() + ";" + enregs[h].name + ";" + enregs[h].id.ToString() + ";";
                    if (sd.listDt.Count > 0)
                    {
                        for (int i = 0; i < sd.listDt.Count; i++)
                        {
                            string lign2 = lign + sd.listDt[i].ToString("yyyy-MM-dd HH:mm:ss", cultureinfo) + sr;
                            tpf = tpf + lign2;

                            nbre++;
                        }
                    }
                }
            }

            

            // There is no row threshold: even zero rows produce an empty file and a path.
            textOut = textOut + sr;
            textOut = textOut + "total row number is " + nbre.ToString() + sr;
            textOut = textOut + "full stats can be found at:" + sr;
            
            // textToAdd is only overwritten when creeStatsFile gets far enough to build the path.
            // On an earlier failure, it keeps the caller's value.
            textOut += creeStatsFile(tpf, modeHTML, sr, ref textToAdd);





            return textOut;
        }

        /// <summary>
        /// Writes datas to a uniquely named text file under StatsPlayout, zips it with createZip,
        /// deletes the text file and returns the path of the zip built from
        /// TELREVEX.telrevex.tvto.bufSX[10]. The same path goes into textToAdd. Any exception is
        /// logged through AjouteDebugPart, and whatever textOut holds at that point is returned.
        /// </summary>
        public string creeStatsFile(string datas, bool modeHTML, string sr, ref string textToAdd)
        {
            string textOut = "";
            try
            {
                // A fresh GUID per call gives every report its own file names, so separate calls
                // do not overwrite each other's output.
                Guid myuuid = Guid.NewGuid();
                string myuuidAsString = myuuid.ToString();
                string baseDir = TELREVEX.BraraLinDir;
                // When a directory named BraraLinDir plus "bis" exists, it replaces BraraLinDir as
                // the base for the files.
                if (System.IO.Directory.Exists(TELREVEX.BraraLinDir + "bis"))
                {
                    baseDir += "bis";
                }
                string txtFile = baseDir + "\\StatsPlayout\\stats_" + myuuidAsString + ".txt";
                // TELREVEX.creeTousDirectory is given the full path of the text file before it is
                // written.
                TELREVEX.creeTousDirectory(txtFile);
                AjouteDebugPart("creeStatsFile file= " + txtFile);
                if (modeHTML)
                {
                    // In HTML mode, every occurrence of sr in the data becomes CRLF, so the file
                    // holds one record per plain text line.
                    datas = datas.Replace(sr, "\r\n");
                }
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(txtFile, false, Encoding.UTF8))
                {
                    file.Write(datas);
                }
                // A missing text file is only logged; the method still goes on to zip it.
                if (!System.IO.File.Exists(txtFile))
                {
                    AjouteDebugPart("creeStatsFile cannot create " + txtFile);
                }
                // Any existing zip with the same name is removed first. A failure to delete it is
                // ignored.
                string filename1 = baseDir + "\\StatsPlayout\\stats_" + myuuidAsString + ".zip";
                if (File.Exists(filename1))
                {
                    try
                    {
                        File.Delete(filename1);
                    }
                    catch
                    {

                    }
                }

                filename1 = baseDir + "\\StatsPlayout";
                // createZip gets the StatsPlayout directory, the name of the text file inside it
                // and the name of the zip to create there.
                createZip(filename1, "stats_" + myuuidAsString + ".txt", "stats_" + myuuidAsString + ".zip", false);
                string ftpPath = "";
                // The same "bis" test as for baseDir chooses the returned path. "bis" is appended
                // directly to the prefix, without a slash, mirroring BraraLinDir + "bis".
                if (System.IO.Directory.Exists(TELREVEX.BraraLinDir + "bis"))
                {
                    ftpPath = TELREVEX.telrevex.tvto.bufSX[10] + "bis/StatsPlayout/stats_" + myuuidAsString + ".zip";
                }
                else
                {
                    ftpPath = TELREVEX.telrevex.tvto.bufSX[10] + "/StatsPlayout/stats_" + myuuidAsString + ".zip";
                }
                textOut = textOut + ftpPath + sr;
                textToAdd = ftpPath;

                // The text file is removed once the zip exists. If this delete throws, the path is
                // already in textOut and textToAdd, and it is still returned.
                File.Delete(txtFile);
            }
            catch (Exception ex)
            {
                AjouteDebugPart("creeStatsFile exception error to create zip file=" + ex.Message.ToString());
            }
            return textOut;
        }

        /// <summary>
        /// Extracts a numeric ID from a file name shaped like prefix_ID_yyyy_MM_dd.ext and returns
        /// it when the date lies in [startDate, endDate). For example, "p_42_" followed by an
        /// in-window date and ".log" returns 42. It returns 0 when the name has fewer than two
        /// underscores, the ID is not an integer or the date is out of the window, so an ID of 0
        /// cannot be told apart from a rejection.
        /// </summary>
        public int getIDDiffFromLog(string filename, DateTime startDate, DateTime endDate, ref string error)
        {
            try
            {
                int pos1 = filename.IndexOf('_');
                if (pos1 != -1)
                {
                    // Everything up to and including the first underscore is dropped; the ID is
                    // the text before the next underscore.
                    filename = filename.Substring(pos1 + 1);
                    pos1 = filename.IndexOf('_');
                    if (pos1 != -1)
                    {
                        string idstring = filename.Substring(0, pos1);
                        int id = 0;
                        // A non-numeric ID makes int.Parse throw, which the outer catch turns into
                        // a return of 0.
                        id = int.Parse(idstring);
                        filename = filename.Substring(pos1 + 1);
                        pos1 = filename.IndexOf('.');
                        if (pos1 != -1)
                        {
                            string datestring = filename.Substring(0, pos1);
                            // If the date part does not match yyyy_MM_dd, dateTime keeps this
                            // constructor value. It then passes the window test only if startDate
                            // is at or before it.
                            DateTime dateTime = new DateTime(1900, 1, 1);
                            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");
                            try
                            {
                                dateTime = DateTime.ParseExact(datestring, "yyyy_MM_dd", cultureinfo);
                            }
                            catch
                            {

                            }

                            if (dateTime >= startDate && dateTime < endDate)
                            {
                                return id;
                            }
                            return 0;
                        }
                        else
                        {
                            // A name with no dot after the ID returns the ID without any date
                            // check.
                            return id;
                        }
                    }
                }
            }
            catch
            {

            }
            return 0;
        }
        /// <summary>
        /// Checks whether a file name shaped like prefix_yyyy_MM_dd.ext carries a date inside
        /// [startDate, endDate). The date is the text between the first underscore and the first
        /// dot. It returns false when there is no underscore, no dot or any exception, and when the
        /// date is outside the window.
        /// </summary>
        public bool getIDDiffFromLog1(string filename, DateTime startDate, DateTime endDate, ref string error)
        {
            try
            {
                int pos1 = filename.IndexOf('_');
                if (pos1 != -1)
                {
                    filename = filename.Substring(pos1 + 1);
                    pos1 = filename.IndexOf('.');
                    if (pos1 != -1)
                    {
                        string datestring = filename.Substring(0, pos1);

                        DateTime dateTime = new DateTime(1900, 1, 1);
                        System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("fr-FR");
                        try
                        {
                            dateTime = DateTime.ParseExact(datestring, "yyyy_MM_dd", cultureinfo);
                        }
                        catch
                        {

                        }
                        // Each call writes the parsed date and the window bounds to the debug log
                        // through AjouteDebugPart, including calls whose date did not parse.
                        AjouteDebugPart("getIDDiffFromLog1 filename" + filename + " dt=" + dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString() + " startDate=" + startDate.ToShortDateString() + " " + startDate.ToShortTimeString() + " endDate=" + endDate.ToShortDateString() + " " + endDate.ToShortTimeString());

                        if (dateTime >= startDate && dateTime < endDate)
                        {
                            return true;
                        }
                        return false;

                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Formats a duration in milliseconds as a short bracketed suffix with a leading space. For
        /// example, 3725000 gives " (1:02:05)", 90000 gives " (1:30)" and 45000 gives " (45s)".
        /// Zero, negative values and anything under 1000 ms give an empty string.
        /// </summary>
        public string makeDuree(int duration)
        {
            string textOut = "";
            // Integer division drops the sub-second part, so 1999 ms counts as 1 s.
            duration /= 1000;
            if (duration > 0)
            {
                // The tests are strict, so boundary values fall to the shorter form. Exactly 3600
                // s prints as " (60:00)", and exactly 60 s prints as " (60s)".
                if (duration > 3600)
                {
                    textOut = " (" + (duration / 3600).ToString() + ":" + ((duration % 3600) / 60).ToString("00") + ":" + (duration % 60).ToString("00") + ")";
                }
                else
                {
                    if (duration > 60)
                    {
                        textOut = " (" + (duration / 60).ToString() + ":" + (duration % 60).ToString("00") + ")";
                    }
                    else
                    {
                        textOut = " (" + duration.ToString() + "s)";
                    }
                }
            }
            return textOut;
        }
    }
}
