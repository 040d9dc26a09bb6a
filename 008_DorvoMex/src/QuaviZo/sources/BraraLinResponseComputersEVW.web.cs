namespace QuaviZo.sources
{
    /// <summary>
    /// The player's values the web pages show beside the columns: its company, the name of its
    /// level, and the values packed in infos ("the version with arguments") that metArgument reads
    /// and faitArgument writes back.
    /// </summary>
    public partial class BraraLinResponseComputersEVW
    {
        public int company_ID;
        public string infos = "";
        [System.Xml.Serialization.XmlIgnore] public string levelName = "";
        [System.Xml.Serialization.XmlIgnore] public string S2 = "", S3 = "", S4 = "", S5 = "", S6 = "";
        [System.Xml.Serialization.XmlIgnore] public int present, flag1, alarm, licencePb;
        [System.Xml.Serialization.XmlIgnore] public string infoIP = "", lat = "", lon = "", selectedDevices = "";

        /// <summary>Reads the packed values of infos into their fields.</summary>
        public void metArgument()
        {
            S2 = packedArguments.get(infos, 2); S3 = packedArguments.get(infos, 3); S4 = packedArguments.get(infos, 4);
            S5 = packedArguments.get(infos, 5); S6 = packedArguments.get(infos, 6);
            present = packedArguments.getInt(infos, 10); flag1 = packedArguments.getInt(infos, 11);
            alarm = packedArguments.getInt(infos, 12); licencePb = packedArguments.getInt(infos, 13);
            infoIP = packedArguments.get(infos, 20); lat = packedArguments.get(infos, 21); lon = packedArguments.get(infos, 22);
            selectedDevices = packedArguments.get(infos, 23);
        }

        /// <summary>Packs the fields back into infos, before the player is saved.</summary>
        public void faitArgument()
        {
            string s = "";
            s = packedArguments.add(s, 2, S2); s = packedArguments.add(s, 3, S3); s = packedArguments.add(s, 4, S4);
            s = packedArguments.add(s, 5, S5); s = packedArguments.add(s, 6, S6);
            s = packedArguments.add(s, 10, present); s = packedArguments.add(s, 11, flag1);
            s = packedArguments.add(s, 12, alarm); s = packedArguments.add(s, 13, licencePb);
            s = packedArguments.add(s, 20, infoIP); s = packedArguments.add(s, 21, lat); s = packedArguments.add(s, 22, lon);
            s = packedArguments.add(s, 23, selectedDevices);
            infos = s;
        }
    }

    /// <summary>A player's state as the web client lists it: its id and its current state.</summary>
    public class PlayerPCState
    {
        public int id;
        public string state = "";
    }
}
