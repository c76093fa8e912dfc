/*
 * Drains the pending password operations queued for one target connection and applies each through
 * an ApplyMode chosen for it, reporting progress through StatusEvent. ApplyRequestsImpl builds a
 * RequestApplierContext holding the target connection, connector, password configuration and
 * status manager. It then takes at most the pending count of operations from the provider. For
 * each operation it finds the rule, builds or reuses the mapping context, and refreshes the
 * operation's source and target objects. It then settles on a failure mode or the mode for the
 * target connector, applies it and commits the processor. The LongOperation's ShouldStop flag is
 * checked between steps to stop early.
 */
using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.MappingStorage;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ServerCommon;
using Utils = Torritix.QuickConnect.ServerCommon.Utils;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.ServiceModel.Internal;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.Server.Extensions;
using System.Diagnostics;
using Torritix.QuickConnect.Common.LongOperation;

namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    /// <summary>
    /// Класс «применяет» пароли, хранящиеся в очереди PasswordStorage
    /// </summary>
    class RequestApplier:INoArgLongOperationSupport
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Id подключения, в которое «применяются» запросы
        /// </summary>
        private Guid connectionId;

        /// <summary>
        /// Provider операций смены паролей
        /// </summary>
        private IPasswordOperationProvider passwordOperationProvider;

        /// <summary>
        /// Генерирует события, включающие информацию о статусе обработки запросов и подключения
        /// </summary>
        public event TypedEventHandler<RequestApplier, ItemStatus<ApplyRequestStatus>> StatusEvent;

        NoArgLongOperationContainer loContainer = new NoArgLongOperationContainer();

        /// <summary>
        /// Создают новый RequestApplier
        /// </summary>
        /// <param name="connectionId">
        /// Connection Id
        /// </param>
        public RequestApplier(Guid connectionId, IPasswordOperationProvider passwordOperationProvider)
        {
            this.connectionId = connectionId;
            // Registers ApplyRequests against ApplyRequestsImpl in the container that
            // AsLongOperation delegates to.
            this.loContainer.AddNoArgOperation(this.ApplyRequests, this.ApplyRequestsImpl);
            this.passwordOperationProvider = passwordOperationProvider;
        }

        /// <summary>
        /// Применяет находящиеся в PasswordStorage запросы и отправляет клиенту стадии обработки запросов и состояние подключения
        /// </summary>
        public void ApplyRequests()
        {
            // Runs the same work with a new LongOperation created here, which no caller holds a
            // reference to.
            this.ApplyRequestsImpl(new LongOperation());
        }


        /// <summary>
        /// Connection Id
        /// </summary>
        public Guid ConnectionId
        {
            get { return connectionId; }
        }

        public LongOperation AsLongOperation(Action action)
        {
            return this.loContainer.AsLongOperation(action);
        }

        private void ApplyRequestsImpl(LongOperation lo)
        {
            log.Debug("{");
            try
            {
                // The count is read once, and the loop below takes at most this many operations,
                // so operations queued during the run wait for the next call. With nothing
                // pending, the method returns before any status manager exists, and no status is
                // raised.
                long requestsCount = passwordOperationProvider.PendingOperationsCount;
                log.Debug("PendingOperationsCount to connection {0} is {1}", connectionId, requestsCount);

                // if we haven't new password operations - nothing to do
                if (requestsCount == 0)
                    return;

                // The context is disposed when the run ends, including on an exception or an early
                // return.
                using (RequestApplierContext context = new RequestApplierContext()) 
                {
                    // Every item status and end notification of the status manager flows through
                    // RaiseEvent to StatusEvent.
                    context.StatusManager = new ItemStatusManager<ApplyRequestStatus>(new Action<StatusEventArgs<ItemStatus<ApplyRequestStatus>>>(this.RaiseEvent));

                    // obtaining password configuration
                    context.PasswordConfiguration = Managers.PasswordConfigurationManager.PasswordConfiguration;

                    // A null connection is not fatal here: each operation is then routed to the
                    // no-connection mode and deleted.
                    context.TargetConnection = ConnectionConfigManager.GetConnectionById(connectionId);
                    if (context.TargetConnection != null)
                    {
                        // A connector failure is recorded instead of thrown, so the run goes on
                        // with TargetConnector left null. The stored exception later becomes the
                        // message of the can-not-establish-connection mode.
                        try
                        {
                            context.TargetConnectorInfo = LocalConnectorProvider.GetConnectorInfoById(context.TargetConnection.ConnectorId);
                            context.TargetConnector = context.ConnectedConnectorsCache.GetConnector(context.TargetConnection, context.TargetConnectorInfo);
                        }
                        catch (Exception e)
                        {
                            context.TargetConnectorException = e;
                            log.Error("An error occurs while obtaining connector info for system '{0}': {1}", context.TargetConnection.Name, e.ToString());
                        }
                    }
                    else
                    {
                        log.Error("Can't read Connection configuration for '{0}'", connectionId);
                    }

                    // A stop request at this point returns before any operation is taken and
                    // before either end notification is raised.
                    if (lo.ShouldStop)
                    {
                        return;
                    }

                    // ApplyModes
                    ApplyMode noConnectionApplyMode = new NoConnectionApplyMode(context, connectionId);
                    // The failure modes are created once per run and shared by all operations,
                    // since they keep no per-operation state of their own.
                    ApplyMode noRuleApplyMode = new NoRuleApplyMode(context);

                    // Chosen lazily at the first operation that gets past the mapping checks, then
                    // reused for the rest of the run, since the target connector is fixed for the
                    // run. It holds either a CanNotEstablishConnectionApplyMode or a
                    // NormalApplyMode.
                    ApplyMode canNotEstablishConnectionApplyMode = null;
                    ApplyMode noMappingApplyMode = new NoMappingApplyMode(context);

                    // The extension command processor is shared by all operations of the run and
                    // is handed only to NormalApplyMode.
                    using (QcExtensionCommandProcessor extensionCommandProcessor = new QcExtensionCommandProcessor())
                    {
                        for (int i = 0; i < requestsCount; i++)
                        {
                            // Stopping inside the loop leaves the remaining operations pending for
                            // a later run.
                            if (lo.ShouldStop)
                            {
                                break;
                            }

                            // Each pass raises RetryCount before choosing a mode, stamps ApplyTime
                            // just before Apply so history entries carry that time, and commits
                            // after Apply. If Apply throws, Commit is skipped, the exception ends
                            // the run, and the processor is still disposed.
                            using (IOperationProcessor processor = passwordOperationProvider.GetPendingOperationProcessor())
                            {
                                // A null processor ends the loop early, even if fewer than
                                // requestsCount operations were taken.
                                if(null == processor)
                                    break;

                                // increment count of retries
                                processor.Operation.RetryCount++;

                                // select ApplyMode to operation
                                ApplyMode applyMode = null;

                                // The checks below run in a fixed order, and each later check runs
                                // only while no mode has been chosen: no connection, then no rule,
                                // then no mapping, then the target connector mode.
                                if (context.TargetConnection == null)
                                {
                                    applyMode = noConnectionApplyMode;
                                }

                                if (applyMode == null)
                                {
                                    // Context.Rule is overwritten for each operation, so modes
                                    // applied afterwards read the rule of the current operation.
                                    context.Rule = GetRuleForOperation(context.PasswordConfiguration, processor.Operation);

                                    if (context.Rule == null)
                                    {
                                        applyMode = noRuleApplyMode;
                                    }
                                }

                                if (applyMode == null)
                                {
                                    // Create or refresh mapping context
                                    if ((context.MappingContext == null) || (context.MappingContext.Rule.Id != processor.Operation.RuleId))
                                    {
                                        // The mapping context is reused while consecutive
                                        // operations share a rule id, and rebuilt when the id
                                        // changes or the last build failed. For example,
                                        // operations with rule ids 7, 7, 9 build it twice.
                                        context.MappingContext = MakeMappingContext(processor.Operation, context);
                                    }

                                    // A failed build or refresh has already reported its own
                                    // status. On success, the refresh replaces the operation's
                                    // source and target objects.
                                    if ((context.MappingContext == null) || !RefreshPasswordOperation(processor.Operation, context.MappingContext, context))
                                    {
                                        applyMode = noMappingApplyMode;
                                    }
                                }

                                if (applyMode == null)
                                {
                                    // Select ApplyMode to target connector
                                    if (canNotEstablishConnectionApplyMode == null)
                                    {
                                        canNotEstablishConnectionApplyMode = SelectTargetConnectorApplyMode(context, extensionCommandProcessor);
                                    }

                                    applyMode = canNotEstablishConnectionApplyMode;
                                }

                                // set Apply time
                                processor.Operation.ApplyTime = DateTime.Now;

                                // apply password
                                applyMode.Apply(processor);

                                // commit handling, if needed
                                processor.Commit();
                            }
                        }
                    }

                    // A stopped run reports cancellation and any other completed run reports end
                    // of processing; both notifications reach StatusEvent through RaiseEvent.
                    if (lo.ShouldStop)
                    {
                        context.StatusManager.OnProcessingCanceled();
                    }
                    else
                    {
                        context.StatusManager.OnEndProcessing();
                    }
                }
            }
            finally
            {
                // The closing brace in the log pairs with the opening one logged at entry, marking
                // the method's bounds even when an exception escapes.
                log.Debug("}");
            }
        }


        private ApplyMode SelectTargetConnectorApplyMode(RequestApplierContext context, QcExtensionCommandProcessor extensionCommandProcessor)
        {
            // This is reached only with a known target connection. A null connector therefore
            // means obtaining it either threw or returned nothing, and only the first case leaves
            // an exception to turn into the message.
            if (context.TargetConnector == null)
            {
                string errorMessage = string.Empty;
                if (context.TargetConnectorException != null)
                {
                    errorMessage = Utils.BuildExceptionMessage(context.TargetConnectorException);
                }

                return new CanNotEstablishConnectionApplyMode(context, errorMessage);
            }

            return new NormalApplyMode(context, extensionCommandProcessor);
        }

        /// <summary>
        /// Получает правило, применимое к операции
        /// </summary>
        /// <param name="passwordConfiguration">
        /// Конфигурация Password Synchronization 
        /// </param>
        /// <param name="operation">
        /// Операция
        /// </param>
        /// <returns>
        /// Правило
        /// </returns>
        private PasswordSynchronizationRule GetRuleForOperation(PasswordConfiguration passwordConfiguration, PasswordOperationEntry operation)
        {
            PasswordSynchronizationRule rule = null;

            var lstRules = passwordConfiguration.GetRulesBetweenConnections(operation.SourceConnectionId, operation.TargetConnectionId);
            // Takes the first rule for the connection pair whose source and target object types
            // both match, ignoring case. For example, a rule with types "User" and "account"
            // matches an operation with "USER" and "Account". No list or no match gives null,
            // which selects the no-rule mode.
            if (lstRules != null)
                rule = lstRules.FirstOrDefault(r => string.Equals(r.SourceObjectType, operation.SourceObject.ObjectType, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(r.TargetObjectType, operation.TargetObject.ObjectType, StringComparison.OrdinalIgnoreCase));

            return rule;
        }

        // Создаёт MappingContext для применения операции
        /// <summary>
        /// Создаёт MappingContext для применения запроса
        /// </summary>
        /// <param name="operation">
        /// Операция
        /// </param>
        /// <param name="context">
        /// Контекст применения запросов
        /// </param>
        /// <returns>
        /// Контекст для отображения
        /// </returns>
        private MappingContext MakeMappingContext(PasswordOperationEntry operation, RequestApplierContext context)
        {
            log.Debug("{");
            try
            {
                // Resolves, in order, the linked connections pair, its linked object types pair,
                // the mapping substorage and both connector spaces. The first missing piece
                // reports a status naming it and returns null. The context's mapping context then
                // stays null, so the next operation tries the build again.
                MappingContext retVal = new MappingContext();

                // обрабатываем пару подключений
                LinkedConnectionsPair linkedPair = LinkedConnectionsPairConfigManager.GetLinkedConnectionsPairById(context.Rule.LinkedConnectionsPairId);
                if (linkedPair == null)
                {
                    context.StatusManager.OnItem( new ApplyRequestStatus(operation, 
                        context, 
                        ErrorStrings.CanNotObtainLinkedConnectionPair));
                    
                    return null;
                }

                // обрабатываем типы объекта
                LinkedObjectTypesPair linkedType = null;
                // A key that is present with a null value is treated the same as a missing key.
                if (!linkedPair.LinkedObjectTypePairs.TryGetValue(context.Rule.LinkedObjectTypesPairId, out linkedType)
                    || linkedType == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                        context,
                        ErrorStrings.CanNotObtainLinkedObjectTypePair));
                    return null;
                }

                IMappingSubStorage mappingSubStorage;
                // The substorage is looked up by the object types pair's own connection pair id
                // and id.
                if (!DbManagers.MappingStorageManager.TryGetMappingSubStorage(linkedType.LinkedConnectionsPairId, linkedType.Id, out mappingSubStorage))
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                        context,
                        ErrorStrings.ObjectsNotMapped));
                    return null;
                }


                // connector space для объекта-источника

                IConnectorSpace sourceConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(operation.SourceConnectionId, false);

                if (sourceConnectorSpace == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                        context,
                        ErrorStrings.SourceObjectIsOutOfScope));
                    return null;
                }

                // connector space для объекта-цели

                IConnectorSpace targetConnectorSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(operation.TargetConnectionId, false);

                if (targetConnectorSpace == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                        context,
                        ErrorStrings.TargetObjectIsOutOfScope));
                    return null;
                }

                // The rule is stored so the applier can tell, by its id, whether this mapping
                // context fits the next operation.
                retVal.Rule = context.Rule;
                retVal.MappingSubStorage = mappingSubStorage;
                retVal.SourceConnectorSpace = sourceConnectorSpace;
                retVal.TargetConnectorSpace = targetConnectorSpace;

                return retVal;
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Заполняет операцию сменя пароля ссылками на источник и объект-цель
        /// </summary>
        /// <param name="operation">
        /// Операция
        /// </param>
        /// <param name="mappingContext">
        /// Контекст маппинга
        /// </param>
        /// <param name="context">
        /// Контекст применения запросов
        /// </param>
        private bool RefreshPasswordOperation(PasswordOperationEntry operation, MappingContext mappingContext, RequestApplierContext context)
        {
            log.Debug("{");
            try
            {
                // Ищем SourceObject в mapping storage context
                MappingData mappingData = mappingContext.MappingSubStorage.GetMappingDataFor(operation.SourceConnectionId, operation.SourceObjectId);
                // Mapping data is found from the source side. Its anchor for the target connection
                // then names the target object to look up below.
                if (mappingData == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                                context,
                                ErrorStrings.ObjectsNotMapped));

                    return false;
                }

                // Ищем SourceObject в connector space

                SystemEntry sourceCsEntry = mappingContext.SourceConnectorSpace.GetObject(operation.SourceObjectId,
                                                                                          mappingContext.Rule.
                                                                                              SourceObjectType);
                if (sourceCsEntry == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                                context,
                                ErrorStrings.SourceObjectIsOutOfScope));

                    return false;
                }

                // Ищем TargetObject в connector space
                SystemEntry targetCsEntry = mappingContext.TargetConnectorSpace.GetObject(mappingData.Anchor[operation.TargetConnectionId],
                                                                                          mappingContext.Rule.
                                                                                              TargetObjectType);
                // The target is looked up by the anchor recorded for the target connection, which
                // may differ from the target id the operation arrived with.
                if (targetCsEntry == null)
                {
                    context.StatusManager.OnItem(new ApplyRequestStatus(operation,
                                context,
                                ErrorStrings.TargetObjectIsOutOfScope));

                    return false;
                }

                // The operation is changed only after all three lookups succeed, so a false result
                // leaves its objects untouched. On success the target id is replaced by the
                // anchor, so later modes act on the mapped object.
                operation.SourceObject = sourceCsEntry;
                operation.TargetObject = targetCsEntry;
                operation.TargetObjectId = mappingData.Anchor[operation.TargetConnectionId];
                return true;
            }
            finally
            {
                log.Debug("}");
            }
        }
        
        /// <summary>
        /// Вызывает StatusEvent
        /// </summary>
        /// <param name="args">
        /// Аргументы события
        /// </param>
        private void RaiseEvent(StatusEventArgs<ItemStatus<ApplyRequestStatus>> args)
        {
            StatusManagerUtils.SendEvent(this.StatusEvent, this, args);
        }
    }
}
