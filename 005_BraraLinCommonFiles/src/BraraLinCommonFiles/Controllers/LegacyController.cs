/*
 * Exposes two POST endpoints, /genericMethod and /genericMethod1, and each one dispatches on an
 * integer com code to many small operations. These operations read and write files under the
 * configured BraraLinDir and MediasDir roots, update device, configuration and media records
 * through repositories, send notifications and read shared session state. /genericMethod takes
 * every input from the query string and answers with a BraraLinResponse whose res or error field
 * carries the outcome. /genericMethod1 takes a BraraLinResponseByte1 body and answers with a
 * cleared instance of the same type, moving larger text as the length-prefixed BZip2 payload built
 * by zipString and read back by unzipString. Several cases check paths built from request strings
 * with IsUnderRoot or IsAllowedFilePath before touching files, and any exception inside a dispatch
 * is logged and returned as error text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Dynamic;
using ICSharpCode.SharpZipLib.Zip;
using BraraLinCommonFiles.Datas.DatabasesDevices.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using System.Runtime;
using BraraLinCommonFiles.Datas.Common.Medias.Interfaces;
using QuaviZo.sources;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using System.Linq;
using ICSharpCode.SharpZipLib.BZip2;
using Microsoft.Extensions.Hosting;
using BraraLinCommonFiles.Datas.Common.Utilities;
using BraraLinCommonFiles.Models.Devices;
using BraraLinCommonFiles.Datas.Common.Services;
using Serilog;

namespace BraraLinCommonFiles.Controllers
{
    /// <summary>
    /// The class route would give a /Legacy prefix, but both actions declare routes starting with
    /// "/". Such routes are not combined with the controller route, so the actions are reached at
    /// /genericMethod and /genericMethod1 directly.
    /// </summary>
    [ApiController]
    [Route("[controller]")]
    public class LegacyController : ControllerBase
    {
        private readonly ILogger<LegacyController> _logger;
        /// <summary>
        /// Device records keyed by integer id, used by command 7 of GenericMethod and commands 6, 7
        /// and 39 of GenericMethod1.
        /// </summary>
        private readonly IDeviceRepository _deviceRepository;
        private readonly IDeviceRegistrationService _deviceRegistrationService;
        private readonly IConfigurationRepository _configurationRepository;
        /// <summary>
        /// This field and the next nine are declared nullable, but the constructor throws if any of
        /// them is null. They therefore always hold a value after construction, and the ! operators
        /// used on them later only quiet the compiler's nullability warnings.
        /// </summary>
        private readonly IMediaInfoService? _mediaInfoService;
        private readonly IFileService? _fileService;
        private readonly INotificationService? _notificationService;
        private readonly ISessionService? _sessionService;
        private readonly IConfigurationService? _configService;
        private readonly ISynchronizationService? _synchronizationService;
        private readonly IStatisticsService? _statisticsService;
        private readonly IXmlDataService? _xmlDataService;
        /// <summary>
        /// Shared session and master DB version state, read by commands 10, 33 and 42.
        /// </summary>
        private readonly ITVTStateManager? _stateManager;
        /// <summary>
        /// Supplies BraraLinDir, MediasDir, EhpadPath and EhpadURL, the roots from which the
        /// controller builds most of its file paths.
        /// </summary>
        private readonly IBraraLinConfiguration? _configuration;
        /// <summary>
        /// Decodes the stored configuration key into a MatruDataResult for commands 5 and 10.
        /// </summary>
        private readonly IDeviceCryptographicService _deviceCryptographicService;
        private readonly ILicenseService _licenseService;
        private readonly IMediaInfoRepository _mediaInfoRepository;
        /// <summary>
        /// Backs the map lookups and the cleanup done through HandleMapRequest and
        /// HandleCleanupRequest.
        /// </summary>
        private readonly IMapBoxService _mapBoxService;

        
        public LegacyController(
            ILogger<LegacyController> logger,
            IDeviceRepository deviceRepository,
            IMediaInfoService? mediaInfoService,
            IFileService? fileService,
            INotificationService? notificationService,
            ISessionService? sessionService,
            IConfigurationService? configService,
            ISynchronizationService? synchronizationService,
            IStatisticsService? statisticsService,
            IXmlDataService? xmlDataService,
            ITVTStateManager? stateManager,
            IBraraLinConfiguration? configuration,
            IConfigurationRepository configurationRepository,
            IDeviceCryptographicService deviceCryptographicService,
            IMediaInfoRepository mediaInfoRepository,
            IDeviceRegistrationService deviceRegistrationService,
            IMapBoxService mapBoxService
,
            ILicenseService licenseService)
        {
            // The logger, the device repository and the ten services typed as nullable are each
            // checked here. A missing registration therefore fails when the controller is built
            // rather than inside a later request.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _deviceRepository = deviceRepository ?? throw new ArgumentNullException(nameof(deviceRepository));
            _mediaInfoService = mediaInfoService ?? throw new ArgumentNullException(nameof(mediaInfoService));
            _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
            _notificationService = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            _sessionService = sessionService ?? throw new ArgumentNullException(nameof(sessionService));
            _configService = configService ?? throw new ArgumentNullException(nameof(configService));
            _synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
            _statisticsService = statisticsService ?? throw new ArgumentNullException(nameof(statisticsService));
            _xmlDataService = xmlDataService ?? throw new ArgumentNullException(nameof(xmlDataService));
            _stateManager = stateManager ?? throw new ArgumentNullException(nameof(stateManager));
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // The remaining arguments are stored as received, with no null check. A null one would
            // only show up when a command uses it, and the dispatcher's catch would then return
            // the exception message as the error.
            _configurationRepository = configurationRepository;
            _deviceCryptographicService = deviceCryptographicService;
            _licenseService = licenseService;
            _mediaInfoRepository = mediaInfoRepository;
            _deviceRegistrationService = deviceRegistrationService;
            _mapBoxService = mapBoxService;
        }

        // The folder the devices' uploads land in (commands 6 and 16).
        private string UploadTempDir => Path.Combine(_configuration!.BraraLinDir, "nv", "upload", "braralin", "prive", "temp");

        /// <summary>
        /// Single entry point for the query-string commands: com selects the operation, and each
        /// case gives its own meaning to val1, val2, s1 and s2. One BraraLinResponse is built per
        /// call. Each case sets res on success or error on failure, and cases that set neither
        /// return the response as its constructor left it.
        /// </summary>
        [HttpPost]
        [Route("/genericMethod")]
        public async Task<BraraLinResponse> GenericMethod(
            [FromQuery] int com,
            [FromQuery] int val1,
            [FromQuery] int val2,
            [FromQuery] string s1,
            [FromQuery] string s2)
        {
            // s2 is logged as *** when com is 3, the command that passes s2 to
            // UpdateCompanyNameAndPasswordAsync.
            _logger.LogInformation("GenericMethod appelé avec com={Com}, val1={Val1}, val2={Val2}, s1={S1}, s2={S2}",
                com, val1, val2, s1, com == 3 ? "***" : s2);
                
            BraraLinResponse response = new BraraLinResponse();
            
            // Any exception thrown inside the switch is caught below, so failures come back in
            // response.error instead of propagating out of the action. Examples are a null string
            // reaching Replace or Split, bad Base64 or an unparsable number.
            try
            {
                switch (com)
                {
                    case 1: // RAZServer
                        // Only the bool from the file service decides the reply text; this command
                        // and the next ignore val1, val2, s1 and s2.
                        bool resetResult = await _fileService!.ResetServerAsync();
                        response.res = resetResult ? "OK RAZServer" : "Error resetting server";
                        break;

                    case 2: // RAZAllServer
                        bool resetAllResult = await _fileService!.ResetAllServerAsync();
                        response.res = resetAllResult ? "OK RAZAllServer" : "Error resetting all server";
                        break;
                        
                    case 3: // LoadCompanyNameForConf
                        // val1 picks the configuration row and s1 and s2 are passed in that order.
                        // res is left unset, so success shows only as the absence of an error.
                        await _configurationRepository.UpdateCompanyNameAndPasswordAsync(val1, s1, s2);
                        break;
                        
                    case 4: // UpdateKeyForConf
                        string updateResult = await _configurationRepository.ChangeKeyAsync(val1, s1);
                        response.res = updateResult;
                        break;
                        
                    case 5: // LoadCompanyNameForConf
                    case 9: // LoadCompanyKeyForConf
                        // Commands 5 and 9 read the same stored key for configuration val1.
                        // Command 5 decodes it and returns only the name, while command 9 returns
                        // the stored text unchanged.
                        string keyData = await _configurationRepository.SearchKeyAsync(val1);
                        if (com == 5) // Extraire seulement le nom
                        {
                            MatruDataResult matruResult = new MatruDataResult();
                            // ExtractMatruDataAsync fills matruResult and reports whether decoding
                            // worked. On failure res is set to an empty string and error stays
                            // unset.
                            bool key = await _deviceCryptographicService.ExtractMatruDataAsync(keyData, matruResult);
                            if (key)
                            {
                                response.res = matruResult.Name;

                            }
                            else
                            {
                                response.res = "";
                            }
                        }
                        else // Retourner la clé complète
                        {
                            response.res = keyData;
                        }
                        break;
                    // s1 is converted to the host's path form and joined onto UploadTempDir, and
                    // the whole path is then passed through SanitizeFilename. The reply is "yes"
                    // when that file exists and an empty string otherwise.
                    case 6: // check_file_upload

                        // Chemin du fichier temporaire
                        string tempPath = Path.Join(UploadTempDir, FileUtils.ToSystemPath(s1));
                        tempPath = FileUtils.SanitizeFilename(tempPath);
                        if (System.IO.File.Exists(tempPath))
                        {
                            response.res = "yes";
                        }
                        else
                        {
                            response.res = "";
                        }
                        break;
                    case 7: // loadFtpParameters

                        // The device record is reloaded only when s1 is non-empty and val1 is
                        // nonzero. It is written back only when DeviceInfo differs from s1, so
                        // repeated calls with the same value cause no database update.
                        if (!string.IsNullOrEmpty(s1) && val1 != 0)
                        {
                            //tres special, normalement on charge les informations du PC a la connection, mais ca n'a pas l'air de marcher
                            //pour l'instant je charge les informations a chaque fois (ici)
                            var deviceToUpdate = await _deviceRepository.GetByIdAsync(val1);
                            if (deviceToUpdate != null)
                            {
                                if (deviceToUpdate.DeviceInfo != s1)
                                {
                                    deviceToUpdate.DeviceInfo = s1;
                                    await _deviceRepository.UpdateAsync(deviceToUpdate);
                                }
                            }
                        }




                        // ftpParameters.xml takes precedence, and ftpParametersDefault.xml is read
                        // only when it is absent. If neither file exists, res stays unset and no
                        // error is reported.
                        string ftpParamsPath = Path.Combine(_configuration.BraraLinDir, "nv", "ftpParameters.xml");
                        if (!System.IO.File.Exists(ftpParamsPath))
                        {
                            ftpParamsPath = Path.Combine(_configuration.BraraLinDir, "nv", "ftpParametersDefault.xml");
                        }
                        if (System.IO.File.Exists(ftpParamsPath))
                        {
                            // Lire le fichier (avec lock approprié)
                            string content = await System.IO.File.ReadAllTextAsync(ftpParamsPath);
                            response.res = content;
                        }
                        break;
                        
                    case 8: // saveFtpParameters
                        // An empty s1 is ignored, so this command never writes an empty parameter
                        // file. Otherwise the whole text of s1 replaces ftpParameters.xml before
                        // the general command is sent to the devices.
                        if (!string.IsNullOrEmpty(s1))
                        {
                            string ftppath = Path.Combine(_configuration.BraraLinDir, "nv", "ftpParameters.xml");
                            await System.IO.File.WriteAllTextAsync(ftppath, s1, Encoding.UTF8);
                            // Signaler aux appareils que les paramètres FTP ont changé
                            await _notificationService!.SendGeneralCommandAsync("077¤toto");
                        }
                        break;
                    case 10: // check_w_sessions
                        // The web-session limit is read from Var3 of the decoded key for
                        // configuration val1. If decoding fails, or Var3 is empty or not a number,
                        // the limit stays 0.
                        string web_keyData = await _configurationRepository.SearchKeyAsync(val1);
                        MatruDataResult web_matruResult = new MatruDataResult();
                        bool matruExtracted = await _deviceCryptographicService.ExtractMatruDataAsync(web_keyData, web_matruResult);
                        int maxConnexionsWeb = 0;
                        if (matruExtracted && !string.IsNullOrEmpty(web_matruResult.Var3))
                        {
                            int.TryParse(web_matruResult.Var3, out maxConnexionsWeb);
                        }

                        // val2 == 0 asks whether any web sessions are allowed, and val2 == 1 asks
                        // whether one more is allowed. "2" means yes and an empty string means no.
                        if (val2 == 0)
                        {
                            response.res = maxConnexionsWeb != 0 ? "2" : "";
                        }
                        else if (val2 == 1)
                        {
                            // Counts current sessions whose type is 3 and compares the count with
                            // the limit. With a limit of 5, four open sessions give "2" and five
                            // give "". A limit of 0 always gives "", because no count is below 0.
                            int count = 0;
                            var wState = _stateManager.GetAllSessions();
                            foreach (ClientState cs in wState.Values)
                            {
                                if (cs.type == 3)
                                {
                                    count++;
                                }
                            }
                            response.res = count < maxConnexionsWeb ? "2" : "";
                        }
                        else
                        {
                            response.res = "";//invalid val2
                        }
                        break;
                        
                    case 11: // jj_LoadLocal
                        // A missing jj.xml is reported through error, whereas a missing
                        // plannedCommands.xml in command 14 yields an empty res.
                        string jjPath = Path.Combine(_configuration.BraraLinDir, "nv", "jj.xml");
                        if (System.IO.File.Exists(jjPath))
                        {
                            string content0 = await System.IO.File.ReadAllTextAsync(jjPath);
                            response.res = content0;
                        }
                        else
                        {
                            response.error = "jj.xml doesn't exist";
                        }
                        break;
                        
                    case 12: // jj_SaveLocal
                        // An empty s1 skips the write, so this command never truncates jj.xml to
                        // nothing; otherwise the file is overwritten with s1.
                        if (!string.IsNullOrEmpty(s1))
                        {
                            string jjfile = Path.Combine(_configuration.BraraLinDir, "nv", "jj.xml");
                            await System.IO.File.WriteAllTextAsync(jjfile, s1, Encoding.UTF8);
                        }
                        break;
                        
                    case 14: // loadServerCommands
                        string planPath = Path.Combine(_configuration.BraraLinDir, "nv", "plannedCommands.xml");
                        if (System.IO.File.Exists(planPath))
                        {
                            string plans = await System.IO.File.ReadAllTextAsync(planPath);
                            response.res = plans;
                        }
                        else
                        {
                            response.res = "";
                        }
                        break;
                    case 16: // downloadLog
                        // val2 is zero-padded to six digits. With val1 = 7 and val2 = 42, the
                        // upload log_7_000042.zip is looked for in UploadTempDir and, if present,
                        // moved to MediasDir/logfiles/Player-PCs/7/log_000042.zip. Nothing is
                        // reported when the upload is absent.
                        string logsuffix = string.Format("{0:D6}", val2);
                        string logName = $"log_{val1}_{logsuffix}.zip";
                        string lpath = Path.Combine(UploadTempDir, logName);
                        if (System.IO.File.Exists(lpath))
                        {
                            string logDir = Path.Combine(_configuration.MediasDir, "logfiles", "Player-PCs", val1.ToString());
                            Directory.CreateDirectory(logDir);
                            string destPath = Path.Combine(logDir, "log_" + logsuffix + ".zip");
                            // The copy overwrites any earlier archive with the same name. The
                            // upload is deleted only after the copy succeeds, so a failed copy
                            // leaves it in place for another attempt.
                            System.IO.File.Copy(lpath, destPath, true);
                            System.IO.File.Delete(lpath);
                        }
                        break;
                        
                    // s2 names the screenshot, with every ':' replaced by '_', and the result goes
                    // under MediasDir/Screens. s1 says where the picture comes from: either a
                    // video path whose prepared thumbnail is copied, or a value handed to
                    // SaveImageAsync.
                    case 17: // saveMediaScreenshot
                             // SaveMediaScreenshot method
                        string imageName = s2.Replace(":", "_");
                        string tempFile = Path.Combine(_configuration.MediasDir, "Screens", imageName);
                        tempFile = FileUtils.SanitizeFilename(tempFile);
                        Directory.CreateDirectory(Path.GetDirectoryName(tempFile));

                        // A source under c:\braralin\videos is not read directly; it is mapped to
                        // a thumbnail prepared under MediasDir. For
                        // c:\braralin\videos\ws1\sub\clip.mp4 the remainder is ws1\sub\clip.mp4,
                        // which gives workspace ws1\sub, vd clip and extension mp4. The file
                        // looked for is then MediasDir/videos/ws1\sub/temp/clip_mp4.jpg.
                        if (s1.StartsWith(@"c:\braralin\videos", StringComparison.OrdinalIgnoreCase))
                        {
                            const string targetDossier = @"c:\braralin\videos\";
                            string reste = s1.Substring(targetDossier.Length);

                            int lastSlash = reste.LastIndexOf('\\');
                            // A remainder with no backslash, or a file name with no dot, ends the
                            // command without copying anything, leaving both res and error unset.
                            if (lastSlash == -1) break;

                            string workspace = reste.Substring(0, lastSlash);
                            string fileName = reste.Substring(lastSlash + 1);
                            int lastDot = fileName.LastIndexOf('.');
                            if (lastDot == -1) break;

                            string vd = fileName.Substring(0, lastDot);
                            string extension = fileName.Substring(lastDot + 1);

                            // Chemin du fichier temporaire
                            string tempJpgPath = Path.Combine(_configuration.MediasDir, "videos", workspace, "temp", vd + "_" + extension + ".jpg");

                            // If the thumbnail has not been produced yet, nothing is copied and no
                            // error is returned.
                            if (!System.IO.File.Exists(tempJpgPath))
                                break;

                            System.IO.File.Copy(tempJpgPath, tempFile, true);
                            // The backup root is MediasDir with "bis" appended to its last
                            // segment, so it is a sibling folder: /srv/medias becomes
                            // /srv/mediasbis. When that folder does not exist, this branch stops
                            // after the main copy.
                            string backupFolder = Path.Combine(_configuration.MediasDir+"bis");
                            if (!Directory.Exists(backupFolder))
                                break;

                            string destinationPath = Path.Combine(backupFolder, "Screens", imageName);
                            destinationPath = FileUtils.SanitizeFilename(destinationPath);
                            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            System.IO.File.Copy(tempJpgPath, destinationPath, true);
                        }

                        else
                        {
                            // Any other s1 is passed to SaveImageAsync once for the main copy, and
                            // again for the backup when the sibling folder exists. The backup is
                            // therefore a second save from s1, not a copy of the first saved file.
                            await _fileService.SaveImageAsync(s1, tempFile);

                            string backupFolder = Path.Combine(_configuration.MediasDir + "bis");
                            if (Directory.Exists(backupFolder))
                            {
                                string destinationPath = Path.Combine(backupFolder, "Screens", imageName);
                                destinationPath = FileUtils.SanitizeFilename(destinationPath);
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                await _fileService.SaveImageAsync(s1, destinationPath);
                            }
                        }
                        break;
                        
                    case 18: // copy_file
                        // Returns the text of a file under BraraLinDir, MediasDir or MediasDir's
                        // "bis" sibling. A path outside those roots, a missing file or an empty s1
                        // gives an empty res and no error.
                        if (!string.IsNullOrEmpty(s1) && IsAllowedFilePath(s1) && System.IO.File.Exists(s1))
                        {
                            string filecontent = await System.IO.File.ReadAllTextAsync(s1);
                            response.res = filecontent;
                        }
                        else
                        {
                            response.res = "";
                        }
                        break;

                    case 19: // create_file
                        // Needs a non-empty path and non-empty content, and the path must pass the
                        // same root check as command 18. The parent folder is created first and
                        // any existing file is overwritten with s2 as UTF-8.
                        if (!string.IsNullOrEmpty(s1) && !string.IsNullOrEmpty(s2) && IsAllowedFilePath(s1))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(s1));
                            await System.IO.File.WriteAllTextAsync(s1, s2, Encoding.UTF8);
                        }
                        break;
                        
                    case 20: // SendGeneralCommand
                        await _notificationService!.SendGeneralCommandAsync(s1);
                        break;
                        
                    case 21: // SaveStatistics - legacy mode
                        // Commands 21 and 35 make the same SaveStatisticsAsync call and differ
                        // only in the reply text.
                        await _statisticsService!.SaveStatisticsAsync(s1, val1);
                        response.res = "yes21";
                        break;
                        
                    case 22: // Filemd5
                        // s1 is handed to the file service as given, and the hash string it
                        // returns becomes res.
                        string md5 = await _fileService.ComputeMD5Async(s1);
                        response.res = md5;
                        break;
                        
                    case 23: // FileSize
                        // res holds the file length in bytes as decimal text; a missing file sets
                        // error instead.
                        FileInfo fileInfo = new FileInfo(s1);
                        if (fileInfo.Exists)
                        {
                            response.res = fileInfo.Length.ToString();
                        }
                        else
                        {
                            response.error = "File " + s1 + " doesn't exist";
                        }
                        break;
                        
                    case 24: // PushModeDevice
                        // s1 and s2 are passed in order, and "ok" is returned whenever the call
                        // completes without throwing.
                        await _synchronizationService.RegisterPullModeAsync(s1, s2);
                        response.res = "ok";
                        break;
                    case 25: // loadDeviceParameters
                        // val2 selects the per-device file {val2}.xml. When that file is absent, a
                        // newly constructed TVTDevicesParameters is serialized, so the caller
                        // still receives an XML document with default values. If serialization
                        // fails, SerializeObject returns null and res stays null.
                        string paramsPath = Path.Combine(_configuration.MediasDir, "prive", "devicesParameters", $"{val2}.xml");
                        if (System.IO.File.Exists(paramsPath))
                        {
                            string paramsXml = await System.IO.File.ReadAllTextAsync(paramsPath);
                            response.res = paramsXml;
                        }
                        else
                        {
                            // Default content
                            TVTDevicesParameters tvtdp = new TVTDevicesParameters();
                            response.res = SerializeObject(tvtdp);
                        }
                        break;
                        
                    case 27: // updateMessageAcknowledged
                    case 28: // updateMessageAnswer
                        // One call serves both commands: the flag is true for an answer (28) and
                        // false for an acknowledgement (27). An empty or non-numeric s1 leaves the
                        // message id at 0.
                        bool isAnswer = (com == 28);
                        int id = 0;
                        if (!string.IsNullOrEmpty(s1))
                        {
                            int.TryParse(s1, out id);
                        }
                        
                        // Call method to update message acknowledgment/answer
                        await _notificationService!.SaveMessageAcknowledgementAsync(val1, val2, id, isAnswer);
                        break;
                        
                    case 29: // ClientLog
                        // Replies "1" without storing anything from the request.
                        response.res = "1";
                        break;
                        
                    case 30: // SavePollData
                        // Nothing is saved and res stays unset when s1 is empty; "yes30" is set
                        // only after SavePollDataAsync completes.
                        if (!string.IsNullOrEmpty(s1))
                        {
                            //note : for performance issue, no validation is done on consistency of data inside s1
                            await _notificationService!.SavePollDataAsync(s1);
                            response.res = "yes30";
                        }
                        break;
                        
                    case 31: // ReloadLicenses
                        await _licenseService.LoadLicensesAsync();
                        response.res = "ok";
                        break;
                        
                    case 32: // GetDirectoryStructure
                        string basePath;
                        string externalURL;
                        // val1 == 0 selects EhpadPath and EhpadURL when each is configured. Any
                        // other val1, or an empty setting, falls back to MediasDir and an empty
                        // URL. The root and URL are chosen independently, so a configured
                        // EhpadPath with no EhpadURL gives that root with an empty URL.
                        if (val1 == 0 && !string.IsNullOrEmpty(_configuration.EhpadPath))
                        {
                            basePath = _configuration.EhpadPath;
                        }
                        else
                        {
                            basePath = _configuration.MediasDir;
                        }
                        if (val1 == 0 && !string.IsNullOrEmpty(_configuration.EhpadURL))
                        {
                            externalURL = _configuration.EhpadURL;
                        }
                        else
                        {
                            externalURL = "";
                        }

                        xmlDir storedXmlDir = new xmlDir();
                        storedXmlDir.mainHttpURL = externalURL;
                        // s1 is a folder relative to the chosen root. IsUnderRoot rejects a value
                        // that resolves outside that root, such as ../other, before any listing
                        // happens.
                        storedXmlDir.physicalDir = Path.Combine(basePath, s1);
                        if (!IsUnderRoot(storedXmlDir.physicalDir, basePath))
                        {
                            response.error = "Invalid path";
                            break;
                        }

                        // Listing errors, such as a missing folder, are logged and swallowed. The
                        // reply then still carries the xmlDir with whatever was collected before
                        // the failure. SerializationUtils is called directly below rather than
                        // through the local wrapper, so a serialization failure reaches the outer
                        // catch and fills error.
                        try
                        {
                            // Get all subdirectories (equivalent to xmlDir.dirs)
                            foreach (string subdir in Directory.GetDirectories(storedXmlDir.physicalDir))
                            {
                                string subdirName = Path.GetFileName(subdir);
                                // The folder filter is the same as in GetDirectoryListing: the
                                // exact names temp, IDs and RECYCLER, plus any name starting with
                                // pattern, prive, trans, logfiles, pullmode or temp. All these
                                // tests ignore case. Only the immediate subfolder names are
                                // returned, not their contents.
                                bool shouldIncludeDir = true;

                                // Filter system and special directories
                                if (subdirName.Equals("temp", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.Equals("IDs", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.Equals("RECYCLER", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("pattern", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("prive", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("trans", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("logfiles", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("pullmode", StringComparison.OrdinalIgnoreCase) ||
                                    subdirName.StartsWith("temp", StringComparison.OrdinalIgnoreCase))
                                {
                                    shouldIncludeDir = false;
                                }

                                if (shouldIncludeDir)
                                {
                                    storedXmlDir.dirs.Add(subdirName);
                                }
                            }

                            // Get all files (equivalent to xmlDir.files)
                            foreach (string file in Directory.GetFiles(storedXmlDir.physicalDir))
                            {
                                string fileName = Path.GetFileName(file);

                                // Files are dropped by exact name (thumbs.db, .DS_Store, .index)
                                // or by extension (.idx, .srt, or anything starting with .cos).
                                // Names containing "_temp." are also dropped, and that test is
                                // case-sensitive while the others ignore case.
                                bool shouldIncludeFile = true;

                                // Filter system, temp and special files
                                if (fileName.Equals("thumbs.db", StringComparison.OrdinalIgnoreCase) ||
                                    fileName.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase) ||
                                    fileName.Equals(".index", StringComparison.OrdinalIgnoreCase) ||
                                    fileName.Contains("_temp.") ||
                                    Path.GetExtension(file).Equals(".idx", StringComparison.OrdinalIgnoreCase) ||
                                    Path.GetExtension(file).Equals(".srt", StringComparison.OrdinalIgnoreCase) ||
                                    Path.GetExtension(file).StartsWith(".cos", StringComparison.OrdinalIgnoreCase))
                                {
                                    shouldIncludeFile = false;
                                }

                                if (shouldIncludeFile)
                                {
                                    storedXmlDir.files.Add(fileName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error getting directory structure for {Path}", s1);
                        }

                        // Serialize the object to XML and return
                        response.res = SerializationUtils.SerializeObject(storedXmlDir);
                        break;
                    case 33: // SessionCount
                        // Counts every tracked session whatever its type, unlike command 10, which
                        // counts only type 3.
                        int cout = _stateManager.GetAllSessions().Count;
                        response.res = cout.ToString();
                        break;
                        
                    case 34: // CloudLicenseRequest
                        // The last hyphen-separated group of a new GUID, its final 12 hex digits,
                        // becomes the job id. The same id names both licence_{id}.xml and
                        // answer_{id}.xml, which links the request to the reply this command waits
                        // for. The variable imageName is reused to hold it.
                        Guid guid = Guid.NewGuid();
                        imageName = guid.ToString();//utilisation temporaire pour pas avoir a rajouter de variable
                        int lastIndex = imageName.LastIndexOf('-');
                        if (lastIndex!=-1)
                        {
                            imageName = imageName.Substring(lastIndex + 1); // Retourne "402b3149082c"

                            string configFile = Path.Combine(new string[] { _configuration.BraraLinDir, "prive", "dotNET", "QuaviZoScanner", "jobs", "licence_" + imageName + ".xml" });

                            // Create request XML
                            var request = new GeneralParams();
                            request.command1 = s1; // BraraLinCloudLicValue
                            string xmlText = SerializationUtils.SerializeObject(request);

                            // The jobs folder is not created here, so it must already exist.
                            // Otherwise WriteAllTextAsync throws and the outer catch returns the
                            // message as error.
                            await System.IO.File.WriteAllTextAsync(configFile, xmlText, Encoding.UTF8);
                            _logger.LogInformation("Cloud license request written to {ConfigFile}", configFile);

                            string answerFile = Path.Combine(new string[] { _configuration.BraraLinDir, "prive", "dotNET", "QuaviZoScanner", "jobs", "answer_" + imageName + ".xml" });

                            String sLicence = "";
                            int attempt = 0;
                            // Polls up to 100 times with a 100 ms pause between checks, so the
                            // call waits roughly ten seconds before giving up with an empty res.
                            // The first answer file seen is read once. An answer that deserializes
                            // to null also leaves res empty.
                            while (attempt < 100)
                            {
                                if (System.IO.File.Exists(answerFile))
                                {
                                    // Lire le fichier et désérialiser
                                    string content = await System.IO.File.ReadAllTextAsync(answerFile);
                                    GeneralParams response2 = await SerializationUtils.DeserializeObjectAsync<GeneralParams>(content);

                                    if (response2 == null)
                                        break;

                                    // In the reply, command2 carries the licence text, mirroring
                                    // command1, which carried s1 in the request.
                                    sLicence = response2.command2;
                                    break;
                                }

                                // Attendre 100ms avant de réessayer
                                await Task.Delay(100);
                                attempt++;
                            }

                            response.res = sLicence;
                        }
                        break;
                        
                    case 35: // SendStats
                        await _statisticsService!.SaveStatisticsAsync(s1, val1);
                        response.res = "ok";
                        break;
                        
                    case 36: // SendBookingNotifications
                        // res is left unset; completion shows only as the absence of an error.
                        await _notificationService!.SendBookingNotificationsAsync(s1);
                        break;
                        
                    case 37: // ModifyKeyXML
                        // val1 selects ID{val1}.xml under MediasDir/misc/keys. Command 37
                        // overwrites it with s1, creating the folder if needed, and command 38
                        // reads it back or reports the full missing path in error.
                        string keyPath = Path.Combine(_configuration.MediasDir, "misc", "keys", $"ID{val1}.xml");
                        Directory.CreateDirectory(Path.GetDirectoryName(keyPath));
                        await System.IO.File.WriteAllTextAsync(keyPath, s1, Encoding.UTF8);
                        break;
                        
                    case 38: // GetKeyXML
                        string readKeyPath = Path.Combine(_configuration.MediasDir, "misc", "keys", $"ID{val1}.xml");
                        if (System.IO.File.Exists(readKeyPath))
                        {
                            string keyContent = await System.IO.File.ReadAllTextAsync(readKeyPath);
                            response.res = keyContent;
                        }
                        else
                        {
                            response.error = "Error genericMethod3: file " + readKeyPath + " is not present";
                        }
                        break;
                        
                    case 39: // checkEmailValidity
                        // s1 carries two values separated by '¤'. With fewer than two parts
                        // nothing is sent and res stays unset, and any parts after the second are
                        // ignored. val1 == 1 becomes the final boolean argument.
                        string[] credentials = s1.Split('¤');
                        if (credentials.Length > 1)
                        {
                            await _notificationService!.SendEmailNotificationAsync(
                                credentials[0], 
                                credentials[1], 
                                s2, 
                                val1 == 1);
                            
                            response.res = "ok";
                        }
                        break;
                        
                    case 41: // readIPXBConfigFile
                        // Reads the IPX800 config.xml as text; when it is missing, the full path
                        // is returned in error.
                        string ipx800config = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTBooking", "IPX800", "config.xml");
                        if (System.IO.File.Exists(ipx800config))
                        {
                            string configContent = await System.IO.File.ReadAllTextAsync(ipx800config);
                            response.res = configContent;
                        }
                        else
                        {
                            response.error = "Error genericMethod41: file " + ipx800config + " is not present";
                        }
                        break;

                    case 42: // checkDBversion
                        // s1 must be an integer, because Int32.Parse throws on anything else and
                        // the outer catch then returns the message. After the update the reply is
                        // "1" if the state manager holds a master DB version for val1, and "2"
                        // otherwise.
                        _stateManager.UpdateMasterDBVersion(val1, val2, Int32.Parse(s1));
                        response.res = _stateManager.MasterDBVersionExists(val1) ? "1" : "2";
                        break;
                        
                    case 43: // mapbox
                        _logger.LogInformation("received mapbox command val1="+val1.ToString()+" val2="+val2.ToString()+" s1="+s1);
                        // val1 0 looks up or requests a map for s1, with val2 as the map type.
                        // val1 1 deletes the stored map items. Any other val1 leaves res unset.
                        switch (val1)
                        {
                            case 0:
                                // HandleMapRequest method
                                string mapRes=  await HandleMapRequest(s1, val2);
                                response.res = mapRes;
                                break;

                            case 1:
                                // HandleCleanupRequest method
                                await HandleCleanupRequest();
                                response.res = "ok";
                                break;
                        }
                        break;
                    case 44: // cloudSync
                        // Only the TVTCloud:Medias/ and TVTCloud:/Medias/ forms are mapped, by
                        // cutting their 16 or 17 characters. For TVTCloud:Medias/videos/a%20b.mp4
                        // the rest, videos/a%20b.mp4, goes through ToSystemPath, has %20 turned
                        // into a space and is combined with MediasDir. %20 is the only escape
                        // decoded.
                        if (s1.StartsWith("TVTCloud:", StringComparison.OrdinalIgnoreCase))
                        {
                            string source = "";
                            if (s1.StartsWith("TVTCloud:Medias/", StringComparison.InvariantCultureIgnoreCase))
                            {
                                source = Path.Combine(_configuration.MediasDir, FileUtils.ToSystemPath(s1.Substring(16)).Replace("%20", " "));
                            }
                            else if (s1.StartsWith("TVTCloud:/Medias/", StringComparison.InvariantCultureIgnoreCase))
                            {
                                source = Path.Combine(_configuration.MediasDir, FileUtils.ToSystemPath(s1.Substring(17)).Replace("%20", " "));
                            }
                            source = FileUtils.SanitizeFilename(source);
                            if (!string.IsNullOrEmpty(source) && System.IO.File.Exists(source))
                            {
                                // The copy goes into the "bis" sibling under the file name alone,
                                // so source subfolders are not reproduced and a later file with
                                // the same name replaces an earlier one.
                                string destination = Path.Combine(_configuration.MediasDir + "bis", Path.GetFileName(source));
                                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                                System.IO.File.Copy(source, destination, true);
                            }
                        }
                        break;
                        
                    case 45: // insertMediaInfo
                        // Create BraraLinResponseMediasInfoEVW object
                        var mediaInfo = new QuaviZo.sources.BraraLinResponseMediasInfoEVW
                        {
                            idTVT = val1,
                            maxCount = val2,
                            startD = DateTime.Now
                        };

                        // startD uses the server's local time. A null or empty s1 or s2 leaves
                        // filename or param1 at its default instead of storing an empty string.
                        if (s1!=null && s1 !="")
                        {
                            mediaInfo.filename = s1;
                        }

                        if (s2 != null && s2 != "")
                        {
                            mediaInfo.param1 = s2;
                        }
                        // Insert the object into database
                        await _mediaInfoRepository.InsertMediaInfoAsync(mediaInfo);
                        response.res = "ok";
                        break;
                        
                    case 46: // updateAttendanceData
                        // The arguments reach the service in the order s1, val2, val1, s2.
                        string updateResl = await _xmlDataService.UpdateAttendanceDataAsync(s1, val2, val1, s2);
                        response.res = updateResl;
                        break;
                        
                    case 47: // getUserInfo
                        // GetUserInfo(int matruID)
                        string userInfo = await _xmlDataService.GetUserInfoAsync(val1);
                        response.res = userInfo;
                        break;
                        
                    case 48: // setUserStats
                        // SaveUserStats(string matruEntry, string skey)
                        await _xmlDataService.SaveUserStatsAsync(s1, s2);
                        break;
                        
                    case 49: // updateXMLproperty
                        // UpdateXmlProperty(string filename, int matruId, string propertyName, string propertyValue)
                        string[] parameters = s2.Split('¤');
                        // s2 must split on '¤' into exactly two parts, the property name and its
                        // value, for example "color¤red". No separator or more than one gives the
                        // error "Invalid property format".
                        if (parameters.Length == 2)
                        {
                            string propRes = await _xmlDataService.UpdateXmlPropertyAsync(s1, val1, parameters[0], parameters[1]);
                            response.res = propRes;
                        }
                        else
                        {
                            response.error = "Invalid property format";
                        }
                        break;
                        
                    case 50: // uploadCosXml_B64
                        string xmlPath = Path.Combine(_configuration.MediasDir, "videos", s1);
                        // s1 is relative to MediasDir/videos. After sanitizing, IsUnderRoot
                        // rejects any result that resolves outside that folder.
                        xmlPath = FileUtils.SanitizeFilename(xmlPath);
                        if (!IsUnderRoot(xmlPath, Path.Combine(_configuration.MediasDir, "videos")))
                        {
                            response.error = "Invalid path";
                            break;
                        }
                        string fileExtension = Path.GetExtension(xmlPath);

                        // Only .xml targets are written, in any letter case. s2 is Base64 and is
                        // stored as raw bytes, and invalid Base64 throws a FormatException that
                        // the outer catch reports.
                        if (fileExtension.ToLower() == ".xml")
                        {
                            // S'assurer que le répertoire existe
                            Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));

                            // Récupérer les données binaires
                            byte[] fileData = Convert.FromBase64String(s2);

                            // Écrire directement le fichier
                            await System.IO.File.WriteAllBytesAsync(xmlPath, fileData);

                            // Création d'un fichier d'indication
                            string taskName = DateTime.Now.Ticks.ToString();
                            // The job file is named after the current tick count and placed in
                            // QuaviZoScanner/mustExecuteTasks. It holds var1 = 5 and the sanitized
                            // relative path that was just written.
                            string jobFilePath = Path.Combine(new string[] {
                                _configuration.BraraLinDir,
                                "prive", "dotnet", "QuaviZoScanner", "mustExecuteTasks", taskName + ".xml" });
                            Directory.CreateDirectory(Path.GetDirectoryName(jobFilePath));

                            GeneralParams request = new GeneralParams
                            {
                                var1 = 5,
                                command1 = FileUtils.SanitizeFilename(s1)
                            };

                            string xmlText = SerializeObject(request);
                            await System.IO.File.WriteAllTextAsync(jobFilePath, xmlText, Encoding.UTF8);

                            response.res = "OK";
                        }
                        else {
                            response.res = "not .xml";
                        }
                        break;
                    // Unknown codes, including the gaps 13, 15, 26 and 40, return an error that
                    // names the code.
                    default:
                        response.error = $"Cas non supporté: {com}";
                        break;
                }
            }
            catch (Exception ex)
            {
                // ex.Message is returned as error, and the response may already carry fields set
                // by the failing case before it threw.
                _logger.LogError(ex, "Erreur dans GenericMethod cas {Com}: {Message}", com, ex.Message);
                response.error = ex.Message;
            }
            
            return response;
        }
        /// <summary>
        /// Returns a TVTCloud URL for the map PNG of mapParam, or an "Error: ..." text while the
        /// map is not ready; only the first matching item is used. An existing item whose PNG is
        /// missing is updated through the service and reported as not ready. An unknown mapParam
        /// creates an item whose param2 is a new GUID, the future PNG name, and is also reported as
        /// not ready.
        /// </summary>
        async Task<string> HandleMapRequest(string mapParam, int mapType)
        {
            var existingItems = await _mapBoxService.GetMapBoxItemsAsync(mapParam);
            if (existingItems.Count>0)
            {
                // Cas 1: MapBox item existe déjà
                var item = existingItems[0];
                string response = "TVTCloud:/Medias/misc/mapbox/" + item.param2 + ".png";
                _logger.LogInformation("mapbox item allready existing id=" + item.counter.ToString() + " point=" + item.param1);
                // Vérifier si le fichier temporaire existe
                string tempFile = Path.Combine(_configuration.MediasDir, "misc", "mapbox", item.param2 + ".png");
                tempFile = FileUtils.SanitizeFilename(tempFile);
                if (!System.IO.File.Exists(tempFile))
                {
                    _logger.LogWarning("Map file does not exist: {TempFile}", tempFile);
                    await _mapBoxService.UpdateMapBoxItemAsync(item);

                    return "Error: Map not ready";
                }

                // Vérifier s'il faut mettre à jour la date "last"
                if ((DateTime.Now.Subtract(item.asked).TotalHours) > 12)
                {
                     await _mapBoxService.UpdateMapBoxItemAsync(item);
                    _logger.LogInformation("mapbox must update element (asked)");
                }

                return response;
            }
            else
            {
                _logger.LogWarning("HandleMapRequest does not exist: {mapParam}", mapParam);
                // Cas 2: MapBox item n'existe pas - créer un nouveau
                var newMapType = new mapBoxItem
                {
                    type = mapType,
                    param1 = mapParam,
                    param2 = Guid.NewGuid().ToString(),
                    asked = DateTime.Now,
                    last = DateTime.Now
                };

                string response = "TVTCloud:/Medias/misc/mapbox/" + newMapType.param2 + ".png";

                // Ajouter une entrée dans la base de données
                await _mapBoxService.CreateMapBoxItemAsync(newMapType);

                return "Error: New map, not ready";
            }
        }
        /// <summary>
        /// Deletes each item returned for an empty filter, one call per counter. The empty string
        /// it returns is not used, since command 43 replies "ok" itself.
        /// </summary>
        async Task<string> HandleCleanupRequest()
        {
            // Récupérer tous les items MapBox
            List<mapBoxItem> items = await _mapBoxService.GetMapBoxItemsAsync("");

            foreach (var item in items)
            {
                await _mapBoxService.DeleteMapBoxItemAsync(item.counter);
            }
            return "";
        }
        /// <summary>
        /// Body-based counterpart of GenericMethod: com selects the operation, and the posted
        /// BraraLinResponseByte1 supplies v1, s1 to s3 and a compressed res as each case needs. The
        /// reply is a separate instance, so nothing from the request is echoed back unless a case
        /// copies it.
        /// </summary>
        [HttpPost]
        [Route("/genericMethod1")]
        public async Task<BraraLinResponseByte1> GenericMethod1(
            [FromQuery] int com,
            [FromBody] BraraLinResponseByte1 tvts)
        {
            _logger.LogInformation("GenericMethod1 appelé avec com={Com}", com);
            
            BraraLinResponseByte1 response = new BraraLinResponseByte1();
            // Clears every reply field before the switch, so any field a case does not set returns
            // null, zero or the fixed placeholder date.
            InitBraraLinResponseByte1(ref response);
            try
            {
                switch (com)
                {
                    case 1: // saveComputer - enregistrement des ordinateurs
                        // tvts.res is the compressed XML of a BraraLinResponseComputersEVW. A
                        // missing, empty or undecodable payload makes unzipString return null,
                        // which ends the command with no error.
                        string res = unzipString(tvts.res);
                        if (res==null)
                        {
                            break;
                        }
                        var request = new BraraLinResponseComputersEVW();
                        
                        // Désérialiser l'objet depuis le XML
                        request = (BraraLinResponseComputersEVW)DeserializeObjectString(res, request);
                        // A parse failure does not produce null: DeserializeObjectString hands
                        // back the empty instance it was given, and that instance goes on to
                        // SaveComputerAsync.
                        if (request == null)
                        {
                            _logger.LogInformation("genericMethod1 case 1 gp = null!!!");
                            break;
                        }
                        // Only a false result is reported, as the error "Failed to save computer";
                        // on success error stays null.
                        bool saveComputer = await _deviceRegistrationService.SaveComputerAsync(request);

                        if (saveComputer)
                        {
                            // Succès - pas d'erreur à signaler
                        }
                        else
                        {
                            response.error = "Failed to save computer";
                            _logger.LogInformation("Error saving computer: " + response.error);
                        }
                        break;

                    case 6: // updateScheduleLevel
                        // s1 is both parsed into the level and passed as text, together with the
                        // device id v1. An empty or non-numeric s1 gives level 0.
                        int scheduleLevel = 0;
                        if (!string.IsNullOrEmpty(tvts.s1))
                        {
                            int.TryParse(tvts.s1, out scheduleLevel);
                        }

                        await _deviceRepository.UpdateScheduleLevelAsync(tvts.v1, scheduleLevel, tvts.s1);
                        break;

                    case 7: // updateComputerName
                        // Renames device v1 to s1; the reply carries no content.
                        await _deviceRepository.UpdateNameAsync(tvts.v1, tvts.s1);
                        break;
                        
                    case 30: // GetDirectoryStructureS1
                        // Lists MediasDir/videos/{s1} recursively after the root check. Paths in
                        // the listing are relative to MediasDir, so they start with videos.
                        // Folders that fail to list are logged inside GetDirectoryListing and are
                        // simply missing from the result.
                        var sb2 = new StringBuilder();
                        string rootPath = Path.Combine(_configuration.MediasDir, "videos", tvts.s1);
                        if (!IsUnderRoot(rootPath, Path.Combine(_configuration.MediasDir, "videos")))
                        {
                            response.error = "Invalid path";
                            break;
                        }
                        try
                        {
                            // Générer la liste des fichiers et dossiers
                            GetDirectoryListing(_configuration.MediasDir, rootPath, sb2);
                            response.res = zipString(sb2.ToString());
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error listing directory {Path}", tvts.s1);
                        }
                        break;
                        
                    case 31: // loadBookingConfiguration
                        // Commands 31 and 32 share this config.xml. Command 31 returns it
                        // compressed, and leaves res null with no error when the file is missing.
                        string bookingConfigPath = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTBooking", "config.xml");
                        if (System.IO.File.Exists(bookingConfigPath))
                        {
                            string configContent = await System.IO.File.ReadAllTextAsync(bookingConfigPath);
                            response.res = zipString(configContent);
                        }
                        break;
                        
                    case 32: // saveBookingConfiguration
                        // Convertir la chaîne compressée en chaîne décompressée
                        if (tvts.res == null)
                        {
                            break;
                        }
                        string cfc1 = unzipString(tvts.res);
                        if (string.IsNullOrEmpty(cfc1))
                        {
                            break;
                        }
                        string doorFilePath = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTBooking", "config.xml");
                        Directory.CreateDirectory(Path.GetDirectoryName(doorFilePath));
                        await System.IO.File.WriteAllTextAsync(doorFilePath, cfc1, Encoding.UTF8);
                        break;
                        
                    case 33: // tvtBookinglog
                        // s3 holds the Base64 log content for device v1, written to log_{v1}.xml
                        // and replacing any earlier log. Decode or write failures are logged here
                        // and are not returned as error.
                        if (string.IsNullOrEmpty(tvts.s3))
                        {
                            break;
                        }
                        try
                        {
                            // Obtenir l'heure actuelle dans le format souhaité
                            string now = DateTime.Now.ToString("HH_mm_ss", CultureInfo.GetCultureInfo("fr-FR"));

                            // Construire le chemin du fichier de log
                            string logFilePath = Path.Combine(_configuration.BraraLinDir, "prive", "dotnet", "TVTBooking", $"log_{tvts.v1}.xml");

                            // Convertir les données Base64 en tableau d'octets
                            byte[] fileData = Convert.FromBase64String(tvts.s3);

                            // Écrire directement le fichier
                            await System.IO.File.WriteAllBytesAsync(logFilePath, fileData);

                            _logger.LogInformation("Log file saved: {Path}", logFilePath);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error saving log file from Base64");
                        }
                        break;
                        
                    case 39: // loadDeviceDetails
                        // A missing device ends the command with res null and no error; otherwise
                        // the whole Device record is serialized to XML and compressed.
                        var deviceResult = await _deviceRepository.GetByIdAsync(tvts.v1);
                        BraraLinCommonFiles.Models.Devices.Device gpDevice = deviceResult;
                        if (gpDevice == null)
                        {
                            break;
                        }
                        response.res = zipString(SerializationUtils.SerializeObject(gpDevice));
                        break;
                        
                    case 40: // loadWebAccessFontFile
                        // Returns the font-face XML compressed, or nothing when the file is
                        // absent.
                        string fontFilePath = Path.Combine(_configuration.MediasDir, "misc", "webaccessFontFiles", "fontface.xml");
                        if (!System.IO.File.Exists(fontFilePath))
                        {
                            break;
                        }
                        string fontContent = await System.IO.File.ReadAllTextAsync(fontFilePath);
                        response.res = zipString(fontContent);
                        break;

                    case 45: // SavePdfFile method
                        // Vérifier que les données sont valides
                        if (!string.IsNullOrEmpty(tvts.s1) && !string.IsNullOrEmpty(tvts.s2))
                        {
                            await _fileService.SaveBase64FileAsync(tvts.s2, tvts.s1);
                            response.s1 = "OK";
                        }
                        else
                        {
                            response.s1 = "Missing parameters";
                        }
                        break;

                    // Cas ignorés sans erreur
                    case 10: // saveComputerRDP
                    case 41: // saveComputerRowVideoSJPEG
                    case 42: // saveComputerRowAudioWaveForm
                        break;

                    // Cas non supportés
                    case 8:  // postComputerMessage
                    case 9:  // postComputerMessage
                    case 34: // endComputerMessage
                    case 35: // appToForeground
                    case 36: // shell
                    case 37: // execute
                    case 38: // publish_syncfile
                    case 43: // loadJSONbooking
                    case 44: // mediacollection
                    default:
                        response.error = $"Cas non supporté: {com}";
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur dans GenericMethod1 cas {Com}: {Message}", com, ex.Message);
                response.error = ex.Message;
            }
            
            return response;
        }
        /// <summary>
        /// Resolves both paths with Path.GetFullPath, which collapses . and .. and makes relative
        /// paths absolute, then gives each exactly one trailing separator. Root /m and path /m2/x
        /// become /m/ and /m2/x/, which fails. /m/a/../b becomes /m/b/, which passes, and the root
        /// itself passes. The comparison ignores case on every platform, and a null or empty
        /// argument returns false.
        /// </summary>
        private bool IsUnderRoot(string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
                return false;
            char[] seps = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullRoot = Path.GetFullPath(root).TrimEnd(seps) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(seps) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// A path passes when it lies within BraraLinDir, MediasDir or MediasDir's "bis" sibling,
        /// each tested with IsUnderRoot.
        /// </summary>
        private bool IsAllowedFilePath(string path)
        {
            return IsUnderRoot(path, _configuration.BraraLinDir) ||
                   IsUnderRoot(path, _configuration.MediasDir) ||
                   IsUnderRoot(path, _configuration.MediasDir + "bis");
        }
        /// <summary>
        /// Resets every field to a known empty value: the strings and res to null, v1 to v8 to 0,
        /// and both dates to the same fixed placeholder.
        /// </summary>
        private void InitBraraLinResponseByte1(ref BraraLinResponseByte1 tvtr)
        {
            tvtr.res = null;
            tvtr.error = null;
            tvtr.s1 = null;
            tvtr.s2 = null;
            tvtr.s3 = null;
            tvtr.s4 = null;
            tvtr.s5 = null;
            tvtr.s6 = null;
            tvtr.s7 = null;
            tvtr.s8 = null;
            tvtr.v1 = 0;
            tvtr.v2 = 0;
            tvtr.v3 = 0;
            tvtr.v4 = 0;
            tvtr.v5 = 0;
            tvtr.v6 = 0;
            tvtr.v7 = 0;
            tvtr.v8 = 0;
            tvtr.d1 = new DateTime(1900, 1, 1);
            tvtr.d2 = new DateTime(1900, 1, 1);
        }
        /// <summary>
        /// Décompresse des données binaires en chaîne de caractères
        /// </summary>
        private string DecompressString(byte[] compressedData)
        {
            // Expects the same layout that CompressString and zipString produce: a 4-byte
            // little-endian Int32 holding the uncompressed byte count, followed by the BZip2
            // stream. Null or empty input returns null, and so does any failure, after logging.
            if (compressedData == null || compressedData.Length == 0)
                return null;

            try
            {
                using (var input = new MemoryStream(compressedData))
                using (var reader = new BinaryReader(input, Encoding.UTF8))
                {
                    // Lire la longueur des données d'origine
                    uint bytesLength = (uint)reader.ReadInt32();

                    // The BZip2 reader starts right after the 4-byte prefix. The buffer is sized
                    // from that prefix, so a header of 5 gives a 5-byte buffer, and one Read call
                    // is made into it before UTF-8 decoding.
                    using (var decompressor = new BZip2InputStream(input))
                    {
                        byte[] decompressed = new byte[bytesLength];
                        decompressor.Read(decompressed, 0, decompressed.Length);
                        return Encoding.UTF8.GetString(decompressed);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la décompression des données");
                return null;
            }
        }

        /// <summary>
        /// Compresse une chaîne de caractères en données binaires
        /// </summary>
        private byte[] CompressString(string data)
        {
            // Null or empty text returns null instead of a compressed empty payload. The prefix is
            // the UTF-8 byte count, not the character count: "é" is one character but two bytes,
            // so its prefix is 2.
            if (string.IsNullOrEmpty(data))
                return null;

            try
            {
                using (var output = new MemoryStream())
                {
                    byte[] bytesData = Encoding.UTF8.GetBytes(data);
                    int bytesLength = bytesData.Length;

                    using (var writer = new BinaryWriter(output, Encoding.UTF8))
                    {
                        writer.Write(bytesLength);

                        // The compressor writes into the same MemoryStream right after the length
                        // prefix. Disposing it before ToArray makes sure the final BZip2 block has
                        // been written.
                        using (var compressor = new BZip2OutputStream(output))
                        {
                            compressor.Write(bytesData, 0, bytesLength);
                            compressor.Flush();
                        }
                    }

                    // MemoryStream.ToArray still works after the stream has been closed, so the
                    // bytes can be taken here even though the inner using blocks may have closed
                    // it.
                    return output.ToArray();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la compression des données");
                return null;
            }
        }
        /// <summary>
        /// Génère une liste récursive des fichiers et dossiers
        /// </summary>
        private void GetDirectoryListing(string rootPath, string currentPath, StringBuilder result)
        {
            // Walks depth first, handling a folder's subfolders before its own files. For each
            // kept file it appends one line: the last-write time in the current culture's format,
            // a comma, then the path relative to rootPath. rootPath must have no trailing
            // separator, because rootPath.Length + 1 skips it: rootPath /m and file
            // /m/videos/a.mp4 give videos/a.mp4. Each call has its own try, so an unreadable
            // folder is logged while its siblings are still listed.
            try
            {
                // Sous-dossiers
                foreach (string subdir in Directory.GetDirectories(currentPath))
                {
                    string subdirName = Path.GetFileName(subdir);
                    // Same folder exclusions as command 32 of GenericMethod. Excluded folders are
                    // not descended into, so nothing beneath them appears.
                    if (!subdirName.Equals("temp", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.Equals("IDs", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.Equals("RECYCLER", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("pattern", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("prive", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("trans", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("logfiles", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("pullmode", StringComparison.OrdinalIgnoreCase) &&
                        !subdirName.StartsWith("temp", StringComparison.OrdinalIgnoreCase))
                    {
                        GetDirectoryListing(rootPath, subdir, result);
                    }
                }

                // Fichiers
                foreach (string file in Directory.GetFiles(currentPath))
                {
                    string fileName = Path.GetFileName(file);
                    // Same file exclusions as command 32 of GenericMethod; "_temp." is matched
                    // case-sensitively, and every other test ignores case.
                    if (!fileName.Equals("thumbs.db", StringComparison.OrdinalIgnoreCase) &&
                        !fileName.Equals(".DS_Store", StringComparison.OrdinalIgnoreCase) &&
                        !fileName.Equals(".index", StringComparison.OrdinalIgnoreCase) &&
                        !fileName.Contains("_temp.") &&
                        !Path.GetExtension(file).Equals(".idx", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).Equals(".srt", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).StartsWith(".cos", StringComparison.OrdinalIgnoreCase))
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        result.AppendLine($"{fileInfo.LastWriteTime},{file.Substring(rootPath.Length + 1)}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting directory listing for {Path}", currentPath);
            }
        }
        /// <summary>
        /// Sérialise un objet en XML
        /// </summary>
        private string SerializeObject(object obj)
        {
            // Returns null instead of throwing when serialization fails, after logging. Callers
            // such as command 25 then return a null res.
            try
            {
                return BraraLinCommonFiles.Datas.Common.Utilities.SerializationUtils.SerializeObject(obj);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erreur lors de la sérialisation de l'objet");
                return null;
            }
        }
        /// <summary>
        /// Builds the payload that unzipString reads: a 4-byte Int32 with the UTF-8 byte count,
        /// then the BZip2-compressed bytes, so "abc" is written as prefix 3 followed by its
        /// compressed block. Null or empty input and any failure return null, which leaves res null
        /// in the reply.
        /// </summary>
        private byte[] zipString(string sBuffer)
        {
            try
            {
                if (string.IsNullOrEmpty(sBuffer))
                {
                    return null;
                }

                using (MemoryStream m = new MemoryStream())
                {
                    // Convertir la chaîne en octets
                    byte[] bytesBuffer = Encoding.UTF8.GetBytes(sBuffer);
                    int bytesLength = bytesBuffer.Length;

                    using (BinaryWriter w = new BinaryWriter(m, Encoding.UTF8))
                    {
                        // Écrire d'abord la taille originale
                        w.Write(bytesLength);

                        using (BZip2OutputStream bz2 = new BZip2OutputStream(m))
                        {
                            // The length prefix has already been written to m, so the compressed
                            // bytes follow it directly in the same stream.
                            bz2.Write(bytesBuffer, 0, bytesLength);
                            bz2.Flush();
                        }
                    }
                    return m.ToArray();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error compressing data");
                return null;
            }
        }

        /// <summary>
        /// Reverses zipString: it reads the length prefix, allocates that many bytes and makes one
        /// Read into them from the BZip2 data that follows. Null or empty input, a truncated prefix
        /// or bad BZip2 data all give null after logging, and the callers treat null as "do
        /// nothing".
        /// </summary>
        private string unzipString(byte[] compbytes)
        {
            try
            {
                if (compbytes == null || compbytes.Length == 0)
                {
                    return null;
                }

                using (MemoryStream m = new MemoryStream(compbytes))
                {
                    using (BinaryReader r = new BinaryReader(m, Encoding.UTF8))
                    {
                        // Lire d'abord la taille originale (4 premiers octets)
                        uint bytesLength = (uint)r.ReadInt32();

                        using (BZip2InputStream bz2 = new BZip2InputStream(m))
                        {
                            byte[] bytesBuffer = new byte[bytesLength];
                            bz2.Read(bytesBuffer, 0, bytesBuffer.Length);

                            // Convertir les octets en chaîne
                            return Encoding.UTF8.GetString(bytesBuffer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error decompressing data");
                return null;
            }
        }
        /// <summary>
        /// GetBytes returns only the encoded characters with no byte-order mark, so the
        /// XmlSerializer sees the XML text alone.
        /// </summary>
        private byte[] StringToUTF8ByteArray(string pXmlString)
        {
            // Create an instance of the UTF8Encoding class.
            UTF8Encoding encoding = new UTF8Encoding();

            // Use the encoding object to serialize into a byte array.
            byte[] byteArray = encoding.GetBytes(pXmlString);

            return byteArray;
        }
        /// <summary>
        /// filename holds the XML text to parse, and the serializer is built for pObject's runtime
        /// type. On any exception the pObject passed in is returned, so a failed parse hands the
        /// caller's own instance back instead of null.
        /// </summary>
        private object DeserializeObjectString(string filename, object pObject)
        {
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(pObject.GetType());
                MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(filename));
                return xmlSerializer.Deserialize(memoryStream);
            }
            catch (Exception)
            {
                return pObject;
            }
        }
    }
}
