using System.Windows.Controls;
using QuaviZo.sources;

namespace QuaviZo
{
    /// <summary>
    /// A block of the day as the scheduler shows it: the slot (SElement) it plays, and how it is
    /// drawn (extended: drawn taller than its duration, by the factor height).
    /// </summary>
    public class hourBlockSE : hourBlock
    {
        public SElement se { get { return _se; } set { _se = value; } }
        public int extended = 0;
        public double height = 1.0;
    }

    /// <summary>
    /// The templated view of one slot of a day column: its template root is a Grid whose
    /// TemplatedParent is this element, holding a grid with the slot's name and the list box of its
    /// entries (mListBox). schedule is the 1-based day column; PartH is the index of this block
    /// among the blocks of the same slot (0 for the first one).
    /// </summary>
    public class SchedulerElement : Control
    {
        public int schedule = 0;
        public int PartH = 0;
        public hourBlockSE hbSE;
        public ListBox mListBox;
    }
}
