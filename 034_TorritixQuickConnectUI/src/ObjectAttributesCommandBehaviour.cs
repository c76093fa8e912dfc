using System;
using System.Windows;
using System.Windows.Input;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UI.UICommon.Commands;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Encapsulates commands for attributes and their values available on ObjectAttributesControl.
    /// </summary>
    internal class ObjectAttributesCommandBehaviour
    {
        #region Private Fields

        /// <summary>
        /// Built in the constructor because they need the provider; the two multivalued behaviours
        /// need nothing and are shared.
        /// </summary>
        private readonly IAttributeCommandBehavior viewDetailsBehavior;
        private readonly IAttributeCommandBehavior viewOldDetailsBehavior;

        /// <summary>
        /// Static fields are set before any instance constructor runs, so these initializers see
        /// the instances declared further down. Every ObjectAttributesCommandBehaviour shares the
        /// same two objects, which hold no state.
        /// </summary>
        private readonly IAttributeCommandBehavior moreNewValuesBehavior = MultivaluedNewValuesBehaviorInstance;
        private readonly IAttributeCommandBehavior moreOldValuesBehavior = MultivaluedOldValuesBehaviorInstance;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectAttributesCommandBehaviour"/> class.
        /// </summary>
        /// <param name="elementToAttachBehaviour">Element which should execute the commands.</param>
        /// <param name="refAttrValueProvider">Factory object for all known DialogPages that might be created by commands.</param>
        public ObjectAttributesCommandBehaviour(UIElement elementToAttachBehaviour,
            IRefAttrValuesProvider refAttrValueProvider)
        {
            // The bindings are added to the given element, so these commands are handled only when
            // raised on it or routed up through it. The handlers refer to this instance, which
            // therefore lives as long as the element keeps its CommandBindings.
            elementToAttachBehaviour.CommandBindings.Add(new CommandBinding(ObjectAttributesCommands.ViewDetailsCommand,
                this.ExecuteViewDetailsCommand));
            elementToAttachBehaviour.CommandBindings.Add(new CommandBinding(ObjectAttributesCommands.ViewOldDetailsCommand,
                this.ExecuteViewOldDetailsCommand));

            // The new and old variants differ only in which value of the attribute they read:
            // ResultValue or OldValue.
            elementToAttachBehaviour.CommandBindings.Add(new CommandBinding(ObjectAttributesCommands.MoreNewValuesCommand,
                this.ExecuteMoreNewValuesCommand));
            elementToAttachBehaviour.CommandBindings.Add(new CommandBinding(ObjectAttributesCommands.MoreOldValuesCommand,
                this.ExecuteMoreOldValuesCommand));

            // refAttrValueProvider is not checked here; a null provider only shows up when a
            // reference command runs.
            viewDetailsBehavior = new ReferenceNewValuesBehavior(refAttrValueProvider);
            viewOldDetailsBehavior = new ReferenceOldValuesBehavior(refAttrValueProvider);
        }

        #endregion Public Constructors

        #region Private and Internal Methods

        #region Command Handlers

        private void ExecuteViewDetailsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(sender, e, this.viewDetailsBehavior);
        }

        private void ExecuteViewOldDetailsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(sender, e, this.viewOldDetailsBehavior);
        }

        private void ExecuteMoreNewValuesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(sender, e, this.moreNewValuesBehavior);
        }

        private void ExecuteMoreOldValuesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.ExecuteCommand(sender, e, this.moreOldValuesBehavior);
        }

        private static readonly IAttributeCommandBehavior MultivaluedNewValuesBehaviorInstance =
            new MultivaluedNewValuesBehavior();

        private static readonly IAttributeCommandBehavior MultivaluedOldValuesBehaviorInstance =
            new MultivaluedOldValuesBehavior();

        /// <summary>
        /// Delegates implementation of cmmand to <see cref="IAttributeCommandBehavior" /> instance.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Contains all information necessary to proceed the command.</param>
        /// <param name="behavior">Encapsulated command behavior object.</param>
        private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e, IAttributeCommandBehavior behavior)
        {
            // A command is ignored unless its parameter is a QcPropertyView and it was raised by
            // an ObjectAttributesControl. OriginalSource is the element that raised the command,
            // not the element the binding is on.
            if (e.Parameter is QcPropertyView && e.OriginalSource is ObjectAttributesControl)
            {
                var dialogToShow = behavior.CreateDialogToShow(
                    (QcPropertyView)e.Parameter,
                    (ObjectAttributesControl)e.OriginalSource);

                // A null result means the behaviour found no value it could show, and then no
                // dialog opens.
                if (dialogToShow != null)
                {
                    CommonDialog.ShowDialog(dialogToShow);
                }
            }
        }

        #endregion Command Handlers

        /// <summary>
        /// Defines interface of delegated command behavior of <see cref="ObjectAttributesControl"/> control.
        /// </summary>
        private interface IAttributeCommandBehavior
        {
            /// <summary>
            /// Executes command and returns a dialog that can be shown.
            /// </summary>
            /// <param name="attribute">Attribute or property for which the dialog is to create and show.</param>
            /// <param name="hostControl">The control that delegates its command to this instance.</param>
            /// <returns>
            /// Desired dialog page to show; or null.
            /// </returns>
            /// <remarks>
            /// Dialog returned by this method is further represented by <see cref="CommonDialog"/>.
            /// This methodology allows us to operate with dialogs in "modal" and "modeless" probably in the same way.
            /// </remarks>
            DialogPage CreateDialogToShow(QcPropertyView attribute, ObjectAttributesControl hostControl);
        }

        /// <summary>
        /// Represents the behavior of command to show new values of multivalued attributes.
        /// </summary>
        private class MultivaluedNewValuesBehavior : IAttributeCommandBehavior
        {
            /// <summary>
            /// Executes command and returns a dialog that can be shown.
            /// </summary>
            /// <param name="attribute">Attribute or property for which the dialog is to create and show.</param>
            /// <param name="hostControl">The control that delegates its command to this instance.</param>
            /// <returns>
            /// Desired dialog page to show; or null.
            /// </returns>
            /// <remarks>
            /// Dialog returned by this method is further represented by <see cref="CommonDialog"/>.
            /// This methodology allows us to operate with dialogs in "modal" and "modeless" probably in the same way.
            /// </remarks>
            public DialogPage CreateDialogToShow(QcPropertyView attribute, ObjectAttributesControl hostControl)
            {
                // Only a QcAttributePropertyValue opens the list dialog. Any other value, null
                // included, returns null and nothing is shown.
                var multivaluedValue = attribute.ResultValue as QcAttributePropertyValue;
                if (multivaluedValue != null)
                {
                    // This dialog takes the host's ConnectorId, while the reference behaviours
                    // pass its ConnectionId.
                    return new RunHistoryMultivaluedDialog(
                        attribute.PropertyDescriptor.PropertyName,
                        multivaluedValue.AttributeOperation,
                        multivaluedValue.AllValues,
                        hostControl.ConnectorId);
                }

                return null;
            }
        }

        /// <summary>
        /// Represents the behavior of command to show old values of multivalued attributes.
        /// </summary>
        private class MultivaluedOldValuesBehavior : IAttributeCommandBehavior
        {
            /// <summary>
            /// Executes command and returns a dialog that can be shown.
            /// </summary>
            /// <param name="attribute">Attribute or property for which the dialog is to create and show.</param>
            /// <param name="hostControl">The control that delegates its command to this instance.</param>
            /// <returns>
            /// Desired dialog page to show; or null.
            /// </returns>
            /// <remarks>
            /// Dialog returned by this method is further represented by <see cref="CommonDialog"/>.
            /// This methodology allows us to operate with dialogs in "modal" and "modeless" probably in the same way.
            /// </remarks>
            public DialogPage CreateDialogToShow(QcPropertyView attribute, ObjectAttributesControl hostControl)
            {
                // Same as the new-values variant, but reads OldValue.
                var multivaluedValue = attribute.OldValue as QcAttributePropertyValue;
                if (multivaluedValue != null)
                {
                    return new RunHistoryMultivaluedDialog(
                        attribute.PropertyDescriptor.PropertyName,
                        multivaluedValue.AttributeOperation,
                        multivaluedValue.AllValues,
                        hostControl.ConnectorId);
                }

                return null;
            }
        }

        /// <summary>
        /// Represents the behavior of command to view reference(s) to attribute values.
        /// An attribute value whose type is <see cref="QcRefAttrValuePropertyValue"/>.
        /// </summary>
        private class ReferenceNewValuesBehavior : IAttributeCommandBehavior
        {
            private readonly IRefAttrValuesProvider refAttrValueProvider;

            /// <summary>
            /// Initializes a new instance of the <see cref="ReferenceNewValuesBehavior"/> class.
            /// </summary>
            /// <param name="refAttrValueProvider">Factory service object for dialog to show.</param>
            public ReferenceNewValuesBehavior(IRefAttrValuesProvider refAttrValueProvider)
            {
                this.refAttrValueProvider = refAttrValueProvider;
            }

            /// <summary>
            /// Executes command and returns a dialog that can be shown.
            /// </summary>
            /// <param name="attribute">Attribute or property for which the dialog is to create and show.</param>
            /// <param name="hostControl">The control that delegates its command to this instance.</param>
            /// <returns>
            /// Desired dialog page to show; or null.
            /// </returns>
            /// <remarks>
            /// Dialog returned by this method is further represented by <see cref="CommonDialog"/>.
            /// This methodology allows us to operate with dialogs in "modal" and "modeless" probably in the same way.
            /// </remarks>
            /// <exception cref="InvalidOperationException">Cannot create dialog for attribute value type.</exception>
            public DialogPage CreateDialogToShow(QcPropertyView attribute, ObjectAttributesControl hostControl)
            {
                // The runtime type of the value picks the dialog, and the first test that matches
                // wins. If these value types ever derive from one another, the order of the tests
                // decides which dialog opens.
                var attributeValue = attribute.ResultValue;
                if (attributeValue is QcRefAttrValuePropertyValue)
                {
                    return refAttrValueProvider.CreateReferenceAttributeValuesSearchList(
                        hostControl.ConnectionId,
                        (attributeValue as QcRefAttrValuePropertyValue).RootEntry,
                        attribute.PropertyDescriptor.PropertyName);
                }

                if (attributeValue is QcRefOperationValuePropertyValue)
                {
                    return refAttrValueProvider.CreateReferenceOperationValuesSearchList(
                        hostControl.ConnectionId,
                        (attributeValue as QcRefOperationValuePropertyValue).RootOperation,
                        attribute.PropertyDescriptor.PropertyName);
                }

                if (attributeValue is QcParentObjectPropertyValue)
                {
                    return refAttrValueProvider.CreateParentViewDialog(
                        hostControl.ConnectionId,
                        (attributeValue as QcParentObjectPropertyValue).Parent);
                }

                if (attributeValue is QcNestedOperationsPropertyValue)
                {
                    return refAttrValueProvider.CreateNestedOperationsViewDialog(
                        hostControl.ConnectionId,
                        (attributeValue as QcNestedOperationsPropertyValue).RootOperation,
                        (attributeValue as QcNestedOperationsPropertyValue).Descriptor);
                }

                // Any other value type, null included, throws. ExecuteCommand does not catch it,
                // so it propagates out of the command handler.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Represents the behavior of command to view reference(s) to attribute old values.
        /// An attribute value whose type is <see cref="QcRefAttrValuePropertyValue"/>.
        /// </summary>
        private class ReferenceOldValuesBehavior : IAttributeCommandBehavior
        {
            private readonly IRefAttrValuesProvider refAttrValueProvider;

            /// <summary>
            /// Initializes a new instance of the <see cref="ReferenceOldValuesBehavior"/> class.
            /// </summary>
            /// <param name="refAttrValueProvider">Factory service object for dialog to show.</param>
            public ReferenceOldValuesBehavior(IRefAttrValuesProvider refAttrValueProvider)
            {
                this.refAttrValueProvider = refAttrValueProvider;
            }

            /// <summary>
            /// Executes command and returns a dialog that can be shown.
            /// </summary>
            /// <param name="attribute">Attribute or property for which the dialog is to create and show.</param>
            /// <param name="hostControl">The control that delegates its command to this instance.</param>
            /// <returns>
            /// Desired dialog page to show; or null.
            /// </returns>
            /// <remarks>
            /// Dialog returned by this method is further represented by <see cref="CommonDialog"/>.
            /// This methodology allows us to operate with dialogs in "modal" and "modeless" probably in the same way.
            /// </remarks>
            /// <exception cref="InvalidOperationException">Cannot create dialog for attribute value type.</exception>
            public DialogPage CreateDialogToShow(QcPropertyView attribute, ObjectAttributesControl hostControl)
            {
                // Old values support only attribute references and parent objects. Operation
                // references and nested operations, which the new-values behaviour handles, throw
                // here.
                var attributeValue = attribute.OldValue;
                if (attributeValue is QcRefAttrValuePropertyValue)
                {
                    return refAttrValueProvider.CreateReferenceAttributeValuesSearchList(
                        hostControl.ConnectionId, 
                        (attributeValue as QcRefAttrValuePropertyValue).RootEntry, 
                        attribute.PropertyDescriptor.PropertyName);
                }

                if (attributeValue is QcParentObjectPropertyValue)
                {
                    return refAttrValueProvider.CreateParentViewDialog(
                        hostControl.ConnectionId,
                        (attributeValue as QcParentObjectPropertyValue).Parent);
                }

                throw new InvalidOperationException();
            }
        }

        #endregion Private Methods
    }
}
