/*
 * Writes the service's structured entries to a Windows-style event log through an injected
 * IEventLogWriter. The constructor points the writer at the "QC Server" log and the "QC" source on
 * the local machine. If that source is missing, it registers it with the message resource DLL that
 * sits beside the executing assembly. It then applies size and overflow settings where the
 * platform accepts them. Each public Write…Event method turns a MessageIds value, a category and a
 * severity into an EventInstance, puts its arguments in positional order and hands both to
 * WriteEvent. WriteEvent drops the entry unless the severity's bit is set in the configured level
 * mask.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Torritix.QuickConnect.Common.Tools;
using NLog;

namespace Torritix.QuickConnect.EventLogging
{
    /// <summary>
    /// Holds one configured writer for its lifetime, and every entry goes through that writer.
    /// Source checking and creation use the static EventLog API directly, so constructing an
    /// instance touches the real event log store even when a substitute writer is passed in.
    /// </summary>
    public class QCEventLog
    {
        /// <summary>
        /// NLog logger for diagnostics about the event log setup itself. Event entries go through
        /// eventLogWriter, not this logger.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Assigned once in the constructor and never replaced. The constructor overwrites its Log,
        /// Source and MachineName, so a writer shared with other code is repointed at the QC log.
        /// </summary>
        private readonly IEventLogWriter eventLogWriter;
        /// <summary>
        /// Log name assigned to the writer, and the log the source is registered under when the
        /// constructor has to create it.
        /// </summary>
        private const string logName = "QC Server";
        /// <summary>
        /// Source name that the constructor checks for and, if it is absent, creates under LogName.
        /// </summary>
        private const string sourceName = "QC";
        /// <summary>
        /// "." is the System.Diagnostics.EventLog notation for the local computer.
        /// </summary>
        private const string machineName = ".";
        //relative to the executing assembly location
        private const string resourceFileName = "QCEventMessages.dll";
        /// <summary>
        /// Passed as CategoryCount only when the source is created. A source that already exists
        /// keeps whatever registration it has.
        /// </summary>
        private const int categoryCount = 4;
        /// <summary>
        /// Size limit in kilobytes: 128 * 1024 = 131072 KB, which is 128 MB.
        /// </summary>
        private const long maximumKilobytes = 128 * 1024;
        /// <summary>
        /// Lets the log overwrite entries, oldest first, once it reaches MaximumKilobytes, instead
        /// of refusing new writes.
        /// </summary>
        private const OverflowAction overflowAction = OverflowAction.OverwriteAsNeeded;
        /// <summary>
        /// Passed alongside overflowAction to ModifyOverflowPolicy. For EventLog the retention days
        /// only matter with OverwriteOlder, so 0 has no effect under OverwriteAsNeeded.
        /// </summary>
        private const int retentionDays = 0;


        /// <summary>
        /// Static read-only views of the constants, so other code can use the same log, source and
        /// machine names without creating an instance.
        /// </summary>
        public static string LogName
        {
            get { return logName; }
        }
        public static string SourceName
        {
            get { return sourceName; }
        }
        public static string MachineName
        {
            get { return machineName; }
        }

        /// <summary>
        /// Resolves QCEventMessages.dll next to the assembly that contains this class, not next to
        /// the process's entry assembly or in the working directory.
        /// </summary>
        public static string ResourceFile
        {
            get
            {
                // A null Location becomes an empty string before the path calls.
                string executingAssemblyFullPath = Assembly.GetExecutingAssembly().Location ?? string.Empty;
                string executingAssemblyDir = Path.GetDirectoryName(executingAssemblyFullPath);
                // Example: with this class loaded from directory D, the result is D joined with
                // QCEventMessages.dll. The getter recomputes the path on every read and does not
                // check that the file exists.
                string resourceFileFullPath = Path.Combine(executingAssemblyDir, resourceFileName);
                return resourceFileFullPath;
            }
        }
        /// <summary>
        /// The category count that a newly created source is registered with.
        /// </summary>
        public static int CategoryCount
        {
            get { return categoryCount; }
        }
        /// <summary>
        /// The size limit applied to the writer in the constructor.
        /// </summary>
        public static long MaximumKilobytes
        {
            get { return maximumKilobytes; }
        }
        public static OverflowAction OverflowAction
        {
            get { return overflowAction; }
        }
        public static int RetentionDays
        {
            get { return retentionDays; }
        }

        /// <summary>
        /// Configures the writer, makes sure the source exists, then applies the size and overflow
        /// settings, in that order. Exceptions from the source check or from source creation are
        /// not caught here, so they leave the constructor and no instance is produced.
        /// </summary>
        public QCEventLog(IEventLogWriter eventLogWriter)
        {
            // There is no null check: a null writer fails with NullReferenceException on the next
            // line.
            this.eventLogWriter = eventLogWriter;
            // The writer is pointed at its log, source and machine before the size and overflow
            // settings below, which are applied through the same writer.
            this.eventLogWriter.Log = logName;
            this.eventLogWriter.Source = sourceName;
            this.eventLogWriter.MachineName = machineName;

            // Queried with the static EventLog API rather than through the writer, using the local
            // machine name.
            if (EventLog.SourceExists(SourceName, MachineName))
            {
                log.Info("Required event log source ({0}) exists.", SourceName);
            }
            else
            {
                // One DLL serves as the category, message and parameter resource file. Category
                // and message ids written later are therefore looked up in this single file.
                var resourceFile = ResourceFile;
                // The creation data mirrors the constants: source under LogName, on the local
                // computer, with CategoryCount categories.
                var creationData = new EventSourceCreationData(SourceName, LogName)
                                       {
                                           CategoryResourceFile = resourceFile,
                                           MessageResourceFile = resourceFile,
                                           ParameterResourceFile = resourceFile,
                                           CategoryCount = CategoryCount,
                                           MachineName = MachineName
                                       };
                // Creating a source normally needs elevated rights on Windows. If it fails, the
                // exception propagates and the NLog message below is not written.
                EventLog.CreateEventSource(creationData);
                log.Info("EventSource [{0}] created.", SourceName);
            }

            // Only NotSupportedException is tolerated. Any other failure while applying the
            // settings propagates out of the constructor.
            try
            {
                // Applied on every construction, whether the source was just created or already
                // existed.
                eventLogWriter.MaximumKilobytes = MaximumKilobytes;
                // Runs only after the size setter succeeds; if the size setter throws
                // NotSupportedException, this policy call is skipped too.
                eventLogWriter.ModifyOverflowPolicy(OverflowAction, RetentionDays);
            }
            catch (NotSupportedException ex)
            {
                // Mono's event logs keep no size or overflow policy and refuse both settings.
                log.Info("Event log size and overflow policy are not applied: {0}", ex.Message);
            }
        }

        #region Core Service logging methods.
        /// <summary>
        /// Records a service start, with version, platform, OS version and service account as the
        /// four replacement values, in that order.
        /// </summary>
        public void WriteServiceStartedEvent(CategoryIds categoryId, EventLogEntryType severity,
            string qcVersion, string xPlatform, string osVersion, string serviceAccountName)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ServiceStarted, categoryId, severity);
            // Argument order decides which placeholder of the message resource each value fills,
            // so reordering these arguments changes the rendered text.
            WriteEvent(instance, qcVersion, xPlatform, osVersion, serviceAccountName);
        }

        /// <summary>
        /// Single route for every public writer. Filtering happens here, after the EventInstance
        /// and any detail strings have already been built. An entry whose severity is filtered out
        /// is dropped with no NLog message.
        /// </summary>
        private void WriteEvent(EventInstance eventInstance, params object[] values)
        {
            //Only QC Event Log related settings are in QCEventLog class.
            if (EventLevelIsAllowed(eventInstance.EntryType))
                eventLogWriter.WriteEvent(eventInstance, values);
        }

        /// <summary>
        /// Tests the entry type against a bit mask that AppConfigHelper reads from the current
        /// process's configuration on every call.
        /// </summary>
        private bool EventLevelIsAllowed(EventLogEntryType eventLogLevel)
        {
            //To filter Event Log entries.
            int eventLogLevelFilter = AppConfigHelper.CurrentProcessAppConfigHelper.ReadEventLogLevel();
            // EventLogEntryType values are single bits: Error 1, Warning 2, Information 4,
            // SuccessAudit 8, FailureAudit 16. Example: with filter 3, 1 & 3 = 1 and 2 & 3 = 2, so
            // errors and warnings pass, while 4 & 3 = 0 drops information. A filter of 0 drops
            // everything, and 31 lets all five through.
            bool eventLogllevelIsAllowed = ((((int)eventLogLevel) & eventLogLevelFilter) != 0);
            return eventLogllevelIsAllowed;
        }

        /// <summary>
        /// The stop event carries no replacement values; only the message id, category and severity
        /// are written.
        /// </summary>
        public void WriteServiceStoppedEvent(CategoryIds categoryId, EventLogEntryType severity)
        {
            // The caller's severity, not the message id, decides whether WriteEvent lets this
            // entry through.
            EventInstance instance = CreateEventInstance(MessageIds.ServiceStopped, categoryId, severity);
            WriteEvent(instance);
        }

        /// <summary>
        /// Three replacement values: ARS computer name, connection user, ARS version.
        /// </summary>
        public void WriteServiceConnectedToARSEvent(CategoryIds categoryId, EventLogEntryType severity,
            string arsServiceComputerName, string connectionUserName, string arsVersion)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ServiceConnectedToARS, categoryId, severity);
            WriteEvent(instance, arsServiceComputerName, connectionUserName, arsVersion);
        }

        /// <summary>
        /// Same first two values as the connected event, with the error text in the third slot in
        /// place of the version.
        /// </summary>
        public void WriteServiceFailedToConnectToARSEvent(CategoryIds categoryId, EventLogEntryType severity,
            string arsServiceComputerName, string connectionUserName, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ServiceFailedToConnectToARS, categoryId, severity);
            WriteEvent(instance, arsServiceComputerName, connectionUserName, error);
        }

        /// <summary>
        /// Four values in parameter order: server, database, connection type, user.
        /// </summary>
        public void WriteServiceConnectedToSQLEvent(CategoryIds categoryId, EventLogEntryType severity,
            string dbServerName, string databaseName, string connectionType, string dbUserName)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ServiceConnectedToSQL, categoryId, severity);
            WriteEvent(instance, dbServerName, databaseName, connectionType, dbUserName);
        }

        /// <summary>
        /// Mirrors the SQL connected event and appends the error as a fifth value.
        /// </summary>
        public void WriteServiceFailedToConnectToSQLEvent(CategoryIds categoryId, EventLogEntryType severity,
            string dbServerName, string databaseName, string connectionType, string dbUserName, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ServiceFailedToConnectToSQL, categoryId, severity);
            WriteEvent(instance, dbServerName, databaseName, connectionType, dbUserName, error);
        }

        /// <summary>
        /// Start-up failure: the same four values as the started event, plus the error as the
        /// fifth.
        /// </summary>
        public void WriteCriticalErrorOnServiceStartOccurredEvent(CategoryIds categoryId, EventLogEntryType severity,
            string qcVersion, string xPlatform, string osVersion, string serviceAccountName, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CriticalErrorOnServiceStartOccurred, categoryId, severity);
            WriteEvent(instance, qcVersion, xPlatform, osVersion, serviceAccountName, error);
        }

        /// <summary>
        /// Three values. runId is converted with ToString, so the writer receives it as text rather
        /// than a boxed long.
        /// </summary>
        public void WriteWorkflowExecutionStartedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string workflowName, Int64 runId, string userName)
        {
            EventInstance instance = CreateEventInstance(MessageIds.WorkflowExecutionStarted, categoryId, severity);
            WriteEvent(instance, workflowName, runId.ToString(), userName);
        }

        /// <summary>
        /// listOfSteps is passed through as one preformatted string, after workflow name, run id
        /// and user.
        /// </summary>
        public void WriteWorkflowExecutionSummaryEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string workflowName, Int64 runId, string userName, string listOfSteps)
        {
            EventInstance instance = CreateEventInstance(MessageIds.WorkflowExecutionSummary, categoryId, severity);
            WriteEvent(instance, workflowName, runId.ToString(), userName, listOfSteps);
        }

        /// <summary>
        /// Summary layout plus the error as the fifth value.
        /// </summary>
        public void WriteWorkflowExecutionFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string workflowName, Int64 runId, string userName, string listOfSteps, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.WorkflowExecutionFailed, categoryId, severity);
            WriteEvent(instance, workflowName, runId.ToString(), userName, listOfSteps, error);
        }

        /// <summary>
        /// The signature lists source before destination, but values are written destination first.
        /// The order is run id, the four destination values, the four source values, then the
        /// error: ten values in all.
        /// </summary>
        public void WriteObjectUpdateFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails,
            string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectUpdateFailed, categoryId, severity);
            // Each dictionary is flattened by CreateDetailsString, so null or empty details appear
            // as "-" in the message.
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            // Unlike the workflow events, runId is passed as a boxed long rather than a string;
            // turning it into text is left to the writer.
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString,
                error);
        }

        /// <summary>
        /// Same ten-value, destination-first layout as the update-failed event, under the
        /// provision-failed message id.
        /// </summary>
        public void WriteObjectProvisionFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails,
            string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectProvisionFailed, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString,
                error);
        }

        /// <summary>
        /// Same ten-value, destination-first layout as the update-failed event, under the
        /// deprovision-failed message id.
        /// </summary>
        public void WriteObjectDeprovisionFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails,
            string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectDeprovisionFailed, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString,
                error);
        }
        
        /// <summary>
        /// Six values: run id, source system and type, destination system and type, then user. Here
        /// source comes before destination in the written order, unlike the object events.
        /// </summary>
        public void WriteMappingExecutionStartedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystem, string sourceObjectType,
            string destinationConnectedSystem, string destinationObjectType, string userName)
        {
            EventInstance instance = CreateEventInstance(MessageIds.MappingExecutionStarted, categoryId, severity);
            WriteEvent(instance, runId,
                sourceConnectedSystem, sourceObjectType,
                destinationConnectedSystem, destinationObjectType, userName);
        }

        /// <summary>
        /// All counts arrive as strings and are passed through unchanged, in parameter order: run
        /// id, four system and type values, then eighteen counts, 23 values in all.
        /// </summary>
        public void WriteMappingExecutionSummaryEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystem, string sourceObjectType,
            string destinationConnectedSystem, string destinationObjectType,
            string processedSourceObjectsCount, string notMeetingScopeConditionsSourceObjectsCount,
            string processedTargetObjectsCount, string notMeetingScopeConditionsTargetObjectsCount,
            string mappedSourceObjectsCount, string mappedTargetObjectsCount,
            string toMapSourceObjectsCount, string sourceAmbiguityCount,
            string toMapTargetObjectsCount, string targetAmbiguityCount,
            string toUnmapSourceObjectsCount, string toUnmapTargetObjectsCount,
            string notMappedSourceObjectsCount, string notMappedTargetObjectsCount,
            string mappedInThisRunSourceObjectsCount, string mappedInThisRunTargetObjectsCount,
            string unmappedInThisRunSourceObjectsCount, string unmappedInThisRunTargetObjectsCount)
        {
            // Inserting a new count anywhere but the end shifts every later placeholder in the
            // message resource.
            EventInstance instance = CreateEventInstance(MessageIds.MappingExecutionSummary, categoryId, severity);
            WriteEvent(instance, runId,
                sourceConnectedSystem, sourceObjectType, destinationConnectedSystem, destinationObjectType,
                processedSourceObjectsCount, notMeetingScopeConditionsSourceObjectsCount, 
                processedTargetObjectsCount, notMeetingScopeConditionsTargetObjectsCount, 
                mappedSourceObjectsCount, mappedTargetObjectsCount,
                toMapSourceObjectsCount, sourceAmbiguityCount,
                toMapTargetObjectsCount, targetAmbiguityCount,
                toUnmapSourceObjectsCount, toUnmapTargetObjectsCount,
                notMappedSourceObjectsCount, notMappedTargetObjectsCount,
                mappedInThisRunSourceObjectsCount, mappedInThisRunTargetObjectsCount,
                unmappedInThisRunSourceObjectsCount, unmappedInThisRunTargetObjectsCount);
        }

        /// <summary>
        /// Same 23 values as the summary event, followed by the error as the 24th.
        /// </summary>
        public void WriteMappingExecutionFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystem, string sourceObjectType,
            string destinationConnectedSystem, string destinationObjectType,
            string processedSourceObjectsCount, string notMeetingScopeConditionsSourceObjectsCount,
            string processedTargetObjectsCount, string notMeetingScopeConditionsTargetObjectsCount,
            string mappedSourceObjectsCount, string mappedTargetObjectsCount,
            string toMapSourceObjectsCount, string sourceAmbiguityCount,
            string toMapTargetObjectsCount, string targetAmbiguityCount,
            string toUnmapSourceObjectsCount, string toUnmapTargetObjectsCount,
            string notMappedSourceObjectsCount, string notMappedTargetObjectsCount,
            string mappedInThisRunSourceObjectsCount, string mappedInThisRunTargetObjectsCount,
            string unmappedInThisRunSourceObjectsCount, string unmappedInThisRunTargetObjectsCount,
            string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.MappingExecutionFailed, categoryId, severity);
            WriteEvent(instance, runId,
                sourceConnectedSystem, sourceObjectType, destinationConnectedSystem, destinationObjectType,
                processedSourceObjectsCount, notMeetingScopeConditionsSourceObjectsCount, 
                processedTargetObjectsCount, notMeetingScopeConditionsTargetObjectsCount, 
                mappedSourceObjectsCount, mappedTargetObjectsCount,
                toMapSourceObjectsCount, sourceAmbiguityCount,
                toMapTargetObjectsCount, targetAmbiguityCount,
                toUnmapSourceObjectsCount, toUnmapTargetObjectsCount,
                notMappedSourceObjectsCount, notMappedTargetObjectsCount,
                mappedInThisRunSourceObjectsCount, mappedInThisRunTargetObjectsCount,
                unmappedInThisRunSourceObjectsCount, unmappedInThisRunTargetObjectsCount,
                error);
        }

        /// <summary>
        /// Only the run id is written; no value identifies the object that was involved.
        /// </summary>
        public void WriteAmbiguityType1OccurredForAnObjectEvent(
            CategoryIds categoryId, EventLogEntryType severity, long runId)
        {
            EventInstance instance = CreateEventInstance(MessageIds.AmbiguityType1OccurredForAnObject, categoryId, severity);
            WriteEvent(instance, runId);
        }

        /// <summary>
        /// Same single run-id value as the type 1 event, under a different message id.
        /// </summary>
        public void WriteAmbiguityType2OccurredForAnObjectEvent(
            CategoryIds categoryId, EventLogEntryType severity, long runId)
        {
            EventInstance instance = CreateEventInstance(MessageIds.AmbiguityType2OccurredForAnObject, categoryId, severity);
            WriteEvent(instance, runId);
        }

        /// <summary>
        /// Nine values: run id, then destination system, id, type and flattened details, then the
        /// same four for the source.
        /// </summary>
        public void WriteObjectUpdatedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectUpdated, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }

        /// <summary>
        /// Same destination-first nine-value layout as the updated event.
        /// </summary>
        public void WriteObjectProvisionedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectProvisioned, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }

        /// <summary>
        /// Same destination-first nine-value layout as the updated event, under the deprovisioned
        /// message id.
        /// </summary>
        public void WriteObjectDeprovisionedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectDeprovisioned, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }

        /// <summary>
        /// Same destination-first nine-value layout as the updated event, under the moved message
        /// id.
        /// </summary>
        public void WriteObjectMovedEvent(
           CategoryIds categoryId, EventLogEntryType severity,
           long runId, string sourceConnectedSystemName, string sourceObjectId,
           string sourceObjectType, IDictionary<string, string> sourceDetails,
           string destinationConnectedSystem, string destinationObjectId,
           string destinationObjectType, IDictionary<string, string> destinationDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectMoved, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }
        
        /// <summary>
        /// Same destination-first nine-value layout as the updated event, under the mapped message
        /// id.
        /// </summary>
        public void WriteObjectMappedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectMapped, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }

        /// <summary>
        /// Parameters already come destination first here and no run id is written, so the message
        /// has eight values, starting with the destination system.
        /// </summary>
        public void WriteObjectMappedManuallyEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, IDictionary<string, string> destinationDetails,
            string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, IDictionary<string, string> sourceDetails)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectMappedManually, categoryId, severity);
            string sourceDetailsString = CreateDetailsString(sourceDetails);
            string destinationDetailsString = CreateDetailsString(destinationDetails);
            WriteEvent(instance,
                destinationConnectedSystem, destinationObjectId, destinationObjectType, destinationDetailsString,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType, sourceDetailsString);
        }
        
        /// <summary>
        /// There are no details dictionaries: run id, three destination values and three source
        /// values, seven in all.
        /// </summary>
        public void WriteObjectMappingClearedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, string destinationConnectedSystem,
            string destinationObjectId, string destinationObjectType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectMappingCleared, categoryId, severity);
            WriteEvent(instance, runId, 
                destinationConnectedSystem, destinationObjectId, destinationObjectType,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType);
        }

        /// <summary>
        /// Like the mapping-cleared event without a run id: six values, destination first.
        /// </summary>
        public void WriteObjectUnmappedManuallyEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, string destinationConnectedSystem,
            string destinationObjectId, string destinationObjectType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectUnmappedManually, categoryId, severity);
            WriteEvent(instance,
                destinationConnectedSystem, destinationObjectId, destinationObjectType,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType);
        }

        /// <summary>
        /// Nine values: run id, destination system, id and type, source system, id and type, then
        /// group name and group type last.
        /// </summary>
        public void WriteMemberAddedToGroupEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, string destinationConnectedSystem,
            string destinationObjectId, string destinationObjectType,
            string destinationGroupName, string destinationGroupType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.MemberAddedToGroup, categoryId, severity);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType,
                destinationGroupName, destinationGroupType);
        }

        /// <summary>
        /// Same nine-value layout as the member-added event, under the removed message id.
        /// </summary>
        public void WriteMemberRemovedFromGroupEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            long runId, string sourceConnectedSystemName, string sourceObjectId,
            string sourceObjectType, string destinationConnectedSystem,
            string destinationObjectId, string destinationObjectType,
            string destinationGroupName, string destinationGroupType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.MemberRemovedFromGroup, categoryId, severity);
            WriteEvent(instance, runId,
                destinationConnectedSystem, destinationObjectId, destinationObjectType,
                sourceConnectedSystemName, sourceObjectId, sourceObjectType,
                destinationGroupName, destinationGroupType);
        }
        
        /// <summary>
        /// Only the destination system, id and type are written.
        /// </summary>
        public void WriteUserPasswordSetEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.UserPasswordSet, categoryId, severity);
            WriteEvent(instance, destinationConnectedSystem, destinationObjectId, destinationObjectType);
        }

        /// <summary>
        /// Same three destination values as the password-set event.
        /// </summary>
        public void WriteUserPasswordChangedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType)
        {
            EventInstance instance = CreateEventInstance(MessageIds.UserPasswordChanged, categoryId, severity);
            WriteEvent(instance, destinationConnectedSystem, destinationObjectId, destinationObjectType);
        }

        /// <summary>
        /// The three destination values plus the error as the fourth.
        /// </summary>
        public void WriteUserPasswordSetFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.UserPasswordSetFailed, categoryId, severity);
            WriteEvent(instance, destinationConnectedSystem, destinationObjectId, destinationObjectType, error);
        }

        /// <summary>
        /// The three destination values plus the error as the fourth.
        /// </summary>
        public void WriteUserPasswordChangeFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string destinationConnectedSystem, string destinationObjectId,
            string destinationObjectType, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.UserPasswordChangeFailed, categoryId, severity);
            WriteEvent(instance, destinationConnectedSystem, destinationObjectId, destinationObjectType, error);
        }

        /// <summary>
        /// Ten values in parameter order: four source values, five destination values, then
        /// retryCount as a string.
        /// </summary>
        public void WriteObjectPasswordSetEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string sourceConnectedSystemId, string sourceObjectId,
            string sourceObjectName, string sourceObjectType,
            string destinationConnectedSystemId, string destinationConnectedSystemName,
            string destinationObjectId, string destinationObjectName, string destinationObjectType,
            string retryCount)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectPasswordSet, categoryId, severity);
            WriteEvent(instance, sourceConnectedSystemId, sourceObjectId, sourceObjectName, sourceObjectType,
                destinationConnectedSystemId, destinationConnectedSystemName, destinationObjectId,
                destinationObjectName, destinationObjectType, retryCount);
        }

        /// <summary>
        /// Same ten values as the password-set event, plus the error as the eleventh.
        /// </summary>
        public void WriteObjectPasswordSetFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string sourceConnectedSystemId, string sourceObjectId, 
            string sourceObjectName, string sourceObjectType, 
            string destinationConnectedSystemId, string destinationConnectedSystemName, 
            string destinationObjectId, string destinationObjectName, string destinationObjectType,
            string retryCount, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ObjectPasswordSetFailed, categoryId, severity);
            WriteEvent(instance, sourceConnectedSystemId, sourceObjectId, sourceObjectName, sourceObjectType,
                destinationConnectedSystemId, destinationConnectedSystemName, destinationObjectId,
                destinationObjectName, destinationObjectType, retryCount, error);
        }

        /// <summary>
        /// details is moved to the front, so it fills the first placeholder. It is followed by five
        /// source values and five destination values, eleven in all.
        /// </summary>
        public void WriteProcessingIncomingObjectPasswordEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string sourceConnectedSystemId, string sourceConnectedSystemName,
            string sourceObjectId, string sourceObjectName, string sourceObjectType, 
            string destinationConnectedSystemId, string destinationConnectedSystemName, string destinationObjectId,
            string destinationObjectName, string destinationObjectType,
            string details)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ProcessingIncomingObjectPasswordInfo, categoryId, severity);
            WriteEvent(instance, 
                details, 
                sourceConnectedSystemId, sourceConnectedSystemName, sourceObjectId, sourceObjectName, sourceObjectType,
                destinationConnectedSystemId, destinationConnectedSystemName, destinationObjectId,
                destinationObjectName, destinationObjectType);
        }

        /// <summary>
        /// Same eleven-value, details-first layout as the info event. Only the message id differs;
        /// the severity is still the caller's choice.
        /// </summary>
        public void WriteProcessingIncomingObjectPasswordWarningEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string sourceConnectedSystemId, string sourceConnectedSystemName,
            string sourceObjectId, string sourceObjectName, string sourceObjectType, 
            string destinationConnectedSystemId, string destinationConnectedSystemName, string destinationObjectId,
            string destinationObjectName, string destinationObjectType,
            string details)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ProcessingIncomingObjectPasswordWarning, categoryId, severity);
            WriteEvent(instance, details,
                sourceConnectedSystemId, sourceConnectedSystemName, sourceObjectId, sourceObjectName, sourceObjectType,
                destinationConnectedSystemId, destinationConnectedSystemName, destinationObjectId,
                destinationObjectName, destinationObjectType);
        }

        /// <summary>
        /// runId and stepId are converted to strings. Guid.ToString() with no format gives the
        /// hyphenated 36-character form, unlike the braced "B" form used by the capture agent
        /// events. Twenty-nine values are written, in parameter order.
        /// </summary>
        public void WriteStepExecutionSummaryEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string workflowName, Int64 runId, Guid stepId, string stepName, string userName,
            string sourceConnectionName, string sourceObjectType,
            string targetConnectionName, string targetObjectType,
            string processedSourceObjectsCount, string notMeetingScopeConditionsSourceObjectsCount, 
            string processedTargetObjectsCount, string notMeetingScopeConditionsTargetObjectsCount, 
            string mappedSourceObjectsCount, string mappedTargetObjectsCount,
            string toMapSourceObjectsCount, string sourceAmbiguityCount,
            string toMapTargetObjectsCount, string targetAmbiguityCount,
            string notMappedSourceObjectsCount, string notMappedTargetObjectsCount,
            string objectsToBeProcessedDescription, string objectsToBeProcessedCount, string operationCreationErrorsCount,
            string mappedInThisRunSourceObjectsCount, string mappedInThisRunTargetObjectsCount,
            string objectsProcessedDescription, string objectsProcessedCount, string objectsProcessedErrorsCount)
        {
            EventInstance instance = CreateEventInstance(MessageIds.StepExecutionSummary, categoryId, severity);
            WriteEvent(instance,
                workflowName, runId.ToString(), stepId.ToString(), stepName, userName,
                sourceConnectionName, sourceObjectType, targetConnectionName, targetObjectType,
                processedSourceObjectsCount, notMeetingScopeConditionsSourceObjectsCount, 
                processedTargetObjectsCount, notMeetingScopeConditionsTargetObjectsCount, 
                mappedSourceObjectsCount, mappedTargetObjectsCount,
                toMapSourceObjectsCount, sourceAmbiguityCount,
                toMapTargetObjectsCount, targetAmbiguityCount,
                notMappedSourceObjectsCount, notMappedTargetObjectsCount,
                objectsToBeProcessedDescription, objectsToBeProcessedCount, operationCreationErrorsCount,
                mappedInThisRunSourceObjectsCount, mappedInThisRunTargetObjectsCount,
                objectsProcessedDescription, objectsProcessedCount, objectsProcessedErrorsCount);
        }

        /// <summary>
        /// Summary layout with the error appended as the 30th value.
        /// </summary>
        public void WriteStepExecutionFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string workflowName, Int64 runId, Guid stepId, string stepName, string userName,
            string sourceConnectionName, string sourceObjectType,
            string targetConnectionName, string targetObjectType,
            string processedSourceObjectsCount, string notMeetingScopeConditionsSourceObjectsCount, 
            string processedTargetObjectsCount, string notMeetingScopeConditionsTargetObjectsCount, 
            string mappedSourceObjectsCount, string mappedTargetObjectsCount,
            string toMapSourceObjectsCount, string sourceAmbiguityCount,
            string toMapTargetObjectsCount, string targetAmbiguityCount,
            string notMappedSourceObjectsCount, string notMappedTargetObjectsCount,
            string objectsToBeProcessedDescription, string objectsToBeProcessedCount, string operationCreationErrorsCount,
            string mappedInThisRunSourceObjectsCount, string mappedInThisRunTargetObjectsCount,
            string objectsProcessedDescription, string objectsProcessedCount, string objectsProcessedErrorsCount,
            string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.StepExecutionFailed, categoryId, severity);
            WriteEvent(instance,
                workflowName, runId.ToString(), stepId.ToString(), stepName, userName,
                sourceConnectionName, sourceObjectType, targetConnectionName, targetObjectType,
                processedSourceObjectsCount, notMeetingScopeConditionsSourceObjectsCount, 
                processedTargetObjectsCount, notMeetingScopeConditionsTargetObjectsCount, 
                mappedSourceObjectsCount, mappedTargetObjectsCount,
                toMapSourceObjectsCount, sourceAmbiguityCount,
                toMapTargetObjectsCount, targetAmbiguityCount,
                notMappedSourceObjectsCount, notMappedTargetObjectsCount,
                objectsToBeProcessedDescription, objectsToBeProcessedCount, operationCreationErrorsCount,
                mappedInThisRunSourceObjectsCount, mappedInThisRunTargetObjectsCount, 
                objectsProcessedDescription, objectsProcessedCount, objectsProcessedErrorsCount,
                error);
        }

        /// <summary>
        /// clearMode is the only replacement value.
        /// </summary>
        public void WriteClearSyncHistoryStartedEvent(
            CategoryIds categoryId, EventLogEntryType severity, string clearMode)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ClearSyncHistoryStartedInfo, categoryId, severity);
            WriteEvent(instance, clearMode);
        }

        /// <summary>
        /// clearMode is the only replacement value, as in the started event.
        /// </summary>
        public void WriteClearSyncHistoryFinishedEvent(
            CategoryIds categoryId, EventLogEntryType severity, string clearMode)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ClearSyncHistoryFinishedInfo, categoryId, severity);
            WriteEvent(instance, clearMode);
        }

        /// <summary>
        /// Two values: clearMode, then the error.
        /// </summary>
        public void WriteClearSyncHistoryFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity, string clearMode, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.ClearSyncHistoryFailed, categoryId, severity);
            WriteEvent(instance, clearMode, error);
        }
        #endregion //Core Service logging methods.

        #region Capture Agent Service logging methods

        /// <summary>
        /// Capture agent start: the same four values as the core service start event, under its own
        /// message id.
        /// </summary>
        public void WriteCaptureAgentServiceStartedEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            string qcVersion, string xPlatform, string osVersion, 
            string serviceAccountName)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentServiceStarted, categoryId, severity);
            WriteEvent(instance, qcVersion, xPlatform, osVersion, serviceAccountName);
        }


        /// <summary>
        /// No replacement values, like the core service stop event.
        /// </summary>
        public void WriteCaptureAgentServiceStoppedEvent(
            CategoryIds categoryId, EventLogEntryType severity)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentServiceStopped, categoryId, severity);
            WriteEvent(instance);
        }

        /// <summary>
        /// The four start values plus the error as the fifth.
        /// </summary>
        public void WriteCaptureAgentServiceCriticalErrorOnServiceStartOccurredEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            string qcVersion, string xPlatform, string osVersion, 
            string serviceAccountName, string error)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentServiceCriticalErrorOnServiceStartOccurred, categoryId, severity);
            WriteEvent(instance, qcVersion, xPlatform, osVersion, serviceAccountName, error);
        }

        /// <summary>
        /// Both Guids are formatted with "B", which gives 32 hex digits with hyphens, enclosed in
        /// braces. Five values: group id, site, DNS name, URL, service id.
        /// </summary>
        public void WriteCaptureAgentServiceConnectionPointSelectedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            Guid replicationGroupId, string site, 
            string serviceDnsName, string serviceUrl, Guid serviceId)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentConnectionPointSelected, categoryId, severity);
            WriteEvent(instance, 
                replicationGroupId.ToString("B"), site,
                serviceDnsName, serviceUrl, serviceId.ToString("B"));
        }

        /// <summary>
        /// The five connection-point values followed by details as the sixth.
        /// </summary>
        public void WriteCaptureAgentServiceConnectionPointSkippedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            Guid replicationGroupId, string site, 
            string serviceDnsName, string serviceUrl, Guid serviceId,
            string details)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentConnectionPointSkipped, categoryId, severity);
            WriteEvent(instance,
                replicationGroupId.ToString("B"), site,
                serviceDnsName, serviceUrl, serviceId.ToString("B"),
                details);
        }

        /// <summary>
        /// Same five values and Guid formatting as the connection-point-selected event.
        /// </summary>
        public void WriteCaptureAgentServiceProcessingPasswordEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            Guid replicationGroupId, string site, 
            string serviceDnsName, string serviceUrl, Guid serviceId)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentProcessingPassword, categoryId, severity);
            WriteEvent(instance, 
                replicationGroupId.ToString("B"), site,
                serviceDnsName, serviceUrl, serviceId.ToString("B"));
        }

        /// <summary>
        /// The five connection-point values followed by the error message as the sixth.
        /// </summary>
        public void WriteCaptureAgentServiceProcessingPasswordFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            Guid replicationGroupId, string site, 
            string serviceDnsName, string serviceUrl, Guid serviceId, 
            string errorMessage)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentProcessingPasswordFailed, categoryId, severity);
            WriteEvent(instance, 
                replicationGroupId.ToString("B"), site,
                serviceDnsName, serviceUrl, serviceId.ToString("B"),
                errorMessage);
        }

        /// <summary>
        /// Three values: operation, braced object Guid, remote address.
        /// </summary>
        public void WriteCaptureAgentServicePasswordHashManagerEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            string operation, Guid objectGuid, string remoteAddress)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentPasswordHashManagerOperation, categoryId, severity);
            WriteEvent(instance, 
                operation, objectGuid.ToString("B"), remoteAddress);
        }

        /// <summary>
        /// The same three values plus the error message as the fourth.
        /// </summary>
        public void WriteCaptureAgentServicePasswordHashManagerFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            string operation, Guid objectGuid, string remoteAddress, string errorMessage)
        {
            EventInstance instance = CreateEventInstance(
                MessageIds.CaptureAgentPasswordHashManagerOperationFailed, categoryId, severity);
            WriteEvent(instance,
                operation, objectGuid.ToString("B"), remoteAddress, errorMessage);
        }

        /// <summary>
        /// sids are joined with ";", so ["a", "b"] becomes "a;b" and an empty array gives an empty
        /// string. A null array makes string.Join throw ArgumentNullException before anything is
        /// written.
        /// </summary>
        public void WriteCaptureAgentServiceSidHistoryEvent(
            CategoryIds categoryId, EventLogEntryType severity, 
            string operation, Guid objectGuid, string[] sids, string remoteAddress)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentSidHistoryOperation, categoryId, severity);
            WriteEvent(instance, 
                operation, objectGuid.ToString("B"), string.Join(";", sids), remoteAddress);
        }

        /// <summary>
        /// Same joining of sids as the success event, with the error message added as the fifth
        /// value.
        /// </summary>
        public void WriteCaptureAgentServiceSidHistoryFailedEvent(
            CategoryIds categoryId, EventLogEntryType severity,
            string operation, Guid objectGuid, 
            string[] sids, string remoteAddress, string errorMessage)
        {
            EventInstance instance = CreateEventInstance(MessageIds.CaptureAgentSidHistoryOperationFailed, categoryId, severity);
            WriteEvent(instance,
                operation, objectGuid.ToString("B"), string.Join(";", sids), remoteAddress, errorMessage);
        }

        #endregion //Capture Agent Service logging methods.

        /// <summary>
        /// Casts the enums to the numeric ids that EventInstance takes. Its constructor throws
        /// ArgumentOutOfRangeException for an id outside 0..UInt32.MaxValue or a category outside
        /// 0..UInt16.MaxValue. severity becomes EntryType, the value WriteEvent filters on.
        /// </summary>
        private static EventInstance CreateEventInstance(MessageIds messageId, CategoryIds categoryId, EventLogEntryType severity)
        {
            return new EventInstance((long)messageId, (int)categoryId, severity);
        }

        /// <summary>
        /// Overload without a severity: the EventInstance keeps its default entry type,
        /// Information, and would be filtered as such.
        /// </summary>
        private static EventInstance CreateEventInstance(MessageIds messageId, CategoryIds categoryId)
        {
            return new EventInstance((long)messageId, (int)categoryId);
        }

        /// <summary>
        /// Flattens key/value pairs into one replacement string. Example: the single pair ("k",
        /// "v") gives "\n   Attributes:\n      kv", with key and value appended with nothing
        /// between them. Null or empty input returns "-", so the placeholder is never blank.
        /// </summary>
        private static string CreateDetailsString(ICollection<KeyValuePair<string, string>> details)
        {
            if (details == null || details.Count == 0) return "-";
            string detailsString = "\n   Attributes:";
            // Pairs are emitted in the collection's enumeration order. A null key or value formats
            // as empty text through string.Format.
            foreach (KeyValuePair<string, string> detail in details)
            {
                string name = detail.Key;
                string value = detail.Value;
                detailsString += string.Format("\n      {0}{1}", name, value);
            }
            return detailsString;
        }
    }
}
