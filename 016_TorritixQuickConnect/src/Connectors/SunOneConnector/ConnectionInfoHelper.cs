/*
 * Sets up a private LdapConnectionInfoHelper with SunOneConnector defaults: simple bind, uid as
 * the default naming attribute, the well-known naming attribute list, and paging switched off. The
 * constructor sets these on this instance's descriptors before any Bind. Bind forwards the
 * collection and returns this wrapper for chaining.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;

namespace Torritix.QuickConnect.Connectors.SunOneConnector
{
	public class ConnectionInfoHelper
	{
		public ConnectionInfoHelper()
		{
			this.ldapConnectionInfoHelper = new LdapConnectionInfoHelper();
			ldapConnectionInfoHelper.ConfigFilePathDesc.DefaultValue = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			ldapConnectionInfoHelper.BindTypeDesc.DefaultValue = SunOneParameterDefaults.BindType;
			// uid replaces the generic cn default; paging defaults to off, while the page size
			// default of 1000 stays in place.
			ldapConnectionInfoHelper.DefaultNamingAttributeDesc.DefaultValue = SunOneParameterDefaults.DefaultNamingAttribute;
			ldapConnectionInfoHelper.NamingAttributesDesc.DefaultValue = SunOneParameterDefaults.NamingAttributes;
			ldapConnectionInfoHelper.UsePagedSearchDesc.DefaultValue = SunOneParameterDefaults.UsePagedSearch;
		}

		public static class SunOneParameterDefaults
		{
			public static string DefaultNamingAttribute = "uid";
			/// <summary>
			/// These statics are read in the constructor, so changing them affects only helpers
			/// created afterwards.
			/// </summary>
			public static IList<NamingAttributeConfiguration> NamingAttributes = WellKnownNamingAttributes.NamingAttributes;
			public static BindTypes BindType = BindTypes.SimpleBind;
			public static bool UsePagedSearch = false;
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
