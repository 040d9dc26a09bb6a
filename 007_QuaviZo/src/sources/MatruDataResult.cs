using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Values read from a licence key: the company name and the key's third value (the web sessions allowed).
    /// </summary>
    [Serializable]
    public partial class MatruDataResult
    {
        public string Name = "";
        public string Var3 = "";
    }
}
