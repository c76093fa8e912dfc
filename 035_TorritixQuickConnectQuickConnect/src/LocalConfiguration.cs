/*
 * Holds the one configuration-service client that the wizard shares. Initialize creates the client
 * only when the service port initializes successfully; otherwise the field keeps its previous
 * value, which is null before the first successful call. Close shuts the client down and ignores
 * any error.
 */
using Migration = Torritix.QuickConnect.Migration;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.QuickConnectMigration
{
    static class LocalConfiguration
    {
        #region fields

        static NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        private static QcServiceConfigurationClient _qcServiceConfigClient;
        public static QcServiceConfigurationClient QcServiceConfigClient { get { return _qcServiceConfigClient; } }

        #endregion

        public static void Initialize()
        {
            _log.Debug("Initialization started");
            if (Migration.UIClientFactory.InitializeServicePort())
            {
                _qcServiceConfigClient = Migration.UIClientFactory.CreateQcServiceConfigurationClient();
            }
            // This is logged even when port initialization returned false and no client was
            // created.
            _log.Debug("Initialization success");
        }


        public static void Close()
        {
            CloseQcServiceClient(_qcServiceConfigClient);
        }

        private static void CloseQcServiceClient(ICommunicationObject client)
        {
            if (client != null)
            {
                // Errors while closing are swallowed so that shutdown always continues.
                try { client.Close(); }
                catch { }
            }
        }
    }
}
