using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One map image asked from MapBox: param1 is the point, param2 the image's file name.
    /// </summary>
    [Serializable]
    public partial class mapBoxItem
    {
        public int counter;
        public int type;
        public string param1 = "";
        public string param2 = "";
        public DateTime asked;
        public DateTime last;
    }
}
