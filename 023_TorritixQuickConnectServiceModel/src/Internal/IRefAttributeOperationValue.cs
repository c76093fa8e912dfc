/*
 * Read-only view of one reference-attribute change: the value entry, the entry it replaced, and
 * the attribute operation.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   public interface IRefAttributeOperationValue
   {
      SystemEntry ValueSystemEntry { get; }
      SystemEntry ReplacedValueSystemEntry { get; }
      QcAttributeOperation AttributeOperation { get; }
   }
}
