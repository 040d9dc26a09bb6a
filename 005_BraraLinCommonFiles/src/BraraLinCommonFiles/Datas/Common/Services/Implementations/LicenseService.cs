/*
 * Holds the licence rows of the Licences table in memory as name and Param1 pairs. Licenses starts
 * empty and changes only when LoadLicensesAsync runs.
 */
using BraraLinCommonFiles.Datas.Common.Services.Interfaces;
using BraraLinCommonFiles.Datas.Configuration.Implementations;
using BraraLinCommonFiles.Datas.Configuration.Interfaces;

namespace BraraLinCommonFiles.Datas.Common.Services.Implementations
{
    /// <summary>
    /// Reloads the licence rows (table Licences) the server holds in memory; it grants nothing itself.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private readonly string _connectionString;

        public LicenseService(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public IReadOnlyList<(string name, string value)> Licenses { get; private set; } = Array.Empty<(string, string)>();

        public async Task LoadLicensesAsync()
        {
            // Each load replaces the whole list, ordered by compteur. A null name or Param1 is
            // read as an empty string, so no pair holds a null.
            Licenses = await SqlHelper.QueryAsync(_connectionString, "SELECT name, Param1 FROM Licences ORDER BY compteur",
                r => (SqlHelper.Get<string>(r, "name") ?? "", SqlHelper.Get<string>(r, "Param1") ?? ""));
        }
    }
}
