/*
 * Contracts for device and map-request data access, implemented by DeviceRepository and
 * MapBoxRepository. IDeviceRepository reads a Device by key and updates it whole or one field at a
 * time. IMapBoxRepository manages the two kinds of map request.
 */
using BraraLinCommonFiles.Models.Devices;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.DatabasesDevices.Interfaces
{
    public interface IDeviceRepository
    {
        Task<Device?> GetByIdAsync(int id);
        Task UpdateAsync(Device device);
        Task UpdateScheduleLevelAsync(int deviceId, int scheduleLevel, string scheduleLevelText);
        Task UpdateNameAsync(int deviceId, string name);
    }

    public interface IMapBoxRepository
    {
        Task<List<mapBoxItem>> GetMapboxItemsAsync(string param);
        /// <summary>
        /// Inserts return the counter the table assigned; updates and deletes return whether any
        /// row matched.
        /// </summary>
        Task<int> InsertMapboxItemAsync(mapBoxItem item);
        Task<bool> UpdateMapboxItemAsync(mapBoxItem item);
        Task<bool> DeleteMapboxItemAsync(int id);
        Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string param);
        Task<int> InsertMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> DeleteMapBoxMTItemAsync(int id);
    }
}
