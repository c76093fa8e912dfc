/*
 * Supplies connectors hosted by a remote service. The constructor accepts only a configuration
 * with remote connectors enabled; it decrypts the remote-access parameters and turns them into
 * service connection settings for one client factory, which every connector it returns shares.
 * Connector infos are fetched again from the remote enumerator service on each lookup.
 * GetConnector wraps a new QcRemoteConnector in QcSchemaCachedConnector and, when the info says
 * multithreading is not supported, in QcConnectorTS as well.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

using NLog;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// This provider provids connectors from remote service.    
    /// </summary>
    internal class RemoteConnectorsProvider : IConnectorProvider, IConnectorInfoProvider
    { 
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();
        private QcRemoteConnectorsClientFactory clientFactory;

        public RemoteConnectorsProvider(Connection connConfig)
        {
            if (connConfig == null)
            {
                throw new ArgumentNullException("connConfig");
            }
            if (!connConfig.UseRemoteConnector)
            {
                // Thrown when the configuration does not select remote connectors; no factory is
                // created.
                throw new ConfigurationErrorsException();
            }
            ConnectionParameterCollection remoteAccessParameters = connConfig.RemoteAccessParameters;
            this.DecryptConnectionParameters(remoteAccessParameters);
            this.clientFactory = new QcRemoteConnectorsClientFactory(Convert(remoteAccessParameters));
        }


        public IQcConnector GetConnector(QcConnectorInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (info.Id == null)
            {
                throw new ArgumentException("Connector id can't be null!", "info.Id");
            }

            log.Debug("(GetConnector) SupportsMultithreading: {0}", info.SupportsMultithreading);

            // Each call builds a new, unconnected proxy, so the caller still has to call Connect
            // on it.
            IQcConnector connector = new QcRemoteConnector(info.Id, this.clientFactory);

            // Check, does connector support multi-thred
            connector = new QcSchemaCachedConnector(connector);
            // When added, QcConnectorTS is the outermost layer, so its calls reach the schema
            // cache before the remote proxy.
            if (!info.SupportsMultithreading)
            {
                connector = new QcConnectorTS(connector);
            }
            return connector;
        }

        public IQcConnector GetConnectorById(string id)
        {
            // GetConnectorInfoById returns null for an unknown id, and GetConnector then rejects
            // that null with ArgumentNullException.
            return GetConnector(GetConnectorInfoById(id));
        }

        public List<QcConnectorInfo> GetConnectorInfos()
        {
            // Opens a new enumerator client per call and disposes it once the list has been
            // returned.
            using (var clientWrapper = this.clientFactory.CreateQcConnectorsEnumeratorServiceClient())
            {
                IQcConnectorsEnumeratorService client = clientWrapper.Client;
                return client.EnumerateConnectors();
            }
        }

        public QcConnectorInfo GetConnectorInfoById(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            List<QcConnectorInfo> infos = this.GetConnectorInfos();
            // Fetches the whole list remotely every time; the first entry whose id matches with
            // ordinal string equality wins, and the result is null when none match.
            QcConnectorInfo info = infos.Find((ci =>
            {
                return ci.Id == id;
            }));
            return info;
        }

        /// <summary>
        /// A missing server gives a null host. A missing or null port defaults to 8080, and a
        /// non-numeric port makes Int32.Parse throw. The service-account flag is true only when its
        /// value parses as true, so an absent or unparsable value means login and password are
        /// read. With the service account, the user name stays empty and the password null.
        /// </summary>
        static private QcServiceConnectionParameters Convert(ConnectionParameterCollection connParams)
        {
            ConnectionParameter param = null;
            string hostName = (connParams.TryGetValue("remotedServer", out param)) ? param.Value : null;
            int port = (connParams.TryGetValue("remotedServerPort", out param) && param.Value != null) ? Int32.Parse(param.Value) : 8080;
            string userName = String.Empty;
            SecureString password = null;
            connParams.TryGetValue("useServiceAccountForRemotedConnector", out param);
            bool useServiceAccount;
            Boolean.TryParse(param != null ? param.Value : null, out useServiceAccount);
            if (!useServiceAccount)
            {
                userName = connParams.TryGetValue("remotedServerLogin", out param) ? param.Value : null;
                var pwd = (connParams.TryGetValue("remotedServerPassword", out param)) ? param.Value : null;
                // An absent password gives null rather than an empty SecureString; otherwise each
                // character is appended in order.
                password = pwd != null ? new SecureString() : null;
                if (password != null)
                {
                    foreach (char chr in pwd.ToCharArray())
                    {
                        password.AppendChar(chr);
                    }
                }
            }
            return new QcServiceConnectionParameters(hostName, port, null, userName, password, null);
        }

        /// <summary>
        /// Only a ConnectionParameterCollection instance is accepted. Any failure here, including
        /// that type check, is rethrown as an ApplicationException built from the
        /// CannotDecryptConnectionParameters message and the original exception's message.
        /// </summary>
        private void DecryptConnectionParameters(IConnectionParameterCollection parameters)
        {
            try
            {
                ConnectionParameterCollection connectionParameters = parameters as ConnectionParameterCollection;
                if (connectionParameters == null)
                {
                    throw new InvalidOperationException("only instance of ConnectionParameterCollection is accepted");
                }
                ServiceEnvironments.ServiceEnvironment.Instance.SharedEncryption.DecryptConnectionParameters(connectionParameters);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(string.Format(ErrorStrings.CannotDecryptConnectionParameters, Utils.BuildExceptionMessage(ex)));
            }
        }
    }
}
