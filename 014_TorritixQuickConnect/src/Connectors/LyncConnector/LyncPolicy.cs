/*
 * A policy wrapper whose Name is its Identity with the LyncConnection.PolicyScope prefix cut off.
 * It never returns Members as a plain attribute, because members are read through the connector's
 * reference-attribute methods.
 */
using System.Management.Automation;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class LyncPolicy : LyncObject
    {
        public LyncPolicy(string objectClass, LyncConnection connection, PSObject psObject)
            : base(objectClass, connection, psObject)
        {
        }

        #region Overrides of LyncObject

        public override string Name
        {
            get
            {
                string identity = (string)Properties["Identity"];
                // Drops as many leading characters as the prefix has, so an Identity of
                // PolicyScope followed by "Sales" gives "Sales".
                return identity.Substring(LyncConnection.PolicyScope.Length);
            }
        }

        public override QcAttribute GetQcAttribute(LyncAttributeSchema schema)
        {
            // The name compare is case-sensitive.
            if (schema.Name == "Members")
            {
                return null;
            }
            return base.GetQcAttribute(schema);
        }

        #endregion
    }
}
