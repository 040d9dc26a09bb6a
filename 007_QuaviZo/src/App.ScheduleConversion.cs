/*
 * Turns a day of hour blocks into the flat Item array of a BraraLinSchedule, and keeps the options
 * file optionsp1.opt in line with the current settings. converti walks the blocks in order. It
 * converts each block's items through convertiSEItem at a start time from prendHeureTVT, fills
 * gaps with Wait items, and finally lets verifieBraraLinSchedule number the items that share a
 * start. Times are minutes from midnight, moved forward by 1440 when they fall before the
 * configured start hour, so later times of a day that crosses midnight stay larger.
 * modifieOptionsP1 reads the whole options text, patches the values that follow keys such as
 * "V203," in memory, and writes the file back only when something changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using QuaviZo.sources;
using System.Xml.Schema;
using Newtonsoft.Json.Linq;

namespace QuaviZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        // V12
        public BraraLinSchedule converti(hourBlockList hB, int modePreview, DateTime dt, ref List<TVTSInfoFile> tvtsIL, int flags = 0)
        {
            // Builds the schedule from the hour blocks in hB. The local i holds the current
            // block's start and j its end, both in minutes from prendHeureTVT. k is the running
            // position passed by ref into convertiElement and is seeded as i*60*25. A modePreview
            // other than 0 converts only the first block, anchored at the day start, and adds no
            // Wait items. tvtsIL collects file info for each converted item.
            bool modeShuffle = false;
            BraraLinSchedule tvsch = new BraraLinSchedule();
            // heureDebutJournee gets the day start in minutes, so startHour 6 gives 360. It is set
            // before the try, so it holds even when conversion fails.
            tvsch.myparam.heureDebutJournee = ScheduleSettings.startHour * 60;
            try
            {
                // With a null or empty block list nothing is converted, and Items is left as the
                // new schedule has it.
                if ((hB != null) && (hB.hbl != null) && (hB.hbl.Count > 0) && (hB.hbl.Count >= 0))
                {
                    int i, j, k;
                    SElement se;
                    SElement mySE1;
                    List<Item> tvtsl = new List<Item>();
                    int startPointB;
                    // When true, the next block keeps the current start i instead of reading its
                    // own start, so two adjacent blocks play as one run. It is set near the end of
                    // an iteration and cleared right after the next iteration uses it.
                    bool bloqueOldPointBToStart = false;
                    i = 0;
                    j = 0;
                    k = 0;


                    startPointB = ScheduleSettings.startHour * 60;
                    // The first block's start decides whether a leading Wait is needed before it.
                    i = prendHeureTVT(hB.hbl[0]._start, startPointB, false);

                    Item tvtsi;
                    // Leading gap: with startHour 6 (360) and a first block at 07:30 (450), the
                    // gap is 90 minutes and the value passed is 90*60*25 = 135000.
                    if ((modePreview == 0) && (startPointB != i))
                    {
                        int dur = (i - startPointB) * 60 * 25;
                        tvtsi = creeWaitItem(startPointB, dur);
                        tvtsl.Add(tvtsi);
                    }

                    int hblCount;
                    if (modePreview == 0)
                    {
                        hblCount = hB.hbl.Count;
                    }
                    else
                    {
                        hblCount = 1;
                    }
                    mySE1 = null;
                    for (int a = 0; a < hblCount; a++)
                    {
                        se = hB.hbl[a]._se;
                        if (modePreview == 0)
                        {
                            // A linked block after the first keeps i and k from the block it
                            // follows, so its items continue that timeline. With _ilEstLie1 set,
                            // even j is kept.
                            if ((se._ilEstLie || se._ilEstLie1) && a != 0)
                            {
                                if (!se._ilEstLie1)
                                {
                                    j = prendHeureTVT(hB.hbl[a]._end, startPointB, true);
                                }
                            }
                            else
                            {
                                // Unlinked blocks restart the timeline at their own start and
                                // reset k to that start scaled by 60*25, so a start of 450 gives
                                // 675000.
                                if (!bloqueOldPointBToStart) i = prendHeureTVT(hB.hbl[a]._start, startPointB, false);
                                j = prendHeureTVT(hB.hbl[a]._end, startPointB, true);
                                k = i * 60 * 25;
                            }
                        }
                        else
                        {
                            // Preview starts at the day start, and k keeps its initial 0.
                            i = startPointB;
                        }

                        // Cleared here so that a carry-over set by the previous iteration affects
                        // only this block.
                        bloqueOldPointBToStart = false;

                        int isCycle;
                        // isCycle is 1 when _modeCycle is false and 0 when it is true. It reaches
                        // convertiElement as the cycle argument and gates the shuffle refill
                        // below.
                        if (se._modeCycle == false) isCycle = 1; else isCycle = 0;

                        // Once a block has _modeCycle1, modeShuffle stays true for the rest of the
                        // loop. The last such block becomes mySE1, whose items are replayed later
                        // to fill gaps after other blocks.
                        if (se._modeCycle1)
                        {
                            modeShuffle = true;
                            mySE1 = se;
                        }

                        // Blocks with lie 0 convert their own seil list directly. Otherwise the
                        // list comes from insereSElementLieMaster and is then extended by
                        // insereSElementLie according to modeLiaison and numModeLiaison. Each item
                        // passes its index l, so convertiSEItem marks only index 0 as first.
                        if (se.lie == 0)
                        {
                            for (int l = 0; l < se.seil.Count; l++)
                            {
                                convertiSEItem(ref tvtsl, se.seil[l], l, i, ref k, isCycle, dt, ref tvtsIL, flags);
                            }
                        }
                        else
                        {
                            List<SEItem> seLElement = insereSElementLieMaster(se);
                            insereSElementLie(se, ref seLElement, se.modeLiaison, se.numModeLiaison);
                            if (seLElement.Count > 0)
                            {
                                for (int l = 0; l < seLElement.Count; l++)
                                {
                                    convertiSEItem(ref tvtsl, seLElement[l], l, i, ref k, isCycle, dt, ref tvtsIL, flags);
                                }
                            }
                        }




                        // After the last block, the rest of the broadcast day up to startPointB +
                        // 1440 is filled, with i reused as the block end and j as the day end.
                        // Nothing is added when the block already ends there: with day start
                        // 06:00, an end at 06:00 maps to 1800, which equals 360 + 1440.
                        if (a == hblCount - 1)
                        { // nous sommes à la fin !
                            if (modePreview == 0)
                            {
                                i = prendHeureTVT(hB.hbl[a]._end, startPointB, true);

                                j = startPointB + (24 * 60);

                                if (i != j)
                                {
                                    if (modeShuffle)
                                    {
                                        // When the schedule is shorter than 24 hours, the Wait is
                                        // placed at the end of the configured span. For example,
                                        // startHour 6 and nbHours 18 place it at 1440.
                                        if (ScheduleSettings.nbHours != 24.0)
                                        {
                                            int iStep = (ScheduleSettings.startHour + (int)ScheduleSettings.nbHours) * 60; ;
                                            int dur = (j - iStep) * 60 * 25;

                                            tvtsi = creeWaitItem(iStep, dur);
                                            tvtsl.Add(tvtsi);
                                        }
                                        else
                                        {
                                            // In a full 24-hour day, the shuffle block's items are
                                            // appended again from the last block's end. This
                                            // happens only when that last block is neither the
                                            // shuffle block nor a _modeCycle block.
                                            if (!se._modeCycle1 && isCycle == 1)
                                            {
                                                if (mySE1 != null)
                                                {
                                                    for (int l = 0; l < mySE1.seil.Count; l++)
                                                    {
                                                        int end = prendHeureTVT(hB.hbl[a]._end, startPointB, true);
                                                        convertiSEItem(ref tvtsl, mySE1.seil[l], l, end, ref k, 1, dt, ref tvtsIL, flags);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without shuffle, a cycling last block gets a Wait at its
                                        // own start with cycle 0, then another Wait one minute
                                        // after its end. A non-cycling block gets only the Wait at
                                        // its end.
                                        if (se.modeCycle)
                                        {
                                            tvtsi = new Item();
                                            tvtsi.cycle = 0;
                                            tvtsi.start = prendHeureTVT(hB.hbl[a]._start, startPointB, false);
                                            int dur = 1500; // 25 minutes
                                            tvtsi.end = tvtsi.start + dur;
                                            tvtsi.duration = dur;
                                            tvtsi.next = 0;
                                            tvtsi.type = 3;
                                            tvtsi.lwt = 0;
                                            tvtsi.inPoint = 0;
                                            tvtsi.outPoint = 0;
                                            tvtsi.totalDuration = 0;
                                            tvtsi.name = "Wait";
                                            tvtsl.Add(tvtsi);

                                            i++;
                                            dur = (j - i) * 60 * 25;
                                            tvtsi = creeWaitItem(i, dur);
                                            tvtsl.Add(tvtsi);
                                        }
                                        else
                                        {
                                            int dur = (j - i) * 60 * 25;
                                            tvtsi = creeWaitItem(i, dur);
                                            tvtsl.Add(tvtsi);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For a block that is not last, the gap to the next block is handled
                            // only when the next block is unlinked; a linked next block continues
                            // this one's timeline.
                            SElement seNext;
                            int bj, bp;
                            seNext = hB.hbl[a + 1]._se;
                            if (!seNext._ilEstLie && !seNext._ilEstLie1)
                            {
                                bj = prendHeureTVT(hB.hbl[a + 1]._start, startPointB, false);
                                bp = prendHeureTVT(hB.hbl[a + 1]._end, startPointB, true);

                                // For adjacent blocks, where the next start equals this end,
                                // carry-over is requested when this block has _modeCycle or every
                                // one of its _seil items has _uneFois set. An empty _seil never
                                // requests it.
                                if (bj == j)
                                {
                                    if (se._modeCycle)
                                    {
                                        bloqueOldPointBToStart = true;
                                    }
                                    else
                                    {
                                        bool bl = true;
                                        if (se._seil.Count > 0)
                                        {
                                            for (int bo = 0; bo < se._seil.Count; bo++)
                                            {
                                                if (se._seil[bo]._uneFois == false)
                                                {
                                                    bl = false;
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            bl = false;
                                        }
                                        if (bl)
                                        {
                                            bloqueOldPointBToStart = true;
                                        }
                                    }

                                    // The request is dropped again when the next block has
                                    // _modeCycle itself or consists only of _uneFois items. So
                                    // carry-over joins a _modeCycle or all-_uneFois block only to
                                    // a following block that is neither.
                                    if (bloqueOldPointBToStart)
                                    {
                                        if (seNext._modeCycle)
                                        {
                                            bloqueOldPointBToStart = false;
                                        }
                                        else
                                        {
                                            bool bl = true;
                                            if (seNext._seil.Count > 0)
                                            {
                                                for (int bo = 0; bo < seNext._seil.Count; bo++)
                                                {
                                                    if (seNext._seil[bo]._uneFois == false)
                                                    {
                                                        bl = false;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                bl = false;
                                            }
                                            if (bl)
                                            {
                                                bloqueOldPointBToStart = false;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // There is a gap before the next block. With shuffle on,
                                    // mySE1's items fill it from this block's end, but only when
                                    // this block is neither the shuffle block nor _modeCycle.
                                    if (modeShuffle)
                                    {
                                        if (!se._modeCycle1 && isCycle == 1)
                                        {
                                            if (mySE1 != null)
                                            {
                                                for (int l = 0; l < mySE1.seil.Count; l++)
                                                {
                                                    int end = prendHeureTVT(hB.hbl[a]._end, startPointB, true);
                                                    convertiSEItem(ref tvtsl, mySE1.seil[l], l, end, ref k, 1, dt, ref tvtsIL, flags);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without shuffle, a cycling block gets a Wait at its
                                        // start with cycle 0. Then j moves one minute past the
                                        // end, and a second Wait covers the rest of the gap only
                                        // if minutes remain: an end of 600 and a next start of 601
                                        // give j 601 and no second Wait.
                                        if (se.modeCycle)
                                        {
                                            tvtsi = new Item();
                                            tvtsi.cycle = 0;
                                            tvtsi.start = prendHeureTVT(hB.hbl[a]._start, startPointB, false);
                                            int dur = 25 * 60; // 25 minutes
                                            tvtsi.end = tvtsi.start + dur;
                                            tvtsi.duration = dur;
                                            tvtsi.next = 0;
                                            tvtsi.type = 3;
                                            tvtsi.lwt = 0;
                                            tvtsi.inPoint = 0;
                                            tvtsi.outPoint = 0;
                                            tvtsi.totalDuration = 0;
                                            tvtsi.name = "Wait";
                                            tvtsl.Add(tvtsi);

                                            j += 1;
                                            if (bj - j > 0)
                                            {
                                                dur = (bj - j) * 60 * 25;
                                                tvtsi = creeWaitItem(j, dur);

                                                tvtsl.Add(tvtsi);
                                            }
                                        }
                                        else
                                        {
                                            // A non-cycling block gets a single Wait from its end,
                                            // with the gap bj - j scaled by 60*25 as the duration
                                            // argument.
                                            int dur = (bj - j) * 60 * 25;
                                            tvtsi = creeWaitItem(j, dur);

                                            tvtsl.Add(tvtsi);
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // Numbers the items that share a start, then copies them in list order into
                    // the Items array.
                    verifieBraraLinSchedule(ref tvtsl);

                    tvsch.Items = new Item[tvtsl.Count];
                    for (int i1 = 0; i1 < tvtsl.Count; i1++)
                    {
                        tvsch.Items[i1] = tvtsl[i1];
                    }
                }



            }
            catch (Exception ex)
            {
                // Any exception is logged and the schedule is still returned. Items is assigned
                // only after the loop completes, so a failure leaves it unset.
                AjouteDebugPart("BraraLinSchedul::converti catch error: " + ex.Message.ToString());
            }
            return tvsch;
        }

        /// <summary>
        /// Splits the list into runs of consecutive items with the same start, and within each run
        /// sets next to the item's position counted from 0. cycle is 0 up to the first item whose
        /// own cycle is nonzero; from then on it is that item's position plus 1, for that item and
        /// every later one in the run. For example, a run with cycles 0, 1, 0 gets next 0, 1, 2 and
        /// cycle 0, 2, 2. Items with equal starts that are not adjacent form separate runs.
        /// </summary>
        public void verifieBraraLinSchedule(ref List<Item> lItems)
        {
            if (lItems != null)
            {
                if (lItems.Count > 0)
                {
                    int i, j, next;
                    int ilc = lItems.Count;
                    i = 0;
                    while (i < ilc)
                    {
                        int cycle;
                        Item c, n, b = lItems[i];
                        c = b;
                        j = i;
                        next = 0;
                        cycle = 0;
                        while (j < ilc)
                        {
                            n = lItems[j];
                            n.next = next;
                            if (b.start == n.start)
                            {
                                if (n.cycle != 0 && cycle == 0)
                                {
                                    cycle = next + 1;
                                }
                                n.cycle = cycle;
                            }
                            else
                            {
                                break;
                            }
                            c = n;
                            j++;
                            next++;
                        }
                        i = j;
                    }
                }
            }
        }

        /// <summary>
        /// Syncs optionsp1.opt with the current options. With aFaire true, the day start is also
        /// written; with aFaire false, it is read back into ScheduleSettings.startHourFromOptionsP1
        /// instead. All edits are made on the text in memory, and the file is rewritten once at the
        /// end only when doit was set. An exception before that point is logged and leaves the file
        /// untouched.
        /// </summary>
        public void modifieOptionsP1(bool aFaire)
        {
            // Nothing is read or written when limitedVersion is 1.
            if (limitedVersion == 1) return;
            try
            {
                testSiExisteOptionsP1();

                String p = TVT.BraraLinLocalTempDirectory + "\\prive\\optionsp1.opt";
                // The file is read with the system default encoding, and the write at the end uses
                // the same encoding.
                StreamReader sro = new StreamReader(p, System.Text.Encoding.Default);
                String res = sro.ReadToEnd();
                sro.Close();
                sro.Dispose();

                bool doit = false;

                // An empty file is left as it is.
                if (res != null && res != "")
                {
                    // Language code written under V203: UK is 1, FR is 2, IT is 3, and any other
                    // language is 1.
                    int opl = 1;
                    switch (myTVTOptions.langue)
                    {
                        case Languages.UK: opl = 1; break;
                        case Languages.IT: opl = 3; break;
                        case Languages.FR: opl = 2; break;
                    }
                    // Single-digit fields are patched by keeping the text before the key and the
                    // text from b+6, so only the one character after the comma is replaced. With
                    // FR, "V203,1\r\n" becomes "V203,2\r\n". int.Parse throws on a non-digit
                    // there, which stops all later edits.
                    int b = res.IndexOf("V203,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c11 = int.Parse(c1);
                        if (c11 != opl)
                        {
                            string c2 = res.Substring(0, b);
                            string c3 = res.Substring(b + 6);
                            res = c2 + "V203," + opl + c3;
                            doit = true;
                        }
                    }

                    /*
                    V844												V Default Media Directory FL
                    V740
                    V741											    V Default Media Directory
                    */
                    int mediaDirectoryFL;
                    string mediaDirectory, videoDirectory;
                    mediaDirectoryFL = 0;
                    mediaDirectory = "";
                    videoDirectory = "";
                    bool enableNewBRARALINDISTRO = false;
                    // SPV and Network modes turn on the media folder flag and set both folders.
                    // Local mode sets only the media folder, and only when one is set. Cloud mode
                    // uses the user's local folders only when modeFenlezo is 1. Any other case
                    // clears the flag and writes empty folders.
                    if (myTVTOptions.modeServer == ServerModes.SPV || myTVTOptions.modeServer == ServerModes.Network)
                    {
                        enableNewBRARALINDISTRO = true;
                    }
                    if (enableNewBRARALINDISTRO)
                    {
                        mediaDirectoryFL = 1;
                        mediaDirectory = TVT.BraraLinDir;
                        videoDirectory = TVT.VideosDir;
                    }
                    else
                    {
                        if (myTVTOptions.modeServer == ServerModes.Local)
                        {
                            if (TVT.tvt.tvto.braralinLocalDir != "")
                            {
                                mediaDirectoryFL = 1;
                                mediaDirectory = TVT.tvt.tvto.braralinLocalDir;
                            }
                        }
                        else
                        {
                            if ((modeFenlezo == 1) && (myTVTOptions.modeServer == ServerModes.Cloud))
                            {
                                AjouteDebugPart("!!!!!! modifieOptionsP1: V844,=" + mediaDirectoryFL.ToString());
                                mediaDirectoryFL = 1;
                                mediaDirectory = TVT.BraraLinLocalUserDirectory;
                                videoDirectory = TVT.BraraLinLocalUserDirectory + "\\videos";
                            }
                        }
                    }
                    AjouteDebugPart("modifieOptionsP1 mediaDirectoryFL=" + mediaDirectoryFL.ToString() + " mediaDirectory=" + mediaDirectory + " videoDirectory=" + videoDirectory);

                    b = res.IndexOf("V844,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c11 = int.Parse(c1);
                        if (c11 != mediaDirectoryFL)
                        {
                            string c2 = res.Substring(0, b);
                            string c3 = res.Substring(b + 6);
                            res = c2 + "V844," + mediaDirectoryFL.ToString() + c3;
                            AjouteDebugPart("modifieOptionsP1: V844,=" + mediaDirectoryFL.ToString());
                            doit = true;
                        }
                    }
                    // Text fields run from just after the key up to two characters before the next
                    // key, which skips the line break. For example, "V740,abc\r\nV741," gives b 0,
                    // c 8 and the value "abc". If the next key is absent, the field is not
                    // touched. The replacement keeps the line break and the next key, since r3
                    // starts at c.
                    b = res.IndexOf("V740,");
                    if (b != -1)
                    {
                        int c = res.IndexOf("V741,");
                        if (c != -1)
                        {
                            string d = "";
                            c = c - 2; // car retour chariot
                            // When the field is empty, c equals b+5 and d stays "".
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            if (d != mediaDirectory)
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V740," + mediaDirectory + r3;
                                AjouteDebugPart("modifieOptionsP1: 740=" + mediaDirectory + " oldvalue=" + d + "!!");
                                doit = true;
                            }
                        }
                    }



                    // proxyUse is stored as the digit 1 or 0.
                    b = res.IndexOf("V803,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c11 = int.Parse(c1);
                        int myInt = 0;
                        if (myTVTOptions.proxyUse) myInt = 1; else myInt = 0;
                        if (c11 != myInt)
                        {
                            string c2 = res.Substring(0, b);
                            string c3 = res.Substring(b + 6);
                            res = c2 + "V803," + myInt.ToString() + c3;
                            doit = true;
                        }
                    }

                    // V709 through V712 are chained, since each value ends before the next key.
                    // The proxy name, port, user and password are edited in that order, and each
                    // edit relies on its successor key being present.
                    b = res.IndexOf("V709,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c = res.IndexOf("V710,");
                        if (c != -1)
                        {
                            string d = "";
                            c = c - 2; // car retour chariot
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            if (d != myTVTOptions.proxyName)
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V709," + myTVTOptions.proxyName + r3;
                                doit = true;
                            }
                        }
                    }

                    b = res.IndexOf("V710,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c = res.IndexOf("V711,");
                        if (c != -1)
                        {
                            string d = "";
                            c = c - 2; // car retour chariot
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            if (d != myTVTOptions.proxyPort)
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V710," + myTVTOptions.proxyPort + r3;
                                doit = true;
                            }
                        }
                    }

                    b = res.IndexOf("V711,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c = res.IndexOf("V712,");
                        if (c != -1)
                        {
                            string d = "";
                            c = c - 2; // car retour chariot
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            // User and password are compared and written after decryptString, so
                            // the file holds the decrypted text.
                            if (d != decryptString(myTVTOptions.proxyUser))
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V711," + decryptString(myTVTOptions.proxyUser) + r3;
                                doit = true;
                            }
                        }
                    }

                    b = res.IndexOf("V712,");
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c = res.IndexOf("V713,");
                        if (c != -1)
                        {
                            string d = "";
                            c = c - 2; // car retour chariot
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            string myPW = decryptString(myTVTOptions.proxyPassword);
                            if (d != myPW)
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V712," + myPW + r3;
                                doit = true;
                            }
                        }
                    }


                    /*
                    V269 Default start (minutes)
                    V270 Default end (minutes)
                    */
                    b = res.IndexOf("V269,");
                    // The day start is stored in minutes, so startHour 7 is written as "420".
                    if (b != -1)
                    {
                        string c1 = res.Substring(b + 5, 1);
                        int c = res.IndexOf("V270,");
                        if (c != -1)
                        {
                            string myInt = (ScheduleSettings.startHour * 60).ToString();

                            string d = "";
                            c = c - 2; // car retour chariot
                            if ((c - (b + 5)) > 0)
                            {
                                d = res.Substring(b + 5, c - (b + 5));
                            }
                            if (aFaire)
                            {
                                if (d != myInt)
                                {
                                    string r2 = res.Substring(0, b);
                                    string r3 = res.Substring(c);
                                    res = r2 + "V269," + myInt + r3;
                                    doit = true;
                                }
                            }
                            else
                            {
                                // Reading back divides by 60 with integer division, so "450" gives
                                // 7. An empty or non-numeric value is ignored and
                                // startHourFromOptionsP1 keeps its value.
                                try
                                {
                                    int value = int.Parse(d);
                                    value = value / 60;
                                    ScheduleSettings.startHourFromOptionsP1 = value;

                                }
                                catch
                                {
                                }
                            }
                        }
                    }




                    // Also patches the video folder under V210, which may set doit.
                    modifieCheminVideoPourGrilleExe(0, ref res, ref doit, videoDirectory, true);


                    if (doit)
                    {
                        // The whole file is overwritten, since append is false.
                        using (var fi = new StreamWriter(p, false, System.Text.Encoding.Default))
                        {
                            fi.Write(res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AjouteDebugPart("error in modifieOptionsP1:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Patches the text field keyed "V21" plus num, which ends before the key "V21" plus num+1;
        /// num 0 edits V210, bounded by V211. The b+5 offset assumes a single-digit num. With first
        /// true and bit 32 of TVT.tvt.tvto.bufVX[3] set, the value is TVT.tvt.tvto.bufSX[17];
        /// otherwise it is videoDirectory. doit is only ever set to true here, so changes the
        /// caller made earlier stand.
        /// </summary>
        public void modifieCheminVideoPourGrilleExe(int num, ref string res, ref bool doit, string videoDirectory, bool first)
        {
            int b = res.IndexOf("V21" + num.ToString() + ",");
            if (b != -1)
            {
                string c1 = res.Substring(b + 5, 1);
                int c = res.IndexOf("V21" + (num + 1).ToString() + ",");
                if (c != -1)
                {
                    string d = "";
                    c = c - 2; // car retour chariot
                    if ((c - (b + 5)) > 0)
                    {
                        d = res.Substring(b + 5, c - (b + 5));
                    }
                    if (first)
                    {
                        if ((TVT.tvt.tvto.bufVX[3] & 32) == 32)
                        {
                            if (d != TVT.tvt.tvto.bufSX[17])
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V21" + num.ToString() + "," + TVT.tvt.tvto.bufSX[17] + r3;
                                doit = true;
                            }
                        }
                        else
                        {
                            if (d != videoDirectory)
                            {
                                string r2 = res.Substring(0, b);
                                string r3 = res.Substring(c);
                                res = r2 + "V21" + num.ToString() + "," + videoDirectory + r3;
                                doit = true;
                            }
                        }
                    }
                    else
                    {
                        if (d != videoDirectory)
                        {
                            string r2 = res.Substring(0, b);
                            string r3 = res.Substring(c);
                            res = r2 + "V21" + num.ToString() + "," + videoDirectory + r3;
                            doit = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds a backslash-separated path by treating each entry's level as the index of its
        /// parent in sgl. It stops at the first ancestor whose own level is 0, and that ancestor's
        /// name is not added. For example, with sgl[5].level 3, sgl[3] named "News" with level 1,
        /// and sgl[1].level 0, the call (5, "X") gives "News\X". Any exception, such as an index
        /// out of range, is logged and yields "".
        /// </summary>
        public string getFullGroupName1(int id, string name)
        {
            string s;
            int idl;
            try
            {
                idl = sgl[id].level;

                if (sgl[idl].level == 0)
                {
                    s = name;
                }
                else
                {
                    name = sgl[idl].name + "\\" + name;
                    s = getFullGroupName1(idl, name);
                }

            }
            catch (Exception ex)
            {
                if (ex.Message != null) AjouteDebugPart("getFullGroupName1 error:" + ex.Message.ToString());
                return "";
            }
            return s;
        }

        /// <summary>
        /// Builds a Wait item with cycle 0, type 3 and a length of 1500. Its fields match the Wait
        /// items that converti builds inline at a block's start.
        /// </summary>
        public Item creeWaitItem1(int start)
        {
            Item tvtsi = new Item();
            tvtsi.cycle = 0;
            tvtsi.start = start;
            int dur = 1500; // 25 minutes
            tvtsi.end = tvtsi.start + dur;
            tvtsi.duration = dur;
            tvtsi.next = 0;
            tvtsi.type = 3;
            tvtsi.lwt = 0;
            tvtsi.inPoint = 0;
            tvtsi.outPoint = 0;
            tvtsi.totalDuration = 0;
            tvtsi.name = "Wait";
            return tvtsi;
        }

        /// <summary>
        /// Builds a Wait item of type 3 with cycle 1. Its start comes from the argument and its
        /// length is 1500; converti uses these items to fill gaps.
        /// </summary>
        public Item creeWaitItem(int start, int duration)
        {
            Item tvtsi = new Item();
            tvtsi.cycle = 1;
            tvtsi.start = start;
            duration = 1500; // 25 minutes
            tvtsi.end = tvtsi.start + duration;
            tvtsi.duration = duration;
            tvtsi.next =  0;
            tvtsi.type = 3;
            tvtsi.lwt = 0;
            tvtsi.inPoint = 0;
            tvtsi.outPoint = 0;
            tvtsi.totalDuration = 0;
            tvtsi.name = "Wait";
            return tvtsi;
        }

        /// <summary>
        /// Converts a time to minutes from midnight, ignoring seconds, and moves it to the next day
        /// when it falls before debutJournee. With modeDebut true, a time equal to debutJournee is
        /// moved too. converti passes false for block starts and true for block ends. With
        /// debutJournee 360, 06:00 is 360 as a start but 1800 as an end, and 05:00 is 1740 either
        /// way.
        /// </summary>
        public int prendHeureTVT(DateTime dt, int debutJournee, bool modeDebut)
        {
            int heureTVT = 0;
            heureTVT = ((dt.Hour) * 60) + dt.Minute;
            if (!modeDebut)
            {
                if (heureTVT < debutJournee)
                {
                    heureTVT = heureTVT + (24 * 60);
                }
            }
            else
            {
                if (heureTVT <= debutJournee)
                {
                    heureTVT = heureTVT + (24 * 60);
                }
            }
            return heureTVT;
        }

        /// <summary>
        /// Converts one SEItem through convertiElement and appends the result; a null sei or a null
        /// result adds nothing. A first index of 0 is passed on as 0 and any other index as 1,
        /// which marks the first item of a block. realEnd is shared by ref across the calls for one
        /// block. Each added item is recorded in tvtsIL by name, type and MediaItemID before it
        /// joins Items.
        /// </summary>
        public void convertiSEItem(ref List<Item> Items, SEItem sei, int first, int start, ref int realEnd, int cycle, DateTime dt, ref List<TVTSInfoFile> tvtsIL, int flags)
        {
            if (sei == null)
                return;
            int a;
            if (first == 0)
                a = 0;
            else
                a = 1;
            Item res = convertiElement(sei, start, ref realEnd, cycle, a, null, dt, flags, ref tvtsIL);
            if (res != null)
            {
                addToTVTSInfoFile(ref tvtsIL, res.name, res.type, sei.MediaItemID);
                Items.Add(res);
            }
        }

    }
}
