// The example database of the identity-manager stand-in (Database.cs), as stubs/ldap/example.ldif is
// the directory's example data: a connection to database "RalveLiaExample" on "localhost", where no
// caller has defined that database, finds it with its data dictionary (DialogTable, DialogColumn,
// DialogColumnRelation), its namespace views and a few user tables: a domain, two containers and an
// account.
using System.Linq;

namespace VI.DB
{
    internal static class ExampleDatabase
    {
        public const string Server = "localhost", Name = "RalveLiaExample";

        public static InMemoryDatabase Create()
        {
            var db = new InMemoryDatabase(Server, Name);
            db.DefineTable("DialogTable", new[] { "TableName" }, null, "DisplayName", "IsMNTable", "IsDialogpart", "IsDeactivatedByPreProcessor", "UsageType", "TableType");
            db.DefineTable("DialogColumn", new[] { "UID_DialogColumn" }, null, "TableName", "ColumnName", "Caption", "IsMultiValued", "DataType",
                "IsDynamicFK", "IsParentConnectColumn", "IsPKMember", "MinLen", "IsDeactivatedByPreProcessor");
            db.DefineTable("DialogColumnRelation", new[] { "UID_ChildColumn", "UID_ParentColumn" }, null);
            db.DefineTable("UNSRoot", new[] { "Ident_UNSRoot" }, "DisplayName", "DisplayName", "XObjectKey");
            db.DefineTable("vi_v_UNSDomain", new[] { "Ident_Domain" }, null, "XProxyContext", "XObjectKey");
            db.DefineTable("vi_v_UNSDomainAndContainer", new[] { "XObjectKey" }, "DisplayName", "DisplayName", "Ident_Domain", "ObjectKeyDomain", "UID_ParentContainer");
            UserTable(db, "Domain", "UID_Domain", "Ident_Domain");
            UserTable(db, "Container", "UID_Container", "CN", "UID_Domain", "UID_ParentContainer");
            UserTable(db, "Account", "UID_Account", "CN", "LastName", "UID_Container", "Password");
            db["DialogColumnRelation"].Insert("UID_ChildColumn", "Container.UID_Domain", "UID_ParentColumn", "Domain.UID_Domain");
            db["DialogColumnRelation"].Insert("UID_ChildColumn", "Account.UID_Container", "UID_ParentColumn", "Container.UID_Container");

            db["UNSRoot"].Insert("Ident_UNSRoot", "NS1", "DisplayName", "Directory");
            var domain = db["Domain"].Insert("UID_Domain", "DOM", "Ident_Domain", "corp").ToXmlString();
            db["vi_v_UNSDomain"].Insert("XObjectKey", domain, "XProxyContext", "NS1", "Ident_Domain", "corp");
            foreach (var c in new[] { new[] { "C1", "Sales" }, new[] { "C2", "IT" } })
            {
                var key = db["Container"].Insert("UID_Container", c[0], "CN", c[1], "UID_Domain", "DOM").ToXmlString();
                db["vi_v_UNSDomainAndContainer"].Insert("XObjectKey", key, "DisplayName", c[1], "Ident_Domain", "corp", "ObjectKeyDomain", domain);
            }
            db["Account"].Insert("UID_Account", "A1", "CN", "anna", "LastName", "Smith", "UID_Container", "C1");
            return db;
        }

        /// <summary>A table of user data and its entries in the data dictionary.</summary>
        private static void UserTable(InMemoryDatabase db, string table, string pk, params string[] columns)
        {
            var all = new[] { pk }.Concat(columns).Concat(new[] { "XObjectKey", "XDateUpdated" }).ToArray();
            db.DefineTable(table, new[] { pk }, columns[0], all);
            db["DialogTable"].Insert("TableName", table, "DisplayName", table, "IsMNTable", false, "IsDialogpart", false,
                "IsDeactivatedByPreProcessor", false, "UsageType", "USERDATA", "TableType", "T");
            foreach (var c in all)
                db["DialogColumn"].Insert("UID_DialogColumn", table + "." + c, "TableName", table, "ColumnName", c, "Caption", c,
                    "IsMultiValued", false, "DataType", 1, "IsDynamicFK", false, "IsParentConnectColumn", false,
                    "IsPKMember", c == pk, "MinLen", 0, "IsDeactivatedByPreProcessor", false);
        }
    }
}
