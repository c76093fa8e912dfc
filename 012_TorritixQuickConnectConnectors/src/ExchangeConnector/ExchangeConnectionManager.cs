/*
 * Discovers and opens a remote Exchange management PowerShell session over WS-Management. For a
 * LatestExchangeVersion request, the constructor scans every site's Exchange servers in Active
 * Directory to fix a concrete version up front. ConnectExchangeServer then tries, in order: an
 * explicitly named server, the local machine if its registry shows an Exchange role for 2010 or
 * 2013, and finally each site from GetSites with candidates picked by role bits and version. Every
 * attempt writes the shared runspace field, and successful connections to directory-listed or
 * local servers also record useServer for the caller.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Security;
using Microsoft.Win32;
using NLog;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    /// <summary>
    /// Host name and Exchange install path of the local machine, read from the registry by
    /// GetHostFqdn.
    /// </summary>
    class RegisterServerInfo
    {
        string hostName;

        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }
        string installPath;

        public string InstallPath
        {
            get { return installPath; }
            set { installPath = value; }
        }

        public RegisterServerInfo(string hostName, string installPath)
        {
            this.hostName = hostName;
            this.installPath = installPath;
        }
    }

    class ExchangeConnectionManager
    {
        #region Logger

        /// <summary>
        /// LOG.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Data Members

        /// <summary>
        /// A null login selects PSCredential.Empty for the session and the credential-less
        /// DirectoryEntry and DirectoryContext overloads for the RootDSE and forest lookups.
        /// </summary>
        string login;
        string password;
        string domainName;

        /// <summary>
        /// Concrete version after GetServerVersion; every candidate server must match it exactly.
        /// </summary>
        ExchangeVersion version;

        
        Runspace runspace;
        /// <summary>
        /// The constructor assigns all three fields, so its parameter defaults apply rather than
        /// these initialisers.
        /// </summary>
        AuthenticationMechanism authentication = AuthenticationMechanism.Kerberos;
        bool useHttps = false;
        bool checkCertificate = true;
        /// <summary>
        /// When set, this is the only server tried, and a failure to open it propagates as an
        /// exception.
        /// </summary>
        string userFQDNServer;
        /// <summary>
        /// Set on success by the server-definition overload of OpenExchangeRunspace and by the
        /// local-machine path.
        /// </summary>
        ExchangeServerInfo useServer;

        #endregion

        #region Data Members Wrapper

        public string DomainName
        {
            get { return domainName; }
        }

        public ExchangeVersion Version
        {
            get { return version; }
        }
        
        public AuthenticationMechanism Authentication 
        {
            get { return authentication; }
        }

        public Runspace Runspace
        {
            get { return runspace; }
        }
        
        public bool UseHttps
        {
            get { return useHttps; }
        }

        public bool CheckCertificate
        {
            get { return checkCertificate; }
        }

        public string UserFQDNServer
        { 
            get { return userFQDNServer; }
        }


        public ExchangeServerInfo UseServer
        {
            get { return useServer; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Version resolution runs here, so constructing with LatestExchangeVersion already
        /// performs forest and site queries and can throw if the domain cannot be reached.
        /// </summary>
        public ExchangeConnectionManager(ExchangeVersion version, 
                                string domainName, 
                                string login = null, 
                                string password = null, 
                                AuthenticationMechanism authentication = AuthenticationMechanism.Kerberos,
                                bool useHttps = false,
                                bool checkCertificate = false,
                                string userFQDNServer = null)
        {
            this.domainName = domainName;
            this.authentication = authentication;
            this.login = login;
            this.password = password;
            this.useHttps = useHttps;
            this.checkCertificate = checkCertificate;
            this.userFQDNServer = userFQDNServer;
            this.version = GetServerVersion(version);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Closes the runspace and drops the reference.
        /// </summary>
        public void Dispose()
        {
            if (runspace != null)
            {
                runspace.Close();
                runspace = null;
            }
        }


        #endregion

        #region Exchnage Server connection

        public bool ConnectExchangeServer()
        {
            // With neither a domain to search nor a server to open, returns false without any
            // network activity.
            if (domainName == null && userFQDNServer == null)
            {
                return false;
            }

            return AutoDiscoverAndConnect();
        }

        bool AutoDiscoverAndConnect()
        {
            // The named server is opened with showError true, so its connection exception reaches
            // the caller instead of falling through to discovery.
            if (userFQDNServer != null)
            {
                return OpenExchangeRunspace(userFQDNServer, true);
            }


            // The local-machine check only applies to 2010 and 2013. On success, useServer is
            // built from the resolved version, the domain name and the registry install path.
            RegisterServerInfo hostFqdn = GetHostFqdn();
            if (hostFqdn != null)
            {
                if (OpenExchangeRunspace(hostFqdn.HostName, false))
                {
                    useServer = new ManagementShell.ExchangeServerInfo(version, domainName, hostFqdn.InstallPath);
                    return true;
                }
            }

            List<ExchangeServerDefinition> servers = null;
            // Sites are tried in GetSites order, and the first site that yields a connection ends
            // the search.
            foreach (string site in GetSites())
            {
                servers = GetExchangeServerInSite(site);
                if (ConectToAnyServer(servers))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Private methods

        bool OpenExchangeRunspace(ExchangeServerDefinition server, bool showError)
        {
            string scheme = useHttps ? "https://" : "http://";

            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(
                   new Uri(string.Format("{0}{1}/PowerShell/", scheme, server.FQDN)),
                   string.Format("{0}schemas.microsoft.com/powershell/Microsoft.Exchange", scheme),
                   login == null ? PSCredential.Empty : GetPSCredential(login, password));

            bool ret = OpenExchangeRunspace(connectionInfo, showError);

            if (ret)
            {
                useServer = new ManagementShell.ExchangeServerInfo(server.Version, domainName, server.MsExchInstallPath);
            }

            return ret;
        }

        bool OpenExchangeRunspace(string fqdn, bool showError)
        {
            string scheme = useHttps ? "https://" : "http://";

            WSManConnectionInfo connectionInfo = new WSManConnectionInfo(
                   new Uri(string.Format("{0}{1}/PowerShell/", scheme, fqdn)),
                   string.Format("{0}schemas.microsoft.com/powershell/Microsoft.Exchange", scheme),
                   login == null ? PSCredential.Empty : GetPSCredential(login, password));

            return OpenExchangeRunspace(connectionInfo, showError);
        }

        bool OpenExchangeRunspace(WSManConnectionInfo connectionInfo, bool showError)
        {
            // With checkCertificate false, the CA, host-name and revocation checks are all turned
            // off for this connection.
            if (!checkCertificate)
            {
                connectionInfo.SkipCACheck = true;
                connectionInfo.SkipCNCheck = true;
                connectionInfo.SkipRevocationCheck = true;
            }

            connectionInfo.AuthenticationMechanism = authentication;

            // Replaces the shared runspace field before opening. In quiet mode a failed attempt
            // leaves it null; a successful attempt leaves the open session for the Runspace
            // property.
            runspace = RunspaceFactory.CreateRunspace(connectionInfo);

            _log.Debug(connectionInfo.ConnectionUri.AbsolutePath);

            // Quiet mode is used for discovery. An open failure is logged at debug level, the
            // runspace is closed and cleared, and false is returned so the caller can try the next
            // candidate.
            if (!showError)
            {
                try
                {
                    runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
                    runspace.Open();

                    return true;
                }
                catch (Exception ex)
                {
                    _log.Debug(ex.Message);
                    if (runspace != null)
                    {
                        runspace.Close();
                    }
                    runspace = null;
                }
            }
            else
            {
                // Loud mode: exceptions from Open propagate unchanged.
                runspace.ThreadOptions = PSThreadOptions.UseCurrentThread;
                runspace.Open();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries one site's servers in tiers and stops at the first runspace that opens. For 2013,
        /// servers with role bit 1 come first. Next come servers with bit 4. Last come servers
        /// without bit 4 but with any of bits 2, 16 or 32. Every tier keeps only servers of the
        /// resolved version.
        /// </summary>
        bool ConectToAnyServer(List<ExchangeServerDefinition> servers)
        {
            if (servers == null || servers.Count == 0)
            {
                return false;
            }

            if (version == ExchangeVersion.Exchange_2013)
            {
                foreach (ExchangeServerDefinition caServer in GetCAFIServers(servers))
                {
                    if (OpenExchangeRunspace(caServer, false))
                    {
                        return true;
                    }
                }
            }

            foreach (ExchangeServerDefinition server in GetCASServers(servers))
            {
                if (OpenExchangeRunspace(server, false))
                {
                    return true;
                }
            }

            foreach (ExchangeServerDefinition server in GetHubMailboxUmServers(servers))
            {
                if (OpenExchangeRunspace(server.FQDN, false))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lists Exchange server objects whose msExchServerSite equals the given site DN. The
        /// search runs in the configuration naming context read from the domain's RootDSE.
        /// </summary>
        List<ExchangeServerDefinition> GetExchangeServerInSite(string siteDN)
        {
            List<ExchangeServerDefinition> list = new List<ExchangeServerDefinition>();
            using (DirectoryEntry rootDir = login == null
               ? new DirectoryEntry(string.Format("LDAP://{0}/RootDse", domainName))
               : new DirectoryEntry(string.Format("LDAP://{0}/RootDse", domainName), login, password))
            {
                var configurationDn = rootDir.Properties["configurationNamingContext"].Value.ToString();

                using (DirectorySearcher searcher = new DirectorySearcher(new DirectoryEntry(string.Format("LDAP://{0}/{1}", domainName, configurationDn), login, password)))
                {
                    searcher.Filter = string.Format("(&(objectClass=msExchExchangeServer)(msExchServerSite={0}))", siteDN);
                    // A non-zero PageSize makes the searcher page through results, so servers
                    // beyond the first page are still returned.
                    searcher.PageSize = 1000;
                    searcher.PropertiesToLoad.Clear();
                    searcher.PropertiesToLoad.Add("msexchcurrentserverroles");
                    searcher.PropertiesToLoad.Add("networkaddress");
                    searcher.PropertiesToLoad.Add("serialnumber");
                    searcher.PropertiesToLoad.Add("msExchInstallPath");
                    foreach (SearchResult result in searcher.FindAll())
                    {

                        // Stays -1 when the roles attribute is absent. All bits of -1 are set, so
                        // such a server passes the bit-1 and bit-4 filters (-1 & 4 = 4) and is
                        // excluded from the last tier, which needs bit 4 clear. A value TryParse
                        // rejects leaves 0, which passes no filter.
                        int serverType = -1;
                        if (result.Properties["msexchcurrentserverroles"].Count >= 1)
                        {
                            int.TryParse(result.Properties["msexchcurrentserverroles"][0].ToString(), out serverType);
                        }

                        string fqdn = null;
                        string netbios = null;
                        // Values have the form prefix:host. Substring(13) drops the 12-character
                        // ncacn_ip_tcp prefix and its separator, and Substring(8) drops the
                        // 7-character netbios prefix and its separator. When several values match,
                        // the last one wins; fqdn stays null if none matches.
                        foreach (var netwrok in result.Properties["networkaddress"])
                        {
                            if (netwrok.ToString().StartsWith("ncacn_ip_tcp"))
                            {
                                fqdn = netwrok.ToString().Substring(13);
                            }
                            if (netwrok.ToString().StartsWith("netbios"))
                            {
                                netbios = netwrok.ToString().Substring(8);
                            }
                        }


                        // Each result must carry serialnumber and msExchInstallPath, since both
                        // are read at index 0. The serial number is parsed into the server's
                        // version.
                        list.Add(new ExchangeServerDefinition(result.Properties["serialnumber"][0].ToString(),
                                                              result.Path,
                                                              netbios,
                                                              fqdn,
                                                              serverType,
                                                              result.Properties["msExchInstallPath"][0].ToString()));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Builds the ordered list of site distinguished names to search for servers.
        /// </summary>
        List<string> GetSites()
        {
            List<string> ret = new List<string>();

            Forest forest = Forest.GetForest(login == null ? new DirectoryContext(DirectoryContextType.Forest, domainName) : new DirectoryContext(DirectoryContextType.Forest, domainName, login, password));
            // When the target forest is the machine's own forest, the machine's site goes first,
            // followed by the far end of each of its site links. This puts them ahead of the
            // remaining forest sites.
            if (forest.Name == Domain.GetComputerDomain().Forest.Name)
            {
                //Can not use forest - only current
                ActiveDirectorySite site = ActiveDirectorySite.GetComputerSite();
                var dsn = site.GetDirectoryEntry().Properties["distinguishedName"].Value;
                if (dsn != null)
                {
                    ret.Add(dsn.ToString());
                }

                if (site.SiteLinks != null)
                {
                    foreach (ActiveDirectorySiteLink link in site.SiteLinks)
                    {
                        dsn = null;
                        if (link.Sites != null)
                        {
                            // For each link, the first listed site is taken unless it is the local
                            // site, in which case the second is taken. A link listing only the
                            // local site adds nothing.
                            if (link.Sites.Count >= 1 && link.Sites[0].Name != site.Name)
                            {
                                dsn = link.Sites[0].GetDirectoryEntry().Properties["distinguishedName"].Value;
                            }
                            else if (link.Sites.Count >= 2)
                            {
                                dsn = link.Sites[1].GetDirectoryEntry().Properties["distinguishedName"].Value;
                            }
                        }
                        if (dsn != null)
                        {
                            ret.Add(dsn.ToString());
                        }
                    }
                }

            }
            // Then every site of the target forest is appended, skipping names already in the
            // list.
            foreach (ActiveDirectorySite site in forest.Sites)
            {
                var siteDN = site.GetDirectoryEntry().Properties["distinguishedName"].Value;
                if (siteDN != null)
                {
                    if (!ret.Any(x => x == siteDN.ToString()))
                    {
                        ret.Add(siteDN.ToString());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Treats the local machine as an Exchange server when the version key has a subkey whose
        /// name ends in "role". Returns the DNS host name and the Setup key's MsiInstallPath; any
        /// exception is logged and yields null.
        /// </summary>
        RegisterServerInfo GetHostFqdn(string version)
        {
            try
            {
                using (RegistryKey root = Registry.LocalMachine.OpenSubKey(string.Format("Software\\Microsoft\\ExchangeServer\\{0}", version)))
                {
                    if (SearchSubKeys(root, "role"))
                    {
                        using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(string.Format("Software\\Microsoft\\ExchangeServer\\{0}\\Setup", version)))
                        {
                            string path = subKey.GetValue("MsiInstallPath") as string;
                            return new RegisterServerInfo(Dns.GetHostEntry("LocalHost").HostName, path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Debug(ex.Message);
            }

            return null;
        }

        RegisterServerInfo GetHostFqdn()
        {
            // V14 and V15 are the registry key names checked for 2010 and 2013; every other
            // version skips the local check.
            if (version == ExchangeVersion.Exchange_2010)
            {
                return GetHostFqdn("V14");
            }

            if (version == ExchangeVersion.Exchange_2013)
            {
                return GetHostFqdn("V15");
            }
            return null;
        }

        /// <summary>
        /// Returns true when, ignoring case, the first occurrence of searchKey in some subkey name
        /// starts searchKey.Length characters before its end. For example, "AbcRole" has "role" at
        /// index 3, which equals 7 - 4. A null root returns false.
        /// </summary>
        static bool SearchSubKeys(RegistryKey root, string searchKey)
        {
            if (root == null)
            {
                return false;
            }

            foreach (var subKeyName in root.GetSubKeyNames())
            {
                using (RegistryKey key = root.OpenSubKey(subKeyName))
                {
                    if (subKeyName.ToLower().IndexOf(searchKey.ToLower()) == subKeyName.Length - searchKey.Length)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps servers that have role bit 4 set and exactly the resolved version, in input order.
        /// </summary>
        List<ExchangeServerDefinition> GetCASServers(List<ExchangeServerDefinition> servers)
        {
            List<ExchangeServerDefinition> ret = new List<ExchangeServerDefinition>();

            foreach (ExchangeServerDefinition server in servers)
            {
                if ((server.Msexchcurrentserverroles & 4) > 0)
                {
                    if (server.Version == version)
                    {
                        ret.Add(server);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same filter using role bit 1; ConectToAnyServer uses it only for 2013.
        /// </summary>
        List<ExchangeServerDefinition> GetCAFIServers(List<ExchangeServerDefinition> servers)
        {
            List<ExchangeServerDefinition> ret = new List<ExchangeServerDefinition>();

            foreach (ExchangeServerDefinition server in servers)
            {
                if ((server.Msexchcurrentserverroles & 1) > 0)
                {
                    if (server.Version == version)
                    {
                        ret.Add(server);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Drops bit-4 servers, which the earlier tier already tried, and keeps servers of the
        /// resolved version with any bit of mask 50 (2, 16 or 32). For any version but 2010, bit 1
        /// is also required. For example, roles 18 gives 18 &amp; 4 = 0 and 18 &amp; 50 = 18, so it
        /// is kept for 2010 but dropped for 2013 because 18 &amp; 1 = 0.
        /// </summary>
        List<ExchangeServerDefinition> GetHubMailboxUmServers(List<ExchangeServerDefinition> servers)
        {
            List<ExchangeServerDefinition> ret = new List<ExchangeServerDefinition>();
            foreach (ExchangeServerDefinition server in servers)
            {
                if ((server.Msexchcurrentserverroles & 4) == 0 &&
                    server.Version == version && (server.Msexchcurrentserverroles & 50) > 0)
                {
                    if ((server.Msexchcurrentserverroles & 1) > 0 || version == ExchangeVersion.Exchange_2010)
                    {
                        ret.Add(server);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies the plain password character by character into a SecureString for the
        /// PSCredential.
        /// </summary>
        PSCredential GetPSCredential(string login, string password)
        {
            SecureString secPassword = new SecureString();
            foreach (char c in password.ToCharArray())
            {
                secPassword.AppendChar(c);
            }

            return new PSCredential(login, secPassword);
        }

        /// <summary>
        /// For LatestExchangeVersion, scans every server in every site and keeps the highest
        /// version by the enum's underlying values. If no server parses to a known version, the
        /// result stays LatestExchangeVersion; any other version is returned unchanged.
        /// </summary>
        ExchangeVersion GetServerVersion(ExchangeVersion originalVersion)
        {
            if (originalVersion == ExchangeVersion.LatestExchangeVersion)
            {
                ExchangeVersion maxVersion = ExchangeVersion.None;
                foreach (string site in GetSites())
                {
                    foreach (ExchangeServerDefinition server in GetExchangeServerInSite(site))
                    {
                        if (server.Version > maxVersion)
                        {
                            maxVersion = server.Version;
                        }
                    }
                }
                if (maxVersion != ExchangeVersion.None)
                {
                    return maxVersion;
                }
            }

            return originalVersion;
        }

        #endregion
    }
}
