namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies the case in which a <see cref="QcAttribute"/> value is transformed to.
/// </summary>
public enum Case
{
    /// <summary>
    /// Explicit values keep the numbers stable if members are reordered.
    /// </summary>
    Uppercase = 0,
    Lowercase = 1
}
