using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// The "num,value¤num,value" strings that the model classes keep in their param fields
    /// (paramSEI, _paramSEI, paramSE, paramSL, Param1 ...), read and written in the format of
    /// App.getArgument / App.addArgument: keys in ascending order, empty values left out.
    /// faitArgument builds such a string from the fields, metArgument / putArgument reads it back.
    /// </summary>
    public static class packedArguments
    {
        public const char separator = (char)0xa4; // ¤

        /// <summary>The value stored under num, or "" when the key is absent or the string empty.</summary>
        public static string get(string source, int num)
        {
            if (string.IsNullOrEmpty(source)) return "";
            int i = -1;
            for (;;)
            {
                int j = source.IndexOf(',', i + 1);
                if (j == -1) return "";
                int n;
                if (!int.TryParse(source.Substring(i + 1, j - i - 1), out n)) return "";
                int l = source.IndexOf(separator, j + 1);
                if (n == num) return l == -1 ? source.Substring(j + 1) : source.Substring(j + 1, l - j - 1);
                if (n > num || l == -1) return "";
                i = l;
            }
        }

        public static int getInt(string source, int num, int defaut = 0)
        {
            int v;
            return int.TryParse(get(source, num), out v) ? v : defaut;
        }

        public static bool getBool(string source, int num)
        {
            return get(source, num) == "1";
        }

        public static DateTime getDate(string source, int num, DateTime defaut)
        {
            long v;
            return long.TryParse(get(source, num), out v) ? new DateTime(v) : defaut;
        }

        /// <summary>Appends "num,arg"; an empty or null arg adds nothing.</summary>
        public static string add(string source, int num, string arg)
        {
            if (source == null) source = "";
            if (string.IsNullOrEmpty(arg)) return source;
            if (source == "") return num.ToString() + "," + arg;
            return source + separator + num.ToString() + "," + arg;
        }

        /// <summary>Zero is the default and is left out.</summary>
        public static string add(string source, int num, int arg)
        {
            return arg == 0 ? (source ?? "") : add(source, num, arg.ToString());
        }

        public static string add(string source, int num, bool arg)
        {
            return arg ? add(source, num, "1") : (source ?? "");
        }

        public static string add(string source, int num, DateTime arg, DateTime defaut)
        {
            return arg == defaut ? (source ?? "") : add(source, num, arg.Ticks.ToString());
        }

        /// <summary>A list of ints as "a;b;c" (one argument); "" gives an empty list.</summary>
        public static string joinInts(List<int> l)
        {
            return l == null ? "" : string.Join(";", l);
        }

        public static List<int> splitInts(string s)
        {
            List<int> l = new List<int>();
            if (string.IsNullOrEmpty(s)) return l;
            foreach (string p in s.Split(';'))
            {
                int v;
                if (int.TryParse(p, out v)) l.Add(v);
            }
            return l;
        }

        /// <summary>User rights as "user:right;user:right" (one argument).</summary>
        public static string joinRights(List<SElementRights> l)
        {
            if (l == null) return "";
            List<string> parts = new List<string>();
            foreach (SElementRights r in l) parts.Add(r._userID.ToString() + ":" + r._right.ToString());
            return string.Join(";", parts);
        }

        public static List<SElementRights> splitRights(string s)
        {
            List<SElementRights> l = new List<SElementRights>();
            if (string.IsNullOrEmpty(s)) return l;
            foreach (string p in s.Split(';'))
            {
                string[] v = p.Split(':');
                int u, r;
                if (v.Length == 2 && int.TryParse(v[0], out u) && int.TryParse(v[1], out r))
                    l.Add(new SElementRights { _userID = u, _right = r });
            }
            return l;
        }
    }
}

namespace QuaviZo.sources
{
    /// <summary>One user's right on a schedule element, a schedule level or a media folder.</summary>
    public class SElementRights
    {
        // Properties: the rights lists show _userID (DisplayMemberPath).
        public int _userID { get; set; }
        public int _right { get; set; }
    }
}
