using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// What a sign-in loads (Window1.databaseConnect): the company's id, its users, its options row (table mainOptions)
    /// and the media items, schedule levels and playlists the trees and the schedule grid read. Local mode reads it from
    /// the database (BraraLinLocalDatabase.getSessionSQL); client-server mode asks the server for it (App.loadSessionFromServer),
    /// which answers its XML, zipped. A list that could not be read is null.
    /// </summary>
    public class TVTSession
    {
        public int companyID;
        public List<TVTUser> users;
        /// <summary>The company's row of mainOptions; null when it has none.</summary>
        public TVTBufOptions options;
        public List<MediaItems> medias;
        public List<ScheduleLevels> levels;
        public List<ScheduleGroups> groups;

        /// <summary>The session of a server's answer (its zipped XML); null when it cannot be read.</summary>
        public static TVTSession fromZip(masterTVTClass tvt, byte[] res)
        {
            string xml = tvt.unzipString(res);
            return xml == null ? null : xmlSerial.loadFromString<TVTSession>(xml);
        }

        /// <summary>
        /// Puts the session in the engine: the company (myCompanyID), the users (TVTUserL), the options row (tvt.tvto, which
        /// stays as it is without one) and the media items (list_mil), their options and those of the levels unpacked.
        /// The licence's features (bufVX[3]) stay as the licence check left them: the database opens none.
        /// </summary>
        public void apply(masterTVTClass tvt)
        {
            tvt.myCompanyID = companyID;
            tvt.tvt.TVTUserL = users ?? new List<TVTUser>();
            if (options != null)
            {
                options.bufVX[3] = tvt.tvt.tvto.bufVX[3];
                tvt.tvt.tvto = options;
            }
            tvt.tvt.list_mil = medias ?? new List<MediaItems>();
            foreach (MediaItems m in tvt.tvt.list_mil) m.putArgument();
            if (levels != null) foreach (ScheduleLevels l in levels) l.putArgument();
        }
    }
}
