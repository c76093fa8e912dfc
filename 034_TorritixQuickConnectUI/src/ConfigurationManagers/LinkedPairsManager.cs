using System;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    /// <summary>
    /// Local store of the service's linked connection pairs.
    /// </summary>
    public class LinkedPairsManager : ConfigurationManagerBase<LinkedConnectionsPair, Guid>
    {
        public LinkedPairsManager(IQcService client)
            : base(client)
        {
        }

        public override void DeleteItem(LinkedConnectionsPair pair, bool toNotifyChange = true)
        {
            DeleteItem(pair.Id, toNotifyChange);
        }

        public override void DeleteItem(Guid pairId, bool toNotifyChange = true)
        {
            if (IsInitialized)
            {
                Client.DeleteLinkedConnectionsPair(pairId);
                Remove(pairId);

                if (toNotifyChange)
                {
                    RefreshUI();
                }
            }
        }

        public override void LoadItems()
        {
            if (IsInitialized)
            {
                Clear();
                foreach (LinkedConnectionsPair pair in Client.EnumerateLinkedConnectionsPairs())
                {
                    Add(pair);
                }

                RefreshUI();
            }
        }

        protected override void SaveItem(LinkedConnectionsPair pair)
        {
            try
            {
                Client.SaveLinkedConnectionsPair(pair);
            }
            catch (CommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.ErrorException("Error saving linked connections pair", ex);
                throw;
            }
        }

        protected override Guid GetKeyForItem(LinkedConnectionsPair item)
        {
            return item.Id;
        }
    }
}
