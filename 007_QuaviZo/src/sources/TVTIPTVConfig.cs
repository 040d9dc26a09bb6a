using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>A channel and radio list imported into the IPTV configuration (DashboardIPTVSettings).</summary>
    public class TVTIPTVConfig
    {
        public List<TVTIPTVChannel> Channels = new List<TVTIPTVChannel>();
        public List<TVTIPTVChannel> Radios = new List<TVTIPTVChannel>();

        public TVTIPTVConfig loadFromString(string xml) { return xmlSerial.loadFromString<TVTIPTVConfig>(xml); }
    }

    public class TVTIPTVChannel
    {
        public string name = "";
        public string uri = "";
        public string logo = "";
        public int number = 0;
    }

    /// <summary>The IPTV settings of a dashboard, kept in its Param2: the IPTV directory (argument 1).</summary>
    public class IPTVDefinition
    {
        public string iptvDirectory = "";

        public string faitArgument()
        {
            return packedArguments.add("", 1, iptvDirectory);
        }
    }
}
