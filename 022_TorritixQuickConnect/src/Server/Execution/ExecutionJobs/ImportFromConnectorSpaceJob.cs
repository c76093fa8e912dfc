/*
 * Decides whether an import can be served from data already loaded in a connector sub space and,
 * as a job, copies that data into the import storage. IsImportAvailable compares the sub space's
 * loaded context with the context the storage wants to import. Execute copies the data, counts it
 * and marks completion in three separate IF_NOT_SHOULD_STOP calls, then always reports its
 * ImportJobStatus through ExecutionProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.ExecutionStorage;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.Server.Execution.ExecutionBase;
using Torritix.QuickConnect.ServiceModel;

using NLog;

namespace Torritix.QuickConnect.Server.Execution.ExecutionJobs
{
    class ImportFromConnectorSpaceJob : ExecutionBaseImpl, IJobExecutionProgress
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IConnectorSubSpace _sourceConnectorSubSpace;
        private readonly IImportExecutionStorage _importStorage;
        
        private readonly ImportJobStatus _status;

        public ImportFromConnectorSpaceJob(IImportExecutionStorage importStorage, IConnectorSpace connectorSpace)
        {
            // The sub space is picked by the storage's object type, so both the availability check
            // and the copy look only at objects of that type.
            _sourceConnectorSubSpace = connectorSpace.GetSubSpace(importStorage.ObjectType);
            _importStorage = importStorage;

            _status = new ImportJobStatus(importStorage.ConnectionId);
        }

        public bool IsImportAvailable
        {
            get
            {
                // get the current loaded data context
                ImportedDataContext currentLoadedDataContext = _sourceConnectorSubSpace.Context;

                ImportedDataContext newImportContext = _importStorage.ContextForImport;

                return CheckImportFromConnectorSpaceAvailability(currentLoadedDataContext, newImportContext);
            }
        }

        public override void Execute()
        {
            try
            {
                ConnectorSpace.ImportedDataContext currentLoadedDataContext = null;

                this.IF_NOT_SHOULD_STOP(
                    () =>
                    {
                        currentLoadedDataContext = this._importStorage.CopyDataFromConnectorSubSpace(this._sourceConnectorSubSpace, true, true);
                    });

                IF_NOT_SHOULD_STOP(
                    () =>
                        {
                            // ObjectsImported is read back from the storage after the copy rather
                            // than counted while copying.
                            this._status.ObjectsImported = this._importStorage.GetAllObjectsCount();
                        });

                IF_NOT_SHOULD_STOP(
                    () =>
                        {
                            this._status.Complete = true;
                        });
            }
            finally
            {
                // Runs on success, failure or stop alike, so listeners always get one final
                // status; Complete stays false unless the third step ran.
                this._status.ResultsAvailable = true;
                this.OnExecutionProgress();
            }
        }

        public event EventHandler<JobExecutionProgressEventArgs> ExecutionProgress;

        /// <summary>
        /// Returns true only when both contexts exist and the new one asks for nothing the loaded
        /// data lacks: its attributes must be a subset of the loaded ones, and scope, object type
        /// filter and duplicate anchor strategy must match. For example, loaded {cn, mail, sn} with
        /// new {cn, mail} passes the attribute check, while new {cn, title} fails it.
        /// </summary>
        private bool CheckImportFromConnectorSpaceAvailability(
            ConnectorSpace.ImportedDataContext currentLoadedDataContext,
            ConnectorSpace.ImportedDataContext newImportContext)
        {
            if (currentLoadedDataContext == null)
            {
                return false;
            }

            if (newImportContext == null)
            {
                return false;
            }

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

            if (newImportContext.DupAnchorStrategy != currentLoadedDataContext.DupAnchorStrategy)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Needs equal counts plus, for every node of scope1, a node in scope2 with the same
        /// container id and the same Type. For example, {A of type X, B of type Y} against {A of
        /// type X, B of type X} fails at B.
        /// </summary>
        private static bool IsScopeEquals(ScopeNodeCollection scope1, ScopeNodeCollection scope2)
        {
            if (scope1.Count != scope2.Count)
            {
                return false;
            }

            foreach (ScopeNode node1 in scope1)
            {
                ScopeNode node2;
                if (!scope2.TryGetValue(node1.Container.ContainerId, out node2))
                {
                    return false;
                }
            
                if (node1.Type != node2.Type)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Two null filters are equal and a single null is not. Otherwise the inner counts at each
        /// index act as a quick reject, and the XmlRepresentation strings decide. For example,
        /// inner counts (3, 1) against (3, 2) return false at index 1 without comparing the XML.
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
        
        private void OnExecutionProgress()
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = ExecutionProgress;
            if (handler != null)
            {
                JobExecutionProgressEventArgs args = new JobExecutionProgressEventArgs(DateTime.Now, this._status);
                handler(this, args);
            }
        }
    }
}
