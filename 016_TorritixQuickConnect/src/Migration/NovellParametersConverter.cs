/*
 * Builds the migration map for NovellConnector settings. Each entry is keyed by an old parameter
 * name and pairs a getter on the 5.x helper over the input collection with a setter on a new
 * NovellConnector helper bound to the output collection. The getters and setters are passed as
 * delegates, so reading and writing happen when a converter invokes them, not while the map is
 * built. The output is written through the NovellConnector helper, so its descriptors carry that
 * helper's defaults.
 */
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Migration
{
	class NovellParametersConverter : ConnectionParametersConverter
	{
		public override void CreateConverters(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection input, Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection output, IDictionary<string, IConnectionParameterConverter> result)
		{
			var novellConInfo5x = new Novell.ConnectionInfoHelper5x(input);
			// Bind returns the wrapper itself, so creation and binding fit in one expression;
			// every setter below captures this instance.
			var novellConInfo = new Torritix.QuickConnect.Connectors.NovellConnector.ConnectionInfoHelper().Bind(output);

			// The indexer replaces any converter already stored under the same key.
			result["server"] = new SimpleConnectionParamterConverter<String>(() => novellConInfo5x.Server,
																										v => novellConInfo.LdapConnectionInfoHelper.Server.Value = v
																									);

			result["port"] = new SimpleConnectionParamterConverter<int>(() => novellConInfo5x.Port,
																		v => novellConInfo.LdapConnectionInfoHelper.Port.Value = v
															);

			result["user"] = new SimpleConnectionParamterConverter<String>(() => novellConInfo5x.User,
																		v => novellConInfo.LdapConnectionInfoHelper.User.Value = v
															);

			result["password"] = new SimpleConnectionParamterConverter<String>(() => novellConInfo5x.Password,
																		v => novellConInfo.LdapConnectionInfoHelper.Password.Value = v
																);

			// The anonymous flag has its own converter, which receives the whole new LDAP helper
			// rather than a single setter.
			result["anonymous"] = new AnonymousConverter(() => novellConInfo5x.Anonymous,
																		novellConInfo.LdapConnectionInfoHelper
															);

			// The old secure-sockets-layer setting is converted into the new Ssl parameter, whose
			// key is ssl.
			result["secure-sockets-layer"] = new SimpleConnectionParamterConverter<bool>(() => novellConInfo5x.SecureSocketsLayer,
																		v => novellConInfo.LdapConnectionInfoHelper.Ssl.Value = v
																);

			result["default-naming-attribute"] = new SimpleConnectionParamterConverter<String>(() => novellConInfo5x.DefaultNamingAttribute,
																		v => novellConInfo.LdapConnectionInfoHelper.DefaultNamingAttribute.Value = v
																);

			// Paging settings pass through as typed bool and int values, so the delegates do no
			// string conversion themselves.
			result["use-paging-search"] = new SimpleConnectionParamterConverter<bool>(() => novellConInfo5x.UsePagingSearch,
																			v => novellConInfo.LdapConnectionInfoHelper.UsePagedSearch.Value = v
																	);

			result["search-page-size"] = new SimpleConnectionParamterConverter<int>(() => novellConInfo5x.SearchPageSize,
																			v => novellConInfo.LdapConnectionInfoHelper.SearchPageSize.Value = v
																	);
		}
	}
}
