/*
 * Describes one SQL column and builds the name and parameter text used to place it into
 * statements.
 */
using System;
using System.Data;

namespace Torritix.QuickConnect.QcProjects.Tables
{
  public class TableColumn : IEquatable<TableColumn>
  {
    public string Name;
    public string Type;
    public SqlDbType DbType;
    public bool AutoGenerate;
    readonly bool insertNameInBrackets = true;

    public TableColumn(string name, string type, SqlDbType dbType) : this(name, type, dbType, false) { }

    public TableColumn(string name, string type, SqlDbType dbType, bool autoGenerate)
    {
      Name = name;
      Type = type;
      DbType = dbType;
      AutoGenerate = autoGenerate;
    }

    public TableColumn(string name, string type, SqlDbType dbType, bool autoGenerate, bool insertNameInBrackets)
      : this(name, type, dbType, autoGenerate)
    {
      this.insertNameInBrackets = insertNameInBrackets;
    }

    public string NameString { get { return insertNameInBrackets ? "[" + Name + "]" : Name; } }

    public string ValueString { get { return "@" + Name; } }

    public string NameWithValueString { get { return NameString + "=" + ValueString; } }

    public bool Equals(TableColumn other)
    {
      if (ReferenceEquals(this, other))
        return true;
      // Type text and the bracket flag are not compared, and names match ignoring case, so "ID"
      // equals "id" when DbType and AutoGenerate agree.
      return DbType == other.DbType && AutoGenerate == other.AutoGenerate && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    public override int GetHashCode()
    {
      return Name.GetHashCode();
    }
  }
}
