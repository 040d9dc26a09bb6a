/*
 * Holds one node of the schedule tree as serialized fields plus many options that exist in memory
 * as XmlIgnore fields and travel only inside the packed string paramSL. faitArgument rebuilds
 * paramSL from those options, numbering the 32 int options 1..32, the 24 text options 41..64 and
 * the two rights lists 70 and 71. putArgument reads the same numbers back, so the two methods and
 * the orders of entiers and textes must stay aligned. Call faitArgument before the level is
 * serialized and putArgument after paramSL is loaded, or the options are lost or stale. Player PC
 * settings sit apart in two parallel lists, read and written together by prendParamPlayerPC and
 * metParamPlayerPC.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// A node of the schedule tree: a company, a site, a screen (type 1: a player PC) ... with
    /// its parent (level) and its options. The stored columns are the public fields; the options
    /// are packed into paramSL by faitArgument and read back by putArgument (heritage 1: the
    /// level takes its parent's paramSL). A player PC keeps its settings as name/value pairs in
    /// playerPCParamsCom / playerPCParamsVal.
    /// </summary>
    public class ScheduleLevels : INotifyPropertyChanged
    {
        public int compteur = 0;
        public int level = 0;
        public string name = "";
        public string fullName = "";
        public string company_ID = "";
        /// <summary>
        /// faitArgument rewrites it whole, so any argument number it does not write (33..40,
        /// 65..69, above 71) is dropped on the next call.
        /// </summary>
        public string paramSL = "";
        public int type = 0;
        public int state = 0;
        public int licence = 0;
        public int jjID = 0;
        public int masterLevel = 0;
        /// <summary>
        /// Parallel to playerPCParamsVal: the value for the name at index i sits at index i of that
        /// list. Both lists are serialized, unlike the options below.
        /// </summary>
        public List<string> playerPCParamsCom = new List<string>();
        public List<string> playerPCParamsVal = new List<string>();

        /// <summary>
        /// XmlSerializer skips every XmlIgnore option from here to _slMail, so each survives only
        /// as its numbered argument in paramSL.
        /// </summary>
        [XmlIgnore] public int heritage = 0;
        [XmlIgnore] public int masterMode = 0;
        [XmlIgnore] public int publishMode = 0;
        [XmlIgnore] public int timeSlot = 0;
        [XmlIgnore] public int publishEvery = 0;
        [XmlIgnore] public int ChangeOnlyAfterEndOfCycle = 0;
        [XmlIgnore] public int viewMode = 0;
        [XmlIgnore] public int publishJobID = 0;
        [XmlIgnore] public int flags = 0;
        [XmlIgnore] public int groupeDemarrage = 0;
        [XmlIgnore] public int groupeFin = 0;
        [XmlIgnore] public int scrx = 0;
        [XmlIgnore] public int scry = 0;
        [XmlIgnore] public int numLevel = 0;
        [XmlIgnore] public int resDx = 0;
        [XmlIgnore] public int resDy = 0;
        [XmlIgnore] public int resTx = 0;
        [XmlIgnore] public int resTy = 0;
        [XmlIgnore] public int resFlags = 0;
        [XmlIgnore] public int databaseLevelForEmergency = 0;
        [XmlIgnore] public int databaseLevelForEverwhereSite = 0;
        [XmlIgnore] public int upperLevelWarn = 0;
        [XmlIgnore] public int nbreLicences = 0;
        [XmlIgnore] public int modeExport = 0;
        [XmlIgnore] public int vueEveryWhere = 0;
        /// <summary>Days (bits) and hours the level's schedules use, and whether it uses the advanced mode.</summary>
        [XmlIgnore] public int tvtcond = 0;
        [XmlIgnore] public int tvtcond2 = 0;
        [XmlIgnore] public int advancedMode = 0;
        [XmlIgnore] public int DistributeurId = 0;
        [XmlIgnore] public int InstallateurId = 0;
        [XmlIgnore] public int Kasa = 0;
        [XmlIgnore] public string KasaToken = "";
        /// <summary>
        /// Packed as int argument 26, written as 1 or 0 and read back with getBool.
        /// </summary>
        [XmlIgnore] public bool iptv = false;
        [XmlIgnore] public string iptvDir = "";
        [XmlIgnore] public string statsConfig = "";
        [XmlIgnore] public string XMLScreenOn = "";
        [XmlIgnore] public string XMLScreenOff = "";
        [XmlIgnore] public string XMLScreenState = "";
        [XmlIgnore] public string SamsungScreenCommand = "";
        [XmlIgnore] public string Societe = "";
        [XmlIgnore] public string Integrateur = "";
        [XmlIgnore] public string clientName = "";
        [XmlIgnore] public string clientPrenom = "";
        [XmlIgnore] public string clientMail = "";
        [XmlIgnore] public string clientTel = "";
        [XmlIgnore] public string clientPortable = "";
        [XmlIgnore] public string adminName = "";
        [XmlIgnore] public string adminPrenom = "";
        [XmlIgnore] public string adminMail = "";
        [XmlIgnore] public string adminTel = "";
        [XmlIgnore] public string adminPortable = "";
        [XmlIgnore] public string adresse = "";
        [XmlIgnore] public string ville = "";
        [XmlIgnore] public string codePostal = "";
        [XmlIgnore] public string pays = "";
        [XmlIgnore] public string commentaires = "";
        /// <summary>
        /// Packed as argument 70 through joinRights, and _slMail as 71. putArgument replaces both
        /// lists with the ones splitRights returns, so references held elsewhere to the old lists
        /// stop following the level.
        /// </summary>
        [XmlIgnore] public List<SElementRights> _slRightL = new List<SElementRights>();
        [XmlIgnore] public List<SElementRights> _slMail = new List<SElementRights>();

        // Filled while levels are exported or copied.
        [XmlIgnore] public int tempId = 0;
        [XmlIgnore] public int tempLevelId = 0;

        /// <summary>
        /// Only these two setters raise PropertyChanged; faitArgument and putArgument write the
        /// fields directly, so views bound to the options are not told of a reload.
        /// </summary>
        [XmlIgnore] public List<SElementRights> slRightL { get { return _slRightL; } set { _slRightL = value; OnPropertyChanged("slRightL"); } }
        [XmlIgnore] public List<SElementRights> slMail { get { return _slMail; } set { _slMail = value; OnPropertyChanged("slMail"); } }

        /// <summary>The int options, in their argument order (1..32).</summary>
        private int[] entiers()
        {
            // Index i becomes argument i + 1 in faitArgument: tvtcond at index 26 is argument 27.
            // A new option appended here gets 33, and putArgument must read it at the same place.
            return new int[] { heritage, masterMode, publishMode, timeSlot, publishEvery, ChangeOnlyAfterEndOfCycle, viewMode,
                publishJobID, flags, groupeDemarrage, groupeFin, scrx, scry, numLevel, resDx, resDy, resTx, resTy, resFlags,
                databaseLevelForEmergency, databaseLevelForEverwhereSite, upperLevelWarn, nbreLicences, modeExport,
                vueEveryWhere, iptv ? 1 : 0, tvtcond, tvtcond2, advancedMode, DistributeurId, InstallateurId, Kasa };
        }

        /// <summary>The text options, in their argument order (41..64).</summary>
        private string[] textes()
        {
            // Index i becomes argument 41 + i: KasaToken, at index 23, is 64. With 30 or more
            // entries the last would reach argument 70 and clash with the rights list.
            return new string[] { iptvDir, statsConfig, XMLScreenOn, XMLScreenOff, XMLScreenState, SamsungScreenCommand, Societe,
                Integrateur, clientName, clientPrenom, clientMail, clientTel, clientPortable, adminName, adminPrenom, adminMail,
                adminTel, adminPortable, adresse, ville, codePostal, pays, commentaires, KasaToken };
        }

        public void faitArgument()
        {
            // Starting from an empty string means nothing of the previous paramSL is carried over.
            string s = "";
            int[] e = entiers();
            for (int i = 0; i < e.Length; i++) s = packedArguments.add(s, i + 1, e[i]);
            string[] t = textes();
            for (int i = 0; i < t.Length; i++) s = packedArguments.add(s, 41 + i, t[i]);
            s = packedArguments.add(s, 70, packedArguments.joinRights(_slRightL));
            s = packedArguments.add(s, 71, packedArguments.joinRights(_slMail));
            paramSL = s;
        }

        public void putArgument()
        {
            // n counts from 1 in the same order as entiers, so moving one line here without moving
            // it there shifts the options read after it: swapping scrx and scry would read
            // argument 12 into scry.
            string p = paramSL;
            int n = 1;
            heritage = packedArguments.getInt(p, n++); masterMode = packedArguments.getInt(p, n++);
            publishMode = packedArguments.getInt(p, n++); timeSlot = packedArguments.getInt(p, n++);
            publishEvery = packedArguments.getInt(p, n++); ChangeOnlyAfterEndOfCycle = packedArguments.getInt(p, n++);
            viewMode = packedArguments.getInt(p, n++); publishJobID = packedArguments.getInt(p, n++);
            flags = packedArguments.getInt(p, n++); groupeDemarrage = packedArguments.getInt(p, n++);
            groupeFin = packedArguments.getInt(p, n++); scrx = packedArguments.getInt(p, n++);
            scry = packedArguments.getInt(p, n++); numLevel = packedArguments.getInt(p, n++);
            resDx = packedArguments.getInt(p, n++); resDy = packedArguments.getInt(p, n++);
            resTx = packedArguments.getInt(p, n++); resTy = packedArguments.getInt(p, n++);
            resFlags = packedArguments.getInt(p, n++); databaseLevelForEmergency = packedArguments.getInt(p, n++);
            databaseLevelForEverwhereSite = packedArguments.getInt(p, n++); upperLevelWarn = packedArguments.getInt(p, n++);
            nbreLicences = packedArguments.getInt(p, n++); modeExport = packedArguments.getInt(p, n++);
            vueEveryWhere = packedArguments.getInt(p, n++); iptv = packedArguments.getBool(p, n++);
            tvtcond = packedArguments.getInt(p, n++); tvtcond2 = packedArguments.getInt(p, n++);
            advancedMode = packedArguments.getInt(p, n++); DistributeurId = packedArguments.getInt(p, n++);
            InstallateurId = packedArguments.getInt(p, n++); Kasa = packedArguments.getInt(p, n++);
            // Jumps to 41 rather than going on from 33, because the text options begin there.
            n = 41;
            iptvDir = packedArguments.get(p, n++); statsConfig = packedArguments.get(p, n++);
            XMLScreenOn = packedArguments.get(p, n++); XMLScreenOff = packedArguments.get(p, n++);
            XMLScreenState = packedArguments.get(p, n++); SamsungScreenCommand = packedArguments.get(p, n++);
            Societe = packedArguments.get(p, n++); Integrateur = packedArguments.get(p, n++);
            clientName = packedArguments.get(p, n++); clientPrenom = packedArguments.get(p, n++);
            clientMail = packedArguments.get(p, n++); clientTel = packedArguments.get(p, n++);
            clientPortable = packedArguments.get(p, n++); adminName = packedArguments.get(p, n++);
            adminPrenom = packedArguments.get(p, n++); adminMail = packedArguments.get(p, n++);
            adminTel = packedArguments.get(p, n++); adminPortable = packedArguments.get(p, n++);
            adresse = packedArguments.get(p, n++); ville = packedArguments.get(p, n++);
            codePostal = packedArguments.get(p, n++); pays = packedArguments.get(p, n++);
            commentaires = packedArguments.get(p, n++); KasaToken = packedArguments.get(p, n++);
            _slRightL = packedArguments.splitRights(packedArguments.get(p, 70));
            _slMail = packedArguments.splitRights(packedArguments.get(p, 71));
        }

        /// <summary>The player PC setting named com, or "" when it has none.</summary>
        public string prendParamPlayerPC(string com)
        {
            // List.IndexOf compares names case-sensitively and the first duplicate wins. The Count
            // check covers a value list shorter than the name list: names [a, b] with values [x]
            // give "" for b.
            int i = playerPCParamsCom.IndexOf(com);
            if (i == -1 || i >= playerPCParamsVal.Count) return "";
            return playerPCParamsVal[i];
        }

        /// <summary>Sets the player PC setting com to val, adding the pair when it is new.</summary>
        public void metParamPlayerPC(string com, string val)
        {
            int i = playerPCParamsCom.IndexOf(com);
            // A new name is appended to both lists; the pair stays at one index only when the
            // lists start with equal lengths.
            if (i == -1)
            {
                playerPCParamsCom.Add(com);
                playerPCParamsVal.Add(val);
            }
            else
            {
                while (playerPCParamsVal.Count <= i) playerPCParamsVal.Add("");
                // The loop above pads the value list with "" until index i exists: names [a, b, c]
                // with values [x], setting c, give values [x, "", val].
                playerPCParamsVal[i] = val;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
