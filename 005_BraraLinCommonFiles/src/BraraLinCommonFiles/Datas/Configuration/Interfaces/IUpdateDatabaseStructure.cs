/*
 * Declares database schema update operations; one overload works on a given open connection with a
 * force flag.
 */
using Microsoft.Data.SqlClient;

namespace BraraLinCommonFiles.Datas.Configuration.Interfaces
{
    public interface IUpdateDatabaseStructure
    {
        Task<string> UpdateDatabaseDefinitionSQLAsync();
        Task UpdateDatabaseDefinitionSQLAsync(SqlConnection connection, bool force);
        Task EnsureScheduleLevelIndexExistsAsync();
    }
}
