/*
 * Owns the WCF service hosts of the remote connectors server and opens, closes and reports them as
 * one group. The constructor asks a factory for two named wrappers, each built from a
 * RemoteConnectorServerHostFactory method, and keeps them in a list. Open tries every host, then
 * closes the opened ones again if any host ended in its error state, and returns true only when
 * none did. Close and GetHostStatuses walk the same list, and each public method other than the
 * constructors takes the same lock on the instance, so these calls never interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;
using ServerCommon.ServiceHostConfiguration;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    /// <summary>
    /// Represents a manager for host Quick Connect WCF services
    /// </summary>
    internal class QCRemoteConnectorsServiceHostManager : IQCRemoteConnectorsServiceHostManager {
        static Logger log = LogManager.GetCurrentClassLogger();

        #region public QCRemoteConnectorsServiceHostManager()

        /// <summary>
        /// The default constructor uses the concrete ServiceHostWrapperFactory; the second overload
        /// accepts any factory.
        /// </summary>
        public QCRemoteConnectorsServiceHostManager() : this(new ServiceHostWrapperFactory()) {
        }

        #endregion

        #region public QCRemoteConnectorsServiceHostManager(IServiceHostWrapperFactory serviceHostWrapperFactory)

        Server.IServiceHostWrapper serviceHostConfigurationHost;

        List<Server.IServiceHostWrapper> hosts = new List<Server.IServiceHostWrapper>();

        /// <summary>
        /// The list order set here is the order in which Open, Close and GetHostStatuses visit the
        /// hosts.
        /// </summary>
        public QCRemoteConnectorsServiceHostManager(IServiceHostWrapperFactory serviceHostWrapperFactory) {
            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper("QcConnectorsEnumerator", RemoteConnectorServerHostFactory.CreateQcConnectorsEnumeratorServiceHost, new NoneCustomizer()));
            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper("RemoteConnectorProxy", RemoteConnectorServerHostFactory.CreateRemoteConnectorProxyServiceHost, new NoneCustomizer()));
        }

        #endregion

        #region public void OpenConfigurationHost()

        public void OpenConfigurationHost() {
            log.Debug("{");
            try {
                lock(this) {
                    log.Info("open QcServiceHostConfiguration host");
                    if(serviceHostConfigurationHost.IsInOpenedState) {
                        log.Info("QcServiceHostConfiguration host is already opened");
                    } else if(serviceHostConfigurationHost.Open()) {
                        log.Info("QcServiceHostConfiguration host opened");
                    } else {
                        log.InfoException("can't open QcServiceHostConfiguration host", serviceHostConfigurationHost.Error);
                    }
                }
            } finally {
                log.Debug("}");
            }
        }

        #endregion

        public bool Open() {
            log.Debug("{");
            try {
                lock(this) {
                    bool result = false;

                    // A host that is already open is left alone, so a second Open does not reopen
                    // it; a failed open is logged with the wrapper's Error but does not stop the
                    // loop.
                    foreach(var host in hosts) {
                        log.Info("open host {0} ...", host.Name);
                        if(host.IsInOpenedState) {
                            log.Info("host {0} is already opened", host.Name);
                        } else if(host.Open()) {
                            log.Info("host {0} opened", host.Name);
                        } else {
                            log.InfoException(string.Format("can't open host {0}", host.Name), host.Error);
                        }
                    }

                    // Example: if the first host opens and the second ends in its error state,
                    // result is false and the first host is closed again below.
                    result = !hosts.Any(h => h.IsInErrorState);

                    if(!result) {
                        foreach(var host in hosts) {
                            if(host.IsInOpenedState) {
                                host.Close();
                            }
                        }
                    }

                    return result;
                }
            } catch(Exception exc) {
                log.ErrorException("Error!", exc);
                throw new InvalidOperationException("Error!", exc);
            } finally {
                log.Debug("}");
            }
        }

        public void Close() {
            log.Debug("{");
            try {
                lock(this) {

                    // Each host is closed inside its own try, so a failing Close is logged at
                    // debug level and the remaining hosts are still closed; Close is called on
                    // every host, opened or not.
                    foreach(var host in hosts) {
                        try {
                            host.Close();
                            log.Info("{0} closed", host.Name);
                        } catch(Exception excp) {
                            log.DebugException(string.Format("can't close host {0}", host.Name), excp);
                        }
                    }
                }
            } finally {
                log.Debug("}");
            }
        }

        #region public void CloseConfigurationHost()

        public void CloseConfigurationHost() {
            try {
                lock(this) {
                    serviceHostConfigurationHost.Close();
                    log.Info("QcServiceHostConfiguration closed");
                }
            } catch(Exception excp) {
                log.DebugException("can't close host QcServiceHostConfiguration", excp);
            } finally {
                log.Debug("}");
            }
        }

        #endregion

        /// <summary>
        /// Builds one status per host in list order; ErrorDetails comes from the wrapper's Error
        /// through Utils.BuildExceptionMessage.
        /// </summary>
        public ServiceHostOpeningStatus[] GetHostStatuses() {
            log.Debug("{");
            try {
                lock(this) {
                    var result = hosts.Select(h => new ServiceHostOpeningStatus {
                        Name = h.Name,
                        Result = ConvertHostStateToOpeningResult(h),
                        ErrorDetails = Utils.BuildExceptionMessage(h.Error)
                    }).ToArray();
                    return result;
                }
            } finally {
                log.Debug("}");
            }
        }

        /// <summary>
        /// An opened host maps to Success whatever its Error; otherwise an
        /// AddressAlreadyInUseException gives AddressAlreadyInUse, and any other error, or none,
        /// gives OtherError.
        /// </summary>
        private static ServiceHostOpeningResult ConvertHostStateToOpeningResult(Server.IServiceHostWrapper host) {
            if(host.IsInOpenedState) {
                return ServiceHostOpeningResult.Success;
            }

            if(host.Error is System.ServiceModel.AddressAlreadyInUseException) {
                return ServiceHostOpeningResult.AddressAlreadyInUse;
            }

            return ServiceHostOpeningResult.OtherError;
        }
    }
}
