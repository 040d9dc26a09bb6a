/*
 * Decides whether the day behind a scheduler cell meets a condition string. The tested day starts
 * at ScheduleSettings.startDay, or at startDayTest outside master mode 0. It is then shifted by a
 * column offset. That offset comes from the SchedulerElement found above the grid, or else from
 * the column selected in W1. The day is then checked against optional st:, et:, sd:, ed: and jj:
 * arguments and a list of single dates and date ranges. FindParent does the visual-tree climb used
 * to reach that element, and the tested day is returned through the out parameter on every path.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaviZo.sources;

namespace QuaviZo
{
    internal static class sousTestConverter
        {

            /// <summary>
            /// Starts from the control's visual parent, so the control itself is never returned
            /// even when it is a T. Climbs recursively until an ancestor of type T is found, and
            /// returns null as soon as a parent is null or is not a UIElement.
            /// </summary>
            public static T FindParent<T>(UIElement control) where T : UIElement
            {
                if(VisualTreeHelper.GetParent(control) is UIElement parent)
                {
                if (parent is T)
                    return parent as T;
                else
                    return FindParent<T>(parent);
                }
                return null;
            }

            /// <summary>
            /// Returns false only when a rule in condSEI rejects the day or something inside the
            /// try throws. Every path that skips the condition returns true. That includes a null
            /// grid, an unset test day outside mode 0, a master mode with no offset rule, and a
            /// null or empty condSEI.
            /// </summary>
            public static bool teste(Grid g, string condSEI, out DateTime dateToTest)
            {
                var app = Application.Current as App;
                bool exitBool = false;
                bool testOK = false;
                // Assigned before the try so the out parameter holds a value on every return,
                // including the one from the catch.
                dateToTest = ScheduleSettings.startDay;
                try
                {

                    if (app.sll[app.selectedScheduleLevel].masterMode == 0)
                    {
                        testOK = true;
                    }
                    else
                    {
                        // Outside mode 0, a startDayTest still equal to the fixed value compared
                        // here counts as no test day. testOK then stays false, nothing below runs,
                        // and the method returns true with dateToTest left at startDay.
                        if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                        {
                            testOK = true;
                            dateToTest = ScheduleSettings.startDayTest;
                        }
                    }

                    if (testOK)
                    {
                        if (g != null)
                        {
                            // Reaches the cell's SchedulerElement in four steps: the
                            // MultiTemplateListBox above g, then its parent Grid, then one extra
                            // level up when that grid is named newGrid, then one more Grid. That
                            // last grid's TemplatedParent is the element. A failed step leaves c
                            // null and hands over to the fallback below.
                            var mListBox = FindParent<MultiTemplateListBox>(g);
                            SchedulerElement c = null;
                            if (mListBox != null)
                            {
                                g = mListBox.Parent as Grid;
                                if (g != null && g.Name == "newGrid")
                                {
                                    g = g.Parent as Grid;
                                }
                                if (g != null)
                                {
                                    g = g.Parent as Grid;
                                    if (g != null)
                                    {
                                        c = g.TemplatedParent as SchedulerElement;
                                        if (c != null)
                                        {
                                            // The element's schedule number is 1-based, and 0
                                            // leaves the date unchanged. Mode 0 adds schedule - 1
                                            // days directly, so schedule 3 adds 2 days. Mode 2
                                            // first maps schedule - 1 through retourneJourSemaine.
                                            // Any other mode keeps the date but still marks the
                                            // cell as found.
                                            switch (app.sll[app.selectedScheduleLevel].masterMode)
                                            {
                                                case 0:
                                                    if (c.schedule != 0)
                                                        dateToTest = dateToTest.AddDays(c.schedule - 1);
                                                    break;
                                                case 2:
                                                    if (c.schedule != 0)
                                                    {
                                                        var valueToAdd = app.retourneJourSemaine(c.schedule - 1);
                                                        dateToTest = dateToTest.AddDays(valueToAdd);
                                                    }
                                                    break;
                                            }
                                            exitBool = true;
                                        }
                                    }
                                }
                            }

                            // Without a SchedulerElement, the column selected in W1 gives the
                            // offset. In both modes 0 and 2 it goes through retourneJourSemaine,
                            // unlike the direct add used for mode 0 above. Mode 1 takes the
                            // unshifted date. Other modes leave exitBool false, so the condition
                            // is never checked.
                            if (!exitBool)
                            {
                                switch (app.sll[app.selectedScheduleLevel].masterMode)
                                {
                                    case 0:
                                        exitBool = true;
                                        var v = app.W1.getColonneSelectionnee();
                                        if (v != 0)
                                        {
                                            v = app.retourneJourSemaine(v - 1);
                                            dateToTest = dateToTest.AddDays(v);
                                        }
                                        break;
                                    case 1:
                                        exitBool = true;
                                        break;
                                    case 2:
                                        exitBool = true;
                                        var v2 = app.W1.getColonneSelectionnee();
                                        if (v2 != 0)
                                        {
                                            v2 = app.retourneJourSemaine(v2 - 1);
                                            dateToTest = dateToTest.AddDays(v2);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    if (exitBool)
                    {
                        if (condSEI != null)
                        {
                            if (condSEI != "")
                            {
                                // Arguments are read by index. The prefixed ones are each optional
                                // but are only recognised in the order st:, et:, sd:, ed:, jj:,
                                // and i moves past each one found. A prefix needs at least one
                                // character after it, because the length must exceed 3. A bare
                                // "sd:" is therefore treated as a date entry and fails to parse.
                                var nbArgs = app.getNumberOfArgument(condSEI);
                                if (nbArgs > 0)
                                {
                                    DateTime DateOfTest, startD;
                                    int i = 0;
                                    var argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        // st: and et: are only stepped over; their values play no
                                        // part in this test.
                                        if (token == "st:")
                                        {
                                            i++;
                                        }
                                    }
                                    if (i < nbArgs)
                                    {
                                        argument = app.getSubArgument(condSEI, i, nbArgs);
                                        if (argument.Length > 3)
                                        {
                                            var token = argument.Substring(0, 3);
                                            if (token == "et:")
                                            {
                                                i++;
                                            }
                                        }
                                    }
                                    if (i < nbArgs)
                                    {
                                        argument = app.getSubArgument(condSEI, i, nbArgs);
                                        if (argument.Length > 3)
                                        {
                                            var token = argument.Substring(0, 3);
                                            if (token == "sd:")
                                            {
                                                var dateString = argument.Substring(3);
                                                CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                                // Dates are read as day/month/year with optional
                                                // leading zeros, using fr-FR. A malformed date
                                                // throws, and the catch turns that into false. A
                                                // start date later than the tested day rejects it.
                                                DateOfTest = DateTime.ParseExact(dateString, @"d\/M\/yyyy", cultureInfo);
                                                if (DateOfTest > dateToTest)
                                                    return false;
                                                i++;
                                            }
                                        }

                                    }
                                    if (i < nbArgs)
                                    {
                                        argument = app.getSubArgument(condSEI, i, nbArgs);
                                        if (argument.Length > 3)
                                        {
                                            var token = argument.Substring(0, 3);
                                            if (token == "ed:")
                                            {
                                                var dateString = argument.Substring(3);
                                                CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                                // Only a tested day strictly after the end date
                                                // fails, so the end date itself still passes.
                                                DateOfTest = DateTime.ParseExact(dateString, @"d\/M\/yyyy", cultureInfo);
                                                if (dateToTest > DateOfTest)
                                                    return false;
                                                i++;
                                            }
                                        }
                                    }
                                    if (i < nbArgs)
                                    {
                                        argument = app.getSubArgument(condSEI, i, nbArgs);
                                        if (argument.Length > 3)
                                        {
                                            var token = argument.Substring(0, 3);
                                            // jj: holds an integer day mask and ends the
                                            // evaluation. The day passes when the bit checked for
                                            // its weekday is set: bit 1 for Monday through bit 7
                                            // for Sunday. Otherwise it fails, and no date list
                                            // after jj: is read.
                                            if (token == "jj:")
                                            {
                                                var dateString = argument.Substring(3);
                                                var value = 0;
                                                try
                                                {
                                                    // A value that Int32.Parse rejects is swallowed
                                                    // here, so the mask stays 0 instead of reaching the
                                                    // outer catch.
                                                    value = Int32.Parse(dateString);
                                                }
                                                catch
                                                {
                                                    // parsing error
                                                }
                                                var n = app.getBitFromValue(value, 1);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Monday)
                                                    return true;
                                                n = app.getBitFromValue(value, 2);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Tuesday)
                                                    return true;
                                                n = app.getBitFromValue(value, 3);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Wednesday)
                                                    return true;
                                                n = app.getBitFromValue(value, 4);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Thursday)
                                                    return true;
                                                n = app.getBitFromValue(value, 5);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Friday)
                                                    return true;
                                                n = app.getBitFromValue(value, 6);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Saturday)
                                                    return true;
                                                n = app.getBitFromValue(value, 7);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Sunday)
                                                    return true;
                                                n = app.getBitFromValue(value, 0);
                                                if (n == true && dateToTest.DayOfWeek == DayOfWeek.Saturday + 2)
                                                    return true;
                                                return false;
                                            }
                                        }
                                    }
                                    // Each remaining entry is either a single date that must equal
                                    // the tested day, or "-date", which closes a range opened by
                                    // the previous date entry. Starting both values at today gives a
                                    // leading range a starting point.
                                    DateOfTest = DateTime.Today;
                                    startD = DateTime.Today;
                                    // When the prefixes used up every argument, i equals nbArgs
                                    // and the method passes the day at the final return.
                                    if (i < nbArgs)
                                    {
                                        for (int j = i; j < nbArgs; j++)
                                        {
                                            string dateString = "";
                                            argument = app.getSubArgument(condSEI, j, nbArgs);
                                            if (argument != "")
                                            {
                                                // A "-date" entry scans at most 365 days forward
                                                // from DateOfTest. The end date is checked before
                                                // the match, so the end day is excluded. For
                                                // example, a date D followed by -(D+4 days) matches
                                                // D through D+3, with D itself matched by its own
                                                // entry. A span longer than 365 days is cut off
                                                // there.
                                                if (argument[0] == '-')
                                                {
                                                    dateString = argument.Substring(1);
                                                    CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                                    startD = DateTime.ParseExact(dateString, @"d\/M\/yyyy", cultureInfo);
                                                    for (int k = 0; k < 365; k++)
                                                    {
                                                        var dayToTest = DateOfTest.AddDays(k);
                                                        if (dayToTest == startD)
                                                        {
                                                            //fin de plage
                                                            break;
                                                        }
                                                        if (dayToTest == dateToTest)
                                                        {
                                                            return true;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                                    // A plain entry matches only when it equals the
                                                    // tested day exactly. DateTime equality includes the
                                                    // time of day, and ParseExact gives midnight. Each
                                                    // entry is compared on its own, so their order does
                                                    // not matter, and it becomes the start of any range
                                                    // that follows.
                                                    DateOfTest = DateTime.ParseExact(argument, @"d\/M\/yyyy", cultureInfo);
                                                    if (DateOfTest == dateToTest)
                                                    {
                                                        return true;
                                                    }
                                                }
                                            }
                                        }
                                        // No single date or range covered the tested day.
                                        return false;
                                    }

                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any exception inside the try rejects the day, including a null App or an
                    // unreadable date.
                    return false;
                }
                // Reached when the condition was skipped or only prefixes were present without
                // rejecting the day.
                return true;
            }
        }
}
