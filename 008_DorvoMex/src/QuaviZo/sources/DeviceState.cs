using System;
using System.Xml.Serialization;

namespace QuaviZo.sources
{
    /// <summary>
    /// One row of DeviceStates: a device's last known state. StateData is the XML of Extra, the
    /// device's other values: setting StateData reads Extra from it, UpdateExtraState writes it back.
    /// </summary>
    public class DeviceState
    {
        public int DeviceId;
        public DateTime LastUpdateTime;
        public int CompanyId;
        public string CurrentState;
        public string ErrorState;
        public string DownloadState;
        public DateTime StartTime;
        public ExtraDeviceState Extra = new ExtraDeviceState();
        private string stateData;

        public string StateData
        {
            get { return stateData; }
            set
            {
                stateData = value;
                Extra = xmlSerial.loadFromString<ExtraDeviceState>(value ?? "") ?? new ExtraDeviceState();
            }
        }

        public void UpdateExtraState()
        {
            stateData = xmlSerial.saveToString(Extra ?? new ExtraDeviceState());
        }
    }

    /// <summary>The values of a device kept in DeviceStates.StateData (root element ExtraDeviceState).</summary>
    public class ExtraDeviceState
    {
        public int DeviceType;
        public int scheduleLevel;
        public int RoomId;
        public int NotificationStatus;
        public string PendingCommand = "";
        public DateTime CommandTime;
    }
}
