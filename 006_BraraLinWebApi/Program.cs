/*
 * Configures and starts the web host. It fills the global QuaviZo configuration from the content
 * root and the BraraLin:MediasURL setting, then sets up JSON, JWT bearer authentication and
 * Swagger. It registers the data and service classes, nearly all per request scope. Once the app
 * is built, it runs and awaits the database structure update in a scope of its own, so that step
 * finishes before the middleware is added and the host starts listening.
 */
using System.Text;
using BraraLinCommonFiles.Datas.Common.Medias.Implementations;
using BraraLinCommonFiles.Datas.Common.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Implementations;
using BraraLinCommonFiles.Datas.Common.Middleware.Medias.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Implementations;
using BraraLinCommonFiles.Datas.Common.Services.Implementations.RecordSet;
using BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS;
using BraraLinCommonFiles.Datas.Common.Services.Implementations.RSS.Pipeline.Steps;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Common.Services.Interfaces.RSS;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Recordset.Implementations;
using BraraLinCommonFiles.Datas.Databases.Recordset.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Scheduling.Implementations;
using BraraLinCommonFiles.Datas.Databases.Scheduling.Interfaces;
using BraraLinCommonFiles.Datas.Databases.Users.Implementations;
using BraraLinCommonFiles.Datas.Databases.Users.Interfaces;
using BraraLinCommonFiles.Datas.DatabasesDevices.Implementations;
using BraraLinCommonFiles.Datas.DatabasesDevices.Interfaces;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;
using TelsaRa.Extensions;

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;

// Settings: appsettings.json, section "BraraLin", connection string "BraraLin", section "Jwt".
AppConfig.Configuration = new QuaviZo.sources.configuration
{
    applicationDir = builder.Environment.ContentRootPath,
    mediasURL = builder.Configuration["BraraLin:MediasURL"] ?? ""
};
// One instance serves the whole process. Scoped repositories such as DeviceRepository and
// MapBoxRepository read their connection string from it in their constructors.
services.AddSingleton<IBraraLinConfiguration, BraraLinConfiguration>();

// The QuaviZo data classes are public fields, exchanged under their own names.
services.AddControllers().AddJsonOptions(o =>
{
    // System.Text.Json skips public fields unless IncludeFields is set, and ASP.NET Core
    // camel-cases names by default. With these two settings a field such as counterID travels as
    // "counterID" in both directions.
    o.JsonSerializerOptions.IncludeFields = true;
    o.JsonSerializerOptions.PropertyNamingPolicy = null;
});

var jwt = builder.Configuration.GetSection("Jwt");
services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    // Tokens are checked against Jwt:Issuer, Jwt:Audience and a symmetric signing key built from
    // the UTF-8 bytes of Jwt:Key.
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidIssuer = jwt["Issuer"],
        ValidAudience = jwt["Audience"],
        IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"] ?? ""))
    };
});
services.AddAuthorization();

services.AddEndpointsApiExplorer();
services.AddSwaggerGen(c =>
{
    c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "BraraLin Web API", Version = "v1" });
    c.OperationFilter<FileResultContentTypeOperationFilter>();
    c.OperationFilter<ServerSpecificOperationFilter>();
    c.DocumentFilter<HideTagsDocumentFilter>();
    c.DocumentFilter<MediaEndpointFilter>();
    c.DocumentFilter<HideSchemaDocumentFilter>();
});

// The first call registers IHttpClientFactory. The second registers RssDownloadService as a typed
// client, so it is resolved as transient and its constructor receives an HttpClient made by the
// factory.
services.AddHttpClient();
services.AddHttpClient<IRssDownloadService, RssDownloadService>();

// Database structure, configuration and scheduling
services.AddScoped<IUpdateDatabaseStructure, UpdateDatabaseStructure>();
services.AddScoped<ILogsRepository, LogsRepository>();
services.AddScoped<IConfigurationRepository, ConfigurationRepository>();
services.AddScoped<IScheduleLevelRepository, ScheduleLevelRepository>();
services.AddScoped<ISchedulingServices, SchedulingServices>();

