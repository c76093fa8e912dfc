using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Specifies the configuration of a workflow step that performs a Deprovisioning operation.  
	/// </summary>
	public interface IQcDeprovisionWorkflowStep
	{
		/// <summary>
		/// Gets and sets the Criteria that are used to select the objects to deprovision.
		/// </summary>
		DeprovisionCriteria Criteria
		{ get; set; }

		/// <summary>
		/// Gets a list of a ContainerNodeCollection that selects one or more containers to restrict deprovisioning to objects which lie under those containers. 
		/// </summary>
		ContainerNodeCollection DeprovisionFromContainers
		{ get; }
    
		/// <summary>
		/// Gets an attribute based filter to only perform the deprovision on objects which meet certain condition(s).
		/// </summary>
		Filter DeprovisionCondition
		{ get; }
    
		/// <summary>
		/// Gets and sets an enumerated list that specifies whether to Deprovision, Delete, or Modify the objects
		/// </summary>
		DeprovisionAction Action
		{ get; set; }

		/// <summary>
		/// Gets and modifies a set of rules that will be applied when modifying objects during deprovisioning.
		/// This is only applicable when Action is set to Modify.
		/// </summary>
		AttributeGenerationRuleCollection DeprovisionRules
		{ get; }

		/// <summary>
		/// Gets an sets a value determining the new container of the deprovisioned object. This is optional!
		/// </summary>
		ContainerRule TargetContainer
		{ get; set; }

	    /// <summary>
	    /// Gets a collection of rules to generate a name for the deprovisioned object. This is optional!
	    /// </summary>
	    ValueGenerationRuleCollection NameGenerationRules
        { get; }
	}
}
