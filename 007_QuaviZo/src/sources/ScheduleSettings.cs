using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// What the scheduler shows: the level's master mode (1 weekly, 2 daily, other dated), the
    /// first day and hour, the number of days and hours, and the sizes of the grid. key holds the
    /// licence key read at start; it is empty until one is entered.
    /// </summary>
    public static class ScheduleSettings
    {
        public static string name = "";
        public static string key = "";
        public static int MasterMode = 0;
        public static DateTime startDay = DateTime.Today;
        public static DateTime startDayTest = new DateTime(1900, 1, 1);
        public static int startHour = 0;
        public static int startHourFromOptionsP1 = 0;
        public static int nbHours = 24;
        public static int DayNumber = 7;
        public static int MaxDayNumber = 7;
        /// <summary>Seconds per slot of the grid (a slot is TimeSlotSliceHeight pixels high).</summary>
        public static double TimeSlot = 30 * 60;
        public static double TimeSlotSliceHeight = 20;
        public static double DayColumnWidth = 120;
        public static double TimeRulerWidth = 50;
    }

    /// <summary>How a level's schedules are kept: by date, one week repeated (WEEKLY, "schedule.xml"), or a day repeated (DAILY).</summary>
    public enum MasterMode { WEEKLY = 1, DAILY = 2 }
}
