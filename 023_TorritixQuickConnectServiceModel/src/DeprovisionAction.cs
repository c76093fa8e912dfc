namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies the action that a deprovision step should take on the object. The permitted values are Delete, Deprovision, and Modify.
/// </summary>
public enum DeprovisionAction
{
    /// <summary>
    /// Delete the object.
    /// </summary>
    Delete = 0,
    /// <summary>
    /// Deprovision the object if is not already deprovisioned.
    /// </summary>
    Deprovision = 1,
    /// <summary>
    /// Modify the object.
    /// </summary>
    Modify = 2,
}
