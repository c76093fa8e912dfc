using System;
using System.IO;
using System.Reflection;
using Torritix.QuickConnect.Connectors.RalveLia.oimConfiguration;

namespace Torritix.QuickConnect.Connectors.RalveLia
{
    /// <summary>
    /// The connector's settings, read from RalveLiaConfiguration.xml beside the connector assembly
    /// (defaults when the file is missing).
    /// </summary>
    public class OimConnectorConfiguration
    {
        public const string ConfigurationFile = "RalveLiaConfiguration.xml";

        private readonly ConnectorConfiguration _cfg;
        private readonly string _baseDir;

        public OimConnectorConfiguration(ConnectorConfiguration cfg, string baseDir)
        {
            if (cfg == null) throw new ArgumentNullException("cfg");
            _cfg = cfg;
            _baseDir = baseDir;
        }

        public static OimConnectorConfiguration GetConfiguration()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var file = Path.Combine(dir, ConfigurationFile);
            var cfg = File.Exists(file) ? ConnectorConfiguration.FromXml(File.ReadAllText(file)) : null;
            return new OimConnectorConfiguration(cfg ?? new ConnectorConfiguration(), dir);
        }

        /// <summary>Folder of the client assemblies; empty means the connector's own folder, relative is taken from it.</summary>
        public string OimBinariesPath
        {
            get { return string.IsNullOrEmpty(_cfg.OimBinariesPath) ? _baseDir : Path.Combine(_baseDir, _cfg.OimBinariesPath); }
        }

        public bool FilterDeletedObjects { get { return _cfg.FilterDeletedObjects; } }
        public bool DefaultFullSync { get { return _cfg.DefaultFullSync; } }
        public bool CreateFullSync { get { return _cfg.CreateFullSync; } }
        public bool ModifyFullSync { get { return _cfg.ModifyFullSync; } }
        public bool MoveFullSync { get { return _cfg.MoveFullSync; } }
        public bool DeleteFullSync { get { return _cfg.DeleteFullSync; } }
        public bool ObjRefFullSync { get { return _cfg.ObjRefFullSync; } }
        public bool SyncStatusFullSync { get { return _cfg.SyncStatusFullSync; } }
        public System.Collections.Generic.List<string> HiddenObjects { get { return new System.Collections.Generic.List<string>(_cfg.HiddenObjects ?? new string[0]); } }
        public ChildRelationCollection ChildRelations { get { return _cfg.GetChildRelations(); } }
        public CustomNamespaceCollection Namespaces { get { return _cfg.GetNamespaces(); } }

        /// <summary>Password columns by object class; those of the connection win over the file's.</summary>
        public PwdAttrDefCollection PasswordAttributes
        {
            get { return _pwdAttributes ?? _cfg.GetPasswordAttributes(); }
            set { _pwdAttributes = value; }
        }
        private PwdAttrDefCollection _pwdAttributes;

        internal PwdAttrDefCollection FilePasswordAttributes { get { return _cfg.GetPasswordAttributes(); } }
    }

    /// <summary>
    /// Opens the database connection that the connection parameters describe.
    /// </summary>
    public static class OimConnectionProvider
    {
        public static VI.DB.IConnection CreateConnection(QcConnectionParameterCollection connectionParameters, OimConnectorConfiguration cfg)
        {
            var info = new ConnectionInfoHelper(connectionParameters);
            if (!info.IsParametersValid)
                throw new OimException(Strings.InvalidConnectionParameters);
            var pwd = info.PasswordAttributes;
            cfg.PasswordAttributes = pwd != null && pwd.Count > 0 ? pwd : cfg.FilePasswordAttributes;
            var builder = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = info.DBServer,
                InitialCatalog = info.DBDatabase,
                IntegratedSecurity = info.UseIntegrationSecurity,
            };
            if (!info.UseIntegrationSecurity)
            {
                builder.UserID = info.DBUserName;
                builder.Password = info.DBPassword;
            }
            var data = new VI.DB.ConnectData(builder.ConnectionString);
            return new oimImpl.OimConnectData(data).Connection;
        }
    }
}
