namespace BraraLinCommonFiles.Models.Devices
{
    /// <summary>
    /// A player device (row of table Computers); DeviceInfo is what the device reports of itself.
    /// </summary>
    public class Device
    {
        public int Id { get; set; }
        public string PCName { get; set; } = "";
        public string MachineCode { get; set; } = "";
        public int Type { get; set; }
        public int Level { get; set; }
        public string DeviceInfo { get; set; } = "";
    }
}
