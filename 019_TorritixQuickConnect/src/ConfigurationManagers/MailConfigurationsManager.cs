namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using System.Data;
    using System.Linq;

    using Torritix.QuickConnect.QcDbConnection;
    using Torritix.QuickConnect.QcProjects.Tables;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

    /// <summary>
    /// Describes the structure of the mail configurations table
    /// </summary>
    internal class MailConfigurationsTable : StorageTable
    {
        /// <summary>
        /// the column containing the mail configuration's id
        /// </summary>
        public static readonly TableColumn MailConfigIdColumn = new TableColumn("id", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// the column containing the mail configuration
        /// </summary>
        public static readonly TableColumn MailConfigColumn = new TableColumn("mailConfiguration", "xml not null", SqlDbType.Xml);

        /// <summary>
        /// Initializes a new instance of the <see cref="MailConfigurationsTable"/> class.
        /// </summary>
        public MailConfigurationsTable()
            :
            base("mailConfigurations")
        {
            this.Columns.AddColumn(MailConfigIdColumn);
            this.Columns.AddColumn(MailConfigColumn);
        }
    }

    /// <summary>
    /// Provides the functionality for managing the objects with mail configuration in QuickConnect DB
    /// </summary>
    public class MailConfigurationsManager : IMailConfigurationsManager
    {
        // instances of the tables
        private static readonly MailConfigurationsTable mailConfigurationsTable = new MailConfigurationsTable();                 // the mail configurations table
        
        /// <summary>
        /// The manager keeps only the provider and opens a new connection for each public call.
        /// </summary>
        private readonly IQcDbConnectionProvider connectionProvider;        // the reference to the configuration provider

        /// <summary>
        /// Initializes a new instance of the <see cref="MailConfigurationsManager"/> class.
        /// </summary>
        /// <param name="connectionProvider">The reference to the configuration provider.</param>
        public MailConfigurationsManager(IQcDbConnectionProvider connectionProvider)
        {
            this.connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Enumerates all mail configurations contained within the Configuration DB.
        /// </summary>
        /// <returns>The collection of mail configurations.</returns>
        public EmailConfig[] EnumerateMailConfigs()
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // Only the XML column is selected; the id is expected to be inside the
                // deserialised EmailConfig.
                return dbConnection.Select(mailConfigurationsTable.TableName, MailConfigurationsTable.MailConfigColumn).Select(CreateMailConfiguration).ToArray();
            }
        }

        /// <summary>
        /// Saves the given mail configuration to the corresponding Configuration DB table.
        /// If the mail configuration with the given id already exists - it is updated.
        /// </summary>
        /// <param name="config">The mail configuration.</param>
        public void SaveMailConfig(EmailConfig config)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // The public overload owns and disposes its connection; the internal overload lets
                // a caller save on a connection it already holds.
                this.SaveMailConfig(config, dbConnection);
            }
        }

        /// <summary>
        /// Deletes the mail config with the given id from the database.
        /// </summary>
        /// <param name="id">The id of the mail configuration object to be deleted.</param>
        public void DeleteMailConfig(Guid id)
        {
            using (var dbConnection = this.connectionProvider.CreateDbConnection())
            {
                // Deleting an id that is not present matches no row.
                dbConnection.DeleteFrom(mailConfigurationsTable.TableName, new EqualColumnFilter(MailConfigurationsTable.MailConfigIdColumn, id));
            }
        }

        /// <summary>
        /// Saves the given mail configuration to the corresponding Configuration DB table.
        /// If the mail configuration with the given id already exists - it is updated.
        /// </summary>
        /// <param name="config">The mail configuration.</param>
        /// <param name="dbConnection">The QuickConnect DB Connection</param>
        internal void SaveMailConfig(EmailConfig config, IQcDbConnection dbConnection)
        {
            var tableRecord = new TableRecord(mailConfigurationsTable.Columns);
            tableRecord.SetColumnValue(MailConfigurationsTable.MailConfigIdColumn, config.Id);
            tableRecord.SetColumnValue(MailConfigurationsTable.MailConfigColumn, config.XmlRepresentation);
            // Matching on the id column turns a save of an existing id into an update, so ids
            // never duplicate.
            dbConnection.UpdateOrInsertTableRecord(mailConfigurationsTable.TableName, tableRecord, MailConfigurationsTable.MailConfigIdColumn);
        }

        /// <summary>
        /// Domain specific creation of the configuration
        /// </summary>
        /// <param name="record">A reference to a record in the database</param>
        /// <returns>An instance of the configuration</returns>
        private static EmailConfig CreateMailConfiguration(IDataRecord record)
        {
            string xmlString = (string)record[MailConfigurationsTable.MailConfigColumn.Name];
            // The row holds the full configuration as XML, so it is rebuilt only from that column.
            return XmlTools.CreateFromXmlString<EmailConfig>(xmlString);
        }
    }
}
