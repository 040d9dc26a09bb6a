using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Server settings shared by the web programs: where the application lives and the public medias URL.
    /// </summary>
    [Serializable]
    public partial class configuration
    {
        public string applicationDir = "";
        public string mediasURL = "";
    }
}
