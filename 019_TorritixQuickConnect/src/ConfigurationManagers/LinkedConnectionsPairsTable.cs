namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System.Data;

    using Torritix.QuickConnect.QcProjects.Tables;

    /// <summary>
    /// Describes the structure of the linked connections pairs table
    /// </summary>
    internal class LinkedConnectionsPairsTable : StorageTable
    {
        /// <summary>
        /// the column containing the linked pair's id
        /// </summary>
        public static readonly TableColumn IdColumn = new TableColumn("id", "uniqueidentifier primary key", SqlDbType.UniqueIdentifier);

        /// <summary>
        /// the column containing the configuration of the linked pair
        /// </summary>
        public static readonly TableColumn LinkedConnectionsPairConfigColumn = new TableColumn("linkedConnectionsPairConfig", "xml not null", SqlDbType.Xml);

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkedConnectionsPairsTable"/> class.
        /// </summary>
        public LinkedConnectionsPairsTable()
            :
            base("linkedConnectionsPairs")
        {
            // The id here is the key that MappingScheduleTable's foreign key refers to.
            this.Columns.AddColumn(IdColumn);
            // The column is xml not null, so a pair row cannot exist without its configuration.
            this.Columns.AddColumn(LinkedConnectionsPairConfigColumn);
        }
    }
}
