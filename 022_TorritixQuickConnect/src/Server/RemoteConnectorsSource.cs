/*
 * Offers the IConnectorsSource members for remote connectors, with two GetConnectorInfos methods:
 * a public one that returns a List and an explicit interface implementation that returns an
 * IEnumerable. A call made through an IConnectorsSource reference reaches the explicit one, while
 * a call on the concrete type reaches the public one.
 */
namespace Torritix.QuickConnect.Server
{
    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.ServiceModelPublic;
    using System;
    using System.Collections.Generic;

    internal class RemoteConnectorsSource : IConnectorsSource
    {
        public List<QcConnectorInfo> GetConnectorInfos()
        {
            throw new NotImplementedException();
        }

        public IQcConnector GetConnector(QcConnectorInfo info)
        {
            throw new NotImplementedException();
        }

        #region IConnectorsSource implementation

        public Guid id
        {
            get { throw new NotImplementedException(); }
        }

        public string Name
        {
            get { throw new NotImplementedException(); }
        }

        public string Description
        {
            get { throw new NotImplementedException(); }
        }
        
        IEnumerable<QcConnectorInfo> IConnectorsSource.GetConnectorInfos()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// A plain stored property: it returns whatever was last set, and null until then.
        /// </summary>
        public string Location
        {
            get;
            set;
        }

        #endregion
    }
}
