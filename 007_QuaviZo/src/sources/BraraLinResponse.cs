using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Answer of the everyWhere server's /genericMethod: res carries the result, error the failure text.
    /// </summary>
    [Serializable]
    public partial class BraraLinResponse
    {
        public string res;
        public string error;
    }
}
