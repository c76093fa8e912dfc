/*
 * Wraps the base ASQ search strategy so that one specific COM error ends the result stream quietly
 * instead of propagating. The error counts whether it is thrown directly or arrives as the inner
 * exception of an AdConnectorBaseException. Results yielded before it are kept, and every other
 * exception passes through unchanged.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Runtime.InteropServices;
using Torritix.QuickConnect.Connectors.AdConnectorBase;

namespace Torritix.QuickConnect.Connectors.AdConnector
{
    class AdAsqSearchResolveObjectReferenceStrategy : AsqSearchResolveObjectReferenceStrategy
    {
        public AdAsqSearchResolveObjectReferenceStrategy(int searchPageSize) : base(searchPageSize) {}

        public override IEnumerable<SystemEntry> GetResolvedReferences(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeNameCollection attributesToLoad)
        {
            return base.GetResolvedReferences(bindingInfo, rootEntry, referenceAttributeName, attributesToLoad)
                .Catch<SystemEntry, COMException>(ex => ExceptionFilter(ex))
                .Catch<SystemEntry, AdConnectorBaseException>(ex => ExceptionFilter(ex));
        }

        private static bool ExceptionFilter(AdConnectorBaseException ex)
        {
            // Only the immediate inner exception is checked, not deeper nesting.
            return (ex.InnerException != null && ex.InnerException is COMException && ExceptionFilter((COMException)ex.InnerException));
        }

        private static bool ExceptionFilter(COMException ex) 
        {
            // Only this exact ErrorCode is swallowed; any other COM error code returns false and
            // is rethrown by Catch.
            if (ex.ErrorCode == 0x5011) return true;
            return false;
        }
    }
}
