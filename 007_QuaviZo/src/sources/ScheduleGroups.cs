using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A playlist group: its entries (seil, the SEItems whose SEID is -compteur), the snapshot
    /// taken when it was read (_seilo, compared on save), its condition and its options. Flags is
    /// kept in paramSEI (argument 1): setting paramSEI reads it, faitArgument writes it.
    /// </summary>
    public class ScheduleGroups : INotifyPropertyChanged
    {
        public int compteur = 0;
        public string _name = "";
        public string title = "";
        public int level = 0;
        public int dirType = 0;
        private int _duration = 0;
        public int duration { get { return _duration; } set { _duration = value; OnPropertyChanged("duration"); } }
        public string condSEI = "";
        public string statsConfig = "";
        public DateTime lastModified = new DateTime(1900, 1, 1);
        public List<SEItem> _seil = new List<SEItem>();

        private string _paramSEI = "";
        public string paramSEI
        {
            get { return _paramSEI; }
            set { _paramSEI = value ?? ""; Flags = packedArguments.getInt(_paramSEI, 1); }
        }

        [XmlIgnore] public int Flags = 0;
        [XmlIgnore] public List<SEItem> _seilo = new List<SEItem>();
        /// <summary>True once the entries have been read from the database.</summary>
        [XmlIgnore] public bool loaded = false;
        /// <summary>The tree node that shows the group (a view model: object, the model holds no view type).</summary>
        [XmlIgnore] public object _tvivm = null;

        [XmlIgnore] public string name { get { return _name; } set { _name = value; OnPropertyChanged("name"); } }
        [XmlIgnore] public List<SEItem> seil { get { return _seil; } set { _seil = value; OnPropertyChanged("seil"); } }

        public void faitArgument()
        {
            _paramSEI = packedArguments.add("", 1, Flags);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The undo and redo history of the playlist group being edited. addUndo keeps the group as
    /// it is before a change; clickUndo gives back the state before the last change and keeps
    /// the current one for clickRedo. States are XML copies, so later edits do not reach them;
    /// a state given back keeps the group's read snapshot (_seilo) and tree node.
    /// </summary>
    public class ScheduleGroupsUndo
    {
        private readonly masterTVTClass tvt;
        private readonly Stack<string> undo = new Stack<string>();
        private readonly Stack<string> redo = new Stack<string>();
        private ScheduleGroups courant;

        public ScheduleGroupsUndo(masterTELREVEXClass tvt1, ScheduleGroups sg)
        {
            tvt = tvt1;
            courant = sg;
        }

        private string etat(ScheduleGroups sg)
        {
            sg.faitArgument();
            foreach (SEItem si in sg._seil) si.faitArgument();
            return tvt.SerializeObject(sg);
        }

        private ScheduleGroups relit(string xml)
        {
            ScheduleGroups sg = tvt.DeserializeObjectString(xml, new ScheduleGroups());
            foreach (SEItem si in sg._seil) si.metArgument();
            if (courant != null)
            {
                sg._seilo = courant._seilo;
                sg._tvivm = courant._tvivm;
                sg.loaded = courant.loaded;
            }
            courant = sg;
            return sg;
        }

        public void addUndo(ScheduleGroups sg)
        {
            if (sg == null) return;
            undo.Push(etat(sg));
            redo.Clear();
            courant = sg;
        }

        /// <summary>The group before the last change, or null when there is none.</summary>
        public ScheduleGroups clickUndo(ScheduleGroups sg)
        {
            if (undo.Count == 0) return null;
            if (sg != null) { courant = sg; redo.Push(etat(sg)); }
            return relit(undo.Pop());
        }

        /// <summary>The group as it was before the last undo, or null when there is none.</summary>
        public ScheduleGroups clickRedo()
        {
            if (redo.Count == 0) return null;
            if (courant != null) undo.Push(etat(courant));
            return relit(redo.Pop());
        }
    }
}
