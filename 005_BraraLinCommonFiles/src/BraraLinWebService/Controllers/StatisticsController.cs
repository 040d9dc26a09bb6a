/*
 * Exposes four HTTP endpoints under api/Statistics that check their query parameters, pass the
 * work to IStatisticsService and turn its answer into a status code. The two POST routes take a
 * device id and a raw statistics string from the query and map a true result to 200 and a false
 * one to 500. The two GET routes read statistics by device or by media id, with an optional date
 * range, and return whatever the service gives back as 200. Each action logs its call and converts
 * any exception into a 500 whose body carries the exception message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;

namespace BraraLinWebService.Controllers
{
    /// <summary>
    /// With ApiController, a query value that cannot bind to its parameter type, such as
    /// deviceId=abc, is answered with 400 before the action runs; the route template resolves to
    /// api/Statistics.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class StatisticsController : ControllerBase
    {
        private readonly ILogger<StatisticsController> _logger;
        private readonly IStatisticsService _statisticsService;
        private readonly ITVTStateManager _stateManager;

        /// <summary>
        /// All three dependencies are required and checked eagerly, so a missing registration fails
        /// when the controller is built rather than on first use.
        /// </summary>
        public StatisticsController(
            ILogger<StatisticsController> logger, 
            IStatisticsService statisticsService,
            ITVTStateManager stateManager)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _statisticsService = statisticsService ?? throw new ArgumentNullException(nameof(statisticsService));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
        }

        /// <summary>
        /// Sauvegarde les statistiques d'un appareil
        /// </summary>
        /// <param name="deviceId">Identifiant de l'appareil</param>
        /// <param name="statistics">Données statistiques</param>
        /// <returns>Résultat de l'opération</returns>
        [HttpPost("saveStatistics")]
        public async Task<IActionResult> SaveStatistics([FromQuery] int deviceId, [FromQuery] string statistics)
        {
            // A missing deviceId binds to the int default 0 and is rejected here along with
            // negatives; a whitespace-only statistics string passes because only null and empty
            // are refused.
            if (deviceId <= 0 || string.IsNullOrEmpty(statistics))
            {
                // The rejected statistics value is written to the log as received.
                _logger.LogWarning("Invalid parameters for saveStatistics: deviceId={DeviceId}, statistics={Statistics}", deviceId, statistics);
                return BadRequest("Invalid parameters. DeviceId and statistics are required.");
            }

            try
            {
                _logger.LogInformation("Saving statistics for device {DeviceId}", deviceId);
                
                // The service takes the statistics string first and the device id second, the
                // reverse of the query parameter order.
                var result = await _statisticsService.SaveStatisticsAsync(statistics, deviceId);
                
                if (result)
                {
                    return Ok(new { success = true, message = "Statistics saved successfully" });
                }
                else
                {
                    // A false result from the service is reported as 500 with its own message, so
                    // a caller can tell a refused save from a thrown error.
                    return StatusCode(500, new { success = false, message = "Failed to save statistics" });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error saving statistics for device {DeviceId}", deviceId);
                // The error field exposes the exception message to the caller in addition to the
                // logged exception.
                return StatusCode(500, new { success = false, message = "An error occurred while saving statistics", error = ex.Message });
            }
        }

        /// <summary>
        /// Traite les statistiques d'un appareil et les sauvegarde
        /// </summary>
        /// <param name="deviceId">Identifiant de l'appareil</param>
        /// <param name="statistics">Données statistiques</param>
        /// <returns>Résultat de l'opération</returns>
        [HttpPost("processStats")]
        public async Task<IActionResult> ProcessStats([FromQuery] int deviceId, [FromQuery] string statistics)
        {
            // Applies the same rules as SaveStatistics: deviceId must be at least 1 and statistics
            // must be non-empty.
            if (deviceId <= 0 || string.IsNullOrEmpty(statistics))
            {
                _logger.LogWarning("Invalid parameters for processStats: deviceId={DeviceId}, statistics={Statistics}", deviceId, statistics);
                return BadRequest("Invalid parameters. DeviceId and statistics are required.");
            }

            try
            {
                _logger.LogInformation("Processing statistics for device {DeviceId}", deviceId);
                
                // Same flow as SaveStatistics, but the string goes to ProcessStatisticsStringAsync
                // instead of SaveStatisticsAsync.
                var result = await _statisticsService.ProcessStatisticsStringAsync(statistics, deviceId);
                
                if (result)
                {
                    return Ok(new { success = true, message = "Statistics processed successfully" });
                }
                else
                {
                    return StatusCode(500, new { success = false, message = "Failed to process statistics" });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error processing statistics for device {DeviceId}", deviceId);
                return StatusCode(500, new { success = false, message = "An error occurred while processing statistics", error = ex.Message });
            }
        }

        /// <summary>
        /// Récupère les statistiques d'un appareil
        /// </summary>
        /// <param name="deviceId">Identifiant de l'appareil</param>
        /// <param name="startDate">Date de début (optionnelle)</param>
        /// <param name="endDate">Date de fin (optionnelle)</param>
        /// <returns>Liste des statistiques</returns>
        [HttpGet("getDeviceStatistics")]
        public async Task<IActionResult> GetDeviceStatistics(
            [FromQuery] int deviceId, 
            [FromQuery] DateTime? startDate = null, 
            [FromQuery] DateTime? endDate = null)
        {
            // Only the id is checked; the dates are passed to the service as given, so a startDate
            // later than endDate is not rejected here.
            if (deviceId <= 0)
            {
                _logger.LogWarning("Invalid deviceId parameter for getDeviceStatistics: {DeviceId}", deviceId);
                return BadRequest("Invalid deviceId parameter. DeviceId must be greater than 0.");
            }

            try
            {
                _logger.LogInformation("Getting statistics for device {DeviceId}", deviceId);
                
                // Either date may be null and is forwarded unchanged.
                var statistics = await _statisticsService.GetDeviceStatisticsAsync(deviceId, startDate, endDate);
                
                // The service result is returned as the 200 body without any wrapping, unlike the
                // POST routes, which return a success object.
                return Ok(statistics);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting statistics for device {DeviceId}", deviceId);
                return StatusCode(500, new { success = false, message = "An error occurred while retrieving statistics", error = ex.Message });
            }
        }

        /// <summary>
        /// Récupère les statistiques d'un média
        /// </summary>
        /// <param name="mediaId">Identifiant du média</param>
        /// <param name="startDate">Date de début (optionnelle)</param>
        /// <param name="endDate">Date de fin (optionnelle)</param>
        /// <returns>Liste des statistiques</returns>
        [HttpGet("getMediaStatistics")]
        public async Task<IActionResult> GetMediaStatistics(
            [FromQuery] int mediaId, 
            [FromQuery] DateTime? startDate = null, 
            [FromQuery] DateTime? endDate = null)
        {
            // Same check as GetDeviceStatistics, applied to mediaId: 0, negative or missing values
            // get 400.
            if (mediaId <= 0)
            {
                _logger.LogWarning("Invalid mediaId parameter for getMediaStatistics: {MediaId}", mediaId);
                return BadRequest("Invalid mediaId parameter. MediaId must be greater than 0.");
            }

            try
            {
                _logger.LogInformation("Getting statistics for media {MediaId}", mediaId);
                
                // The dates follow the same pass-through rule as in GetDeviceStatistics.
                var statistics = await _statisticsService.GetMediaStatisticsAsync(mediaId, startDate, endDate);
                
                return Ok(statistics);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting statistics for media {MediaId}", mediaId);
                // Uses the same error body shape as the other actions, with success false and the
                // exception message.
                return StatusCode(500, new { success = false, message = "An error occurred while retrieving statistics", error = ex.Message });
            }
        }
    }
}
