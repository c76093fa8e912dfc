/*
 * Builds a fixed set of service host wrappers through an IServiceHostWrapperFactory and opens,
 * closes and reports on them as a group, every public method locking on the instance so these
 * calls never interleave. The configuration host is kept out of the list and handled only by
 * OpenConfigurationHost and CloseConfigurationHost, so Open, Close and GetHostStatuses never touch
 * it. The QcPasswordService wrapper is both in the list and in a field, so its address can be
 * looked up directly. Open treats the list as all or nothing: if any host ends in an error state,
 * every opened host is closed again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Torritix.QuickConnect.QcPasswordService;
using static Torritix.QuickConnect.Server.ServiceHostFactories.ServiceHostFactoryProvider;
using Torritix.QuickConnect.ServiceModel.Internal;
using ServerCommon.ServiceHostConfiguration;
using NLog;

namespace Torritix.QuickConnect.Server
{
    internal class ServiceHostManager : IServiceHostManager
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Opened in insertion order by Open; only hosts in this list are opened, closed and
        /// reported as a group.
        /// </summary>
        private List<IServiceHostWrapper> hosts = new List<IServiceHostWrapper>();

        /// <summary>
        /// Kept apart from hosts, so it stays open while Close shuts the others.
        /// </summary>
        private IServiceHostWrapper serviceHostConfigurationHost;
        /// <summary>
        /// Same wrapper as the one added to hosts below, held here for
        /// GetQcPasswordSerivceEndpointAddress.
        /// </summary>
        private IServiceHostWrapper qcPasswordServiceServiceHost;

        /// <summary>
        /// Uses ServiceHostWrapperFactory as the factory.
        /// </summary>
        public ServiceHostManager()
            : this(new ServiceHostWrapperFactory())
        {
        }

        public ServiceHostManager(IServiceHostWrapperFactory serviceHostWrapperFactory)
        {
            #region init hosts

            // Created from the service type rather than a host factory, with NoneCustomizer
            // instead of NetTcpBindingCustomizer, and is never added to hosts.
            serviceHostConfigurationHost = serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcServiceHostConfiguration",
                serviceType: typeof(QcServiceHostConfiguration),
                customizer: new NoneCustomizer());

            // Created before the list is filled and added later, at its place after
            // PasswordManagerService.
            qcPasswordServiceServiceHost = serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcPasswordService",
                serviceHostFactory: HostFactory.CreateQcPasswordServiceServiceHost,
                customizer: new NetTcpBindingCustomizer());

            // Each of the other wrappers gets its own NetTcpBindingCustomizer, which moves net.tcp
            // endpoints on the default port to ServiceEnvironment.Instance.NetTcpBindingPort when
            // one is set.
            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcService",
                serviceHostFactory: QCServiceHostFactory.CreateMainWCFServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcServiceConfiguration",
                serviceHostFactory: QCServiceHostFactory.CreateQcServiceConfigurationServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcConnectorsEnumerator",
                serviceHostFactory: QCServiceHostFactory.CreateQcConnectorsEnumeratorServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcConnectorsEnumeratorCompatibility53",
                serviceHostFactory: QCServiceHostFactory.CreateQcConnectorsEnumeratorServiceHostCompatibility53,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcSyncHistory",
                serviceHostFactory: QCServiceHostFactory.CreateQcSyncHistoryServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcRollback",
                serviceHostFactory: QCServiceHostFactory.CreateQcRollbackServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "ConnectorProxy",
                serviceHostFactory: QCServiceHostFactory.CreateConnectorProxyServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcServiceMonitor",
                serviceHostFactory: QCServiceHostFactory.CreateQcServiceMonitorServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "PasswordManagerService",
                serviceHostFactory: QCServiceHostFactory.CreatePasswordManagerServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            // Added here rather than when created, so its position in the open order is after
            // PasswordManagerService and before QcDataProvider.
            hosts.Add(qcPasswordServiceServiceHost);

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcDataProvider",
                serviceHostFactory: QCServiceHostFactory.CreateQcDataProviderServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QcConnectionCache",
                serviceHostFactory: QCServiceHostFactory.CreateQcConnectionCacheServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            #endregion

            #region "Management Shell" services host wrappers

            // Management Shell hosts come last and use ManagementShellHostFactory, but are opened,
            // closed and reported like the rest.
            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QCSyncHistoryReader",
                serviceHostFactory: ManagementShellHostFactory.CreateQCSyncHistoryReaderServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QCWorkflow",
                serviceHostFactory: ManagementShellHostFactory.CreateQCWorkflowServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QCObjectsReader",
                serviceHostFactory: ManagementShellHostFactory.CreateQCObjectsReaderServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QCConfiguration",
                serviceHostFactory: ManagementShellHostFactory.CreateQCConfigurationServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            hosts.Add(serviceHostWrapperFactory.CreateServiceHostWrapper(
                name: "QCPasswordSync",
                serviceHostFactory: ManagementShellHostFactory.CreateQCPasswordSyncServiceHost,
                customizer: new NetTcpBindingCustomizer()));

            #endregion
        }

        /// <summary>
        /// Returns null while the QcPasswordService host is not open; otherwise the first
        /// endpoint's address from the host description, or null if it has none.
        /// </summary>
        public EndpointAddress GetQcPasswordSerivceEndpointAddress()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    if (!qcPasswordServiceServiceHost.IsInOpenedState)
                    {
                        return null;
                    }
                    return qcPasswordServiceServiceHost.ServiceHost.Description.Endpoints.Select(e => e.Address).FirstOrDefault();
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Opens only the configuration host; a failure is logged with the wrapper's Error and not
        /// thrown, so callers learn of it only from the log.
        /// </summary>
        public void OpenConfigurationHost()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    log.Info("open QcServiceHostConfiguration host");
                    if (serviceHostConfigurationHost.IsInOpenedState)
                    {
                        log.Info("QcServiceHostConfiguration host is already opened");
                    }
                    else if (serviceHostConfigurationHost.Open())
                    {
                        log.Info("QcServiceHostConfiguration host opened");
                    }
                    else
                    {
                        log.InfoException("can't open QcServiceHostConfiguration host", serviceHostConfigurationHost.Error);
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Returns true when no listed host is in an error state after the attempt. Hosts already
        /// open are left as they are; a host that fails to open is logged and the loop goes on, so
        /// later hosts are still tried.
        /// </summary>
        public bool Open()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    bool success;
                    foreach (IServiceHostWrapper host in hosts)
                    {
                        log.Info("open host {0} ...", host.Name);
                        if (host.IsInOpenedState)
                        {
                            log.Info("host {0} is already opened", host.Name);
                        }
                        else if (host.Open())
                        {
                            log.Info("host {0} opened", host.Name);
                        }
                        else
                        {
                            log.InfoException(string.Format("can't open host {0}", host.Name), host.Error);
                        }
                    }
                    // Checked over every host after the loop, not per attempt, so one error fails
                    // the whole call.
                    success = !hosts.Any(h => h.IsInErrorState);
                    if (!success)
                    {
                        // Rollback: every listed host still open is closed, including ones that
                        // were already open before this call.
                        foreach (IServiceHostWrapper host in hosts)
                        {
                            if(host.IsInOpenedState)
                            {
                                host.Close();
                            }
                        }
                    }
                    return success;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a host's Close during rollback, is logged and
                // rethrown wrapped in InvalidOperationException, with the original as inner
                // exception.
                log.ErrorException("Error!", ex);
                throw new System.InvalidOperationException("Error!", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Closes every listed host but not the configuration host, each in its own try so one
        /// failure does not stop the rest; failures are logged at Debug level only and not
        /// rethrown.
        /// </summary>
        public void Close()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    foreach (IServiceHostWrapper host in hosts)
                    {
                        try
                        {
                            // Closed in list order, the same order Open uses.
                            host.Close();
                            log.Info("{0} closed", host.Name);
                        }
                        catch (Exception ex)
                        {
                            log.DebugException(string.Format("can't close host {0}", host.Name), ex);
                        }
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Any exception from closing is caught outside the lock and logged at Debug level; the
        /// method does not rethrow it.
        /// </summary>
        public void CloseConfigurationHost()
        {
            try
            {
                lock (this)
                {
                    serviceHostConfigurationHost.Close();
                    log.Info("QcServiceHostConfiguration closed");
                }
            }
            catch (Exception ex)
            {
                log.DebugException("can't close host QcServiceHostConfiguration", ex);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// One status per listed host, in list order; the configuration host is not included.
        /// </summary>
        public ServiceHostOpeningStatus[] GetHostStatuses()
        {
            log.Debug("{");
            try
            {
                lock (this)
                {
                    // ToArray runs inside the lock, so the statuses are a snapshot taken while no
                    // other method of this manager changes the hosts.
                    return hosts.Select(h => new ServiceHostOpeningStatus
                    {
                        Name = h.Name,
                        Result = ConvertHostStateToOpeningResult(h),
                        ErrorDetails = Torritix.QuickConnect.ServerCommon.Utils.BuildExceptionMessage(h.Error)
                    }).ToArray();
                }
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// Opened counts as Success whatever Error holds. Otherwise only an
        /// AddressAlreadyInUseException is told apart; any other error, and also a null Error,
        /// yields OtherError, as the is test fails on null.
        /// </summary>
        private static ServiceHostOpeningResult ConvertHostStateToOpeningResult(IServiceHostWrapper host)
        {
            if (host.IsInOpenedState)
            {
                return ServiceHostOpeningResult.Success;
            }
            else if (host.Error is AddressAlreadyInUseException)
            {
                return ServiceHostOpeningResult.AddressAlreadyInUse;
            }
            else
            {
                return ServiceHostOpeningResult.OtherError;
            }
        }

    }
}
