/*
 * Holds an activation flag plus a list of device entries, each an ID and name.
 */
namespace QuaviZo.sources
{
    public class exchangeCacheServer
    {
        public bool activate;
        public System.Collections.Generic.List<exchangeCacheServerElt> elt = [];
    }

    public class exchangeCacheServerElt
    {
        public int deviceID;
        public string deviceName = "";

    }
}
