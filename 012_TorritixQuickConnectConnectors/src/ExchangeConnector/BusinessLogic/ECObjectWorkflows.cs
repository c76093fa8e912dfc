/*
 * Holds one workflow per operation for a single object type, all built from the same class
 * context. The context-only constructor registers import, create, update and delete, but not
 * reimport. The other constructor also adds reimport, builds each workflow from a command string
 * (create with an extra true flag), and then replaces hooks on the first cmdlet of import,
 * reimport and delete. GetDefaultActivity and GetDefaultCmdletActivity index straight into a
 * workflow, so they need its first activity to exist.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    internal class ECObjectWorkflows : Dictionary<ECOperation, ECWorkflow>
    {
        /// <summary>
        /// With this constructor no reimport key exists, so asking either GetDefault method for
        /// reimport throws KeyNotFoundException.
        /// </summary>
        public ECObjectWorkflows(ECClassContext context)
         {
            Context = context;

            Add(ECOperation.import, new ECWorkflow(context));
            Add(ECOperation.create, new ECWorkflow(context));
            Add(ECOperation.update, new ECWorkflow(context));
            Add(ECOperation.delete, new ECWorkflow(context));
         }

        internal ECObjectWorkflows(ECClassContext context, string import, string reimport,string create, string update, string delete)
         {
            Context = context;

            Add(ECOperation.import, new ECWorkflow(context,import));
            Add(ECOperation.reimport, new ECWorkflow(context, reimport));
            // Create is the only workflow built with the extra true argument.
            Add(ECOperation.create, new ECWorkflow(context, create, true));
            Add(ECOperation.update, new ECWorkflow(context,update));
            Add(ECOperation.delete, new ECWorkflow(context,delete));
            
            // Gives the import cmdlet an invalid-parameter check that reports no parameter as
            // invalid.
            this.GetDefaultCmdletActivity(ECOperation.import).Delegate_IsInvalidParameter = new EC_IsInvalidParameter((parameterName, inputContext, classContext, activityName) => { return false; });
           

            this.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_IsInvalidParameter = new EC_IsInvalidParameter((parameterName, inputContext, classContext, activityName) => { return false; });

            // Import, reimport and delete get helper pre-execute handlers; create and update keep
            // whatever handler their first cmdlet already has.
            this.GetDefaultCmdletActivity(ECOperation.import).Delegate_PreExecute = new EC_PreExecuteHandler(ECConnectorHelper.ImportBasic);
            this.GetDefaultCmdletActivity(ECOperation.reimport).Delegate_PreExecute = new EC_PreExecuteHandler(ECConnectorHelper.ReImportBasic);
            this.GetDefaultCmdletActivity(ECOperation.delete).Delegate_PreExecute = new EC_PreExecuteHandler(ECConnectorHelper.DeleteBasic);
        }
        
        /// <summary>
        /// ClassContext
        /// </summary>
        public ECClassContext Context { get; set; }

        /// <summary>
        /// the default Cmdlet of workflow
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public ECCmdletActivity GetDefaultCmdletActivity(ECOperation op)
        {
            // this[op] is the workflow, the first [0] its first activity, and the second [0] that
            // activity's first cmdlet; an activity with no cmdlets throws
            // ArgumentOutOfRangeException.
            return this[op][0][0];
        }

        /// <summary>
        /// the default Activity of workflow
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public ECActivity GetDefaultActivity(ECOperation op)
        {
            return this[op][0];
        }
    }
}
