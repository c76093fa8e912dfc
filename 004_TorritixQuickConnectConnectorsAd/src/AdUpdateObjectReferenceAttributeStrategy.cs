namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Interop.ActiveDs;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectReferenceStrategies;
    using CommonUpdateObjectReferenceStrategy = Torritix.QuickConnect.Connectors.AdsiConnector.ObjectReferenceStrategies.CommonUpdateObjectReferenceStrategy;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// A back link (odd link ID) can't be written: its changes go to the forward link (link ID one
    /// lower) of each referenced object, bound through getBinding. Other attributes go to the base
    /// strategy.
    /// </summary>
    internal class AdUpdateObjectReferenceAttributeStrategy : CommonUpdateObjectReferenceStrategy
    {
        private readonly LinkAttributesManager linkAttributesManager;
        private readonly Func<string, BindingInfo> getBinding;

        public AdUpdateObjectReferenceAttributeStrategy(LinkAttributesManager linkAttributesManager, Func<string, BindingInfo> getBinding)
        {
            this.linkAttributesManager = linkAttributesManager;
            this.getBinding = getBinding;
        }

        public override void UpdateReferenceAttribute(BindingInfo bindingInfo, SystemEntry rootEntry, string referenceAttributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> references)
        {
            var attribute = linkAttributesManager.GetLinkAttribute(referenceAttributeName);
            if (attribute == null || !attribute.LinkId.HasValue || attribute.LinkId.Value % 2 == 0)
            {
                base.UpdateReferenceAttribute(bindingInfo, rootEntry, referenceAttributeName, operation, references);
                return;
            }
            var forwardLink = linkAttributesManager.GetLinkAttribute(attribute.LinkId.Value - 1);
            if (forwardLink == null)
            {
                throw new ApplicationException(string.Format("can't find forward link attribute with linkID={0} in schema", attribute.LinkId.Value - 1));
            }
            var newRefs = references.Select(r => r.Path).ToArray();
            var toAdd = new List<string>();
            var toRemove = new List<string>();
            if (operation == QcAttributeOperation.Add)
            {
                toAdd.AddRange(newRefs);
            }
            else if (operation == QcAttributeOperation.Delete)
            {
                toRemove.AddRange(newRefs);
            }
            else
            {
                var oldRefs = AdUtils.ReadAttributeValues<string>(bindingInfo, rootEntry.Path, referenceAttributeName) ?? new string[0];
                toAdd.AddRange(newRefs.Except(oldRefs, StringComparer.OrdinalIgnoreCase));
                toRemove.AddRange(oldRefs.Except(newRefs, StringComparer.OrdinalIgnoreCase));
            }
            foreach (var dn in toRemove) UpdateForwardLink(dn, forwardLink.GenericDefinition.Name, rootEntry.Path, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE);
            foreach (var dn in toAdd) UpdateForwardLink(dn, forwardLink.GenericDefinition.Name, rootEntry.Path, ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND);
        }

        private void UpdateForwardLink(string dn, string forwardLinkName, string value, ADS_PROPERTY_OPERATION_ENUM operation)
        {
            using (var entry = AdsiUtility.CreateDirectoryEntry(getBinding(dn), dn))
            {
                AdsiUtility.SetPropertyValues(entry, forwardLinkName, new object[] { value }, operation);
                entry.CommitChanges();
            }
        }
    }
}
