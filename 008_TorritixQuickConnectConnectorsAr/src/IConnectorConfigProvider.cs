namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    /// <summary>
    /// ARS server configuration
    /// </summary>
    public interface IConnectorConfigProvider
    {
        ArsConnectorConfig GetConnectorConfig();
    }
}
