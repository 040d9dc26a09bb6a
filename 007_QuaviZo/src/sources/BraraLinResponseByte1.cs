using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Request and answer of the everyWhere server's /genericMethod1: res carries the zipped payload.
    /// </summary>
    [Serializable]
    public partial class BraraLinResponseByte1
    {
        public byte[] res;
        public string error;
        public string s1;
        public string s2;
        public string s3;
        public string s4;
        public string s5;
        public string s6;
        public string s7;
        public string s8;
        public int v1;
        public int v2;
        public int v3;
        public int v4;
        public int v5;
        public int v6;
        public int v7;
        public int v8;
        public DateTime d1;
        public DateTime d2;
    }
}
