namespace Torritix.QuickConnect.Migration.DBManagers
{
    /// <summary>
    /// SQL column definitions of the older releases' history tables.
    /// </summary>
    internal static class QcTableCreationStrings
    {
        public const string BigIntIdentityPrimaryKeyColumn = "bigint identity(1,1) primary key";
        public const string BigIntNotNullColumn = "bigint not null";
        public const string BitColumn = "bit";
        public const string DateTimeNotNullColumn = "datetime not null";
        public const string DateTimeNullableColumn = "datetime null";
        public const string NVarchar1024 = "nvarchar(1024)";
        public const string NVarcharNotNull1024 = "nvarchar(1024) not null";
        public const string TinyintNotNullColumn = "tinyint not null";
        public const string UniqueIdentifierNotNullColumn = "uniqueidentifier not null";
        public const string XmlColumn = "xml";
        public const string XmlColumn_NotNull = "xml not null";
    }
}
