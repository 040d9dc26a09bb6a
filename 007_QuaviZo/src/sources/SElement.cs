using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A slot of a schedule (ScheduleElements table: CompteurSE, SEName, StartTime, EndTime,
    /// ScheduleID, paramSE) with its entries (seil). The slot's options live in paramSE: setting
    /// paramSE (from the database or the XML) reads them into the fields, faitArgument writes
    /// them back (1 cycle, 2 shuffle, 3/4 linked, 5 size to content, 6 lie, 7 link mode,
    /// 8 link number, 9 every (minutes), 10 until (minutes), 11 repeat hours, 12 user rights).
    /// </summary>
    public class SElement : INotifyPropertyChanged
    {
        public int CompteurSE = 0;
        public string SEName = "";
        public DateTime _StartTime = new DateTime(1900, 1, 1);
        public DateTime _EndTime = new DateTime(1900, 1, 1);
        public int ScheduleID = 0;
        public List<SEItem> _seil = new List<SEItem>();

        private string _paramSE = "";
        public string paramSE
        {
            get { return _paramSE; }
            set { _paramSE = value ?? ""; litArguments(); }
        }

        [XmlIgnore] public bool _modeCycle = false;
        [XmlIgnore] public bool _modeCycle1 = false;
        [XmlIgnore] public bool _ilEstLie = false;
        [XmlIgnore] public bool _ilEstLie1 = false;
        [XmlIgnore] public bool _sizeToContent = false;
        [XmlIgnore] public int lie = 0;
        [XmlIgnore] public int modeLiaison = 0;
        [XmlIgnore] public int numModeLiaison = 0;
        [XmlIgnore] public int toutesles = 0;
        [XmlIgnore] public int jusqua = 0;
        [XmlIgnore] public List<int> repet = new List<int>();
        [XmlIgnore] public List<SElementRights> _seRightL = new List<SElementRights>();

        // Working values of the scheduler while a slot is moved or resized.
        [XmlIgnore] public int scheduleLevel = 0;
        [XmlIgnore] public DateTime oldStartTime = new DateTime(1900, 1, 1);
        [XmlIgnore] public DateTime oldEndTime = new DateTime(1900, 1, 1);
        [XmlIgnore] public DateTime firstOldStartTime = new DateTime(1900, 1, 1);
        [XmlIgnore] public DateTime firstOldEndTime = new DateTime(1900, 1, 1);
        [XmlIgnore] public int tempId = 0;

        [XmlIgnore] public DateTime StartTime { get { return _StartTime; } set { _StartTime = value; OnPropertyChanged("StartTime"); } }
        [XmlIgnore] public DateTime EndTime { get { return _EndTime; } set { _EndTime = value; OnPropertyChanged("EndTime"); } }
        [XmlIgnore] public bool modeCycle { get { return _modeCycle; } set { _modeCycle = value; OnPropertyChanged("modeCycle"); } }
        [XmlIgnore] public bool modeCycle1 { get { return _modeCycle1; } set { _modeCycle1 = value; OnPropertyChanged("modeCycle1"); } }
        [XmlIgnore] public List<SEItem> seil { get { return _seil; } set { _seil = value; OnPropertyChanged("seil"); } }
        [XmlIgnore] public List<SElementRights> seRightL { get { return _seRightL; } set { _seRightL = value; OnPropertyChanged("seRightL"); } }

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, _modeCycle);
            s = packedArguments.add(s, 2, _modeCycle1);
            s = packedArguments.add(s, 3, _ilEstLie);
            s = packedArguments.add(s, 4, _ilEstLie1);
            s = packedArguments.add(s, 5, _sizeToContent);
            s = packedArguments.add(s, 6, lie);
            s = packedArguments.add(s, 7, modeLiaison);
            s = packedArguments.add(s, 8, numModeLiaison);
            s = packedArguments.add(s, 9, toutesles);
            s = packedArguments.add(s, 10, jusqua);
            s = packedArguments.add(s, 11, packedArguments.joinInts(repet));
            s = packedArguments.add(s, 12, packedArguments.joinRights(_seRightL));
            _paramSE = s;
        }

        private void litArguments()
        {
            _modeCycle = packedArguments.getBool(_paramSE, 1);
            _modeCycle1 = packedArguments.getBool(_paramSE, 2);
            _ilEstLie = packedArguments.getBool(_paramSE, 3);
            _ilEstLie1 = packedArguments.getBool(_paramSE, 4);
            _sizeToContent = packedArguments.getBool(_paramSE, 5);
            lie = packedArguments.getInt(_paramSE, 6);
            modeLiaison = packedArguments.getInt(_paramSE, 7);
            numModeLiaison = packedArguments.getInt(_paramSE, 8);
            toutesles = packedArguments.getInt(_paramSE, 9);
            jusqua = packedArguments.getInt(_paramSE, 10);
            repet = packedArguments.splitInts(packedArguments.get(_paramSE, 11));
            _seRightL = packedArguments.splitRights(packedArguments.get(_paramSE, 12));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A repeat hour of a slot as its properties grid shows it (minutes of the day).</summary>
    public class dataGridHours
    {
        public int Hour { get; set; }
    }

    /// <summary>The clips of a slot or group sent to the preview player, and its answer with the new in and out points.</summary>
    public class medialooksExchange
    {
        public List<medialooksExchangeLigne> lignes = new List<medialooksExchangeLigne>();
    }

    /// <summary>A clip: its file, where it comes from (type 1 slot, 2 group; compteur, place), its in and out points and length (ms).</summary>
    public class medialooksExchangeLigne
    {
        public string filename = "";
        public int type = 0;
        public int compteur = 0;
        public int place = 0;
        public int pe = 0;
        public int ps = 0;
        /// <summary>The clip's full length (ms): an out point equal to it means no out point.</summary>
        public int duration = 0;
    }
}
