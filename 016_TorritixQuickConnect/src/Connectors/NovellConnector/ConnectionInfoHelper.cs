/*
 * Sets up the generic LDAP helper for the NovellConnector: the constructor creates a private
 * LdapConnectionInfoHelper and changes two descriptor defaults on that instance only. Bind
 * forwards the collection, and callers then read parameters through the LdapConnectionInfoHelper
 * property.
 */
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;

namespace Torritix.QuickConnect.Connectors.NovellConnector
{
	public class ConnectionInfoHelper
	{
		public ConnectionInfoHelper()
		{
			this.ldapConnectionInfoHelper = new LdapConnectionInfoHelper();
			// GetExecutingAssembly here is the assembly containing this class, so the config path
			// default points beside it; the bind type default becomes SimpleBind instead of
			// BindUsingServiceAccount.
			ldapConnectionInfoHelper.ConfigFilePathDesc.DefaultValue = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			ldapConnectionInfoHelper.BindTypeDesc.DefaultValue = NovellParameterDefaults.BindType;
		}

		public static class NovellParameterDefaults
		{
			public static BindTypes BindType = BindTypes.SimpleBind;
		}
	
		private LdapConnectionInfoHelper ldapConnectionInfoHelper;
		
		public LdapConnectionInfoHelper LdapConnectionInfoHelper
		{
			get
			{
				return ldapConnectionInfoHelper;
			}
		}
		
		public ConnectionInfoHelper Bind(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			ldapConnectionInfoHelper.Bind(connectionParameters);
			return this;
		}
	}
}
