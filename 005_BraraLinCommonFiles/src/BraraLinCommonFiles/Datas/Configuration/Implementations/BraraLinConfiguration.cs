using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace BraraLinCommonFiles.Datas.Configuration.Implementations
{
    /// <summary>
    /// Reads the server settings from the program's configuration (appsettings.json, section "BraraLin",
    /// and the connection string "BraraLin"); relative folders are taken from the program's content root.
    /// </summary>
    public class BraraLinConfiguration : IBraraLinConfiguration
    {
        public BraraLinConfiguration(IConfiguration configuration, IHostEnvironment environment)
        {
            var section = configuration.GetSection("BraraLin");
            ConnectionString = configuration.GetConnectionString("BraraLin") ?? "";
            string Full(string? path) => string.IsNullOrEmpty(path) ? "" : Path.GetFullPath(path, environment.ContentRootPath);
            MediasDir = Full(section["MediasDir"]);
            BraraLinDir = Full(section["BraraLinDir"]);
            EhpadPath = section["EhpadPath"];
            EhpadURL = section["EhpadURL"];
        }

        public string ConnectionString { get; }
        public string MediasDir { get; }
        public string BraraLinDir { get; }
        public string? EhpadPath { get; }
        public string? EhpadURL { get; }
    }
}
