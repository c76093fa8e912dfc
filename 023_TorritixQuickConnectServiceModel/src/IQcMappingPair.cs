using System;
using System.ServiceModel;

using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
/// <summary>
/// Specifies the configuration of a mapping between the attributes of two objects.  
/// </summary>
public interface IQcMappingPair
{
    /// <summary>
    /// Gets the ID of the first Connection in a Mapping Pair.
    /// </summary>
    Guid ConnectionId1
    { get; }

    /// <summary>
    /// Gets the ID of the second Connection in a Mapping Pair.
    /// </summary>
    Guid ConnectionId2
    { get; }

    /// <summary>
    /// Gets the collection of mapping rules that govern how attributes and objects are mapped between connections (see <see cref="MappingRuleCollection"/>).
    /// </summary>
    MappingRuleCollection MappingRules
    { get; }

    /// <summary>
    /// Gets the collection of IQcSharedMappingSettings for inter-server mapping pairs.
    /// </summary>
    QcSharedMappingSettingsCollection SharedMappingSettings 
    { get; }

    /// <summary>
    /// Schedule settings for this service
    /// </summary>
    IQcScheduleSettings ScheduleSettings
    { get;}

    /// <summary>
    /// Creates a new Mapping Rule for use in the Mapping Rules collection.
    /// </summary>
    MappingRule CreateNewMappingRule();

    /// <summary>
    /// Creates a new Mapping Condition for use in the MappingCondition collection.
    /// </summary>
    MappingCondition CreateNewMappingCondition();

    /// <summary>
    /// Creates a new IQcSharedMappingSettings for inter-server mapping pair.
    /// </summary>
    IQcSharedMappingSettings CreateNewSharedMappingSettings(IQcMappingPair sharedMappingPair);
    
    /// <summary>
    /// returns a string containing the object type for the given connection id
    /// </summary>
    string GetObjectType(Guid connectionId);

    /// <summary>
    /// Looks up the mapped object fom the source one
    /// </summary>
    /// <param name="sourceObject"></param>
    /// <param name="sourceConnectionId"></param>
    SystemEntry GetMappedObject(SystemEntry sourceObject, Guid sourceConnectionId);

    /// <summary>Executes the mapping run and returns the run id handle</summary>
    long Run();

    /// <summary>Executes the test mapping run and returns the run id handle</summary>
    long TestRun();
    /// <summary>
    /// Stops the given run
    /// </summary>
    void StopRun(long runId);
    /// <summary>
    /// Stops the given run committing the changes made on the other side
    /// </summary>
    void CommitRun(long runId);

    /// <summary>
    /// Saves the configuration to the database
    /// </summary>
    void SaveConfiguration();
}
}
