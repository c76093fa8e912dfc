namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System.Linq;

    using Connectors.AdsiConnector;
    using Connectors.AdsiConnector.ObjectReferenceStrategies;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    using NLog;

    using Interop.ActiveDs;
    using System;

    /// <summary>
    /// Writes back-link changes through the matching forward link on each referenced object, since
    /// the back link itself is not written here; other attributes go to the base strategy.
    /// </summary>
    internal class ArsUpdateObjectReferenceAttributeStrategy : CommonUpdateObjectReferenceStrategy
    {
        private LinkAttributesManager linkAttributesManager;

        #region Private Members
        private static readonly Logger log = LogManager.GetCurrentClassLogger();


        #endregion

        #region Constructors

        public ArsUpdateObjectReferenceAttributeStrategy(LinkAttributesManager linkAttributesManager)
        {
            this.linkAttributesManager = linkAttributesManager;
        }

        #endregion

        public override void UpdateReferenceAttribute(
            BindingInfo bindingInfo,
            SystemEntry rootEntry,
            string referenceAttributeName,
            QcAttributeOperation operation,
            System.Collections.Generic.IEnumerable<SystemEntry> references)
        {
            ArsAttributeSchemaDefinition referenceAttribute = linkAttributesManager.GetLinkAttribute(
                referenceAttributeName);
            if (referenceAttribute == null)
            {
                log.Debug("can't get link {0} information from linkManager, try it as forward link", referenceAttributeName);
            }

            // An odd link ID marks a back link whose forward link has the ID one lower, for
            // example back link 3 pairs with forward link 2. A null schema entry or an even ID
            // falls through to the base strategy.
            if ((referenceAttribute != null) && (referenceAttribute.LinkId % 2) == 1)
            {
                // reference attribute is not forward link so we need to find its forward link and use its value!
                ArsAttributeSchemaDefinition forwardLinkReferenceAttribute =
                    linkAttributesManager.GetLinkAttribute(referenceAttribute.LinkId.Value - 1);
                if (forwardLinkReferenceAttribute == null)
                {
                    throw new ApplicationException(
                        string.Format(
                            "can't find forward link attribute with linkID={0} in schema",
                            referenceAttribute.LinkId - 1));
                }

                // Paths of the referenced entries; each one names an object whose forward link
                // gains or loses rootEntry.
                string[] newRefs = references.Select(r => r.Path).ToArray();

                var toAdd = new System.Collections.Generic.List<string>();
                var toRemove = new System.Collections.Generic.List<string>();
                if (operation == QcAttributeOperation.Add)
                {
                    // not sure that we'll ever get this operation in their current shape.
                    toAdd.AddRange(newRefs);
                }
                else if (operation == QcAttributeOperation.Delete)
                {
                    // as we removing references to rootEntry we need remove rootEntry from each referenced object.
                    toRemove.AddRange(newRefs);
                }
                else if (operation == QcAttributeOperation.Replace)
                {
                    // as backlink has mutli-valued semantics, replace means we need calculate added changes and remove changes.
                    string[] oldRefValue = ArsUtils.ReadAttributeValues<string>(
                        bindingInfo,
                        rootEntry.Path,
                        referenceAttributeName);

                    // An attribute with no current values is read as an empty set, so every new
                    // reference is added.
                    if (oldRefValue == null)
                    {
                        oldRefValue = new string[0];
                    }

                    // Paths are compared case-insensitively, so a change only in case is neither
                    // added nor removed.
                    toAdd.AddRange(newRefs.Except(oldRefValue, StringComparer.OrdinalIgnoreCase));
                    toRemove.AddRange(oldRefValue.Except(newRefs, StringComparer.OrdinalIgnoreCase));
                }

                // Removals run before additions; each object is bound, changed and committed on
                // its own, so a failure part way leaves the earlier objects already committed.
                foreach (string remove in toRemove)
                {
                    // AdsiProviderEntry should be released as soon as possible.
                    IAdsiProviderEntry adsiEntry = NativeOperations.Current.CreateAdsiProviderEntry(bindingInfo, remove);
                    try
                    {
                        adsiEntry.SetPropertyValues(
                            forwardLinkReferenceAttribute.Name,
                            new object[] { rootEntry.Path },
                            ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_DELETE);
                        adsiEntry.CommitChanges();
                    }
                    finally
                    {
                        if (adsiEntry != null)
                        {
                            adsiEntry.Dispose();
                        }
                    }
                }

                // APPEND adds rootEntry alongside the values the referenced object already holds.
                foreach (string add in toAdd)
                {
                    // this is forward link – so we need to append rootEntry to the forward link of the "add" reference.
                    // AdsiProviderEntry should be released as soon as possible.
                    IAdsiProviderEntry adsiEntry = NativeOperations.Current.CreateAdsiProviderEntry(bindingInfo, add);
                    try
                    {
                        adsiEntry.SetPropertyValues(
                            forwardLinkReferenceAttribute.Name,
                            new object[] { rootEntry.Path },
                            ADS_PROPERTY_OPERATION_ENUM.ADS_PROPERTY_APPEND);
                        adsiEntry.CommitChanges();
                    }
                    finally
                    {
                        if (adsiEntry != null)
                        {
                            adsiEntry.Dispose();
                        }
                    }
                }
            }
            else
            {
                base.UpdateReferenceAttribute(bindingInfo, rootEntry, referenceAttributeName, operation, references);
            }
        }
    }
}
