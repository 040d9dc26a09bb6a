/*
 * Records device playback statistics in the logsStats table and reads them back. Each entry is
 * stored with the device id, the database's current time, the media id parsed from its leading
 * digits, and the text itself cut to 512 characters. A multi-line string is split and saved entry
 * by entry. Reads filter by device or by media, with an optional date range.
 */
using System.Text.RegularExpressions;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Playback statistics sent by the devices, table logsStats: idUser the device, dt the reception time,
    /// compteur1 the media id an entry starts with, Param1 the entry as sent.
    /// </summary>
    public class StatisticsService : IStatisticsService
    {
        private readonly string _connectionString;

        public StatisticsService(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public async Task<bool> SaveStatisticsAsync(string statistics, int deviceId)
        {
            // A null or empty entry writes nothing and returns false.
            if (string.IsNullOrEmpty(statistics))
                return false;
            // The media id is the first run of digits after any leading whitespace. For example, "
            // 42;..." stores 42, and an entry that starts with a non-digit stores 0.
            var mediaId = Regex.Match(statistics, @"^\s*(\d+)");
            await SqlHelper.ExecuteAsync(_connectionString,
                "INSERT INTO logsStats (idUser, dt, compteur1, Param1) VALUES (@d, GETDATE(), @m, @s)",
                ("@d", deviceId), ("@m", mediaId.Success ? int.Parse(mediaId.Groups[1].Value) : 0), ("@s", statistics.Length > 512 ? statistics.Substring(0, 512) : statistics));
            return true;
        }

        /// <summary>
        /// A string of several entries, one a line: each is saved on its own.
        /// </summary>
        public async Task<bool> ProcessStatisticsStringAsync(string statistics, int deviceId)
        {
            // Splitting on '\n' and trimming also removes '\r', so "12;a\r\n\r\n13;b" gives two
            // entries. A null string gives none.
            var entries = (statistics ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var entry in entries)
                await SaveStatisticsAsync(entry, deviceId);
            // The result is true whenever at least one entry was found, whatever each save
            // returned.
            return entries.Length > 0;
        }

        public async Task<object> GetDeviceStatisticsAsync(int deviceId, DateTime? startDate, DateTime? endDate)
        {
            return await Read("idUser", deviceId, startDate, endDate);
        }

        public async Task<object> GetMediaStatisticsAsync(int mediaId, DateTime? startDate, DateTime? endDate)
        {
            return await Read("compteur1", mediaId, startDate, endDate);
        }

        private Task<List<object>> Read(string column, int id, DateTime? startDate, DateTime? endDate)
        {
            // The column is interpolated and comes only from the two callers, idUser or compteur1.
            // A null start or end date turns that bound off through the IS NULL test.
            return SqlHelper.QueryAsync<object>(_connectionString,
                $"SELECT idUser, dt, compteur1, Param1 FROM logsStats WHERE {column}=@id AND (@s IS NULL OR dt >= @s) AND (@e IS NULL OR dt <= @e) ORDER BY dt",
                r => new
                {
                    deviceId = SqlHelper.Get<int>(r, "idUser"),
                    date = SqlHelper.Get<DateTime>(r, "dt"),
                    mediaId = SqlHelper.Get<int>(r, "compteur1"),
                    entry = SqlHelper.Get<string>(r, "Param1")
                }, ("@id", id), ("@s", startDate), ("@e", endDate));
        }
    }
}
