using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>One player (EveryWhere device) in a list: its id, its computer record and its state.</summary>
    public class everyWhereDatas
    {
        public int id = 0;
        public int state = 0;
        public BraraLinResponseComputersEVW computer = null;
    }

    /// <summary>One player of a planned job's list: its number in the list and its computer record.</summary>
    public class everyWhereDatasIran
    {
        public int id = 0;
        public BraraLinResponseComputersEVW computer = null;
    }

    /// <summary>One planned job in the list: its index in TVT.tvt.list_jobs, its user and its recurrence text.</summary>
    public class everyWherePlannedDatas
    {
        public int i = 0;
        public string user = "";
        public string recurrence = "";

        public string User { get { return user; } set { user = value; } }
    }

    /// <summary>
    /// A command for a domotic server or player through the web socket: com and v2 the command,
    /// module the module it goes to, s1 its data, destID the devices it goes to.
    /// </summary>
    public class commandWS
    {
        public int com = 0;
        public int v2 = 0;
        public int module = 0;
        public string s1 = "";
        public List<int> destID = new List<int>();
    }

    /// <summary>
    /// The state of a device (table DeviceStates). Its extra data (Extra) is stored as XML in
    /// StateData: setting StateData reads Extra from it, UpdateExtraState writes Extra back to it.
    /// </summary>
    public class DeviceState
    {
        public int DeviceId;
        public int CompanyId;
        public DateTime LastUpdateTime;
        public DateTime StartTime;
        public string CurrentState;
        public string ErrorState;
        public string DownloadState;
        public ExtraDeviceState Extra = new ExtraDeviceState();

        private string stateData;

        public string StateData
        {
            get { return stateData; }
            set
            {
                stateData = value;
                Extra = (string.IsNullOrEmpty(value) ? null : xmlSerial.loadFromString<ExtraDeviceState>(value)) ?? new ExtraDeviceState();
            }
        }

        public void UpdateExtraState()
        {
            if (Extra == null) Extra = new ExtraDeviceState();
            stateData = xmlSerial.saveToString(Extra);
        }
    }

    /// <summary>The extra data of a device state (XML root ExtraDeviceState, read by the SQL queries).</summary>
    public class ExtraDeviceState
    {
        public int DeviceType = 0;
        public int RoomId = 0;
        public int scheduleLevel = 0;
        public int NotificationStatus = 0;
        public string PendingCommand = "";
        public DateTime CommandTime;
    }
}
