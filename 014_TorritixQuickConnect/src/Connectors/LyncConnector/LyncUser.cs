/*
 * Wraps one Get-CsUser result as a "User" object: Identity is the Guid property as text, and Name
 * is DisplayName, or null when that property is absent.
 */
using System.Management.Automation;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class LyncUser : LyncObject
    {
        public LyncUser(LyncConnection connection, PSObject psObject)
            : base("User", connection, psObject)
        {
        }

        public override string Identity
        {
            get
            {
                return Properties["Guid"].ToString();
            }
        }
        public override string Name
        {
            get
            {
                return Properties.ContainsKey("DisplayName") ? (string)Properties["DisplayName"] : null;
            }
        }
    }
}
