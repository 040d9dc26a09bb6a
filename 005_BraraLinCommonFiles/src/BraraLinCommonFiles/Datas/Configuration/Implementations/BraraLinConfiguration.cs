using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using Microsoft.Extensions.Configuration;

namespace BraraLinCommonFiles.Datas.Configuration.Implementations
{
    /// <summary>
    /// Reads the server settings from the program's configuration (appsettings.json, section "BraraLin",
    /// and the connection string "BraraLin").
    /// </summary>
    public class BraraLinConfiguration : IBraraLinConfiguration
    {
        public BraraLinConfiguration(IConfiguration configuration)
        {
            var section = configuration.GetSection("BraraLin");
            ConnectionString = configuration.GetConnectionString("BraraLin") ?? "";
            MediasDir = section["MediasDir"] ?? "";
            BraraLinDir = section["BraraLinDir"] ?? "";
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
