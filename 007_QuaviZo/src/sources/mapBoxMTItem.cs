using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One MapBox map tile request.
    /// </summary>
    [Serializable]
    public partial class mapBoxMTItem
    {
        public int counter;
        public DateTime asked;
        public DateTime last;
    }
}
