/*
 * Input parameter dictionary for a workflow that also carries the PowerShell connection and a
 * separate output parameter set, which starts empty.
 */
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// The input of the workflow
    /// </summary>
    internal class ECInputContext:ECParameters
    {
        public ECInputContext()
        {
            this.WorkflowOutput = new ECParameters();
        }

        /// <summary>
        /// Power-Shell Connection
        /// </summary>
        public ExchangeConnection ExchangeConnection { get; set; }

        public ECParameters WorkflowOutput { get; set; }

        /// <summary>
        /// Clears only this dictionary's own entries; ExchangeConnection, WorkflowOutput and the
        /// add and delete side dictionaries keep their contents.
        /// </summary>
        public void ResetContext()
        {
            this.Clear();
        }
    }
}
