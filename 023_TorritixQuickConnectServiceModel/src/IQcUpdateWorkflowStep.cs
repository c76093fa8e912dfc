using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// An interface of an update step in a workflow.
    /// </summary>
    public interface IQcUpdateWorkflowStep
    {
        /// <summary>
        /// The containers to update objects from.
        /// </summary>
        ContainerNodeCollection UpdateFromContainers { get; }

        /// <summary>
        /// The condition for updating objects.
        /// </summary>
        Filter UpdateCondition { get; }

        /// <summary>
        /// The attribute rules of the update.
        /// </summary>
        AttributeGenerationRuleCollection UpdateAttributeRules { get; }

        /// <summary>
        /// The target container.
        /// </summary>
        ContainerRule TargetContainer { get; set; }

        /// <summary>
        /// The name generation rules.
        /// </summary>
        ValueGenerationRuleCollection NameGenerationRules { get; }
    }
}
