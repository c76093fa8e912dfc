namespace Torritix.QuickConnect.ServiceModel;

/// <summary>
/// Specifies what action a connector uses to handle duplicate objects. The permitted actions are Report Error, Merge, and Use Most Recent.
/// <para>Setting: Duplicates action</para>
/// </summary>
public enum DuplicatesAction
{
    /// <summary>
    /// The connector should trigger an error if a duplicate object is detected during export or provisioning.
    /// </summary>
    ReturnError = 0,
    /// <summary>
    /// The connector should merge the attribute values of any duplicate objects in the baseline.
    /// <para>
    /// This option is relevant in a scenario where the connector uses a unique identifier to detect that an object is a duplicate, and has connected to a baseline that contains duplicates.
    /// </para>
    /// </summary>
    Merge = 1,
    /// <summary>
    /// <para>
    /// The connector should use the most recent object when finding a duplicate object. If the duplicate objects do not contain a value in the most recently modified attribute, the duplicate object containing the value will be used.
    /// </para>
    /// <para>
    /// This option is relevant in a scenario where the connector uses a unique identifier to detect that an object is a duplicate, and has connected to a baseline that contains duplicates.
    /// </para>
    /// </summary>
    UseMostRecent = 2,
}
