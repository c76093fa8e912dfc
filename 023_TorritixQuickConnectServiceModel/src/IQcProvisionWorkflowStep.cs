using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel
{
/// <summary>
/// Specifies the configuration of a workflow step that performs a Provisioning operation.  
/// </summary>
public interface IQcProvisionWorkflowStep 
{
	/// <summary>
	/// Gets a list of ContainerNodeCollection that selects zero or more containers to restrict provisioning to objects which lie under those containers.
	/// </summary>
	ContainerNodeCollection ProvisionFromContainers
	{ get; }
    
	/// <summary>
	/// Gets an attribute based filter to only perform provisioning on objects which meet certain condition(s).
	/// </summary>
	Filter ProvisionCondition
	{ get; }
    
	/// <summary>
	/// Gets and sets a value determining the new container of the provisioned object.
	/// </summary>
	ContainerRule TargetContainer
	{ get; set; }
    
	/// <summary>
	/// Gets a collection of rules to generate a name for the provisioned object.
	/// </summary>
	ValueGenerationRuleCollection NameGenerationRules
	{ get; }
    
	/// <summary>
	/// Gets a collection of rules to populate provisioned object.
	/// </summary>
	AttributeGenerationRuleCollection InitialAttributePopulationRules
	{ get; }
    
	/// <summary>
	/// Gets and sets a single Password Generation Rule that determines the initial password for the provisioned object.
	/// </summary>
	ValueGenerationRule InitialPasswordRule
	{ get; set; }
    
	/// <summary>
	/// Gets whether to control the expiration of the password and lock/disable the object.
	/// </summary>
	AccountControlOptions UserAccountOptions
	{ get; }
}
}
