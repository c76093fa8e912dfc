/*
 * Resolves the objects named in a reference attribute of an entry. It first streams results from
 * the ASQ search strategy, then reimports each remaining DN one at a time through the connector.
 * The DNs are read straight from the root entry's attribute into a case-insensitive set, and each
 * search result removes its own path from that set. Whatever is left over is fetched individually,
 * and a failed reimport is logged at debug level and skipped rather than ending the enumeration.
 */
using Torritix.QuickConnect.Connectors.AdConnectorBase;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
using ResolveObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.ResolveObjectReferenceStrategy;
using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using System;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    class AdAsqSearchAndReimportResolveObjectReferenceStrategy : ResolveObjectReferenceStrategy
    {
        #region Локальные данные

        private ConnectorImpl adConnector = null;
        private AdAsqSearchResolveObjectReferenceStrategy asqStrategy = null;
        static readonly Logger log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Точки входа

        public AdAsqSearchAndReimportResolveObjectReferenceStrategy(ConnectorImpl adConnector, int searchPageSize)
        {
            this.adConnector = adConnector;
            this.asqStrategy = new AdAsqSearchResolveObjectReferenceStrategy(searchPageSize);
        }

        public override IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName,
            QcAttributeNameCollection attributesToLoad)
        {
            // ReadAttributeValues returns null when the root path is empty or the attribute is
            // absent, so the empty array makes both cases mean "no references".
            var dns = AdUtils.ReadAttributeValues<string>(bindingInfo, rootEntry.Path, referenceAttributeName) ?? new string[0];
            // The set ignores case, so a search result with path "cn=A" removes a stored "CN=a"
            // and is not reimported a second time.
            var refs = new HashSet<string>(dns, StringComparer.OrdinalIgnoreCase);

            foreach (var r in asqStrategy.GetResolvedReferences(bindingInfo, rootEntry, referenceAttributeName, attributesToLoad))
            {
                refs.Remove(r.Path);
                yield return r;
            }
            // This loop runs only after the search has been fully consumed, so the set then holds
            // only DNs the search never returned.
            foreach (var m in refs)
            {
                var entry = AdUtils.TryExecute(
                    () => adConnector.ReimportObject(new SystemEntry { Path = m }, attributesToLoad),
                    ex => log.DebugException(string.Format("can't resolve {0}", m), ex)
                    );
                if (entry != null)
                    yield return entry;
            }
        }

        #endregion
    }
}
