/*
 * Wraps one connection parameter so its value can be read and written as FilterValue; the wrapper
 * holds the parameter itself, so changes go straight into the collection that owns it.
 */
namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using UnifiedConnectorModel;

    public class LdapFilterQueryParameter
    {
        private IConnectionParameter _parameter;
        public string FilterValue
        {
            get
            {
                return this._parameter.Value;
            }
            set
            {
                this._parameter.Value = value;
            }
        }

        public LdapFilterQueryParameter(IConnectionParameter par)
        {
            this._parameter = par;
        }
    }
}
