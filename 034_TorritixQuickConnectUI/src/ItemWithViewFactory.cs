/*
 * Builds displayable items for entries, operations, operation results and sync history runs from a
 * list of property descriptors. Each public extension method pairs the item with a callback that
 * turns one descriptor into a QcPropertyView or null; a private builder runs that callback for
 * every descriptor in list order, drops nulls, and wraps the remaining views with the item in
 * ItemWithView, OperationItemWithView or SyncHistoryItemWithView. Values come from
 * QcPropertyValueFactory; this class decides which object and request feed it and whether one or
 * two values go into a view. Source-side operation views read SourceObject with BackSyncRequest,
 * target-side views TargetObject with OperationRequest.
 */
namespace Torritix.QuickConnect.UI
{
    using System;
    using System.Collections.Generic;
    
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    internal static class ItemWithViewFactory
    {
        #region Public Methods

        /// <summary>
        /// The optional loadedRefAttrs and parent are captured by the lambda and passed to the
        /// value factory for every descriptor; left out, they reach it as null.
        /// </summary>
        public static IItemWithView<SystemEntry> CreateSystemEntryView(this IList<QcPropertyDescriptor> propertyDescriptors, SystemEntry entry, QcAttributeNameCollection loadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateItemView(propertyDescriptors, entry, (descriptor, se) => GetPropertyViewForSystemEntry(descriptor, se, loadedRefAttrs, parent));
        }

        public static IItemWithView<IRefAttributeOperationValue> CreateRefAttrOperationValueView(this IList<QcPropertyDescriptor> propertyDescriptors, IRefAttributeOperationValue refAttrValue, QcAttributeNameCollection loadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateItemView(propertyDescriptors, refAttrValue, (descriptor, r) => GetPropertyViewForRefAttrOperationValue(descriptor, r, loadedRefAttrs, parent));
        }

        /// <summary>
        /// Passing true makes every descriptor read the operation's SourceObject and
        /// BackSyncRequest; the target-side method below passes false to read TargetObject and
        /// OperationRequest instead.
        /// </summary>
        public static IItemWithView<IOperation> CreateOperationSourceSideView(this IList<QcPropertyDescriptor> propertyDescriptors, IOperation operation, QcAttributeNameCollection sourceLoadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateItemView(propertyDescriptors, operation, (descriptor, op) => GetPropertyViewForOperation(descriptor, op, true, sourceLoadedRefAttrs, parent));
        }

        public static IItemWithView<IOperation> CreateOperationTargetSideView(this IList<QcPropertyDescriptor> propertyDescriptors, IOperation operation, QcAttributeNameCollection targetLoadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateItemView(propertyDescriptors, operation, (descriptor, op) => GetPropertyViewForOperation(descriptor, op, false, targetLoadedRefAttrs, parent));
        }

        /// <summary>
        /// Result views go through CreateOperationResultView, so a few custom descriptors are
        /// answered from the result itself before the side-specific operation lambda is applied to
        /// opResult.Operation.
        /// </summary>
        public static IItemWithView<IOperationResult> CreateOperationResultSourceSideView(this IList<QcPropertyDescriptor> propertyDescriptors, IOperationResult opResult, QcAttributeNameCollection sourceLoadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateOperationResultView<IOperationResult, IOperation>(propertyDescriptors, opResult, (descriptor, op) => GetPropertyViewForOperation(descriptor, op, true, sourceLoadedRefAttrs, parent));
        }

        public static IItemWithView<IOperationResult> CreateOperationResultTargetSideView(this IList<QcPropertyDescriptor> propertyDescriptors, IOperationResult opResult, QcAttributeNameCollection targetLoadedRefAttrs = null, SystemEntry parent = null)
        {
            return CreateOperationResultView<IOperationResult, IOperation>(propertyDescriptors, opResult, (descriptor, op) => GetPropertyViewForOperation(descriptor, op, false, targetLoadedRefAttrs, parent));
        }

        /// <summary>
        /// op.Object is indexed by connectionIdViewSide to choose which connection's entry supplies
        /// the values; loaded reference attributes and parent are passed as null.
        /// </summary>
        public static IItemWithView<IMappingOperation> CreateMappingOperationView(this IList<QcPropertyDescriptor> propertyDescriptors, IMappingOperation operation, Guid connectionIdViewSide)
        {
            return CreateItemView(propertyDescriptors, operation, (descriptor, op) => GetPropertyViewForSystemEntry(descriptor, op.Object[connectionIdViewSide], null, null));
        }

        public static IItemWithView<IMappingOperationResult> CreateMappingOperationResultView(this IList<QcPropertyDescriptor> propertyDescriptors, IMappingOperationResult opResult, Guid connectionIdViewSide)
        {
            return CreateOperationResultView<IMappingOperationResult, IMappingOperation>(propertyDescriptors, opResult, (descriptor, op) => GetPropertyViewForSystemEntry(descriptor, op.Object[connectionIdViewSide], null, null));
        }

        /// <summary>
        /// Both CreateHistoryRunView overloads build through CreateSyncHistoryItemView, so multiple
        /// descriptors are expanded into their inner descriptors, and both run types are handed to
        /// the same ISyncHistoryRun-based view method.
        /// </summary>
        public static IItemWithView<IWorkflowSyncHistoryRun> CreateHistoryRunView(this IList<QcPropertyDescriptor> propertyDescriptors, IWorkflowSyncHistoryRun historyRun)
        {
            return CreateSyncHistoryItemView(propertyDescriptors, historyRun, (descriptor, run) => GetPropertyViewForHistoryRun(descriptor, run));
        }

        public static IItemWithView<IMappingSyncHistoryRun> CreateHistoryRunView(this IList<QcPropertyDescriptor> propertyDescriptors, IMappingSyncHistoryRun historyRun)
        {
            return CreateSyncHistoryItemView(propertyDescriptors, historyRun, (descriptor, run) => GetPropertyViewForHistoryRun(descriptor, run));
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// The result holds at most one view per descriptor, in descriptor order; an empty
        /// descriptor list wraps the item with an empty collection.
        /// </summary>
        private static IItemWithView<TItem> CreateItemView<TItem>(this IList<QcPropertyDescriptor> propertyDescriptors, TItem item, Func<QcPropertyDescriptor, TItem, QcPropertyView> propertyViewCreator)
        {
            var propertyViewsCollection = new QcPropertyViewCollection();

            foreach (var desc in propertyDescriptors)
            {
                var view = propertyViewCreator(desc, item);
                if (view != null)
                {
                    propertyViewsCollection.Add(view);
                }
            }

            return new ItemWithView<TItem>(propertyViewsCollection, item);
        }

        /// <summary>
        /// The constraint lets the builder reach the typed Operation of a result, so one method
        /// serves IOperationResult with IOperation and IMappingOperationResult with
        /// IMappingOperation.
        /// </summary>
        private static IItemWithView<TOperationResult> CreateOperationResultView<TOperationResult, TOperation>(this IList<QcPropertyDescriptor> propertyDescriptors, TOperationResult opResult, Func<QcPropertyDescriptor, TOperation, QcPropertyView> operationPropertyViewCreator) where TOperationResult : IOperationResult<TOperation>
        {
            var propertyViewsCollection = new QcPropertyViewCollection();

            foreach (var desc in propertyDescriptors)
            {
                var view = desc.GetPropertyViewForOperationResult(opResult, operationPropertyViewCreator);
                if (view != null)
                {
                    propertyViewsCollection.Add(view);
                }
            }
            return new OperationItemWithView<TOperationResult>(propertyViewsCollection, opResult);
        }

        /// <summary>
        /// Expands a MultiplePropertyDescriptor one level into its inner descriptors and makes no
        /// view for the multiple descriptor itself. For descriptors [A, M{B, C}, D] the views come
        /// from A, B, C and D in that order, minus any that return null; an inner descriptor that
        /// is itself multiple goes to the callback as is.
        /// </summary>
        private static IItemWithView<TItem> CreateSyncHistoryItemView<TItem>(this IList<QcPropertyDescriptor> propertyDescriptors, TItem item, Func<QcPropertyDescriptor, TItem, QcPropertyView> propertyViewCreator) 
        {
            var propertyViewsCollection = new QcPropertyViewCollection();

            foreach (var desc in propertyDescriptors)
            {
                var multipleDescriptor = desc as MultiplePropertyDescriptor;
                if (multipleDescriptor != null)
                {
                    foreach (var innerDescriptor in multipleDescriptor.InnerDescriptors)
                    {
                        var innerView = propertyViewCreator(innerDescriptor, item);
                        if (innerView != null)
                        {
                            propertyViewsCollection.Add(innerView);
                        }
                    }
                    // Skipping the rest of the loop body keeps the multiple descriptor from also
                    // being handed to the callback.
                    continue;
                }
                var view = propertyViewCreator(desc, item);
                if (view != null)
                {
                    propertyViewsCollection.Add(view);
                }
            }

            return new SyncHistoryItemWithView<TItem>(propertyViewsCollection, item);
        }

        /// <summary>
        /// A null value from the factory yields no view, and the builders skip null views, so the
        /// property is absent from this item.
        /// </summary>
        private static QcPropertyView GetPropertyViewForSystemEntry(this QcPropertyDescriptor propertyDescriptor, SystemEntry systemEntry, QcAttributeNameCollection loadedRefAttrs, SystemEntry parent)
        {
            var propertyValueToDisplay = QcPropertyValueFactory.GetPropertyValueForSystemEntry(propertyDescriptor, systemEntry, loadedRefAttrs, parent);
            if (propertyValueToDisplay == null)
                return null;
            
            var propertyView = new QcPropertyView(propertyDescriptor, propertyValueToDisplay);
            return propertyView;
        }

        private static QcPropertyView GetPropertyViewForRefAttrOperationValue(this QcPropertyDescriptor propertyDescriptor, IRefAttributeOperationValue refAttrValue, QcAttributeNameCollection loadedRefAttrs, SystemEntry parent)
        {
            var propertyValueToDisplay = QcPropertyValueFactory.GetPropertyValueForRefAttrOperationValue(propertyDescriptor, refAttrValue, loadedRefAttrs, parent);
            if (propertyValueToDisplay == null)
                return null;

            var propertyView = new QcPropertyView(propertyDescriptor, propertyValueToDisplay);
            return propertyView;
        }

        /// <summary>
        /// The custom "Operation" property is answered from the operation type before any side is
        /// chosen, so source and target views show the same label, such as "Update" for
        /// OperationType.Updating.
        /// </summary>
        private static QcPropertyView GetPropertyViewForOperation(this QcPropertyDescriptor propertyDescriptor, IOperation operation, bool isSourceSideView, QcAttributeNameCollection loadedRefAttrs, SystemEntry parent)
        {
            // special case.
            if (propertyDescriptor.PropertySource == QcPropertySource.CustomProperty
                && propertyDescriptor.PropertyName == "Operation")
            {
                var propertyViewForOperationType = new QcPropertyView(propertyDescriptor, new QcSingleObjectValuePropertyValue(GetOperationTypeStringRepresentation(operation.Type)));
                return propertyViewForOperationType;
            }

            // a target object case:
            if (!isSourceSideView)
            {
                return propertyDescriptor.GetPropertyViewForOperation(operation.TargetObject, operation.OperationRequest, operation, loadedRefAttrs, parent);
            }

            // a source object case:
            return propertyDescriptor.GetPropertyViewForOperation(operation.SourceObject, operation.BackSyncRequest, operation, loadedRefAttrs, parent);
        }

        /// <summary>
        /// Combines the value carried by the request with the value read from the side's entry; on
        /// the source side targetObject holds SourceObject and request holds BackSyncRequest. Both
        /// values null gives no view; a null entry gives a one-value view holding only the request
        /// value; otherwise the view gets the entry value first and the request value second, and
        /// the request value may be null there.
        /// </summary>
        private static QcPropertyView GetPropertyViewForOperation(this QcPropertyDescriptor propertyDescriptor, SystemEntry targetObject, Request request, IOperation operation, QcAttributeNameCollection loadedRefAttrs, SystemEntry parent)
        {
            var currentValue = QcPropertyValueFactory.GetPropertyValueForOperationRequest(propertyDescriptor, request, operation);
            var targetObjectValue = QcPropertyValueFactory.GetPropertyValueForSystemEntry(propertyDescriptor, targetObject, loadedRefAttrs, parent);

            if (currentValue == null && targetObjectValue == null)
                return null;

            if (targetObject == null)
                return new QcPropertyView(propertyDescriptor, currentValue);

            return new QcPropertyView(propertyDescriptor, targetObjectValue, currentValue);
        }

        /// <summary>
        /// Custom properties named "Completed" and "Quick Connect Service" come from the result's
        /// OperationTime and ServiceName; every other descriptor, including other custom names, is
        /// delegated to the callback with opResult.Operation.
        /// </summary>
        private static QcPropertyView GetPropertyViewForOperationResult<TOperation>(this QcPropertyDescriptor propertyDescriptor, IOperationResult<TOperation> opResult, Func<QcPropertyDescriptor, TOperation, QcPropertyView> operationPropertyViewCreator)
        {
            if (propertyDescriptor.PropertySource == QcPropertySource.CustomProperty)
            {
                switch (propertyDescriptor.PropertyName)
                {
                    case "Completed":
                        return new QcPropertyView(propertyDescriptor, new QcSingleObjectValuePropertyValue(opResult.OperationTime));
                    case "Quick Connect Service":
                        return new QcPropertyView(propertyDescriptor, new QcSingleObjectValuePropertyValue(opResult.ServiceName));
                }
            }
            else if (propertyDescriptor.PropertySource == QcPropertySource.CustomProperty)
            {
                switch (propertyDescriptor.PropertyName)
                {
                    case "Status":
                        return new QcPropertyView(propertyDescriptor, new QcSingleObjectValuePropertyValue(opResult.IsFailed));
                }
            }

            return operationPropertyViewCreator(propertyDescriptor, opResult.Operation);
        }

        /// <summary>
        /// Same null-skipping pattern as the entry view, fed by the factory's history-run lookup.
        /// </summary>
        private static QcPropertyView GetPropertyViewForHistoryRun(this QcPropertyDescriptor propertyDescriptor, ISyncHistoryRun historyValue)
        {
            var propertyValueToDisplay = QcPropertyValueFactory.GetPropertyValueForHistoryRun(propertyDescriptor, historyValue);
            if (propertyValueToDisplay == null)
                return null;

            var propertyView = new QcPropertyView(propertyDescriptor, propertyValueToDisplay);
            return propertyView;
        }

        /// <summary>
        /// The four listed types map to fixed display labels; any other value falls back to the
        /// enum member's name from ToString, so every OperationType still gets a label.
        /// </summary>
        private static string GetOperationTypeStringRepresentation(OperationType opType)
        {
            switch (opType)
            {
                case OperationType.Provisioning:
                    return "Provision";
                case OperationType.Updating:
                    return "Update";
                case OperationType.Deprovisioning:
                    return "Deprovision";
                case OperationType.PasswordSynchronization:
                    return "Sync passwords";
                default:
                    return opType.ToString();
            }
        }

        #endregion Private Methods
    }
}
