using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One media item or media directory (dirType) of the medias tree.
    /// </summary>
    [Serializable]
    public partial class MediaItems
    {
        public int compteur;
        public string name = "";
        public string title = "";
        public string realName = "";
        public string description = "";
        public string descriptionRTF = "";
        public int level;
        public int masterLevel;
        public int dirType;
        public int type;
        public string subtype = "";
        public int duration;
        public int sizex;
        public int sizey;
        public int encoded;
        public string condSEI = "";
        public string paramSEI = "";
        public int var1;
        public int var2;
        public int var4;
        public int var5;
        public bool change;
        public DateTime created;
        public DateTime lastModified;
        public List<int> listeDiffuseurs = new List<int>();
        public string statsConfig = "";
        public int googleSync;
        public int _typeIDRens;
        public bool _mustRePublish;
        public bool _mustRePublish1;
        public string _publishedWebDate = "";
        public int _logoOn;
        public int _clockOn;
        public int _tickerOn;
        public int _playoutDelay;
        public bool _playoutUseCustomTitle;
        public string _playoutCustomTitle = "";
        public string _playoutCustomDescription = "";
        public bool _playoutMustShow;
        public bool _playoutMustShow1;
        public bool _playoutMustShow2;
        public string _customProp = "";

        /// <summary>The users' rights on the item, kept in paramSEI (argument 30).</summary>
        [XmlIgnore] public List<SElementRights> _slRightL = new List<SElementRights>();
        /// <summary>The medias tree's node of the item (a view model: object, this file holds no view type).</summary>
        [XmlIgnore] public object _tvivm;
        [XmlIgnore] public bool IsExpanded;
        /// <summary>The item's id while a level is exported or copied.</summary>
        [XmlIgnore] public int tempId;

        [XmlIgnore] public int Compteur { get { return compteur; } set { compteur = value; } }
        [XmlIgnore] public string Name { get { return name; } set { name = value; } }
        [XmlIgnore] public List<SElementRights> slRightL { get { return _slRightL; } set { _slRightL = value; } }
        /// <summary>The dates as properties, for the grids (which bind properties, not fields).</summary>
        [XmlIgnore] public DateTime lastModifiedWPF { get { return lastModified; } }
        [XmlIgnore] public DateTime createdWPF { get { return created; } }
        /// <summary>The name followed by the duration, e.g. "clip.mp4 (1:02:05)", as the medias tree sorts and shows it.</summary>
        [XmlIgnore] public string nameAndDuration { get { return name + makeDuree(duration); } }

        /// <summary>
        /// Packs the item's arguments into paramSEI: 1/2 the in and out points (var1, var2) and 3
        /// the duration, all in milliseconds, as the publication reads them; 10 to 24 the playout
        /// and publication options; 30 the users' rights.
        /// </summary>
        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, var1);
            s = packedArguments.add(s, 2, var2);
            s = packedArguments.add(s, 3, duration);
            s = packedArguments.add(s, 10, _mustRePublish);
            s = packedArguments.add(s, 11, _mustRePublish1);
            s = packedArguments.add(s, 12, _publishedWebDate);
            s = packedArguments.add(s, 13, _logoOn);
            s = packedArguments.add(s, 14, _clockOn);
            s = packedArguments.add(s, 15, _tickerOn);
            s = packedArguments.add(s, 16, _playoutDelay);
            s = packedArguments.add(s, 17, _playoutUseCustomTitle);
            s = packedArguments.add(s, 18, _playoutCustomTitle);
            s = packedArguments.add(s, 19, _playoutCustomDescription);
            s = packedArguments.add(s, 20, _playoutMustShow);
            s = packedArguments.add(s, 21, _playoutMustShow1);
            s = packedArguments.add(s, 22, _playoutMustShow2);
            s = packedArguments.add(s, 23, _typeIDRens);
            s = packedArguments.add(s, 24, _customProp);
            s = packedArguments.add(s, 30, packedArguments.joinRights(_slRightL));
            paramSEI = s;
        }

        /// <summary>Reads the options and rights back from paramSEI (var1, var2 and duration keep their own columns).</summary>
        public void putArgument()
        {
            _mustRePublish = packedArguments.getBool(paramSEI, 10);
            _mustRePublish1 = packedArguments.getBool(paramSEI, 11);
            _publishedWebDate = packedArguments.get(paramSEI, 12);
            _logoOn = packedArguments.getInt(paramSEI, 13);
            _clockOn = packedArguments.getInt(paramSEI, 14);
            _tickerOn = packedArguments.getInt(paramSEI, 15);
            _playoutDelay = packedArguments.getInt(paramSEI, 16);
            _playoutUseCustomTitle = packedArguments.getBool(paramSEI, 17);
            _playoutCustomTitle = packedArguments.get(paramSEI, 18);
            _playoutCustomDescription = packedArguments.get(paramSEI, 19);
            _playoutMustShow = packedArguments.getBool(paramSEI, 20);
            _playoutMustShow1 = packedArguments.getBool(paramSEI, 21);
            _playoutMustShow2 = packedArguments.getBool(paramSEI, 22);
            _typeIDRens = packedArguments.getInt(paramSEI, 23);
            _customProp = packedArguments.get(paramSEI, 24);
            _slRightL = packedArguments.splitRights(packedArguments.get(paramSEI, 30));
        }

        /// <summary>True when m stores the same values as this item (what a save would write).</summary>
        public bool compare(MediaItems m)
        {
            if (m == null) return false;
            if (compteur != m.compteur || name != m.name || title != m.title || realName != m.realName) return false;
            if (description != m.description || descriptionRTF != m.descriptionRTF || subtype != m.subtype) return false;
            if (level != m.level || masterLevel != m.masterLevel || dirType != m.dirType || type != m.type) return false;
            if (duration != m.duration || sizex != m.sizex || sizey != m.sizey || encoded != m.encoded) return false;
            if ((condSEI ?? "") != (m.condSEI ?? "") || (paramSEI ?? "") != (m.paramSEI ?? "")) return false;
            if (var1 != m.var1 || var2 != m.var2 || var4 != m.var4 || var5 != m.var5) return false;
            if (statsConfig != m.statsConfig || googleSync != m.googleSync) return false;
            List<int> a = listeDiffuseurs ?? new List<int>();
            List<int> b = m.listeDiffuseurs ?? new List<int>();
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++) if (a[i] != b[i]) return false;
            return true;
        }

        /// <summary>
        /// Takes the content of m (texts, kind, size, duration, conditions, arguments, options and
        /// screens) and keeps this item's own place: id, name, real name, folder, dates.
        /// </summary>
        public void CopyMediaItems(MediaItems m)
        {
            if (m == null) return;
            title = m.title; description = m.description; descriptionRTF = m.descriptionRTF;
            type = m.type; subtype = m.subtype; duration = m.duration; sizex = m.sizex; sizey = m.sizey;
            encoded = m.encoded; condSEI = m.condSEI; paramSEI = m.paramSEI;
            var1 = m.var1; var2 = m.var2; var4 = m.var4; var5 = m.var5;
            statsConfig = m.statsConfig; googleSync = m.googleSync;
            listeDiffuseurs = new List<int>(m.listeDiffuseurs ?? new List<int>());
            putArgument();
        }

        /// <summary>
        /// Takes back, from the copy saved when a properties page loaded, what the page writes on this
        /// item before its rights check: title, description, var4, conditions and arguments.
        /// </summary>
        public void takeBackEdits(MediaItems saved)
        {
            title = saved.title; description = saved.description; var4 = saved.var4;
            condSEI = saved.condSEI; paramSEI = saved.paramSEI;
        }

        /// <summary>
        /// A duration in milliseconds as " (h:mm:ss)" above an hour, " (m:ss)" above a minute,
        /// " (Ns)" otherwise, and "" under a second.
        /// </summary>
        public string makeDuree(int duration)
        {
            int s = duration / 1000;
            if (s <= 0) return "";
            if (s > 3600) return string.Format(" ({0}:{1:00}:{2:00})", s / 3600, (s % 3600) / 60, s % 60);
            if (s > 60) return string.Format(" ({0}:{1:00})", s / 60, s % 60);
            return " (" + s + "s)";
        }
    }

    /// <summary>A user allowed to upload into a media folder; the folder keeps them in descriptionRTF as "name,email$name,email".</summary>
    public class TVTUploaderUser
    {
        public string name { get; set; } = "";
        public string email { get; set; } = "";
    }
}
