using System;using System.ServiceModel;using System.Collections.Generic;using Torritix.QuickConnect.UnifiedConnectorModel;
namespace Torritix.QuickConnect.ServiceModel
{
/// <summary>
/// Specifies the common configuration variables for a Delta Workflow.
/// </summary>
public interface IQcCommonVars
{
    /// <summary>
    /// Gets a source object in the current step
    /// </summary>
    SystemEntry SourceObject
    {get;}
    /// <summary>
    /// Gets an target object in the current step
    /// </summary>
    SystemEntry TargetObject
    {get;}
    /// <summary>
    /// Gets an object representing the source connection in the current step
    /// </summary>
    QcConnection SourceConnection
    {get;}
    /// <summary>
    /// Gets an object representing the target cnoonection in the current step
    /// </summary>
    QcConnection TargetConnection
    {get;}
}
}
