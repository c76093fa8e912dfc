/*
 * Contract for a run's configuration. Apart from the linked types pair, every member takes a
 * connection id and returns that connection's settings, connector info, used attribute schemas, or
 * attribute names for import.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface ISyncRunConfiguration
   {
      LinkedObjectTypesPair LinkedTypesPairConfiguration { get; }
      Connection Connection(Guid connectionId);
      QcConnectorInfo ConnectorConfig(Guid connectionId);
      IDictionary<string, AttributeSchemaCollection> UsedAttributes(Guid connectionId);
      IDictionary<string, QcAttributeNameCollection> AttributesForImport(Guid connectionId);
   }
}
