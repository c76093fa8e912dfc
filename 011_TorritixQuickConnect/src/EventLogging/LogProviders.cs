/*
 * Lazily creates one shared QCEventLog, writing through a new EventLogEx, on first read, and
 * returns that same instance afterwards.
 */
namespace Torritix.QuickConnect.EventLogging
{
    public static class LogProviders
    {
        private static QCEventLog qcEventLog;
        public static QCEventLog QCEventLog
        {
            get
            {
                if (qcEventLog == null)
                {
                    // The outer null check skips locking once the log is built, and the inner
                    // check stops racing threads from each creating one.
                    lock (typeof(QCEventLog))
                    {
                        if (qcEventLog == null)
                        {
                            IEventLogWriter eventLogWriter = new EventLogEx();
                            qcEventLog = new QCEventLog(eventLogWriter);
                        }
                    }
                }
                return qcEventLog;
            }
        }
    }
}
