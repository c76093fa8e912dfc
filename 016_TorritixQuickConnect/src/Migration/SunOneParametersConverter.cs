/*
 * Builds the migration map for SunOneConnector settings in the same shape as the NovellConnector
 * map: delegates read from 5.x helpers over the input collection and write through a new
 * SunOneConnector helper bound to the output. Two 5.x helpers read the same input: the SunOne one
 * supplies scalar settings and the generic LDAP one supplies naming attributes. The map has eight
 * entries and none for paging settings.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Migration
{
	class SunOneParametersConverter  : ConnectionParametersConverter
	{
		public override void CreateConverters(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection input, Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection output, IDictionary<string, IConnectionParameterConverter> result)
		{
			var sunOneConInfo5x = new SunOne.ConnectionInfoHelper5x(input);
			// A second 5.x helper over the same input; only the naming-attributes converter uses
			// it.
			var oldGenericLDAPConInfo5x = new GenericLDAP.GenericLDAPConnectionInfoHelper5x(input);
			// Constructing the SunOneConnector helper sets its descriptor defaults (uid,
			// SimpleBind, paging off) before Bind attaches the output collection.
			var sunOneConInfo = new Torritix.QuickConnect.Connectors.SunOneConnector.ConnectionInfoHelper().Bind(output);

			result["server"] = new SimpleConnectionParamterConverter<String>(() => sunOneConInfo5x.Server,
																				v => sunOneConInfo.LdapConnectionInfoHelper.Server.Value = v
																			);

			result["port"] = new SimpleConnectionParamterConverter<int>(() => sunOneConInfo5x.Port,
																		v => sunOneConInfo.LdapConnectionInfoHelper.Port.Value = v
															);

			result["user"] = new SimpleConnectionParamterConverter<String>(() => sunOneConInfo5x.User,
																		v => sunOneConInfo.LdapConnectionInfoHelper.User.Value = v
															);

			result["password"] = new SimpleConnectionParamterConverter<String>(() => sunOneConInfo5x.Password,
																		v => sunOneConInfo.LdapConnectionInfoHelper.Password.Value = v
																);

			result["anonymous"] = new AnonymousConverter(() => sunOneConInfo5x.Anonymous,
																		sunOneConInfo.LdapConnectionInfoHelper
															);

			result["secure-sockets-layer"] = new SimpleConnectionParamterConverter<bool>(() => sunOneConInfo5x.SecureSocketsLayer,
																		v => sunOneConInfo.LdapConnectionInfoHelper.Ssl.Value = v
																);

			result["default-naming-attribute"] = new SimpleConnectionParamterConverter<String>(() => sunOneConInfo5x.DefaultNamingAttribute,
																		v => sunOneConInfo.LdapConnectionInfoHelper.DefaultNamingAttribute.Value = v
																);

			// Naming attributes convert as a whole: the converter receives the old generic LDAP
			// helper and the new LDAP helper instead of a getter and setter pair.
			result["naming-attributes"] = new NamingAttributesConverter(oldGenericLDAPConInfo5x, sunOneConInfo.LdapConnectionInfoHelper);
		}
	}
}
