using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using QuaviZo.sources;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    // Stand-ins (README "BraraLin web API"): the device messaging, mail, licence-key and attendance
    // back ends these services reach are not part of this repository. They let the commands run,
    // log what was asked, and never grant anything.

    /// <summary>
    /// Stand-in: licence keys are not read here, so no key yields a company name or a number of web sessions.
    /// </summary>
    public class DeviceCryptographicService : IDeviceCryptographicService
    {
        public Task<bool> ExtractMatruDataAsync(string keyData, MatruDataResult result) => Task.FromResult(false);
    }

    /// <summary>
    /// Stand-in for the device messaging and mail back end: commands, acknowledgements, polls and mails are logged.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly ILogger<NotificationService> _logger;

        public NotificationService(ILogger<NotificationService> logger)
        {
            _logger = logger;
        }

        public Task SendGeneralCommandAsync(string command)
        {
            _logger.LogInformation("General command for the devices: {Command}", command);
            return Task.CompletedTask;
        }

        public Task SaveMessageAcknowledgementAsync(int deviceId, int messageId, int answerId, bool isAnswer)
        {
            _logger.LogInformation("Message {MessageId} {Kind} by device {DeviceId} ({AnswerId})", messageId, isAnswer ? "answered" : "acknowledged", deviceId, answerId);
            return Task.CompletedTask;
        }

        public Task SavePollDataAsync(string pollData)
        {
            _logger.LogInformation("Poll data: {PollData}", pollData);
            return Task.CompletedTask;
        }

        public Task SendBookingNotificationsAsync(string notification)
        {
            _logger.LogInformation("Booking notification: {Notification}", notification);
            return Task.CompletedTask;
        }

        public Task SendEmailNotificationAsync(string login, string password, string to, bool html)
        {
            _logger.LogInformation("E-mail check for {Login} to {To} not sent: no mail server", login, to);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Stand-in for the attendance (matru) data back end: nothing is stored, reads answer empty.
    /// </summary>
    public class XmlDataService : IXmlDataService
    {
        public Task<string> UpdateAttendanceDataAsync(string data, int val2, int matruId, string key) => Task.FromResult("");

        public Task<string> GetUserInfoAsync(int matruId) => Task.FromResult("");

        public Task SaveUserStatsAsync(string matruEntry, string key) => Task.CompletedTask;

        public Task<string> UpdateXmlPropertyAsync(string filename, int matruId, string propertyName, string propertyValue) => Task.FromResult("");
    }

    /// <summary>
    /// Injected into LegacyController, which calls none of their members.
    /// </summary>
    public class MediaInfoService : IMediaInfoService
    {
    }

    public class SessionService : ISessionService
    {
    }

    public class ConfigurationService : IConfigurationService
    {
    }
}
