/*
 * Holds the connector's list of container object classes and the path description of its
 * connection point container, and builds connection point names. The two internal fields are
 * filled by config providers in the same assembly right after the internal constructor runs; the
 * public properties only hand them out. MakeConnectionPointName works without any instance,
 * putting a possibly shortened service DNS name and a project GUID into a fixed two-placeholder
 * pattern.
 */
namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System.Collections.Generic;

    using Connectors.AdsiConnector;
    using Torritix.QuickConnect.AdsiHelpers;

    public class ArsConnectorConfig
    {
        /// <summary>
        /// Both placeholders are replaced in MakeConnectionPointName, DNS name first, then the
        /// connection id.
        /// </summary>
        private const string connectionPointNamePattern = "$qcServiceDnsName-$connectionId";
        public const string ConnectionPointRootRdn = "cn=System";
        public const string ConnectionPointContainerRdn = "cn=QuickConnect,cn=Torritix Software,cn=System";
        /// <summary>
        /// Stays null until a provider assigns it, so the matching property returns null on an
        /// instance built only by the constructor.
        /// </summary>
        internal IList<PathDescriptionEntry> connectionPointPathDescription;
        internal string[] containerClasses;

        /// <summary>
        /// Sets nothing, so callers get a usable config only through a provider that assigns both
        /// fields by object initializer.
        /// </summary>
        internal ArsConnectorConfig()
        {

        }

        /// <summary>
        /// Container classes defines container hierarchy.
        /// All objects which have StructuralObjectClass != Container (organizational unit etc.)
        /// will be converted in proper thread.
        /// </summary>
        public IList<string> ContainerClasses
        {
            get
            {
                return containerClasses;
            }
        }

        /// <summary>
        /// Represents complete RDN of the connection point container in the configuration partition.
        /// (from top to bottom).
        /// </summary>
        public IList<PathDescriptionEntry> ConnectionPointPathDescription
        {
            get
            {
                return connectionPointPathDescription;
            }
        }

        /// <summary>
        /// Represents static accessors to possible $Keyword modifiers for the Connection Point information.
        /// </summary>
        public static class ConnectionPointKeyWords
        {
            public const string CompanyName = "VERSION.CompanyName";
            public const string ProductName = "VERSION.ProductName";
            public const string ProductVersion = "VERSION.ProductVersion";
            public const string ServiceUrl = "CONFIGURATION.SERVICE_URL";
            public const string ConnectionId = "CONFIGURATION.CONNECTION_ID";
            public const string QcServiceDnsName = "CONFIGURATION.SERVICE_DNS_Name";
            public const string LastUpdated = "LastUpdated";
            public const string ReplicationGroupId = "CONFIGURATION.REPLICATION.GROUP_ID";
            public const string Site = "SITE";
            public const string ServiceId = "CONFIGURATION.SERVICE_ID";
            public const string SupportedAction = "CONFIGURATION.SUPPORTED_ACTION";
            public const string UpdatePeriod = "CONFIGURATION.UPDATE_PERIOD";
        }

        /// <summary>
        /// A DNS name longer than 27 characters is cut to its first 24 plus "...", which is 27
        /// again: a 30-character name keeps 24 characters. The GUID in "D" format is 36 characters,
        /// so the result is at most 27 + 1 + 36 = 64 characters. A null DNS name throws at the
        /// Length check.
        /// </summary>
        public static string MakeConnectionPointName(string qcServiceDnsName, System.Guid projectId)
        {
            var connectionPointName = connectionPointNamePattern;

            if (qcServiceDnsName.Length > 27)
            {
                qcServiceDnsName = qcServiceDnsName.Substring(0, 24) + "...";
            }

            connectionPointName = connectionPointName.Replace("$qcServiceDnsName", qcServiceDnsName);
            // "D" gives lowercase hex in 8-4-4-4-12 groups with hyphens and no braces.
            connectionPointName = connectionPointName.Replace("$connectionId", projectId.ToString("D"));

            return connectionPointName;
        }
    }
}
