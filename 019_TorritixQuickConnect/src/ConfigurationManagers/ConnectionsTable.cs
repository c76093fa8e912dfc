namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System.Data;

    using Torritix.QuickConnect.QcProjects.Tables;

    /// <summary>
    /// Describes the structure of the connections configurations table
    /// </summary>
    internal class ConnectionsTable : StorageTable
    {
        /// <summary>
        /// the column containing the connection configuration's id
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// the column containing the connection configuration
        /// </summary>
        public static readonly TableColumn ConnectionConfigColumn = new TableColumn("connectionConfig", "xml not null", SqlDbType.Xml);

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionsTable"/> class.
        /// </summary>
        public ConnectionsTable()
            :
            base("connections")
        {
            // Columns are added in this order: id first, then the XML configuration.
            this.Columns.AddColumn(IdColumn);
            // The column is declared xml not null, so every row must carry a configuration
            // document.
            this.Columns.AddColumn(ConnectionConfigColumn);
        }
    }
}
