using System;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Holds schedule settings for a single mapping pair or a workflow
    /// </summary>
    public interface IQcScheduleFrequency
    {
        /// <summary>
        /// The first time the schedule fires.
        /// </summary>
        DateTime StartDateTime
        { get; }
        /// <summary>
        /// The interval between runs after StartDateTime. How it is read depends on ScheduleType.
        /// </summary>
        TimeSpan Period
        { get; }
        /// <summary>
        /// Selects how StartDateTime and Period are combined.
        /// </summary>
        ScheduleType ScheduleType
        { get; }
        
    }

    /// <summary>
    /// Schedule settings for a single mapping pair or a workflow
    /// </summary>
    public interface IQcScheduleSettings
    {
        /// <summary>
        /// Indicates if the schedule should be executed
        /// </summary>
        bool IsActive
        { get; set; }
        /// <summary>
        /// Current schedule service id
        /// </summary>
        Guid ServiceIdToRun
        { get; set; }
        /// <summary>
        /// Read-only here. The frequency is replaced through other means, not set on this
        /// interface.
        /// </summary>
        IQcScheduleFrequency Frequency { get; }
    }
}
