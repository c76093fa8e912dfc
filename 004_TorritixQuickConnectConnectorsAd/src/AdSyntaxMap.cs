namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System.Linq;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Describes MappedAdSyntax container class
    /// </summary>
    internal class MappedAdSyntax
    {
        /// <summary>
        /// Gets AdSyntax
        /// </summary>
        public AdSyntax AdSyntax { get; private set; }

        /// <summary>
        /// Gets Name
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets QcAttributeType
        /// </summary>
        public QcAttributeType QcAttributeType { get; private set; }

        /// <summary>
        /// Creates instance of MappedAdSyntax
        /// </summary>
        /// <param name="adSyntax">
        /// AdSytax for the object
        /// </param>
        /// <param name="name">
        /// Name of the object
        /// </param>
        /// <param name="qcAttributeType">
        /// QC Attribute Type
        /// </param>
        public MappedAdSyntax(AdSyntax adSyntax, string name, QcAttributeType qcAttributeType)
        {
            this.AdSyntax = adSyntax;
            this.Name = name;
            this.QcAttributeType = qcAttributeType;
        }
    }

    /// <summary>
    /// Describes AdSyntaxMap
    /// </summary>
    internal class AdSyntaxMap
    {
        /// <summary>
        /// OM Object class for DN
        /// </summary>
        private static byte[] dnOMObjectClass = new byte[] { 0x2B, 0x0C, 0x02, 0x87, 0x73, 0x1C, 0x00, 0x85, 0x4A };

        /// <summary>
        /// OM Object class for DN With Binary
        /// </summary>
        private static byte[] dNWithBinaryOMObjectClass = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x01, 0x01, 0x01, 0x0B };

        /// <summary>
        /// OM Object class for DN With String
        /// </summary>
        private static byte[] dNWithStringOMObjectClass = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x01, 0x01, 0x01, 0x0C };

        /// <summary>
        /// OM Object class for AccessPointDN
        /// </summary>
        private static byte[] accessPointDnOMObjectClass = new byte[] { 0x2B, 0x0C, 0x02, 0x87, 0x73, 0x1C, 0x00, 0x85, 0x3E };

        /// <summary>
        /// OM Object class for ORName
        /// </summary>
        private static byte[] oRNameOMObjectClass = new byte[] { 0x56, 0x06, 0x01, 0x02, 0x05, 0x0B, 0x1D };

        /// <summary>
        /// OM Object class for Presentation Address
        /// </summary>
        private static byte[] presentationAddressOMObjectClass = new byte[] { 0x2B, 0x0C, 0x02, 0x87, 0x73, 0x1C, 0x00, 0x85, 0x5C };

        /// <summary>
        /// OM Object class for ReplicaLink
        /// </summary>
        private static byte[] replicaLinkOMObjectClass = new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x14, 0x01, 0x01, 0x01, 0x06 };

        /// <summary>
        /// MappedAdSyntax represents QC supported syntaxes mapped to names in Active Directory
        /// </summary>
        private static MappedAdSyntax[] mappedSyntaxes = new MappedAdSyntax[]
        {
            new MappedAdSyntax(new AdSyntax("2.5.5.3", 27, null), "CaseExactString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.4", 20, null), "CaseIgnoreString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.6", 18, null), "NumericString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.12", 64, null), "DirectoryString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.10", 4, null), "OctetString", QcAttributeType.Binary),
            new MappedAdSyntax(new AdSyntax("2.5.5.15", 66, null), "SecurityDescriptor", QcAttributeType.Binary),
            new MappedAdSyntax(new AdSyntax("2.5.5.9", 2, null), "Int", QcAttributeType.Integer),
            new MappedAdSyntax(new AdSyntax("2.5.5.16", 65, null), "Int64", QcAttributeType.LargeInteger),
            new MappedAdSyntax(new AdSyntax("2.5.5.8", 1, null), "Bool", QcAttributeType.Boolean),
            new MappedAdSyntax(new AdSyntax("2.5.5.2", 6, null), "Oid", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.11", 24, null), "GeneralizedTime", QcAttributeType.DateTime),
            new MappedAdSyntax(new AdSyntax("2.5.5.11", 23, null), "UtcTime", QcAttributeType.DateTime),
            new MappedAdSyntax(new AdSyntax("2.5.5.1", 127, dnOMObjectClass), "DN", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.7", 127, dNWithBinaryOMObjectClass), "DNWithBinary", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.14", 127, dNWithStringOMObjectClass), "DNWithString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.9", 10, null), "Enumeration", QcAttributeType.Integer),
            new MappedAdSyntax(new AdSyntax("2.5.5.5", 22, null), "IA5String", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.5", 19, null), "PrintableString", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.17", 4, null), "Sid", QcAttributeType.Binary),
            new MappedAdSyntax(new AdSyntax("2.5.5.14", 127, accessPointDnOMObjectClass), "AccessPointDN", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.7", 127, oRNameOMObjectClass), "ORName", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.13", 127, presentationAddressOMObjectClass), "PresentationAddress", QcAttributeType.String),
            new MappedAdSyntax(new AdSyntax("2.5.5.10", 127, replicaLinkOMObjectClass), "ReplicaLink", QcAttributeType.String)
        };

        /// <summary>
        /// Looks for syntax
        /// </summary>
        /// <param name="syntaxId">
        /// LDAP syntax id
        /// </param>
        /// <param name="oMID">
        /// OM syntax id
        /// </param>
        /// <param name="oMObjectClass">
        /// OM object class
        /// </param>
        /// <returns>
        /// QC AD syntax or null
        /// </returns>
        public static MappedAdSyntax GetSyntax(string syntaxId, int oMID, byte[] oMObjectClass)
        {
            // Returns the first table entry equal to the given triple, or null when no entry
            // matches. All three parts must match, so an object class passed for a syntax listed
            // with null, or null for one listed with a class, finds nothing.
            return mappedSyntaxes.FirstOrDefault(s => s.AdSyntax.Equals(new AdSyntax(syntaxId, oMID, oMObjectClass)));
        }
    }
}
