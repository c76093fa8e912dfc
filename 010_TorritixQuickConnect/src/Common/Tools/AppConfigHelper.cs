/*
 * Reads and writes two appSettings values, the event log level and the net.tcp binding port, in an
 * exe configuration file. Each instance holds a function that opens the configuration, and every
 * read or write calls it anew under a lock on the instance, so a value saved by one call is seen
 * by the next. Instances come from one of two places: the lazily created helper for the running
 * process's own config file, or a helper bound to an explicit config file path.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace Torritix.QuickConnect.Common.Tools
{
    public class AppConfigHelper
    {
        static string DEF_EVENTLOG_LEVEL = "eventLogLevel";
        static string DEF_NET_TCP_BINDING_PORT = "netTcpBindingPort";
        /// <summary>
        /// This path is captured once, when the type is first used; OpenExeConfiguration with it
        /// opens the .config file that belongs to this executable.
        /// </summary>
        static String _currentProcessFileName =
            Process.GetCurrentProcess().MainModule.FileName;

        private static AppConfigHelper currentProcessAppConfigHelper;
        private Func<Configuration> configurationProvider;
        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

        public AppConfigHelper(Func<Configuration> configurationProvider)
        {
            this.configurationProvider = configurationProvider;
        }

        public static AppConfigHelper CurrentProcessAppConfigHelper
        {
            get
            {
                // Locking on the ConfigurationManager type ensures the shared helper is created
                // once even when several callers arrive first at the same time.
                lock (typeof(ConfigurationManager))
                {
                    return currentProcessAppConfigHelper ?? (currentProcessAppConfigHelper = new AppConfigHelper(() => {
                        return ConfigurationManager.OpenExeConfiguration(_currentProcessFileName);
                    }));
                }
            }
        }

        public static AppConfigHelper CreateAppConfigHelperForConfigFile(string filePath)
        {
            var conf = new ExeConfigurationFileMap { ExeConfigFilename = filePath };
            return new AppConfigHelper(
                () => ConfigurationManager.OpenMappedExeConfiguration(conf, ConfigurationUserLevel.None));
        }

        public int ReadEventLogLevel()
        {
            // Seven is returned when the setting is missing, empty or not an integer, since a
            // parse failure is caught and logged without replacing the default.
            int level = 7;
            try
            {
                lock (this)
                {
                    Configuration config = configurationProvider();
                    KeyValueConfigurationElement levelElem = config.AppSettings.Settings[DEF_EVENTLOG_LEVEL];

                    if ((levelElem != null) && (!string.IsNullOrEmpty(levelElem.Value)))
                    {
                        level = int.Parse(levelElem.Value);
                    }
                }
            }
            catch (Exception e)
            {
                _log.DebugException("Error while trying to load event log level from config", e);
            }
            return level;
        }

        public bool WriteEventLogLevel(int level)
        {
            return WriteParameter(level, DEF_EVENTLOG_LEVEL);
        }

        public Nullable<int> ReadNetTcpBindingPort()
        {
            Nullable<int> port = null;
            try
            {
                lock (this)
                {
                    Configuration config = configurationProvider();
                    KeyValueConfigurationElement levelElem = config.AppSettings.Settings[DEF_NET_TCP_BINDING_PORT];

                    // A missing or empty value, or "default" in any case, leaves the port null,
                    // meaning no explicit port; an unparsable value is logged and also yields
                    // null.
                    if ((levelElem != null) && (!string.IsNullOrEmpty(levelElem.Value))
                        && (!string.Equals(levelElem.Value, "default", StringComparison.OrdinalIgnoreCase)))
                    {
                        port = int.Parse(levelElem.Value);
                    }
                }
            }
            catch (Exception e)
            {
                _log.DebugException("Error while trying to load netTcpBindingPort from config", e);
            }
            return port;
        }

        public void WriteNetTcpBindingPortConfig(Nullable<int> port)
        {
            // A null port is written as an empty string, which ReadNetTcpBindingPort reads back as
            // null. The success flag from the write is not passed back to the caller.
            string portString = string.Empty;
            if (port.HasValue)
            {
                portString = port.Value.ToString();
            }

            WriteParameter(portString, DEF_NET_TCP_BINDING_PORT);
        }

        private bool WriteParameter(object par, string parName)
        {
            bool res = false;
            try
            {
                lock (this)
                {
                    Configuration config = configurationProvider();

                    // Adds the key when it is absent and otherwise overwrites it, then saves the
                    // full configuration. Any failure, including one in Save, is logged at Info
                    // level and returns false.
                    if (config.AppSettings.Settings[parName] == null)
                    {
                        config.AppSettings.Settings.Add(parName, par.ToString());
                    }
                    else
                    {
                        config.AppSettings.Settings[parName].Value = par.ToString();
                    }

                    config.Save(ConfigurationSaveMode.Full);
                    res = true;
                }
            }
            catch (Exception e)
            {
                _log.Info(string.Format("Error while trying to save parameter {0} with value {1} into config", parName, par.ToString()), e);
            }
            return res;
        }
    }
}
