using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of a checked list of folders, rooms or channels: its name, its id (or text id
    /// _idt), whether it is checked and whether it may be saved. Rows sort by name.
    /// </summary>
    public class CommonDirInfo : IComparable<CommonDirInfo>
    {
        public string _dirName = "";
        public string _idt = "";
        public int _id = 0;
        public bool _checked = false;
        public bool _canSave = false;
        /// <summary>What the directory tells of the row (a room's contact notes).</summary>
        public string _rens = "";

        public int CompareTo(CommonDirInfo other)
        {
            return string.Compare(_dirName, other?._dirName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
