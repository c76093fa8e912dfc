/*
 * Contract for obtaining a QcConnector, either with no argument or for a given Connection.
 */
namespace Torritix.QuickConnect.UI
{
    public interface IConnectorsManager 
    {
        QcConnector GetConnector();
        QcConnector GetConnector(Torritix.QuickConnect.ServiceModel.Internal.Connection connection);
    }
}
