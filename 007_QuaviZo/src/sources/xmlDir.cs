using System;
using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>
    /// Listing of one server directory: its sub-directories and files, with the URL they are served under.
    /// </summary>
    [Serializable]
    public partial class xmlDir
    {
        public string mainHttpURL = "";
        public string physicalDir = "";
        public List<string> dirs = new List<string>();
        public List<string> files = new List<string>();
    }
}
