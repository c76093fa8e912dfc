namespace Torritix.QuickConnect.Connectors.AdConnector.Properties
{
    using System.Resources;

    /// <summary>
    /// Messages of the connector, read from ErrorStrings.resx beside this file.
    /// </summary>
    internal static class ErrorStrings
    {
        private static readonly ResourceManager resourceManager =
            new ResourceManager("Torritix.QuickConnect.Connectors.AdConnector.Properties.ErrorStrings", typeof(ErrorStrings).Assembly);

        internal static string ConnectionFailed { get { return resourceManager.GetString("ConnectionFailed"); } }

        internal static string NotConnected { get { return resourceManager.GetString("NotConnected"); } }

        internal static string SSLNotAvailable { get { return resourceManager.GetString("SSLNotAvailable"); } }

        internal static string CanNotDeleteObject { get { return resourceManager.GetString("CanNotDeleteObject"); } }
    }
}
