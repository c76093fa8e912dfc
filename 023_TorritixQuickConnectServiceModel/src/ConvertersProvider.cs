/*
 * Two static holders each create one shared converter on first access and return that same
 * instance afterwards. They use double-checked locking so that concurrent first callers do not
 * build separate instances.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    internal static class Converters2
    {
        private static ConverterForSyncHistoryFilters converterForSyncHistoryFilters;
        public static ConverterForSyncHistoryFilters ConverterForSyncHistoryFilters
        {

            get
            {
                if (converterForSyncHistoryFilters == null)
                {
                    // Locks on the converter's Type object, which every caller of this property
                    // locks on.
                    lock (typeof(ConverterForSyncHistoryFilters))
                    {
                        // This second check is needed because another thread may have created the
                        // instance between the first check and acquiring the lock.
                        if (converterForSyncHistoryFilters == null)
                            converterForSyncHistoryFilters = new ConverterForSyncHistoryFilters();
                    }
                }

                return converterForSyncHistoryFilters;
            }
        }
    }
    internal static class Converters1
    {
        private static ConverterForSyncHistoryObjects converterForSyncHistoryObjects;
        public static ConverterForSyncHistoryObjects ConverterForSyncHistoryObjects
        {

            get
            {
                if (converterForSyncHistoryObjects == null)
                {
                    lock (typeof(ConverterForSyncHistoryObjects))
                    {
                        if (converterForSyncHistoryObjects == null)
                            converterForSyncHistoryObjects = new ConverterForSyncHistoryObjects();
                    }
                }

                return converterForSyncHistoryObjects;
            }
        }
    }
}
