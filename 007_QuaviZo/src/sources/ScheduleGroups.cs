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
        public int duration = 0;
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
}
