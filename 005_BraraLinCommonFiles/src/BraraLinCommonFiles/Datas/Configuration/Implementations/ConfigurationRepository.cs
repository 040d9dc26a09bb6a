/*
 * Reads and updates the company name, password and key of one Serveurs row selected by compteur.
 * Each method runs one parameterized statement through SqlHelper on the configured connection
 * string.
 */
using BraraLinCommonFiles.Datas.Configuration.Interfaces;
using Microsoft.Data.SqlClient;

namespace BraraLinCommonFiles.Datas.Configuration.Implementations
{
    /// <summary>
    /// Server rows of table Serveurs: Company holds the company name, key1 the licence key, key2 the password.
    /// </summary>
    public class ConfigurationRepository : IConfigurationRepository
    {
        private readonly string _connectionString;

        public ConfigurationRepository(IBraraLinConfiguration configuration)
        {
            _connectionString = configuration.ConnectionString;
        }

        public Task UpdateCompanyNameAndPasswordAsync(int serverId, string companyName, string password)
        {
            // Returns the SqlHelper task, so a caller cannot tell whether any row matched the id.
            return SqlHelper.ExecuteAsync(_connectionString, "UPDATE Serveurs SET Company=@c, key2=@p WHERE compteur=@id",
                ("@c", companyName), ("@p", password), ("@id", serverId));
        }

        public async Task<string> ChangeKeyAsync(int serverId, string key)
        {
            int n = await SqlHelper.ExecuteAsync(_connectionString, "UPDATE Serveurs SET key1=@k WHERE compteur=@id", ("@k", key), ("@id", serverId));
            // "ok" when at least one row was updated; an empty string when no row has that
            // compteur.
            return n > 0 ? "ok" : "";
        }

        public async Task<string> SearchKeyAsync(int serverId)
        {
            // A missing row and a NULL key1 both reach Convert.ToString as null, which gives an
            // empty string.
            return Convert.ToString(await SqlHelper.ScalarAsync(_connectionString, "SELECT key1 FROM Serveurs WHERE compteur=@id", ("@id", serverId))) ?? "";
        }
    }
}
