using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One entry of a schedule slot (SElement) or of a playlist group (ScheduleGroups): a media,
    /// a group or a command, with its place (order), start and duration. The fields carry the
    /// stored and XML-serialized state; the properties without underscore are XmlIgnore and only
    /// notify the views. The item's own arguments (_var1.._var5, _uneFois and the playlist
    /// commands) are packed into _paramSEI by faitArgument and read back by metArgument.
    /// </summary>
    public class SEItem : INotifyPropertyChanged
    {
        public int CompteurSEI = 0;
        public int SEID = 0;
        public int MediaItemID = 0;
        public int typeSEI = 0;
        public int order = 0;
        public int startTime = 0;
        public int _duration = 0;
        public string _condSEI = "";
        public string _paramSEI = "";
        public int scheduleLevel = 0;

        [XmlIgnore] public int _var1 = 0;
        [XmlIgnore] public int _var2 = 0;
        [XmlIgnore] public int _var3 = 0;
        [XmlIgnore] public int _var4 = 0;
        [XmlIgnore] public int _var5 = 0;
        [XmlIgnore] public bool _uneFois = false;
        [XmlIgnore] public string playListStart = "";
        [XmlIgnore] public string playListStop = "";
        [XmlIgnore] public string playListAudio = "";

        private bool _selected = false;
        private object _playListManagerSelect = null;
        private string _mname = "";

        /// <summary>The media item (or group, by typeSEI) this entry plays: the same value as MediaItemID.</summary>
        [XmlIgnore] public int ID { get { return MediaItemID; } set { MediaItemID = value; OnPropertyChanged("ID"); } }
        [XmlIgnore] public int duration { get { return _duration; } set { _duration = value; OnPropertyChanged("duration"); } }
        [XmlIgnore] public string condSEI { get { return _condSEI; } set { _condSEI = value; OnPropertyChanged("condSEI"); } }
        [XmlIgnore] public bool uneFois { get { return _uneFois; } set { _uneFois = value; OnPropertyChanged("uneFois"); } }
        [XmlIgnore] public int var1 { get { return _var1; } set { _var1 = value; OnPropertyChanged("var1"); } }
        [XmlIgnore] public int var2 { get { return _var2; } set { _var2 = value; OnPropertyChanged("var2"); } }
        [XmlIgnore] public int var3 { get { return _var3; } set { _var3 = value; OnPropertyChanged("var3"); } }
        [XmlIgnore] public int var4 { get { return _var4; } set { _var4 = value; OnPropertyChanged("var4"); } }
        [XmlIgnore] public bool selected { get { return _selected; } set { _selected = value; OnPropertyChanged("selected"); } }
        /// <summary>Display name the lists show for the entry.</summary>
        [XmlIgnore] public string mname { get { return _mname; } set { _mname = value; OnPropertyChanged("mname"); } }
        /// <summary>Writing it asks the views to read the whole entry again (after a change made on the fields).</summary>
        [XmlIgnore] public string justToUpdate { get { return ""; } set { OnPropertyChanged(""); } }
        /// <summary>A System.Windows.Visibility for the playlist manager's marker (object: the model holds no WPF type).</summary>
        [XmlIgnore] public object playListManagerSelect { get { return _playListManagerSelect; } set { _playListManagerSelect = value; OnPropertyChanged("playListManagerSelect"); } }

        /// <summary>Packs the arguments into _paramSEI (1.._5 = _var1.._var5, 6 = once, 7/8/9 = playlist start/stop/audio).</summary>
        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, _var1);
            s = packedArguments.add(s, 2, _var2);
            s = packedArguments.add(s, 3, _var3);
            s = packedArguments.add(s, 4, _var4);
            s = packedArguments.add(s, 5, _var5);
            s = packedArguments.add(s, 6, _uneFois);
            s = packedArguments.add(s, 7, playListStart);
            s = packedArguments.add(s, 8, playListStop);
            s = packedArguments.add(s, 9, playListAudio);
            _paramSEI = s;
        }

        /// <summary>Reads _paramSEI back into the argument fields; what is absent becomes 0 / false / "".</summary>
        public void metArgument()
        {
            _var1 = packedArguments.getInt(_paramSEI, 1);
            _var2 = packedArguments.getInt(_paramSEI, 2);
            _var3 = packedArguments.getInt(_paramSEI, 3);
            _var4 = packedArguments.getInt(_paramSEI, 4);
            _var5 = packedArguments.getInt(_paramSEI, 5);
            _uneFois = packedArguments.getBool(_paramSEI, 6);
            playListStart = packedArguments.get(_paramSEI, 7);
            playListStop = packedArguments.get(_paramSEI, 8);
            playListAudio = packedArguments.get(_paramSEI, 9);
        }

        /// <summary>A separate entry with the same values (no shared references, no listeners).</summary>
        public SEItem copieSEItem()
        {
            SEItem c = new SEItem();
            c.CompteurSEI = CompteurSEI; c.SEID = SEID; c.MediaItemID = MediaItemID; c.typeSEI = typeSEI;
            c.order = order; c.startTime = startTime; c._duration = _duration; c._condSEI = _condSEI;
            c._paramSEI = _paramSEI; c.scheduleLevel = scheduleLevel;
            c._var1 = _var1; c._var2 = _var2; c._var3 = _var3; c._var4 = _var4; c._var5 = _var5;
            c._uneFois = _uneFois; c.playListStart = playListStart; c.playListStop = playListStop;
            c.playListAudio = playListAudio; c._selected = _selected; c._mname = _mname;
            return c;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
