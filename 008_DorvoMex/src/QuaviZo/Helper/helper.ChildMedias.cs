using System.Collections.Generic;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        /// <summary>
        /// Every media item under folder u (files and folders, each folder followed by what it
        /// holds), added to list l (a new one when null); a folder met twice is not entered again.
        /// </summary>
        public List<MediaItems> getAllChildMedias(MediaItems u, List<MediaItems> l)
        {
            if (l == null) l = new List<MediaItems>();
            if (u == null || u.dirType != 1) return l;
            foreach (MediaItems mi in TVT.tvtEVW.getMediaItemFromLevelSQL(TVT.myCompanyID, u.compteur, null, "", false) ?? new List<MediaItems>())
            {
                if (l.Exists(x => x.compteur == mi.compteur)) continue;
                l.Add(mi);
                getAllChildMedias(mi, l);
            }
            return l;
        }
    }
}
