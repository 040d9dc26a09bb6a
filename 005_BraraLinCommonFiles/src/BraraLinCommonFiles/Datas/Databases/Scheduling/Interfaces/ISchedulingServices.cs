/*
 * ISchedulingServices exposes a single schedule level repository, and that repository's interface
 * declares no members.
 */
namespace BraraLinCommonFiles.Datas.Databases.Scheduling.Interfaces
{
    public interface IScheduleLevelRepository
    {
    }

    public interface ISchedulingServices
    {
        IScheduleLevelRepository ScheduleLevels { get; }
    }
}
