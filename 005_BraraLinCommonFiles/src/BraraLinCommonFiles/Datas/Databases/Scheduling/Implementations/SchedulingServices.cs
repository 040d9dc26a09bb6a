/*
 * Exposes the schedule-level repository passed to the constructor through the ISchedulingServices
 * interface.
 */
using BraraLinCommonFiles.Datas.Databases.Scheduling.Interfaces;

namespace BraraLinCommonFiles.Datas.Databases.Scheduling.Implementations
{
    public class SchedulingServices : ISchedulingServices
    {
        /// <summary>
        /// Get-only, so it is set once by the constructor and cannot be replaced afterwards.
        /// </summary>
        public IScheduleLevelRepository ScheduleLevels { get; }

        public SchedulingServices(IScheduleLevelRepository scheduleLevelRepository)
        {
            ScheduleLevels = scheduleLevelRepository;
        }
    }

}
