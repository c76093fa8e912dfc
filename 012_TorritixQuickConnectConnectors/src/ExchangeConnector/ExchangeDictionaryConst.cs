/*
 * Builds once, in the static constructor, a fixed set of Exchange attribute names.
 * ExchangeObject.GetQcAttribute checks the key of each non-empty string value against this set,
 * and on a hit it passes the value through ParseUnlimited to reduce it to a plain byte count.
 */
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector
{
    static class ExchangeDictionaryConst
    {
        public static HashSet<string> UnlimitedAttributes { get; private set; }

        static ExchangeDictionaryConst()
        {
            UnlimitedAttributes = new HashSet<string>();

            // The set uses the default ordinal, case-sensitive comparer, so a key must match these
            // spellings exactly; "totalitemsize" would not be found, even though ExchangeObject's
            // own property lookups ignore case.
            UnlimitedAttributes.Add("ArchiveQuota");
            UnlimitedAttributes.Add("ArchiveWarningQuota");
            UnlimitedAttributes.Add("CalendarLoggingQuota");
            UnlimitedAttributes.Add("IssueWarningQuota");
            UnlimitedAttributes.Add("MaxReceiveSize");
            UnlimitedAttributes.Add("MaxSendSize");
            UnlimitedAttributes.Add("ProhibitSendQuota");
            UnlimitedAttributes.Add("ProhibitSendReceiveQuota");
            UnlimitedAttributes.Add("RecoverableItemsQuota");
            UnlimitedAttributes.Add("RecoverableItemsWarningQuota");
            UnlimitedAttributes.Add("RulesQuota");

            UnlimitedAttributes.Add("AttachmentTableAvailableSize");
            UnlimitedAttributes.Add("AttachmentTableTotalSize");
            UnlimitedAttributes.Add("DatabaseIssueWarningQuota");
            UnlimitedAttributes.Add("DatabaseProhibitSendQuota");
            UnlimitedAttributes.Add("DatabaseProhibitSendReceiveQuota");
            UnlimitedAttributes.Add("MessageTableAvailableSize");
            UnlimitedAttributes.Add("MessageTableTotalSize");
            UnlimitedAttributes.Add("OtherTablesAvailableSize");
            UnlimitedAttributes.Add("OtherTablesTotalSize");
            UnlimitedAttributes.Add("TotalDeletedItemSize");
            UnlimitedAttributes.Add("TotalItemSize");
        }
    }
}
