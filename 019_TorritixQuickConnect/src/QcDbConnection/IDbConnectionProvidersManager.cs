using System.Data.SqlClient;

namespace Torritix.QuickConnect.QcDbConnection
{
    /// <summary>
    /// Defines providers manager.
    /// 
    /// Guarantee that one and single instance of the providers manager exists.
    /// 
    /// All operations with the QC DB must be done via this interface.
    /// </summary>
    public interface IDbConnectionProvidersManager
    {
        /// <summary>
        /// The provider provides connections to execution storage.
        /// 
        /// Before using returned connection must be opened via QcDbConnection.Open() method.
        /// </summary>
        IQcDbConnectionProvider ExecutionDataDbConnectionProvider { get; }

        /// <summary>
        /// The provider provides connections to configuration storage.
        /// 
        /// Before using returned connection must be opened via QcDbConnection.Open() method.
        /// </summary>
        IQcDbConnectionProvider ConfigurationDbConnectionProvider { get; }
    }
}
