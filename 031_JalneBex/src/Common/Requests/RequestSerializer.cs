/*
 * Converts requests to and from a single request XML element. The requestType attribute names the
 * concrete class, and requestId, Name, ParentPath and (for provisions) ObjectType are attributes.
 * Alternative names, the attribute collection and reference attributes are child elements. The
 * public ReadXml finds the request element, picks the class from requestType and hands a fresh
 * instance to a typed ReadXml overload through XmlTools.ReadInOuterScope. The public WriteXml
 * dispatches on RequestType to a typed writer. The three readers and three writers differ only in
 * the requestType value and in ObjectType, which only the provision pair handles.
 */
using System;
using System.Xml;
using NLog;
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    internal class RequestSerializer
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The element and attribute names below are matched case-sensitively when reading, so
        /// ObjectType, ParentPath and Name must keep their capital letters in the XML.
        /// </summary>
        private const string requestTag = "request";
        private const string qcAttributeCollectionTag = "qcAttributeCollection";
        private const string alternativeNamesTag = "alternativeNames";
        private const string aNameTag = "aName";
        private const string referenceAttributesTag = "referenceAttributes";
        private const string requestTypeAttributeName = "requestType";
        private const string requestIdAttributeName = "requestId";
        private const string ObjectTypeAttributeName = "ObjectType";
        private const string ParentPathAttributeName = "ParentPath";
        private const string NameAttributeName = "Name";
        private const string valueAttributeName = "value";
        /// <summary>
        /// The requestType values are the bare class names, for example
        /// requestType="ProvisionRequest". Renaming a request class changes the value written and
        /// makes previously written XML fail with Unknown request type.
        /// </summary>
        private static readonly string provisionRequestTypeName = typeof (ProvisionRequest).Name;
        private static readonly string deprovisionRequestTypeName = typeof (DeprovisionRequest).Name;
        private static readonly string updateRequestTypeName = typeof(UpdateRequest).Name;

        /// <summary>
        /// Scans the whole reader and returns the last request element it could build, or null when
        /// none appears. Other elements this loop meets are only logged as warnings.
        /// </summary>
        public static RequestBase ReadXml(XmlReader reader)
        {
            RequestBase resultRequest = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case requestTag:
                        {
                            // A request element without requestType is skipped, leaving any
                            // earlier result in place.
                            if (!reader.MoveToAttribute(requestTypeAttributeName))
                                continue;
                            String readOperationTypeName = reader.ReadContentAsString();
                            // ReadContentAsString leaves the reader on the attribute, so it
                            // returns to the element before the request element is handed on.
                            reader.MoveToElement();
                            if (readOperationTypeName == provisionRequestTypeName)
                            {
                                // The type of the new instance selects the matching private
                                // ReadXml overload as the callback.
                                resultRequest = XmlTools.ReadInOuterScope(reader, new ProvisionRequest(), ReadXml);
                            }
                            else if (readOperationTypeName == deprovisionRequestTypeName)
                            {
                                resultRequest = XmlTools.ReadInOuterScope(reader, new DeprovisionRequest(), ReadXml);
                            }
                            else if (readOperationTypeName == updateRequestTypeName)
                            {
                                resultRequest = XmlTools.ReadInOuterScope(reader, new UpdateRequest(), ReadXml);
                            }
                            else
                            {
                                // Any requestType that is not one of the three class names aborts
                                // the whole read.
                                throw new InvalidOperationException("Unknown request type");
                            }
                        }
                        break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
            return resultRequest;
        }

        /// <summary>
        /// Fills a provision request from the elements the reader yields. Attributes missing from
        /// the request element leave their defaults in place, including the RequestId that
        /// RequestBase generated.
        /// </summary>
        private static void ReadXml(XmlReader reader, ProvisionRequest request)
        {
            // The loop runs until Read returns false; where that happens depends on the reader
            // that XmlTools.ReadInOuterScope passes in.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case requestTag:
                        {
                            if (reader.MoveToAttribute(requestIdAttributeName))
                            {
                                // The Guid constructor accepts the braced "B" form that WriteXml
                                // produces and throws FormatException on text it cannot parse.
                                request.RequestId = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(ObjectTypeAttributeName))
                            {
                                // ObjectType is read only for provision requests; the other two
                                // readers ignore this attribute.
                                request.ObjectType = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                        }
                        break;
                    // The container carries nothing itself; its aName children arrive as separate
                    // elements in this same loop.
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        if (reader.MoveToAttribute(valueAttributeName))
                        {
                            // Each aName adds one entry in document order. An aName without a
                            // value attribute is ignored.
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                        }
                        break;
                    case qcAttributeCollectionTag:
                        {
                            // The attribute collection parses its own element through its ReadXml,
                            // called via ReadInOuterScope.
                            XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => attrs.ReadXml(r), false);
                        }
                        break;
                    case referenceAttributesTag:
                        // An empty referenceAttributes element is skipped. Otherwise the reader
                        // steps inside and continues only when the content there is a start
                        // element, which is then given to the name collection serializer.
                        if(!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                        {
                            XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes,
                                (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
                        }
                    break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Same element handling as the provision reader except for ObjectType: an ObjectType
        /// attribute on the request element is ignored here.
        /// </summary>
        private static void ReadXml(XmlReader reader, DeprovisionRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case requestTag:
                        {
                            if (reader.MoveToAttribute(requestIdAttributeName))
                            {
                                request.RequestId = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                        }
                        break;
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        if (reader.MoveToAttribute(valueAttributeName))
                        {
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                        }
                        break;
                    case qcAttributeCollectionTag:
                        {
                            XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => attrs.ReadXml(r), false);
                        }
                        break;
                    case referenceAttributesTag:
                        if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                        {
                            XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes,
                                (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
                        }
                        break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Identical to the deprovision reader except for the request type it fills.
        /// </summary>
        private static void ReadXml(XmlReader reader, UpdateRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                switch (reader.Name)
                {
                    case requestTag:
                        {
                            if (reader.MoveToAttribute(requestIdAttributeName))
                            {
                                request.RequestId = new Guid(reader.ReadContentAsString());
                            }
                            if (reader.MoveToAttribute(ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                        }
                        break;
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        if (reader.MoveToAttribute(valueAttributeName))
                        {
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                        }
                        break;
                    case qcAttributeCollectionTag:
                        {
                            XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => attrs.ReadXml(r), false);
                        }
                        break;
                    case referenceAttributesTag:
                        if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                        {
                            XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes,
                                (r, col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
                        }
                        break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Dispatch goes by Type, so each as-cast below relies on every class reporting its own
        /// RequestType. A null request throws NullReferenceException when Type is read.
        /// </summary>
        public static void WriteXml(XmlWriter writer, RequestBase request)
        {
            switch (request.Type)
            {
                case RequestType.Provision:
                    WriteXml(writer, request as ProvisionRequest);
                    break;
                case RequestType.Deprovision:
                    WriteXml(writer, request as DeprovisionRequest);
                    break;
                case RequestType.Update:
                    WriteXml(writer, request as UpdateRequest);
                    break;
                default:
                    throw new InvalidOperationException("Unknown request type");
            }
        }

        /// <summary>
        /// Writes one request element with all attributes first, then the optional child elements,
        /// then the closing tag.
        /// </summary>
        private static void WriteXml(XmlWriter writer, ProvisionRequest request)
        {
            writer.WriteStartElement(requestTag);
            writer.WriteAttributeString(requestTypeAttributeName, provisionRequestTypeName);
            // The "B" format writes the Guid as 32 hex digits with hyphens inside braces, which
            // the Guid constructor in the readers parses back.
            writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B"));
            // ObjectType is written even when null, whereas Name and ParentPath are left out when
            // null. When an attribute is absent, the readers leave that property at its default.
            writer.WriteAttributeString(ObjectTypeAttributeName, request.ObjectType);
            if (request.Name != null)
            {
                writer.WriteAttributeString(NameAttributeName, request.Name);
            }
            if (request.ParentPath != null)
            {
                writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath);
            }

            // Empty collections produce no element at all, so a round trip leaves them as the new
            // request created them.
            if (request.AlternativeNames.Count > 0)
            {
                writer.WriteStartElement(alternativeNamesTag);
                foreach (string alNameValue in request.AlternativeNames)
                {
                    writer.WriteStartElement(aNameTag);
                    writer.WriteAttributeString(valueAttributeName, alNameValue);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (request.Attributes.Count > 0)
            {
                // The collection writes its own element; the readers look for it under the
                // qcAttributeCollection name.
                request.Attributes.WriteXml(writer);
            }

            // Reference attribute names are wrapped in a referenceAttributes element, which the
            // readers unwrap before calling QcAttributeNameCollectionSerializer.ReadXml.
            if (request.UpdatedRefAttributes.Count > 0)
            {
                writer.WriteStartElement(referenceAttributesTag);
                QcAttributeNameCollectionSerializer.WriteXml(request.UpdatedRefAttributes, writer);
                writer.WriteEndElement();
            }

            // XmlWriter needs all attributes before the first child element, which is why Name and
            // ParentPath are written before the collections.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Example: a deprovision with Name x, no ParentPath, alternative names a and b and empty
        /// attribute collections becomes &lt;request requestType="DeprovisionRequest"
        /// requestId="{…}" Name="x"&gt;&lt;alternativeNames&gt;&lt;aName value="a"/&gt;&lt;aName
        /// value="b"/&gt;&lt;/alternativeNames&gt;&lt;/request&gt;.
        /// </summary>
        private static void WriteXml(XmlWriter writer, DeprovisionRequest request)
        {
            writer.WriteStartElement(requestTag);
            writer.WriteAttributeString(requestTypeAttributeName, deprovisionRequestTypeName);
            writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B"));
            if (request.Name != null)
            {
                writer.WriteAttributeString(NameAttributeName, request.Name);
            }
            if (request.ParentPath != null)
            {
                writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath); 
            }
            
            if (request.AlternativeNames.Count > 0)
            {
                writer.WriteStartElement(alternativeNamesTag);
                foreach (string alNameValue in request.AlternativeNames)
                {
                    writer.WriteStartElement(aNameTag);
                    writer.WriteAttributeString(valueAttributeName, alNameValue);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            if (request.Attributes.Count > 0)
            {
                request.Attributes.WriteXml(writer);
            }

            if (request.UpdatedRefAttributes.Count > 0)
            {
                writer.WriteStartElement(referenceAttributesTag);
                QcAttributeNameCollectionSerializer.WriteXml(request.UpdatedRefAttributes, writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout as the deprovision writer. Only the requestType value differs, which is what
        /// lets ReadXml build an UpdateRequest again.
        /// </summary>
        private static void WriteXml(XmlWriter writer, UpdateRequest request)
        {
                writer.WriteStartElement(requestTag);
                writer.WriteAttributeString(requestTypeAttributeName, updateRequestTypeName);
                writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B"));
                if (request.Name != null)
                {
                    writer.WriteAttributeString(NameAttributeName, request.Name);
                }
                if (request.ParentPath != null)
                {
                    writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath); 
                }

                if (request.AlternativeNames.Count > 0)
                {
                    writer.WriteStartElement(alternativeNamesTag);
                    foreach (string alNameValue in request.AlternativeNames)
                    {
                        writer.WriteStartElement(aNameTag);
                        writer.WriteAttributeString(valueAttributeName, alNameValue);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                if (request.Attributes.Count > 0)
                {
                    request.Attributes.WriteXml(writer);
                }

                if (request.UpdatedRefAttributes.Count > 0)
                {
                    writer.WriteStartElement(referenceAttributesTag);
                    QcAttributeNameCollectionSerializer.WriteXml(request.UpdatedRefAttributes, writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
        }
    }
}
