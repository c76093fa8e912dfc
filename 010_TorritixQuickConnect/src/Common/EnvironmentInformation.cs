/*
 * Reports two facts about the local machine: its fully qualified host name, built from the DNS
 * host name and the IP domain name, and its Active Directory site, or null when the site cannot be
 * read.
 */
using NLog;
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Torritix.QuickConnect.Common
{
    public static class EnvironmentInformation
    {
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        public static string GetFQDN()
        {
            //get Domain name
            String domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

            //get HostName
            String hostName = Dns.GetHostName();

            //Create Fully Qualified Domain Name
            String hostNameFQDN = "";
            // The check is a case-insensitive substring test. Host "pc1" with domain "corp.local"
            // becomes "pc1.corp.local", while an empty domain name is always contained, so the
            // bare host name is returned.
            if (!hostName.ToUpper().Contains(domainName.ToUpper()))
            {
                hostNameFQDN = hostName + "." + domainName;
            }
            else
            {
                hostNameFQDN = hostName;
            }

            return hostNameFQDN;
        }

        public static string GetSite()
        {
            string site = null;

            #region Get Site
            try
            {
                var currentSite = ActiveDirectorySite.GetComputerSite();
                site = currentSite.Name;
            }
            catch (Exception e)
            {
                log.DebugException("Can't read computer Site", e);
            }
            #endregion

            return site;
        }
    }
}
