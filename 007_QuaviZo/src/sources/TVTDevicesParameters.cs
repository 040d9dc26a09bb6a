using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// Parameters of the devices, exchanged as XML (the server sends a default one when none is stored).
    /// </summary>
    [Serializable]
    public partial class TVTDevicesParameters
    {
    }
}
