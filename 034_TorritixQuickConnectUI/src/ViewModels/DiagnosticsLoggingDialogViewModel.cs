/*
 * Edits the service's logging settings: the log file level, the event log level and the log
 * folder. The constructor loads a ServiceLoggingConfigurationInfo from LocalConfiguration and
 * turns its stored values into the 1-based keys of two static tables. The UI moves those keys, and
 * SaveServiceConfigurationInfo maps them back through the same tables before saving. The folder
 * commands either open the current log path or replace it through a folder picker, changing the
 * loaded object directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;
using NLog;
using System.Windows.Forms;


namespace Torritix.QuickConnect.UI.ViewModels
{
    public class DiagnosticsLoggingDialogViewModel : Notifier
    {
        /// <summary>
        /// Both levels start at key 2, which is Info for the file log and Error for the event log.
        /// They stay there when the stored value matches no table entry.
        /// </summary>
        private int _currentQcLogLevel = 2;
        private int _currentEventLogLevel = 2;

        public static Dictionary<int, LogLevel> AvailableQcLogLevels = new Dictionary<int, LogLevel>()
                                                                                    {
                                                                                        {1, LogLevel.Off},
                                                                                        {2, LogLevel.Info},
                                                                                        {3, LogLevel.Debug}
                                                                                    };

        /// <summary>
        /// Values are EventLogEntryType flag sets combined by OR. Error is 1 and Warning is 2, so
        /// key 3 stores 3 and key 4 stores 31 with all five flags, while key 1 stores 0.
        /// </summary>
        public static Dictionary<int, EventLogEntryType> AvailableEventLogLevels = new Dictionary<int, EventLogEntryType>()
                                                                                    {
                                                                                        {1, default(EventLogEntryType)},
                                                                                        {2, EventLogEntryType.Error},
                                                                                        {3, EventLogEntryType.Error | EventLogEntryType.Warning},
                                                                                        {4, EventLogEntryType.Error | EventLogEntryType.Warning | EventLogEntryType.Information | EventLogEntryType.SuccessAudit | EventLogEntryType.FailureAudit},
                                                                                    };
        /// <summary>
        /// Keys in both tables run from 1 to their count, so this gives the top of the range a
        /// selector can offer.
        /// </summary>
        public static int AvailableEventLogLevelsCount
        {
            get { return AvailableEventLogLevels.Count; }
        }

        public static int AvailableQcLogLevelsCount
        {
            get { return AvailableQcLogLevels.Count; }
        }

        public ICommand BrowseQcLogPathCommand
        {
            get
            {
                if (_browseQcLogPathCommand == null)
                {
                    _browseQcLogPathCommand = new DelegateCommand<object>(o =>
                    {
                        BrowseQcLogPath();
                    });
                }

                return _browseQcLogPathCommand;
            }
        }

        public ICommand ChangeQcLogPathCommand
        {
            get
            {
                if (_changeQcLogPathCommand == null)
                {
                    _changeQcLogPathCommand = new DelegateCommand<object>(o =>
                    {
                        ChangeQcLogPath();
                    });
                }

                return _changeQcLogPathCommand;
            }
        }


        public int CurrentQcLogLevel
        {
            get { return _currentQcLogLevel; }
            set
            {
                _currentQcLogLevel = value;
                Notify("CurrentQcLogLevel");
            }
        }

        public int CurrentEventLogLevel
        {
            get { return _currentEventLogLevel; }
            set
            {
                _currentEventLogLevel = value;
                Notify("CurrentEventLogLevel");
            }
        }


        private ServiceLoggingConfigurationInfo _currentConfig;
       

        public DiagnosticsLoggingDialogViewModel()
        {
            _currentConfig = LocalConfiguration.GetServiceConfigurationInfo();

            // FirstOrDefault on the dictionary returns a default pair with key 0 when no level
            // name equals the stored string. Because 0 is not a used key, the check below then
            // keeps the default level. The comparison uses Equals, so it is case-sensitive.
            KeyValuePair<int, LogLevel> qcLogLevel = AvailableQcLogLevels.FirstOrDefault(l => l.Value.Name.Equals(_currentConfig.FileLogLevel));
            if (qcLogLevel.Key != 0)
            {
                CurrentQcLogLevel = qcLogLevel.Key;
            }

            // The stored number must equal one flag set exactly. For example, 3 selects key 3,
            // while 5 (Error plus Information) matches nothing and leaves key 2.
            foreach (KeyValuePair<int, EventLogEntryType> logLevel in AvailableEventLogLevels)
            {
                if ((int)logLevel.Value == _currentConfig.EventLogLevel)
                {
                    CurrentEventLogLevel = logLevel.Key;
                    break;
                }
            }

        }

        private void BrowseQcLogPath()
        {
            // Hands the log path to Process.Start, which asks the shell to open it.
            Process.Start(_currentConfig.LogPath);
        }
        private void ChangeQcLogPath()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = _currentConfig.LogPath,
            };
            // Only OK changes the path. The new folder is written into the loaded configuration
            // and is not saved until SaveServiceConfigurationInfo runs.
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                _currentConfig.LogPath = dlg.SelectedPath;
                Notify("CurrentConfig");
            }
        }


        public bool SaveServiceConfigurationInfo()
        {
            // LogLevel.ToString yields the level name, the same text the constructor matches
            // against, so a saved value reloads to the same key. Both lookups throw
            // KeyNotFoundException if a current level is outside the table keys.
            _currentConfig.FileLogLevel = AvailableQcLogLevels[_currentQcLogLevel].ToString();
            _currentConfig.EventLogLevel = (int)AvailableEventLogLevels[_currentEventLogLevel];

            LocalConfiguration.SaveServiceConfigurationInfo(_currentConfig);
            return true;
        }
        public ServiceLoggingConfigurationInfo CurrentConfig
        {
            get { return _currentConfig; }
            private set
            {
                _currentConfig = value;
                Notify("CurrentConfig");
            }
        }
        private ICommand _browseQcLogPathCommand;
        private ICommand _changeQcLogPathCommand;
    }


}
