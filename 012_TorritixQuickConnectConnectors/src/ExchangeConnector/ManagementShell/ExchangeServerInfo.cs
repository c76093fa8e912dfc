/*
 * Holds, read-only, the version, domain and data directory that
 * ExchangeServerManager.GetExchnageServerInfo builds for one server; the values are set only
 * through the constructor.
 */
using System;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using System.Management.Automation;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell
{
    class ExchangeServerInfo
    {
        private ExchangeVersion version;
        private string domain;
        private string dataPath;

        public ExchangeVersion Version
        {
            get { return version; }
        }
        public string Domain
        {
            get { return domain; }
        }
        public string DataPath
        {
            get { return dataPath; }
        }

        /// <summary>
        /// dataPath is null when no server matched or when the match had no DataPath property.
        /// </summary>
        public ExchangeServerInfo(ExchangeVersion version, string domain, string dataPath)
        {
            this.domain = domain;
            this.version = version;
            this.dataPath = dataPath;
        }
    }
}
