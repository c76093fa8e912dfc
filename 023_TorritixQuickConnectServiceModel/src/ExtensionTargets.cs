using System;

namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies that an extension target may request to use a specific extension type defined by this enumerated value.
/// </summary>
[Flags]
public enum ExtensionTargets
{
    /// <summary>
    /// Specifies that an extension target may request to use a value generation rule extension type.
    /// </summary>
    ValueGenerationRule = 1,
    /// <summary>
    /// Specifies that an extension target may request to use a workflow step extension type.
    /// </summary>
    WorkflowStepHandler = 2,
    /// <summary>
    /// Specifies that an extension target may request to use a connection handler extension type.
    /// </summary>
    ConnectionHandler = 4
}
