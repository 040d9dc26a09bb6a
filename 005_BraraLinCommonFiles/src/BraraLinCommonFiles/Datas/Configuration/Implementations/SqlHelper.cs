/*
 * Runs SQL Server statements for the repositories. Each call opens its own connection and disposes
 * it before returning, so no connection is shared between calls. Parameters are given as
 * name-value tuples. Get converts one column of the current reader row for the row mappers passed
 * to QueryAsync.
 */
using Microsoft.Data.SqlClient;

namespace BraraLinCommonFiles.Datas.Configuration.Implementations
{
    /// <summary>
    /// One connection per call, values always passed as parameters (null becomes DBNull).
    /// </summary>
    public static class SqlHelper
    {
        private static SqlCommand Command(SqlConnection connection, string sql, (string name, object? value)[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        public static async Task<int> ExecuteAsync(string connectionString, string sql, params (string name, object? value)[] parameters)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = Command(connection, sql, parameters);
            // Returns the number of rows affected, for example 0 when the WHERE clause matched
            // nothing.
            return await command.ExecuteNonQueryAsync();
        }

        public static async Task<object?> ScalarAsync(string connectionString, string sql, params (string name, object? value)[] parameters)
        {
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = Command(connection, sql, parameters);
            var value = await command.ExecuteScalarAsync();
            // ExecuteScalarAsync gives null when there is no row and DBNull when the first column
            // is NULL; both reach the caller as null.
            return value == DBNull.Value ? null : value;
        }

        /// <summary>
        /// map runs once per row while the reader and connection are open, so it must copy what it
        /// needs from the current row; the list is complete only when the connection is closed.
        /// </summary>
        public static async Task<List<T>> QueryAsync<T>(string connectionString, string sql, Func<SqlDataReader, T> map, params (string name, object? value)[] parameters)
        {
            var list = new List<T>();
            using var connection = new SqlConnection(connectionString);
            await connection.OpenAsync();
            using var command = Command(connection, sql, parameters);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
                list.Add(map(reader));
            return list;
        }

        public static T? Get<T>(SqlDataReader reader, string column)
        {
            object value = reader[column];
            // Converts to the underlying type of a nullable T, so Get<int?> works. A NULL column
            // gives default, for example 0 for int, null for string and DateTime.MinValue for
            // DateTime. A column missing from the result throws.
            return value == DBNull.Value ? default : (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }
    }
}
