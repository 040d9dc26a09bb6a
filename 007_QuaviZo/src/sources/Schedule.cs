using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A schedule of a level (Schedules table: SName, SDay, SDefaultSchedule, SType, SDValid,
    /// lastModifiedDate, SLevel) with its slots (sel). hB is the day cut into blocks that
    /// App.converti turns into a BraraLinSchedule.
    /// </summary>
    public class Schedule
    {
        public int CompteurS = 0;
        public string SName = "";
        public DateTime SDay = new DateTime(1900, 1, 1);
        public int SDefaultSchedule = 0;
        public int SType = 0;
        public DateTime SDValid = new DateTime(1900, 1, 1);
        public DateTime lastModified = new DateTime(1900, 1, 1);
        public int SLevel = 0;
        public List<SElement> sel = new List<SElement>();

        // Filled while a day is computed or a level is copied.
        [XmlIgnore] public int STypeTrouve = 0;
        [XmlIgnore] public int TrouveCompteurS = 0;
        [XmlIgnore] public hourBlockList hB = null;
        [XmlIgnore] public int tempId = 0;
        [XmlIgnore] public int tempLevelId = 0;
    }

    /// <summary>The blocks of one day, in time order.</summary>
    public class hourBlockList
    {
        public List<hourBlock> _hbl = new List<hourBlock>();
        public List<hourBlock> hbl { get { return _hbl; } set { _hbl = value; } }
    }

    /// <summary>A stretch of the day, from _start to _end, played by the slot _se.</summary>
    public class hourBlock
    {
        public DateTime _start;
        public DateTime _end;
        public SElement _se;
    }

    /// <summary>
    /// The changes of a schedule or group to send in one go: the schedules to write (sl), the
    /// entries to write (sei), and the ids of the slots and entries to delete.
    /// </summary>
    public class valiseAModif
    {
        public List<Schedule> sl = new List<Schedule>();
        public List<SEItem> sei = new List<SEItem>();
        public List<int> SElementAVirer = new List<int>();
        public List<int> SEItemAVirer = new List<int>();
    }

    /// <summary>A level of an imported schedule tree, with its schedule files (name) and their day types (type).</summary>
    public class ScheduleListElt
    {
        public int id = 0;
        public string levelName = "";
        public int subLevelIndex = 0;
        public List<int> type = new List<int>();
        public List<string> name = new List<string>();
    }

    /// <summary>A line of the logs table: what was done (type), on which element, by whom, when.</summary>
    public class logs
    {
        public DateTime dt = DateTime.Now;
        public int type = 0;
        public int idElt = 0;
        public int idUser = 0;
        public string Param1 = "";
        public string Param2 = "";
    }

    public enum logType { ADDSCHEDULE = 1, DELETESCHEDULE = 2, DUPLICATE = 3 }
    /// <summary>
    /// The undo history of the schedules of a level: addUndo keeps an XML copy of the schedules
    /// as they are before a change (level and selection with it).
    /// </summary>
    public class ScheduleUndo
    {
        private readonly masterTVTClass tvt;
        private readonly Stack<Tuple<string, int, object>> undo = new Stack<Tuple<string, int, object>>();

        public ScheduleUndo(masterTVTClass tvt1)
        {
            tvt = tvt1;
        }

        public void addUndo(List<Schedule> sl, int scheduleLevel, object selection)
        {
            if (sl == null) return;
            undo.Push(Tuple.Create(tvt.SerializeObject(sl), scheduleLevel, selection));
        }
    }
}
