/*
 * Describes each LDAP connection parameter once, as a descriptor holding its key, a string parser,
 * an optional formatter and a default, and reads the parameters from a connection parameter
 * collection. A caller first calls Bind with the collection, then reads a property such as Port or
 * SearchPageSize. Each property hands the stored collection to its descriptor's Bind and returns
 * the resulting wrapper. Defaults come from LdapParameterDefaults when the helper is constructed,
 * and wrapping helpers may replace a descriptor's DefaultValue afterwards. LdapParameters repeats
 * the keys as constants for code that addresses the collection by name.
 */
using System;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Reflection;

namespace Torritix.QuickConnect.Connectors.GenericLDAPConnector
{
	public class LdapConnectionInfoHelper
	{
		/// <summary>
		/// These are mutable statics read by the descriptor field initializers below, so changing
		/// one only reaches helpers constructed after the change.
		/// </summary>
		public static class LdapParameterDefaults
		{
			public static int ProtocolVersion = 3;
			/// <summary>
			/// 389 is the registered port for plain LDAP; this port default does not depend on the
			/// ssl setting.
			/// </summary>
			public static int ServerPort = 389;

			public static string DefaultNamingAttribute = "cn";

			public static string ConfigFileName = "ConnectorConfig.xml";
			
			/// <summary>
			/// Entries per page, handed to SearchPageSizeDesc; the SunOneConnector helper switches
			/// paging off by default but leaves this value in place.
			/// </summary>
			public static int SearchPageSize = 1000;
			
			/// <summary>
			/// Negotiate is an AuthType member of System.DirectoryServices.Protocols; the
			/// NovellConnector and SunOneConnector helpers replace the bind type default with
			/// SimpleBind but keep this method default.
			/// </summary>
			public static AuthType BindMethod = AuthType.Negotiate;
			public static BindTypes BindType = BindTypes.BindUsingServiceAccount;
		
			public static bool UseAuthIdentity = true;

			public static bool UsePagedSearch = true;


		}
		/// <summary>
		/// Integer descriptors parse with int.Parse, so a stored "abc" throws FormatException and
		/// "99999999999" throws OverflowException when the descriptor parses it.
		/// </summary>
		public readonly ParameterDescription<int> ProtocolVersionDesc = new ParameterDescription<int>("protocol-version", (v) => int.Parse(v), null, LdapParameterDefaults.ProtocolVersion);
		public readonly ParameterDescription ServerDesc = new ParameterDescription("server");
		public readonly ParameterDescription<int> PortDesc = new ParameterDescription<int>("port", (v) => int.Parse(v), null, LdapParameterDefaults.ServerPort);
		/// <summary>
		/// Boolean descriptors use bool.Parse, which accepts "true" or "false" in any letter case
		/// and throws FormatException on anything else, including "1" or "yes".
		/// </summary>
		public readonly ParameterDescription<bool> ConnectionlessDesc = new ParameterDescription<bool>("connectionless", (v) => bool.Parse(v), null);
		public readonly ParameterDescription<bool> SslDesc = new ParameterDescription<bool>("ssl", (v) => bool.Parse(v), null);
		public readonly ParameterDescription UserDesc = new ParameterDescription("user");
		public readonly ParameterDescription PasswordDesc = new ParameterDescription("password", true);
		public readonly ParameterDescription DomainDesc = new ParameterDescription("domain");
		/// <summary>
		/// Enum.Parse is called without ignoreCase, so stored text must match a member name's exact
		/// casing or be a numeric value; an unknown name throws ArgumentException.
		/// </summary>
		public readonly ParameterDescription<BindTypes> BindTypeDesc = new ParameterDescription<BindTypes>("bind-type", v => (BindTypes)Enum.Parse(typeof(BindTypes), v), null, LdapParameterDefaults.BindType);
		public readonly ParameterDescription<AuthType> BindMethodDesc = new ParameterDescription<AuthType>("bind-method", v => (AuthType)Enum.Parse(typeof(AuthType), v), null, LdapParameterDefaults.BindMethod);
		/// <summary>
		/// cn is the default here; the SunOneConnector helper replaces it with uid on its own
		/// instance.
		/// </summary>
		public readonly ParameterDescription DefaultNamingAttributeDesc = new ParameterDescription("default-naming-attribute", false, LdapParameterDefaults.DefaultNamingAttribute);
		/// <summary>
		/// The password-sync keys (passSyncObjectType, passSyncAttribute, pwdAttrType) use a
		/// different naming style from the hyphenated keys and must match the stored keys exactly.
		/// </summary>
		public readonly ParameterDescription UserAccountClassNameDesc = new ParameterDescription("passSyncObjectType");
		public readonly ParameterDescription PwdAttrNameDesc = new ParameterDescription("passSyncAttribute");
		public readonly ParameterDescription<UnifiedConnectorModel.QcAttributeType> PwdAttrTypeDesc = new ParameterDescription<UnifiedConnectorModel.QcAttributeType>("pwdAttrType", v => (UnifiedConnectorModel.QcAttributeType)Enum.Parse(typeof(UnifiedConnectorModel.QcAttributeType), v), null);
		
