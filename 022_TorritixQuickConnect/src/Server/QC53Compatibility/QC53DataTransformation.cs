using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Text.RegularExpressions;
using Connector = Torritix.QuickConnect.ServiceModel.Internal;
using Scheduler = Torritix.QuickConnect.Scheduling;
#if QC53_CONTRACTS
using QuestModel = JalneBex.ServiceModel;
#endif
using QuestNew = JalneBex.ServiceModel;
using TorritixModel = Torritix.QuickConnect.ServiceModel.Internal;
using TorritixService = Torritix.QuickConnect.ServiceModel;
using TorritixCommon = Torritix.QuickConnect.Common;
using ScheduleType = Torritix.QuickConnect.ServiceModel.Internal.ScheduleType;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using QuestUnifiedConnectorModel = JalneBex.ConnectorModel;
using System.Xml.Serialization;


namespace Torritix.QuickConnect.Server.QC53Compatibility
{
    public static class QC53DataTransformation
    {
        #region Public methods of ConvertTo53

        /// <summary>Converts SystemEntry of Torritix.QuickConnect.UnifiedConnectorModel to SystemEntry of JalneBex.ConnectorModel</summary>
        public static QuestUnifiedConnectorModel.SystemEntry ConvertTo53(this SystemEntry systemEntry)
        {
            // SystemEntry converts through the XML round trip; only the attribute collections'
            // element names differ between the models.
            return XmlConvert<SystemEntry, QuestUnifiedConnectorModel.SystemEntry>(systemEntry, AttributeTagsTo53);
        }

