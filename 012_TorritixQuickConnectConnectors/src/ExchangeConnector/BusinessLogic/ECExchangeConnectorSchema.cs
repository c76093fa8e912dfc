/*
 * Finds a workflow definition through three nested lookups, from Exchange version to object types,
 * then object type to per-operation workflows, then operation to workflow, and returns the Clone()
 * of the match rather than the registered instance. An unknown object type raises
 * NotImplementedException, while a known type without the requested operation raises a general
 * Exception carrying a resource message.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnector.Properties;
using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    internal sealed class ECExchangeConnectorSchema : Dictionary<ExchangeVersion, ECExchangeObjects>
    {
        public ECWorkflow GetWorkflow(string objectType, ECOperation op, ExchangeVersion version)
        {
            // Reads the shared ECModel.Schema table, not this instance's own entries.
            ECExchangeObjects exObjs = ECModel.Schema[version];

            if (exObjs == null)
            {
                throw new NotImplementedException();
            }

            ECObjectWorkflows workflows = null;

            // select the correct definition by objectType
            if (!exObjs.TryGetValue(objectType, out workflows))
            {
                throw new NotImplementedException();
            }

            ECWorkflow wf = null;

            // select the correct definition of operation in current object 
            if (!workflows.TryGetValue(op, out wf))
            {
                throw new Exception(Resources.ExchangeExeption_ObjectTypeNotSupport);
            }

            return wf.Clone();
        }
    }
}
