using System;

namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies the criteria used to determine which objects to deprovision. One or more options can be selected.
/// </summary>
[Flags]
public enum DeprovisionCriteria
{
    /// <summary>
    /// Not used on its own.
    /// </summary>
    None = 0,

    /// <summary>
    /// Select objects that have the attribute IsDeleted, and the attribute value is ‘True’.
    /// </summary>
    IsDeleted = 0x1,

    /// <summary>
    /// Select objects that have the attribute IsDeprovisioned, and the attribute value is ‘True’.
    /// </summary>
    IsDeprovisioned = 0x2,

    /// <summary>
    /// Select objects that meet the conditions specified in Deprovision condition.
    /// </summary>
    MeetsConditions = 0x4
}
