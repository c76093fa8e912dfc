namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies the action methods supported by a Connector.
/// </summary>
public enum HandlingMethods
{
    /// <summary>
    /// The Connector supports adding new objects.
    /// </summary>
    Create,

    /// <summary>
    /// The Connector supports modifying existing objects.
    /// </summary>
    Modify,

    /// <summary>
    /// The Connector supports moving existing objects.
    /// </summary>
    Move,

    /// <summary>
    /// The Connector supports renaming existing objects.
    /// </summary>
    Rename,

    /// <summary>
    /// The Connector supports deleting existing objects.
    /// </summary>
    Delete,

    /// <summary>
    /// The Connector supports updating passwords.
    /// </summary>
    PasswordSync
}

/// <summary>
/// The values look like when a handler runs relative to the built-in handling, but no code shown
/// defines that. Values are explicit so their numbers stay fixed.
/// </summary>
public enum HandlingMethodsSeq
{
    Pre = 0,
    Post = 1,
    Override = 2
}
