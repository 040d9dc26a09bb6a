/*
 * Walks a display directory's schedule files and the groups they name, collects every file name
 * their item lines mention into listeElements through ajouteAListeElements, and then deletes files
 * in the directory and its groups folder that are not in that list. faitLeMenageTraiteDir drives
 * the pass. It hands each schedule to faitLeMenageTraiteSchedule, which passes each item line to
 * faitLeMenageTraiteLigne, and group references recurse through faitLeMenageTraiteGroup with one
 * listeGroups shared by ref so no group is walked twice. The other methods write a command file
 * and start helper programs, waiting on them with the same polling loop. They also read extension
 * lists and build or reuse a zip of design media.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using QuaviZo;
using System.Collections.Concurrent;

namespace QuaviZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Reads one item line, chooses a case by its prefix and records the file names it depends
        /// on. Only the first prefix that matches is handled, and a line that matches none is
        /// recorded whole. The three group prefixes recurse into the group file, so groups nested
        /// in groups are walked as well. Any exception is logged and swallowed, so one bad line
        /// does not stop the loop in faitLeMenageTraiteGroup or faitLeMenageTraiteSchedule that
        /// called it.
        /// </summary>
        public void faitLeMenageTraiteLigne(string aLine, ref List<string> listeGroups, string myDir)
        {
            //debutBlock
            //       "TVTAG¤color2"
            //       "TVTAGS¤allMonthsPrices2"
            //       "TVTAGE¤color2"
            //       "TVTCom¤Logo¤1000"
            //       "TVTMZ"
            //       "TVTZone¤Home/west/EGYPT"
            //       "TVTOvTexte¤60¤15¤65¤10¤#808080¤#ffffb675¤Egyptian Pyramids includes Giza Necropolis, the Great Sphinx, Memphis, and the Dahshur Necropolic Style - Ancient Egyptian Civilization, Pyramid, Cemetery Date - Monuments built between c 2686 BC and 330 BC"
            //       "TVTOvClock¤2¤0¤32.7319543109817¤76.34765625¤64¤#FF808080¤#FFFFFFFF¤#ff11FFc2"
            //       "TVTOvImage¤75¤88¤10¤11¤BraraLinCIME.png"
            //       "testlayer4.Xml"
            //       "TVTeDesign¤Affichage¤pages/accueil.html"
            //       "TVTHTML5Rolling¤over¤all¤prices¤NPR¤#EE0000FF¤#FFFFFF00¤30¤#00000000¤48¤13¤x¤134¤y¤1000¤1000¤"
            //       "TVTHTML5Ticker¤montante¤including¤breakfast¤(x3)¤#CC000000¤#FFFFFF00¤48¤13¤0¤488¤100¤10¤"
            //finBlock

            try
            {
                // A null line records nothing.
                if (aLine!=null)
                {
                    string shortLine = "";
                    // A line without the ¤ separator is a plain name, and a comma cuts it short,
                    // so "prices,extra" gives "prices". A line with ¤ keeps its full text so the
                    // prefix tests below can see every field.
                    if (!aLine.Contains('¤'))
                    {
                        if (aLine.Contains(','))
                        {
                            //connecteur ODBC  --> on ne prend que le nom de la table 
                            int pos1 = aLine.IndexOf(',');
                            shortLine = aLine.Substring(0, pos1);
                        }
                        else shortLine = aLine;
                    }
                    else shortLine = aLine;
                    // findShort stays true until some prefix matches. Every later block tests it,
                    // so at most one block runs for a line, and the final block records the line
                    // only if none matched.
                    bool findShort = true;
                    // "TVTAG¤" cannot match "TVTAGS¤..." or "TVTAGE¤..." because their sixth
                    // characters differ, so the order of the three group blocks does not matter.
                    string prefix = "TVTAG¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTAG¤color2
                        string fullName = myDir + "\\" + shortLine.Substring(prefix.Length);
                        AjouteDebugPart("faitLeMenageTraiteSchedule find group: " + fullName);
                        // The group file is looked up as myDir + "\\" + name, so "TVTAG¤color2"
                        // gives "<myDir>\color2". A name already in the shared listeGroups is
                        // skipped, which stops a group that references itself, directly or through
                        // another group, from recursing without end.
                        if (!referenceCirculaireListeGroups(fullName, listeGroups))
                        {
                            AjouteDebugPart("faitLeMenageTraiteSchedule must group");
                            // The group goes into listeGroups before the recursive walk, so the
                            // check above sees it while its own lines are read. Only the bare name
                            // after the prefix is added to listeElements, because that is the form
                            // the cleanup compares against.
                            listeGroups.Add(fullName);
                            ajouteAListeElements(shortLine.Substring(prefix.Length));

                            // Depth first: the whole nested group is walked before this line
                            // returns to its caller's loop.
                            faitLeMenageTraiteGroup(fullName, ref listeGroups, myDir);
                        }

                    }
                    prefix = "TVTAGS¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTAGS¤allMonthsPrices2
                        string fullName = myDir + "\\" + shortLine.Substring(prefix.Length);
                        AjouteDebugPart("faitLeMenageTraiteSchedule find group: " + fullName);
                        // Same handling as TVTAG¤: the path is built under myDir, checked against
                        // listeGroups, added to it, and then walked.
                        if (!referenceCirculaireListeGroups(fullName, listeGroups))
                        {
                            AjouteDebugPart("faitLeMenageTraiteSchedule must group");
                            listeGroups.Add(fullName);
                            ajouteAListeElements(shortLine.Substring(prefix.Length));

                            faitLeMenageTraiteGroup(fullName, ref listeGroups, myDir);
                        }

                    }
                    prefix = "TVTAGE¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTAGE¤color2
                        string fullName = myDir + "\\" + shortLine.Substring(prefix.Length);
                        AjouteDebugPart("faitLeMenageTraiteSchedule find group: " + fullName);
                        // Same handling as the other two group prefixes, except that the group is
                        // added to listeGroups before the debug line is logged.
                        if (!referenceCirculaireListeGroups(fullName, listeGroups))
                        {
                            listeGroups.Add(fullName);
                            AjouteDebugPart("faitLeMenageTraiteSchedule must group");
                            ajouteAListeElements(shortLine.Substring(prefix.Length));

                            faitLeMenageTraiteGroup(fullName, ref listeGroups, myDir);
                        }
                    }
                    // For TVTCom only the first field after the prefix is kept, so
                    // "TVTCom¤Logo¤1000" becomes "Logo¤1000" and then "Logo".
                    prefix = "TVTCom¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTCom¤Logo¤1000

                        //c est dans mainwindow
                        shortLine = shortLine.Substring(prefix.Length);
                        int pos1 = shortLine.IndexOf('¤');
                        try
                        {
                            // With no further ¤, the whole rest of the line is kept, so
                            // "TVTCom¤Logo" also gives "Logo".
                            if (pos1 != -1) shortLine = shortLine.Substring(0, pos1);
                        }
                        catch { }
                        // An empty field, as in "TVTCom¤¤1000", records nothing.
                        if (shortLine != null && shortLine != "")
                        {
                            ajouteAListeElements(shortLine);
                        }
                    }
                    // TVTMZ, TVTZone, TVTOvTexte, TVTOvClock and TVTURL lines are matched only so
                    // they do not reach the catch-all at the end, and nothing from them is
                    // recorded. These prefixes have no ¤, so any line that merely begins with
                    // these letters also matches.
                    prefix = "TVTMZ";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTMZ
                        //c est dans mainwindow
                    }
                    prefix = "TVTZone";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTZone¤Home/west/EGYPT
                        //c est dans mainwindow

                    }
                    prefix = "TVTOvTexte";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTOvText
                        //c est dans mainwindow

                    }
                    prefix = "TVTOvClock";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTOvClock
                        //c est dans mainwindow
                    }
                    prefix = "TVTURL";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTURL
                        //c est dans mainwindow
                    }
                    prefix = "TVTOvImage";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTOvImage
                        //c est dans mainwindow
                        int pos1 = shortLine.LastIndexOf('¤');
                        try
                        {
                            if (pos1 != -1) shortLine = shortLine.Substring(pos1 + 1);
                        }
                        catch { }
                        if (shortLine != null && shortLine != "")
                        {
                            ajouteAListeElements(shortLine);
                        }
                    }
                    // For TVTeDesign the prefix is removed and then everything from the last ¤ on,
                    // so "TVTeDesign¤Affichage¤pages/accueil.html" becomes
                    // "Affichage¤pages/accueil.html" and then "Affichage". With more fields, every
                    // field before the last one is kept, inner ¤ included.
                    prefix = "TVTeDesign¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTeDesign
                        //c est dans mainwindow
                        shortLine = shortLine.Substring(prefix.Length);
                        int pos1 = shortLine.LastIndexOf('¤');
                        try
                        {
                            if (pos1 != -1) shortLine = shortLine.Substring(0, pos1);
                        }
                        catch { }
                        if (shortLine != null && shortLine != "")
                        {
                            ajouteAListeElements(shortLine);
                        }
                    }
                    // The sample Rolling line ends with a ¤, so cutting at the last ¤ removes only
                    // that trailing separator. The whole field list after the prefix,
                    // "over¤all¤...¤1000", is then recorded as one entry.
                    prefix = "TVTHTML5Rolling¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTHTML5Rolling
                        //c est dans mainwindow
                        shortLine = shortLine.Substring(prefix.Length);
                        int pos1 = shortLine.LastIndexOf('¤');
                        try
                        {
                            if (pos1 != -1) shortLine = shortLine.Substring(0, pos1);
                        }
                        catch { }
                        if (shortLine != null && shortLine != "")
                        {
                            ajouteAListeElements(shortLine);
                        }
                    }
                    // Cut in the same way as Rolling: with the trailing ¤ the recorded entry is
                    // every field after "TVTHTML5Ticker¤".
                    prefix = "TVTHTML5Ticker¤";
                    if (findShort && shortLine.StartsWith(prefix))
                    {
                        findShort = false;
                        // aline=TVTHTML5Ticker
                        //c est dans mainwindow
                        shortLine = shortLine.Substring(prefix.Length);
                        int pos1 = shortLine.LastIndexOf('¤');
                        try
                        {
                            if (pos1 != -1) shortLine = shortLine.Substring(0, pos1);
                        }
                        catch { }
                        if (shortLine != null && shortLine != "")
                        {
                            ajouteAListeElements(shortLine);
                        }
                    }
                    // Catch-all for lines no prefix matched, such as "testlayer4.Xml" or the table
                    // name taken from a comma line, which is recorded unchanged.
                    if (findShort)
                    {
                        ajouteAListeElements(shortLine);


                    }

                }
           }
           catch (Exception ex)
           {
               AjouteDebugPart("faitLeMenageTraiteLigne error:" + ex.Message.ToString());
           }
           
        }//faitLeMenageTraiteLigne



        /// <summary>
        /// Loads the group file at the full path in name and sends each item's name through
        /// faitLeMenageTraiteLigne, sharing listeGroups so that nested groups keep the cycle check.
        /// A group that fails to load or has no items adds nothing. Errors are logged, and the
        /// closing debug line is written in both cases.
        /// </summary>
        public void faitLeMenageTraiteGroup(string name, ref List<string> listeGroups, string myDir) 
        {
            try
            {
                AjouteDebugPart("faitLeMenageTraiteGroup:" + name);
                sources.BraraLinGroupA myGroup = new sources.BraraLinGroupA();
                // load returns the object to use, and the new instance only gives access to it. A
                // null result is handled by the test that follows.
                myGroup = myGroup.load(name);
                if (myGroup != null && myGroup.tB != null && myGroup.tB.items != null && myGroup.tB.items.Count > 0)
                {
                    sources.TimeBlock block = myGroup.tB;
                    for (int i = 0; i < block.items.Count; i++)
                    {
                        faitLeMenageTraiteLigne(block.items[i].name, ref listeGroups, myDir);
                    }//for sources.TimeBlock
                }
                
                
            }
            catch (Exception ex)
            {
                AjouteDebugPart("faitLeMenageTraiteGroup error:" + ex.Message.ToString());
            }
            AjouteDebugPart("faitLeMenageTraiteGroup fin");
        }

        /// <summary>
        /// Loads one schedule file. If it has time blocks, it records the schedule path itself,
        /// then its starting and ending groups, then every item line of every block. A schedule
        /// that fails to load or has no blocks records nothing, not even its own name. The groups
        /// already in listeGroups are first written to the debug log.
        /// </summary>
        public void faitLeMenageTraiteSchedule(string name, ref List<string> listeGroups, string myDir)
        {
            try
            {
                AjouteDebugPart("faitLeMenageTraiteSchedule:"+name);
                if (listeGroups.Count > 0)
                {
                    for (int i = 0; i < listeGroups.Count; i++)
                    {
                        AjouteDebugPart("ListeGroups[" + i.ToString() + "]=" + listeGroups[i]);
                    }//for sources.TimeBlock
                    
                }
                else { 
                
                }
                

                sources.BraraLinScheduleA mySchedule = new sources.BraraLinScheduleA();
                mySchedule = mySchedule.load(name);
                // Only a schedule with at least one time block is processed, so groups named in an
                // empty schedule are not collected.
                if (mySchedule != null && mySchedule.timeBlocks != null && mySchedule.timeBlocks.Count > 0)
                {
                    //display genre schedule.xml
                    ajouteAListeElements(name);

                    //celui de mySchedule
                    if (mySchedule.myparam.startingGroup != "")
                    {
                        // Starting and ending groups are named relative to myDir: startingGroup
                        // "intro" gives "groups\intro", and that form goes into listeGroups and
                        // listeElements, while the group is loaded from "<myDir>\groups\intro".
                        string fullName = "groups\\" + mySchedule.myparam.startingGroup;
                        if (!referenceCirculaireListeGroups(fullName, listeGroups))
                        {
                            listeGroups.Add(fullName);
                            ajouteAListeElements(fullName);

                            faitLeMenageTraiteGroup(myDir + "\\" + fullName, ref listeGroups, myDir);
                        }

                    }
                    // Same handling for the ending group. An empty name skips it.
                    if (mySchedule.myparam.endGroup != "")
                    {
                        string fullName = "groups\\" + mySchedule.myparam.endGroup;
                        if (!referenceCirculaireListeGroups(fullName, listeGroups))
                        {
                            listeGroups.Add(fullName);
                            ajouteAListeElements(fullName);

                            faitLeMenageTraiteGroup(myDir + "\\" + fullName, ref listeGroups, myDir);
                        }

                    }


                    //les lignes du GenreSchedule.xml
                    for (int j = 0; j < mySchedule.timeBlocks.Count; j++)
                    {
                        // Blocks and their items are processed in file order. A block with no
                        // items is skipped.
                        sources.TimeBlock block = mySchedule.timeBlocks[j];
                        if (block.items != null && block.items.Count > 0)
                        {                       
                            for (int i = 0; i < block.items.Count; i++)
                            {
                                faitLeMenageTraiteLigne(block.items[i].name, ref listeGroups, myDir);                                
                            }//for sources.TimeBlock

                        }
                       

                    }
                    
                }

            }
            catch (Exception ex)
            {
                AjouteDebugPart("faitLeMenageTraiteSchedule error:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Deletes file f unless its path relative to myDir matches an entry of listeElements,
        /// ignoring case. If listeElements is null or empty, nothing can match, so f is deleted. A
        /// null or empty myDir returns without deleting anything.
        /// </summary>
        public void faitLeMenageRegardeSiDoitVirer(string myDir, string f)
        {
            
            if (myDir==null || myDir.Length==0) return;
            if (listeElements == null || listeElements.Count == 0) { 
            }
            else {
                int len = myDir.Length;
                // f must begin with myDir plus one separator: for myDir "D:\x" and f
                // "D:\x\groups\a", the compared text is "groups\a".
                string myToCompare = f.Substring(len + 1);
                for (int i = 0; i < listeElements.Count; i++)
                {
                    // The first match, ignoring case under the invariant culture, keeps the file
                    // and ends the search.
                    if (myToCompare.Equals(listeElements[i],StringComparison.InvariantCultureIgnoreCase))
                    {
                        AjouteDebugPart("must keep " + myToCompare);
                        return; 
                    }
                }
            }
            // Reached when listeElements is empty or no entry matched.
            AjouteDebugPart("delete "+ f);
            deleteFile(f);
        }

        /// <summary>
        /// Runs one full cleanup of myDir. It clears listeElements, collects names from the
        /// weekday, general and dated schedules, deletes flag.txt if nothing was collected, then
        /// sweeps the root files and the groups folder. Collection has to finish before the sweep,
        /// because faitLeMenageRegardeSiDoitVirer decides from listeElements. An exception anywhere
        /// is logged and ends the pass.
        /// </summary>
        public void faitLeMenageTraiteDir(string myDir)
        {
             
            AjouteDebugPart("entre dans faitLeMenageTraiteDir:" + myDir);
            // Clearing the list means names from an earlier pass cannot protect files that are no
            // longer referenced.
            listeElements=null;
            // One list serves the whole directory, so a group used by several schedules is walked
            // only once.
            List<string> listeGroupsACompleter = new List<string>();
            
            
            try
            {
               
                // Without a schedules folder nothing is collected. listeElements stays null,
                // flag.txt is deleted, and every file the sweep does not exempt is deleted.
                if (Directory.Exists(myDir + "\\schedules"))
                {
                    //Les schedules utilisé dans le groupe courant
                    scheduleList = new List<string>();

                    // Seven weekday schedules plus a general one. Each is read only if
                    // "<myDir>\schedules\<name>.xml" exists.
                    scheduleList.Add("schedules\\Sunday");
                    scheduleList.Add("schedules\\Monday");
                    scheduleList.Add("schedules\\Tuesday");
                    scheduleList.Add("schedules\\Wednesday");
                    scheduleList.Add("schedules\\Thursday");
                    scheduleList.Add("schedules\\Friday");
                    scheduleList.Add("schedules\\Saturday");
                    scheduleList.Add("schedules\\schedule");
                    //sur une Box on doit aussi regarder les fichiers du genre shedules\15-03-2017.xml
                    for (int i = 0; i < scheduleList.Count; i++)
                    {
                        string fullName = myDir + "\\" + scheduleList[i] + ".xml";
                        if (File.Exists(fullName))
                        {
                            faitLeMenageTraiteSchedule(fullName, ref listeGroupsACompleter, myDir);
                        } 
                    }

                    if (Directory.Exists(myDir + "\\schedules"))
                    {
                        // Every .xml file in schedules is listed, but only names of the dd-mm-yy
                        // form are processed. Other names are neither walked nor deleted here.
                        foreach (string schedFile in Directory.GetFiles(myDir + "\\schedules"))
                        {
                            string name1 = "";
                            string extension = Path.GetExtension(schedFile);
                            if (extension.Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
                            {
                                extension = Path.GetFileNameWithoutExtension(schedFile);
                                AjouteDebugPart("faitLeMenageTraiteDir file:" + extension);
                                // Only an eight-character base name with '-' at indexes 2 and 5
                                // counts as dated, such as "dd-mm-yy".
                                if (extension.Length == 8)
                                {
                                    if (extension[2] == '-' && extension[5] == '-')
                                    {
                                        // A part that does not parse keeps its default: day 1,
                                        // month 1, year 2000. The two-digit year is added to 2000,
                                        // so "05" gives 2005. An impossible date such as 31-02
                                        // makes the DateTime constructor throw, and the outer
                                        // catch logs it and ends the pass.
                                        int annee = 2000;
                                        int mois = 1;
                                        int jour = 1;
                                        try
                                        {
                                            name1 = extension.Substring(0, 2);
                                            jour = int.Parse(name1);
                                        }
                                        catch { }
                                        try
                                        {
                                            name1 = extension.Substring(3, 2);
                                            mois = int.Parse(name1);
                                        }
                                        catch { }
                                        try
                                        {
                                            name1 = extension.Substring(6, 2);
                                            annee = int.Parse(name1);
                                            annee = annee + 2000;
                                        }
                                        catch { }
                                        DateTime myDate = new DateTime(annee, mois, jour);
                                        DateTime dtNow = DateTime.Now;
                                        // The cutoff is midnight of yesterday. When today is day
                                        // D, a schedule dated D-1 or later is walked, and one
                                        // dated D-2 or earlier is deleted without being read.
                                        DateTime dtNowMin = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day);
                                        // on peut aller revenir à la veille
                                        dtNowMin = dtNowMin.AddDays(-1);
                                        if (myDate >= dtNowMin)
                                        {
                                            faitLeMenageTraiteSchedule(schedFile, ref listeGroupsACompleter, myDir);
                                        }
                                        else
                                        {
                                            AjouteDebugPart("faitLeMenageTraiteDir delete " + schedFile + " dt=" + myDate.ToShortDateString() + " dtNow=" + dtNowMin.ToShortDateString());
                                            deleteFile(schedFile);
                                        }

                                    }

                                }

                            }
                        }
                    }
                    
                }
                // If nothing was collected, flag.txt is deleted. The root sweep below would
                // otherwise keep it.
                if (listeElements==null || listeElements.Count==0) { 
                    //détruire le flag
                    string fullName = myDir + "\\flag.txt";
                    deleteFile(fullName);
                }

                // Root sweep. thumbs.db and desktop.ini are deleted outright. web.config,
                // flag.txt, .tvt, .xml and .css files, and names starting with ~, are kept without
                // a check. Every other file is kept only if faitLeMenageRegardeSiDoitVirer finds
                // it in listeElements.
                foreach (string f in Directory.GetFiles(myDir))
                {
                    bool mustDelete = true;
                    // The part after the last backslash, which is compared whole against the fixed
                    // names below.
                    string mname = f.Substring(f.LastIndexOf('\\')+1);

                    if (mname.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase))
                    {
                        deleteFile(f);
                        // mustDelete is cleared after the direct delete so the file is not passed
                        // on to the list check as well.
                        mustDelete = false;
                    }

                    if (mname.Equals("desktop.ini", StringComparison.InvariantCultureIgnoreCase))
                    {
                        deleteFile(f);
                        mustDelete = false;
                    }


                    if (mname.Equals("web.config", StringComparison.InvariantCultureIgnoreCase))
                    {
                        mustDelete = false;
                    }

                    // mname is reused, first for the extension and then for the base name, and the
                    // tests that follow depend on that order.
                    mname = Path.GetExtension(f);
                    if (mname.Equals(".txt", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string name1 = Path.GetFileName(f);
                        // This comparison is case-sensitive, so "Flag.txt" gets no exemption and
                        // goes through the list check.
                        if (name1 == "flag.txt") {
                            mustDelete = false;
                        }
                    }
                    if (mname.Equals(".tvt", StringComparison.InvariantCultureIgnoreCase)) mustDelete = false;
                    if (mname.Equals(".xml", StringComparison.InvariantCultureIgnoreCase)) mustDelete = false;
                    if (mname.Equals(".css", StringComparison.InvariantCultureIgnoreCase)) mustDelete = false;
                    mname = Path.GetFileNameWithoutExtension(f);
                    if (mname.StartsWith("~")) mustDelete = false;


                    if (mustDelete)
                    {
                        faitLeMenageRegardeSiDoitVirer(myDir, f);
                        
                    }
                }

                // Group sweep. Apart from thumbs.db, desktop.ini and ~ names, each group file is
                // kept only if its relative path "groups\<name>" is in listeElements. That is the
                // form faitLeMenageTraiteSchedule records for starting and ending groups.
                if (Directory.Exists(myDir + "\\groups"))
                {
                    foreach (string g in Directory.GetFiles(myDir + "\\groups"))
                    {
                        bool mustDelete = true;
                        string mname = g.Substring(g.LastIndexOf('\\') + 1);

                        if (mname.Equals("thumbs.db", StringComparison.InvariantCultureIgnoreCase))
                        {
                            deleteFile(g);
                            mustDelete = false;
                        }

                        if (mname.Equals("desktop.ini", StringComparison.InvariantCultureIgnoreCase))
                        {
                            deleteFile(g);
                            mustDelete = false;
                        }

                        mname = Path.GetFileNameWithoutExtension(g);
                        if (mname.StartsWith("~")) mustDelete = false;
                        if (mustDelete)
                        {
                            faitLeMenageRegardeSiDoitVirer(myDir, g);

                        }



                    }//foreach
                }
                
            }
            catch (Exception ex)
            {
                AjouteDebugPart("faitLeMenageTraiteDir error:" + ex.Message.ToString());
            }

            
        }
        /// <summary>
        /// Any exception from File.Delete, such as a locked file, is swallowed, so the file just
        /// stays and the caller continues.
        /// </summary>
        public void deleteFile(string mname) 
        {
            try
            {
                File.Delete(mname);

            }
            catch { }
        }

        /// <summary>
        /// Asks QuaviZoCommand.exe, through a command file, for the files a design uses, and
        /// returns one entry per line of its result file. Returns null when the tool fails, times
        /// out or lists nothing.
        /// </summary>
        public List<sources.TVTSInfoFile> getListeFichiersUtilisesParUnDesignLocal( string name, int mode, int specialHTML5,bool menage) 
        {
            // Starts at true and is cleared only when a listed file name holds both "_android."
            // and "\temp\".
            mustDeleteAndroidTemp = true;
            List<sources.TVTSInfoFile> retour = null;	
		    try
		    {
                
			    ///A mettre dans BraraLinEcrans	 regarde liste des medias utilisés par un designs
			    sources.EcranCommandParams myParam = new sources.EcranCommandParams();

                // Command code passed to QuaviZoCommand.exe through the command file.
                myParam.typeCommande = 20;

                System.Windows.Interop.HwndSource hwndSource = System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                // The main window's handle is turned into decimal text and parsed to int, so a
                // handle beyond the int range would throw into the catch below.
                myParam.hwnd = int.Parse(hwndSource.Handle.ToString());


			    myParam.command = name;
                // The params fields carry values unrelated to their names: a fixed zip path here,
                // specialHTML5 as text in nomDiffuseur, and mode in duration.
                myParam.scheduleLevel = "c:\\temp\\zip.zip";
                myParam.ID = TVT.IDMachine;
                myParam.nomDiffuseur = specialHTML5.ToString();
                myParam.duration = mode;

                // remove /timestemp
                myParam.nomGrille = TVT.tvt.tvto.bufSX[10];
                // The part from the last '/' on is removed, so "a/b/123" gives "a/b". A value
                // without '/' is kept as it is.
                if (myParam.nomGrille != "")
                {
                    int pos1 = myParam.nomGrille.LastIndexOf('/');
                    if (pos1 != -1)
                    {
                        myParam.nomGrille = myParam.nomGrille.Substring(0, pos1);

                    }

                }



                // The command file name includes IDMachine. It is written before the tool starts,
                // because the tool receives only this path as its argument.
                string fichiertp = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand" +
                   TVT.IDMachine.ToString() + ".xml";
                myParam.write(fichiertp);
			    // on lance le TVTScheduleCommand.exe
                System.Diagnostics.ProcessStartInfo myInfo = new System.Diagnostics.ProcessStartInfo();
				myInfo.FileName = "QuaviZoCommand.exe";
                myInfo.Arguments = fichiertp;
				string myPath = TVT.BraraLinLocalDirectory + "\\prive";
				myInfo.WorkingDirectory = myPath;
                // The result file has a fixed name per machine. It is deleted first so that a list
                // left by an earlier run is not read if this run writes none.
                fichiertp = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\resTVTSC" +
                    TVT.IDMachine.ToString() + ".txt";
                try
                {
                    System.IO.File.Delete(fichiertp);
                }
                catch { }

                // au cas ou cela plantait dans le start
                System.Diagnostics.Process p = null;
                myInfo.UseShellExecute = true;
                // With UseShellExecute the program is found from its name and the working
                // directory set above.
                p = System.Diagnostics.Process.Start(myInfo);

                // il faut attendre qu'il soit finit
                if (p != null)
                {
                    // Idle priority keeps the tool from slowing the display while it works.
                    p.PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
                    // Polls every 100 ms up to 3000 times, about five minutes. DoEvents keeps the
                    // UI thread processing messages while it blocks.
                    int waitOKCpt = 0;
                    int waitOKCptMax = 3000;
                    while (waitOKCpt < waitOKCptMax)
                    {
                        if (p.HasExited)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                        waitOKCpt++;
                        DoEvents();
                    }
                    // The counter reaches its limit only if the loop ended without seeing the
                    // process exit.
                    if (!(waitOKCpt < waitOKCptMax)) AjouteDebugPart("QuaviZoCommand.exe: too many delays!");
                }
                if (p != null)
                {
                    // A tool that is still running is killed, and its result file is not read, so
                    // the method returns null.
                    if (!(p.HasExited))
                    {
                        AjouteDebugPart("must kill QuaviZoCommand.exe!");
                        p.Kill();
                    }
                    else
                    {


                        if (System.IO.File.Exists(fichiertp))
                        {
                            // The whole file is read in the system's default ANSI code page and
                            // then split into lines with a StringReader.
                            System.IO.StreamReader MonStreamReader = new System.IO.StreamReader(fichiertp, System.Text.Encoding.Default);
                            string l = MonStreamReader.ReadToEnd();
                            MonStreamReader.Close();
                            MonStreamReader.Dispose();
                            System.IO.StringReader myReader = new System.IO.StringReader(l);
                            while (true)
                            {
                                string line = myReader.ReadLine();
                                // Each line, empty ones included, becomes one TVTSInfoFile. A null
                                // line means the end of the text.
                                if (line != null)
                                {
                                    sources.TVTSInfoFile aFile = new sources.TVTSInfoFile();
                                    aFile.name = line;
                                    if (aFile.name.Contains("_android.") && aFile.name.Contains("\\temp\\"))
                                    {
                                        mustDeleteAndroidTemp = false;
                                       AjouteDebugPart("!!! getListeFichiersUtilisesParUnDesignLocal set  mustDeleteAndroidTemp to false for design " + aFile.name);
                                    }

                                    string baseName = "c:\\braralin";
                                    // Paths under c:\braralin are mapped onto the local
                                    // installation so the real file's date and length can be read;
                                    // other entries get the 1900-01-01 date as a marker of not
                                    // checkable.
                                    if (aFile.name.StartsWith(baseName, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        //ce n est pas en zip que l on doit tester
                                        int len = baseName.Length;
                                        // The "c:\braralin" prefix is replaced by the local root:
                                        // "c:\braralin\designs\a.png" becomes TVT.BraraLinDir +
                                        // "\designs\a.png", or the user directory when modeServer
                                        // is 1. A missing file also gets the marker date.
                                        string comb = TVT.BraraLinDir + aFile.name.Substring(len);
                                        if (TVT.modeServer == 1)
                                        {
                                            comb = TVT.BraraLinLocalUserDirectory + aFile.name.Substring(len);

                                        }
                                        if (System.IO.File.Exists(comb))
                                        {
                                            System.IO.FileInfo myInfo2 = new System.IO.FileInfo(comb);
                                            aFile.date = myInfo2.LastWriteTime;
                                            aFile.len = myInfo2.Length;
                                        }
                                        else aFile.date = new DateTime(1900, 1, 1);
                                    }
                                    else
                                    {
                                        //pas testable il est dans un zip
                                        aFile.date = new DateTime(1900, 1, 1);
                                    }

                                    // The list is created on the first line, so a result file with
                                    // no lines returns null, not an empty list.
                                    if (retour == null) retour = new List<sources.TVTSInfoFile>();
                                    retour.Add(aFile);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            myReader.Close();
                            myReader.Dispose();
                        }
                        else
                        {
                            
                        }

                    }

                    // Reached whether the process exited or was killed.
                    p.Close();
				    p.Dispose();
				    p = null;
                }
            }
		    catch (Exception ee)
		    {
                if (ee.Message != null) AjouteDebugPart("getListeFichiersUtilisesParUnDesign error:" + ee.Message);
		    }

		    // Null unless the tool exited in time and wrote at least one line. Exceptions are
		    // logged and also give null.
		    return retour;
        }//getListeFichiersUtilisesParUnDesignLocal



        /// <summary>
        /// Returns the comma-separated entries on the first line of the nearest
        /// "temp\extension.txt" found while climbing from name's folder toward the root. For
        /// "d:\a\b\c.mp4" it checks "d:\a\b\temp", then "d:\a\temp", then "d:\temp". It returns
        /// null when no file is found, the first line is empty, or an error occurs. Entries are not
        /// trimmed, so "png, jpg" yields " jpg".
        /// </summary>
        public List<string> getListeExtensionsAutorisees(string name)
        {

            List<string> retour = null;
            try
            {
                bool find = false;
                string subPath = "";
                // Each pass moves name one folder up. The first extension.txt found ends the
                // search.
                for (; find == false && name != "" && name!=null; name = Path.GetDirectoryName(name))
                {
                    // A name with no backslash left has no parent folder to check.
                    if (!name.Contains("\\"))
                    {

                        break;
                    }
                    subPath = Path.GetDirectoryName(name) + "\\temp\\extension.txt";
                    if (File.Exists(subPath))
                    {
                        find = true;
                        break;
                    }
                }
                if (find)
                {
                    find = false;
                    // Only the first line is read. The rest of the file is ignored.
                    StreamReader sr = new StreamReader(subPath);
                    subPath = sr.ReadLine();
                    sr.Close();
                    if (subPath != null && subPath != "")
                    {
                        retour = subPath.Split(new[] { ',' }).ToList();

                    }
                }


            }
            catch (Exception exp)
            {
                AjouteDebugPart("getListeExtensionsAutorisees:" + exp.Message);
            }
            

            return retour;
        }//getListeExtensionsAutorisees

        /// <summary>
        /// Only type 1 is checked, and every other type returns true. The lowercased name's
        /// extension must be xml, png, jpg or mp4, or appear exactly in the nearest extension list.
        /// A missing or empty list, or any exception, also returns true, so only a list that exists
        /// and lacks the extension gives false.
        /// </summary>
        public bool regardeSiExtensionAutorisee(string name,int type) 
        {

            try
            {
                if (type != 1 /* not designs*/) return true;

                // Lowercasing both the path and the extension means the list entries must be
                // lowercase to match: "logo.GIF" is tested as "gif".
                string minus = name.ToLower();
                List<string> listAutoExtension = getListeExtensionsAutorisees(minus);


                if (listAutoExtension != null && listAutoExtension.Count > 0)
                {
                    bool trouve = false;
                    string myExt = System.IO.Path.GetExtension(minus);
                    // GetExtension returns ".gif", and the dot is removed before comparing with
                    // the list.
                    if (myExt.StartsWith(".")) myExt = myExt.Substring(1);
                    if (myExt == "xml") return true;
                    if (myExt == "png") return true;
                    if (myExt == "jpg") return true;
                    if (myExt == "mp4") return true;//sinon cesiumplayer ne marche pas 
                    // The loop runs through the whole list, and one exact match is enough.
                    for (int i = 0; i < listAutoExtension.Count;i++)
                    {
                        if (listAutoExtension[i] == myExt)
                        {
                            trouve = true;

                        }
                    }
                    if (!trouve)
                    {
                        AjouteDebugPart(name + " has a bad extension (not in the list)!!");
                        return false;
                    }
                }
            }
            catch (Exception ef)
            { 
                if (ef.Message!=null) AjouteDebugPart("regardeSiExtensionAutorisee error:" + ef.Message);
            }
            return true;

        }//regardeSiExtensionAutorisee


        /// <summary>
        /// Sends a command to QuaviZoCommand.exe through the same per-machine command file as
        /// getListeFichiersUtilisesParUnDesignLocal and waits up to about five minutes. No result
        /// file is read, so the outcome is not reported back. Since both methods write the same
        /// path, calls must not overlap.
        /// </summary>
        public void genereCache(string designName, string name, string url,bool newMode)
        {
           

            try
            {
                ///A mettre dans BraraLinEcrans	 regarde liste des medias utilisés par un designs
                sources.EcranCommandParams myParam = new sources.EcranCommandParams();

                // newMode chooses between the two command codes.
                if (newMode) myParam.typeCommande = 46;
                else myParam.typeCommande = 45;

                System.Windows.Interop.HwndSource hwndSource = System.Windows.PresentationSource.FromVisual((System.Windows.Media.Visual)System.Windows.Application.Current.MainWindow) as System.Windows.Interop.HwndSource;
                myParam.hwnd = int.Parse(hwndSource.Handle.ToString());


                myParam.command = designName;
                // Here the fields carry different values than in
                // getListeFichiersUtilisesParUnDesignLocal: nomGrille holds name, nomDiffuseur
                // holds url, and scheduleLevel holds the trimmed bufSX[10].
                myParam.nomGrille = name;
                myParam.nomDiffuseur = url;
                myParam.scheduleLevel = TVT.tvt.tvto.bufSX[10];
                // remove /timestemp
                if (myParam.scheduleLevel != "")
                {
                    // Same trimming as before: everything from the last '/' is removed.
                    int pos1 = myParam.scheduleLevel.LastIndexOf('/');
                    if (pos1 != -1)
                    {
                        myParam.scheduleLevel = myParam.scheduleLevel.Substring(0, pos1);

                    }

                }
                
   
                string fichiertp = TVT.BraraLinLocalTempDirectory + "\\prive\\temp\\ecranCommand" +
                    TVT.IDMachine.ToString() + ".xml";
                myParam.write(fichiertp);
                // on lance le TVTScheduleCommand.exe
                System.Diagnostics.ProcessStartInfo myInfo = new System.Diagnostics.ProcessStartInfo();
                myInfo.FileName = "QuaviZoCommand.exe";
                myInfo.Arguments = fichiertp;
                string myPath = TVT.BraraLinLocalDirectory + "\\prive";
                myInfo.WorkingDirectory = myPath;

                // au cas ou cela plantait dans le start
                System.Diagnostics.Process p = null;
                myInfo.UseShellExecute = true;
                p = System.Diagnostics.Process.Start(myInfo);

                // il faut attendre qu'il soit finit
                if (p != null)
                {
                    // Same polling as before: 3000 checks of 100 ms with DoEvents between them.
                    p.PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
                    int waitOKCpt = 0;
                    int waitOKCptMax = 3000;
                    while (waitOKCpt < waitOKCptMax)
                    {
                        if (p.HasExited)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(100);
                        waitOKCpt++;
                        DoEvents();
                    }
                    if (!(waitOKCpt < waitOKCptMax)) AjouteDebugPart("QuaviZoCommand.exe: too many delays!");
                }
                if (p != null)
                {
                    // A tool still running after the wait is killed, and nothing else tells the
                    // caller.
                    if (!(p.HasExited))
                    {
                        AjouteDebugPart("must kill QuaviZoCommand.exe!");
                        p.Kill();
                    }
                    else
                    {

                    }

                    p.Close();
                    p.Dispose();
                    p = null;
                }
            }
            catch (Exception ee)
            {
                if (ee.Message != null) AjouteDebugPart("genereCache error:" + ee.Message);
            }
        }

        /// <summary>
        /// Loads the parameters in the media file, chooses one of two offscreen programs, runs it
        /// with the media path, "0" and the image path, and waits up to about one minute. It
        /// returns early, without running anything, when the parameters fail to load or when the
        /// com 0 / var1 9 case is called with modeMapBox false.
        /// </summary>
        public void genereImagefromURL(string media,string image,bool modeMapBox)
        {
           
            
            try
            {
                AjouteDebugPart("genereImageFromUrl configfile=" + media + " image=" + image + " modeMapBox=" + modeMapBox);

                sources.TVTAwesomiumParams gp = new sources.TVTAwesomiumParams();
                gp = gp.load(media);
                if (gp == null)
                {
                    AjouteDebugPart("genereImageFromUrl gp=null!!");
                    return;
                }

                // determine wich offlinescreren we lunch
                string programName = "";
                // com 0 with var1 9 is rendered only when the caller asked for it with modeMapBox,
                // and then always by the second program. com 2 with authType 2 also forces the
                // second program.
                if (gp.com == 0 && (int)gp.var1 == 9 ) { 
                    //Mapbox c an android stream
                    if (!modeMapBox)
                    {
                        AjouteDebugPart("genereImageFromUrl Mapbox do not update " + media);
                        return;
                    }
                    modeMapBox = true; 
                    
                }
                else { 
                    if (gp.com == 2 && gp.authType == 2) 
                    {
                        modeMapBox = true;
                    }
                }

                string myPath = "";
                    
// Each path is wrapped in quotes so paths with spaces stay single arguments: media "c:\a b\x.xml"
// is passed as "\"c:\a b\x.xml\" 0 \"...\"".
System.Diagnostics.ProcessStartInfo myInfo = new System.Diagnostics.ProcessStartInfo();
				//Pour EGOV sur CEF  Awesomium on laisse le navigateur commander LA FENETRE
				myInfo.Arguments = "\"" + media + "\" " + "0 " + "\"" + image + "\"";

                // Each program starts in its own folder under "prive\dotNET", which sets where it
                // looks for files given by relative path.
                if (!modeMapBox)
                {
                    myInfo.FileName = "OffScreenViewer.exe";
                    // il faut deplacer part del fichiers lié a CEF dans un sous rep
                    myPath = TVT.BraraLinLocalDirectory + "\\prive\\dotNET\\CefSharp";
                    myInfo.WorkingDirectory = myPath; 

                }
                else
                {
                    myInfo.FileName = "DotNetBrowserOffscreen.exe";
                    myPath = TVT.BraraLinLocalDirectory + "\\prive\\dotNET\\DotNetBrowser";
                    myInfo.WorkingDirectory = myPath;
                }
                


                AjouteDebugPart("genereImageFromUrl path =" + myPath +"  myInfo.FileName=" + myInfo.FileName + " argument=" + myInfo.Arguments + " gp.engineType=" + gp.engineType);

                System.Diagnostics.Process p = null;
			     myInfo.UseShellExecute = true;
			     p = System.Diagnostics.Process.Start(myInfo);

                // il faut attendre qu'il soit finit
                if (p != null)
                {
                        p.PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
				int waitOKCpt = 0;
				// 600 polls of 100 ms, about one minute, which is shorter than the command tool's
				// limit.
				int waitOKCptMax = 600;
                   
				while (waitOKCpt < waitOKCptMax)
				{
					if (p.HasExited)
					{
						  break;
					}
					System.Threading.Thread.Sleep(100);
					waitOKCpt++;
					DoEvents();
				}
                if (!(waitOKCpt < waitOKCptMax)) AjouteDebugPart("OffScreenViewer.exe: too many delays!");
                        }
                if (p != null)
                {
                    // A renderer still running when the wait ends is killed. The image may then be
                    // missing or partial.
                    if (!(p.HasExited))
                    {
                        AjouteDebugPart("must kill OffScreenViewer.exe!");
				p.Kill();
			}
			else
			{   
				    

                    }

                    p.Close();
				p.Dispose();
				p = null;
			}
		}
		catch (Exception ee)
		{
			            if (ee.Message != null) AjouteDebugPart("genereCache error:" + ee.Message);
		}
	}//genereImageFromURL


        /// <summary>
        /// fName holds source paths and fName1 the matching entry names, index by index. Sources
        /// under a designs folder are packed into zipName, and other existing sources are copied
        /// through copyFileAndroid to "Medias\&lt;entry name&gt;". When the file zipName + "toutuo"
        /// exists, the existing zip is compared by CRC and rebuilt only if some existing source has
        /// no matching entry. fName1 must be at least as long as fName.
        /// </summary>
        public void CompressZipFile1b(string zipName, List<string> fName, List<string> fName1, string racineBraraLin, CTVSlideDir TVSlideDir)
	{
			AjouteDebugPart("CompressZipFile1");
		//pour comparer les fichiers on les detruit de toute facon



		int i = 0;
		// Starts at true, so without the toutuo file the zip is always rebuilt.
		bool needToRedo = true;
		
		if (System.IO.File.Exists(zipName + "toutuo"))
		{
                 
                    needToRedo = false;
					//regardons si les fichiers dans le zip sont les meme

                    List<bool> imFine = new List<bool>();
                    // imFine holds one flag per source, aligned with fName. A flag turns true only
                    // when a zip entry with the same name has the same CRC.
                    i = 0;
                    while (i < fName.Count)
                    {
                        imFine.Add(false);
                        i = i + 1;
                    }
                    System.IO.FileStream fsIn = null;
                    try
                    {
                        fsIn = new System.IO.FileStream(zipName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(fsIn);

                        ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
                        // Entries without a stored CRC are ignored and cannot mark any source as
                        // unchanged.
                        while ((theEntry = s.GetNextEntry()) != null)
                        {
                            if (theEntry.HasCrc)
                            {
                                string testName = theEntry.Name.ToLower();



                                // Names are compared in lowercase, and only the first source index
                                // with that entry name is considered, because of the break below.
                                i = 0;
                                while (i < fName.Count)
                                {
                                    string testName2 = fName1[i].ToLower();
                                    if (testName2 == testName)
                                    {
                                        //existe deja
                                        if (System.IO.File.Exists(fName[i]))
                                        {
                                            // seuls les fichiers medias (extensions autorises )
                                            if (fName[i].Contains("\\designs\\") || fName[i].Contains("\\Designs\\"))
                                            {
                                                
                                                try
                                                {

                                                    // The current file's CRC32 and the entry's Crc are
                                                    // compared as decimal text. For example 4294967295
                                                    // from the uint equals the entry value 4294967295.
                                                    FileStream fs = File.OpenRead(fName[i]);
                                                    sources.CRC32 crc = new sources.CRC32();
                                                    //suivant le mode on aura besoin d'une valeur int ou long
                                                    uint myValue = crc.GetCrc32(fs);
                                                    fs.Close();
                                                    fs.Dispose();
                                                    string dtm1 = myValue.ToString();
                                                    if (dtm1 != theEntry.Crc.ToString())
                                                    {
                                                        AjouteDebugPart(theEntry.Name + " CRC is different between file in zip and new file" + fName[i] + " " + dtm1 + " " + theEntry.Crc.ToString());
                                                        
                                                    }
                                                    else
                                                    {
                                                        // Only design files reach this point, so a source
                                                        // outside a designs folder never gets its flag set.
                                                        imFine[i] = true;
                                                    }

                                                }
                                                catch (Exception ex2)
                                                {


                                                    // gerer l erreur ici
                                                    AjouteDebugPart("Exception2 " + ex2.Message.ToString());


                                                }


                                            }

                                        }
                                        else
                                        {
                                            // The flag stays false, but the check below also tests
                                            // File.Exists, so a missing source does not force a
                                            // rebuild.
                                            AjouteDebugPart(theEntry.Name + " File doesn't exist!");
                                            
                                        }
                                        break;
                                    }
                                    i = i + 1;
                                }
                            }

                        }
                        s.Close();
                        fsIn.Close();
                    }
                    catch (Exception ex2)
                    {

                        

                        // gerer l erreur ici
                        AjouteDebugPart("Exception3 " + ex2.Message.ToString());
                        // After a read error the flags not yet set stay false, so every existing
                        // source checked later forces a rebuild.
                        if (fsIn != null) fsIn.Close();
                        

                    }

                    try
                    {

                        i = 0;
                        while (i < fName.Count)
                        {
                            // An existing source with a false flag forces a rebuild. Because
                            // non-design sources never set their flag, any existing one always
                            // triggers a rebuild.
                            if (System.IO.File.Exists(fName[i]) && !imFine[i])
                            {
                                AjouteDebugPart("new File " + fName[i]);
                                needToRedo = true;
                            }
                            i = i + 1;
                        }

                    }
                    catch (Exception ex)
                    {
                        AjouteDebugPart("ERROR in scanningZipFile" + ex.Message.ToString());
                    }

                
		}
		if (needToRedo)
		{

			


			try
			{
				// File.Create truncates the zip, and every entry is written again from the current
				// sources.
				ICSharpCode.SharpZipLib.Zip.ZipOutputStream s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(zipName));


				i = 0;
				while (i < fName.Count)
				{

					// Sources that no longer exist are skipped without a log line and are not in
					// the new zip.
					if (System.IO.File.Exists(fName[i]))
					{
                           // seuls les fichiers medias (extensions autorises )
                            if (fName[i].Contains("\\designs\\") || fName[i].Contains("\\Designs\\"))
                            {
				                AjouteDebugPart("compress file " + fName[i]);
				                System.IO.FileInfo myInfo = new System.IO.FileInfo(fName[i]);
                                // The entry takes fName1[i] as its name and the source's last
                                // write time as its date. Size is set before PutNextEntry.
                                ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fName1[i]);
				
				                System.IO.FileStream fs = System.IO.File.OpenRead(fName[i]);
				                // The whole file is read into memory. A file over int range makes
				                // Convert.ToInt32 throw, which the outer catch logs, and the zip
				                // is left unfinished.
				                byte[] buffer = new byte[System.Convert.ToInt32(fs.Length)];
				                fs.Read(buffer, 0, (int) fs.Length);
				                ((ICSharpCode.SharpZipLib.Zip.ZipEntry) entry).DateTime = myInfo.LastWriteTime;
				                entry.Size = fs.Length;
				                fs.Close();
				
				                s.PutNextEntry(entry);
				                ((System.IO.Stream) s).Write(buffer, 0, buffer.Length);
							}
							else
							{


					            // Non-design sources are not zipped. They are copied to "Medias\"
					            // + entry name, with 0 passed as the last argument of
					            // copyFileAndroid.
					            string fnameShort = "Medias\\" + fName1[i];
					            AjouteDebugPart("copy file source=" + fName[i] + " dest=" + fnameShort); 
					            string newnameShort1 = null;
					            
                                copyFileAndroid(fName[i], ref fnameShort, ref newnameShort1, TVSlideDir, 0);


							}

						}
					
					i = i + 1;
				}
				((ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream) s).Finish();
				((System.IO.Stream) s).Close();
			}
			catch (Exception ex)
			{
				AjouteDebugPart("ERROR in compressZipFile" + ex.Message.ToString());
			}
		}
		else
		{
			// The zip is reused only when the toutuo file exists and no existing source failed the
			// CRC match.
			AjouteDebugPart("same zip, use old zip file");
		}
	}//compresssZipFile

    }
}
