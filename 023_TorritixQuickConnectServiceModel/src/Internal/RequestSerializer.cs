/*
 * Converts provision, deprovision and update requests to and from a request XML element. Writing
 * dispatches on request.Type to one of three writers. Each writer emits a requestType attribute
 * holding the class name, the scalar fields as attributes, and child elements for alternative
 * names, attributes, reference attributes and nested operation descriptors, each only when
 * present. Reading scans for a request element and uses requestType to create the matching empty
 * request. It then hands that request to a typed reader through XmlTools.ReadInOuterScope, and the
 * typed reader fills fields by tag name and ignores tags it does not know. The name constants and
 * type-name fields are the only state, and both directions share them, so written XML stays
 * readable only while the two sides use the same names.
 */
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Torritix.QuickConnect.UnifiedConnectorModel;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// Serializes requests. 
    /// </summary>
    internal class RequestSerializer
    {
        #region XML Tags
        /// <summary>
        /// Element names shared by the readers and writers; changing one here changes both sides,
        /// and XML written with the old name is then silently skipped by the readers.
        /// </summary>
        private const string requestTag = "request";
        private const string qcAttributeCollectionTag = "attributes";
        private const string alternativeNamesTag = "alternativeNames";
        private const string aNameTag = "aName";
        private const string referenceAttributesTag = "referenceAttributes";
        private const string nestedOperationsTag = "nestedOperations";
        private const string nestedOperationsDescriprorTag = "nestedOperationsDescriptor";
        #endregion

        #region Attribute names

        /// <summary>
        /// Attribute names are matched by exact, case-sensitive name, so the mixed casing
        /// (requestType beside ObjectType) is part of the format.
        /// </summary>
        private const string requestTypeAttributeName = "requestType";
        private const string requestIdAttributeName = "requestId";
        private const string deprovisionActionTypeAttributeName = "deprovisionActionType";
        private const string ObjectTypeAttributeName = "ObjectType";
        private const string ParentPathAttributeName = "ParentPath";
        private const string NameAttributeName = "Name";
        private const string valueAttributeName = "value";
        private const string cookieAttributeName = "cookie";
        private const string targetObjectsTypeAttributeName = "targetObjectsType";
        private const string sourceObjectsTypeAttributeName = "sourceObjectsType";
        private const string displayNameAttributeName = "displayName";
        private const string operationsCountAttributeName = "operationsCount";

        #endregion

        #region Type-names

        /// <summary>
        /// These class names are the requestType discriminator written to XML and compared on
        /// reading. Renaming a request class changes the written value, and XML holding the old
        /// name then fails with "Unknown request type".
        /// </summary>
        private static readonly string provisionRequestTypeName = typeof(ProvisionRequest).Name;
        private static readonly string deprovisionRequestTypeName = typeof(DeprovisionRequest).Name;
        private static readonly string updateRequestTypeName = typeof(UpdateRequest).Name;

        #endregion
        /// <summary>
        /// Reads until the reader returns false and returns the request built from a request
        /// element. It returns null when no request element carrying a requestType attribute is
        /// met; a request element without that attribute is skipped. Because the loop keeps going
        /// after a match, a later request element replaces the earlier result.
        /// </summary>
        public static RequestBase ReadXml(XmlReader reader)
        {
            RequestBase request = null;

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                switch (reader.Name)
                {
                    case requestTag:
                        if (!reader.MoveToAttribute(requestTypeAttributeName)) continue;

                        // The value is read while the reader sits on the attribute node, so it
                        // must be taken before moving back.
                        string requestType = reader.ReadContentAsString();

                        // Returns to the element node so the reader handed on is positioned on the
                        // request element itself rather than on one of its attributes.
                        reader.MoveToElement();

                        // Ordinal, case-sensitive string match; for example
                        // requestType="UpdateRequest" equals typeof(UpdateRequest).Name, so a new
                        // UpdateRequest is created and filled by the overload that takes an
                        // UpdateRequest.
                        if (requestType == provisionRequestTypeName)
                        {
                            request = XmlTools.ReadInOuterScope(reader, new ProvisionRequest(), ReadXml);
                        }
                        else if (requestType == deprovisionRequestTypeName)
                        {
                            request = XmlTools.ReadInOuterScope(reader, new DeprovisionRequest(), ReadXml);
                        }
                        else if (requestType == updateRequestTypeName)
                        {
                            request = XmlTools.ReadInOuterScope(reader, new UpdateRequest(), ReadXml);
                        }
                        else 
                        {
                            // Any other value, including a known name in different case, stops
                            // reading with an exception instead of being skipped.
                            throw new InvalidOperationException("Unknown request type");
                        }

                        break;
                    default:
                        break;
                }
            }

            return request;
        }

        /// <summary>
        /// Fills an existing ProvisionRequest from every element the reader yields. Tags are
        /// matched on reader.Name, which includes any namespace prefix, so a prefixed tag falls to
        /// the default case. Collections are appended to, not cleared, and absent elements or
        /// attributes leave the request's values as they were.
        /// </summary>
        private static void ReadXml(XmlReader reader, ProvisionRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                switch (reader.Name)
                {
                    case requestTag:
                        // Attributes are looked up by name, so the order in which the writer
                        // emitted them does not matter.
                        if (reader.MoveToAttribute(requestIdAttributeName))
                        {
                            // Accepts the braced "B" form the writer produces; text that is not a
                            // valid Guid throws and aborts the read.
                            request.RequestId = new Guid(reader.ReadContentAsString());
                        }
                        if (reader.MoveToAttribute(ObjectTypeAttributeName))
                        {
                            request.ObjectType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(ParentPathAttributeName))
                        {
                            request.ParentPath = reader.ReadContentAsString();
                        }
                        // Here continue and break have the same effect, since the switch is the
                        // last statement of the loop; without a Name attribute, Name keeps its
                        // prior value.
                        if (!reader.MoveToAttribute(NameAttributeName)) continue;

                        request.Name = reader.ReadContentAsString();
                        break;
                    // The wrapper carries no data; Read descends into it, so its aName children
                    // arrive on later passes of the loop.
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        // An aName element without a value attribute adds nothing.
                        if (!reader.MoveToAttribute(valueAttributeName)) continue;

                        request.AlternativeNames.Add(reader.ReadContentAsString());
                        break;
                    case qcAttributeCollectionTag:
                        // SerializationHelper takes the collection first and the reader second, so
                        // the lambda swaps the arguments to fit the (reader, target) shape
                        // ReadInOuterScope passes.
                        XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => SerializationHelper.ReadXml(attrs, r), false);
                        break;
                    case referenceAttributesTag:
                        // Three guards before reading the nested collection. An empty
                        // referenceAttributes element has no child. Read moves to the first child
                        // node, and IsStartElement skips whitespace and comments and requires a
                        // start tag. Only then is the child element, not the wrapper, passed on.
                        if (reader.IsEmptyElement) continue;
                        if (!reader.Read()) continue;
                        if (!reader.IsStartElement()) continue;

                        XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes, (r, col) => SerializationHelper.ReadXml(col, r));
                        break;
                    case nestedOperationsDescriprorTag:
                        // Each descriptor element yields a fresh descriptor appended in document
                        // order; the enclosing nestedOperations element falls to the default case
                        // and is ignored.
                        var descriptor = new NestedOperationsDescriptor();

                        if (reader.MoveToAttribute(cookieAttributeName))
                        {
                            descriptor.Cookie = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(targetObjectsTypeAttributeName))
                        {
                            descriptor.TargetObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(sourceObjectsTypeAttributeName))
                        {
                            descriptor.SourceObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(displayNameAttributeName))
                        {
                            descriptor.DisplayName = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(operationsCountAttributeName))
                        {
                            // Parses the invariant integer text that XmlConvert.ToString writes,
                            // for example "3" gives 3; non-integer text throws.
                            descriptor.OperationsCount = reader.ReadContentAsInt();
                        }

                        request.NestedOperations.Add(descriptor);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same walk as the provision reader, except that ObjectType is not read, Name is optional
        /// and the deprovision action is parsed.
        /// </summary>
        private static void ReadXml(XmlReader reader, DeprovisionRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                switch (reader.Name)
                {
                    case requestTag:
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
                        if (!reader.MoveToAttribute(deprovisionActionTypeAttributeName)) continue;

                        // Enum.Parse is case-sensitive and also accepts numeric text, so both a
                        // member name and the number that ToString gives for an undefined value
                        // parse back; any other text throws.
                        request.DeprovisionActionType = (DeprovisionAction)Enum.Parse(typeof(DeprovisionAction), reader.ReadContentAsString());
                        break;
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        if (!reader.MoveToAttribute(valueAttributeName)) continue;

                        request.AlternativeNames.Add(reader.ReadContentAsString());
                        break;
                    case qcAttributeCollectionTag:
                        XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => SerializationHelper.ReadXml(attrs, r), false);
                        break;
                    case referenceAttributesTag:
                        if (reader.IsEmptyElement) continue;
                        if (!reader.Read()) continue;
                        if (!reader.IsStartElement()) continue;

                        XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes, (r, col) => SerializationHelper.ReadXml(col, r));
                        break;
                    case nestedOperationsDescriprorTag:
                        var descriptor = new NestedOperationsDescriptor();

                        if (reader.MoveToAttribute(cookieAttributeName))
                        {
                            descriptor.Cookie = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(targetObjectsTypeAttributeName))
                        {
                            descriptor.TargetObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(sourceObjectsTypeAttributeName))
                        {
                            descriptor.SourceObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(displayNameAttributeName))
                        {
                            descriptor.DisplayName = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(operationsCountAttributeName))
                        {
                            descriptor.OperationsCount = reader.ReadContentAsInt();
                        }

                        request.NestedOperations.Add(descriptor);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same walk as the provision reader without ObjectType, matching the update writer, which
        /// never emits it.
        /// </summary>
        private static void ReadXml(XmlReader reader, UpdateRequest request)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;

                switch (reader.Name)
                {
                    case requestTag:
                        if (reader.MoveToAttribute(requestIdAttributeName))
                        {
                            request.RequestId = new Guid(reader.ReadContentAsString());
                        }
                        if (reader.MoveToAttribute(ParentPathAttributeName))
                        {
                            request.ParentPath = reader.ReadContentAsString();
                        }
                        if (!reader.MoveToAttribute(NameAttributeName)) continue;

                        request.Name = reader.ReadContentAsString();
                        break;
                    case alternativeNamesTag:
                        break;
                    case aNameTag:
                        if (!reader.MoveToAttribute(valueAttributeName)) continue;

                        request.AlternativeNames.Add(reader.ReadContentAsString());
                        break;
                    case qcAttributeCollectionTag:
                        XmlTools.ReadInOuterScope(reader, request.Attributes, (r, attrs) => SerializationHelper.ReadXml(attrs, r), false);
                        break;
                    case referenceAttributesTag:
                        if (reader.IsEmptyElement) continue;
                        if (!reader.Read()) continue;
                        if (!reader.IsStartElement()) continue;

                        XmlTools.ReadInOuterScope(reader, request.UpdatedRefAttributes, (r, col) => SerializationHelper.ReadXml(col, r));
                        break;
                    case nestedOperationsDescriprorTag:
                        var descriptor = new NestedOperationsDescriptor();

                        if (reader.MoveToAttribute(cookieAttributeName))
                        {
                            descriptor.Cookie = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(targetObjectsTypeAttributeName))
                        {
                            descriptor.TargetObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(sourceObjectsTypeAttributeName))
                        {
                            descriptor.SourceObjectsType = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(displayNameAttributeName))
                        {
                            descriptor.DisplayName = reader.ReadContentAsString();
                        }
                        if (reader.MoveToAttribute(operationsCountAttributeName))
                        {
                            descriptor.OperationsCount = reader.ReadContentAsInt();
                        }

                        request.NestedOperations.Add(descriptor);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Precondition: request.Type must agree with the runtime class, because the as cast yields
        /// null on a mismatch and the typed writer then dereferences it. UpdateRequest reports
        /// RequestType.Update.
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
        /// Writes one request element holding scalar attributes followed by optional children. Null
        /// Name and ParentPath are omitted, and collections with no items are left out entirely, so
        /// on reading they stay as the new request created them.
        /// </summary>
        private static void WriteXml(XmlWriter writer, ProvisionRequest request)
        {
            writer.WriteStartElement(requestTag);
            // The class name written here is the value ReadXml compares to choose which request
            // type to create.
            writer.WriteAttributeString(requestTypeAttributeName, provisionRequestTypeName);

            // ObjectType is written with no null check, unlike Name and ParentPath.
            writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B")); //string
            writer.WriteAttributeString(ObjectTypeAttributeName, request.ObjectType);

            if (request.Name != null)
            {
                writer.WriteAttributeString(NameAttributeName, request.Name);
            }

            if (request.ParentPath != null)
            {
                writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath);
            }
            // AlternativeNames collection 
            if (request.AlternativeNames.Count > 0)
            {
                // Each alternative name becomes an aName child with a value attribute, which the
                // reader adds back in the same order.
                writer.WriteStartElement(alternativeNamesTag);
                {
                    foreach (var altName in request.AlternativeNames)
                    {
                        writer.WriteStartElement(aNameTag);
                        writer.WriteAttributeString(valueAttributeName, altName);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            //QcAttributeCollection Attributes 
            if (request.Attributes.Count > 0)
            {
                // Written straight into the request element. UpdatedRefAttributes below instead
                // get a referenceAttributes wrapper, which the reader steps inside before reading
                // the collection.
                SerializationHelper.WriteXml(request.Attributes, writer);
            }

            // QcAttributeNameCollection UpdatedRefAttributes
            if (request.UpdatedRefAttributes.Count > 0)
            {
                writer.WriteStartElement(referenceAttributesTag);
                {
                    SerializationHelper.WriteXml(request.UpdatedRefAttributes, writer);
                }
                writer.WriteEndElement();
            }

            // List<NestedOperationsDescriptor> NestedOperations
            if (request.NestedOperations.Count > 0)
            {
                // The nestedOperations wrapper only groups the descriptors; the reader ignores it
                // and picks up each descriptor element on its own.
                writer.WriteStartElement(nestedOperationsTag);

                foreach (var nDesc in request.NestedOperations)
                {
                    writer.WriteStartElement(nestedOperationsDescriprorTag);

                    writer.WriteAttributeString(cookieAttributeName, nDesc.Cookie);
                    writer.WriteAttributeString(targetObjectsTypeAttributeName, nDesc.TargetObjectsType);
                    writer.WriteAttributeString(sourceObjectsTypeAttributeName, nDesc.SourceObjectsType);
                    writer.WriteAttributeString(displayNameAttributeName, nDesc.DisplayName);
                    // XmlConvert gives culture-invariant text, for example 12 becomes "12" and -5
                    // becomes "-5", which ReadContentAsInt parses back.
                    writer.WriteAttributeString(operationsCountAttributeName, XmlConvert.ToString(nDesc.OperationsCount));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Closes the request element opened at the start; every child above is nested inside
            // it.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout as the provision writer, but it adds deprovisionActionType and writes no
        /// ObjectType.
        /// </summary>
        private static void WriteXml(XmlWriter writer, DeprovisionRequest request)
        {
            writer.WriteStartElement(requestTag);
            writer.WriteAttributeString(requestTypeAttributeName, deprovisionRequestTypeName);

            writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B")); //string
            // The enum's ToString form, which the deprovision reader turns back into the value
            // with Enum.Parse.
            writer.WriteAttributeString(deprovisionActionTypeAttributeName, request.DeprovisionActionType.ToString());
            if (request.Name != null)
            {
                writer.WriteAttributeString(NameAttributeName, request.Name);
            }

            if (request.ParentPath != null)
            {
                writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath);
            }
            // AlternativeNames collection 
            if (request.AlternativeNames.Count > 0)
            {
                writer.WriteStartElement(alternativeNamesTag);
                {
                    foreach (var altName in request.AlternativeNames)
                    {
                        writer.WriteStartElement(aNameTag);
                        writer.WriteAttributeString(valueAttributeName, altName);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            //QcAttributeModificationCollection Attributes 
            if (request.Attributes.Count > 0)
            {
                SerializationHelper.WriteXml(request.Attributes, writer);
            }

            // QcAttributeNameCollection UpdatedRefAttributes
            if (request.UpdatedRefAttributes.Count > 0)
            {
                writer.WriteStartElement(referenceAttributesTag);
                {
                    SerializationHelper.WriteXml(request.UpdatedRefAttributes, writer);
                }
                writer.WriteEndElement();
            }

            // List<NestedOperationsDescriptor> NestedOperations
            if (request.NestedOperations.Count > 0)
            {
                writer.WriteStartElement(nestedOperationsTag);

                foreach (var nDesc in request.NestedOperations)
                {
                    writer.WriteStartElement(nestedOperationsDescriprorTag);

                    writer.WriteAttributeString(cookieAttributeName, nDesc.Cookie);
                    writer.WriteAttributeString(targetObjectsTypeAttributeName, nDesc.TargetObjectsType);
                    writer.WriteAttributeString(sourceObjectsTypeAttributeName, nDesc.SourceObjectsType);
                    writer.WriteAttributeString(displayNameAttributeName, nDesc.DisplayName);
                    writer.WriteAttributeString(operationsCountAttributeName, XmlConvert.ToString(nDesc.OperationsCount));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout as the provision writer minus ObjectType, so the update reader has no
        /// ObjectType to restore.
        /// </summary>
        private static void WriteXml(XmlWriter writer, UpdateRequest request)
        {
            writer.WriteStartElement(requestTag);
            writer.WriteAttributeString(requestTypeAttributeName, updateRequestTypeName);

            writer.WriteAttributeString(requestIdAttributeName, request.RequestId.ToString("B")); //string
            if (request.Name != null)
            {
                writer.WriteAttributeString(NameAttributeName, request.Name);
            }

            if (request.ParentPath != null)
            {
                writer.WriteAttributeString(ParentPathAttributeName, request.ParentPath);
            }
            // AlternativeNames collection 
            if (request.AlternativeNames.Count > 0)
            {
                writer.WriteStartElement(alternativeNamesTag);
                {
                    foreach (var altName in request.AlternativeNames)
                    {
                        writer.WriteStartElement(aNameTag);
                        writer.WriteAttributeString(valueAttributeName, altName);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            //QcAttributeModificationCollection Attributes 
            if (request.Attributes.Count > 0)
            {
                SerializationHelper.WriteXml(request.Attributes, writer);
            }

            // QcAttributeNameCollection UpdatedRefAttributes
            if (request.UpdatedRefAttributes.Count > 0)
            {
                writer.WriteStartElement(referenceAttributesTag);
                {
                    // The wrapper element is what the reader's referenceAttributes case expects
                    // before it steps to the first child.
                    SerializationHelper.WriteXml(request.UpdatedRefAttributes, writer);
                }
                writer.WriteEndElement();
            }

            // List<NestedOperationsDescriptor> NestedOperations
            if (request.NestedOperations.Count > 0)
            {
                writer.WriteStartElement(nestedOperationsTag);

                foreach (var nDesc in request.NestedOperations)
                {
                    writer.WriteStartElement(nestedOperationsDescriprorTag);

                    writer.WriteAttributeString(cookieAttributeName, nDesc.Cookie);
                    writer.WriteAttributeString(targetObjectsTypeAttributeName, nDesc.TargetObjectsType);
                    writer.WriteAttributeString(sourceObjectsTypeAttributeName, nDesc.SourceObjectsType);
                    writer.WriteAttributeString(displayNameAttributeName, nDesc.DisplayName);
                    // Each descriptor attribute is written on every descriptor; the reader sets
                    // only those it finds, so the two sides agree on these five names.
                    writer.WriteAttributeString(operationsCountAttributeName, XmlConvert.ToString(nDesc.OperationsCount));

                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Closes the update request element; anything written after this call lies outside the
            // request.
            writer.WriteEndElement();
        }
    }
}
