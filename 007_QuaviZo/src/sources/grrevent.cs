/*
 * Plain data holder for a booked event: its id, time range and timestamp, plus text fields for
 * name, description, type, creator, area and room.
 */
using System;

namespace QuaviZo.sources
{
    public class grrEvent
    {
        public int id = 0;
        public DateTime startTime;
        public DateTime endTime;
        public DateTime timestamp;
        public string name = "";
        public string description = "";
        public string type = "";
        public string create_by = "";
        public string area_name = "";
        public string room_name = "";
    }
}
