using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// State of one connected client; type 3 is a web session.
    /// </summary>
    [Serializable]
    public partial class ClientState
    {
        public int type;
    }
}
