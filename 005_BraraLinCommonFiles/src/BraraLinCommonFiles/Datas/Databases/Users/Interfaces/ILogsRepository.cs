/*
 * Declares a log repository contract with no members; LogsRepository implements it.
 */
namespace BraraLinCommonFiles.Datas.Databases.Users.Interfaces
{
    public interface ILogsRepository
    {
    }
}
