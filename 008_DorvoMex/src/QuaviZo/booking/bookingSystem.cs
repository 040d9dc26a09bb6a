/*
 * Aggregates booking error records from XML job files into a saved tree of elements, sites and
 * rooms, and builds a per-element HTML error report from it. It also holds helpers for Exchange
 * Web Services access, OAuth tokens and HTML image extraction. traiteErreurs drives the error
 * path. It loads the saved aggregate and feeds each pending errors file through traiteErreursFile
 * and traiteErreursFileOneElt, which find or create the room node via
 * getTELREVEXBookingAllErrorsForRoom. It then lets errorsMessMail build the report and stamp
 * lastMail, and writes the aggregate back only when its modifs flag was raised. traiteMessages
 * empties a separate queue of text message files, and the Exchange helpers log through AjouteDebug
 * and return an empty string or null when they fail.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;
using Newtonsoft.Json;
using QuaviZo.sources;

namespace QuaviZo.booking
{
    partial class bookingSystem
    {
        /// <summary>
        /// Walks the three-level tree in tae.BElts, matching idBElt, then idBat, then idRoom from
        /// t, and creates any missing level from t's ids and names. It returns the room node so
        /// callers can append errors to it. Names are copied only when a node is created, so an
        /// existing node keeps its first name. For example, a first call with idBElt 3, idBat 7,
        /// idRoom 12 builds all three levels; a later call with 3, 7, 15 reuses both parents and
        /// adds only room 15.
        /// </summary>
        public TELREVEXBookingAllErrorsForRoom getTELREVEXBookingAllErrorsForRoom(ref TELREVEXBookingAllErrors tae,TELREVEXBookingErrorElt t)
        {
            TELREVEXBookingAllErrorsForRoom v1 = new TELREVEXBookingAllErrorsForRoom();

            // Creating the list here lets an aggregate loaded without any elements still accept
            // new ones.
            if (tae.BElts == null)
            {
                tae.BElts = new List<TELREVEXBookingAllErrorsForBElt>();
            }

            // The empty-list branch builds the full chain, exactly as the not-found branch below
            // does, so the result is the same as the general path.
            if (tae.BElts.Count == 0)
            {
                TELREVEXBookingAllErrorsForBElt m1 = new TELREVEXBookingAllErrorsForBElt();
                m1.idBElt = t.idBElt;
                m1.name = t.BEltName;
                TELREVEXBookingAllErrorsForSite s1 = new TELREVEXBookingAllErrorsForSite();
                s1.idBat = t.idBat;
                s1.name = t.BatName;
                v1 = new TELREVEXBookingAllErrorsForRoom();
                v1.idRoom = t.idRoom;
                v1.name = t.name;



                // Add the room to the list
                s1.Rooms.Add(v1);
                m1.Bats.Add(s1);

                tae.BElts.Add(m1);

                return v1;
            }
            else
            {
                TELREVEXBookingAllErrorsForBElt m1 = null;
                TELREVEXBookingAllErrorsForSite s1;

                // Look for an existing element (m1) with the specified idBElt in tae.BElts.
                // If found, use it; otherwise, create a new one.
                for (int m = 0; m < tae.BElts.Count; m++)
                {
                    if (tae.BElts[m].idBElt == t.idBElt)
                    {
                        m1 = tae.BElts[m];
                        break;
                    }
                }

                // If no element with matching idBElt was found, create one and add it.
                if (m1 == null)
                {
                    m1 = new TELREVEXBookingAllErrorsForBElt();
                    m1.idBElt = t.idBElt;
                    m1.name = t.BEltName;
                    TELREVEXBookingAllErrorsForSite s2 = new TELREVEXBookingAllErrorsForSite();
                    s2.idBat = t.idBat;
                    s2.name = t.BatName;

                    v1 = new TELREVEXBookingAllErrorsForRoom();
                    v1.idRoom = t.idRoom;
                    v1.name = t.name;

                    s2.Rooms.Add(v1);
                    m1.Bats.Add(s2);
                    tae.BElts.Add(m1);
                    return v1;
                }
                else if (m1.Bats.Count == 0)
                {
                    // If the element exists but doesn't have any Bats, create a new Bat and Room.
                    TELREVEXBookingAllErrorsForSite s3 = new TELREVEXBookingAllErrorsForSite();
                    s3.idBat = t.idBat;
                    s3.name = t.BatName;
                    
                    v1 = new TELREVEXBookingAllErrorsForRoom();
                    v1.idRoom = t.idRoom;
                    v1.name = t.name;

                    s3.Rooms.Add(v1);
                    m1.Bats.Add(s3);
                    return v1;
                }
                else
                {
                    // Look for an existing site within the m1.Bats list with matching idBat.
                    s1 = null;
                    // Linear search where the first site with the same idBat wins, because of the
                    // break.
                    for (int m = 0; m < m1.Bats.Count; m++)
                    {
                        if (m1.Bats[m].idBat == t.idBat)
                        {
                            s1 = m1.Bats[m];
                            break;
                        }
                    }

                    if (s1 == null)
                    {
                        // If no matching site is found, create a new one.
                        TELREVEXBookingAllErrorsForSite s2 = new TELREVEXBookingAllErrorsForSite();
                        s2.idBat = t.idBat;
                        s2.name = t.BatName;
                        
                        v1 = new TELREVEXBookingAllErrorsForRoom();
                        v1.idRoom = t.idRoom;
                        v1.name = t.name;
                        s2.Rooms.Add(v1);
                        m1.Bats.Add(s2);
                        
                        return v1;
                    }
                    else
                    {
                        // Handle the room (s1.Rooms) list
                        v1 = null;
                        if (s1.Rooms.Count == 0)
                        {
                            // If no rooms exist, create a new one.
                            v1 = new TELREVEXBookingAllErrorsForRoom();
                            v1.idRoom = t.idRoom;
                            v1.name = t.name;
                            s1.Rooms.Add(v1);
                            return v1;
                        }
                        else
                        {
                            // If rooms exist, search for a matching room by idRoom
                            for (int m = 0; m < s1.Rooms.Count; m++)
                            {
                                // Returning the existing room keeps all errors for one room in a
                                // single Elts list instead of spreading them over duplicate nodes.
                                if (s1.Rooms[m].idRoom == t.idRoom)
                                {
                                    
                                    v1 = s1.Rooms[m];
                                    return v1;
                                }
                            }

                            // If no matching room found, create a new room and add it.
                            v1 = new TELREVEXBookingAllErrorsForRoom();
                            v1.idRoom = t.idRoom;
                            v1.name = t.name;
                            s1.Rooms.Add(v1);
                            return v1;

                        }

                    }
                }

            }

        }

        /// <summary>
        /// Only records with type 0 are merged; other types change nothing, not even modifs. Each
        /// room keeps a rolling window of recent errors, newest at the end.
        /// </summary>
        public void traiteErreursFileOneElt(ref TELREVEXBookingAllErrors tae, TELREVEXBookingErrorElt t)
        {
            try
            {
                if (t.type == 0)
                {
                    TELREVEXBookingAllErrorsForRoom v1 = getTELREVEXBookingAllErrorsForRoom(ref tae, t);
                    TELREVEXBookingAllErrorsElt v2 = new TELREVEXBookingAllErrorsElt();

                    // When five entries exist, the oldest at index 0 is dropped before the add, so
                    // the count goes 5 to 4 to 5 and a list built only by this method stays at
                    // five.
                    if (v1.Elts.Count > 4) v1.Elts.RemoveAt(0);

                    v2.error = t.error;
                    v2.dt = t.dt;
                    v2.idRoom = t.idRoom;
                    v2.idBat = t.idBat;
                    v2.idBElt = t.idBElt;
                    v2.name = t.name;

                    v1.Elts.Add(v2);
                    // Raising modifs is what makes traiteErreurs write the aggregate back to disk.
                    tae.modifs = true;

                }

            }
            catch (Exception e1)
            {
                // A failure is logged and swallowed, so the caller's loop goes on with the
                // remaining records.
                AjouteDebug("traiteErreursFile Exception: " + e1.Message);
            }
        }

        /// <summary>
        /// Loads one errors file, merges each record into tae in file order, then writes a copy of
        /// the loaded data to the errorJobs1 folder. If load returns null, nothing is merged or
        /// copied, but traiteErreurs still deletes the source file afterwards.
        /// </summary>
        public void traiteErreursFile(ref TELREVEXBookingAllErrors tae, String filename)
        {
            try
            {

                // load is called on a throwaway instance and its return value replaces v, so a
                // null result means no data came back from the file.
                TELREVEXBookingErrors v = new TELREVEXBookingErrors();
                v=v.load(filename);

                if (v != null)
                {
                    if (v.Elts != null && v.Elts.Count > 0)
                    {
                        for (int m = 0; m < v.Elts.Count; m++)
                        {
                            traiteErreursFileOneElt(ref tae, v.Elts[m]);
                        }

                    }

                    // move xml in directory error to "errorJobs1"
                    DateTime dt = DateTime.Now;
                    // The copy name carries only the time of day, e.g. errors_14_05_09.xml for
                    // 14:05:09.
                    filename = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\errorJobs1\\errors_" + dt.ToString("HH_mm_ss") + ".xml";
                    v.write(filename);
                }

            }
            catch (Exception e1)
            {
                AjouteDebug("traiteErreursFile Exception: " + e1.Message);
            }
        }
        /// <summary>
        /// Collects report recipients from the elements in p. Mode 0 matches the element's own
        /// idBElt and stops at the first match. Any other mode compares the argument with every
        /// element's Batiments ids and collects from each element that matches, so the same
        /// addresses can appear more than once. An empty result is replaced by one default address,
        /// except when mode 0 gets idBElt 0, which returns an empty list at once.
        /// </summary>
        public List<String> getMailAddress(int idBElt,int mode=0)
        {
            List<String > lret = new List<string>();
            if (mode == 0)
            {
                if (idBElt == 0)
                {
                    AjouteDebug("getMailAddress idBElt=0!!");
                    return lret;
                }

                if (p != null && p.TELREVEXBookingElts != null)
                {
                    for (int m = 0; m < p.TELREVEXBookingElts.Count; m++)
                    {
                        AjouteDebug("getMailAddress p.TELREVEXBookingElts[m].idBElt=" + p.TELREVEXBookingElts[m].idBElt + " idBElt=" + idBElt);
                        if ( p.TELREVEXBookingElts[m].idBElt == idBElt)
                        {
                            // metArgument is called on the matched element before its
                            // mailForReport is read, in both modes.
                            p.TELREVEXBookingElts[m].metArgument();
                            AjouteDebug("getMailAddress p.TELREVEXBookingElts[m].mailForReport=" + p.TELREVEXBookingElts[m].mailForReport);
                            if (p.TELREVEXBookingElts[m].mailForReport != "")
                            {
                                // Split keeps empty pieces, so a value such as "a;b;" yields three
                                // entries, the last one empty.
                                List<String> lm = p.TELREVEXBookingElts[m].mailForReport.Split(';').ToList();
                                if (lm != null && lm.Count > 0)
                                {
                                    for (int i = 0; i < lm.Count; i++)
                                    {
                                        lret.Add(lm[i]);
                                    }
                                }
                            }

                            break;
                        }

                    }
                }
            }
            else
            {
                if (p != null && p.TELREVEXBookingElts != null && p.TELREVEXBookingElts.Count>0)
                {
                    for (int m = 0; m < p.TELREVEXBookingElts.Count; m++)
                    {
                        TELREVEXBookingElt elt = p.TELREVEXBookingElts[m];
                        if (elt.Batiments != null && elt.Batiments.Count > 0)
                        {
                            for (int i = 0; i < elt.Batiments.Count; i++)
                            {
                                // The loop over buildings continues after a match, so an element
                                // listing the same building id twice adds its addresses twice.
                                if (elt.Batiments[i].id == idBElt)
                                {
                                    p.TELREVEXBookingElts[m].metArgument();
                                    if (p.TELREVEXBookingElts[m].mailForReport != "")
                                    {
                                        List<String> lm = p.TELREVEXBookingElts[m].mailForReport.Split(';').ToList();
                                        if (lm != null && lm.Count > 0)
                                        {
                                            for (int m1 = 0; m1 < lm.Count; m1++)
                                            {
                                                lret.Add(lm[m1]);
                                            }
                                        }
                                    }
                                }
                               
                            }
                        }

                    }
                }
            }

            // The fallback gives callers a non-empty list on every path except the early idBElt 0
            // return.
            if (lret.Count == 0)
            {
                lret.Add("reports@cloud.example");
            }

            return lret;
                
        }
        /// <summary>
        /// Builds an HTML table per element, throttled by each element's lastMail. For an element
        /// that is due, only the newest error of each room is considered. That error becomes a row
        /// when its text matches none of the listed message patterns and it is less than 24 hours
        /// old. When at least one row exists, the recipients and subject are computed, lastMail is
        /// set to now and modifs is raised so the timestamp is saved.
        /// </summary>
        public void errorsMessMail(TELREVEXBookingAllErrors tae)
        {
            // A fixed French culture makes the date column render the same way whatever the
            // machine's culture settings are.
            CultureInfo ci = new CultureInfo("fr-FR");

            AjouteDebug("errorsMessMail P1");

            string smess = "<br/>\n";
            String style = "<style> table { color: #333; width: 100%; border-collapse: collapse; border-spacing: 0; } td, th { border: 1px solid #CCC; height: 16px;padding: 4px; } th {background: #F3F3F3;font-weight: bold;} </style>\n";
                        
            string htmlTableTemplate = "";
            htmlTableTemplate += "<table>\n";
            htmlTableTemplate += "<tr>\n";
            htmlTableTemplate += "<th>Batiment</th>\n";
            htmlTableTemplate += "<th>Room</th>\n";
            htmlTableTemplate += "<th>Date</th>\n";
            htmlTableTemplate += "<th>Error</th>\n";
            htmlTableTemplate += "</tr>\n";


            try
            {
                // An empty aggregate exits at once; a null BElts list throws here and lands in the
                // catch.
                if (tae.BElts.Count == 0) return;

                for (int m = 0; m < tae.BElts.Count; m++)
                {
                    String htmb = "";
                    TELREVEXBookingAllErrorsForBElt ebt = tae.BElts[m];
                    DateTime today = DateTime.Now;
                    TimeSpan ts = today.Subtract(ebt.lastMail);
                    bool bsendMail = false;

                    // An element is due when a full day has passed since lastMail, or when the
                    // calendar day has changed and the current hour is 6. For example, lastMail at
                    // 06:30 yesterday and now 06:10 gives 23 h 40 min, below the limit, but the
                    // day differs and the hour is 6, so it is due; at 05:50 it would not be.
                    if (ts.TotalMinutes >= 24.0 * 60.0) 
                    {
                        bsendMail = true;
                    }
                    else
                    {
                        // DayOfYear ignores the year; the same day number a year apart already
                        // passes the 24-hour test above.
                        if (today.DayOfYear != ebt.lastMail.DayOfYear)
                        {
                            if (today.Hour == 6) bsendMail = true;
                        }

                    }

                    if (bsendMail)
                    {
                        AjouteDebug("errorsMessMail P2");
                        int il = 0;
                        bool need_send = false;
                        if (ebt.Bats.Count > 0)
                        {
                            for (int i = 0; i < ebt.Bats.Count; i++)
                            {
                                TELREVEXBookingAllErrorsForSite sit = ebt.Bats[i];
                                if (sit.Rooms.Count > 0)
                                {
                                    int jl=0;
                                    for (int j = 0; j < sit.Rooms.Count; j++)
                                    {
                                        TELREVEXBookingAllErrorsForRoom r = sit.Rooms[j];
                                        if (r.Elts.Count > 0)
                                        {
                                            // Only the last entry is read, since
                                            // traiteErreursFileOneElt appends the newest record at
                                            // the end.
                                            TELREVEXBookingAllErrorsElt et = r.Elts[r.Elts.Count - 1];

                                            // Each Contains check below clears the flag for one
                                            // message pattern, so a room whose newest error
                                            // matches any of them adds no row.
                                            bool bmailerror = true;


                                            if (et.error.Contains("503"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("The Url property on the ExchangeService object must be set"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("The response received from the service didn't contain valid XML"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("You must load or assign this property before you can read its value"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("The operation has timed out"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("Try again later"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains( "Le délai d'attente de l'opération a expiré"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("The remote server returned an error: (440) Login Timeout"))
                                            {
                                                bmailerror = false;
                                            }
                                          
                                            if (et.error.Contains("'outlook.office365.com'"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("503"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("Le serveur a fermé une connexion qui devait être maintenue active"))
                                            {
                                                bmailerror = false;
                                            }

                                            if (et.error.Contains("The underlying connection was closed"))
                                            {
                                                bmailerror = false;
                                            }


                                            if (bmailerror)
                                            {

                                                // The age comes from the error's own timestamp, so a
                                                // newest error older than a day is left out even
                                                // when the element is due.
                                                TimeSpan ts1 = DateTime.Now.Subtract(et.dt);
                                                if (ts1.TotalMinutes < 24.0 * 60.0)
                                                {
                                                    need_send = true;
                                                    // il marks whether the style, heading and table
                                                    // opening have already been emitted for this
                                                    // element, so they appear once before the first row.
                                                    if (il == 0)
                                                    {
                                                        if (htmb == "") htmb = style;
                                                        il++;
                                                        htmb = htmb + "Booking solution: " + ebt.name + smess;

                                                        htmb += htmlTableTemplate;

                                                    }

                                                    htmb = htmb + "<tr><td>" + sit.name + "</td>\n" ;
                                                    htmb = htmb + "<td>" + r.name + "</td>\n";
                                                    htmb = htmb + "<td>" + et.dt.ToString("dd/MM/yyyy HH:mm", ci) + "</td>\n";
                                                    htmb = htmb + "<td>" + et.error + "</td></tr>\n";
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        // The table is closed only when it was opened, which keeps the markup
                        // balanced.
                        if (il > 0)
                        {
                            htmb += "</table>\n";
                            htmb += smess;

                            htmb += smess;
                        }
                        // need_send is set only together with a row, and a row always makes htmb
                        // non-empty, so both tests pass exactly when the element has at least one
                        // row.
                        if (htmb != "" & need_send)
                        {
                            AjouteDebug("errorsMessMail P3");
                            List<String> lma = getMailAddress(ebt.idBElt);

                            htmb = htmb + smess + "ceci est un mail envoyé de manière automatique par le cloud BraraLin" + smess;
                            htmb += "BraraLin";
                            // Stamping lastMail restarts the throttle for this element; with no
                            // qualifying rows the timestamp stays as it was and the element is due
                            // again on the next run.
                            ebt.lastMail = DateTime.Now;
                            tae.modifs = true;
                            String subject = "Cloud:" + Helper.helper.QuaviZoName + " - booking errors report";


                        }

                    }
                }
            }
            catch (Exception e1)
            {
                AjouteDebug("errorsMessMail Exception: " + e1.Message);
            }
        }


        /// <summary>
        /// Merges pending error files into the saved aggregate, runs the report step and saves the
        /// result, at most once every five minutes. The order matters: files are merged before
        /// reporting, reporting runs before the write, and the input files are deleted last.
        /// </summary>
        public void traiteErreurs()
        {
            try
            {

                DateTime n = DateTime.Now;
                TimeSpan ts = n.Subtract(lastTraiteErreurs);
                if (ts.TotalMinutes < 5.0) return;
                // The timestamp is updated before any work, so a run that fails still waits five
                // minutes before the next attempt.
                lastTraiteErreurs = n;

                TELREVEXBookingAllErrors tae = new TELREVEXBookingAllErrors();
                String filename = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\errorsMess.xml";
                if (File.Exists(filename))
                {
                    // load may return null; the check below puts an empty aggregate in its place.
                    tae=tae.load(filename);
                }
                
                if (tae == null) tae = new TELREVEXBookingAllErrors();

                // Cleared after loading so that only changes made in this run trigger a write.
                tae.modifs=false;

                List<String> lfiles = new List<string>();
                string dir = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\errorJobs";
                // Each path is kept for deletion after the run; if GetFiles throws, for instance
                // on a missing folder, the whole run ends in the catch.
                foreach (string fn in Directory.GetFiles(dir, "errors_*.xml"))
                {
                    AjouteDebug("traiteErreurs " + fn);
                    lfiles.Add(fn);
                    traiteErreursFile(ref tae, fn);
                }

                filename = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\errorsMess.xml";

                // Reporting runs before the write so that a lastMail updated here is saved in the
                // same write.
                errorsMessMail(tae);

                if (tae.modifs)
                {
                    tae.write(filename);
                }

                // Deleting comes last, so an exception escaping an earlier step leaves the input
                // files in place for the next run.
                if (lfiles.Count > 0)
                {
                    for (int m = 0; m < lfiles.Count; m++)
                    {
                        try
                        {
                            // A failed delete is ignored, which leaves that file to be merged
                            // again on the next run.
                            File.Delete(lfiles[m]);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                AjouteDebug("traiteMessages Exception: " + e1.Message);
            }


        }


            /// <summary>
            /// Reads each M_*.txt file in the Messages folder, passes its whole text to
            /// traiteMessageFile, and deletes the files only after all were handled. An exception
            /// escaping the loop reaches the catch before any delete, so every file is read again
            /// on the next call, including those already handled.
            /// </summary>
            public void traiteMessages()
        {
            try
            {
                List<String> lfiles = new List<string>();
                    
                string dir = myTELREVEXHelper.TELREVEX.BraraLinLocalDirectory + "\\prive\\dotnet\\TELREVEXBooking\\Messages";
                foreach (string fn in Directory.GetFiles(dir, "M_*.txt"))
                {
                    AjouteDebug("traiteMessages " + fn);
                    // The reader is closed before the file is handed on and later deleted.
                    StreamReader sw0 = new System.IO.StreamReader(fn);
                    String message = sw0.ReadToEnd();
                    sw0.Close();
                    sw0.Dispose();
                    lfiles.Add(fn);

                    traiteMessageFile(message);
                }

                if (lfiles.Count > 0)
                {
                    for (int m = 0; m < lfiles.Count; m++)
                    {
                        try
                        {
                            File.Delete(lfiles[m]);
                        }
                        catch
                        {
                            
                        }
                    }
                }

            }
            catch (Exception e1)
            {
                AjouteDebug("traiteMessages Exception: " + e1.Message);
            }
        }


        /// <summary>
        /// Returns the file's bytes as Base64, or an empty string when reading fails, so callers
        /// must treat an empty result as failure.
        /// </summary>
        private string ImageToBase64(string filename)
        {
            string lret = "";
            
            try
            {
                byte[] imageBytes = System.IO.File.ReadAllBytes(filename);
                lret = Convert.ToBase64String(imageBytes);
            }
            catch (Exception e1)
            {
                AjouteDebug("ImageToBase64 error: " + e1.Message);
            }
            return lret;

        }

        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors;
        /// GetExchangeService2 installs it for the whole process.
        /// </summary>
        static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate,
X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns the fourth line of a local token file, but only when both arguments match fixed
        /// literals and the host taken from bufSX[10] is on a fixed list. Otherwise it returns an
        /// empty string, and it also does so when the file is missing, has fewer than four
        /// non-empty lines or cannot be read.
        /// </summary>
        public String loadEWSToken2(string clientId, string tenantId)
        {
            try
            {
                string filename = myTELREVEXHelper.BraraLinOptionsDir + "\\prive\\dotNET\\QuaviZoScanner\\ewsToken2.txt";
                if (File.Exists(filename))
                {
                    string s = myTELREVEXHelper.TELREVEX.telrevex.tvto.bufSX[10];
                    s = s.ToLower();

                    s = s.Replace("http://", "");
                    s = s.Replace("https://", "");

                    int i = s.IndexOf('/');
                    if (i != -1)
                    {
                        s = s.Substring(0, i).ToLower();
                    }

                    bool b = false;

                    // Both trimmed arguments must equal their fixed literals; if either differs,
                    // the method returns before the file is opened.
                    if (clientId.Trim() != "YOUR_CLIENT_ID" || tenantId.Trim() != "YOUR_TENANT_ID") return "";


                    if (s == "prod6.cloud.example")
                    {
                        b = true;
                    }
                    if (s == "prod7.cloud.example")
                    {
                        b = true;
                    }
                    if (s == "prod8.cloud.example")
                    {
                        b = true;
                    }
                    if (s == "n6.partner-one.example")
                    {
                        b = true;
                    }
                    if (s == "client-a.cloud.example")
                    {
                        b = true;
                    }
                    if (s == "portal.partner-two.example")
                    {
                        b = true;
                    }
                    if (!b) return "";

                    System.IO.StreamReader sw = new System.IO.StreamReader(filename);
                    String token = sw.ReadToEnd();
                    sw.Close();
                    sw.Dispose();

                    // Splitting on both CR and LF with empty entries removed makes CRLF and LF
                    // files parse alike and skips blank lines; the first three lines are only
                    // logged.
                    String[] result = token.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    if (result.Count() > 3)
                    {
                        AjouteDebug("loadEWSToken2 clientId=" + result[0]);
                        AjouteDebug("loadEWSToken2 tenantId=" + result[1]);
                        AjouteDebug("loadEWSToken2 issuer=" + result[2]);
                        return result[3];
                    }
                }
            }
            catch (Exception e1)
            {
                AjouteDebug("loadEWSToken2 Exception: " + e1.Message);
            }
            return "";
        }



        /// <summary>
        /// Searches the folders returned by FindFolders under baseFolderId, ten per page, for a
        /// display name equal to folderName ignoring case. It returns the first match's id, or null
        /// when no page matches or a call fails.
        /// </summary>
        public FolderId FindPublicFolder(ExchangeService myService, FolderId baseFolderId, String folderName)
        {
            try
            {
                var folderView = new FolderView(10);
                folderView.OffsetBasePoint = OffsetBasePoint.Beginning;

                // Only the display name and id are requested, which is all the comparison and the
                // result need.
                folderView.PropertySet = new PropertySet(FolderSchema.DisplayName, FolderSchema.Id);

                FindFoldersResults findFolderResults;
                do
                {
                    findFolderResults = myService.FindFolders(baseFolderId, folderView);
                    if (findFolderResults == null)
                    {
                        AjouteDebug("cannot find folder " + folderName);
                        return null;
                    }
                    foreach (Folder folder in findFolderResults)
                    {
                        if (p.modeDebug) AjouteDebug("Found folderName: " + folder.DisplayName + "  ID:" + folder.Id + " compare with name " + folderName);
                        if (String.Compare(folder.DisplayName, folderName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return folder.Id;
                        }
                    }
                    // Moving Offset to NextPageOffset before the loop test fetches the next page;
                    // e.g. after a first page of 10 with more available, the next request starts
                    // at offset 10.
                    if (findFolderResults.NextPageOffset != null)
                    {
                        folderView.Offset = (int)findFolderResults.NextPageOffset;
                    }
                } while (findFolderResults.MoreAvailable);



            }
            catch (Exception e1)
            {
                AjouteDebug("FindPublicFolder for "+folderName+" error:" +e1.Message);
                    
            }

            return null;
        }

        

        /// <summary>
        /// Exchanges a refresh token for a new access token with the OAuth 2.0 refresh_token grant
        /// against the tenant's Microsoft identity platform v2.0 token endpoint. It returns the
        /// access_token field of the JSON reply. Missing credentials, a malformed token string, an
        /// empty reply or any exception give an empty string.
        /// </summary>
        private string Refresh_token_Elrivel(string tenantId, string clientId, string client_secret, string token)
        {
            string returnValue = "";
            string datas = "";

            try
            {
                if (tenantId == "" || clientId == "" || client_secret == "")
                {
                    AjouteDebug("Refresh_token_Elrivel invalid credentials");
                    return "";
                }

                string Url_AzureAD = "https://login.microsoftonline.com/" + tenantId + "/oauth2/v2.0/token"; 

                String refresh_token = "";
                String token1 = "";

                // token holds two parts joined by '#', access token first and refresh token
                // second; e.g. "aaa#bbb" sends "bbb", and pieces after a second '#' are ignored.
                if (token == "" || !token.Contains('#'))
                {
                    AjouteDebug("Refresh_token_Elrivel token is empty or invalid");
                    return "";
                }

                String[] result = token.Split('#');
                refresh_token = result[1];
                token1 = result[0];


                // Create parameter list to pass to server via POST
                String grant_type = "refresh_token"; //We want to refresh the OATH token
                HttpWebRequest toServer = (HttpWebRequest)WebRequest.Create(Url_AzureAD);
                // Each value is URL-escaped so characters such as '+' or '&' in the secret or
                // token cannot break the form body.
                string postData = "client_id=" + Uri.EscapeDataString(clientId);
                postData += "&refresh_token=" + Uri.EscapeDataString(refresh_token);
                postData += "&grant_type=" + Uri.EscapeDataString(grant_type);
                postData += "&client_secret=" + Uri.EscapeDataString(client_secret);

                // ASCII is enough because escaping leaves only ASCII characters in postData.
                var encoding = new ASCIIEncoding();
                byte[] postDataBytes = encoding.GetBytes(postData);

                // Configure connection
                toServer.Method = "POST";
                toServer.ContentType = "application/x-www-form-urlencoded";
                // Method, content type and length must be set before GetRequestStream is called,
                // which is why the body is written only after them.
                toServer.ContentLength = postDataBytes.Length;

                // Send the request
                using (Stream stream = toServer.GetRequestStream())
                {
                    stream.Write(postDataBytes, 0, postDataBytes.Length);
                }

                // With HttpWebRequest, a non-success status makes GetResponse throw a
                // WebException, which the catch turns into an empty result.
                HttpWebResponse fromServer = (HttpWebResponse)toServer.GetResponse();

                if (fromServer != null)
                {

                    var encode = Encoding.ASCII;
                    using (StreamReader readStream = new StreamReader(fromServer.GetResponseStream(), encode))
                    {
                        datas = readStream.ReadToEnd();
                    }

                    if (datas == null || datas == "")
                    {
                        AjouteDebug("Refresh_token_Elrivel datas is null!! for " + Url_AzureAD);
                        return "";
                    }

                    dynamic tokendata = Newtonsoft.Json.JsonConvert.DeserializeObject(datas);

                    // A reply without an access_token field yields null here rather than an empty
                    // string.
                    returnValue = (string)tokendata.access_token;

                    return returnValue;

                }
                else
                {
                    AjouteDebug("Refresh_token_Elrivel response is null!! for " + Url_AzureAD);
                    return "";
                }

            }
            catch (Exception e)
            {
                AjouteDebug("Refresh_token_Elrivel Exception:" + e.Message);
                return "";
            }
        }


        /// <summary>
        /// Reads a credentials file whose first four non-empty lines are client id, secret, tenant
        /// id and mailbox address. It obtains an app-only token with the client-credentials flow
        /// and returns an ExchangeService pointed at the Exchange Online EWS endpoint, acting for
        /// that mailbox. It returns null when the file has fewer than four lines, no token comes
        /// back or any step throws.
        /// </summary>
        public async Task<ExchangeService> GetExchangeService2(string name)
        {
            try
            {
                System.IO.StreamReader sw = new System.IO.StreamReader(name);
                String token = sw.ReadToEnd();
                sw.Close();
                sw.Dispose();

                String[] result = token.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                AjouteDebug("GetExchangeService2 count=" + result.Count());

                if (result.Count() > 3)
                {
                    string clientId = result[0];
                    string secret = result[1];
                    string tenantId = result[2];
                    string issuer = result[3];

                    AjouteDebug("GetExchangeService2 P1");
                    // These ServicePointManager settings are process-wide, so they apply to every
                    // later HTTP connection the process makes, not only to this service.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(RemoteCertificateValidationCallback);
                    System.Net.ServicePointManager.DefaultConnectionLimit = 200;

                    ExchangeService myService = new ExchangeService(ExchangeVersion.Exchange2010_SP2);
                    myService.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

                    // ✅ Authenticate with Client Credentials
                    var cca = ConfidentialClientApplicationBuilder.Create(clientId)
                        .WithClientSecret(secret)
                        .WithTenantId(tenantId)
                        .Build();

                    // The .default scope requests the application permissions already granted to
                    // the app registration for the EWS resource.
                    string[] ewsScopes = new[] { "https://outlook.office365.com/.default" };
                    // The token call is waited on with GetAwaiter().GetResult(), so the thread
                    // blocks until it ends and a failure surfaces as an exception caught below.
                    var authResult = cca.AcquireTokenForClient(ewsScopes).ExecuteAsync().GetAwaiter().GetResult();

                    if (authResult == null)
                    {
                        AjouteDebug("GetExchangeService2 cannot get token");
                        return null;
                    }

                    myService.Credentials = new OAuthCredentials(authResult.AccessToken);
                    // The anchor header and impersonation both use the same mailbox address, so
                    // requests are routed to that mailbox and run as it.
                    myService.HttpHeaders.Add("X-AnchorMailbox", issuer);
                    
                    
                    myService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, issuer);

                    return myService;
                }
            }
            catch (Exception ex)
            {
                AjouteDebug("GetExchangeService exception:" + ex.Message);
            }
           return null;
        }



        /// <summary>
        /// Scans the HTML for img tags and gives each src it can make local a new content id,
        /// "img_" plus a dashless GUID, and a file under imageDirectory. It returns a map from the
        /// original src to that id and path. Left out of the map are cid: references, Google-hosted
        /// images, failed downloads, sources that are neither URLs nor existing files, and any
        /// source whose handling threw.
        /// </summary>
        private async Task<Dictionary<string, Tuple<string, string>>> ExtractAndDownloadImages(string htmlBody, string imageDirectory)
        {
            // Dictionary to store original source -> (contentId, local file path)
            Dictionary<string, Tuple<string, string>> result = new Dictionary<string, Tuple<string, string>>();

            // Regex to find img tags with src attributes
            Regex imgRegex = new Regex(@"<img[^>]*src\s*=\s*[""']([^""']+)[""'][^>]*>", RegexOptions.IgnoreCase);
            // Group 1 captures the src value between quote characters, so an unquoted src
            // attribute is not matched.
            MatchCollection matches = imgRegex.Matches(htmlBody);

            foreach (Match match in matches)
            {
                string imgSrc = match.Groups[1].Value;

                // Skip cid: references - keep as is
                if (imgSrc.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Ignore URLs containing "mail.google" - keep as is
                if (imgSrc.Contains("mail.google.com") ||
                    imgSrc.Contains("accounts.google.com") ||
                    imgSrc.Contains("google.com/mail/") || imgSrc.Contains("googleusercontent.com"))
                {
                    AjouteDebug($"URL Google détectée et ignorée: {imgSrc}");
                    continue;
                }

                try
                {
                    string contentId = "img_" + Guid.NewGuid().ToString("N");
                    string localPath;

                    // Case 1: Base64 embedded image - save to file
                    if (imgSrc.StartsWith("data:image/", StringComparison.OrdinalIgnoreCase))
                    {
                        // Data URIs are written by SaveBase64ImageAsync, and its returned path is
                        // used as the local file.
                        localPath = SaveBase64ImageAsync(imgSrc, contentId, imageDirectory);
                    }
                    else
                    {
                        // Case 2 & 3: It's an HTTP URL or local file path
                        string extension = ".jpg"; // default

                        // Extract extension - handle URLs with query parameters
                        if (imgSrc.Contains("?"))
                        {
                            // The query string is cut off before the extension is taken; e.g.
                            // "pic.png?v=2" gives ".png", while "pic?v=2" falls back to ".jpg".
                            string srcWithoutQuery = imgSrc.Split('?')[0];
                            extension = Path.GetExtension(srcWithoutQuery);
                            if (string.IsNullOrEmpty(extension)) extension = ".jpg";
                        }
                        else
                        {
                            extension = Path.GetExtension(imgSrc);
                            if (string.IsNullOrEmpty(extension)) extension = ".jpg";
                        }

                        localPath = Path.Combine(imageDirectory, contentId + extension);

                        // Download if it's a URL
                        if (IsUrl(imgSrc))
                        {
                            bool downloadSuccess = await DownloadImageAsync(imgSrc, localPath);
                            if (!downloadSuccess)
                            {
                                AjouteDebug($"Échec du téléchargement de l'image, l'URL sera conservée: {imgSrc}");
                                continue;
                            }
                        }
                        // Copy if it's a local file
                        else if (File.Exists(imgSrc))
                        {
                            // A local source is copied under the new name, with overwrite allowed.
                            File.Copy(imgSrc, localPath, true);
                        }
                        else
                        {
                            AjouteDebug($"Impossible de traiter l'image: {imgSrc}");
                            continue;
                        }
                    }

                    // Store the mapping of original source to content ID and file path
                    result.Add(imgSrc, new Tuple<string, string>(contentId, localPath));
                }
                catch (Exception ex)
                {
                    AjouteDebug($"Erreur lors du traitement de l'image {imgSrc}: {ex.Message}");
                }
            }

            return result;
        }

    }
}
