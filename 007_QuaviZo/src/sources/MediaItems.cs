using System;
using System.Collections.Generic;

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
    }
}
