namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Messages of the calculators that no resource file of the server holds.
    /// </summary>
    internal static class Strings
    {
        public const string ObjectTypeNotMappedToAnyConnectorContainer = "The object type is not mapped to any container of the connector.";
    }

    /// <summary>
    /// Log messages shared by the execution classes.
    /// </summary>
    internal static class CommonLogMessages
    {
        public const string ExceptionOccured = "An exception occurred.";
    }
}
