/*
 * Loads the schedule settings for a workflow or for a mapping between a connections pair and a
 * types pair. When none are stored, it starts from new settings that run on the current service.
 * The timetable is wrapped in a QcScheduleFrequency that callers may replace. The
 * Get…Configuration methods write that frequency's timetable back into the settings before
 * packaging them for saving, so a changed Frequency takes effect only when one of those methods is
 * called.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcScheduleSettings : IQcScheduleSettings
    {
        /// <summary>
        /// IsActive and ServiceIdToRun write straight into this object, while the timetable stays
        /// in scheduleFrequency until it is written back.
        /// </summary>
        private ScheduleSettings Settings;
        private QcScheduleFrequency scheduleFrequency;

        public bool IsActive
        {
            get { return Settings.IsActive; }
            set { Settings.IsActive = value; }
        }

        public Guid ServiceIdToRun
        {
            get { return Settings.ServiceIdToRun; }
            set { Settings.ServiceIdToRun = value; }
        }

        public QcScheduleFrequency Frequency
        {
            get { return scheduleFrequency; }
            set { scheduleFrequency = value; }
        }

        IQcScheduleFrequency IQcScheduleSettings.Frequency
        {
            get { return Frequency; }
        }
        
        internal QcScheduleSettings(QcService qcService, Guid workflowId)
        {
            var wfConfiguration = qcService.QcServiceClient.GetWorkflowSchedule(workflowId);
            // Null means no schedule is stored for the workflow, so fresh settings are created and
            // bound to this service's id.
            if (wfConfiguration == null)
            {
                Settings = new ScheduleSettings();
                Settings.ServiceIdToRun = qcService.ServiceId;
            }
            else
            {
                Settings = wfConfiguration.Settings;
            }
            
            // The as cast gives null when the timetable is missing or not a BaseTimetable, and
            // QcScheduleFrequency then builds its default daily timetable.
            Frequency = new QcScheduleFrequency(Settings.Timetable as BaseTimetable);
        }

        /// <summary>
        /// Same fallback as the workflow constructor, keyed by the connections pair and types pair
        /// ids instead.
        /// </summary>
        internal QcScheduleSettings(QcService qcService, Guid connectionsPairId, Guid typesPairId)
        {
            var mappingConfiguration = qcService.QcServiceClient.GetMappingSchedule(connectionsPairId, typesPairId);
            if (mappingConfiguration == null)
            {
                Settings = new ScheduleSettings();
                Settings.ServiceIdToRun = qcService.ServiceId; 
            }
            else
            {
                Settings = mappingConfiguration.Settings;
            }
            
            Frequency = new QcScheduleFrequency(Settings.Timetable as BaseTimetable);
        }

        internal WorkflowScheduleConfiguration GetWorkflowScheduleConfiguration(Guid workflowId)
        {
            // If Frequency was set to null, Settings keeps whatever timetable it already had.
            if (scheduleFrequency != null)
            {
                Settings.Timetable = scheduleFrequency.Timetable;
            }

            return new WorkflowScheduleConfiguration(workflowId, Settings);
        }

        internal MappingScheduleConfiguration GetMappingScheduleConfiguration(
            Guid connectionsPairId,
            Guid typesPairId
        )
        {
            // Same write-back rule as the workflow variant: a null Frequency leaves the existing
            // timetable in place.
            if (scheduleFrequency != null)
            {
                Settings.Timetable = scheduleFrequency.Timetable;
            }

            return new MappingScheduleConfiguration(connectionsPairId, typesPairId, Settings);
        }
    }
}
