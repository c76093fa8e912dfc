using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.Calculators
{
    /// <summary>
    /// The calculator of the parent path.
    /// </summary>
    public abstract class ParentPathCalculator
    {
        #region Private members

        /// <summary>
        /// At most one of fixedContainer and valueRule is set. If the rule is neither kind, both
        /// stay null and CalcParentPath does nothing.
        /// </summary>
        private readonly ContainerEntry fixedContainer;
        private readonly ValueGenerationRuleCalculator ruleCalculator;
        private readonly IOperationCalculatorHelper operationCalculatorHelper;

        protected readonly ValueGenerationRule valueRule;

        /// <summary>
        /// Sets parent path within the operation.
        /// </summary>
        /// <param name="parentPath">The parent path to set.</param>
        /// <param name="operation">An operation that is being calculated.</param>
        protected abstract void SetParentPath(string parentPath, IOperation operation);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentPathCalculator"/> class.
        /// </summary>
        /// <param name="containerRule">The rule for the calculation of the target container.</param>
        /// <param name="browser">
        /// The object that allows browsing the connector.
        /// </param>
        /// <param name="ruleCalculator">The calculator of the specific type of rule.</param>
        /// <param name="operationCalculatorHelper">Object that provides some additional data for calculators</param>
        public ParentPathCalculator(ContainerRule containerRule, IBrowse browser, ValueGenerationRuleCalculator ruleCalculator, IOperationCalculatorHelper operationCalculatorHelper)
        {
            #region Parameters Validation

            if (containerRule == null)
            {
                throw new ArgumentNullException("containerRule");
            }

            if (browser == null)
            {
                throw new ArgumentNullException("browser");
            }

            if (ruleCalculator == null)
            {
                throw new ArgumentNullException("ruleCalculator");
            }

            #endregion

            // The fixed container is looked up once, here, rather than for each operation.
            if (containerRule.IsFixedContainer)
            {
                fixedContainer = browser.LookupContainerById(containerRule.FixedContainer.ContainerId);
            }
            else if (containerRule.IsValueGenerationRule)
            {
                // The rule calculator and helper are kept only for value rules, because a fixed
                // container never needs them.
                valueRule = containerRule.Rule;
                this.ruleCalculator = ruleCalculator;
                this.operationCalculatorHelper = operationCalculatorHelper;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Calculates the parent path of a specified operation.
        /// </summary>
        public virtual void CalcParentPath(IOperation operation)
        {
            if (fixedContainer != null)
            {
                SetParentPathIfNeeded(fixedContainer.Path, operation);
            }
            else if (valueRule != null)
            {
                // The mapping rule type takes its path from the helper's mapping of the source
                // object and never evaluates the rule itself.
                if (valueRule.RuleType == ValueGenerationRuleType.ParentObject)
                {
                    SetParentPathIfNeeded(operationCalculatorHelper.GetMappingBasedTargetParentPath(operation.SourceObject), operation);
                }
                else
                {
                    SetParentPathIfNeeded(ruleCalculator.CalcRuleSingleStringValue(valueRule, operation), operation);
                }
            }

        }

        #endregion

        #region Private methods

        /// <summary>
        /// A path is written only when there is no target object yet, or when the path differs from
        /// the target's current path ignoring case. For example, "OU=Users" matches "ou=users", so
        /// no move is requested.
        /// </summary>
        private void SetParentPathIfNeeded(string parentPath, IOperation operation)
        {
            var targetObject = operation.TargetObject;
            if (targetObject == null ||
                !string.Equals(parentPath, targetObject.ParentPath, StringComparison.OrdinalIgnoreCase))
            {
                SetParentPath(parentPath, operation);
            }
        }
        #endregion
    }
}
