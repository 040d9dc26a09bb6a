using System.Collections.Generic;
using System.Linq;

namespace DorvoMex.Models
{
    /// <summary>
    /// The ticket server of one request (getRedmineDatas): its client r, its users rus, and the
    /// project and tracker new tickets go to.
    /// </summary>
    public class redmineDatas
    {
        public Redmine.RedmineClient r;
        public Redmine.Users rus;
        public int proj;
        public int tracker;

        /// <summary>The user whose login or mail is name (any case), null when there is none.</summary>
        public Redmine.User getUser(string name)
        {
            if (rus == null || string.IsNullOrEmpty(name)) return null;
            return rus.list.FirstOrDefault(u => string.Equals(u.login, name, System.StringComparison.OrdinalIgnoreCase) || string.Equals(u.mail, name, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Argument 3 of a master database's specialTypeParameter (type 16): its players, one a slot.</summary>
    public class masterSpecialTypeParameterParam3Head
    {
        public List<masterSpecialTypeParameterParam3> devices = new List<masterSpecialTypeParameterParam3>();
    }

    public class masterSpecialTypeParameterParam3
    {
        public string deviceId = "";
        public string deviceName = "";
    }

    /// <summary>A salon found under a brand's playlists: its id, name and code (the part of the name before '-').</summary>
    public class fentavanImportExcelFileClass
    {
        public int id;
        public string name = "";
        public string salonId = "";
    }
}