		/// <summary>
		/// Stored as whole seconds: "30" parses to 00:00:30. Formatting casts TotalSeconds to int,
		/// which truncates, so 1.9 seconds is written as "1" and 0.5 seconds as "0".
		/// </summary>
		public readonly ParameterDescription<TimeSpan> ConnectionTimeoutDesc = new ParameterDescription<TimeSpan>("connection-timeout", (v) => TimeSpan.FromSeconds(int.Parse(v)), (v) => ((int)v.TotalSeconds).ToString());
		public readonly ParameterDescription<TimeSpan> PingKeepAliveTimeoutDesc = new ParameterDescription<TimeSpan>("ping-keepAlive-timeout", (v) => TimeSpan.FromSeconds(int.Parse(v)), (v) => ((int)v.TotalSeconds).ToString());
		/// <summary>
		/// The default 0 is passed literally and has no entry in LdapParameterDefaults.
		/// </summary>
		public readonly ParameterDescription<int> PingLimitDesc = new ParameterDescription<int>("ping-limit", (v) => int.Parse(v), null, 0);
		/// <summary>
		/// Unlike the other timeouts, this one is in milliseconds: "1500" parses to 1.5 seconds,
		/// and 1.5 seconds formats back to "1500".
		/// </summary>
		public readonly ParameterDescription<TimeSpan> PingWaitTimeoutDesc = new ParameterDescription<TimeSpan>("ping-wait-timeout", (v) => TimeSpan.FromMilliseconds(int.Parse(v)), (v) => ((int)v.TotalMilliseconds).ToString());
		public readonly ParameterDescription<TimeSpan> SendTimeoutDesc = new ParameterDescription<TimeSpan>("send-timeout", (v) => TimeSpan.FromSeconds(int.Parse(v)), (v) => ((int)v.TotalSeconds).ToString());
		/// <summary>
		/// The default is the directory of the assembly that contains this class, computed per
		/// helper instance; the NovellConnector and SunOneConnector helpers overwrite it using
		/// their own assembly.
		/// </summary>
		public readonly ParameterDescription ConfigFilePathDesc = new ParameterDescription("config-file-path", false, Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
		public readonly ParameterDescription ConfigFileNameDesc = new ParameterDescription("config-file-name", false, LdapParameterDefaults.ConfigFileName);
		public readonly ParameterDescription<bool> UsePagedSearchDesc = new ParameterDescription<bool>("use-paging-search", (v) => bool.Parse(v), null, LdapParameterDefaults.UsePagedSearch);
		public readonly ParameterDescription<int> SearchPageSizeDesc = new ParameterDescription<int>("search-page-size", (v) => int.Parse(v), null, LdapParameterDefaults.SearchPageSize);
		public readonly ParameterDescription<bool> EncryptTrafficAfterBindDesc = new ParameterDescription<bool>("encrypt-traffic-after-bind", (v) => bool.Parse(v));
		public readonly ParameterDescription<bool> SynchronousDesc = new ParameterDescription<bool>("synchronous", (v) => bool.Parse(v));
		public readonly ParameterDescription<bool> UseAuthIdentityDesc = new ParameterDescription<bool>("use-auth-identity", (v) => bool.Parse(v), null, LdapParameterDefaults.UseAuthIdentity);
		/// <summary>
		/// Naming attributes and naming contexts are structured values with their own descriptor
		/// types; NamingContextsParameter, for one, keeps its list as an XML string under the
		/// naming-contexts key.
		/// </summary>
		public readonly NamingAttributesParameterDescription NamingAttributesDesc = new NamingAttributesParameterDescription("naming-attributes");
		public readonly NamingContextsParameterDescription NamingContextsDesc = new NamingContextsParameterDescription("naming-contexts");
		/// <summary>
		/// Set only by Bind and null until then.
		/// </summary>
		private Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters;

		/// <summary>
		/// Stores the collection that the properties read and returns this instance, so creating
		/// and binding fit in one expression. A second call replaces the collection for all later
		/// reads.
		/// </summary>
		public LdapConnectionInfoHelper Bind(Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection connectionParameters)
		{
			this.connectionParameters = connectionParameters;
			return this;
		}
		
		/// <summary>
		/// Each read calls the descriptor's Bind again with the current collection instead of
		/// caching a wrapper, so it always uses the collection from the most recent Bind.
		/// </summary>
		public ParameterWrapper<int> ProtocolVersion 
		{
			get 
			{ 
				return this.ProtocolVersionDesc.Bind( this.ConnectionParameters);
			}
		}
		public ParameterWrapper Server
		{
			get
			{
				return this.ServerDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper<int> Port
		{
			get
			{
				return this.PortDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper<bool> Connectionless
		{
			get
			{
				return this.ConnectionlessDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<bool> Ssl
		{
			get
			{
				return this.SslDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper User
		{
			get
			{
				return this.UserDesc.Bind(this.ConnectionParameters);
			}
		}

		public ParameterWrapper Password
		{
			get
			{
				return this.PasswordDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper Domain
		{
			get
			{
				return this.DomainDesc.Bind(this.ConnectionParameters);
			}
		}

		public ParameterWrapper<BindTypes> BindType
		{
			get
			{
				return this.BindTypeDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<AuthType> BindMethod
		{
			get
			{
				return this.BindMethodDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper DefaultNamingAttribute
		{
			get
			{
				return this.DefaultNamingAttributeDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper UserAccountClassName
		{
			get
			{
				return this.UserAccountClassNameDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper PwdAttrName
		{
			get
			{
				return this.PwdAttrNameDesc.Bind(this.ConnectionParameters);
			}
		}

		public ParameterWrapper<UnifiedConnectorModel.QcAttributeType> PwdAttrType
		{
			get
			{
				return this.PwdAttrTypeDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<TimeSpan> ConnectionTimeout
		{
			get
			{
				return this.ConnectionTimeoutDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<TimeSpan> PingKeepAliveTimeout
		{
			get
			{
				return this.PingKeepAliveTimeoutDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<int> PingLimit
		{
			get
			{
				return this.PingLimitDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<TimeSpan> PingWaitTimeout
		{
			get
			{
				return this.PingWaitTimeoutDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<TimeSpan> SendTimeout
		{
			get
			{
				return this.SendTimeoutDesc.Bind(this.ConnectionParameters);
			}
		}

		public ParameterWrapper ConfigFilePath
		{
			get
			{
				return this.ConfigFilePathDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper ConfigFileName
		{
			get
			{
				return this.ConfigFileNameDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper<bool> UsePagedSearch
		{
			get
			{
				return this.UsePagedSearchDesc.Bind(this.ConnectionParameters);
			}
		}

		public ParameterWrapper<int> SearchPageSize
		{
			get
			{
				return this.SearchPageSizeDesc.Bind(this.ConnectionParameters);
			}
		}
		public ParameterWrapper<bool> EncryptTrafficAfterBind
		{
			get
			{
				return this.EncryptTrafficAfterBindDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper<bool> Synchronous
		{
			get
			{
				return this.SynchronousDesc.Bind(this.ConnectionParameters);
			}
		}
		
		public ParameterWrapper<bool> UseAuthIdentity
		{
			get
			{
				return this.UseAuthIdentityDesc.Bind(this.ConnectionParameters);
			}
		}
		

		public NamingAttributesParameter NamingAttributes
		{
			get 
			{
				return NamingAttributesDesc.Bind(this.connectionParameters);
			}
		}
		
		public NamingContextsParameter NamingContexts
		{
			get 
			{
				return NamingContextsDesc.Bind(this.connectionParameters);
			}
		}

		/// <summary>
		/// The typed properties read the collection through here, so reading one before Bind throws
		/// InvalidOperationException rather than passing null to a descriptor.
		/// </summary>
		public Torritix.QuickConnect.UnifiedConnectorModel.IConnectionParameterCollection ConnectionParameters
		{
			get
			{
				if (this.connectionParameters == null)
				{
					throw new InvalidOperationException("Bind() has not called");
				}
				return this.connectionParameters;
			}
		}
		/// <summary>
		/// Each constant equals the name string given to the matching descriptor above. If a key
		/// changes, both places must change together, or code that uses these constants will
		/// address a different entry than the properties do.
		/// </summary>
		public static  class LdapParameters
		{
			public const string ProtocolVersion = "protocol-version";
			public const string Server = "server";
			public const string Port = "port";
			public const string User = "user";
			public const string Domain = "domain";
			public const string Password = "password";
			public const string BindType = "bind-type";
			public const string BindMethod = "bind-method";
			public const string Connectionless = "connectionless";
			public const string Ssl = "ssl";
			public const string ConnectionTimeout = "connection-timeout";
			public const string PingKeepAliveTimeout = "ping-keepAlive-timeout";
			public const string PingLimit = "ping-limit";
			public const string PingWaitTimeout = "ping-wait-timeout";
			public const string SendTimeout = "send-timeout";
			public const string ConfigFilePath = "config-file-path";
			public const string ConfigFileName = "config-file-name";
			/// <summary>
			/// The key text is use-paging-search while the property is UsePagedSearch; the
			/// migration converters register under this same text.
			/// </summary>
			public const string UsePagedSearch = "use-paging-search";
			public const string SearchPageSize = "search-page-size";
			public const string DefaultNamingAttribute = "default-naming-attribute";
			public const string NamingAttributes = "naming-attributes";
			public const string NamingContexts = "naming-contexts";
			public const string PwdAttrName = "passSyncAttribute";
			public const string PwdAttrType = "pwdAttrType";
			public const string UserAccountClassName = "passSyncObjectType";
			public const string EncryptTrafficAfterBind = "encrypt-traffic-after-bind";
			public const string Synchronous = "synchronous";
			public const string UseAuthIdentity = "use-auth-identity";
		}
	}
}
