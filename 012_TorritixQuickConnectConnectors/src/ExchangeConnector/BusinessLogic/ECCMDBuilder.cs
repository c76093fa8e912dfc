/*
 * Declares the numbered operation kinds and five delegate signatures. One delegate receives a
 * PowerShell Runspaces Command with an input context. Another turns an object, with output and
 * input contexts, into name-value pairs. The other three are boolean tests over contexts,
 * parameter names or two ExchangeObject instances.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.ExchangeConnector.ManagementShell;
using System.Management.Automation.Runspaces;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// Each member has an explicit value, so an int cast to or from ECOperation keeps its meaning
    /// if members are reordered.
    /// </summary>
    public enum ECOperation
    {
        import = 0,
        reimport = 1,
        update = 2,
        create = 3,
        delete = 4,
        move = 5,
        upadateReference = 6,
        getReference = 7
    }

    #region List of Delegated names for EC
  
    internal delegate void EC_PreExecuteHandler(Command c, ECInputContext context);
    internal delegate IEnumerable<KeyValuePair<string, object>> EC_PostExecuteHandler(object obj, ECOutputContext output, ECInputContext input);
    internal delegate bool EC_IsNotMatch(ECInputContext context);
    internal delegate bool EC_IsInvalidParameter(String parameterName, ECInputContext inputContext, ECClassContext classContext, string activityName);
    internal delegate bool ECEqualsObject(ExchangeObject ex1, ExchangeObject ex2);
  
	#endregion
}
