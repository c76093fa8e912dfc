/*
 * Applies one queued password operation to a target connector by chaining each step through Either
 * values, so the first Left (an error message) skips every later step. The stored password is
 * decrypted and optionally transformed, an update request is built from attribute rules, pre
 * extensions run, then override extensions run; the password is written through Modify only when
 * no override extension ran. After that succeeds, the operation is deleted from its processor, the
 * encrypted password is saved to the connector space and post extensions run. The outcome is
 * reported to the status manager on success or to the base fail handler on error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torritix.QuickConnect.QcPasswordService;
using Torritix.QuickConnect.QcPasswordService.RequestAppliers;
using Torritix.QuickConnect.QcPasswordService.StatusManager;
using Torritix.QuickConnect.QcProjects.QcPasswordService;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.Server.PasswordService.RequestAppliers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServerCommon;
using Utils = Torritix.QuickConnect.ServerCommon.Utils;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using NLog;


namespace Torritix.QuickConnect.QcPasswordService.RequestAppliers
{
    /// <summary>
    /// Apply mode that pushes the password to the target system, letting enabled PasswordSync
    /// extension handlers of the target connection run before it, instead of it, or after it.
    /// </summary>
    internal class NormalApplyMode : ApplyMode
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by the transformation extension, the pre, override and post pipes, and the
        /// attribute rules calculator.
        /// </summary>
        private QcExtensionCommandProcessor extensionCommandProcessor;
        public NormalApplyMode(RequestApplierContext context, QcExtensionCommandProcessor extensionCommandProcessor)
            : base(context)
        {
            this.extensionCommandProcessor = extensionCommandProcessor;
        }
        /// <summary>
        /// Every step result is an Either, where Left carries an error message and Right carries
        /// the value; each query combines only Right values and otherwise carries the first Left
        /// forward.
        /// </summary>
        public override void Apply(IOperationProcessor operationProcessor)
        {
            PasswordOperationEntry operation = operationProcessor.Operation;

            // The password here is the transformed one when a transformation extension is
            // configured, and it is the value that extensions see, that Modify writes and that
            // SavePwdHash stores.
            Either<string, string> rawPwd = PrepareRawPassword(Context.TargetConnectorInfo, Context.TargetConnector, operation, Context.Rule);
            // Only the modify path needs this, so a missing password configuration fails the
            // operation only when no override extension ran.
            Either<string, string> pwdAttribute = PreparePwdAttribute(Context.TargetConnectorInfo, operation);

            // Sets operation.OperationRequest as a side effect; ExecuteModify later clones that
            // request.
            Either<string, PasswordOperationEntry> operationWithRequest = PrepareOperationRequest(Context.TargetConnector, operation, Context.Rule);

            // Pre extensions run only when both the password and the request were prepared; their
            // bool result is ignored later, and only success or failure matters.
            Either<string, bool> preExtensionsExecutionResults = from a in (from _a in rawPwd
                                                                            from _operation in operationWithRequest
                                                                            select new { preExtensionsPwd = _a, operation = _operation })
                                                                 from b in ExecutePreExtensions(a.operation, a.preExtensionsPwd)
                                                                 select b;
            // Yields true when at least one enabled override handler ran, false when none is
            // configured.
            Either<string, bool> overrideExtensionsExecutionResult = from _preExtensionsExecutionResult in preExtensionsExecutionResults
                                                                     from _rawPwd in rawPwd
                                                                     from _operation in operationWithRequest
                                                                     from b in ExecuteOverrideExtensions(_operation, _rawPwd)
                                                                     select b;
            // When no override ran, ExecuteModify writes the password and its SystemEntry is
            // discarded in favour of true; when an override ran, modify is skipped and true is
            // returned directly.
            Either<string, bool> executeModifyResult = from a in (from _a in rawPwd
                                                                  from _pwdAttribute in pwdAttribute
                                                                  select new { rawPwd = _a, pwdAttribute = _pwdAttribute })
                                                       from _overideExtensionsExecutionResult in overrideExtensionsExecutionResult
                                                       from b in (!_overideExtensionsExecutionResult ? EitherExtensions.Bind<string, SystemEntry, bool>(ExecuteModify(operation, a.pwdAttribute, a.rawPwd), seResult => new Right<string, bool>(true)) : new Right<string, bool>(true))
                                                       select b;
            // Example: with no override handlers, the override step gives Right(false), so this
            // takes executeModifyResult, which is Right(true) if Modify succeeded or the Modify
            // error as a Left; with one enabled override handler, it gives Right(true) without
            // consulting the modify result.
            Either<string, bool> overrideExtensionsExecutionResults = from a in overrideExtensionsExecutionResult
                                                                      from b in (a ? EitherExtensions.ToEither<string, bool>(true) : executeModifyResult)
                                                                      select true;

            // The operation is deleted only once the password was applied by an override extension
            // or by Modify.
            Either<string, IOperationProcessor> commitOperationProcessor = from _a in overrideExtensionsExecutionResults
                                                                           from b in CommitOperationProcessor(operationProcessor)
                                                                           select b;

            // Nested Either: the outer one carries earlier failures, and the inner one is
            // SavePwdHash's own result.
            Either<string, Either<string, string>> savePwdHashResult = from _commitOperation in commitOperationProcessor
                                                                       from _rawPwd in rawPwd
                                                                       from _operationWithRequest in operationWithRequest
                                                                       select SavePwdHash(_operationWithRequest, _rawPwd);

            // Post extensions run after the save, and their nested result is not inspected, so
            // they have no effect on the status reported below.
            Either<string, Either<string, bool>> postExtensionsExecutionResults = from _savePwdHashResult in savePwdHashResult
                                                                                  from _operationWithRequest in operationWithRequest
                                                                                  from _rawPwd in rawPwd
                                                                                  select ExecutePostExtensions(_operationWithRequest, _rawPwd);

            // Status reporting depends only on the apply result, not on the commit, save or
            // post-extension steps.
            overrideExtensionsExecutionResults.OnSuccess(o => {

                Context.StatusManager.OnItem(new ApplyRequestStatus(operation, Context));
            });
            // The error message from whichever step failed first is passed to the base class
            // handler, after the operation is flagged as failed.
            overrideExtensionsExecutionResults.OnError(o =>
            {
                operation.IsFailed = true;
                OnOperationFail(operationProcessor,o);
            });
        }

        /// <summary>
        /// Decryption failures and transformation extension failures both become Left messages
        /// instead of exceptions; targetConnectorInfo and targetConnector are not used here.
        /// </summary>
        private Either<string, string> PrepareRawPassword(QcConnectorInfo targetConnectorInfo, IQcConnectorConnection targetConnector, PasswordOperationEntry operation, PasswordSynchronizationRule rule)
        {
            string password = null;
            try
            {
                password = ServiceEnvironment.Instance.SharedEncryption.DecryptFromBase64String(operation.Password);
            }
            catch (Exception e)
            {
                return new Left<string, string>(string.Format(ErrorStrings.CannotDecryptPassword, e.Message));
            }
            // The transformation runs only when the rule enables it and names an extension;
            // otherwise the decrypted value is returned unchanged.
            if (rule.RunPasswordTransformationExtension && rule.PasswordTransformationExtension != null)
            {
                try
                {
                    // The extension receives the decrypted password in its variables and may
                    // replace it through its result.
                    var extensionVars = CreatePasswordServiceExtensionVars(operation, password);
                    var resultConsumer = new LastValueResultConsumer();
                    extensionCommandProcessor.GetPipe(rule.PasswordTransformationExtension).Execute(new WellKnownExtensionVars(extensionVars), resultConsumer);
                    // If the pipe produced no value, the password becomes an empty string rather
                    // than keeping the decrypted one.
                    if (resultConsumer.ValueRead)
                    {
                        password = resultConsumer.Value.ToString();
                    }
                    else
                    {
                        password = string.Empty;
                    }
                }
                catch (Exception e)
                {
                    log.DebugException("an error occurs while executing Transformation Extension", e);
                    return new Left<string, string>(string.Format(ErrorStrings.PasswordTransformExtensionFailed, Utils.BuildExceptionMessage(e)));
                }
            }
            return new Right<string, string>(password);
        }
        /// <summary>
        /// Finds the target attribute that receives the password by the target object's type; an
        /// unknown type gives a Left message.
        /// </summary>
        private Either<string, string> PreparePwdAttribute(QcConnectorInfo targetConnectorInfo, PasswordOperationEntry operation)
        {
            PasswordConfigurationEntry pwdConfig;
            if (targetConnectorInfo.PasswordsConfiguration.TryGetValue(operation.TargetObject.ObjectType, out pwdConfig))
            {
                return new Right<string, string>(pwdConfig.PwdAttr);
            }
            log.Debug("can't find PasswordConfigurationEntry for objectType {0}", operation.TargetObject.ObjectType);
            return new Left<string, string>(ErrorStrings.CannotFindConnectorPasswordSettings);
        }
        /// <summary>
        /// Always gives the operation a fresh update request, so any earlier request on it is
        /// replaced.
        /// </summary>
        private Either<string, PasswordOperationEntry> PrepareOperationRequest(IQcConnectorConnection targetConnector, PasswordOperationEntry operation, PasswordSynchronizationRule rule)
        {
            operation.OperationRequest = RequestFactory.CreateUpdateRequest();
            // With no attribute rules the request stays empty and no schema lookup is made.
            if (rule.AttributeRules.Count != 0)
            {
                try
                {
                    // Schema lookup is inside the try, so a missing schema, thrown below, is
                    // reported as a Left like any other calculator error.
                    var schema = targetConnector.GetAttributes(rule.TargetObjectType);
                    if (schema == null)
                    {
                        throw new InvalidOperationException(string.Format("Schema for the class '{0}' is not found.", rule.TargetObjectType));
                    }
                    // The calculator fills attribute changes into operation.OperationRequest from
                    // the rules, the target schema and the extension processor.
                    var calculator = new AttributeRulesCalculator(rule.AttributeRules, new AttributeSchemaCollection(), schema, extensionCommandProcessor);
                    calculator.CalcAttributeRules(operation);                    
                }
                catch (Exception e)
                {
                    log.DebugException("an error occurs while executing PrepareOpearationRequest", e);
                    return new Left<string, PasswordOperationEntry>(Utils.BuildExceptionMessage(e));
                }
            }
            return new Right<string, PasswordOperationEntry>(operation);
        }

        /// <summary>
        /// Writes the password to the target object; any exception from cloning or from the
        /// connector becomes a Left message.
        /// </summary>
        private Either<string, SystemEntry> ExecuteModify(PasswordOperationEntry operation, string pwdAttribute, string rawPwd)
        {
            try
            {
                // Cloning leaves operation.OperationRequest without the password, because the
                // password change is added only to the copy.
                Request request = XmlTools.Clone(operation.OperationRequest);
                // Replace sets the password attribute to the single raw password value.
                request.AsUpdateRequest().Attributes.Add(new QcAttributeModification(pwdAttribute, QcAttributeType.String, new string[] { rawPwd }, QcAttributeOperation.Replace));
                // The target connection's unique-id attributes are passed along with the object
                // and request so the connector can address the object.
                SystemEntry seResult = Context.TargetConnector.Modify(operation.TargetObject, request, Context.TargetConnection.UniqueIdAttributes);
                return new Right<string, SystemEntry>(seResult);
            }
            catch (Exception e)
            {
                log.DebugException("an error occurs while executing ExecuteModify", e);
                return new Left<string, SystemEntry>(string.Format(ErrorStrings.ApplyPasswordOperationFailed, Utils.BuildExceptionMessage(e)));
            }
        }

        /// <summary>
        /// Marks the operation as not failed and removes it through its processor; this step always
        /// returns Right, so it never stops the chain.
        /// </summary>
        private Either<string, IOperationProcessor> CommitOperationProcessor(IOperationProcessor operationProcessor)
        {
            var operation = operationProcessor.Operation;
            operation.IsFailed = false;
            log.Debug("password operation has applied on system='{0}', object='{1}'({2})", Context.TargetConnection.Name, operation.TargetObject.Name, operation.TargetObjectId.ToString());
            operationProcessor.DeleteOperation();
            return new Right<string, IOperationProcessor>(operationProcessor);
        }

        /// <summary>
        /// Stores the password encrypted with the shared encryption rather than in plain form,
        /// tagged with the target connection, object id, object type and original UTC time; the
        /// encrypted string is returned.
        /// </summary>
        private Either<string, string> SavePwdHash(PasswordOperationEntry operation, string rawPwd)
        {
            string encryptedPassword = ServiceEnvironment.Instance.SharedEncryption.EncryptToBase64String(rawPwd); ;
            PasswordServiceUtils.SavePwdHashToConnectorSpace(operation.TargetConnectionId, operation.TargetObjectId.ToString(), 
                operation.TargetObject.ObjectType, encryptedPassword, operation.OriginalUtcTime);
            return new Right<string, string>(encryptedPassword);
        }

        /// <summary>
        /// Runs all enabled PasswordSync handlers marked Pre as one pipe; returns true when at
        /// least one ran, false when none matched, and a Left message if the pipe throws.
        /// </summary>
        private Either<string, bool> ExecutePreExtensions(PasswordOperationEntry operation, string rawPwd)
        {
            try
            {
                // Handlers must match method, sequence and enabled flag; any disabled handler is
                // skipped.
                var commands = (from o in Context.TargetConnection.ExtensionHandlers
                                where o.HandlingMethod == HandlingMethods.PasswordSync
                                where o.HandlingMethodSeq == HandlingMethodsSeq.Pre
                                where o.IsEnabled
                                select o.ExtensionCommand).ToArray();

                if (commands.Length > 0)
                {
                    var extensionVars = CreatePasswordServiceExtensionVars(operation, rawPwd);
                    // The results of the pipe are handed to a new QcExtensionResultConsumer and
                    // not read here.
                    extensionCommandProcessor.GetPipe(commands).Execute(new WellKnownExtensionVars(extensionVars), new QcExtensionResultConsumer());
                    return new Right<string, bool>(true);
                }
                else
                {
                    return new Right<string, bool>(false);
                }
            }
            catch (Exception e)
            {
                log.DebugException("an error occurs while executing Pre Extensions", e);
                return new Left<string, bool>(string.Format(ErrorStrings.PasswordPreExtensionFailed, Utils.BuildExceptionMessage(e)));
            }
        }
        /// <summary>
        /// Same filtering and result rules as ExecutePreExtensions, but for handlers marked Post.
        /// </summary>
        private Either<string, bool> ExecutePostExtensions(PasswordOperationEntry operation, string rawPwd)
        {
            try
            {
                var commands = (from o in Context.TargetConnection.ExtensionHandlers
                                where o.HandlingMethod == HandlingMethods.PasswordSync
                                where o.HandlingMethodSeq == HandlingMethodsSeq.Post
                                where o.IsEnabled
                                select o.ExtensionCommand).ToArray();

                if (commands.Length > 0)
                {
                    var extensionVars = CreatePasswordServiceExtensionVars(operation, rawPwd);
                    extensionCommandProcessor.GetPipe(commands).Execute(new WellKnownExtensionVars(extensionVars), new QcExtensionResultConsumer());
                    return new Right<string, bool>(true);
                }
                else
                {
                    return new Right<string, bool>(false);
                }
            }
            catch (Exception e)
            {
                log.DebugException("an error occurs while executing Post Extensions", e);
                return new Left<string, bool>(string.Format(ErrorStrings.PasswordPostExtensionFailed, Utils.BuildExceptionMessage(e)));
            }
        }
        /// <summary>
        /// Same filtering and result rules as ExecutePreExtensions, but for Override handlers; true
        /// here makes Apply skip Modify.
        /// </summary>
        private Either<string, bool> ExecuteOverrideExtensions(PasswordOperationEntry operation, string rawPwd)
        {
            try
            {
                var commands = (from o in Context.TargetConnection.ExtensionHandlers
                                where o.HandlingMethod == HandlingMethods.PasswordSync
                                where o.HandlingMethodSeq == HandlingMethodsSeq.Override
                                where o.IsEnabled
                                select o.ExtensionCommand).ToArray();

                if (commands.Length > 0)
                {
                    var extensionVars = CreatePasswordServiceExtensionVars(operation, rawPwd);
                    extensionCommandProcessor.GetPipe(commands).Execute(new WellKnownExtensionVars(extensionVars), new QcExtensionResultConsumer());
                    return new Right<string, bool>(true);
                }
                else
                {
                    return new Right<string, bool>(false);
                }
            }
            catch (Exception e)
            {
                log.DebugException("an error occurs while executing Override Extensions", e);
                return new Left<string, bool>(string.Format(ErrorStrings.PasswordOverrideExtensionFailed, Utils.BuildExceptionMessage(e)));
            }
        }

        /// <summary>
        /// Builds the variables handed to extension pipes: the operation, the raw password, and a
        /// connection context for the source and for the target side.
        /// </summary>
        private PasswordServiceExtensionVars CreatePasswordServiceExtensionVars(IOperation operation, string rawPwd)
        {
            // The source connector lookup is wrapped in a lambda so it is not performed when these
            // variables are built; the target side uses the already open Context.TargetConnector.
            var lazyConnector = new LazyConnectorConnection(() => Context.ConnectedConnectorsCache.GetConnector(Context.SourceConnection, Context.SourceConnectorInfo));
            var sourceConnectionCache = new ConnectionCache(Context.MappingContext.SourceConnectorSpace);
            var connectionCacheMv = new ConnectionCache(Context.MappingContext.TargetConnectorSpace);

            // Both contexts get schema providers built on empty dictionaries, with only each
            // connection's unique-id attributes filled in.
            var ctxSrc = new ConnectionContext(Context.SourceConnection, Context.SourceConnectorInfo, lazyConnector, new DictionaryBasedUsedSchemaProvider(new Dictionary<string, AttributeSchemaCollection>(), new Dictionary<string, QcAttributeNameCollection>(), Context.SourceConnection.UniqueIdAttributes), sourceConnectionCache);

            var operationContext = new ConnectionContext(Context.TargetConnection, Context.TargetConnectorInfo, Context.TargetConnector, new DictionaryBasedUsedSchemaProvider(new Dictionary<string, AttributeSchemaCollection>(), new Dictionary<string, QcAttributeNameCollection>(), Context.TargetConnection.UniqueIdAttributes), connectionCacheMv);
            return new PasswordServiceExtensionVars(operation, ctxSrc, operationContext, rawPwd);
        }
    }
}
