namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies an operator used in the <see cref="QcSimpleCondition"/> class.
/// </summary>
public enum ConditionOperator
{
    /// <summary>
    /// Specifies that the the comparison attribute values have to contain
    /// the specified condition value.
    /// </summary>
    Contains = 0,
    /// <summary>
    /// Specifies that the comparison attribute values must not contain the
    /// specified condition value.
    /// </summary>
    NotContain = 1,
    /// <summary>
    /// Specifies that the comparison attribute values have to be equal to
    /// the specified value.
    /// </summary>
    Equals = 2,
    /// <summary>
    /// Specifies that the comparison value must not be equal to the specified 
    /// condition value.
    /// </summary>
    NotEqual = 3,
    /// <summary>
    /// Specifies that the comparison attribute values have to begin with the specified
    /// condition value.
    /// </summary>
    BeginsWith = 4,
    /// <summary>
    /// Specifies that the comparison attribute values must not begin with the 
    /// specified condition value.
    /// </summary>
    NotBeginWith = 5,
    /// <summary>
    /// Specifies that the comparison attribute values ends with the specified
    /// condition value.
    /// </summary>
    EndsWith = 6,
    /// <summary>
    /// Specifies that the comparison attribute values must not end with the 
    /// specified condition value.
    /// </summary>
    NotEndWith = 7,
    /// <summary>
    /// Specifies that the comparison attribute values have to be present.
    /// </summary>
    IsPresent = 8,
    /// <summary>
    /// Specifies that the comparison attribute values must not be present.
    /// </summary>
    IsNotPresent = 9
}
