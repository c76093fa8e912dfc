/*
 * License summary for a connector pack. Name and version are fixed at construction; text, total
 * and per-connector counts are filled in later. Usage is derived by summing those counts. Only the
 * private fields are data members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel.DataContracts
{
    [DataContract]
    public class LicenseInformation
    {
        /// <summary>
        /// Name and version are readonly and are set only here.
        /// </summary>
        public LicenseInformation( string connectorPackName, string connectorPackVersion )
        {
            this.connectorPackName = connectorPackName;
            this.connectorPackVersion = connectorPackVersion;
        }

        public string ConnectorPackName { get { return connectorPackName; } }
        public string ConnectorPackVersion { get { return connectorPackVersion; } }

        public string LicenseText
        {
            get { return licenseText; }
            set { licenseText = value; }
        }

        public int LicenseTotal
        {
            get { return licenseTotal; }
            set { licenseTotal = value; }
        }
        /// <summary>
        /// Recomputed on every read by summing the counts. For example, {A: 3, B: 2} gives 5, and
        /// an empty dictionary gives 0. The result is never compared with LicenseTotal.
        /// </summary>
        public int LicenseUsed
        {
            get
            {
                int licenseUsed = 0;
                foreach ( int count in ConnectorLicenses.Values )
                {
                    licenseUsed += count;
                }
                return licenseUsed;
            }
        }

        /// <summary>
        /// True only when every connector key reports IsNotLicensed; an empty dictionary also
        /// yields true, because All returns true for no elements.
        /// </summary>
        public bool IsNotLicensed
        {
            get
            {
                return ConnectorLicenses.Keys.All( info => info.IsNotLicensed );
            }
        }

        /// <summary>
        /// There is no setter: callers add and change counts through the returned dictionary
        /// itself.
        /// </summary>
        public Dictionary<ConnectorInfo, int> ConnectorLicenses
        {
            get { return connectorLicenses; }
        }

        [DataMember]
        private readonly string connectorPackName;
        [DataMember]
        private readonly string connectorPackVersion;

        [DataMember]
        private int licenseTotal = 0;
        /// <summary>
        /// DataContractSerializer runs no constructors or field initializers, so these defaults
        /// apply only to objects built with the constructor.
        /// </summary>
        [DataMember]
        private string licenseText = String.Empty;
        [DataMember]
        private readonly Dictionary<ConnectorInfo, int> connectorLicenses = new Dictionary<ConnectorInfo, int>();
    }
}
