using System.Collections.Generic;
using System.Globalization;

namespace QuaviZo.sources
{
    /// <summary>
    /// Packed argument strings "num,value¤num,value..." (keys in ascending order), the format of
    /// App.getArgument and App.addArgument, used by the faitArgument/metArgument of the settings.
    /// </summary>
    public static class TVTArguments
    {
        public const char Separator = (char)0xa4;

        public static string get(string source, int num)
        {
            if (string.IsNullOrEmpty(source)) return "";
            foreach (string part in source.Split(Separator))
            {
                int c = part.IndexOf(',');
                if (c > 0 && int.TryParse(part.Substring(0, c), out int n) && n == num) return part.Substring(c + 1);
            }
            return "";
        }

        public static int getInt(string source, int num)
        {
            int.TryParse(get(source, num), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v);
            return v;
        }

        /// <summary>Appends "num,arg"; an empty or null arg adds nothing.</summary>
        public static string add(string source, int num, string arg)
        {
            if (source == null) source = "";
            if (string.IsNullOrEmpty(arg)) return source;
            return (source == "" ? "" : source + Separator) + num.ToString(CultureInfo.InvariantCulture) + "," + arg;
        }

        public static string add(string source, int num, int arg)
        {
            return arg == 0 ? (source ?? "") : add(source, num, arg.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The rights of a user or of a profile: one value a right, 0 meaning refused.</summary>
    public class TVTUserRights
    {
        public int[] rights = new int[256];
    }

    /// <summary>
    /// A user of the database (App.myTVTUser, TVT.tvt.TVTUserL). The web-access and per-module
    /// settings are packed in param2: faitArgument writes them there, putArgument reads them back.
    /// </summary>
    public class TVTUser
    {
        public int Compteur;
        public string Name = "";
        public string email = "";
        public string password = "";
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
            s = TVTArguments.add(s, 1, startingLevelmz);
            s = TVTArguments.add(s, 2, redmineUser);
            s = TVTArguments.add(s, 3, webAccessS5);
            s = TVTArguments.add(s, 4, webAccessval1);
            s = TVTArguments.add(s, 5, webAccessval2);
            s = TVTArguments.add(s, 6, webAccessRights);
            s = TVTArguments.add(s, 7, separateur);
            param2 = s;
        }

        public void putArgument()
        {
            startingLevelmz = TVTArguments.get(param2, 1);
            redmineUser = TVTArguments.get(param2, 2);
            webAccessS5 = TVTArguments.get(param2, 3);
            webAccessval1 = TVTArguments.getInt(param2, 4);
            webAccessval2 = TVTArguments.getInt(param2, 5);
            webAccessRights = TVTArguments.getInt(param2, 6);
            separateur = TVTArguments.get(param2, 7);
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
