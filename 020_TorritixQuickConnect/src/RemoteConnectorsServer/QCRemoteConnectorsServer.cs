/*
 * Hosts the remote connector WCF services inside a remotable object whose remoting lease never
 * expires. Start logs the machine, runtime and loaded modules, raises ExecutionProgress with
 * Initializing, opens the services through the injected host manager and then raises Running. Stop
 * closes the services through the same manager and raises Stopped, so subscribers see
 * Initializing, Running and Stopped when Start is followed by Stop.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Lifetime;
using System.ServiceModel;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using NLog;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    /// <summary>
    /// Represents a Quick Connect service class that hosts Quick Connect WCF services
    /// </summary>
    internal partial class QCRemoteConnectorsServer : MarshalByRefObject {
        static Logger log = LogManager.GetCurrentClassLogger();
        private IQCRemoteConnectorsServiceHostManager _remoteConnectorsServiceHostManager;

        #region public event EventHandler<ServiceExecutionEventArgs> ExecutionProgress

        public event EventHandler<ServiceExecutionEventArgs> ExecutionProgress;

        #endregion

        /// <summary>
        /// A zero InitialLeaseTime set while the lease is still in its Initial state gives the
        /// object an infinite lifetime, so the proxy held by the creating domain does not expire
        /// while the server runs; a lease already past Initial is returned unchanged.
        /// </summary>
        public override object InitializeLifetimeService() {
            var result = (ILease)base.InitializeLifetimeService();
            if(result.CurrentState == LeaseState.Initial) {
                result.InitialLeaseTime = TimeSpan.Zero;
            }

            return result;
        }

        /// <summary>
        /// Creation by type name from another domain uses this parameterless constructor; it builds
        /// the real host manager, while the other overload accepts any
        /// IQCRemoteConnectorsServiceHostManager.
        /// </summary>
        public QCRemoteConnectorsServer() : this(new QCRemoteConnectorsServiceHostManager()) {
        }

        public QCRemoteConnectorsServer(IQCRemoteConnectorsServiceHostManager remoteConnectorsServiceHostManager) {
            _remoteConnectorsServiceHostManager = remoteConnectorsServiceHostManager;
        }

        #region public void Start()

        public void Start() {
            log.Debug("{");
            LogEnvironmentInfo();
            StartServiceExecutionProgressMonitoring();

            OnExecutionProgress(ServiceExecutionStage.Initializing);
            _remoteConnectorsServiceHostManager.Open();

            OnExecutionProgress(ServiceExecutionStage.Running);
            log.Debug("QCRemoteConnectorsServer started");
            log.Debug("}");
        }

        #endregion

        public void Stop() {
            log.Debug("{");
            _remoteConnectorsServiceHostManager.Close();

            OnExecutionProgress(ServiceExecutionStage.Stopped);
            StopServiceExecutionProgressMonitoring();
            log.Debug("QCRemoteConnectorsServer stopped");
            log.Debug("}");
        }

        #region private static void LogEnvironmentInfo()

        /// <summary>
        /// Environment logging is best effort: any exception is logged at debug level and
        /// swallowed, so Start still goes on to open the hosts.
        /// </summary>
        private static void LogEnvironmentInfo() {
            try {
                log.Info("MachineName: {0}", Environment.MachineName);
                log.Info("OSVersion: {0}", Environment.OSVersion.ToString());
                log.Info("SystemDirectory: {0}", Environment.SystemDirectory);
                log.Info("ProcessorCount: {0}", Environment.ProcessorCount);
                log.Info("UserName: {0}", Environment.UserName);
                log.Info("UserDomainName: {0}", Environment.UserDomainName);
                log.Info(".NET Version: {0}", Environment.Version.ToString());
                WriteModulesList();
                WriteConnectorInfos();
            }
            catch(Exception e) {
                log.DebugException(String.Empty, e);
            }
        }

        private static void WriteModulesList() {
            log.Info("Loaded modules:");
            // The module collection is copied to an array before the loop, so logging works on a
            // snapshot taken at this point.
            foreach(var module in Process.GetCurrentProcess().Modules.Cast<ProcessModule>().ToArray()) {
                log.Info("{0}", module.FileVersionInfo);
            }
        }

        private static void WriteConnectorInfos() {
        }

        private void OnExecutionProgress(ServiceExecutionStage stage) {
            OnExecutionProgress(stage, null);
        }

        /// <summary>
        /// The handler is read into a local first, so a subscriber removed between the null test
        /// and the call cannot cause a null invocation; with no subscribers no event args are
        /// built.
        /// </summary>
        private void OnExecutionProgress(ServiceExecutionStage stage, string message) {
            var h = ExecutionProgress;
            if(h != null) {
                var args = new ServiceExecutionEventArgs(stage, message);
                h(this, args);
            }
        }
        #endregion
    }
}
