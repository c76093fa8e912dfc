using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    /// <summary>
    /// Maps the syntax names the ADSI LDAP provider reports for schema properties
    /// (IADsProperty.Syntax) to attribute types; DN attributes are object references; names
    /// not listed are read as strings.
    /// </summary>
    public static class DefaultSyntaxes
    {
        public static readonly IDictionary<string, QcAttributeType> Map =
            new Dictionary<string, QcAttributeType>(StringComparer.OrdinalIgnoreCase)
            {
                { "Boolean", QcAttributeType.Boolean },
                { "Integer", QcAttributeType.Integer },
                { "Enumeration", QcAttributeType.Integer },
                { "INTEGER8", QcAttributeType.LargeInteger },
                { "UTCTime", QcAttributeType.DateTime },
                { "GeneralizedTime", QcAttributeType.DateTime },
                { "OctetString", QcAttributeType.Binary },
                { "ObjectSecurityDescriptor", QcAttributeType.Binary },
                { "ReplicaLink", QcAttributeType.Binary },
                { "DN", QcAttributeType.ObjectReference },
            };
    }
}
