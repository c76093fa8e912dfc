using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using NLog;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Reads and writes per-user settings in the roaming and local user config file, kept in two
    /// app-settings sections: step selections and common sort settings.
    /// </summary>
    static class UserSettingsManager
    {
        /// <summary>
        /// Key name in UserSettings section of current config file
        /// </summary>
        private const string UNSELECTED_RUNSTEPS_KEY = "UnselectedRunSteps";

        /// <summary>
        /// Enumerate list of workflow steps for workflow by its identifier
        /// </summary>
        /// <param name="workflowId">Identifier of workflow to return</param>
        /// <returns>List of all selected steps identifiers for Run from configuration file</returns>
        public static IEnumerable<Guid> GetSelectedStepsForWorkflow(Guid workflowId)
        {
            string[] stepsId;

            Configuration config = null;
            // Load UserSettings section of configuration file
            AppSettingsSection appSettingsSection = null;
            try
            {
                // load configuration file for current user
                config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                // The section is named by UNSELECTED_RUNSTEPS_KEY; each entry's key is a workflow
                // id and its value is a ';'-separated list of step ids.
                appSettingsSection = config.Sections[UNSELECTED_RUNSTEPS_KEY] as AppSettingsSection;
            }
            catch (Exception ex)
            {
                // If the config cannot be read, the method yields no steps rather than throwing.
                _log.WarnException("Can't read a list of unchecked Run Steps from configuration file", ex);
            }
            if (appSettingsSection != null)
            {
                // Writing we use following format: "step1;step2:step3;"
                // which is an array of steps separated by ';'

                KeyValueConfigurationElement valueConfigurationElement = appSettingsSection.Settings[workflowId.ToString()];
                if (valueConfigurationElement != null)
                {
                    // Empty entries are dropped, so a trailing ';' or a doubled ';;' does not
                    // create an empty step id.
                    stepsId = valueConfigurationElement.Value.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    // Retrieving steps identifiers from configuration file as an array of items
                    // enumerate list of steps for this workflow
                    foreach (string item in stepsId)
                    {
                        // Each entry must be a GUID string; a malformed one throws here, part way
                        // through enumeration.
                        Guid stepId = new Guid(item);
                        yield return stepId;
                    }
                }
            }
        }

        /// <summary>
        /// Save list of workflow steps selected for Run for workflow by its identifier
        /// </summary>
        /// <param name="workflowId">Identifier of workflow to return</param>
        /// <param name="stepIds">List of all selected steps identifiers for Run joined by ';'</param>
        public static void SaveSelectedStepsForWorkflow(Guid workflowId, string stepIds)
        {
            // load configuration file for current user
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            AppSettingsSection appSettingsSection = config.Sections[UNSELECTED_RUNSTEPS_KEY] as AppSettingsSection;
            // The first save creates the section, so reading code has to handle a missing section.
            if (appSettingsSection == null)
            {
                // The section do not exist, creating it
                appSettingsSection = new AppSettingsSection();
                // This allows the section to be saved in the per-user configuration file
                appSettingsSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                config.Sections.Add(UNSELECTED_RUNSTEPS_KEY, appSettingsSection);
            }

            // Writing to an indexer that does not exist would fail, so a new workflow's entry is
            // added first.
            if (appSettingsSection.Settings[workflowId.ToString()] == null)
            {
                appSettingsSection.Settings.Add(workflowId.ToString(), stepIds);
            }
            else
            {
                appSettingsSection.Settings[workflowId.ToString()].Value = stepIds;
            }

            // Full mode writes the whole configuration, including unchanged sections.
            config.Save(ConfigurationSaveMode.Full);
        }

        /// <summary>
        /// Returns WorkflowsSort enum value from the user config
        /// </summary>
        /// <returns>WorkflowsSort</returns>
        public static Torritix.QuickConnect.UI.Enums.WorkflowsSort GetSetting_WorkflowsSort()
        {
            // Name is the default when the setting is missing or unreadable.
            Torritix.QuickConnect.UI.Enums.WorkflowsSort result = Torritix.QuickConnect.UI.Enums.WorkflowsSort.Name;
            try
            {
                string strSetting = GetCommonSetting(COMMON_SETTING_WORKFLOWSSORT);
                // A null or unknown string throws inside Enum.Parse and is swallowed, so the
                // default is kept.
                result = (Torritix.QuickConnect.UI.Enums.WorkflowsSort) Enum.Parse(typeof(Torritix.QuickConnect.UI.Enums.WorkflowsSort), strSetting);
            }
            catch
            {
            }

            return result;
        }
        
        /// <summary>
        /// Saves WorkflowsSort enum value into the user config
        /// </summary>
        /// <param name="sort"> WorkflowsSort </param>
        public static void SetSetting_WorkflowsSort(Torritix.QuickConnect.UI.Enums.WorkflowsSort sort)
        {
            SetCommonSetting(COMMON_SETTING_WORKFLOWSSORT, sort.ToString());
        }

        public static Torritix.QuickConnect.UI.Enums.ConnectionsSort GetSetting_ConnectionsSort()
        {
            // Name is the default when the setting is missing or unreadable.
            Torritix.QuickConnect.UI.Enums.ConnectionsSort result = Torritix.QuickConnect.UI.Enums.ConnectionsSort.Name;
            try
            {
                string strSetting = GetCommonSetting(COMMON_SETTING_CONNECTIONSSORT);
                result = (Torritix.QuickConnect.UI.Enums.ConnectionsSort) Enum.Parse(typeof(Torritix.QuickConnect.UI.Enums.ConnectionsSort), strSetting);
            }
            catch
            {
            }

            return result;
        }

        public static void SetSetting_ConnectionsSort(Torritix.QuickConnect.UI.Enums.ConnectionsSort sort)
        {
            SetCommonSetting(COMMON_SETTING_CONNECTIONSSORT, sort.ToString());
        }

        public static Torritix.QuickConnect.UI.Enums.MappingsSort GetSetting_MappingsSort()
        {
            // ConnectionName is the default when the setting is missing or unreadable.
            Torritix.QuickConnect.UI.Enums.MappingsSort result = Torritix.QuickConnect.UI.Enums.MappingsSort.ConnectionName;
            try
            {
                string strSetting = GetCommonSetting(COMMON_SETTING_MAPPINGSSORT);
                result = (Torritix.QuickConnect.UI.Enums.MappingsSort)Enum.Parse(typeof(Torritix.QuickConnect.UI.Enums.MappingsSort), strSetting);
            }
            catch
            {
            }

            return result;
        }

        public static void SetSetting_MappingsSort(Torritix.QuickConnect.UI.Enums.MappingsSort sort)
        {
            SetCommonSetting(COMMON_SETTING_MAPPINGSSORT, sort.ToString());
        }       

        /// <summary>
        /// Read a common setting from user config
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns>string</returns>
        private static string GetCommonSetting(string settingName)
        {
            // Returns null when the file, section or key is missing, or when reading fails.
            string result = null;
            try
            {
                // load configuration file for current user
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                // Load UserSettings section of configuration file
                AppSettingsSection appSettingsSection = config.Sections[COMMON_SETTINGS] as AppSettingsSection;
                if (appSettingsSection != null)
                {
                    KeyValueConfigurationElement valueConfigurationElement = appSettingsSection.Settings[settingName];
                    if (valueConfigurationElement != null)
                    {
                        result = valueConfigurationElement.Value;
                    }
                }
            }
            catch (Exception e)
            {
                _log.WarnException("Can't read a list of unchecked Run Steps from configuration file", e);
            }

            return result;
        }

        /// <summary>
        /// Save a common setting into user config
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        private static void SetCommonSetting(string settingName, string settingValue)
        {
            // Save failures are logged only at debug level and not raised, so a setting can be
            // lost without the caller knowing.
            try
            {
                // load configuration file for current user
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                AppSettingsSection appSettingsSection = config.Sections[COMMON_SETTINGS] as AppSettingsSection;
                if (appSettingsSection == null)
                {
                    // The section do not exist, creating it
                    appSettingsSection = new AppSettingsSection();
                    // This allows the section to be saved in the per-user configuration file
                    appSettingsSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                    config.Sections.Add(COMMON_SETTINGS, appSettingsSection);
                }

                if (appSettingsSection.Settings[settingName] == null)
                {
                    appSettingsSection.Settings.Add(settingName, settingValue);
                }
                else
                {
                    appSettingsSection.Settings[settingName].Value = settingValue;
                }

                config.Save(ConfigurationSaveMode.Full);
            }
            catch (Exception e)
            {
                _log.DebugException(String.Format("Error while trying to set setting {0} to value {1}", settingName, settingValue), e);
            }
        }

        #region Private Fields
        private const string COMMON_SETTINGS = "CommonSettings";
        private const string COMMON_SETTING_WORKFLOWSSORT = "WorkflowsSort";
        private const string COMMON_SETTING_CONNECTIONSSORT = "ConnectionsSort";
        private const string COMMON_SETTING_MAPPINGSSORT = "MappingsSort";

        // Logger for this .cs file
        private static Logger _log = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
