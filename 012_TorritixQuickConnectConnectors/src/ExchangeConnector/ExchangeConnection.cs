/*
 * Opens and tracks one Exchange management PowerShell runspace from a set of connection
 * parameters, then resolves the domain controller that later directory work will use. Connect
 * first checks that a PowerShell instance can be created, then branches. Exchange 2007 gets a
 * local runspace with the 2007 snap-in, and every other version goes through
 * ExchangeConnectionManager, which opens a remote WS-Management runspace. On success the runspace,
 * resolved version, server record and domain controller are held in fields read by the public
 * properties, and this object is handed to ExchangeServerManager for its lookups.
 * ExchangeServerDefinition is a read-only record of one server found in the directory.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
// Mono implements no domain-controller locator: the stand-in of stubs/ActiveDirectory finds it over LDAP.
using DirectoryContext = ActiveDirectoryStandIn.DirectoryContext;
using DomainController = ActiveDirectoryStandIn.DomainController;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Torritix.QuickConnect.Connectors.ExchangeConnector;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Properties;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;

    public class ExchangeConnection : IDisposable
    {
        /// <summary>
        /// Name of the Exchange 2007 PowerShell snap-in that ConnectTo2007 imports into a local
        /// session.
        /// </summary>
        const string snapin2007 = "Microsoft.Exchange.Management.PowerShell.Admin";
        /// <summary>
        /// Created only for Exchange 2007 connections that do not use the service account;
        /// IsImpersonation reports whether one was created.
        /// </summary>
        Impersonator impersonator;
        Runspace runspace;
        bool isConnect;
        string domainControler;
        /// <summary>
        /// Reset to None at the start of each connect attempt and by Dispose; for a
        /// LatestExchangeVersion request it holds the version the manager resolved.
        /// </summary>
        ExchangeVersion version = ExchangeVersion.None;
        /// <summary>
        /// True only when the caller asked for LatestExchangeVersion, whatever concrete version
        /// that resolved to.
        /// </summary>
        bool isLatestExchangeVersion = false;

        /// <summary>
        /// Record of the connected server; its Domain seeds domain-controller discovery for
        /// non-2007 connections.
        /// </summary>
        ExchangeServerInfo serverDefinition = null;

        #region Wrapper Data Members

        

        public bool IsConnect
        {
            get { return isConnect; }
        }
        public bool IsImpersonation
        {
            get { return impersonator != null; }
        }
        public string DomainControler
        {
            get { return domainControler; }
        }
        public ExchangeVersion Version
        {
            get { return version; }
        }
        public bool IsLatestExchangeVersion
        {
            get { return isLatestExchangeVersion; }
        }
        public Runspace Runspace
        {
            get { return runspace; }
        }

        internal ExchangeServerInfo ServerDefinition
        {
            get { return serverDefinition; }
        }

        #endregion

        #region Constructors

        public ExchangeConnection()
        {
        }
        #endregion

        /// <summary>
        /// If PowerShell cannot be instantiated, this fails with a resource message before any
        /// connection attempt. The non-2007 path returns true or throws; the 2007 path returns
        /// false when no runspace is created.
        /// </summary>
        public bool Connect(IConnectionParameterCollection parameters)
        {
            CheckPowerShell();
            return ConnectToExchange(parameters);
        }

        #region Private methods

        private bool ConnectToExchange(IConnectionParameterCollection parameters)
        {
            // Cleared first so a failed attempt does not leave the version of a previous
            // connection visible.
            version = ExchangeVersion.None;

            ExConnectionInfoHelper connectionInfo = new ExConnectionInfoHelper(parameters);


            // Exchange 2007 takes its own path through a local snap-in; every other requested
            // version, including LatestExchangeVersion, goes to the remote manager.
            if (connectionInfo.ExVersion != ExchangeVersion.Exchange_2007)
            {
                return ConnectToExchange(connectionInfo);
            }

            return ConnectTo2007(connectionInfo);
        }

        private bool ConnectToExchange(ExConnectionInfoHelper connectionInfo)
        {
            // A null server lets the manager discover one; a named server becomes the manager's
            // userFQDNServer and is the only one tried.
            string server = null;
            if (!connectionInfo.AutoSelectServer)
            {
                server = connectionInfo.ServerName;
            }

            ExchangeConnectionManager connectionManager;
            // With the service account no credentials are passed, so the manager uses
            // PSCredential.Empty and binds to the directory without a user name.
            if (connectionInfo.UseServiceAccount)
            {
                connectionManager = new ExchangeConnectionManager(connectionInfo.ExVersion,
                                                                  connectionInfo.DomainName,
                                                                  null,
                                                                  null,
                                                                  ConverHelprer.ConvertAuthenticationToAuthenticationMechanism(connectionInfo.AuthenticationType),
                                                                  connectionInfo.UseHttps,
                                                                  connectionInfo.CheckCertificate, 
                                                                  server);
            }
            else
            {
                connectionManager = new ExchangeConnectionManager(connectionInfo.ExVersion,
                                                                  connectionInfo.DomainName,
                                                                  connectionInfo.User,
                                                                  connectionInfo.Password,
                                                                  ConverHelprer.ConvertAuthenticationToAuthenticationMechanism(connectionInfo.AuthenticationType),
                                                                  connectionInfo.UseHttps,
                                                                  connectionInfo.CheckCertificate,
                                                                  server);
            }

            isConnect = connectionManager.ConnectExchangeServer();
            if (isConnect)
            {
                // Assigned before the server lookup below, which is handed this connection object.
                runspace = connectionManager.Runspace;

                // A named server requested with a fixed version is checked against the version it
                // reports. On a mismatch the fresh connection is disposed before throwing, so
                // IsConnect is false again.
                if (server != null && connectionInfo.ExVersion != ExchangeVersion.LatestExchangeVersion)
                {
                    var serverManager = new ManagementShell.ExchangeServerManager();
                    serverDefinition = serverManager.GetExchnageServerInfo(this, server);
                    if (serverDefinition.Version != connectionInfo.ExVersion)
                    {
                        Dispose();
                        if (connectionInfo.AutoSelectServer)
                        {
                            throw new Exception(Resources.ExchangeExeption_CannotFindComputers);
                        }
                        else
                        {
                            throw new Exception(Resources.ExchangeExeption_DifferentVersionServer);
                        }
                    }
                }
                else
                {
                    // Otherwise the server record is whatever the manager stored in UseServer
                    // while connecting.
                    serverDefinition = connectionManager.UseServer;
                }

                // A fixed version is kept as requested. For LatestExchangeVersion the manager's
                // value is used: the highest version it found in the directory, or
                // LatestExchangeVersion itself if it found none.
                if (connectionInfo.ExVersion != ExchangeVersion.LatestExchangeVersion)
                {
                    version = connectionInfo.ExVersion;
                }
                else
                {
                    version = connectionManager.Version;
                }

                if (connectionInfo.ExVersion == ExchangeVersion.LatestExchangeVersion)
                {
                    isLatestExchangeVersion = true;
                }

                // Runs last because on failure it calls Dispose, which undoes everything set above
                // before the exception propagates.
                SetDomainControler(connectionInfo, serverDefinition.Domain);

                return true;
            }

            // Reached when ConnectExchangeServer returned false; the message depends on whether a
            // server was being discovered or was named.
            if (connectionInfo.AutoSelectServer)
            {
                throw new Exception(Resources.ExchangeExeption_CannotFindComputers);
            }
            else
            {
                throw new Exception(Resources.ExchangeExeption_CannotFindServer);
            }
            
        }

        private bool ConnectTo2007(ExConnectionInfoHelper connectionInfo)
        {
            // Credentials are parsed only when the service account is not used; the
            // service-account path creates no Impersonator.
            if (!connectionInfo.UseServiceAccount)
            {
                string domainUser = connectionInfo.User;
                //Parsing domain\user string.
                string domainName = null;
                string userName = null;
                if (domainUser != null)
                {
                    string[] domainUserArray = domainUser.Split(new char[] { '\\' });
                    if (domainUserArray.Length == 2)
                    {
                        domainName = domainUserArray[0];
                        userName = domainUserArray[1];
                    }
                    else
                    {
                        userName = domainUser;
                    }
                }

                // Built before the session state and runspace are created, and kept until Dispose.
                impersonator = new Impersonator(userName, domainName, connectionInfo.Password);
            }

            InitialSessionState defaultShell = InitialSessionState.CreateDefault();
            try
            {
                PSSnapInException snapInException;
                defaultShell.ImportPSSnapIn(snapin2007, out snapInException);
            }
            catch (PSArgumentException ex)
            {
                // A PSArgumentException whose ParamName is psVersion is reported as the 2007
                // management tools being absent, with the original as inner exception. Any other
                // argument error is rethrown unchanged.
                if (ex.ParamName == "psVersion")
                {
                    throw new Exception(Resources.ExchangeExeption_Exchange2007ManagementToolsNotInstalled, ex);
                }
                else
                {
                    throw;
                }
            }

            // Local runspace only; for 2007 no remote connection or server discovery takes place.
            runspace = RunspaceFactory.CreateRunspace(defaultShell);

            if (runspace != null)
            {
                runspace.Open();
                version = connectionInfo.ExVersion;
                // The domain used for controller discovery is the domain of the current security
                // context rather than one taken from a server record.
                SetDomainControler(connectionInfo, Domain.GetCurrentDomain().Name);
                return true;
            }

            return false;
            
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases the impersonator and runspace and resets the connection state so the properties
        /// report a disconnected object. ConnectToExchange and SetDomainControler also call it on
        /// their failure paths.
        /// </summary>
        public void Dispose()
        {
            if (impersonator != null)
            {
                impersonator.Dispose();
            }

            if (runspace != null)
            {
                runspace.Dispose();
            }
            runspace = null;
            isConnect = false;
            version = ExchangeVersion.None;
            domainControler = null;
            isLatestExchangeVersion = false;

            serverDefinition = null;
        }

        #endregion
        
        public void Close()
        {
            Dispose();
        }

        /// <summary>
        /// Either discovers a controller or binds to the one named in the parameters. An exception
        /// from either path first disposes the whole connection and is then rethrown.
        /// </summary>
        private void SetDomainControler(ExConnectionInfoHelper connectionInfo, string domain)
        {
            if (connectionInfo.UseDefaultDomainController)
            {
                try
                {
                    domainControler = GetDomainControler(connectionInfo, domain);
                }
                catch (Exception ex)
                {
                    Dispose();
                    throw ex;
                }
            }
            else
            {
                try
                {
                    DirectoryContext domainDirectoryContext;
                    if (connectionInfo.UseServiceAccount)
                    {
                        // A DirectoryServer context targets the named host itself; the stored
                        // value is the Name of the controller it resolves to.
                        domainDirectoryContext = new DirectoryContext(DirectoryContextType.DirectoryServer, connectionInfo.DomainController);
                    }
                    else
                    {
                        domainDirectoryContext = new DirectoryContext(DirectoryContextType.DirectoryServer,
                                                                      connectionInfo.DomainController,
                                                                      connectionInfo.User,
                                                                      connectionInfo.Password);
                    }

                    domainControler = DomainController.GetDomainController(domainDirectoryContext).Name;
                }
                catch (Exception ex)
                {
                    Dispose();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the default domain controller names through ExchangeServerManager, using a separate
        /// call for 2007. Returns the first name that binds as a DirectoryServer context.
        /// </summary>
        private string GetDomainControler(ExConnectionInfoHelper connectionInfo, string domain)
        {

            string domainControler = null;

            var serverManager = new ManagementShell.ExchangeServerManager();
            List<string> serverNames = null;

            if (connectionInfo.ExVersion != ExchangeVersion.Exchange_2007)
            {
                serverNames = serverManager.GetDefaultDomainControlers(this);
            }
            else
            {
                serverNames = serverManager.GetDefaultDomainControlers2007(this);
            }

            DirectoryContext directoryContext;

            foreach (string serverName in serverNames)
            {
                if (connectionInfo.UseServiceAccount)
                {
                    directoryContext = new DirectoryContext(DirectoryContextType.DirectoryServer, serverName);
                }
                else
                {
                    directoryContext = new DirectoryContext(DirectoryContextType.DirectoryServer,
                                                                      serverName,
                                                                      connectionInfo.User,
                                                                      connectionInfo.Password);
                }

                // A controller that cannot be bound is skipped silently so the next candidate gets
                // a chance.
                try
                {
                    domainControler = DomainController.GetDomainController(directoryContext).Name;
                    break;
                }
                catch
                {
                }
            }

            // If no candidate bound, falls back to locating any controller of the given domain. An
            // exception from FindOne propagates to SetDomainControler, which disposes and
            // rethrows.
            if (domainControler == null)
            {
                if (connectionInfo.UseServiceAccount)
                {
                    directoryContext = new DirectoryContext(DirectoryContextType.Domain, domain);
                }
                else
                {
                    directoryContext = new DirectoryContext(DirectoryContextType.Domain, domain,
                                                                      connectionInfo.User,
                                                                      connectionInfo.Password);
                }
                domainControler = DomainController.FindOne(directoryContext).Name;
            }

            return domainControler;
        }

        /// <summary>
        /// Turns any failure of the probe into one exception carrying the PowerShell-not-installed
        /// resource message.
        /// </summary>
        void CheckPowerShell()
        {
            try
            {
                CheckPowerShellInstall();
            }
            catch
            {
                throw new Exception(Resources.ExchangeExeption_PowerShellNotInstall);
            }
        }

        void CheckPowerShellInstall()
        {
            // Creating and disposing an instance is the whole probe; nothing is run.
            PowerShell powershell = PowerShell.Create();
            powershell.Dispose();
        }
    }

    /// <summary>
    /// Immutable description of one Exchange server, built by ExchangeConnectionManager from a
    /// directory search result. Its role bits and version decide whether and in which order the
    /// server is tried.
    /// </summary>
    public class ExchangeServerDefinition
    {
        ExchangeVersion version;

        public ExchangeVersion Version
        {
            get { return version; }
        }
        string path;

        public string Path
        {
            get { return path; }
        }
        string netbios;

        public string Netbios
        {
            get { return netbios; }
        }
        string fqdn;

        public string FQDN
        {
            get { return fqdn; }
        }
        int msexchcurrentserverroles;

        public int Msexchcurrentserverroles
        {
          get { return msexchcurrentserverroles; }
        }

        string msExchInstallPath;
        public string MsExchInstallPath
        {
            get { return msExchInstallPath; }
        }

        public ExchangeServerDefinition(string version, 
                                        string path, 
                                        string netbios,
                                        string fqdn,
                                        int msexchcurrentserverroles, 
                                        string msExchInstallPath)
        {
            this.version = ParseExchangeVersion(version);
            this.path = path;
            this.netbios = netbios;
            this.fqdn = fqdn;
            this.msexchcurrentserverroles = msexchcurrentserverroles;
            this.msExchInstallPath = msExchInstallPath;
        }

        /// <summary>
        /// Reads the text between the first space and the first dot as a major number. For example,
        /// "Version 14.3 (Build 123.4)" gives start 7, end 10 and number "14", so Exchange_2010.
        /// Null or empty input, no space, a missing dot, or a dot before or right after the space
        /// gives None, as does any number other than 8, 14 or 15. Non-numeric text in that span
        /// makes int.Parse throw.
        /// </summary>
        public static ExchangeVersion ParseExchangeVersion(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return ExchangeVersion.None;
            }

            int start = serialNumber.IndexOf(' ');
            int end = serialNumber.IndexOf('.');


            if (start >= 0 && end - start > 1)
            {
                int buildNumber = int.Parse(serialNumber.Substring(start + 1, end - start - 1));
                switch (buildNumber)
                {
                    case 8:
                        return ExchangeVersion.Exchange_2007;
                    case 14:
                        return ExchangeVersion.Exchange_2010;
                    case 15:
                        return ExchangeVersion.Exchange_2013;
                }
            }
            return ExchangeVersion.None;
        }
    }
}
