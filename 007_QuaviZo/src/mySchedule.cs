/*
 * Keeps an ordered list of schedule entries (si) and recomputes their timing and display fields
 * for a WPF ListBox. Entries that share an mstart form a run played back to back. refaitSchedule
 * numbers each entry within its run (suite) and chains debut and fin from the run's start by
 * adding each mduration. It also spreads the run's cycle marker, sets one of five cycleVisible
 * flags and a start-time label, then rebinds the ListBox. insereHoraire adds an entry by start
 * time, above the selected row or below it, warns on overlaps, and then calls refaitSchedule so
 * the derived fields follow the new order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo
{
    /// <summary>
    /// Callers may read and change si directly; refaitSchedule is what brings suite, debut, fin,
    /// mcycle, the flags and heure back in line with the list order after such a change.
    /// </summary>
    public class mySchedule
    {
        // Renvoie l'heure en string à partir des minutes fournies
        public string metHeure(int d)
        {
            int s;
            // d is read as minutes: the hour is d/60 after reducing modulo 3600, and the minute is
            // d%60. For example d = 125 gives "2:05", and finJournee 1439 gives "23:59".
            int m = (d % 3600) / 60;
            s = (d % 60);
            // An hour part of 24 or more is pulled back by one subtraction of 24, so 1500 minutes
            // shows as "1:00".
            if (m >= 24)
                m -= 24;

            return (m.ToString() + ":" + String.Format("{0:D2}", s));
        }

        /// <summary>
        /// sel is the row to select after rebinding; -1 skips both assignments of SelectedIndex.
        /// </summary>
        public void refaitSchedule(ListBox ml, int sel)
        {
            // Each pass of the outer loop handles one run: c is the run's first index and moves to
            // o, the first index of the next run. The first inner pass compares an item with
            // itself, so every run takes at least one item and the loop always advances.
            int mx = si.Count();
            int c = 0;
            int o = 0; // numéro de l'objet 
            int t = 0; // le temps pour se faire
            int cy = 0, s = 0; //cycle des items
            TELREVEXGroup pg;
            TELREVEXGroup cg;


            while (c < mx)
            {
                cg = si[c];
                pg = cg;
                o = c;
                // mstart is in minutes and is multiplied by 60*25 to reach the unit mduration is
                // in, so debut and fin are in that unit; mstart 10 gives t = 15000.
                t = cg.mstart * 60 * 25;
                s = 0;
                cy = 0;

                while (o < mx)
                {
                    cg = si[o];
                    // fsuite is cleared here and set to 1 on the previous item only when a later
                    // item of the same run is reached, so it ends as 1 on every item except the
                    // last of its run.
                    cg.fsuite = 0;

                    if (cg.suite != s)
                    {
                        // suite becomes the 0-based position within the run, whatever it held
                        // before, so the position in si decides the final numbering.
                        cg.suite = s;
                    }
                    // comparer avec l'item précédent
                    if (pg.mstart == cg.mstart)
                    {
                        if (pg != cg)
                        {
                            pg.fsuite = 1;
                        }
                        if (cg.debut != t)
                        {
                            cg.debut = t;
                        }
                        // avance le temps courant
                        t += cg.mduration;
                        if (cg.fin != t)
                        {
                            cg.fin = t;
                        }
                        // The first item of the run with a nonzero mcycle fixes cy as its 1-based
                        // position. That value is copied to it and to every later item of the run,
                        // while earlier items get 0: mcycle values 0, 5, 0 become 0, 2, 2.
                        if ((cg.mcycle != 0) && (cy == 0))
                        {
                            cy = (s + 1);
                        }
                        cg.mcycle = cy;
                    }
                    else
                    {
                        // A different mstart ends the run, and o then points at the next run's
                        // first item.
                        break;
                    }
                    pg = cg;
                    o++;
                    s++;
                }
                c = o;
            }

            // Exactly one cycleVisible flag is set for an item with a nonzero mcycle, and none for
            // mcycle 0. The item where the cycle begins (suite == mcycle - 1) gets 13_24 if it
            // heads the run; otherwise it gets 4_24 when another item follows and 4_20 when it is
            // last. Later cycle items get 0_24 when followed and 0_20 when last.
            foreach (TELREVEXGroup g in si)
            {
                g.cycleVisible13_24 = 0;
                g.cycleVisible4_24 = 0;
                g.cycleVisible4_20 = 0;
                g.cycleVisible0_24 = 0;
                g.cycleVisible0_20 = 0;

                if (g.mcycle != 0)
                {
                    if (g.suite == g.mcycle - 1)
                    {
                        if (g.fsuite != 0)
                        {
                            if (g.suite == 0)
                                g.cycleVisible13_24 = 1;
                            else
                                g.cycleVisible4_24 = 1;
                        }
                        else
                        {
                            if (g.suite == 0)
                                g.cycleVisible13_24 = 1;
                            else
                                g.cycleVisible4_20 = 1;
                        }
                    }
                    else
                    {
                        if (g.fsuite != 0)
                            g.cycleVisible0_24 = 1;
                        else
                            g.cycleVisible0_20 = 1;
                    }



                }

                // Only the head of a run shows its start time, and an entry starting at finJournee
                // shows none.
                if ((g.suite == 0) && (g.mstart != finJournee))
                    g.heure = metHeure(g.mstart);
                else
                    g.heure = "";

                // With an empty list or sel of -1, neither this assignment nor the one after
                // rebinding runs.
                if ((si.Count > 0) && (sel != -1))
                {
                    ml.SelectedIndex = 0;
                }

                // Setting null first makes the ListBox re-read si even though the same list
                // instance is assigned again.
                ml.ItemsSource = null; // essentiel pour ne pas perdre la ligne selectionnée
                ml.ItemsSource = si;

                // selectionne de nouveau la bonne ligne
                if ((si.Count > 0) && (sel != -1)) ml.SelectedIndex = sel;
            }

        }

        // cur : la ligne courante
        // max : l'index max
        public void augmenteSuite(int cur, int max)
        {
            // Every item from cur onward that shares si[cur]'s mstart gets suite + 1, and the walk
            // stops at the first other start or at max. cur must be a valid index, because si[cur]
            // is read before the bound is checked.
            TELREVEXGroup tp = si[cur];
            int st = tp.mstart;
            while (cur < max)
            {
                tp = si[cur];
                if (tp.mstart == st)
                    tp.suite++;
                else
                    return;
                cur++;
            }
        }

        public void diminueSuite(int cur, int max)
        {
            // Lowers suite by one for the items from cur that share si[cur]'s mstart, with the
            // same stop rules and the same need for a valid cur as augmenteSuite.
            TELREVEXGroup g = si[cur];
            int st = g.mstart;
            while (cur < max)
            {
                g = si[cur];
                if (g.mstart == st)
                    g.suite--;
                else
                    return;
                cur++;
            }
        }

        /// <summary>
        /// h is a start in minutes and duree is in mduration's unit. mode 0 places the entry by
        /// start time and ignores sel; mode 1 inserts above row sel and mode 2 below it. Both modes
        /// 1 and 2 need sel to be a valid index when si is not empty.
        /// </summary>
        public void insereHoraire(ListBox ml, ResourceManager rm, string name, int type, int h, int mode, int duree, int sel)
        {
            TELREVEXGroup tg = new TELREVEXGroup();
            tg.mcycle = 0;
            tg.mduration = duree;
            tg.mend = 0;
            tg.minPoint = 0;
            tg.mlwt = 0;
            tg.mname = name;
            tg.mnext = 0;
            tg.moutPoint = 0;
            tg.mstart = h;
            tg.mtotalDuration = duree;
            tg.mType = type;


            switch (mode)
            {
                case 0:
                    if (h < debutJournee) // Le 0 correspond à debutJournee
                        return;

                    int i = 0;
                    int mx = si.Count;
                    TELREVEXGroup ti;
                    if (mx > 0)
                    {
                        // The scan assumes si ascends by mstart. The new entry goes before the
                        // first entry that starts later, and an equal start stops the insertion
                        // after selecting the clashing row.
                        for (i = 0; i < mx; i++)
                        {
                            ti = si[i];
                            if (ti.mstart == tg.mstart)
                            {
                                // erreur, l'horaire est le meme !
                                MessageBox.Show(rm.GetString("Mes0021"));
                                ml.SelectedIndex = i;
                                // Here i stays below mx, so the append branch after the loop is
                                // skipped and nothing is inserted or redrawn.
                                break;
                            }
                            else if (ti.mstart > tg.mstart)
                            {
                                // Le point de depart est supérieur au point de départ de l'emplacement en cours
                                // on recupere l'horaire de fin de l'emplacement précédent
                                if (i > 0)
                                {
                                    int nxt = 0;
                                    // Walking back to the previous run's head (suite 0) sums the
                                    // durations and adds the head's start, which gives the end of
                                    // that run. For a head at mstart 10 with durations 3000 and
                                    // 1500, nxt = 1500 + 15000 + 3000 = 19500, so a new start of
                                    // 12 (18000) shows Mes0022.
                                    for (int o = i - 1; o >= 0; o--)
                                    {
                                        TELREVEXGroup opg = si[o];
                                        if (opg.suite == 0)
                                        {
                                            nxt += opg.mstart * 60 * 25;
                                            nxt += opg.mduration;
                                            break;
                                        }
                                        else
                                        {
                                            nxt += opg.mduration;
                                        }
                                    }

                                    if (tg.mstart * 60 * 25 < nxt) // on insere alors que l'emplacement précédent n'est pas fini !
                                    {
                                        MessageBox.Show(rm.GetString("Mes0022"));
                                    }

                                }
                                // si[i] is the next later start; if the new entry's end (start in
                                // the shared unit plus duree) passes it, Mes0023 is shown. Both
                                // warnings still let the insertion go ahead.
                                if (ti.mstart * 60 * 25 < (tg.mstart * 60 * 25 + tg.mduration))
                                {
                                    MessageBox.Show(rm.GetString("Mes0023"));
                                }
                                si.Insert(i, tg);
                                refaitSchedule(ml, i);
                                break;
                            }
                        }
                        // i equals mx only when the loop ran to the end without a break, meaning
                        // the new start is later than every existing one; the same
                        // end-of-previous-run check then applies before appending.
                        if (i == mx) // on insere à la fin
                        {
                            int nxt = 0;
                            for (int o = i - 1; o >= 0; o--)
                            {
                                TELREVEXGroup opg = si[o];
                                if (opg.suite == 0)
                                {
                                    nxt += opg.mstart * 60 * 25;
                                    nxt += opg.mduration;
                                    break;
                                }
                                else
                                {
                                    nxt += opg.mduration;
                                }
                            }
                            if (tg.mstart * 60 * 25 < nxt)
                            {
                                MessageBox.Show(rm.GetString("Mes0022"));
                            }
                            si.Add(tg);
                            refaitSchedule(ml, i);
                        }
                    }
                    else // c'est le premier enregistrement 
                    {
                        si.Add(tg);
                        refaitSchedule(ml, 0);
                    }
                    break;

                case 1: // Insertion au-dessus de la ligne sélectionnée
                    int mx1 = si.Count;
                    if (mx1 > 0)
                    {
                        // The new entry joins the selected row's run by taking its mstart, cycle
                        // and suite. augmenteSuite pushes the selected row and the rest of that
                        // run down by one before the insert.
                        TELREVEXGroup tgc = si[sel];
                        tg.mstart = tgc.mstart;
                        tg.cycle = tgc.cycle; // on copie le cycle de la première émission, le reste est mis à jour dans refaitSchedule
                        tg.suite = tgc.suite; // les suivantes sont incrémentées ensuite

                        augmenteSuite(sel, mx1);
                        si.Insert(sel, tg);


                        refaitSchedule(ml, sel);
                    }
                    else
                    {
                        // With an empty list the entry starts at debutJournee. Resetting h as well
                        // lets case 0's debutJournee check pass, and case 0 then adds the entry as
                        // the first record.
                        h = debutJournee;
                        tg.mstart = debutJournee;
                        goto case 0;
                    }


                    break;
                case 2: // Insertion en dessous de la ligne sélectionnée
                    int mx2 = si.Count;
                    if (mx2 > 0)
                    {
                        TELREVEXGroup tgc = si[sel];
                        tg.mstart = tgc.mstart;
                        tg.cycle = tgc.cycle; // on copie le cycle de la première émission, le reste est mis à jour dans refaitSchedule
                        // The entry shares the selected row's start and sits right after it, so
                        // its suite is one higher.
                        tg.suite = tgc.suite + 1;
                        
                        if (sel < mx2-1)
                        {
                            // tg.mstart was just copied from tgc, so only the sel < mx2 - 1 test
                            // decides whether augmenteSuite runs.
                            if (tgc.mstart == tg.mstart)
                            {
                                // on augmente la suite plus bas
                                augmenteSuite(sel + 1, mx2);
                            }
                        }
                        si.Insert(sel + 1, tg);

                        refaitSchedule(ml, sel + 1);
                    }
                    else // premiere fois
                    {
                        h = debutJournee;
                        tg.mstart = debutJournee;
                        // An empty list seeds cycle from cycleDefaut: 0 gives cycle 1, and any
                        // other value gives 0.
                        if (cycleDefaut == 0)
                            tg.cycle = 1;
                        else
                            tg.cycle = 0;
                        goto case 0;
                    }


                    break;
            }


        }

        /// <summary>
        /// Entries in display order; this list is bound as the ListBox's ItemsSource.
        /// </summary>
        public List<TELREVEXGroup> si = new List<TELREVEXGroup>();
        /// <summary>
        /// End of day in minutes: metHeure(1439) gives "23:59", and an entry starting here gets no
        /// time label.
        /// </summary>
        public int finJournee = 1439;
        /// <summary>
        /// Lowest start that mode 0 accepts, and the start given to the first entry when mode 1 or
        /// 2 fills an empty list.
        /// </summary>
        public int debutJournee = 0;
        /// <summary>
        /// Read only when mode 2 inserts into an empty list.
        /// </summary>
        public int cycleDefaut = 0;
    }
}
