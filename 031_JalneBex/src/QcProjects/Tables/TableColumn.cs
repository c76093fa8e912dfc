using System;
using System.Data;

namespace JalneBex.QcProjects.Tables {

	public class TableColumn : IEquatable<TableColumn> {

		/// <summary>
		/// Table column without auto-generation
		/// </summary>
		/// <param name="name">Column name</param>
		/// <param name="type"><para>Column data type in string representation, for instance</para>
		/// <para>SqlType.String -> "nvarchar(255)", autoGenrate = false</para>
		/// <para>SqlType.String -> "int identity(1,1) primary key", autoGenrate = true</para></param>
		/// <param name="dbType">Simple database type</param>
		public TableColumn(string name, string type, SqlDbType dbType)
			: this(name, type, dbType, false) { }

		/// <summary>
		/// Table column
		/// </summary>
		/// <param name="name">Column name</param>
		/// <param name="type"><para>Column data type in string representation, for instance</para>
		/// <para>SqlType.String -> "nvarchar(255)", autoGenrate = false</para>
		/// <para>SqlType.String -> "int identity(1,1) primary key", autoGenrate = true</para></param>
		/// <param name="dbType">Simple database type</param>
		/// <param name="isIdentity">Whether data for this column is generated automatically</param>
		public TableColumn(string name, string type, SqlDbType dbType, bool isIdentity) {
			Name = name;
			Type = type;
			DbType = dbType;
			AutoGenerate = isIdentity;
		}

		public string Name;

		public string Type;

		public SqlDbType DbType;

		public bool AutoGenerate;

		/// <summary>
		/// Simple column name
		/// </summary>
		public string NameString { get { return "[" + Name + "]"; } }

		/// <summary>
		/// Simple column value
		/// </summary>
		public string ValueString { get { return "@" + Name; } }

		/// <summary>
		/// Condition column name and value
		/// </summary>
		public string NameWithValueString { get { return NameString + "=" + ValueString; } }

		/// <summary>
		/// Names are compared ignoring case, and the SQL type text is ignored. For example, "ID"
		/// equals "id" when DbType and AutoGenerate match.
		/// </summary>
		public bool Equals(TableColumn other) {
			if (ReferenceEquals(this, other)) return true;
			if (ReferenceEquals(null, other)) return false;
			return DbType == other.DbType && AutoGenerate == other.AutoGenerate && String.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The hash uses only the case-folded name, which stays consistent with Equals. A null name
		/// hashes to 0.
		/// </summary>
		public override int GetHashCode() {
			return Name == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
		}
	}
}
