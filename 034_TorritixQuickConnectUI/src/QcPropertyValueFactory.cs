/*
 * Builds the display value for one property descriptor from a system entry, a provision, update or
 * deprovision request, a reference-attribute operation value, or a sync history run. Each public
 * entry point is an extension method on QcPropertyDescriptor. It switches first on PropertySource
 * or on the request type, then on the property name, and returns the matching QcPropertyValue
 * subclass. Plain fields and history values become QcSingleObjectValuePropertyValue, and
 * attributes become QcAttributePropertyValue. Reference and nested attributes become wrappers that
 * hold the entry or operation. A null result means the property has no value for that input.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    using System;
    using System.Linq;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

#pragma warning disable 1591

    #endregion

    internal static class QcPropertyValueFactory
    {
        #region Public methods.

        /// <summary>
        /// Resolves a descriptor against a system entry. The parent is used only for ParentObject
        /// descriptors, and loadedRefAttrs only for Attribute descriptors. Any source without a
        /// case here, such as NestedOperations, gives null.
        /// </summary>
        public static QcPropertyValue GetPropertyValueForSystemEntry(
            this QcPropertyDescriptor propertyDescriptor,
            SystemEntry systemEntry,
            QcAttributeNameCollection loadedRefAttrs,
            SystemEntry parent)
        {
            if (systemEntry == null)
            {
                return null;
            }

            switch (propertyDescriptor.PropertySource)
            {
                case QcPropertySource.Property:
                    return GetPropertyValueForSystemEntryProperty(propertyDescriptor, systemEntry);

                case QcPropertySource.Attribute:
                    // A name listed in loadedRefAttrs returns a reference wrapper around the whole
                    // entry instead of reading that attribute's values. Because this check comes
                    // first, such an attribute is never read as plain values here. A null
                    // loadedRefAttrs skips the check.
                    if (loadedRefAttrs != null && loadedRefAttrs.Contains(propertyDescriptor.PropertyName))
                    {
                        return new QcRefAttrValuePropertyValue(systemEntry);
                    }

                    return GetPropertyValueForSystemEntryAttribute(propertyDescriptor, systemEntry);

                // A ParentObject descriptor with no parent breaks out of the switch and gives
                // null.
                case QcPropertySource.ParentObject:
                    if (parent != null)
                    {
                        return new QcParentObjectPropertyValue(parent);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Resolves a descriptor against a request. The request is converted by its Type to the
        /// matching request class, so the overload for that class runs. requestOperation is only
        /// passed through, to be wrapped in reference or nested-operation values.
        /// </summary>
        public static QcPropertyValue GetPropertyValueForOperationRequest(
            this QcPropertyDescriptor propertyDescriptor,
            Request request,
            IOperation requestOperation)
        {
            if (request == null)
            {
                return null;
            }

            switch (request.Type)
            {
                case RequestType.Provision:
                    return GetPropertyValueForRequest(propertyDescriptor, request.AsProvisionRequest(), requestOperation);

                case RequestType.Update:
                    return GetPropertyValueForRequest(propertyDescriptor, request.AsUpdateRequest(), requestOperation);

                case RequestType.Deprovision:
                    return GetPropertyValueForRequest(propertyDescriptor, request.AsDeprovisionRequest(), requestOperation);

                // A request type other than these three throws InvalidOperationException. An
                // unknown source or name, by contrast, gives null.
                default:
                    throw new InvalidOperationException("unknown request type!");
            }
        }

        /// <summary>
        /// Resolves a descriptor against one value of a reference-attribute operation. An Attribute
        /// descriptor named "Operation" gives the value's AttributeOperation as a single value.
        /// Other sources are answered from the value's ValueSystemEntry, using the same
        /// loadedRefAttrs and parent.
        /// </summary>
        public static QcPropertyValue GetPropertyValueForRefAttrOperationValue(
            this QcPropertyDescriptor propertyDescriptor,
            IRefAttributeOperationValue refAttrValue,
            QcAttributeNameCollection loadedRefAttrs,
            SystemEntry parent)
        {
            if (refAttrValue == null)
            {
                return null;
            }

            switch (propertyDescriptor.PropertySource)
            {
                case QcPropertySource.Attribute:
                    switch (propertyDescriptor.PropertyName)
                    {
                        case "Operation":
                            return new QcSingleObjectValuePropertyValue(refAttrValue.AttributeOperation);
                    }

                    // Attribute names other than "Operation" are not looked up on
                    // ValueSystemEntry; they fall through to null.
                    break;

                default:
                    return GetPropertyValueForSystemEntry(propertyDescriptor, refAttrValue.ValueSystemEntry, loadedRefAttrs, parent);
            }

            return null;
        }

        /// <summary>
        /// Maps a history run to one display value by property name. Names shared by all runs are
        /// read first. A second switch on RunType adds the names specific to that run type, so
        /// "Scheduled" asked of a workflow-step run gives null.
        /// </summary>
        public static QcPropertyValue GetPropertyValueForHistoryRun(this QcPropertyDescriptor propertyDescriptor, ISyncHistoryRun historyRun)
        {
            object propertyValue = null;

            switch (propertyDescriptor.PropertyName)
            {
                case "Quick Connect Service":
                    propertyValue = historyRun.ServiceName;
                    break;

                case "Started":
                    // Start and end times use the "g" pattern, which is the current culture's
                    // short date plus short time.
                    propertyValue = historyRun.StartTime.ToString("g");
                    break;

                case "Finished":
                    propertyValue = historyRun.EndTime.ToString("g");
                    break;

                case "Status":
                    propertyValue = historyRun.Status;
                    break;
            }

            switch (historyRun.RunType)
            {
                case SyncHistoryRunType.WorkflowStepRun:
                    switch (propertyDescriptor.PropertyName)
                    {
                        case "Workflow name":
                            propertyValue = historyRun.RunName;
                            break;
                    }

                    break;

                case SyncHistoryRunType.MappingRun:
                    IMappingSyncHistoryRun mappingHistoryEntry = historyRun as IMappingSyncHistoryRun;

                    switch (propertyDescriptor.PropertyName)
                    {
                        case "Scheduled":
                            // IsScheduled is boxed as a bool, so it is never null here and shows
                            // as "True" or "False" through ToString.
                            propertyValue = mappingHistoryEntry.IsScheduled;
                            break;

                        // The two connection sides share one label, told apart by a leading space.
                        // "Connection name:" reads Connection1Id and " Connection name:" reads
                        // Connection2Id. The object-type pair below works the same way.
                        case "Connection name:":
                            propertyValue = mappingHistoryEntry.ConnectionName(mappingHistoryEntry.Connection1Id);
                            break;

                        case " Connection name:":
                            propertyValue = mappingHistoryEntry.ConnectionName(mappingHistoryEntry.Connection2Id);
                            break;

                        case "Object type:":
                            propertyValue = mappingHistoryEntry.ObjectType(mappingHistoryEntry.Connection1Id);
                            break;

                        case " Object type:":
                            propertyValue = mappingHistoryEntry.ObjectType(mappingHistoryEntry.Connection2Id);
                            break;

                        case "Operation":
                            propertyValue = mappingHistoryEntry.IsUnmappingRun ? "Unmapping" : "Mapping";
                            break;
                    }

                    break;
            }

            // Null covers both a name that matched no case and a matched member that returned
            // null.
            if (propertyValue == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(propertyValue);
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Reads a Property-source descriptor against a system entry. Only Name, ObjectType and
        /// ParentPath are recognised. A null value for one of them is treated the same as an
        /// unknown name.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForSystemEntryProperty(
            this QcPropertyDescriptor propertyDescriptor,
            SystemEntry systemEntry)
        {
            string value = null;
            switch (propertyDescriptor.PropertyName)
            {
                case "Name":
                    value = systemEntry.Name;
                    break;

                case "ObjectType":
                    value = systemEntry.ObjectType;
                    break;

                case "ParentPath":
                    value = systemEntry.ParentPath;
                    break;
            }

            if (value == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(value);
        }

        private static QcPropertyValue GetPropertyValueForSystemEntryAttribute(
            this QcPropertyDescriptor propertyDescriptor,
            SystemEntry systemEntry)
        {
            return GetPropertyValueForAttribute(propertyDescriptor, systemEntry.Attributes);
        }

        /// <summary>
        /// The three GetPropertyValueForRequest overloads follow the same steps for their request
        /// class. An attribute named in UpdatedRefAttributes is returned as a reference wrapper
        /// around requestOperation, checked before the attributes are read. Otherwise the attribute
        /// is read by name. A NestedOperations descriptor takes the descriptor whose Cookie equals
        /// the property name ignoring case, so "Members" matches the cookie "members".
        /// </summary>
        private static QcPropertyValue GetPropertyValueForRequest(
            this QcPropertyDescriptor propertyDescriptor,
            ProvisionRequest request,
            IOperation requestOperation)
        {
            switch (propertyDescriptor.PropertySource)
            {
                case QcPropertySource.Property:
                    return GetPropertyValueForRequestProperty(propertyDescriptor, request);

                case QcPropertySource.Attribute:
                    if (request.UpdatedRefAttributes.Contains(propertyDescriptor.PropertyName))
                    {
                        return new QcRefOperationValuePropertyValue(requestOperation);
                    }

                    return GetPropertyValueForAttribute(propertyDescriptor, request.Attributes);

                case QcPropertySource.NestedOperations:
                    // FirstOrDefault keeps only the first match, so when two cookies differ only
                    // in case, the earlier one wins.
                    NestedOperationsDescriptor nestedOperationsDescriptor = request.NestedOperations
                        .Where(descr => descr.Cookie.Equals(propertyDescriptor.PropertyName, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    if (nestedOperationsDescriptor != null)
                    {
                        return new QcNestedOperationsPropertyValue(requestOperation, nestedOperationsDescriptor);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Same steps as the ProvisionRequest overload, applied to an UpdateRequest.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForRequest(
            this QcPropertyDescriptor propertyDescriptor,
            UpdateRequest request,
            IOperation requestOperation)
        {
            switch (propertyDescriptor.PropertySource)
            {
                case QcPropertySource.Property:
                    return GetPropertyValueForRequestProperty(propertyDescriptor, request);

                case QcPropertySource.Attribute:
                    if (request.UpdatedRefAttributes.Contains(propertyDescriptor.PropertyName))
                    {
                        return new QcRefOperationValuePropertyValue(requestOperation);
                    }

                    return GetPropertyValueForAttribute(propertyDescriptor, request.Attributes);

                case QcPropertySource.NestedOperations:
                    NestedOperationsDescriptor nestedOperationsDescriptor = request.NestedOperations
                        .Where(descr => descr.Cookie.Equals(propertyDescriptor.PropertyName, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    if (nestedOperationsDescriptor != null)
                    {
                        return new QcNestedOperationsPropertyValue(requestOperation, nestedOperationsDescriptor);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// Same steps again, applied to a DeprovisionRequest.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForRequest(
            this QcPropertyDescriptor propertyDescriptor,
            DeprovisionRequest request,
            IOperation requestOperation)
        {
            switch (propertyDescriptor.PropertySource)
            {
                case QcPropertySource.Property:
                    return GetPropertyValueForRequestProperty(propertyDescriptor, request);

                case QcPropertySource.Attribute:
                    if (request.UpdatedRefAttributes.Contains(propertyDescriptor.PropertyName))
                    {
                        return new QcRefOperationValuePropertyValue(requestOperation);
                    }

                    return GetPropertyValueForAttribute(propertyDescriptor, request.Attributes);

                case QcPropertySource.NestedOperations:
                    NestedOperationsDescriptor nestedOperationsDescriptor = request.NestedOperations
                        .Where(descr => descr.Cookie.Equals(propertyDescriptor.PropertyName, StringComparison.OrdinalIgnoreCase))
                        .FirstOrDefault();

                    if (nestedOperationsDescriptor != null)
                    {
                        return new QcNestedOperationsPropertyValue(requestOperation, nestedOperationsDescriptor);
                    }

                    break;
            }

            return null;
        }

        /// <summary>
        /// A provision request exposes Name, ObjectType and ParentPath. The update and deprovision
        /// overloads below expose only Name and ParentPath, so "ObjectType" gives null for them.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForRequestProperty(
            this QcPropertyDescriptor propertyDescriptor,
            ProvisionRequest request)
        {
            string value = null;
            switch (propertyDescriptor.PropertyName)
            {
                case "Name":
                    value = request.Name;
                    break;

                case "ObjectType":
                    value = request.ObjectType;
                    break;

                case "ParentPath":
                    value = request.ParentPath;
                    break;
            }

            if (value == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(value);
        }

        private static QcPropertyValue GetPropertyValueForRequestProperty(
            this QcPropertyDescriptor propertyDescriptor,
            UpdateRequest request)
        {
            string value = null;
            switch (propertyDescriptor.PropertyName)
            {
                case "Name":
                    value = request.Name;
                    break;

                case "ParentPath":
                    value = request.ParentPath;
                    break;
            }

            if (value == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(value);
        }

        private static QcPropertyValue GetPropertyValueForRequestProperty(
            this QcPropertyDescriptor propertyDescriptor,
            DeprovisionRequest request)
        {
            string value = null;
            switch (propertyDescriptor.PropertyName)
            {
                case "Name":
                    value = request.Name;
                    break;

                case "ParentPath":
                    value = request.ParentPath;
                    break;
            }

            if (value == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(value);
        }

        /// <summary>
        /// Reads the same three names from a ProvisionRequest as the matching
        /// GetPropertyValueForRequestProperty overload does.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForWorkflowHistoryProperty(
            this QcPropertyDescriptor propertyDescriptor,
            ProvisionRequest request)
        {
            string value = null;
            switch (propertyDescriptor.PropertyName)
            {
                case "Name":
                    value = request.Name;
                    break;

                case "ObjectType":
                    value = request.ObjectType;
                    break;

                case "ParentPath":
                    value = request.ParentPath;
                    break;
            }

            if (value == null)
            {
                return null;
            }

            return new QcSingleObjectValuePropertyValue(value);
        }

        /// <summary>
        /// Plain attributes are always wrapped with Replace, so a one-valued attribute read this
        /// way is not multivalued.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForAttribute(
            this QcPropertyDescriptor propertyDescriptor,
            QcAttributeCollection attributeCollection)
        {
            QcAttribute attribute = attributeCollection[propertyDescriptor.PropertyName];
            if (attribute != null)
            {
                return new QcAttributePropertyValue(attribute, QcAttributeOperation.Replace);
            }

            return null;
        }

        /// <summary>
        /// A modification keeps its own Operation, which QcAttributePropertyValue then uses for
        /// IsMultivalued.
        /// </summary>
        private static QcPropertyValue GetPropertyValueForAttribute(
            this QcPropertyDescriptor propertyDescriptor,
            QcAttributeModificationCollection attributeCollection)
        {
            QcAttributeModification attributeModification = attributeCollection[propertyDescriptor.PropertyName];
            if (attributeModification != null)
            {
                return new QcAttributePropertyValue(attributeModification, attributeModification.Operation);
            }

            return null;
        }

        #endregion

#pragma warning restore 1591
    }
}
