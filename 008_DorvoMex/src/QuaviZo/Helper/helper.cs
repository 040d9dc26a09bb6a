using System;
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

        /// <summary>A new random password of 12 letters and digits.</summary>
        public string generatePassword()
        {
            const string chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 12; i++)
                sb.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
            return sb.ToString();
        }
    }
}
