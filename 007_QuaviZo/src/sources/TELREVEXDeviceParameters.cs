using System.Collections.Generic;

namespace QuaviZo.sources
{
    /// <summary>The players' settings by level (prive\devicesParameters\{level}.xml).</summary>
    public class TELREVEXDevicesParameters
    {
        public List<TELREVEXDeviceParameters> parameters = new List<TELREVEXDeviceParameters>();
    }

    /// <summary>The settings the players of level levelID take when setParam is set.</summary>
    public class TELREVEXDeviceParameters
    {
        public int levelID = 0;
        public bool setParam = false;
        public TELREVEXDeviceParametersForAndroid androidParams = new TELREVEXDeviceParametersForAndroid();
    }

    /// <summary>The settings of an Android player: screenOrientation (2 portrait).</summary>
    public class TELREVEXDeviceParametersForAndroid
    {
        public int screenOrientation = 0;
    }
}
