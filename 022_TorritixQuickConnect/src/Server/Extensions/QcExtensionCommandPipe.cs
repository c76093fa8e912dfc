using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Common;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Provides piping for extension commands
    /// </summary>
    public class QcExtensionCommandPipeObject
    {
        /// <summary>
        /// Associated object to forward through the pipe
        /// </summary>
        public object PipeItem { get; private set; }
        /// <summary>
        /// Well known parameters available to the extension
        /// </summary>
        public IQcWellKnownVars CommonParameters { get; private set; }

        /// <summary>
        /// Extension command pipe element
        /// </summary>
        /// <param name="pipeItem">object to pipe</param>
        /// <param name="commonParameters">parameters available to the extension for the pipe procesing</param>
        public QcExtensionCommandPipeObject(object pipeItem, IQcWellKnownVars commonParameters)
        {
            PipeItem = pipeItem;
            CommonParameters = commonParameters;
        }
    }

    /// <summary>
    /// Extension command pipe, used to create pipelines
    /// </summary>
    public class QcExtensionCommandPipe : IDisposable
    {
        /// <summary>
        /// Executors are in the same order as the commands; each executor's output is wired to the
        /// next one's input.
        /// </summary>
        private List<QcExtensionCommandExecutor> executors = new List<QcExtensionCommandExecutor>();
        private ExtensionCommand[] extensionCommands;

        /// <summary>
        /// Gets extension commands.
        /// </summary>
        public ExtensionCommand[] ExtensionCommands { get { return extensionCommands; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="QcExtensionCommandPipe"/> class. Extension command pipe is initialized by the list of
        /// extension commands that are linked in a pipeline.
        /// </summary>
        /// <param name="extensionCommands">The extension commands.</param>
        public QcExtensionCommandPipe(ExtensionCommand[] extensionCommands)
        {
            // Kept so the processor can find an existing pipe for the same command sequence.
            this.extensionCommands = extensionCommands;
            this.executors = MakeExecutorList(extensionCommands);
            // Every executor is begun once here, when the pipe is built, and ended only in
            // Dispose; Execute can then run many times in between.
            BeginPipe();
        }

        /// <summary>
        /// Executes the pipeline
        /// </summary>
        /// <param name="commonParameters">common parameters, same for all extensions</param>
        /// <param name="resultCunsumer">command result consumer</param>
        public void Execute(IQcWellKnownVars commonParameters, QcExtensionResultConsumer resultCunsumer)
        {
            // Errors go to the consumer's OnError; the base consumer rethrows them, so by default
            // the exception still reaches the caller.
            try
            {
                // kick off the pipeline with the consumer
                var last = executors.Count - 1;
                if (executors.Count > 0)
                {
                    // The consumer is attached only for this run and detached in finally, so a
                    // pipe reused for later runs does not feed earlier consumers.
                    executors[last].OnItem += resultCunsumer.OnNext;
                    // The first executor is started with a null pipe item; the common parameters
                    // travel with every item down the pipe.
                    executors[0].Execute(new QcExtensionCommandPipeObject(null, commonParameters));
                }

                // complete the pipeline
                resultCunsumer.OnCompleted();
            }
            catch (Exception ex)
            {
                resultCunsumer.OnError(ex);
            }
            finally
            {
                // With no commands there is nothing to detach, and OnCompleted is still called
                // above with no items.
                if (executors.Count > 0)
                    executors[executors.Count - 1].OnItem -= resultCunsumer.OnNext;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Executors are ended and disposed before the list is cleared; failures while ending
            // are logged and do not stop the rest.
            EndPipe();
            executors.Clear();
        }

        /// <summary>
        /// Creates linked executors for the piped extesions - the first executor not linked to any other extension, the last executor does not forward its output to any other extension
        /// </summary>
        /// <param name="extensionCommands">list of extension commands to be piped</param>
        private List<QcExtensionCommandExecutor> MakeExecutorList(ExtensionCommand[] extensionCommands)
        {
            // With an empty command array an empty list is returned, and Execute then yields no
            // items.
            List<QcExtensionCommandExecutor> ret = new List<QcExtensionCommandExecutor>();

            QcExtensionCommandExecutor upstreamer = null;
            foreach (ExtensionCommand extensionCommand in extensionCommands)
            {
                QcExtensionCommandExecutor executiveOfficer = CreateExtensionCommandExecutor(extensionCommand);
                // The first executor has no upstream; each later one runs once for every item the
                // one before it writes.
                if (upstreamer != null)
                    upstreamer.OnItem += executiveOfficer.Execute;

                ret.Add(executiveOfficer);
                upstreamer = executiveOfficer;
            }

            return ret;
        }

        /// <summary>
        /// Factory class for making exetnsion executors.
        /// </summary>
        /// <param name="extensionCommand">extension command plain config object</param>
        /// <returns>constructed executor</returns>
        private QcExtensionCommandExecutor CreateExtensionCommandExecutor(ExtensionCommand extensionCommand)
        {
            IExtensionAdapter extension = ExtensionsManager.CreateExtensionAdapter(extensionCommand);
            // A command whose extension cannot be created fails the whole pipe constructor, so no
            // partial pipe is returned.
            if (extension == null)
                throw new ApplicationException(String.Format("Can't get instance of Extension {0}", extensionCommand.Id));

            return new QcExtensionCommandExecutor(extension, extensionCommand);
        }

        private void BeginPipe()
        {
            foreach (QcExtensionCommandExecutor exec in executors)
                exec.Begin();
        }
        private void EndPipe()
        {
            foreach (QcExtensionCommandExecutor exec in executors)
            {
                // Each executor is ended and disposed in its own guard, so one failing extension
                // does not keep the others from being cleaned up.
                ExceptionUtils.TryExecute(exec.End, ex => log.DebugException("Can't end extension command", ex));
                ExceptionUtils.TryDispose(exec);
            }
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// Executes the extension as part of the execution pipeline. Creates a Observable object for the next executor in the pipe.
    /// </summary>
    internal partial class QcExtensionCommandExecutor : IQcExtensionServices, IDisposable
    {
        private IExtensionAdapter extension = null;
        private ExtensionCommand extensionCommand = null;
        private IQcWellKnownVars commonParameters = null;
        private String errorString;

        /// <summary>
        /// Used by the executor to pump its output downstream
        /// </summary>
        public event Action<QcExtensionCommandPipeObject> OnItem = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="QcExtensionCommandExecutor" /> class.
        /// Creates an extension executor for the command that organizes pipes output
        /// </summary>
        /// <param name="extension">extension to wrap</param>
        /// <param name="extensionCommand">extension command configuration</param>
        public QcExtensionCommandExecutor(IExtensionAdapter extension, ExtensionCommand extensionCommand)
        {
            this.extensionCommand = extensionCommand;
            this.extension = extension;
            // The executor serves as the extension's service sink, so the extension's WriteObject
            // calls reach OnItem.
            this.extension.ExtensionServices = this;
            errorString = String.Format("An exception has occured while executing '{0}'", extension.Id);
        }

        /// <summary>
        /// Relfects WriteDebug from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteDebug(String text)
        {
            log.Debug(text);
        }

        /// <summary>
        /// Relfects WriteError from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteError(String text)
        {
            log.Error(text);
        }

        /// <summary>
        /// Relfects WriteObject from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        /// <param name="item">The item.</param>
        public void WriteObject(object item)
        {
            // Items written while no handler is attached, such as by the last executor outside
            // Execute, are dropped.
            if (OnItem != null)
                OnItem(new QcExtensionCommandPipeObject(item, commonParameters));
        }

        /// <summary>
        /// Relfects WriteVerbose from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteVerbose(String text)
        {
            log.Info(text);
        }

        /// <summary>
        /// Relfects WriteWarning from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        /// <param name="text">The text.</param>
        public void WriteWarning(String text)
        {
            log.Warn(text);
        }

        /// <summary>
        /// Reflects WellKnownVars from <see cref="IQcExtensionServices"/> interface
        /// </summary>
        public IQcWellKnownVars WellKnownVars { get { return commonParameters; } }

        /// <summary>
        /// Perform cleanup operations
        /// </summary>
        public void Dispose()
        {
            // Clears downstream links and the extension's back reference so neither keeps the
            // other alive after disposal.
            OnItem = null;
            extension.ExtensionServices = null;
        }

        /// <summary>
        /// Configures the extension.
        /// </summary>
        private void ConfigureExtension()
        {
            // Encrypted values are decrypted into Value before the configuration is handed to the
            // extension, which then sees plain values.
            foreach (ExtensionParameter param in extensionCommand.Parameters.Concat(extensionCommand.DynamicParameters))
            {
                if (param.IsEncrypted)
                    param.Value = ServiceEnvironment.Instance.SharedEncryption.DecryptString(param.EncryptedValue);
            }

            extension.SetConfiguration(extensionCommand);
        }

        /// <summary>
        /// Configures the extension for pipeline item.
        /// </summary>
        /// <param name="item">The item.</param>
        private void ConfigureExtensionForItem(QcExtensionCommandPipeObject item)
        {
            // The common parameters of the current item are stored so that WellKnownVars and items
            // written downstream carry the same values.
            commonParameters = item.CommonParameters;
            extension.SetPipelineConfiguration(item.PipeItem);
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
    }
}
