/*
 * Base class for services that own a SyncHistoryChannelManager. All of its channels are disposed
 * when the WCF channel of the call that created the instance closes.
 */
using NLog;

namespace Torritix.QuickConnect.Server {
    using ServerCommon;
    using System;
    using System.ServiceModel;

    internal abstract class ChannelBasedService {
        private readonly SyncHistoryChannelManager channelManager = new SyncHistoryChannelManager();
        protected SyncHistoryChannelManager ChannelManager {
            get { return channelManager; }
        }

        static Logger log = LogManager.GetCurrentClassLogger();

        protected ChannelBasedService() {
            log.Debug( "ChannelBasedService()" );
            // The handler is attached only when the constructor runs inside a WCF operation that
            // has a channel. Otherwise nothing here disposes the managed channels.
            if ( OperationContext.Current != null && OperationContext.Current.Channel != null ) {
                OperationContext.Current.Channel.Closed += WCFChannel_Closed;
            }
        }

        void WCFChannel_Closed( object sender, EventArgs e ) {
            log.Debug( "{" );
            try {
                log.Debug( "WCFChannel_Closed" );
                channelManager.DisposeAllChannels();
            }
            finally {
                log.Debug( "}" );
            }
        }
    }
}
