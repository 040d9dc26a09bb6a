/*
 * Declares async service contracts for map box items, device statistics, server session state,
 * device registration, key data extraction, files, notifications, XML user data, pull-mode
 * synchronization, licences and the caller's view bag. They share no state. TVTStateManager,
 * SynchronizationService and ViewBagService are the shown implementations of ITVTStateManager,
 * ISynchronizationService and IViewBagService. Three of the contracts declare no members.
 */
using BraraLinCommonFiles.Models.Users;
using Microsoft.AspNetCore.Http;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Services.Interfaces
{
    public interface IMapBoxService
    {
        Task<List<mapBoxItem>> GetMapBoxItemsAsync(string param);
        Task<mapBoxItem?> GetMapBoxItemByIdAsync(int id);
        Task<int> CreateMapBoxItemAsync(mapBoxItem item);
        Task<bool> UpdateMapBoxItemAsync(mapBoxItem item);
        Task<bool> DeleteMapBoxItemAsync(int id);
        Task<List<mapBoxMTItem>> GetMapBoxMTItemsAsync(string param);
        Task<mapBoxMTItem?> GetMapBoxMTItemByIdAsync(int id);
        Task<int> CreateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> UpdateMapBoxMTItemAsync(mapBoxMTItem item);
        Task<bool> DeleteMapBoxMTItemAsync(int id);
    }

    public interface IStatisticsService
    {
        Task<bool> SaveStatisticsAsync(string statistics, int deviceId);
        Task<bool> ProcessStatisticsStringAsync(string statistics, int deviceId);
        Task<object> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate, DateTime? endDate);
        Task<object> GetMediaStatisticsAsync(int mediaId, DateTime? startDate, DateTime? endDate);
    }

    /// <summary>
    /// Connected clients and the database version each master reported.
    /// </summary>
    public interface ITVTStateManager
    {
        /// <summary>
        /// The shown implementation returns its live concurrent dictionary, not a copy, so a caller
        /// that adds or removes entries changes the server's session state directly.
        /// </summary>
        IDictionary<string, ClientState> GetAllSessions();
        /// <summary>
        /// Overwrites any pair stored earlier for the same master, so the last reported device and
        /// version win.
        /// </summary>
        void UpdateMasterDBVersion(int masterId, int deviceId, int version);
        /// <summary>
        /// True once UpdateMasterDBVersion has run for that master; the shown implementation never
        /// removes an entry.
        /// </summary>
        bool MasterDBVersionExists(int masterId);
    }

    public interface IDeviceRegistrationService
    {
        Task<bool> SaveComputerAsync(BraraLinResponseComputersEVW computer);
    }

    public interface IDeviceCryptographicService
    {
        Task<bool> ExtractMatruDataAsync(string keyData, MatruDataResult result);
    }

    public interface IFileService
    {
        Task<bool> ResetServerAsync();
        Task<bool> ResetAllServerAsync();
        Task SaveImageAsync(string source, string destinationPath);
        Task<string> ComputeMD5Async(string path);
        Task SaveBase64FileAsync(string base64, string path);
    }

    public interface INotificationService
    {
        Task SendGeneralCommandAsync(string command);
        Task SaveMessageAcknowledgementAsync(int deviceId, int messageId, int answerId, bool isAnswer);
        Task SavePollDataAsync(string pollData);
        Task SendBookingNotificationsAsync(string notification);
        Task SendEmailNotificationAsync(string login, string password, string to, bool html);
    }

    public interface IXmlDataService
    {
        Task<string> UpdateAttendanceDataAsync(string data, int val2, int matruId, string key);
        Task<string> GetUserInfoAsync(int matruId);
        Task SaveUserStatsAsync(string matruEntry, string key);
        Task<string> UpdateXmlPropertyAsync(string filename, int matruId, string propertyName, string propertyValue);
    }

    public interface ISynchronizationService
    {
        /// <summary>
        /// The shown implementation writes data to pullmode/{name}.txt under the medias folder and
        /// skips names that are empty after sanitizing.
        /// </summary>
        Task RegisterPullModeAsync(string deviceName, string data);
    }

    public interface ILicenseService
    {
        Task LoadLicensesAsync();
    }

    /// <summary>
    /// Declares no members, like ISessionService and IConfigurationService below.
    /// </summary>
    public interface IMediaInfoService
    {
    }

    public interface ISessionService
    {
    }

    public interface IConfigurationService
    {
    }

    /// <summary>
    /// The signed-in caller of the media endpoints, read from the request's token.
    /// </summary>
    public interface IViewBagService
    {
        /// <summary>
        /// Null when the request has no authenticated user; an id claim that is missing or not an
        /// integer gives Id 0.
        /// </summary>
        Task<ViewBag?> GetViewBagAsync(HttpContext httpContext);
    }
}