// LegacyController and StatisticsController
services.AddScoped<DeviceRepository>();
// Both interfaces forward to the one scoped DeviceRepository, so within a request they resolve to
// the same object. Two separate AddScoped<Interface, DeviceRepository> calls would build one
// instance per interface.
services.AddScoped<IDeviceRepository>(sp => sp.GetRequiredService<DeviceRepository>());
services.AddScoped<IDeviceRegistrationService>(sp => sp.GetRequiredService<DeviceRepository>());
services.AddScoped<IMapBoxRepository, MapBoxRepository>();
services.AddScoped<IMapBoxService, MapBoxService>();
services.AddScoped<IStatisticsService, StatisticsService>();
// One of the two explicit singletons: a single TVTStateManager serves every request for the
// process lifetime. It therefore cannot take any of the scoped services as constructor
// dependencies.
services.AddSingleton<ITVTStateManager, TVTStateManager>();
services.AddScoped<IDeviceCryptographicService, DeviceCryptographicService>();
services.AddScoped<IFileService, FileService>();
services.AddScoped<INotificationService, NotificationService>();
services.AddScoped<IXmlDataService, XmlDataService>();
services.AddScoped<ISynchronizationService, SynchronizationService>();
services.AddScoped<ILicenseService, LicenseService>();
services.AddScoped<IMediaInfoRepository, MediaInfoRepository>();
services.AddScoped<IMediaInfoService, MediaInfoService>();
services.AddScoped<ISessionService, SessionService>();
services.AddScoped<IConfigurationService, ConfigurationService>();

// Media controllers
services.AddScoped<IViewBagService, ViewBagService>();
services.AddScoped<IMediaService, MediaService>();
services.AddScoped<IMediaUploadService, MediaUploadService>();

// Record sets and their cache
services.AddScoped<IRecordsetCacheRepository, RecordsetCacheRepository>();
services.AddScoped<IRecordsetMediaRepository, RecordsetMediaRepository>();
services.AddScoped<IRecordSetCacheService, RecordSetCacheService>();
services.AddScoped<IRecordSetProcessorService, RecordSetProcessorService>();
services.AddScoped<IRecordSetPathService, RecordSetPathService>();
services.AddScoped<IRssImageExtractor, RssImageExtractor>();
services.AddScoped<IRecordSetAdministrationService, ImprovedRecordSetAdministrationService>();
services.AddScoped<IMediaCacheService, MediaCacheService>();
services.AddScoped<ICacheMonitoringService, CacheMonitoringService>();
services.AddScoped<IMetadataMigrationService, MetadataMigrationService>();

// RSS services and the orchestrator's pipeline steps
services.AddScoped<IRssTransformService, RssTransformService>();
services.AddScoped<IRssValidationService, RssValidationService>();
services.AddScoped<IRssPersistenceService, RssPersistenceService>();
services.AddScoped<IRssOrchestrator, SecureRssOrchestratorV2>();
// The pipeline steps are registered under their own class types, so they are requested by concrete
// type and get one instance per scope.
services.AddScoped<SecurityValidationStep>();
services.AddScoped<MappingDetectionStep>();
services.AddScoped<PluginApplicationStep>();
services.AddScoped<TransformationStep>();
services.AddScoped<HtmlSanitizationStep>();
services.AddScoped<MediaProcessingStep>();
services.AddScoped<PersistenceStep>();
services.ConfigureSecurityWithHtmlSanitizer();

// The service collection cannot be changed after this point.
var app = builder.Build();

// Brings the SQL Server schema up to date; without a reachable server it logs the error and the program goes on.
using (var scope = app.Services.CreateScope())
{
    // IUpdateDatabaseStructure is scoped, so it is taken from a created scope rather than the root
    // provider, and the scope disposes its services when the block ends. A null result means the
    // update succeeded; any other string is the error text, and it only leads to a warning.
    string error = await scope.ServiceProvider.GetRequiredService<IUpdateDatabaseStructure>().UpdateDatabaseDefinitionSQLAsync();
    if (error != null)
        app.Logger.LogWarning("Database structure not updated: {Error}", error);
}

// The record set pages link to /BraraLinWebApi/Media/download/...; the routes answer with and without that base.
app.UsePathBase("/BraraLinWebApi");
// Authentication runs before authorization so that the user from the bearer token is known when
// authorization requirements are checked.
app.UseAuthentication();
app.UseAuthorization();
// Swagger JSON and its UI are added without any environment condition.
app.UseSwagger();
app.UseSwaggerUI();
app.MapControllers();
// Blocks until the host shuts down.
app.Run();

public partial class Program { }
