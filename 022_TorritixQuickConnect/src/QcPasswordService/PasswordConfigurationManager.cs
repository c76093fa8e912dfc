/*
 * Keeps a PasswordConfiguration that is built lazily from the stored synchronization rules. Saving
 * or deleting a rule, or a versioning change for workflows or password sync, clears it so the next
 * access rebuilds from storage. Only versioning changes raise ConfigurationChanged; local saves
 * and deletes do not. Each instance registers its handlers in the constructor.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using System;
using System.Linq;
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;


namespace Torritix.QuickConnect.QcPasswordService
{
	internal class PasswordConfigurationManager
	{
		public PasswordConfigurationManager()
		{
			// Both item types feed the same handler, so either kind of change drops the cached
			// configuration.
			ConfigManagers.VersioningManager.RegisterHandler(VersioningItemType.Workflows, OnPasswordConfigurationChanged);
			ConfigManagers.VersioningManager.RegisterHandler(VersioningItemType.PasswordSync, OnPasswordConfigurationChanged);
		}

		public event EventHandler ConfigurationChanged;

		public PasswordConfiguration PasswordConfiguration
		{
			get
			{
				if (configuration == null)
				{
					// Built at first access and kept until a save, a delete or a versioning change
					// sets the field back to null.
					configuration = PasswordConfiguration.CreateFromRules(ReadPasswordSynchRules());
				}

				return configuration;
			}
		}
		private PasswordConfiguration configuration;

		public void SavePasswordSynchRule(PasswordSynchronizationRule rule)
		{
            // Cleared before the write, so the next read rebuilds even when saving throws.
            configuration = null;
            PasswordStorageManager.SaveConfigurationEntry(rule);
		}

		public PasswordSynchronizationRule[] ReadPasswordSynchRules()
		{
			return PasswordStorageManager.GetConfigurationEntries().ToArray();
		}

		public void DeletePasswordSynchRule(Guid ruleId)
		{
            configuration = null;
            PasswordStorageManager.DeleteConfigurationEntry(ruleId);
		}

		private void OnPasswordConfigurationChanged(object sender, EventArgs args)
		{
            configuration = null;
			// Copied to a local so that a handler removed between the null check and the call
			// cannot cause a null invocation.
			EventHandler handler = ConfigurationChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
