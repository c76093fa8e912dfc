using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// XML-serializable wrapper that holds any request kind; the public constructor exists for
    /// XmlSerializer, which then fills the request through ReadXml.
    /// </summary>
    public class Request : IXmlSerializable
    {
        private RequestBase innerRequest;

        public Request()
        {
        }

        internal Request(RequestBase request)
        {
            if (request == null)
                throw new ArgumentNullException();

            innerRequest = request;
        }

        public RequestType Type
        {
            // Throws NullReferenceException on an instance built with the parameterless
            // constructor until ReadXml has run.
            get { return innerRequest.Type; }
        }

        public Guid RequestId
        {
            get { return innerRequest.RequestId; }
        }

        /// <summary>
        /// Returns null when the wrapped request is of another kind.
        /// </summary>
        public  ProvisionRequest AsProvisionRequest()
        {
            return innerRequest as ProvisionRequest;
        }

        public DeprovisionRequest AsDeprovisionRequest()
        {
            return innerRequest as DeprovisionRequest;
        }

        public  UpdateRequest AsUpdateRequest()
        {
            return innerRequest as UpdateRequest;
        }

        #region Implementation of IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            innerRequest = RequestSerializer.ReadXml(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            RequestSerializer.WriteXml(writer, innerRequest);
        }

        #endregion
    }

}
