using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The period of a playout statistics report, kept packed in a media's or group's statsConfig
    /// (Param): type 1 a day (type1 0 today, 1 yesterday, 2 maDate), 2 a week starting on day type2
    /// (0 Monday .. 6 Sunday; type1 0 this week, 1 last week, 2 the week of maDate), 3 a month (type1
    /// 0 this month, 1 the month of maDate), 4 from maDate to maDate1, otherwise the last nbreJour days.
    /// includeSubvel 1 adds the sub-levels' players. 1900-01-01 is a date never set.
    /// </summary>
    public class conditionStats
    {
        public static readonly DateTime notSet = new DateTime(1900, 1, 1);

        public string Param = "";
        public int type = 0;
        public int type1 = 0;
        public int type2 = 0;
        public int includeSubvel = 0;
        public int nbreJour = 0;
        public DateTime maDate = notSet;
        public DateTime maDate1 = notSet;
        public DateTime startDate;
        public DateTime endDate;

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, type);
            s = packedArguments.add(s, 2, type1);
            s = packedArguments.add(s, 3, type2);
            s = packedArguments.add(s, 4, includeSubvel);
            s = packedArguments.add(s, 5, nbreJour);
            s = packedArguments.add(s, 6, maDate, notSet);
            s = packedArguments.add(s, 7, maDate1, notSet);
            Param = s;
        }

        public void metArgument()
        {
            type = packedArguments.getInt(Param, 1);
            type1 = packedArguments.getInt(Param, 2);
            type2 = packedArguments.getInt(Param, 3);
            includeSubvel = packedArguments.getInt(Param, 4);
            nbreJour = packedArguments.getInt(Param, 5);
            maDate = packedArguments.getDate(Param, 6, notSet);
            maDate1 = packedArguments.getDate(Param, 7, notSet);
        }

        /// <summary>Sets [startDate, endDate) from the conditions, today being the current date.</summary>
        public void putConditions()
        {
            putConditions(DateTime.Today);
        }

        public void putConditions(DateTime today)
        {
            today = today.Date;
            switch (type)
            {
                case 1:
                    startDate = type1 == 0 ? today : type1 == 1 ? today.AddDays(-1) : maDate.Date;
                    endDate = startDate.AddDays(1);
                    break;
                case 2:
                    DateTime d = type1 == 0 ? today : type1 == 1 ? today.AddDays(-7) : maDate.Date;
                    // days back from d to the week's first day (type2: 0 Monday .. 6 Sunday)
                    startDate = d.AddDays(-(((int)d.DayOfWeek + 6 - type2 % 7) % 7));
                    endDate = startDate.AddDays(7);
                    break;
                case 3:
                    DateTime m = type1 == 0 ? today : maDate.Date;
                    startDate = new DateTime(m.Year, m.Month, 1);
                    endDate = startDate.AddMonths(1);
                    break;
                case 4:
                    startDate = maDate.Date;
                    endDate = maDate1.Date.AddDays(1);
                    break;
                default:
                    startDate = today.AddDays(-nbreJour);
                    endDate = today.AddDays(1);
                    break;
            }
        }
    }

    /// <summary>The plays of one media (or group) on the players, from the playout logs, from startDate.</summary>
    public class statsEnreg : IComparable<statsEnreg>
    {
        public int id;
        public string name = "";
        public string filename = "";
        public int duration;
        public DateTime startDate;
        public string ScheduleLevel = "";
        public Dictionary<int, statsEnregDiff> sdiffs = new Dictionary<int, statsEnregDiff>();

        /// <summary>Counts a play at dt on player idDiff: its list of times and its count of that day.</summary>
        public void AddLog(int idDiff, DateTime dt)
        {
            if (!sdiffs.TryGetValue(idDiff, out statsEnregDiff sd))
            {
                sd = new statsEnregDiff { id = idDiff };
                sdiffs.Add(idDiff, sd);
            }
            sd.listDt.Add(dt);
            int day = (int)(dt.Date - startDate.Date).TotalDays;
            if (day >= 0 && day < sd.total.Length) sd.total[day]++;
        }

        public int CompareTo(statsEnreg other)
        {
            return string.Compare(name, other?.name, StringComparison.CurrentCulture);
        }
    }

    /// <summary>The plays on one player: their times, and their count per day from the report's start.</summary>
    public class statsEnregDiff
    {
        public int id;
        public List<DateTime> listDt = new List<DateTime>();
        public int[] total = new int[366];
        /// <summary>The plays of every day of the report.</summary>
        public int totalDuTotal { get { int n = 0; foreach (int t in total) n += t; return n; } }
    }

    public class deviceAndName : IComparable<deviceAndName>
    {
        public int id;
        public string name = "";
        public string ScheduleLevel = "";

        public int CompareTo(deviceAndName other)
        {
            return string.Compare(name, other?.name, StringComparison.CurrentCulture);
        }
    }
}
