using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A planned job (list_jobs): what to do (type, Param4 its parameters), for whom (user,
    /// level, the computers in sessionIDs) and when. The recurrence (recurType 0 dates, 1 all
    /// day, ...) is detailed by days (bits 1..64, Monday first), heure1..heure3 (minutes),
    /// J1..J3 and condDate; those are packed into Param1 by faitArgument and read back by
    /// metArgument.
    /// </summary>
    public class ScheduledJobs
    {
        public int compteur = 0;
        public int id = 0;
        public string name = "";
        public int type = 0;
        public int recurType = 0;
        public int user = 0;
        public int level = 0;
        public string Param1 = "";
        public string Param4 = "";
        public DateTime? lastExecuted = null;
        public List<int> sessionIDs = new List<int>();

        [XmlIgnore] public int days = 0;
        [XmlIgnore] public int heure1 = 0;
        [XmlIgnore] public int heure2 = 0;
        [XmlIgnore] public int heure3 = 0;
        [XmlIgnore] public int J1 = 0;
        [XmlIgnore] public int J2 = 0;
        [XmlIgnore] public int J3 = 0;
        [XmlIgnore] public string condDate = "";
        /// <summary>Set by the forms when a field changed, so the job is saved.</summary>
        [XmlIgnore] public bool modified = false;

        [XmlIgnore] public int User { get { return user; } set { user = value; } }

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, days);
            s = packedArguments.add(s, 2, heure1);
            s = packedArguments.add(s, 3, heure2);
            s = packedArguments.add(s, 4, heure3);
            s = packedArguments.add(s, 5, J1);
            s = packedArguments.add(s, 6, J2);
            s = packedArguments.add(s, 7, J3);
            s = packedArguments.add(s, 8, condDate);
            Param1 = s;
        }

        public void metArgument()
        {
            days = packedArguments.getInt(Param1, 1);
            heure1 = packedArguments.getInt(Param1, 2);
            heure2 = packedArguments.getInt(Param1, 3);
            heure3 = packedArguments.getInt(Param1, 4);
            J1 = packedArguments.getInt(Param1, 5);
            J2 = packedArguments.getInt(Param1, 6);
            J3 = packedArguments.getInt(Param1, 7);
            condDate = packedArguments.get(Param1, 8);
        }

        /// <summary>A copy with its own list of computers.</summary>
        public ScheduledJobs copy()
        {
            ScheduledJobs j = (ScheduledJobs)MemberwiseClone();
            j.sessionIDs = new List<int>(sessionIDs ?? new List<int>());
            return j;
        }

        /// <summary>True when j stores the same job (the values saved, not the run time).</summary>
        public bool compare(ScheduledJobs j)
        {
            if (j == null) return false;
            if (compteur != j.compteur || id != j.id || name != j.name || type != j.type || recurType != j.recurType) return false;
            if (user != j.user || level != j.level || (Param1 ?? "") != (j.Param1 ?? "") || (Param4 ?? "") != (j.Param4 ?? "")) return false;
            List<int> a = sessionIDs ?? new List<int>();
            List<int> b = j.sessionIDs ?? new List<int>();
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++) if (a[i] != b[i]) return false;
            return true;
        }
    }

    public enum ScheduledJobTypes { SJ_PUBLISH_SCHEDULE_LEVEL = 1 }
}
