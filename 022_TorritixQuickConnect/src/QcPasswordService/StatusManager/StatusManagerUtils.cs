using System;
using NLog;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
	internal static class StatusManagerUtils
	{
		public static void SendEvent<TSender, TStatus>(TypedEventHandler<TSender, TStatus> handler, TSender sender, StatusEventArgs<TStatus> args)
		{
            // With no subscribers there is nothing to call and no event is sent.
            if (handler != null)
            {
                // Each handler is called in turn, so one that throws is logged and the others
                // still run. A multicast call would stop at the first exception.
                Delegate[] list = handler.GetInvocationList();
                foreach (Delegate item in list)
                {
                    try
                    {
                        TypedEventHandler<TSender, TStatus> eventHandler = (TypedEventHandler<TSender,TStatus>)item;
                        eventHandler(sender, args);
                    }
                    catch (Exception ex)
                    {
                        log.WarnException("Call of the event handler failed!", ex);
                    }
                }
            }
		}

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
