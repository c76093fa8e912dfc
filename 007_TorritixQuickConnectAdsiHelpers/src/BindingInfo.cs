namespace Torritix.QuickConnect.AdsiHelpers {
    /// <summary>
    /// Where and how directory objects are bound: the ADSI provider prefix ("LDAP:", "EDMS:"), the
    /// server (with an optional ":port"), the credentials (null for the process's own identity)
    /// and the AuthenticationTypes flags passed to each bind.
    /// </summary>
    public class BindingInfo {
        public BindingInfo() {
            ProviderPrefix = "LDAP:";
        }

        public BindingInfo( string serverName, string userFullName, string userPassword, int options ) : this() {
            ServerName = serverName;
            UserFullName = userFullName;
            UserPassword = userPassword;
            Options = options;
        }

        public BindingInfo( BindingInfo other ) {
            ProviderPrefix = other.ProviderPrefix;
            ServerName = other.ServerName;
            UserFullName = other.UserFullName;
            UserPassword = other.UserPassword;
            Options = other.Options;
        }

        public string ProviderPrefix { get; set; }
        public string ServerName { get; set; }
        public string UserFullName { get; set; }
        public string UserPassword { get; set; }
        public int Options { get; set; }
    }
}
