using System;
using Chilkat;
using QuaviZo.sources;

namespace QuaviZo.Helper
{
    public partial class helper
    {
        /// <summary>
        /// A setting the options store RSA-encrypted (hex, OAEP), as App.decryptString reads it;
        /// "" when it is empty or cannot be read.
        /// </summary>
        public string decryptString(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            try
            {
                Rsa rsaDec = new Rsa();
                rsaDec.Charset = "utf-8";
                rsaDec.EncodingMode = "hex";
                rsaDec.ImportPrivateKey("<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>");
                return rsaDec.DecryptStringENC(source, true);
            }
            catch (Exception e)
            {
                TVT.AjouteDebug("decryptString error :" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Moves player id to schedule level scheduleLevelId (named fullName); false, with info
        /// telling why, when the player is missing or cannot be saved.
        /// </summary>
        public bool saveComputerScheduleLevel(int id, int scheduleLevelId, string fullName, ref string info)
        {
            BraraLinResponseComputersEVW c = getComputer(id);
            if (c == null)
            {
                info = "no device " + id;
                return false;
            }
            c.level = scheduleLevelId;
            c.levelName = fullName;
            if (saveComputer(c)) return true;
            info = "cannot save device " + id + ": " + TVT.tvtEVW.error;
            return false;
        }
    }
}
