/*
 * Parameter dictionary for the result of a cmdlet or activity, adding a name and a PSObject
 * collection; both stay null until set.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// the output of the Cmdlet or Activity
    /// </summary>
    public class ECOutputContext: ECParameters
    {
        public ECOutputContext()
        {
        }
        public string Name { get; set; }
        public Collection<PSObject> OutputValue { get; set; }
    }
}
