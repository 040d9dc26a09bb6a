/*
 * Runs the same tested-day calculation and condition parsing as the bool version but returns the
 * outcome as an integer. It returns 3 when the day meets the condition. It returns 1 when the day
 * falls before the sd: date or before the next listed date. It returns 2 when the day is past the
 * ed: date, or no weekday bit or listed date matches it. It returns 0 when no test day is set
 * outside mode 0, no cell day could be derived, condSEI is null or empty, or an exception is
 * thrown. FindParent again supplies the climb to the SchedulerElement.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaviZo.sources;

namespace QuaviZo
{
    internal static class sousTestConverter1
        {

            /// <summary>
            /// Begins at the visual parent, never the control itself. Recurses upward until a T is
            /// found and yields null once a parent is null or not a UIElement.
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
            /// Unlike the bool version, paths that skip evaluation return 0 rather than passing. An
            /// argument count of 0 or less, or a condition made only of prefixes, returns 3.
            /// </summary>
            public static int teste(Grid g, string condSEI, out DateTime dateToTest)
            {
                var app = Application.Current as App;
                bool exitBool = false;
                bool testOK = false;
                // Set before the try so every return, including the catch, leaves the out
                // parameter assigned.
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
                        // here means no test day is chosen, so the result is 0 at once.
                        if (ScheduleSettings.startDayTest != new DateTime(1900, 1, 1))
                        {
                            testOK = true;
                            dateToTest = ScheduleSettings.startDayTest;
                        }
                        else
                        {
                            return 0;
                        }
                    }

                    if (testOK)
                    {
                        if (g != null)
                        {
                            // Same ancestor climb as in the bool version. MultiTemplateListBox,
                            // then its Grid (one more level when it is named newGrid), then one
                            // further Grid, whose TemplatedParent holds the SchedulerElement.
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
                                            // schedule is 1-based and 0 adds nothing. Mode 0 adds
                                            // schedule - 1 days, so schedule 2 adds 1 day. Mode 2
                                            // maps schedule - 1 through retourneJourSemaine. Other
                                            // modes keep the date.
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

                            // Falls back to W1's selected column, mapped through
                            // retourneJourSemaine for modes 0 and 2. Mode 1 keeps the date. Any
                            // other mode leaves exitBool false, which ends at the final return 0.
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
                                // Prefixed arguments are optional but only recognised in the order
                                // st:, et:, sd:, ed:, jj:, each needing text after its three
                                // characters. i advances past each one found.
                                var nbArgs = app.getNumberOfArgument(condSEI);
                                if (nbArgs > 0)
                                {
                                    DateTime DateOfTest, startD;
                                    int i = 0;
                                    var argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        // st: and et: are stepped over; their values are not used
                                        // here.
                                        if (token == "st:")
                                        {
                                            i++;
                                        }
                                    }
                                    argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        if (token == "et:")
                                        {
                                            i++;
                                        }
                                    }
                                    argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        if (token == "sd:")
                                        {
                                            var dateString = argument.Substring(3);
                                            CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                            // A start date later than the tested day gives 1,
                                            // meaning the day comes too early. The date uses
                                            // day/month/year with fr-FR; a malformed one throws
                                            // and ends as 0.
                                            DateOfTest = DateTime.ParseExact(dateString, @"d\/M\/yyyy", cultureInfo);
                                            if (DateOfTest > dateToTest)
                                                return 1;
                                            i++;
                                        }
                                    }

                                    argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        if (token == "ed:")
                                        {
                                            var dateString = argument.Substring(3);
                                            CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                            // A tested day strictly after the end date gives 2.
                                            // The end date itself still passes.
                                            DateOfTest = DateTime.ParseExact(dateString, @"d\/M\/yyyy", cultureInfo);
                                            if (dateToTest > DateOfTest)
                                                return 2;
                                            i++;
                                        }
                                    }

                                    argument = app.getSubArgument(condSEI, i, nbArgs);
                                    if (argument.Length > 3)
                                    {
                                        var token = argument.Substring(0, 3);
                                        // jj: decides on its own. It gives 3 when the mask bit for
                                        // the tested weekday is set (bit 1 Monday through bit 7
                                        // Sunday) and 2 otherwise, so no date list after it is
                                        // read. An unparsable mask stays 0.
                                        if (token == "jj:")
                                        {
                                            var dateString = argument.Substring(3);
                                            var value = 0;
                                            try
                                            {
                                                value = Int32.Parse(dateString);
                                            }
                                            catch
                                            {
                                                // parsing error
                                            }
                                            var n = app.getBitFromValue(value, 1);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Monday)
                                                return 3;
                                            n = app.getBitFromValue(value, 2);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Tuesday)
                                                return 3;
                                            n = app.getBitFromValue(value, 3);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Wednesday)
                                                return 3;
                                            n = app.getBitFromValue(value, 4);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Thursday)
                                                return 3;
                                            n = app.getBitFromValue(value, 5);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Friday)
                                                return 3;
                                            n = app.getBitFromValue(value, 6);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Saturday)
                                                return 3;
                                            n = app.getBitFromValue(value, 7);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Sunday)
                                                return 3;
                                            n = app.getBitFromValue(value, 0);
                                            if (n == true && dateToTest.DayOfWeek == DayOfWeek.Saturday + 2)
                                                return 3;
                                            return 2;
                                        }
                                    }
                                    // Entries are single dates or "-date" range ends. Starting at
                                    // today gives a range with no preceding date a starting point.
                                    DateOfTest = DateTime.Today;
                                    startD = DateTime.Now;
                                    // When prefixes consumed every argument, this block is skipped
                                    // and the day passes with 3 below.
                                    if (i < nbArgs)
                                    {
                                        for (int j = i; j < nbArgs; j++)
                                        {
                                            string dateString = "";
                                            argument = app.getSubArgument(condSEI, j, nbArgs);
                                            if (argument != "")
                                            {
                                                // A "-date" entry scans up to 365 days forward from
                                                // the last plain date, or from today. It stops
                                                // before the end date, so the end day is excluded.
                                                // With D followed by -(D+3 days), days D to D+2
                                                // return 3.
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
                                                            return 3;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    CultureInfo cultureInfo = new CultureInfo("fr-FR");
                                                    // Plain entries are treated as an ascending list.
                                                    // The first one later than the tested day returns 1
                                                    // at once, so nothing after it is examined. An exact
                                                    // match, including time of day, returns 3.
                                                    DateOfTest = DateTime.ParseExact(argument, @"d\/M\/yyyy", cultureInfo);
                                                    if (DateOfTest > dateToTest)
                                                        return 1;
                                                    if (DateOfTest == dateToTest)
                                                    {
                                                        return 3;
                                                    }
                                                }
                                            }
                                        }
                                        // No entry matched and no plain entry came after the
                                        // tested day, so the day lies beyond the list and gets 2.
                                        return 2;
                                    }
                                }
                                // Reached when the argument count is 0 or less, or when the
                                // prefixes used up every argument without rejecting the day.
                                return 3;
                            }
                        }
                    }
                }
                catch
                {
                    // An exception gives the same 0 as a skipped evaluation, so callers cannot
                    // tell the two apart by the result.
                    return 0;
                }
                // Reached when no cell day was derived or condSEI is null or empty.
                return 0;
            }
        }
}
