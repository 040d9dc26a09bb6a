using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// What a drag carries (serialized to XML when it crosses windows): type 1 media or groups
    /// by id (mf), 3 entries of a slot or group by place (mf3), 4 a slot of the scheduler (mf4),
    /// 10 a folder (mf).
    /// </summary>
    public class myDragAndDropClass
    {
        public enum DDCType { SIMPLEMEDIA = 1 }

        public int type = 0;
        public myFirstDragObject mf = null;
        public myThirdDragObject mf3 = null;
        public myFourthDragObject mf4 = null;
    }

    /// <summary>Ids of media (type 0) or groups (type 2); -1 when nothing is dragged.</summary>
    public class myFirstDragObject
    {
        public enum FDOType { INEXISTANT = -1, MEDIA = 0, GROUPE = 2 }

        public int type = -1;
        public string name = "";
        public List<int> id = new List<int>();
    }

    /// <summary>Entries dragged out of a slot (SE) or a group (SG): their places (mil) in seil.</summary>
    public class myThirdDragObject
    {
        public SElement SE = null;
        public ScheduleGroups SG = null;
        public List<SEItem> seil = new List<SEItem>();
        public List<int> mil = new List<int>();
    }

    /// <summary>A slot of the scheduler being moved.</summary>
    public class myFourthDragObject
    {
        public SElement SE = null;
    }

    /// <summary>The clipboard of the schedule views: type 1 entries (lsei), 2 slots (lse), 3 a whole schedule (s).</summary>
    public class myCopyClass
    {
        public int type = 0;
        public List<SEItem> lsei = new List<SEItem>();
        public List<SElement> lse = new List<SElement>();
        public Schedule s = null;
    }

    public enum myDragAndDropTypes { GROUPE_GROUPES = 1 }

    public enum myFirstDragTypes { MF_TYPE_GROUPE = 2 }

    public static class TypeDragAndDrop
    {
        public const int unSEI = 1;
    }

    /// <summary>copyScheduleElementsSQL's modes: COPYITEM copies one slot's entries; the default (0) copies a whole level.</summary>
    public enum copyOrMoveOrCutMode { COPYITEM = 1 }
}