        /// <summary>Converts ContainerEntry of Torritix.QuickConnect.UnifiedConnectorModel to ContainerEntry of JalneBex.ConnectorModel</summary>
        public static QuestUnifiedConnectorModel.ContainerEntry ConvertTo53(this ContainerEntry containerEntry)
        {
            if (containerEntry == null) return null;
            // Fields are copied one to one. All six are plain values in both models.
            return new QuestUnifiedConnectorModel.ContainerEntry
                       {
                           Id = containerEntry.Id,
                           Path = containerEntry.Path,
                           ObjectType = containerEntry.ObjectType,
                           Description = containerEntry.Description,
                           DisplayName = containerEntry.DisplayName,
                           ParentPrintablePath = containerEntry.ParentPrintablePath
                       };
        }

#if QC53_CONTRACTS
        /// <summary>Converts AttributeSchemaDefinition of Torritix.QuickConnect.UnifiedConnectorModel to AttributeSchemaDefinition of JalneBex.ConnectorModel</summary>
        public static QuestUnifiedConnectorModel.AttributeSchemaDefinition ConvertTo53(this AttributeSchemaDefinition attrSchema)
        {
            if (attrSchema == null) return null;
            var result = new QuestUnifiedConnectorModel.AttributeSchemaDefinition
            {
                Name = attrSchema.Name,
                DisplayName = attrSchema.DisplayName,
                IsSingleValued = attrSchema.IsSingleValued,
                IsObjectReference = attrSchema.IsObjectReference,
                Type = (QuestUnifiedConnectorModel.QcAttributeType)attrSchema.Type
            };
            // The metadata is copied pair by pair through the ICollection interface, because the
            // target exposes MetaData only for reading and a fresh result starts empty. A
            // duplicate key from the source would fail as it would for any dictionary add, and a
            // null MetaData on the source throws.
            foreach (var pair in attrSchema.MetaData)
                result.MetaData.Add(pair);
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ClassSchemaDefinition of Torritix.QuickConnect.UnifiedConnectorModel to ClassSchemaDefinition of JalneBex.ConnectorModel</summary>
        public static QuestUnifiedConnectorModel.ClassSchemaDefinition ConvertTo53(this ClassSchemaDefinition classSchema)
        {
            if (classSchema == null) return null;
            var result = new QuestUnifiedConnectorModel.ClassSchemaDefinition
            {
                Name = classSchema.Name,
                DisplayName = classSchema.DisplayName
            };
            // Metadata is copied pair by pair through the ICollection interface, as for attribute
            // schemas.
            foreach (var pair in classSchema.MetaData)
                result.MetaData.Add(pair);
            return result;
        }
#endif

        /// <summary>Converts Request of Torritix.QuickConnect.ServiceModel.Internal to Request of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Requests.Request ConvertTo53(this Torritix.QuickConnect.ServiceModel.Internal.Request request)
        {
            // The request's attribute values; its reference attributes' names (referenceAttributes) are written alike in both models.
            return XmlConvert<TorritixModel.Request, JalneBex.Common.Requests.Request>(request,
                xml => Regex.Replace(xml, "(?<!<referenceAttributes>)<attributes>.*?</attributes>", m => AttributeTagsTo53(m.Value), RegexOptions.Singleline));
        }

        /// <summary>Converts Connection of Torritix.QuickConnect.ServiceModel.Internal to Connection of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Configuration.Connection ConvertTo53(this Connector.Connection connection)
        {
            return XmlConvert<TorritixModel.Connection, JalneBex.Common.Configuration.Connection>(connection);
        }

        /// <summary>Converts Workflow of Torritix.QuickConnect.ServiceModel.Internal to Workflow of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Configuration.Workflow ConvertTo53(this Connector.Workflow workflow)
        {
            return XmlConvert<TorritixModel.Workflow, JalneBex.Common.Configuration.Workflow>(workflow);
        }

        /// <summary>Converts WorkflowStep of Torritix.QuickConnect.ServiceModel.Internal to WorkflowStep of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Configuration.WorkflowStep ConvertTo53(this Connector.WorkflowStep workflow)
        {
            return XmlConvert<TorritixModel.WorkflowStep, JalneBex.Common.Configuration.WorkflowStep>(workflow);
        }

        /// <summary>Converts LinkedConnectionsPair of Torritix.QuickConnect.ServiceModel.Internal to LinkedConnectionsPair of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Configuration.LinkedConnectionsPair ConvertTo53(this Connector.LinkedConnectionsPair connectionsPair)
        {
            return XmlConvert<TorritixModel.LinkedConnectionsPair, JalneBex.Common.Configuration.LinkedConnectionsPair>(connectionsPair);
        }

#if QC53_CONTRACTS
		/// <summary>Converts PasswordSynchronizationRule of Torritix.QuickConnect.ServiceModel.Internal to PasswordSynchronizationRule of JalneBex.ServiceModel.Internal</summary>
		public static JalneBex.Common.Configuration.PasswordSynchronizationRule ConvertTo53(this TorritixModel.PasswordSynchronizationRule pwdSyncRule)
		{
			// This guard is needed because the result is dereferenced below. XmlConvert alone
			// would return null and the property assignment would then throw.
			if (pwdSyncRule == null)
				return null;
			
			var result = XmlConvert<TorritixModel.PasswordSynchronizationRule, JalneBex.Common.Configuration.PasswordSynchronizationRule>(pwdSyncRule);
			// The 53 rule has no separate switch for running the transformation extension.
			// Clearing the extension when the current rule has it turned off keeps a 53 client
			// from reading a disabled extension as active.
			if (!pwdSyncRule.RunPasswordTransformationExtension)
				result.PasswordTransformationExtension = null;

			return result;
		}
#endif

        /// <summary>Converts QcConnectorInfo of Torritix.QuickConnect.ServiceModel to QcConnectorInfo of JalneBex.ServiceModel</summary>
        public static QuestNew.ConnectorInfo ConvertTo53(this TorritixService.QcConnectorInfo connectorInfo)
        {
            return XmlConvert<TorritixService.QcConnectorInfo, QuestNew.ConnectorInfo>(connectorInfo);
        }

#if QC53_CONTRACTS
        /// <summary>Converts EmailConfig of Torritix.QuickConnect.ServiceModel.Internal to EmailConfig of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.EmailConfig ConvertTo53(this TorritixModel.EmailConfig emailConfig)
        {
            return XmlConvert<TorritixModel.EmailConfig, QuestModel.EmailConfig>(emailConfig);
        }
#endif
        
#if QC53_CONTRACTS
        /// <summary>Converts Timetable of Torritix.QuickConnect.ServiceModel.Internal to the appropriate instance of Timetable of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Scheduling.ITimetable ConvertTo53(this TorritixModel.ITimetable timetable)
        {
            if (timetable == null)
                return null;
            // The timetable is serialized once. The same text serves both to detect the schedule
            // type and as input for the chosen concrete class.
            string xml = XmlTools.GetXmlRepresentation((IXmlSerializable)timetable);
            // The regex reads the scheduleType attribute from the root timetable element. It needs
            // that exact element name, double quotes, and the attribute as the last one before
            // '>'. An element with another attribute after scheduleType, or a self-closing
            // element, gives no match.
            Regex regex = new Regex("(?<=<timetable +scheduleType *= *\")\\w+(?=\" *>)");
            Match match = regex.Match(xml);
            // When the regex finds no match, match.Value is an empty string and Enum.Parse throws,
            // so an unexpected XML shape fails here rather than returning null. Parsing is
            // case-sensitive and takes the enum member name, for example "Weekly".
            ScheduleType type = (ScheduleType)Enum.Parse(typeof(ScheduleType), match.Value);
            // The schedule type picks the concrete 53 timetable class, because ITimetable is an
            // interface and cannot be the target of XmlConvert. The same XML text is then read by
            // that class.
            switch (@type)
            {
                case ScheduleType.Weekly:
                    return XmlTools.CreateFromXmlString<JalneBex.Scheduling.Timetables.WeeklyTimetable>(xml);
                case ScheduleType.Daily:
                    return XmlTools.CreateFromXmlString<JalneBex.Scheduling.Timetables.DailyTimetable>(xml);
                case ScheduleType.Hourly:
                    return XmlTools.CreateFromXmlString<JalneBex.Scheduling.Timetables.HourlyTimetable>(xml);
                default:
                    // Any schedule type besides Weekly, Daily and Hourly has no 53 counterpart
                    // here, so the timetable is dropped and the caller receives settings with a
                    // null Timetable.
                    return null;
            }
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ScheduleSettings of Torritix.QuickConnect.ServiceModel.Internal to ScheduleSettings of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Scheduling.ScheduleSettings ConvertTo53(this TorritixModel.ScheduleSettings settings)
        {
            if (settings == null) return null;
            return new JalneBex.Scheduling.ScheduleSettings
            {
                IsActive = settings.IsActive,
                ServiceIdToRun = settings.ServiceIdToRun,
                Timetable = ConvertTo53(settings.Timetable)
            };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts MappingScheduleConfiguration of Torritix.QuickConnect.ServiceModel.Internal to MappingScheduleConfiguration of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Scheduling.MappingScheduleConfiguration ConvertTo53(this TorritixModel.MappingScheduleConfiguration config)
        {
            if (config == null) return null;
            return new JalneBex.Scheduling.MappingScheduleConfiguration(
                config.LinkedConnectionsPairId,
                config.LinkedObjectTypesPairId,
                ConvertTo53(config.Settings));
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts WorkflowScheduleConfiguration of Torritix.QuickConnect.ServiceModel.Internal to WorkflowScheduleConfiguration of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Scheduling.WorkflowScheduleConfiguration ConvertTo53(this TorritixModel.WorkflowScheduleConfiguration config)
        {
            if (config == null) return null;
            return new JalneBex.Scheduling.WorkflowScheduleConfiguration(
                config.WorkflowId,
                ConvertTo53(config.Settings));
        }
#endif

        /// <summary>Converts ClearSyncHistorySettings of Torritix.QuickConnect.ServiceModel.Internal to ClearSyncHistorySettings of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Configuration.ClearSyncHistorySettings ConvertTo53(this TorritixModel.ClearSyncHistorySettings settings)
        {
            return XmlConvert<TorritixModel.ClearSyncHistorySettings, JalneBex.Common.Configuration.ClearSyncHistorySettings>(settings);
        }

#if QC53_CONTRACTS
        /// <summary>Converts ClearSyncHistoryConfiguration of Torritix.QuickConnect.ServiceModel.Internal to ClearSyncHistoryConfiguration of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Scheduling.ClearSyncHistoryConfiguration ConvertTo53(this TorritixModel.ClearSyncHistoryConfiguration config)
        {
            if (config == null) return null;
            return new JalneBex.Scheduling.ClearSyncHistoryConfiguration(
                ConvertTo53(config.ScheduleSettings),
                ConvertTo53(config.ClearSettings));
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ImportedObjectsStats of Torritix.QuickConnect.ServiceModel.Internal to ImportedObjectsStats of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.ImportedObjectsStats ConvertTo53(this TorritixModel.ImportedObjectsStats stats)
        {
            if (stats == null) return null;
            return new QuestModel.ImportedObjectsStats
            {
                ExecutionsCount = stats.ExecutionsCount,
                LastRunDate = stats.LastRunDate,
                LastValue = stats.LastValue,
                MaximumValue = stats.MaximumValue,
                MeanValue = stats.MeanValue
            };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ConnectionLicenseInformation of Torritix.QuickConnect.ServiceModel.Internal to ConnectionLicenseInformation of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.ConnectionLicenseInformation ConvertTo53(this TorritixModel.ConnectionLicenseInformation licenseInfo)
        {
            if (licenseInfo == null) return null;
            return new QuestModel.ConnectionLicenseInformation(
                ConvertTo53(licenseInfo.ConnectorInfo),
                ConvertTo53(licenseInfo.ConnectionInfo),
                ConvertTo53(licenseInfo.ImportedObjects));
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts SyncHistoryMappingOperation of Torritix.QuickConnect.ServiceModel.Internal to SyncHistoryMappingOperation of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.SyncHistoryMappingOperation ConvertTo53(this TorritixModel.SyncHistoryMappingOperation syncHistoryOperation)
        {
            if (syncHistoryOperation == null) return null;
            // The connection ids go to the constructor because the 53 type takes them there. The
            // rest is copied through the initializer, and the source and target objects are
            // converted individually.
            var result = new JalneBex.SyncHistory.SyncHistoryMappingOperation(syncHistoryOperation.Connection1Id, syncHistoryOperation.Connection2Id)
            {
                SourceObject = ConvertTo53(syncHistoryOperation.SourceObject),
                TargetObject = ConvertTo53(syncHistoryOperation.TargetObject),
                MappingType = (JalneBex.Common.Operations.QcMappingType)syncHistoryOperation.MappingType,
                Id = syncHistoryOperation.Id,
                MappingRunId = syncHistoryOperation.MappingRunId,
                WorkflowRunId = syncHistoryOperation.WorkflowRunId,
                WorkflowStepRunId = syncHistoryOperation.WorkflowStepRunId,
                OperationTime = syncHistoryOperation.OperationTime,
                ServiceId = syncHistoryOperation.ServiceId,
                ServiceName = syncHistoryOperation.ServiceName
            };
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IMappingOperationResult of Torritix.QuickConnect.ServiceModel.Internal to IMappingOperationResult of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.IMappingOperationResult ConvertTo53(this TorritixModel.IMappingOperationResult operation)
        {
            // The `as` cast gives null for any result that is not a SyncHistoryMappingOperation,
            // and the called overload returns null for null. Other implementations are therefore
            // converted to null rather than rejected.
            return ConvertTo53(operation as TorritixModel.SyncHistoryMappingOperation);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IMappingOperation of Torritix.QuickConnect.ServiceModel.Internal to IMappingOperation of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Operations.IMappingOperation ConvertTo53(this TorritixModel.IMappingOperation operation)
        {
            // The checks are tried in order and the first match wins. Manual, test-mode and
            // sync-history mapping operations are handled, and any other implementation, or null,
            // returns null.
            if (operation is TorritixModel.ManualMappingOperation)
            {
                var result = new JalneBex.ExecutionStorage.ManualMappingOperation(operation.Connection1Id, operation.Connection2Id);
                // A manual operation keeps its objects in an indexer keyed by connection id.
                // Connection1 becomes the 53 source object and Connection2 the target. Both ids
                // must be present in that indexer.
                result.SourceObject = ConvertTo53(operation.Object[operation.Connection1Id]);
                result.TargetObject = ConvertTo53(operation.Object[operation.Connection2Id]);
                return result;
            }
            if (operation is TorritixModel.TestModeMappingOperation)
            {
                var op = operation as TorritixModel.TestModeMappingOperation;
                var result = new JalneBex.ExecutionStorage.TestModeMappingOperation(op.Connection1Id, op.Connection2Id);
                result.SourceObject = ConvertTo53(op.SourceObject);
                result.TargetObject = ConvertTo53(op.TargetObject);
                result.MappingType = (JalneBex.Common.Operations.QcMappingType)op.MappingType;
                result.IsAlreadyMapped = op.IsAlreadyMapped;
                result.SourceObjectId = op.SourceObjectId;
                result.TargetObjectId = op.TargetObjectId;
                return result;
            }
            if (operation is TorritixModel.SyncHistoryMappingOperation)
            {
                return ConvertTo53(operation as TorritixModel.SyncHistoryMappingOperation);
            }
            return null;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts SyncHistoryOperation of Torritix.QuickConnect.ServiceModel.Internal to SyncHistoryOperation of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.SyncHistoryOperation ConvertTo53(this TorritixModel.SyncHistoryOperation syncHistoryOperation)
        {
            if(syncHistoryOperation == null) return null;
            var result = new JalneBex.SyncHistory.SyncHistoryOperation
            {
                Id = syncHistoryOperation.Id,
                OriginalOperationId = syncHistoryOperation.OriginalOperationId,
                SourceObject = ConvertTo53(syncHistoryOperation.SourceObject),
                TargetObject = ConvertTo53(syncHistoryOperation.TargetObject),
                WorkflowRunId = syncHistoryOperation.WorkflowRunId,
                WorkflowStepRunId = syncHistoryOperation.WorkflowStepRunId,
                SourceConnectionId = syncHistoryOperation.SourceConnectionId,
                TargetConnectionId = syncHistoryOperation.TargetConnectionId,
                Type = (JalneBex.Common.Operations.OperationType)syncHistoryOperation.Type,
                OperationRequest = ConvertTo53(syncHistoryOperation.OperationRequest),
                BackSyncRequest = ConvertTo53(syncHistoryOperation.BackSyncRequest),
                ErrorMessage = syncHistoryOperation.ErrorMessage,
                ServiceId = syncHistoryOperation.ServiceId,
                ServiceName = syncHistoryOperation.ServiceName,
                OperationTime = syncHistoryOperation.OperationTime,
                ResultObject = ConvertTo53(syncHistoryOperation.ResultObject),
                BackSyncResultObject = ConvertTo53(syncHistoryOperation.BackSyncResultObject)
            };
            return result;
        }
#endif
        
#if QC53_CONTRACTS
        /// <summary>Converts IOperationResult of Torritix.QuickConnect.ServiceModel.Internal to IOperationResult of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Operations.IOperationResult ConvertTo53(this TorritixModel.IOperationResult operation)
        {
            // Only SyncHistoryOperation results convert. Other IOperationResult implementations
            // become null through the failed `as` cast.
            return ConvertTo53(operation as TorritixModel.SyncHistoryOperation);
        }
#endif
        
#if QC53_CONTRACTS
        /// <summary>Converts IOperation of Torritix.QuickConnect.ServiceModel.Internal to IOperation of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Operations.IOperation ConvertTo53(this TorritixModel.IOperation operation)
        {
            // Test-mode operations are built field by field. Sync-history operations reuse their
            // own overload, and every other type, or null, converts to null.
            if (operation is TorritixModel.TestModeOperation)
            {
                var op = operation as TorritixModel.TestModeOperation;
                return new JalneBex.ExecutionStorage.TestModeOperation
                {
                    SourceObject = ConvertTo53(op.SourceObject),
                    TargetObject = ConvertTo53(op.TargetObject),
                    SourceObjectId = op.SourceObjectId,
                    TargetObjectId = op.TargetObjectId,
                    WorkflowRunId = op.WorkflowRunId,
                    WorkflowStepRunId = op.WorkflowStepRunId,
                    OperationId = op.OperationId,
                    SourceConnectionId = op.SourceConnectionId,
                    TargetConnectionId = op.TargetConnectionId,
                    Type = (JalneBex.Common.Operations.OperationType)op.Type,
                    OperationRequest = ConvertTo53(op.OperationRequest),
                    BackSyncRequest = ConvertTo53(op.BackSyncRequest)
                };
            }
            if (operation is TorritixModel.SyncHistoryOperation)
            {
                return ConvertTo53(operation as TorritixModel.SyncHistoryOperation);
            }
            return null;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IRefAttributeOperationValue of Torritix.QuickConnect.ServiceModel.Internal to IRefAttributeOperationValue of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Operations.IRefAttributeOperationValue ConvertTo53(this TorritixModel.IRefAttributeOperationValue operationValue)
        {
            if(operationValue == null) return null;
            // The concrete 53 RefAttributeOperationValue is built whatever implementation the
            // source is. Both system entries convert through XML and may be null.
            return new QuestModel.RefAttributeOperationValue()
            {
                ValueSystemEntry = ConvertTo53(operationValue.ValueSystemEntry),
                ReplacedValueSystemEntry = ConvertTo53(operationValue.ReplacedValueSystemEntry),
                AttributeOperation = (QuestUnifiedConnectorModel.QcAttributeOperation)operationValue.AttributeOperation
            };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IMappingSyncHistoryRun of Torritix.QuickConnect.ServiceModel.Internal to IMappingSyncHistoryRun of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.IMappingSyncHistoryRun ConvertTo53(this TorritixModel.IMappingSyncHistoryRun run)
        {
            if (run == null) return null;
            JalneBex.SyncHistory.MappingSyncHistoryRun result;
            // Values are copied field by field because the 53 run is a concrete class while the
            // source is only an interface.
            result = new JalneBex.SyncHistory.MappingSyncHistoryRun
                {
                    Connection1Id = run.Connection1Id,
                    Connection2Id = run.Connection2Id,
                    Connection1Name = run.ConnectionName(run.Connection1Id),
                    Connection2Name = run.ConnectionName(run.Connection2Id),
                    ObjectType1 = run.ObjectType(run.Connection1Id),
                    ObjectType2 = run.ObjectType(run.Connection2Id),
                    RunId = run.RunId,
                    StartTime = run.StartTime,
                    EndTime = run.EndTime,
                    IsQuickRun = run.IsQuickRun,
                    IsScheduled = run.IsScheduled,
                    IsUnmappingRun = run.IsUnmappingRun,
                    LinkedConnectionsPairId = run.LinkedConnectionsPairId,
                    LinkedObjectTypesPairId = run.LinkedObjectTypesPairId,
                    ErrorMessage = run.ErrorMessage,
                    ServiceId = run.ServiceId,
                    ServiceName = run.ServiceName
                };
            // Counters are copied by writing the current collection to XML and reading it into the
            // collection the new 53 run already owns. Counters is not assigned, so it is filled in
            // place.
            string xml = CountersXml53(run.Counters);
            // ReadInOuterScope passes a reader positioned on the XML to the lambda, and the lambda
            // makes the target collection read itself. The result's Counters must be non-null
            // here, meaning the constructor must create it.
            XmlTools.ReadInOuterScope(xml, result.Counters, (r, col) => col.ReadXml(r));
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IWorkflowSyncHistoryRun of Torritix.QuickConnect.ServiceModel.Internal to IWorkflowSyncHistoryRun of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.IWorkflowSyncHistoryRun ConvertTo53(this TorritixModel.IWorkflowSyncHistoryRun run)
        {
            if (run == null) return null;
            var result = new JalneBex.SyncHistory.WorkflowSyncHistoryRun
                {
                    RunId = run.RunId,
                    StartTime = run.StartTime,
                    EndTime = run.EndTime,
                    IsQuickRun = run.IsQuickRun,
                    IsScheduled = run.IsScheduled,
                    ErrorMessage = run.ErrorMessage,
                    ServiceId = run.ServiceId,
                    ServiceName = run.ServiceName,
                    WorkflowId = run.WorkflowId,
                    WorkflowName = run.RunName,
                    HasErrorCounters = run.Status == TorritixModel.RunStatus.Failed
                };
            return result;
        }
#endif

        /// <summary>Converts IWorkflowStepSyncHistoryRun of Torritix.QuickConnect.ServiceModel.Internal to IWorkflowStepSyncHistoryRun of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.IWorkflowStepSyncHistoryRun ConvertTo53(this TorritixModel.IWorkflowStepSyncHistoryRun run)
        {
            if (run == null) return null;
            JalneBex.SyncHistory.WorkflowStepSyncHistoryRun result;
            // StepConfig converts through the run-configuration overload, so non-Impl
            // configurations become null.
            result = new JalneBex.SyncHistory.WorkflowStepSyncHistoryRun
                {
                    SourceConnectionName = run.SourceConnectionName,
                    TargetConnectionName = run.TargetConnectionName,
                    WorkflowName = run.WorkflowName,
                    WorkflowRunId = run.WorkflowRunId,
                    StepRunId = run.StepRunId,
                    StartTime = run.StartTime,
                    EndTime = run.EndTime,
                    ErrorMessage = run.ErrorMessage,
                    ServiceId = run.ServiceId,
                    ServiceName = run.ServiceName,
                    StepConfig = ConvertTo53(run.StepConfig)
                };
            // This uses the same in-place counter copy as the mapping run: serialize the source
            // counters, then let the existing target collection read them.
            string xml = CountersXml53(run.Counters);
            XmlTools.ReadInOuterScope(xml, result.Counters, (r, col) => col.ReadXml(r));
            return result;
        }

#if QC53_CONTRACTS
        /// <summary>Converts IMappingRunConfiguration of Torritix.QuickConnect.ServiceModel.Internal to IMappingRunConfiguration of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.IMappingRunConfiguration ConvertTo53(this TorritixModel.IMappingRunConfiguration runConfig)
        {
            // Only MappingRunConfigurationImpl can pass through the XML round trip. Other
            // implementations of the interface fail the `as` cast and convert to null.
            return XmlConvert<TorritixModel.MappingRunConfigurationImpl, JalneBex.SyncHistory.MappingRunConfigurationImpl>(runConfig as TorritixModel.MappingRunConfigurationImpl);
        }
#endif

        /// <summary>Converts IWorkflowStepRunConfiguration of Torritix.QuickConnect.ServiceModel.Internal to IWorkflowStepRunConfiguration of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.SyncHistory.IWorkflowStepRunConfiguration ConvertTo53(this TorritixModel.IWorkflowStepRunConfiguration runConfig)
        {
            // As with mapping run configurations, only WorkflowStepRunConfigurationImpl converts,
            // and other implementations become null.
            return XmlConvert<TorritixModel.WorkflowStepRunConfigurationImpl, JalneBex.SyncHistory.WorkflowStepRunConfigurationImpl>(runConfig as TorritixModel.WorkflowStepRunConfigurationImpl);
        }

        /// <summary>Converts AttributeSchemaCollection of Torritix.QuickConnect.ServiceModel.Internal to AttributeSchemaCollection of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Schema.AttributeSchemaCollection ConvertTo53(this TorritixModel.AttributeSchemaCollection schema)
        {
            return XmlConvert<TorritixModel.AttributeSchemaCollection, JalneBex.Common.Schema.AttributeSchemaCollection>(schema);
        }

        /// <summary>Converts ClassSchemaCollection of Torritix.QuickConnect.ServiceModel.Internal to ClassSchemaCollection of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Common.Schema.ClassSchemaCollection ConvertTo53(this TorritixModel.ClassSchemaCollection schema)
        {
            return XmlConvert<TorritixModel.ClassSchemaCollection, JalneBex.Common.Schema.ClassSchemaCollection>(schema);
        }

        /// <summary>Converts QcCounterCollection of Torritix.QuickConnect.ServiceModel.Internal to types of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Counters.QcCounterCollection ConvertTo53(this TorritixModel.QcCounterCollection counters)
        {
            return counters == null ? null : XmlTools.CreateFromXmlString<JalneBex.Counters.QcCounterCollection>(CountersXml53(counters));
        }

        /// <summary>The counters' XML as the 53 collection reads it: counters of the types 53 lacks (ImportObjectsArrangedFromDuplicates, NotFilteredObjects) are left out.</summary>
        private static string CountersXml53(TorritixModel.QcCounterCollection counters)
        {
            var known = new TorritixModel.QcCounterCollection();
            known.AddRange(counters.Where(c => Enum.IsDefined(typeof(JalneBex.Counters.QcCounterType), c.Descriptor.CounterType.ToString())));
            return XmlTools.GetXmlRepresentation(known);
        }

#if QC53_CONTRACTS
        /// <summary>Converts WorkflowStatus of Torritix.QuickConnect.ServiceModel.Internal to type of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Execution.Statuses.WorkflowStatus ConvertTo53(this TorritixModel.WorkflowStatus status)
        {
            if(status == null) return null;
            // Step statuses are projected lazily with a LINQ query. Each conversion runs whenever
            // the 53 constructor, or later code, enumerates the sequence, and never runs if
            // nothing enumerates it. StepStatuses must be non-null or enumeration throws.
            return new JalneBex.Execution.Statuses.WorkflowStatus(status.RunId, status.WorkflowId, status.WorkflowName, (JalneBex.Execution.Statuses.ExecutionMode)status.Mode, (JalneBex.Execution.Statuses.ExecutionStage)status.Stage, ConvertTo53(status.CurrentStepStatus),
                                                 from stepStatus in status.StepStatuses select ConvertTo53(stepStatus), status.ErrorMessage,
                                                 status.ServiceId, status.ServiceName, status.IsScheduled, status.StartTime, status.EndTime);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts WorkflowStepStatus of Torritix.QuickConnect.ServiceModel.Internal to type of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.Execution.Statuses.WorkflowStepStatus ConvertTo53(this TorritixModel.WorkflowStepStatus status)
        {
            if (status == null) return null;
            // The constructor arguments are positional, so swapping two same-typed values, such as
            // the source and target connection ids, would compile and convert wrongly.
            return new JalneBex.Execution.Statuses.WorkflowStepStatus(status.StepRunId, status.StepId, status.StepName, (JalneBex.Common.Configuration.SyncSettingsType)status.StepType,
                                                     status.SourceConnectionId, status.SourceConnectionName, status.TargetConnectionId, status.TargetConnectionName, (JalneBex.Execution.Statuses.ExecutionStage)status.Stage,
                                                     ConvertTo53(status.Counters), status.ErrorMessage, status.StartTime, status.EndTime);
        }
#endif

#if QC53_CONTRACTS
		/// <summary>Converts MappingStatus of Torritix.QuickConnect.ServiceModel.Internal to type of JalneBex.ServiceModel.Internal</summary>
		public static JalneBex.Execution.Statuses.MappingStatus ConvertTo53(this TorritixModel.MappingStatus status)
		{
			if (status == null) return null;
			// The 53 status takes flat names and object types, so each is looked up on the current
			// status by the matching connection id. The argument order must follow the 53
			// constructor's parameter order exactly.
			return new JalneBex.Execution.Statuses.MappingStatus(status.RunId, status.IsUnmappingRun, status.LinkedConnectionsPairId, status.LinkedObjectTypesPairId,
												status.Connection1Id, status.Connection2Id, status.ConnectionName(status.Connection1Id), status.ConnectionName(status.Connection2Id),
												status.ObjectType(status.Connection1Id), status.ObjectType(status.Connection2Id), (JalneBex.Execution.Statuses.ExecutionMode)status.Mode, (JalneBex.Execution.Statuses.ExecutionStage)status.Stage,
												ConvertTo53(status.Counters), status.ErrorMessage, status.ServiceId, status.ServiceName, status.IsScheduled, status.StartTime, status.EndTime);
		}
#endif

        #endregion Public methods

        /// <summary>Converts ConnectionEntry of Torritix.QuickConnect.ServiceModel.Internal to ConnectionEntry of JalneBex.ServiceModel</summary>
        public static JalneBex.ServiceModel.DataContracts.PasswordManagerContracts.ConnectionEntry ConvertTo53(this Torritix.QuickConnect.ServiceModel.Internal.ConnectionEntry entry)
        {
            if (entry == null) return null;
            
            // Field names are lower case in both models and are copied one to one.
            return new JalneBex.ServiceModel.DataContracts.PasswordManagerContracts.ConnectionEntry
            {
                id = entry.id,
                name = entry.name,
                description = entry.description,
                connectorInfoId = entry.connectorInfoId,
                projectId = entry.projectId,
                targetObjectType = entry.targetObjectType,
                typeProcessorId = entry.typeProcessorId,
                isCanChangePassword = entry.isCanChangePassword,
                isCanResetPassword = entry.isCanResetPassword
            };
        }

        /// <summary>Converts DbConfig of Torritix.QuickConnect.ServiceModel.Internal to DbConfig of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig ConvertTo53(this TorritixModel.DbConfig config)
        {
            if (config == null)
                return null;

            // Both the clear-text and the encrypted password values are copied as given. Neither
            // is derived from the other here.
            return new JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig
                {
                    Database = config.Database,
                    DataSource = config.DataSource,
                    UserId = config.UserId,
                    IntegratedSecurity = config.IntegratedSecurity,
                    ClearTextPassword = config.ClearTextPassword,
                    EncryptedPassword = config.EncryptedPassword
                };
        }

        /// <summary>Converts ServiceInstanceInfo of Torritix.QuickConnect.ServiceModel.Internal to ServiceInstanceInfo of JalneBex.ServiceModel.Internal</summary>
        public static JalneBex.ServiceModel.DataContracts.ServiceDb.ServiceInstanceInfo ConvertTo53(this TorritixModel.ServiceInstanceInfo info)
        {
            if (info == null)
                return null;

            return new JalneBex.ServiceModel.DataContracts.ServiceDb.ServiceInstanceInfo
                       {
                           ComputerName = info.ComputerName,
                           ServiceId = info.ServiceId,
                           ServiceVersion = info.ServiceVersion
                       };
        }

#if QC53_CONTRACTS
        /// <summary>Converts ServiceLoggingConfigurationInfo of Torritix.QuickConnect.ServiceModel.Internal to ServiceLoggingConfigurationInfo of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.ServiceLoggingConfigurationInfo ConvertTo53(this TorritixModel.ServiceLoggingConfigurationInfo info)
        {
            if (info == null)
                return null;

            return new QuestModel.ServiceLoggingConfigurationInfo
                       {
                           FileLogLevel = info.FileLogLevel,
                           EventLogLevel = info.EventLogLevel,
                           LogPath = info.LogPath
                       };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ServiceHostOpeningStatus of Torritix.QuickConnect.ServiceModel.Internal to ServiceHostOpeningStatus of JalneBex.ServiceModel.Internal</summary>
        public static QuestModel.ServiceHostOpeningStatus ConvertTo53(this TorritixModel.ServiceHostOpeningStatus status)
        {
            if (status == null)
                return null;

            return new QuestModel.ServiceHostOpeningStatus
            {
                Name = status.Name,
                ErrorDetails = status.ErrorDetails,
                Result = (QuestModel.ServiceHostOpeningResult)status.Result
            };
        }
#endif

        #region Public methods of ConvertFrom53

#if QC53_CONTRACTS
        /// <summary>Converts IConnectionParameterCollection of JalneBex.ConnectorModel to ConnectionParameterCollection of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static IConnectionParameterCollection ConvertFrom53(this QuestUnifiedConnectorModel.IConnectionParameterCollection parameters)
        {
            if (parameters == null) return null;
            var result = new TorritixModel.ConnectionParameterCollection();
            foreach (var parameter in parameters)
                result.Add(parameter.Name, parameter.Value);
            return result;
        }
#endif

        /// <summary>Converts SystemEntry of JalneBex.ConnectorModel to SystemEntry of Torritix.QuickConnect.UnifiedConnectorModel</summary>
        public static SystemEntry ConvertFrom53(this QuestUnifiedConnectorModel.SystemEntry systemEntry53)
        {
            // The reverse XML round trip also returns null for null.
            // The 53 attribute collections (qcAttributeCollection / qcAttribute) become the current model's attributes / attr elements;
            // the attributes of the 53 object identifier (the unique ids, from which the current model builds the anchor) join the entry's attributes.
            return XmlConvert<QuestUnifiedConnectorModel.SystemEntry, SystemEntry>(systemEntry53, AttributeTagsFrom53);
        }

        /// <summary>Converts ContainerEntry of JalneBex.ConnectorModel to ContainerEntry of Torritix.QuickConnect.UnifiedConnectorModel</summary>
        public static ContainerEntry ConvertFrom53(this QuestUnifiedConnectorModel.ContainerEntry containerEntry53)
        {
            if (containerEntry53 == null) return null;
            return new ContainerEntry
            {
                Id = containerEntry53.Id,
                Path = containerEntry53.Path,
                ObjectType = containerEntry53.ObjectType,
                Description = containerEntry53.Description,
                DisplayName = containerEntry53.DisplayName,
                ParentPrintablePath = containerEntry53.ParentPrintablePath
            };
        }

#if QC53_CONTRACTS
        /// <summary>Converts ScopeEntry of JalneBex.ConnectorModel to ScopeEntry of Torritix.QuickConnect.UnifiedConnectorModel</summary>
        public static ScopeEntry ConvertFrom53(this QuestUnifiedConnectorModel.ScopeEntry scopeEntry53)
        {
            if (scopeEntry53 == null) return null;
            // A scope entry with a null Container still converts, because the ContainerEntry
            // overload returns null for null. The Type value is passed through unchanged.
            return new ScopeEntry(scopeEntry53.Container.ConvertFrom53(),
                                  (ScopeEntryType)scopeEntry53.Type);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts list of ScopeEntry of JalneBex.ConnectorModel to list of ScopeEntry of Torritix.QuickConnect.UnifiedConnectorModel</summary>
        public static List<ScopeEntry> ConvertFrom53(this List<QuestUnifiedConnectorModel.ScopeEntry> scope)
        {
            if (scope == null) return null;
            // Each element is converted in order, so null elements become null entries and the
            // list keeps the same length.
            return (from QuestUnifiedConnectorModel.ScopeEntry scopeEntry in scope
                    select ConvertFrom53(scopeEntry)).ToList();
        }
#endif

        /// <summary>Converts QcAttributeNameCollection of JalneBex.ConnectorModel to QcAttributeNameCollection of Torritix.QuickConnect.UnifiedConnectorModel</summary>
        public static QcAttributeNameCollection ConvertFrom53(this QuestUnifiedConnectorModel.QcAttributeNameCollection collection53)
        {
            if (collection53 == null) return null;
            var result = new QcAttributeNameCollection();
            // The 53 names are added in order. Duplicates stay only if the target collection
            // accepts them.
            result.AddRange(collection53);
            return result;
        }

        /// <summary>Converts Request of JalneBex.ServiceModel.Internal to Request of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static Connector.Request ConvertFrom53(this JalneBex.Common.Requests.Request request53)
        {
            return XmlConvert<JalneBex.Common.Requests.Request, Connector.Request>(request53, AttributeTagsFrom53);
        }

        /// <summary>Converts Connection of JalneBex.ServiceModel.Internal to Connection of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static Connector.Connection ConvertFrom53(this JalneBex.Common.Configuration.Connection connection53)
        {
            return XmlConvert<JalneBex.Common.Configuration.Connection, Connector.Connection>(connection53);
        }

        /// <summary>Converts Workflow of JalneBex.ServiceModel.Internal to Workflow of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static Connector.Workflow ConvertFrom53(this JalneBex.Common.Configuration.Workflow workflow53)
        {
            return XmlConvert<JalneBex.Common.Configuration.Workflow, Connector.Workflow>(workflow53);
        }

        /// <summary>Converts LinkedConnectionsPair of JalneBex.ServiceModel.Internal to LinkedConnectionsPair of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static Connector.LinkedConnectionsPair ConvertFrom53(this JalneBex.Common.Configuration.LinkedConnectionsPair connectionsPair53)
        {
            return XmlConvert<JalneBex.Common.Configuration.LinkedConnectionsPair, Connector.LinkedConnectionsPair>(connectionsPair53);
        }

		/// <summary>Converts PasswordSynchronizationRule of JalneBex.ServiceModel.Internal to PasswordSynchronizationRule of Torritix.QuickConnect.ServiceModel.Internal</summary>
		public static TorritixModel.PasswordSynchronizationRule ConvertFrom53(this JalneBex.Common.Configuration.PasswordSynchronizationRule pwdSyncRule53)
		{
			// The explicit null check is needed because result is dereferenced right after the
			// conversion.
			if (pwdSyncRule53 == null)
				return null;

			var result = XmlConvert<JalneBex.Common.Configuration.PasswordSynchronizationRule, TorritixModel.PasswordSynchronizationRule>(pwdSyncRule53);
			// This is the reverse of ConvertTo53. The 53 model has no run flag, so it is derived
			// from the extension. The flag is true only when a "ScriptText" parameter exists and
			// has a non-empty value. With no extension at all the flag keeps whatever the XML read
			// produced.
			if (result.PasswordTransformationExtension != null)
			{
				TorritixService.ExtensionParameter parameter;
				// TryGetValue avoids an exception when the parameter is absent. A missing key and
				// an empty or null script value are both treated as "do not run".
				if (result.PasswordTransformationExtension.Parameters.TryGetValue("ScriptText", out parameter))
					result.RunPasswordTransformationExtension = !string.IsNullOrEmpty(parameter.Value);
				else
					result.RunPasswordTransformationExtension = false;
			}
			return result;
		}

        /// <summary>Converts Filter of JalneBex.ServiceModel to Filter of Torritix.QuickConnect.ServiceModel</summary>
        public static TorritixService.Filter ConvertFrom53(this JalneBex.Common.Configuration.Filter filter53)
        {
            return XmlConvert<JalneBex.Common.Configuration.Filter, TorritixService.Filter>(filter53);
        }
#if QC53_CONTRACTS
        /// <summary>Converts EmailConfig of JalneBex.ServiceModel.Internal to EmailConfig of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.EmailConfig ConvertFrom53(this QuestModel.EmailConfig emailConfig53)
        {
            return XmlConvert<QuestModel.EmailConfig, TorritixModel.EmailConfig>(emailConfig53);
        }
#endif
        
#if QC53_CONTRACTS
        /// <summary>Converts Timetable of JalneBex.ServiceModel.Internal to Timetable of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ITimetable ConvertFrom53(this JalneBex.Scheduling.ITimetable timetable53)
        {
            if (timetable53 == null)
                return null;
            // The 53 timetable is serialized once so the text can be inspected and re-read.
            string xml = XmlTools.GetXmlRepresentation(timetable53);
            // This mirrors ConvertTo53(ITimetable). The same element name, attribute order and
            // quoting are needed, and the regex parses 53 XML using the current ScheduleType enum,
            // so both sides must serialize schedule names identically.
            Regex regex = new Regex("(?<=<timetable +scheduleType *= *\")\\w+(?=\" *>)");
            Match match = regex.Match(xml);
            // A missing match yields an empty string and Enum.Parse throws. Names present in the
            // 53 XML but absent from the current ScheduleType enum also throw here.
            ScheduleType type = (ScheduleType)Enum.Parse(typeof(ScheduleType), match.Value);
            switch (@type)
            {
                case ScheduleType.Weekly:
                    return XmlTools.CreateFromXmlString<TorritixModel.WeeklyTimetable>(xml);
                case ScheduleType.Daily:
                    return XmlTools.CreateFromXmlString<TorritixModel.DailyTimetable>(xml);
                case ScheduleType.Hourly:
                    return XmlTools.CreateFromXmlString<TorritixModel.HourlyTimetable>(xml);
                default:
                    // Schedule types not listed here convert to null rather than failing.
                    return null;
            }
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ScheduleSettings of JalneBex.ServiceModel.Internal to ScheduleSettings of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ScheduleSettings ConvertFrom53(this JalneBex.Scheduling.ScheduleSettings settings)
        {
            if (settings == null) return null;
            return new TorritixModel.ScheduleSettings
            {
                IsActive = settings.IsActive,
                ServiceIdToRun = settings.ServiceIdToRun,
                Timetable = ConvertFrom53(settings.Timetable)
            };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts MappingScheduleConfiguration of JalneBex.ServiceModel.Internal to MappingScheduleConfiguration of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.MappingScheduleConfiguration ConvertFrom53(this JalneBex.Scheduling.MappingScheduleConfiguration config53)
        {
            if (config53 == null) return null;
            return new TorritixModel.MappingScheduleConfiguration(
                    config53.LinkedConnectionsPairId,
                    config53.LinkedObjectTypesPairId,
                    ConvertFrom53(config53.Settings));
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts WorkflowScheduleConfiguration of JalneBex.ServiceModel.Internal to WorkflowScheduleConfiguration of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.WorkflowScheduleConfiguration ConvertFrom53(this JalneBex.Scheduling.WorkflowScheduleConfiguration config53)
        {
            if (config53 == null) return null;
            return new TorritixModel.WorkflowScheduleConfiguration(
                config53.WorkflowId,
                ConvertFrom53(config53.Settings));
        }
#endif

        /// <summary>Converts ClearSyncHistorySettings of JalneBex.ServiceModel.Internal to ClearSyncHistorySettings of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ClearSyncHistorySettings ConvertFrom53(this JalneBex.Common.Configuration.ClearSyncHistorySettings settings53)
        {
            return XmlConvert<JalneBex.Common.Configuration.ClearSyncHistorySettings, TorritixModel.ClearSyncHistorySettings>(settings53);
        }

#if QC53_CONTRACTS
        /// <summary>Converts ClearSyncHistoryConfiguration of JalneBex.ServiceModel.Internal to ClearSyncHistoryConfiguration of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ClearSyncHistoryConfiguration ConvertFrom53(this JalneBex.Scheduling.ClearSyncHistoryConfiguration config53)
        {
            if (config53 == null) return null;
            return new TorritixModel.ClearSyncHistoryConfiguration(
                ConvertFrom53(config53.ScheduleSettings),
                ConvertFrom53(config53.ClearSettings));
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts SyncHistoryMappingOperation of JalneBex.ServiceModel.Internal to SyncHistoryMappingOperation of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.SyncHistoryMappingOperation ConvertFrom53(this JalneBex.SyncHistory.SyncHistoryMappingOperation syncHistoryOperation)
        {
            if (syncHistoryOperation == null) return null;
            // The connection ids go to the constructor as in ConvertTo53. The remaining fields are
            // copied, and the system entries convert through XML.
            var result = new TorritixModel.SyncHistoryMappingOperation(syncHistoryOperation.Connection1Id, syncHistoryOperation.Connection2Id)
            {
                SourceObject = ConvertFrom53(syncHistoryOperation.SourceObject),
                TargetObject = ConvertFrom53(syncHistoryOperation.TargetObject),
                MappingType = (TorritixModel.QcMappingType)syncHistoryOperation.MappingType,
                Id = syncHistoryOperation.Id,
                MappingRunId = syncHistoryOperation.MappingRunId,
                WorkflowRunId = syncHistoryOperation.WorkflowRunId,
                WorkflowStepRunId = syncHistoryOperation.WorkflowStepRunId,
                OperationTime = syncHistoryOperation.OperationTime,
                ServiceId = syncHistoryOperation.ServiceId,
                ServiceName = syncHistoryOperation.ServiceName
            };
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IMappingOperationResult of JalneBex.ServiceModel.Internal to IMappingOperationResult of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.IMappingOperationResult ConvertFrom53(this QuestModel.IMappingOperationResult operation)
        {
            // Results that are not SyncHistoryMappingOperation become null through the `as` cast.
            return ConvertFrom53(operation as JalneBex.SyncHistory.SyncHistoryMappingOperation);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IMappingOperation of JalneBex.ServiceModel.Internal to IMappingOperation of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.IMappingOperation ConvertFrom53(this JalneBex.Common.Operations.IMappingOperation operation)
        {
            // This mirrors ConvertTo53(IMappingOperation): same order and same null fallback for
            // unknown kinds.
            if (operation is JalneBex.ExecutionStorage.ManualMappingOperation)
            {
                var result = new TorritixModel.ManualMappingOperation(operation.Connection1Id, operation.Connection2Id);
                // Connection1's object becomes the source object and Connection2's the target.
                // Both ids must be keys of the Object indexer.
                result.SourceObject = ConvertFrom53(operation.Object[operation.Connection1Id]);
                result.TargetObject = ConvertFrom53(operation.Object[operation.Connection2Id]);
                return result;
            }
            if (operation is JalneBex.ExecutionStorage.TestModeMappingOperation)
            {
                var op = operation as JalneBex.ExecutionStorage.TestModeMappingOperation;
                var result = new TorritixModel.TestModeMappingOperation(op.Connection1Id, op.Connection2Id);
                result.SourceObject = ConvertFrom53(op.SourceObject);
                result.TargetObject = ConvertFrom53(op.TargetObject);
                result.MappingType = (TorritixModel.QcMappingType)op.MappingType;
                result.IsAlreadyMapped = op.IsAlreadyMapped;
                result.SourceObjectId = op.SourceObjectId;
                result.TargetObjectId = op.TargetObjectId;
                return result;
            }
            if (operation is JalneBex.SyncHistory.SyncHistoryMappingOperation)
            {
                return ConvertFrom53(operation as JalneBex.SyncHistory.SyncHistoryMappingOperation);
            }
            return null;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts SyncHistoryOperation of JalneBex.ServiceModel.Internal to SyncHistoryOperation of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.SyncHistoryOperation ConvertFrom53(this JalneBex.SyncHistory.SyncHistoryOperation syncHistoryOperation)
        {
            if(syncHistoryOperation == null) return null;
            // Requests and result objects convert through XML round trips, and null members stay
            // null.
            var result = new TorritixModel.SyncHistoryOperation
            {
                Id = syncHistoryOperation.Id,
                OriginalOperationId = syncHistoryOperation.OriginalOperationId,
                SourceObject = ConvertFrom53(syncHistoryOperation.SourceObject),
                TargetObject = ConvertFrom53(syncHistoryOperation.TargetObject),
                WorkflowRunId = syncHistoryOperation.WorkflowRunId,
                WorkflowStepRunId = syncHistoryOperation.WorkflowStepRunId,
                SourceConnectionId = syncHistoryOperation.SourceConnectionId,
                TargetConnectionId = syncHistoryOperation.TargetConnectionId,
                Type = (TorritixModel.OperationType)syncHistoryOperation.Type,
                OperationRequest = ConvertFrom53(syncHistoryOperation.OperationRequest),
                BackSyncRequest = ConvertFrom53(syncHistoryOperation.BackSyncRequest),
                ErrorMessage = syncHistoryOperation.ErrorMessage,
                ServiceId = syncHistoryOperation.ServiceId,
                ServiceName = syncHistoryOperation.ServiceName,
                OperationTime = syncHistoryOperation.OperationTime,
                ResultObject = ConvertFrom53(syncHistoryOperation.ResultObject),
                BackSyncResultObject = ConvertFrom53(syncHistoryOperation.BackSyncResultObject)
            };
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IOperation of JalneBex.ServiceModel.Internal to IOperation of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.IOperation ConvertFrom53(this JalneBex.Common.Operations.IOperation operation)
        {
            // Only test-mode and sync-history operations convert. Anything else, including null,
            // becomes null.
            if (operation is JalneBex.ExecutionStorage.TestModeOperation)
            {
                var op = operation as JalneBex.ExecutionStorage.TestModeOperation;
                return new TorritixModel.TestModeOperation
                {
                    SourceObject = ConvertFrom53(op.SourceObject),
                    TargetObject = ConvertFrom53(op.TargetObject),
                    SourceObjectId = op.SourceObjectId,
                    TargetObjectId = op.TargetObjectId,
                    WorkflowRunId = op.WorkflowRunId,
                    WorkflowStepRunId = op.WorkflowStepRunId,
                    OperationId = op.OperationId,
                    SourceConnectionId = op.SourceConnectionId,
                    TargetConnectionId = op.TargetConnectionId,
                    Type = (TorritixModel.OperationType)op.Type,
                    OperationRequest = ConvertFrom53(op.OperationRequest),
                    BackSyncRequest = ConvertFrom53(op.BackSyncRequest)
                };
            }
            if (operation is JalneBex.SyncHistory.SyncHistoryOperation)
            {
                return ConvertFrom53(operation as JalneBex.SyncHistory.SyncHistoryOperation);
            }
            return null;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts IOperationResult of JalneBex.ServiceModel.Internal to IOperationResult of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.IOperationResult ConvertFrom53(this JalneBex.Common.Operations.IOperationResult operation)
        {
            // Non-SyncHistoryOperation results become null.
            return ConvertFrom53(operation as JalneBex.SyncHistory.SyncHistoryOperation);
        }
#endif
        #endregion Public methods of ConvertFrom53

#if QC53_CONTRACTS
        /// <summary>Converts PropertyFilter of JalneBex.ServiceModel.Internal to PropertyFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.PropertyFilter ConvertFrom53(this JalneBex.ServiceModel.PropertyFilter filter)
        {
            if (filter == null) return null;
            // The descriptor converts through the type-switch overload below. A descriptor of an
            // unlisted kind becomes null and is passed to the constructor as null. FilterValue is
            // copied as is.
            return new TorritixModel.PropertyFilter(filter.PropertyDescriptor.ConvertFrom53(), filter.FilterValue);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts array of PropertyFilter of JalneBex.ServiceModel.Internal to array of PropertyFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.PropertyFilter[] ConvertFrom53(this JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            if (filter == null) return null;
            // Order and length are preserved. Null array elements become null.
            return (from JalneBex.ServiceModel.PropertyFilter f in filter select ConvertFrom53(f)).ToArray();
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts OperationPropertyFilter of JalneBex.ServiceModel.Internal to OperationPropertyFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.OperationPropertyFilter ConvertFrom53(this JalneBex.ServiceModel.OperationPropertyFilter filter)
        {
            if (filter == null) return null;
            // The nested filter converts with the PropertyFilter overload, so a null inner filter
            // becomes null.
            return new TorritixModel.OperationPropertyFilter(filter.Filter.ConvertFrom53(), (TorritixModel.OperationSide)filter.FilteredSide);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts list of OperationPropertyFilter of JalneBex.ServiceModel.Internal to list of OperationPropertyFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.OperationPropertyFilter[] ConvertFrom53(this JalneBex.ServiceModel.OperationPropertyFilter[] filter)
        {
            if (filter == null) return null;
            return (from JalneBex.ServiceModel.OperationPropertyFilter f in filter select ConvertFrom53(f)).ToArray();
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts MappingSyncHistoryQueryFilter of JalneBex.ServiceModel.Internal to MappingSyncHistoryQueryFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.MappingSyncHistoryQueryFilter ConvertFrom53(this QuestModel.MappingSyncHistoryQueryFilter filter)
        {
            if (filter == null) return null;
            // The query filter fields copy one to one. The date range and the name filters keep
            // their values, including nulls.
            var result = new TorritixModel.MappingSyncHistoryQueryFilter
                {
                    Connection1 = filter.Connection1,
                    Connection2 = filter.Connection2,
                    FromDate = filter.FromDate,
                    ToDate = filter.ToDate,
                    MappingType = filter.MappingType,
                    ObjectType1 = filter.ObjectType1,
                    ObjectType2 = filter.ObjectType2,
                    ServiceNameFilter = filter.ServiceNameFilter
                };
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts WorkflowSyncHistoryQueryFilter of JalneBex.ServiceModel.Internal to WorkflowSyncHistoryQueryFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.WorkflowSyncHistoryQueryFilter ConvertFrom53(this QuestModel.WorkflowSyncHistoryQueryFilter filter)
        {
            if (filter == null) return null;
            var result = new TorritixModel.WorkflowSyncHistoryQueryFilter
                {
                    FromDate = filter.FromDate,
                    ToDate= filter.ToDate,
                    ServiceNameFilter = filter.ServiceNameFilter,
                    WorkflowNameFilter = filter.WorkflowNameFilter
                };
            return result;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts OperationResultsQueryFilter of JalneBex.ServiceModel.Internal to OperationResultsQueryFilter of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.OperationResultsQueryFilter ConvertFrom53(this JalneBex.SyncHistory.OperationResultsQueryFilter filter)
        {
            if (filter == null) return null;
            return new TorritixModel.OperationResultsQueryFilter
                {
                    ConnectionId = filter.ConnectionId,
                    ObjectType = filter.ObjectType,
                    QueryBySourceSide = filter.QueryBySourceSide,
                    FromDate = filter.FromDate,
                    ToDate = filter.ToDate,
                    Filter = ConvertFrom53(filter.Filter)
                };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts QcPropertyDescriptor of JalneBex.ServiceModel.Internal to QcPropertyDescriptor of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.QcPropertyDescriptor ConvertFrom53(this JalneBex.ServiceModel.QcPropertyDescriptor descriptor)
        {
            // Descriptor kinds are matched one by one and each is rebuilt with its own
            // constructor. IsSearchable is copied every time, and only nested-operation
            // descriptors carry a display name. Any unlisted kind, or null, returns null.
            if (descriptor is JalneBex.ServiceModel.QcAttributePropertyDescriptor)
            {
                var result = new TorritixModel.QcAttributePropertyDescriptor(descriptor.PropertyName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            if(descriptor is JalneBex.ServiceModel.QcPropertyPropertyDescriptor)
            {
                var result = new TorritixModel.QcPropertyPropertyDescriptor(descriptor.PropertyName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            if (descriptor is QuestModel.QcNestedOperationsPropertyDescriptor)
            {
                var result = new TorritixModel.QcNestedOperationsPropertyDescriptor(descriptor.PropertyName, descriptor.PropertyDisplayName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            if (descriptor is QuestModel.QcParentObjectPropertyDescriptor)
            {
                var result = new TorritixModel.QcParentObjectPropertyDescriptor(descriptor.PropertyName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            if (descriptor is JalneBex.ServiceModel.QcCustomPropertyDescriptor)
            {
                var result = new TorritixModel.QcCustomPropertyDescriptor(descriptor.PropertyName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            if (descriptor is JalneBex.ServiceModel.QcImagePropertyDescriptor)
            {
                var result = new TorritixModel.QcImagePropertyDescriptor(descriptor.PropertyName);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            // Multiple descriptors convert their inner descriptors recursively. An inner kind not
            // listed above becomes a null element in the array. Format is passed unchanged.
            if (descriptor is QuestModel.MultiplePropertyDescriptor)
            {
                var descr = descriptor as QuestModel.MultiplePropertyDescriptor;
                var result = new TorritixModel.MultiplePropertyDescriptor(descriptor.PropertyName,
                    (from qcPropertyDescriptor in descr.InnerDescriptors select ConvertFrom53(qcPropertyDescriptor)).ToArray(),
                    descr.Format);
                result.IsSearchable = descriptor.IsSearchable;
                return result;
            }
            return null;
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts ObjectsCounterDescriptor of JalneBex.ServiceModel.Internal to ObjectsCounterDescriptor of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ObjectsCounterDescriptor ConvertFrom53(this JalneBex.Counters.ObjectsCounterDescriptor descriptor)
        {
            if(descriptor == null) return null;
            return new TorritixModel.ObjectsCounterDescriptor((TorritixModel.QcCounterType)Enum.Parse(typeof(TorritixModel.QcCounterType), descriptor.CounterType.ToString()), descriptor.ConnectionId);
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts OperationsCounterDescriptor of JalneBex.ServiceModel.Internal to OperationsCounterDescriptor of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.OperationsCounterDescriptor ConvertFrom53(this JalneBex.Counters.OperationsCounterDescriptor descriptor)
        {
            if (descriptor == null) return null;
            return new TorritixModel.OperationsCounterDescriptor((TorritixModel.QcCounterType)Enum.Parse(typeof(TorritixModel.QcCounterType), descriptor.CounterType.ToString()));
        }
#endif

        /// <summary>Converts ConnectionEntry of JalneBex.ServiceModel to ConnectionEntry of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ConnectionEntry ConvertFrom53(this JalneBex.ServiceModel.DataContracts.PasswordManagerContracts.ConnectionEntry entry)
        {
            if (entry == null) return null;
            return new TorritixModel.ConnectionEntry
            {
                id = entry.id,
                name = entry.name,
                description = entry.description,
                connectorInfoId = entry.connectorInfoId,
                projectId = entry.projectId,
                targetObjectType = entry.targetObjectType,
                typeProcessorId = entry.typeProcessorId,
                isCanChangePassword = entry.isCanChangePassword,
                isCanResetPassword = entry.isCanResetPassword
            };
        }

        /// <summary>Converts ChangePasswordEntry of JalneBex.ServiceModel to ChangePasswordEntry of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ChangePasswordEntry ConvertFrom53(this JalneBex.ServiceModel.DataContracts.QcPasswordService.ChangePasswordEntry entry)
        {
            if (entry == null) return null;
            // The password and UtcTime pass through unchanged.
            return new TorritixModel.ChangePasswordEntry
            {
                Id = entry.Id,
                ObjectType = entry.ObjectType,
                Password = entry.Password,
                UtcTime = entry.UtcTime
            };
        }

        /// <summary>Converts DbConfig of JalneBex.ServiceModel.Internal to DbConfig of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.DbConfig ConvertFrom53(this JalneBex.ServiceModel.DataContracts.ServiceDb.DbConfig config)
        {
            if (config == null)
                return null;

            // As in ConvertTo53(DbConfig), both password forms copy unchanged.
            return new TorritixModel.DbConfig
            {
                Database = config.Database,
                DataSource = config.DataSource,
                UserId = config.UserId,
                IntegratedSecurity = config.IntegratedSecurity,
                ClearTextPassword = config.ClearTextPassword,
                EncryptedPassword = config.EncryptedPassword
            };
        }

#if QC53_CONTRACTS
        /// <summary>Converts ServiceLoggingConfigurationInfo of JalneBex.ServiceModel.Internal to ServiceLoggingConfigurationInfo of Torritix.QuickConnect.ServiceModel.Internal</summary>
        public static TorritixModel.ServiceLoggingConfigurationInfo ConvertFrom53(this QuestModel.ServiceLoggingConfigurationInfo info)
        {
            if (info == null)
                return null;

            return new TorritixModel.ServiceLoggingConfigurationInfo
            {
                FileLogLevel = info.FileLogLevel,
                EventLogLevel = info.EventLogLevel,
                LogPath = info.LogPath
            };
        }
#endif

#if QC53_CONTRACTS
        /// <summary>Converts QcEntryFilter of JalneBex.ServiceModel to QcEntryFilter in Torritix.QuickConnect.ServiceModel</summary>
        public static TorritixService.QcEntryFilter ConvertFrom53(this QuestNew.QcEntryFilter filter)
        {
            if (filter == null) return null;
            var result = new TorritixService.QcEntryFilter()
            {
                Name = filter.Name,
                ParentPath = filter.ParentPath,
                Path = filter.Path,
            };
            // Only the names listed in AttributesForFilteringNames are copied, through the
            // indexers. Any value the 53 filter holds under another name is not carried over.
            foreach (var key in filter.AttributesForFilteringNames)
            {
                result[key] = filter[key];
            }
            return result;
        }
#endif

        #region Internal service method

        /// <summary>The current model's attribute collection elements (attributes / attr) as 53 names them (qcAttributeCollection / qcAttribute).</summary>
        private static string AttributeTagsTo53(string xml) =>
            Regex.Replace(xml, "(</?)attr(ibutes)?\\b", m => m.Groups[1].Value + (m.Groups[2].Success ? "qcAttributeCollection" : "qcAttribute"));

        /// <summary>The 53 attribute collection elements as the current model names them.</summary>
        private static string AttributeTagsFrom53(string xml) =>
            Regex.Replace(xml, "(</?)qcAttribute(Collection)?\\b", m => m.Groups[1].Value + (m.Groups[2].Success ? "attributes" : "attr"));

        /// <summary>
        /// This is the shared helper behind the XML round trip. Both type parameters must implement
        /// IXmlSerializable, so only types that control their own XML can be passed. Hand-written
        /// overloads exist for types whose constructors or interface-typed members do not map
        /// through this path.
        /// </summary>
        private static To XmlConvert<From, To>(From from, Func<string, string> adapt = null) where From : IXmlSerializable where To : IXmlSerializable, new()
        {
            // A null source becomes default(To), which is null for the class types used here, so
            // every XmlConvert-based overload returns null for null input without its own guard.
            if (from == null) return default(To);
            // Conversion goes through XML rather than field copying: the source writes itself with
            // its own serializer and the target reads that same text. This works only while both
            // types keep the same element and attribute names. A field renamed on one side only is
            // silently dropped or left at its default.
            string xmlIn = XmlTools.GetXmlRepresentation(from);
            if (adapt != null) xmlIn = adapt(xmlIn);
            // The new() constraint lets the target be built empty before it reads the XML. Each To
            // type therefore needs a public parameterless constructor, and a target that cannot
            // read the source's shape throws here.
            return XmlTools.CreateFromXmlString<To>(xmlIn);
        }

        #endregion Internal service method
    }
}
