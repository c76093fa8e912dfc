using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// a list of parameter names
    /// </summary>
    public class ECParameterNames : List<string>
    {
        /// <summary>
        /// Plain list of names, so duplicates are allowed and order is kept.
        /// </summary>
        public ECParameterNames(): base()
        {
            
        }
    }
}
