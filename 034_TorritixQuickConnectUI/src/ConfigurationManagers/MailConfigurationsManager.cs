/*
 * Keeps a local collection of email configurations, keyed by Id, in step with the service client.
 * LoadItems replaces the local contents with the service's list. DeleteItem removes a
 * configuration on the service and then locally. Both do nothing until IsInitialized is true,
 * while SaveItem has no such check.
 */
using System;
using System.Linq;
using System.ServiceModel;

using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    public class MailConfigurationsManager : ConfigurationManagerBase<EmailConfig, Guid>
    {
        public MailConfigurationsManager(IQcService client)
            : base(client)
        { }

        public EmailConfig GetConnectionById(Guid id)
        {
            // Returns null for an unknown id instead of indexing.
            if (!this.Contains(id))
                return null;
            return this[id];
        }


        public override void DeleteItem(EmailConfig config, bool toNotifyChange = true)
        {
            DeleteItem(config.Id, toNotifyChange);
        }

        public override void DeleteItem(Guid configId, bool toNotifyChange = true)
        {
            if (IsInitialized)
            {
                // The service call comes first, so if it throws, the local entry is kept.
                Client.DeleteMailConfig(configId);
                Remove(configId);

                // Passing false skips the UI refresh, letting a caller that removes several items
                // refresh once afterwards.
                if (toNotifyChange)
                    RefreshUI();
            }
        }

        public override void LoadItems()
        {
            if (IsInitialized)
            {
                // Contents are replaced, not merged, so local items that the service no longer
                // lists disappear.
                Clear();
                foreach (EmailConfig config in Client.EnumerateMailConfigs())
                {
                    this.Add(config);
                }
            }
        }
        protected override void SaveItem(EmailConfig config)
        {
            try
            {
                Client.SaveMailConfig(config);
            }
            catch (CommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.Log.ErrorException("Error saving smtp config", ex);
                throw;
            }            
        }
    
        protected override Guid GetKeyForItem(EmailConfig item)
        {
            return item.Id;
        }
    }
}
