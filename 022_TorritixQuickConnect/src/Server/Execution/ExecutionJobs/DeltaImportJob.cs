/*
 * Runs a delta import for one object type. It first refills the import storage from the connector
 * sub-space's saved data, then checks that this saved data was loaded with a compatible context,
 * and only then hands a delta-mode importer to the base import loop. A context is compatible when
 * the new import asks for no attribute the saved data lacks, uses the same scope containers with
 * the same node types, and has an equivalent object type filter. Entries passing through the base
 * loop can optionally be merged with their stored versions, so attributes absent from the delta
 * keep their old values.
 */
namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    using System;
    using System.Collections.Generic;

    using ConnectorSpace;

    using ExecutionStorage;

    using Common;
    using ServiceModel;
    using ServiceModel.Internal;

    using UnifiedConnectorModel;
    using ServerCommon.Properties;
    using System.Linq;

    using NLog;

    internal class DeltaImportJob : ImportJobBase
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IConnectorSubSpace sourceConnectorSubSpace;
        private readonly DeltaImportOptions deltaImportOptions;
        private readonly bool copyReferences;


        public DeltaImportJob(IQcConnectorConnection connector, IImportExecutionStorage importStorage, DeltaImportOptions deltaImportOptions, IConnectorSpace connectorSpace, bool copyReferences)
            : base(connector, importStorage)
        {
            this.deltaImportOptions = deltaImportOptions;
            this.sourceConnectorSubSpace = connectorSpace.GetSubSpace(importStorage.ObjectType);
            this.copyReferences = copyReferences;
        }

        /// <summary>
        /// Lets a caller test compatibility before Execute; it uses the context saved with the
        /// sub-space, not the one a fresh copy returns.
        /// </summary>
        public bool IsDeltaImportAvailable
        {
            get
            {
                return this.CheckDeltaImportAvailability(this.sourceConnectorSubSpace.Context, this.importStorage.ContextForImport);
            }
        }

        public override void Execute()
        {
            if (!this.shouldStop)
            {                
                // The returned context describes the data just copied; if it is null, the check
                // below fails and the job throws.
                ImportedDataContext loadedContext = this.importStorage.CopyDataFromConnectorSubSpace(this.sourceConnectorSubSpace, this.copyReferences, false);

                // The explicit cookie is saved before the compatibility check, so it is already
                // stored when that check throws.
                if (!string.IsNullOrEmpty(this.deltaImportOptions.ExplicitImportCookie))
                {
                    this.importStorage.SaveImportCookie(this.deltaImportOptions.ExplicitImportCookie);
                }

                if (!this.CheckDeltaImportAvailability(loadedContext, this.importStorage.ContextForImport))
                {
                    throw new ApplicationException(ErrorStrings.CanNotUseDeltaImport);
                }

                this.ExecuteImport(this.importStorage.CreateDeltaModeImporter());
            }
        }

        /// <summary>
        /// Example: the stored entry has attributes a and b and the incoming entry has b and c; the
        /// result keeps the incoming b and c and gains the stored a. An entry with no stored match
        /// passes through unchanged.
        /// </summary>
        protected override SystemEntry PrepareEntryForImport(SystemEntry entry)
        {
            if (this.deltaImportOptions.MergeImportedAttributes)
            {
                SystemEntry oldEntry = this.importStorage.GetObject(AnchorBuilder.CreateAnchor(entry, this.importStorage.UniqueIdAttributes));
                if (oldEntry != null)
                {
                    foreach (var attributeFromOldEntry in oldEntry.Attributes)
                    {
                        if (!entry.Attributes.Contains(attributeFromOldEntry.Name))
                        {
                            entry.Attributes.Add(attributeFromOldEntry);
                        }
                    }
                }
            }

            return entry;
        }

        private bool CheckDeltaImportAvailability(ImportedDataContext currentLoadedDataContext, ImportedDataContext newImportContext)
        {
            if (currentLoadedDataContext == null)
            {
                return false;
            }

            // Example: saved data loaded with {mail, cn}; a new import of {mail} passes, while
            // {mail, phone} fails because phone was never loaded.
            HashSet<string> newAttributes = new HashSet<string>(newImportContext.ImportedAttributes);
            if (!newAttributes.IsSubsetOf(currentLoadedDataContext.ImportedAttributes))
            {
                return false;
            }

            if (!IsScopeEquals(newImportContext.Scope, currentLoadedDataContext.Scope))
            {
                return false;
            }

            if (!IsFiltersEquals(newImportContext.ObjectTypeFilter, currentLoadedDataContext.ObjectTypeFilter))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equal counts, plus every node of scope1 found by container id in scope2 with the same
        /// type, make the two collections match as sets.
        /// </summary>
        private static bool IsScopeEquals(ScopeNodeCollection scope1, ScopeNodeCollection scope2)
        {
            if (scope1.Count != scope2.Count)
            {
                return false;
            }

            foreach (ScopeNode source1 in scope1)
            {
                ScopeNode source2;
                if (!scope2.TryGetValue(source1.Container.ContainerId, out source2))
                {
                    return false;
                }

                if (source1.Type != source2.Type)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Two null filters match, and a null against a non-null filter does not. The count checks
        /// are quick rejects; the final decision rests on an ordinal comparison of the two XML
        /// representations.
        /// </summary>
        private static bool IsFiltersEquals(Filter filter1, Filter filter2)
        {
            if (filter1 == null && filter2 == null)
            {
                return true;
            }

            if (filter1 == null || filter2 == null)
            {
                return false;
            }

            if (filter1.Count != filter2.Count)
            {
                return false;
            }

            for (int i = 0; i < filter1.Count; i++)
            {
                if (filter1[i].Count != filter2[i].Count)
                {
                    return false;
                }
            }

            return string.Equals(filter1.XmlRepresentation, filter2.XmlRepresentation);
        }
    }
}
