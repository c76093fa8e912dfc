using Torritix.QuickConnect.Connectors.ExchangeConnectorUI;

namespace Torritix.QuickConnect.Connectors.ExchangeConnector.BusinessLogic
{
    /// <summary>
    /// Class Content, in general it maps onto the core object type in Exchange(RecipientWorkflows)
    /// </summary>
    internal class ECClassContext
    {
        /// <summary>
        /// ObjectType and AnchorID are plain settable strings, so nothing here checks them.
        /// </summary>
        public string ObjectType { get; set; }
        public string AnchorID { get; set; }
        public ExchangeVersion Version { get; set; }
        
        /// <param name="objectType">the name of Exchange object that would be created by the definition</param>
        /// <param name="anchorID">the key of the workflow definition</param>
        /// <param name="version">Exchange version</param>
        public ECClassContext(string objectType,string anchorID, ExchangeVersion version)
        {
            this.ObjectType = objectType;
            this.AnchorID = anchorID;
            this.Version = version;
        }
    }
}
