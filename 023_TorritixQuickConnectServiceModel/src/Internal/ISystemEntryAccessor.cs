/*
 * Indexer contract that returns the SystemEntry held for a given connection id.
 */
using System;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface ISystemEntryAccessor
   {
      SystemEntry this[Guid connectionId] { get; }
   }
}
