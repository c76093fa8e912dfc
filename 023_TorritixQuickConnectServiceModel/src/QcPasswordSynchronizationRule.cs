/*
 * Public rule object that forwards each property to an internal PasswordSynchronizationRule and
 * saves it through the service client held by the QcService. Before saving, SaveConfiguration
 * makes sure the rule points at a linked connections pair and a linked object types pair. It finds
 * these pairs by source and target connection ids and object types, or creates them. Set the
 * connection ids and object types before calling SaveConfiguration, because the pair lookup reads
 * them.
 */
using System;

using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcPasswordSynchronizationRule : IQcPasswordSynchronizationRule
    {
        private readonly QcService _qcService;
        private readonly PasswordSynchronizationRule _passwordSynchronizationRule;

        public QcPasswordSynchronizationRule()
        {
        }

        /// <summary>
        /// Both references are stored as given; every property and SaveConfiguration depend on
        /// them.
        /// </summary>
        internal QcPasswordSynchronizationRule(
            QcService qcService,
            PasswordSynchronizationRule passwordSynchronizationRule
        )
        {
            _qcService = qcService;
            _passwordSynchronizationRule = passwordSynchronizationRule;
        }

        public Guid Id
        {
            get { return _passwordSynchronizationRule.Id; }
        }

        public Guid SourceConnectionId
        {
            get { return _passwordSynchronizationRule.SourceConnectionId; }
            set { _passwordSynchronizationRule.SourceConnectionId = value; }
        }

        public Guid TargetConnectionId
        {
            get { return _passwordSynchronizationRule.TargetConnectionId; }
            set { _passwordSynchronizationRule.TargetConnectionId = value; }
        }

        public string SourceObjectType
        {
            get { return _passwordSynchronizationRule.SourceObjectType; }
            set { _passwordSynchronizationRule.SourceObjectType = value; }
        }

        public string TargetObjectType
        {
            get { return _passwordSynchronizationRule.TargetObjectType; }
            set { _passwordSynchronizationRule.TargetObjectType = value; }
        }

        public ExtensionCommand PasswordTransformationExtension
        {
            get { return _passwordSynchronizationRule.PasswordTransformationExtension; }
            set { _passwordSynchronizationRule.PasswordTransformationExtension = value; }
        }

        /// <summary>
        /// Stored on the wrapped rule without range checks here.
        /// </summary>
        public Int32 RetryCount
        {
            get { return _passwordSynchronizationRule.RetryCount; }
            set { _passwordSynchronizationRule.RetryCount = value; }
        }

        /// <summary>
        /// Getter only: callers change the collection itself, not the reference.
        /// </summary>
        public AttributeGenerationRuleCollection AttributeRules
        {
            get { return _passwordSynchronizationRule.AttributeRules; }
        }

        public void SaveConfiguration()
        {
            // The pair lookup runs only while the rule has no object types pair id. Once the ids
            // below are set, later saves skip straight to saving the rule.
            if (_passwordSynchronizationRule.LinkedObjectTypesPairId == Guid.Empty)
            {
                bool isNewPair;
                // All linked connections pairs are fetched from the service on each first-time
                // save, so existing pairs can be searched.
                var linkedConnectionsPairs = _qcService.QcServiceClient.EnumerateLinkedConnectionsPairs();
                // Returns the pair that matches the source and target connection ids, or a new one
                // if none matches.
                var linkedConnectionsPair = LinkedConnectionsPairUtils.GetExistingOrCreateNewItem(
                    linkedConnectionsPairs,
                    SourceConnectionId,
                    TargetConnectionId,
                    out isNewPair
                );

                // isNewPair is overwritten here, so the check below reflects only the object types
                // pair lookup.
                var linkedObjectTypesPair = linkedConnectionsPair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(
                    SourceConnectionId,
                    TargetConnectionId,
                    SourceObjectType,
                    TargetObjectType,
                    out isNewPair
                );

                // The new object types pair was created inside linkedConnectionsPair's collection,
                // so saving that connections pair is the step that stores it. An existing types
                // pair is not saved again.
                if (isNewPair)
                {
                    _qcService.QcServiceClient.SaveLinkedConnectionsPair(linkedConnectionsPair);
                }

                // Copying both ids links the rule to the pairs, and the non-empty id makes later
                // calls skip the lookup block.
                _passwordSynchronizationRule.LinkedConnectionsPairId = linkedObjectTypesPair.LinkedConnectionsPairId;
                _passwordSynchronizationRule.LinkedObjectTypesPairId = linkedObjectTypesPair.Id;
            }

            // Runs on every call, whether or not the pair lookup ran.
            _qcService.QcServiceClient.SavePasswordSynchronizationRule(_passwordSynchronizationRule);
        }
    }
}
