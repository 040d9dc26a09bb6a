using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>One player (EveryWhere device) in a list: its id, its computer record and its state.</summary>
    public class everyWhereDatas
    {
        public int id = 0;
        public int state = 0;
        public BraraLinResponseComputersEVW computer = null;
    }

    /// <summary>One player of a planned job's list: its number in the list and its computer record.</summary>
    public class everyWhereDatasIran
    {
        public int id = 0;
        public BraraLinResponseComputersEVW computer = null;
    }

    /// <summary>One planned job in the list: its index in TVT.tvt.list_jobs, its user and its recurrence text.</summary>
    public class everyWherePlannedDatas
    {
        public int i = 0;
        public string user = "";
        public string recurrence = "";

        public string User { get { return user; } set { user = value; } }
    }

    /// <summary>
    /// A command for a domotic server or player through the web socket: com and v2 the command,
    /// module the module it goes to, s1 its data, destID the devices it goes to.
    /// </summary>
    public class commandWS
    {
        public int com = 0;
        public int v2 = 0;
        public int module = 0;
        public string s1 = "";
        public List<int> destID = new List<int>();
    }
}
