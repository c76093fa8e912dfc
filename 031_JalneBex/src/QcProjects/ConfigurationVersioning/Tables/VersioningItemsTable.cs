/*
 * Defines the versioningItems table with one row per versioning item, holding its type name and
 * its version number, both non-null; the static column objects are shared with the converters that
 * read and write it.
 */
namespace JalneBex.QcProjects.ConfigurationVersioning.Tables
{
    using System.Data;

    using JalneBex.QcProjects.Tables;

    internal class VersioningItemsTable : StorageTable
    {
        #region Columns

        public static TableColumn NameColumn = new TableColumn("name", "nvarchar(4000) not null", SqlDbType.NVarChar);
        public static TableColumn VersionColumn = new TableColumn("version", "bigint not null", SqlDbType.BigInt);

        #endregion

        #region Constructors

        public VersioningItemsTable() : base("versioningItems")
        {
            this.Columns.AddColumn(NameColumn);
            this.Columns.AddColumn(VersionColumn);
        }

        #endregion
    }
}
