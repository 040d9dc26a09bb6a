// Stand-in for ErikEJ.SqlCeScripting: a script of SQL batches run on SQL Server through System.Data.SqlClient.
// SQL Server Compact files (.sdf) have no engine on .NET: opening one fails.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace ErikEJ.SqlCeScripting
{
    public enum Scope { Schema, SchemaData, Data }

    public interface IRepository : IDisposable
    {
        void ExecuteSqlFile(string scriptPath);
    }

    /// <summary>A SQL Server Compact database file.</summary>
    public class DBRepository : IRepository
    {
        public DBRepository(string connectionString)
        {
            throw new NotSupportedException("SQL Server Compact has no engine on .NET: " + connectionString.Split(';')[0]);
        }

        public void ExecuteSqlFile(string scriptPath) { }
        public void Dispose() { }
    }

    /// <summary>A SQL Server database.</summary>
    public class ServerDBRepository : IRepository
    {
        private readonly SqlConnection connection;

        public ServerDBRepository(string connectionString, bool keepSchemaName)
        {
            connection = new SqlConnection(connectionString);
            connection.Open();
        }

        /// <summary>Runs the script's batches, split on GO lines, in order.</summary>
        public void ExecuteSqlFile(string scriptPath)
        {
            foreach (string batch in Regex.Split(File.ReadAllText(scriptPath), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0) continue;
                using (var command = new SqlCommand(batch, connection)) command.ExecuteNonQuery();
            }
        }

        public void Dispose() { connection.Dispose(); }
    }

    /// <summary>Scripts a SQL Server Compact repository to a file; such a repository cannot be opened here.</summary>
    public class Generator
    {
        private readonly IRepository repository;

        public Generator(IRepository repository, string outFile) { this.repository = repository; }

        public void ScriptDatabaseToFile(Scope scope)
        {
            throw new NotSupportedException("SQL Server Compact has no engine on .NET: nothing to script from " + repository);
        }
    }
}

namespace SqlCeScripting
{
    /// <summary>QuaviZo imports this namespace and calls nothing in it.</summary>
    internal static class NamespaceDeclaration { }
}

namespace ISqlCeScripting
{
    /// <summary>QuaviZo imports this namespace and calls nothing in it.</summary>
    internal static class NamespaceDeclaration { }
}
