/*
 * Holds one column definition. Name is the column name, and Type is the declaration text, which
 * may include constraints such as identity, primary key or null. DbType is the matching SqlDbType,
 * and AutoGenerate is a flag.
 */
using System;
using System.Data;
using Torritix.QuickConnect.Common.Collections;

namespace Torritix.QuickConnect.QcProjects.Tables
{
    public class TableColumn
    {
        public readonly string Name;
        public readonly string Type;
        public readonly SqlDbType DbType;
        public readonly bool AutoGenerate;

        public TableColumn(string name, string type, SqlDbType dbType)
            : this(name, type, dbType, false)
        {
        }

        public TableColumn(string name, string type, SqlDbType dbType, bool autoGenerate)
        {
            this.Name = name;
            this.Type = type;
            this.DbType = dbType;
            this.AutoGenerate = autoGenerate;
        }
    }
}
