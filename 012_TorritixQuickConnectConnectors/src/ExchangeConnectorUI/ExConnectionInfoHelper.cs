/*
 * Wraps a connection parameter collection with typed properties for Exchange connection settings.
 * The constructor adds a default for each of the twelve named settings the collection lacks and
 * leaves existing entries alone. Each property then reads or writes the string Value of its entry
 * directly, parsing booleans with Boolean.Parse and enums with Enum.Parse. The collection is the
 * only state, so changes made to it elsewhere show up in the properties at once.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
    public class ExConnectionInfoHelper
    {
        #region Constractor
        /// <summary>
        /// Every getter indexes the collection by key and relies on the entry added here when it
        /// was missing.
        /// </summary>
        public ExConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            // Keeps the caller's collection itself, so the defaults added below go into that same
            // collection.
            this.connectionParameters = connectionParameters;

            if (!connectionParameters.Contains(ConnectorParameterNames.ServerName)) 
                connectionParameters.Add(ConnectorParameterNames.ServerName, serverNameDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.DomainName))
                connectionParameters.Add(ConnectorParameterNames.DomainName, domainNameDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.AutoSelectServer))
                connectionParameters.Add(ConnectorParameterNames.AutoSelectServer, autoSelectServerDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.User))
                connectionParameters.Add(ConnectorParameterNames.User, userDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.Password))
                connectionParameters.Add(ConnectorParameterNames.Password, passwordDefault, encryptValue: true);

            if (!connectionParameters.Contains(ConnectorParameterNames.UseServiceAccount))
                connectionParameters.Add(ConnectorParameterNames.UseServiceAccount, useServiceAccountDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.AuthenticationType))
                connectionParameters.Add(ConnectorParameterNames.AuthenticationType, authenticationTypeDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.ExchangeVersion))
                connectionParameters.Add(ConnectorParameterNames.ExchangeVersion, exchangeVersionDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.UseHttps))
                connectionParameters.Add(ConnectorParameterNames.UseHttps, UseHttpsDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.CheckCertificate))
                connectionParameters.Add(ConnectorParameterNames.CheckCertificate, CheckCertificateDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.UseDefaultDomainController))
                connectionParameters.Add(ConnectorParameterNames.UseDefaultDomainController, UseDefaultDomainControllerDefault);

            if (!connectionParameters.Contains(ConnectorParameterNames.DomainController))
                connectionParameters.Add(ConnectorParameterNames.DomainController, DomainControllerDefault);
        }

        #endregion

        #region Default value

        /// <summary>
        /// Defaults are kept as strings in the form the getters parse; XmlConvert.ToString(true)
        /// gives "true", which Boolean.Parse accepts just as it accepts the "True" the setters
        /// write.
        /// </summary>
        static string serverNameDefault = String.Empty;
        static string domainNameDefault = String.Empty;
        static string autoSelectServerDefault = XmlConvert.ToString(true);
        static string userDefault = String.Empty;
        static string passwordDefault = String.Empty;
        static string useServiceAccountDefault = XmlConvert.ToString(true);
        /// <summary>
        /// Enum defaults are member names, so Enum.Parse in the getters maps them back to the same
        /// member.
        /// </summary>
        static string authenticationTypeDefault = Authentication.Kerberos.ToString();
        static string exchangeVersionDefault = ExchangeVersion.Exchange_2010.ToString();
        static string UseHttpsDefault = XmlConvert.ToString(false);
        static string CheckCertificateDefault = XmlConvert.ToString(true);
        static string UseDefaultDomainControllerDefault = XmlConvert.ToString(true);
        static string DomainControllerDefault = String.Empty;

        #endregion

        #region ConnectorParameterNames

        /// <summary>
        /// Keys under which each setting is stored; if one is renamed, a collection holding only
        /// the old key gets a fresh default entry under the new key.
        /// </summary>
        public static class ConnectorParameterNames
        {
            public const string ServerName = "ExchangeServerName";
            public const string DomainName = "AdDomainName";
            public const string AutoSelectServer = "AnyAvailableExchangeServer";
            public const string User = "UserName";
            public const string Password = "Password";
            public const string UseServiceAccount = "UseQuickConnectServiceAccount";
            public const string AuthenticationType = "AuthenticationType";
            public const string ExchangeVersion = "ExchangeServerVersion";
            public const string UseHttps = "ConnectUsingHTTPS";
            public const string CheckCertificate = "ValidateServerCertificate";
            public const string UseDefaultDomainController = "UseDefaultDC";
            public const string DomainController = "DCName";
        }
        #endregion

        #region GET SET

        private readonly IConnectionParameterCollection connectionParameters;

        public string ServerName
        {
            get { return connectionParameters[ConnectorParameterNames.ServerName].Value; }
            set { connectionParameters[ConnectorParameterNames.ServerName].Value = value; }
        }

        public string DomainName
        {
            get { return connectionParameters[ConnectorParameterNames.DomainName].Value; }
            set { connectionParameters[ConnectorParameterNames.DomainName].Value = value; }
        }

        public bool AutoSelectServer
        {
            // Boolean.Parse ignores case and surrounding white space but throws FormatException
            // for other text such as "yes", and ArgumentNullException for a null value.
            get { return Boolean.Parse(connectionParameters[ConnectorParameterNames.AutoSelectServer].Value); }
            // Writes "True" or "False", which the getter parses back.
            set { connectionParameters[ConnectorParameterNames.AutoSelectServer].Value = value.ToString(); }
        }

        public string User
        {
            get { return connectionParameters[ConnectorParameterNames.User].Value; }
            set { connectionParameters[ConnectorParameterNames.User].Value = value; }
        }

        public string Password
        {
            get { return connectionParameters[ConnectorParameterNames.Password].Value; }
            set { connectionParameters[ConnectorParameterNames.Password].Value = value; }
        }

        public bool UseServiceAccount
        {
            get { return Boolean.Parse(connectionParameters[ConnectorParameterNames.UseServiceAccount].Value); }
            set { connectionParameters[ConnectorParameterNames.UseServiceAccount].Value = value.ToString(); }
        }

        public Authentication AuthenticationType
        {
            // Enum.Parse here is case-sensitive, so a stored "kerberos" throws ArgumentException;
            // a numeric string is accepted and yields the member with that value.
            get { return (Authentication)Enum.Parse(typeof(Authentication), connectionParameters[ConnectorParameterNames.AuthenticationType].Value); }
            set { connectionParameters[ConnectorParameterNames.AuthenticationType].Value = value.ToString(); }
        }

        public ExchangeVersion ExVersion
        {
            // Parsed like AuthenticationType; the default is the member name Exchange_2010.
            get { return (ExchangeVersion)Enum.Parse(typeof(ExchangeVersion), connectionParameters[ConnectorParameterNames.ExchangeVersion].Value); }
            set { connectionParameters[ConnectorParameterNames.ExchangeVersion].Value = value.ToString(); }
        }


        public bool UseHttps
        {
            get { return Boolean.Parse(connectionParameters[ConnectorParameterNames.UseHttps].Value); }
            set { connectionParameters[ConnectorParameterNames.UseHttps].Value = value.ToString(); }
        }

        public bool CheckCertificate
        {
            get { return Boolean.Parse(connectionParameters[ConnectorParameterNames.CheckCertificate].Value); }
            set { connectionParameters[ConnectorParameterNames.CheckCertificate].Value = value.ToString(); }
        }

        public bool UseDefaultDomainController
        {
            get { return Boolean.Parse(connectionParameters[ConnectorParameterNames.UseDefaultDomainController].Value); }
            set { connectionParameters[ConnectorParameterNames.UseDefaultDomainController].Value = value.ToString(); }
        }

        public string DomainController
        {
            get { return connectionParameters[ConnectorParameterNames.DomainController].Value; }
            set { connectionParameters[ConnectorParameterNames.DomainController].Value = value; }
        }

        /// <summary>
        /// Returns the same collection instance, including any defaults the constructor added.
        /// </summary>
        public IConnectionParameterCollection ConnectionParameters
        {
            get { return connectionParameters; }
        } 

        #endregion
    }
}
