namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    /// <summary>
    /// ARS Server Connector type
    /// </summary>
    public enum ARSServerType
    {
        ServerAddress,
        ReplicationGroupName
    }
}
