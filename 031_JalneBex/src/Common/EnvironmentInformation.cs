/*
 * Reports where this machine sits on the network. It builds a host name qualified with the IP
 * domain, and looks up the Active Directory site.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Net;
using System.Net.NetworkInformation;
using NLog;

namespace JalneBex.Common
{
    public static class EnvironmentInformation
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static string GetFQDN()
        {
            string domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = Dns.GetHostName();
            string fqdn;
            // Host "srv1" with domain "corp.local" gives "srv1.corp.local". A host name already
            // containing the domain, compared case-insensitively, is returned as is.
            if (!hostName.ToUpper().Contains(domainName.ToUpper()))
                fqdn = hostName + "." + domainName;
            else
                fqdn = hostName;
            return fqdn;
        }

        public static string GetSite()
        {
            // Stays null when the site lookup throws, for example off a domain.
            string siteName = null;
            try
            {
                ActiveDirectorySite site = ActiveDirectorySite.GetComputerSite();
                siteName = site.Name;
            }
            catch (Exception ex)
            {
                log.DebugException("Can't read computer Site", ex);
            }
            return siteName;
        }
    }
}
