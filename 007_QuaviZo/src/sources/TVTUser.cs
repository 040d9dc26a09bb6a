namespace QuaviZo.sources
{
    /// <summary>
    /// The rights of a user or of a profile: one value a right, 0 meaning refused; the folder pairs of the trees
    /// (EcranDatabaseProperties_UserCommonDIr) run from 460 to 539.
    /// </summary>
    public class TVTUserRights
    {
        public int[] rights = new int[540];

        /// <summary>Loads the rights from their stored form (saveRights'), all others 0.</summary>
        public void chargeRights(string s)
        {
            rights = new int[540];
            for (int i = 0; i < rights.Length; i++) rights[i] = packedArguments.getInt(s, i);
        }

        /// <summary>The rights in their stored form: "num,value" for each right that is not 0, joined by ¤.</summary>
        public string saveRights()
        {
            string s = "";
            for (int i = 0; i < rights.Length; i++) s = packedArguments.add(s, i, rights[i]);
            return s;
        }
    }

    /// <summary>
    /// A user of the database (App.myTVTUser, TVT.tvt.TVTUserL). The web-access and per-module
    /// settings are packed in param2: faitArgument writes them there, putArgument reads them back.
    /// </summary>
    public class TVTUser : System.IComparable<TVTUser>
    {
        public int Compteur;
        public string Name = "";
        /// <summary>The full name the lists show and sort on (App.refaitUserList).</summary>
        [System.Xml.Serialization.XmlIgnore] public string Name1 = "";
        public string email = "";
        public string password = "";
        /// <summary>The web pages' name of password.</summary>
        [System.Xml.Serialization.XmlIgnore] public string Password { get { return password; } set { password = value; } }
        public string info = "";
        public string phone = "";
        /// <summary>The stored form of R (TVTUserRights.saveRights).</summary>
        public string rightString = "";
        public System.DateTime lastModified = System.DateTime.Now;
        public int flag;
        public int Admin;
        public int startingLevel;
        public int startingLevelGroups;
        public int startingLevelVideos;
        public int startingLevelDatabase;
        public int startingLevelDesigns;
        public int startingLevelMessage;
        public int startingLevelDashboard;
        public int bookingConfigurationNum;
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
        public string param5 = "";
        public TVTUserRights R = new TVTUserRights();

        // packed in param2
        public string startingLevelmz = "";
        public string redmineUser = "";
        public string webAccessS5 = "";
        public int webAccessval1;
        public int webAccessval2;
        public int webAccessRights;
        public string separateur = "";

        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 1, startingLevelmz);
            s = packedArguments.add(s, 2, redmineUser);
            s = packedArguments.add(s, 3, webAccessS5);
            s = packedArguments.add(s, 4, webAccessval1);
            s = packedArguments.add(s, 5, webAccessval2);
            s = packedArguments.add(s, 6, webAccessRights);
            s = packedArguments.add(s, 7, separateur);
            param2 = s;
        }

        public void putArgument()
        {
            startingLevelmz = packedArguments.get(param2, 1);
            redmineUser = packedArguments.get(param2, 2);
            webAccessS5 = packedArguments.get(param2, 3);
            webAccessval1 = packedArguments.getInt(param2, 4);
            webAccessval2 = packedArguments.getInt(param2, 5);
            webAccessRights = packedArguments.getInt(param2, 6);
            separateur = packedArguments.get(param2, 7);
        }

        /// <summary>A copy of this user, its rights a copy too.</summary>
        public TVTUser copyUser()
        {
            TVTUser u = (TVTUser)MemberwiseClone();
            u.R = new TVTUserRights { rights = (int[])R.rights.Clone() };
            return u;
        }

        public int CompareTo(TVTUser other)
        {
            return string.Compare(Name1, other?.Name1, System.StringComparison.CurrentCultureIgnoreCase);
        }
    }

    /// <summary>The same user under its second name (App.myTELREVEXUser).</summary>
    public class TELREVEXUser : TVTUser
    {
    }

    /// <summary>A rights profile under its first name; TELREVEXUserProfile is the same profile.</summary>
    public class TVTUserProfile : TELREVEXUserProfile
    {
    }

    public class TVTUserProfilePersonalise
    {
        public string Profile = "";
    }
}
