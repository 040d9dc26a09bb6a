/*
 * Maps the SQL tables Computers, mapBoxItem and mapBoxMTItem to objects through SqlHelper. Each
 * class reads its connection string from IBraraLinConfiguration once, in its constructor.
 * DeviceRepository reads a row by its compteur key into a Device and writes it back either whole
 * or one column at a time. SaveComputerAsync copies chosen public fields of a
 * BraraLinResponseComputersEVW by reflection, trying an UPDATE first and an INSERT only when the
 * UPDATE changed nothing. MapBoxRepository lists, inserts, updates and deletes both kinds of map
 * request. It returns new keys from SCOPE_IDENTITY and reports success as an affected count above
 * zero.
 */
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.DatabasesDevices.Interfaces;
using BraraLinCommonFiles.Models.Devices;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.DatabasesDevices.Implementations
{
    /// <summary>
    /// Player devices, table Computers as the structure update makes it (key compteur, Param1 holds what the device
    /// reports of itself). A computer is saved into the columns of that table named as BraraLinResponseComputersEVW's fields.
    /// </summary>
    public class DeviceRepository : IDeviceRepository, IDeviceRegistrationService
    {
        /// <summary>
        /// Each name must be both a column of Computers and a public field of
        /// BraraLinResponseComputersEVW with exactly that casing. GetField matches case-sensitively
        /// and its null result is dereferenced, so a name with no such field throws
        /// NullReferenceException. The array's order sets the order of the SET list and of the
        /// INSERT columns.
        /// </summary>
        private static readonly string[] ComputerColumns =
        {
            "level", "type", "PCName", "machineCode", "MAC"
        };

        /// <summary>
        /// Read once in the constructor; every query of the class opens with it.
        /// </summary>
        private readonly string _connectionString;

        public DeviceRepository(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public async Task<Device?> GetByIdAsync(int id)
        {
            // Filters on the key compteur and returns the first mapped row, or null when none
            // matches. Column Level fills Level, Param1 fills DeviceInfo, and string columns read
            // as null become empty strings.
            var list = await SqlHelper.QueryAsync(_connectionString,
                "SELECT compteur, PCName, machineCode, type, Level, Param1 FROM Computers WHERE compteur=@id",
                r => new Device
                {
                    Id = SqlHelper.Get<int>(r, "compteur"),
                    PCName = SqlHelper.Get<string>(r, "PCName") ?? "",
                    MachineCode = SqlHelper.Get<string>(r, "machineCode") ?? "",
                    Type = SqlHelper.Get<int>(r, "type"),
                    Level = SqlHelper.Get<int>(r, "Level"),
                    DeviceInfo = SqlHelper.Get<string>(r, "Param1") ?? ""
                }, ("@id", id));
            return list.FirstOrDefault();
        }

        public Task UpdateAsync(Device device)
        {
            // Overwrites all five columns from the Device, empty strings included. It returns
            // SqlHelper's task as it is, without looking at how many rows changed.
            return SqlHelper.ExecuteAsync(_connectionString,
                "UPDATE Computers SET PCName=@n, machineCode=@m, type=@t, Level=@l, Param1=@i WHERE compteur=@id",
                ("@n", device.PCName), ("@m", device.MachineCode), ("@t", device.Type), ("@l", device.Level), ("@i", device.DeviceInfo), ("@id", device.Id));
        }

        /// <summary>
        /// This method and UpdateNameAsync each write one column of the row whose compteur is the
        /// given id and leave the other columns as they are.
        /// </summary>
        public Task UpdateScheduleLevelAsync(int deviceId, int scheduleLevel, string scheduleLevelText)
        {
            return SqlHelper.ExecuteAsync(_connectionString, "UPDATE Computers SET Level=@l WHERE compteur=@id", ("@l", scheduleLevel), ("@id", deviceId));
        }

        public Task UpdateNameAsync(int deviceId, string name)
        {
            return SqlHelper.ExecuteAsync(_connectionString, "UPDATE Computers SET PCName=@n WHERE compteur=@id", ("@n", name), ("@id", deviceId));
        }

        /// <summary>
        /// Writes every field of the computer into its row; a computer without a row yet gets one.
        /// </summary>
        public async Task<bool> SaveComputerAsync(BraraLinResponseComputersEVW computer)
        {
            // A null computer is rejected before any SQL runs.
            if (computer == null)
                return false;
            // Pairs each column with a parameter of the same name that holds the boxed field
            // value, e.g. "machineCode" becomes ("@machineCode", computer.machineCode).
            var values = ComputerColumns.Select(c => ("@" + c, typeof(BraraLinResponseComputersEVW).GetField(c)!.GetValue(computer))).ToList();
            // @id appears only in the UPDATE's WHERE clause; the INSERT receives the same
            // parameter array.
            values.Add(("@id", computer.counterID));
            // Square brackets quote each column so that names such as level and type are read as
            // identifiers. The result is "[level]=@level, [type]=@type, [PCName]=@PCName,
            // [machineCode]=@machineCode, [MAC]=@MAC".
            string set = string.Join(", ", ComputerColumns.Select(c => $"[{c}]=@{c}"));
            int n = await SqlHelper.ExecuteAsync(_connectionString, $"UPDATE Computers SET {set} WHERE compteur=@id", values.ToArray());
            // A count of 0 is taken to mean that no row has compteur equal to counterID. The
            // INSERT writes only the ComputerColumns, so compteur is not set from counterID.
            if (n == 0)
                n = await SqlHelper.ExecuteAsync(_connectionString,
                    $"INSERT INTO Computers ({string.Join(", ", ComputerColumns.Select(c => $"[{c}]"))}) VALUES ({string.Join(", ", ComputerColumns.Select(c => "@" + c))})",
                    values.ToArray());
            // True when either statement reports at least one affected row.
            return n > 0;
        }
    }

    /// <summary>
    /// MapBox map requests, tables mapBoxItem (counter, type, param1 the point, param2 the image name, asked, last)
    /// and mapBoxMTItem (counter, asked, last, always listed whole). An empty param lists every mapBoxItem row.
    /// </summary>
    public class MapBoxRepository : IMapBoxRepository
    {
        private readonly string _connectionString;

        public MapBoxRepository(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public Task<List<mapBoxItem>> GetMapboxItemsAsync(string param)
        {
            // A null param is sent as an empty string, so it also lists every row. Rows come back
            // in counter order.
            return SqlHelper.QueryAsync(_connectionString, "SELECT * FROM mapBoxItem WHERE @p = '' OR param1 = @p ORDER BY counter",
                r => new mapBoxItem
                {
                    counter = SqlHelper.Get<int>(r, "counter"),
                    type = SqlHelper.Get<int>(r, "type"),
                    param1 = SqlHelper.Get<string>(r, "param1") ?? "",
                    param2 = SqlHelper.Get<string>(r, "param2") ?? "",
                    asked = SqlHelper.Get<DateTime>(r, "asked"),
                    last = SqlHelper.Get<DateTime>(r, "last")
                }, ("@p", param ?? ""));
        }

        public async Task<int> InsertMapboxItemAsync(mapBoxItem item)
        {
            // One batch inserts the row and selects SCOPE_IDENTITY cast to int, which is the
            // counter the table gave the row. item.counter is neither sent nor set, so the caller
            // must use the returned value.
            return Convert.ToInt32(await SqlHelper.ScalarAsync(_connectionString,
                "INSERT INTO mapBoxItem (type, param1, param2, asked, last) VALUES (@t, @p1, @p2, @a, @l); SELECT CAST(SCOPE_IDENTITY() AS INT);",
                ("@t", item.type), ("@p1", item.param1), ("@p2", item.param2), ("@a", item.asked), ("@l", item.last)));
        }

        public async Task<bool> UpdateMapboxItemAsync(mapBoxItem item)
        {
            // True only when at least one row with counter item.counter is affected; Delete below
            // likewise returns false for an unknown counter.
            return await SqlHelper.ExecuteAsync(_connectionString,
                "UPDATE mapBoxItem SET type=@t, param1=@p1, param2=@p2, asked=@a, last=@l WHERE counter=@c",
                ("@t", item.type), ("@p1", item.param1), ("@p2", item.param2), ("@a", item.asked), ("@l", item.last), ("@c", item.counter)) > 0;
        }

        public async Task<bool> DeleteMapboxItemAsync(int id)
        {
            return await SqlHelper.ExecuteAsync(_connectionString, "DELETE FROM mapBoxItem WHERE counter=@c", ("@c", id)) > 0;
        }

        public Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string param)
        {
            return SqlHelper.QueryAsync(_connectionString, "SELECT * FROM mapBoxMTItem ORDER BY counter",
                r => new mapBoxMTItem
                {
                    counter = SqlHelper.Get<int>(r, "counter"),
                    asked = SqlHelper.Get<DateTime>(r, "asked"),
                    last = SqlHelper.Get<DateTime>(r, "last")
                });
        }

        public async Task<int> InsertMapBoxMTItemAsync(mapBoxMTItem item)
        {
            return Convert.ToInt32(await SqlHelper.ScalarAsync(_connectionString,
                "INSERT INTO mapBoxMTItem (asked, last) VALUES (@a, @l); SELECT CAST(SCOPE_IDENTITY() AS INT);", ("@a", item.asked), ("@l", item.last)));
        }

        public async Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item)
        {
            return await SqlHelper.ExecuteAsync(_connectionString, "UPDATE mapBoxMTItem SET asked=@a, last=@l WHERE counter=@c",
                ("@a", item.asked), ("@l", item.last), ("@c", item.counter)) > 0;
        }

        public async Task<bool> DeleteMapBoxMTItemAsync(int id)
        {
            return await SqlHelper.ExecuteAsync(_connectionString, "DELETE FROM mapBoxMTItem WHERE counter=@c", ("@c", id)) > 0;
        }
    }
}
