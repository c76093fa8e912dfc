namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    /// <summary>
    /// The syntax of a Lync attribute in the schema resource (LyncSchema.xml): how its value is read
    /// from the shell object and shown to the sync engine.
    /// </summary>
    public enum LyncAttributeType
    {
        String,
        Boolean,
        /// <summary>The name of a policy assigned to the user (an object reference).</summary>
        Policy,
        /// <summary>Users that an object refers to, such as a policy's members.</summary>
        User
    }
}
