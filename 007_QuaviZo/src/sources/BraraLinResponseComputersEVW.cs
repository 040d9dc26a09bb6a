/*
 * One player row of table Computers, filled by getComputersSQL and written back by
 * saveComputerSQL, which finds each column's value through reflection by field name, so renaming a
 * field breaks the update.
 */
using System;

namespace QuaviZo.sources
{
    /// <summary>
    /// One player PC (device) as the everyWhere server stores it.
    /// </summary>
    [Serializable]
    public partial class BraraLinResponseComputersEVW
    {
        /// <summary>
        /// The row key: saveComputerSQL uses it only in its WHERE clause and never writes it, and
        /// getComputersSQL filters on it.
        /// </summary>
        public int counterID;
        public int level;
        public int type;
        public string PCName = "";
        public string Description = "";
        public string machineCode = "";
        public string MAC = "";
        public string IP = "";
        public string ipLocal = "";
        public int MaintenanceType;
        public string MaintenanceName = "";
        public string MaintenanceLogin = "";
        public string MaintenancePassword = "";
        public int RDPWidth;
        public int RDPHeight;
        public int doNotSendAlarm;
        public int picture;
        public int freeSpace;
        public string Kasa1 = "";
        public string Kasa2 = "";
        public string Kasa3 = "";
        public string var0 = "";
        public string var1 = "";
        public string var2 = "";
        public string S1 = "";
    }
}
