using BraraLinCommonFiles.Datas.Databases.Users.Interfaces;

namespace BraraLinCommonFiles.Datas.Databases.Users.Implementations
{
    /// <summary>
    /// Injected into UpdateDatabaseStructure, which calls none of its members.
    /// </summary>
    public class LogsRepository : ILogsRepository
    {
    }
}
