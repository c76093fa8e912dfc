/*
 * Exposes connection providers for the execution data and configuration databases.
 */
namespace JalneBex.QcDbConnection
{
    public interface IDbConnectionProvidersManager
    {
        IQcDbConnectionProvider ExecutionDataDbConnectionProvider { get; }

        IQcDbConnectionProvider ConfigurationDbConnectionProvider { get; }
    }
}
