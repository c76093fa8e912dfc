using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Options of the server hosts' tool mode (see Tools.ProcessCommandLine).
    /// </summary>
    internal enum ECmdLineParameters
    {
        /// <summary>Prints the usage text.</summary>
        Help,

        /// <summary>Connection settings of the configuration database.</summary>
        DBInfoQCConfiguration,

        /// <summary>Connection settings of the execution data database.</summary>
        DBInfoQCExecutionData
    }

    /// <summary>
    /// Parses the server hosts' command line. Each argument is /Option[:value] (or -Option):
    /// /? or /Help, and /DBInfoQCConfiguration:"connection string" and
    /// /DBInfoQCExecutionData:"connection string", whose SQL Server connection string (Data Source,
    /// Initial Catalog, Integrated Security, User ID, Password) becomes a DbConfig with its password
    /// encrypted for this machine. An option that is not known, or a database option without a
    /// valid connection string, asks for the usage text.
    /// </summary>
    internal class CmdLineWrapper
    {
        private const string HelpText =
            "Usage: <host> [/Help | /?] [/DBInfoQCConfiguration:\"<connection string>\"] [/DBInfoQCExecutionData:\"<connection string>\"]\n" +
            "  /DBInfoQCConfiguration  saves the configuration database connection settings\n" +
            "  /DBInfoQCExecutionData  saves the execution data database connection settings\n" +
            "  <connection string>     Data Source=<server>;Initial Catalog=<database>;Integrated Security=True\n" +
            "                          or Data Source=<server>;Initial Catalog=<database>;User ID=<user>;Password=<password>\n" +
            "Without arguments the host starts the service.";

        private readonly string[] args;
        private readonly List<ECmdLineParameters> parameterKeys = new List<ECmdLineParameters>();
        private readonly Dictionary<ECmdLineParameters, object> values = new Dictionary<ECmdLineParameters, object>();

        public CmdLineWrapper(string[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }
            this.args = args;
        }

        /// <summary>Options found, in the order they were given.</summary>
        public IEnumerable<ECmdLineParameters> ParameterKeys
        {
            get { return parameterKeys; }
        }

        /// <summary>The help text for Help, the DbConfig for a database option.</summary>
        public object this[ECmdLineParameters key]
        {
            get { return values[key]; }
        }

        public void ParseCommandLine()
        {
            foreach (string arg in args)
            {
                string option = arg.TrimStart('/', '-');
                int separator = option.IndexOfAny(new[] { ':', '=' });
                string name = separator < 0 ? option : option.Substring(0, separator);
                string value = separator < 0 ? null : option.Substring(separator + 1);

                ECmdLineParameters key;
                DbConfig dbConfig;
                if (name != "?" && Enum.TryParse(name, true, out key) && key != ECmdLineParameters.Help
                    && TryParseDbConfig(value, out dbConfig))
                {
                    SetValue(key, dbConfig);
                }
                else
                {
                    SetValue(ECmdLineParameters.Help, HelpText);
                }
            }
        }

        private void SetValue(ECmdLineParameters key, object value)
        {
            if (!values.ContainsKey(key))
            {
                parameterKeys.Add(key);
            }
            values[key] = value;
        }

        private static bool TryParseDbConfig(string connectionString, out DbConfig dbConfig)
        {
            dbConfig = null;
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }
            SqlConnectionStringBuilder builder;
            try
            {
                builder = new SqlConnectionStringBuilder(connectionString.Trim('"'));
            }
            catch (ArgumentException)
            {
                return false;
            }
            if (string.IsNullOrEmpty(builder.DataSource) || string.IsNullOrEmpty(builder.InitialCatalog))
            {
                return false;
            }
            dbConfig = new DbConfig
            {
                DataSource = builder.DataSource,
                Database = builder.InitialCatalog,
                IntegratedSecurity = builder.IntegratedSecurity ? 1 : 0
            };
            if (!builder.IntegratedSecurity)
            {
                dbConfig.UserId = builder.UserID;
                dbConfig.ClearTextPassword = builder.Password;
                dbConfig.EncryptedPassword = Encryption.LocalEncryption.EncryptString(builder.Password);
            }
            return true;
        }
    }
}
