using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    /// <summary>
    /// What the web programs (DorvoMex, the booking service) use of QuaviZo for one user's request:
    /// the engine with its database object (TVT, also named TELREVEX), the options the database was
    /// opened with, and the helpers on rights bits, passwords and the tree of levels and medias.
    /// </summary>
    public partial class helper
    {
        public static string QuaviZoName = "QuaviZo";

        public masterTELREVEXClass TELREVEX;
        public TVTOptions myTVTOptions = new TVTOptions();
        /// <summary>The folder of the BraraLin options files (mail settings ...).</summary>
        public string BraraLinOptionsDir = "";

        public masterTELREVEXClass TVT { get { return TELREVEX; } }
        /// <summary>The helper shared by the program: the engine and the options it was opened with.</summary>
        public helper mySingletonForTVT { get { return this; } }

        public helper(masterTELREVEXClass engine, TVTOptions options, string braraLinOptionsDir)
        {
            TELREVEX = engine;
            myTVTOptions = options;
            BraraLinOptionsDir = braraLinOptionsDir;
        }

        /// <summary>True when bit number bit of value is set.</summary>
        public bool getBitFromValue(int value, int bit)
        {
            return (value & (1 << bit)) != 0;
        }

        /// <summary>value with bit number bit set or cleared.</summary>
        public int setValueFromBit(int value, int bit, bool set)
        {
            return set ? value | (1 << bit) : value & ~(1 << bit);
        }

        /// <summary>The stored form of a password: SHA-256 of its UTF-8 bytes, in Base64.</summary>
        public string passwordHash(string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
        }

        /// <summary>A password the options window stored encrypted (App.Encrypt's AES form); "" when it cannot be read.</summary>
        public string Decrypt(string cipherText)
        {
            try
            {
                using (PasswordDeriveBytes pdb = new PasswordDeriveBytes("YOUR_PASSPHRASE", null))
                using (Aes aes = Aes.Create())
                {
                    byte[] b = Convert.FromBase64String(cipherText ?? "");
                    if (b.Length == 0) return "";
                    aes.Key = pdb.GetBytes(32);
                    return Encoding.UTF8.GetString(aes.DecryptCbc(b, Encoding.ASCII.GetBytes("YOUR_16BYTE_SALT")));
                }
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return "";
            }
        }

        /// <summary>A new random password of 12 letters and digits.</summary>
        public string generatePassword()
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 12; i++)
                sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            return sb.ToString();
        }

        /// <summary>Every schedule level by its id (empty when the database cannot be read).</summary>
        public Dictionary<int, ScheduleLevels> getScheduleLevels(TVTUser user, bool refresh)
        {
            Dictionary<int, ScheduleLevels> d = new Dictionary<int, ScheduleLevels>();
            List<ScheduleLevels> l = TVT.tvtEVW.getScheduleLevelsList(TVT.myCompanyID, user);
            if (l != null)
                foreach (ScheduleLevels sl in l)
                    d[sl.compteur] = sl;
            return d;
        }

        /// <summary>True when startingLevel (0: the whole tree) is the level or one of the levels above it.</summary>
        public bool verifieSiLevelDansStartingLevel(Dictionary<int, ScheduleLevels> lists, TVTUser user, int level, int startingLevel)
        {
            if (startingLevel == 0) return true;
            for (int n = 0; level != 0 && n < 100; n++)
            {
                if (level == startingLevel) return true;
                if (!lists.TryGetValue(level, out ScheduleLevels sl)) return false;
                level = sl.level;
            }
            return false;
        }

        /// <summary>The names of the level and the levels above it, the root left out, joined by backslashes ("" for a root).</summary>
        public string getFullScheduleLevelName(TVTUser user, int id)
        {
            List<string> names = new List<string>();
            for (int n = 0; id != 0 && n < 100; n++)
            {
                List<ScheduleLevels> l = TVT.tvtEVW.getScheduleLevelsListSQL(TVT.myCompanyID, user, id, 0);
                if (l == null || l.Count == 0 || l[0].level == 0) break;
                names.Insert(0, l[0].name);
                id = l[0].level;
            }
            return string.Join("\\", names);
        }

        /// <summary>Creates a directory of this type named name under parent; its id, 0 when it cannot be created.</summary>
        public int createMediaItemsDirectory(int parent, int type, string name, bool refresh)
        {
            return TVT.tvtEVW.MediaItemsAddDirectorySQL(parent, type, name);
        }
    }
}
