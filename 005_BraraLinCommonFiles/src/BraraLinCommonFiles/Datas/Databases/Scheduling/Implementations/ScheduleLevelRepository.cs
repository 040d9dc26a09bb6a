using BraraLinCommonFiles.Datas.Databases.Scheduling.Interfaces;

namespace BraraLinCommonFiles.Datas.Databases.Scheduling.Implementations
{
    /// <summary>
    /// Exposed by SchedulingServices; no caller uses a member of it yet.
    /// </summary>
    public class ScheduleLevelRepository : IScheduleLevelRepository
    {
    }
}
