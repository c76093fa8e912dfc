/*
 * Converts an XML request document into a provision, deprovision or update request object. Convert
 * scans for a request element, reads its requestType attribute, creates the matching request
 * through RequestFactory and hands the reader to XmlTools.ReadInOuterScope together with the
 * ReadXml overload for that type. Each ReadXml overload walks elements and fills the request's
 * name, parent path, alternative names, attribute collection and reference attribute names. The
 * attribute and reference collections are filled by QcAttributeCollectionPre51XmlConverter and
 * SerializationHelper.
 */
using System;
using System.Xml;
using Torritix.QuickConnect.Migration.XmlConvertation;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.ValbeRia.Migration.XmlConvertation
{
    internal class Request50XmlConverter
    {
        /// <summary>
        /// Element and attribute names are matched against XmlReader.Name, which is the qualified
        /// name, so a prefixed element such as x:request does not match.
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
        /// These hold the bare CLR type names, for example "ProvisionRequest", and the requestType
        /// attribute must equal one of them exactly.
        /// </summary>
        private static readonly string provisionRequestTypeName = typeof(ProvisionRequest).Name;
        private static readonly string deprovisionRequestTypeName = typeof(DeprovisionRequest).Name;
        private static readonly string updateRequestTypeName = typeof(UpdateRequest).Name;

        /// <summary>
        /// Returns null if no request element with a requestType attribute is found. If the loop
        /// reaches several such elements, each one replaces the earlier result, so the last one is
        /// returned.
        /// </summary>
        public static Request Convert(XmlReader reader)
        {
            Request request = null;

            // Read advances through every node to the end of input, so a request element matches
            // at any depth. All other elements are ignored.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case Request50XmlConverter.requestTag:
                            {
                                string requestType;
                                // A request element without requestType is skipped: the break
                                // leaves only the switch, and scanning goes on with the next node.
                                if (reader.MoveToAttribute(Request50XmlConverter.requestTypeAttributeName))
                                {
                                    requestType = reader.ReadContentAsString();
                                    // ReadContentAsString leaves the reader on the attribute. This
                                    // returns it to the request element before the reader is
                                    // passed on.
                                    reader.MoveToElement();
                                }
                                else
                                {                                    
                                    break;
                                }

                                // The comparison is an ordinal, case-sensitive string equality.
                                // For example, "provisionrequest" matches none of the three names
                                // and reaches the exception below.
                                if (requestType == Request50XmlConverter.provisionRequestTypeName)
                                {
                                    request = RequestFactory.CreateProvisionRequest();
                                    // The generic argument selects the ProvisionRequest overload
                                    // of ReadXml from the three overloads.
                                    XmlTools.ReadInOuterScope<ProvisionRequest>(reader, request.AsProvisionRequest(), Request50XmlConverter.ReadXml);
                                }
                                else if (requestType == Request50XmlConverter.deprovisionRequestTypeName)
                                {
                                    request = RequestFactory.CreateDeprovisionRequest();
                                    XmlTools.ReadInOuterScope<DeprovisionRequest>(reader, request.AsDeprovisionRequest(), Request50XmlConverter.ReadXml);
                                }
                                else if (requestType == Request50XmlConverter.updateRequestTypeName)
                                {
                                    request = RequestFactory.CreateUpdateRequest();
                                    XmlTools.ReadInOuterScope<UpdateRequest>(reader, request.AsUpdateRequest(), Request50XmlConverter.ReadXml);
                                }
                                else
                                {
                                    // An unrecognised type stops the whole conversion instead of
                                    // skipping the element.
                                    throw new InvalidOperationException("Unknown request type");
                                }
                            }
                            break;
                            
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Fills a provision request by reading elements until the reader is exhausted. This is the
        /// only overload that also reads ObjectType.
        /// </summary>
        private static void ReadXml(XmlReader reader, ProvisionRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // A request element that reaches this loop supplies the scalar properties
                        // from its attributes. Each property is set only when its attribute is
                        // present; otherwise the property keeps its value from RequestFactory.
                        case Request50XmlConverter.requestTag:
                            reader.MoveToAttribute(Request50XmlConverter.requestIdAttributeName);
                            if (reader.MoveToAttribute(Request50XmlConverter.ObjectTypeAttributeName))
                            {
                                request.ObjectType = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(Request50XmlConverter.ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(Request50XmlConverter.NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                            break;
                        // An aName element without a value attribute contributes nothing. Every
                        // aName element that has one triggers one Add, so repeated values are
                        // added repeatedly.
                        case Request50XmlConverter.aNameTag:
                            if (!reader.MoveToAttribute(Request50XmlConverter.valueAttributeName))
                            {
                                break;
                            }
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                            break;
                        case Request50XmlConverter.qcAttributeCollectionTag:
                            // For a provision request the attributes are a plain
                            // QcAttributeCollection. The other two request types use a
                            // QcAttributeModificationCollection here.
                            XmlTools.ReadInOuterScope<QcAttributeCollection>(reader, request.Attributes, QcAttributeCollectionPre51XmlConverter.Convert, false);
                            break;
                        case Request50XmlConverter.referenceAttributesTag:
                            // The conditions run left to right. A self-closing element such as
                            // <referenceAttributes/> is rejected before any Read. For
                            // <referenceAttributes></referenceAttributes>, Read lands on the end
                            // tag and IsStartElement is false. Otherwise IsStartElement skips
                            // whitespace and leaves the reader on the first child element.
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                XmlTools.ReadInOuterScope<QcAttributeNameCollection>(reader, request.UpdatedRefAttributes,
                                    (r, col) =>
                                        {
                                            // The lambda adapts SerializationHelper.ReadXml, which
                                            // takes the collection first, to the reader-first
                                            // callback shape.
                                            SerializationHelper.ReadXml(col, r);
                                        });
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the provision overload, except that ObjectType is not read and the attribute
        /// collection is a QcAttributeModificationCollection.
        /// </summary>
        private static void ReadXml(XmlReader reader, DeprovisionRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case Request50XmlConverter.requestTag:
                            reader.MoveToAttribute(Request50XmlConverter.requestIdAttributeName);
                            if (reader.MoveToAttribute(Request50XmlConverter.ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(Request50XmlConverter.NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                            break;
                        case Request50XmlConverter.aNameTag:
                            if (!reader.MoveToAttribute(Request50XmlConverter.valueAttributeName))
                            {
                                break;
                            }
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                            break;
                        case Request50XmlConverter.qcAttributeCollectionTag:
                            // The same QcAttributeCollectionPre51XmlConverter.Convert method group
                            // is used here for a modification collection, so overload resolution
                            // picks the converter matching QcAttributeModificationCollection.
                            XmlTools.ReadInOuterScope<QcAttributeModificationCollection>(reader, request.Attributes, QcAttributeCollectionPre51XmlConverter.Convert, false);
                            break;
                        case Request50XmlConverter.referenceAttributesTag:
                            // Same guard as in the provision overload: only a reference element
                            // with at least one child start element is read.
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                XmlTools.ReadInOuterScope<QcAttributeNameCollection>(reader, request.UpdatedRefAttributes,
                                    (r, col) =>
                                        {
                                            SerializationHelper.ReadXml(col, r);
                                        });
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the same elements as the deprovision overload and fills an UpdateRequest with the
        /// same rules.
        /// </summary>
        private static void ReadXml(XmlReader reader, UpdateRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // Only ParentPath and Name are taken from the request element's
                        // attributes. An ObjectType attribute on an update request is not read.
                        case Request50XmlConverter.requestTag:
                            reader.MoveToAttribute(Request50XmlConverter.requestIdAttributeName);
                            if (reader.MoveToAttribute(Request50XmlConverter.ParentPathAttributeName))
                            {
                                request.ParentPath = reader.ReadContentAsString();
                            }
                            if (reader.MoveToAttribute(Request50XmlConverter.NameAttributeName))
                            {
                                request.Name = reader.ReadContentAsString();
                            }
                            break;
                        case Request50XmlConverter.aNameTag:
                            if (!reader.MoveToAttribute(Request50XmlConverter.valueAttributeName))
                            {
                                break;
                            }
                            request.AlternativeNames.Add(reader.ReadContentAsString());
                            break;
                        case Request50XmlConverter.qcAttributeCollectionTag:
                            // Update requests carry attribute modifications, read through the same
                            // pre-5.1 converter as deprovision requests.
                            XmlTools.ReadInOuterScope<QcAttributeModificationCollection>(reader, request.Attributes, QcAttributeCollectionPre51XmlConverter.Convert, false);
                            break;
                        case Request50XmlConverter.referenceAttributesTag:
                            // Empty or childless reference elements leave UpdatedRefAttributes as
                            // RequestFactory created it.
                            if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                            {
                                XmlTools.ReadInOuterScope<QcAttributeNameCollection>(reader, request.UpdatedRefAttributes,
                                    (r, col) =>
                                        {
                                            SerializationHelper.ReadXml(col, r);
                                        });
                            }
                            break;
                    }
                }
            }
        }
    }
}
