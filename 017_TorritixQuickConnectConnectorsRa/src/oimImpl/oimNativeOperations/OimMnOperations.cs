/*
 * Reads and changes many-to-many attribute values kept in link tables, where each row pairs the
 * target's primary key in a parent column with a related key in a child column. TryParse turns a
 * "Table.ChildColumn" name into an MnAttribute by finding the table's two primary key columns and
 * their foreign keys in the schema, plus an optional nested table. Get and Modify take that
 * MnAttribute; Modify dispatches to Clear, Add or Delete, each handling the nested table before
 * the direct one, and results are row counts, or -1 when inputs or the operation cannot be
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using VI.Base;
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
	public class OimMnOperations
	{
		#region Fields & properties 

		/// <summary>
		/// Candidate fixed column values for rows in a nested table; BuildMnAttribute copies only
		/// those whose column exists in that table.
		/// </summary>
		private static readonly SystemAttribute[] _SystemAttributes =
			new[]
			{
				new SystemAttribute("vi_Synchronize", " "),
				new SystemAttribute("viInherite", 1)
			};

		private readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();

		private readonly IMnOimSchema _schema;

		#endregion

		#region Begin & end 

		public OimMnOperations(IMnOimSchema schema)
		{
			_schema = schema;
		}

		#endregion

		#region Methods & private 

		public MnAttribute TryParse(string attributeName)
		{
			if (!MnAttribute.IsMnAttribute(attributeName))
			{
				return null;
			}

			// IsMnAttribute already guarantees two parts, so arr[0] is the link table and arr[1]
			// the child column, e.g. "T.C" gives table T and column C.
			string[] arr = attributeName.Split(MnAttribute.Separator);
			if ((arr.Length != 2) || (arr[0] == null) || (arr[1] == null))
			{
				return null;
			}

			MnAttribute mn = BuildMnAttribute(attributeName, arr[0], arr[1]);
			return mn;
		}

		public string Get(IConnection connection, OimObjectId target, MnAttribute attr)
		{
			if (OimObjectId.IsNullOrEmpty(target) || (attr == null))
			{
				return null;
			}

			// Reads go to the nested table when one exists, replacing the direct table entirely
			// for Get.
			MnAttributeBase mn = attr;
			if (attr.TotalAttribute != null)
			{
				mn = attr.TotalAttribute;
				LogUtils.DebugLog(_log,
					"[OimMnOperations.Get]: Attribute is changed to Total. Attribute: {0}", attr);
			}

			IColDbObject mnColumn = connection.CreateCol(mn.ThisTable);
			// The prototype value acts as a filter, so only rows whose parent column equals the
			// target's key are loaded.
			mnColumn.Prototype.PutValue(mn.ParentColumn, target.PK);
			mnColumn.Load();

			var mvp = new MultiValueProperty();
			string value;
			foreach (IColElem obj in mnColumn)
			{
				value = obj[mn.ChildColumn].ToString();
				mvp.Add(value);
			}

			// No matching rows give null rather than an empty value.
			if (mvp.Count <= 0)
			{
				return null;
			}

			return mvp.Value;
		}

		public int Modify(IConnection connection, OimObjectId target, MnAttribute mnAttr, QcAttributeModification attr)
		{
			if ((connection == null) || OimObjectId.IsNullOrEmpty(target) || (mnAttr == null) || (attr == null))
			{
				return -1;
			}

			// if all values are removed, system shows exception. In this case we should remove all records
			if (attr.Values.Count == 0)
			{
				return Clear(connection, target, mnAttr);
			}

			// Only non-null string values are kept and duplicates differing only in case collapse
			// to the first, e.g. "a", "A", null becomes just "a"; if no string values remain, Add
			// and Delete do nothing while Replace still clears.
			var values = new List<string>(
				attr.Values.OfType<string>().Where(a => a != null).Distinct(StringComparer.OrdinalIgnoreCase));

			switch (attr.Operation)
			{
				case QcAttributeOperation.Add:
					return Add(connection, target, mnAttr, values);

				case QcAttributeOperation.Replace:
					// The count from Clear is discarded, so Replace reports only the rows added.
					Clear(connection, target, mnAttr);
					return Add(connection, target, mnAttr, values);

				case QcAttributeOperation.Delete:
					return Delete(connection, target, mnAttr, values);

				default:
					return -1;
			}
		}

		#region Modification helpers
		
		private int Clear(IConnection connection, OimObjectId target, MnAttribute mnAttr)
		{
			int result = 0;

			if (mnAttr.TotalAttribute != null)
			{
				result = InternalClear(connection, target, mnAttr.TotalAttribute);
			}

			result += InternalClear(connection, target, mnAttr);

			return result;
		}

		private int InternalClear(IConnection connection, OimObjectId target, MnAttributeBase mnAttr)
		{
			List<AeColumnDef> mnColumn = _schema.GetPKsForTable(mnAttr.ThisTable);
			// A table without exactly two primary key columns is not treated as a link table and
			// nothing is deleted.
			if (mnColumn.Count != 2)
			{
				return 0;
			}

			IColDbObject mnC = connection.CreateCol(mnAttr.ThisTable);
			mnC.Prototype.PutValue(mnAttr.ParentColumn, target.PK);
			mnC.Prototype.Columns[mnAttr.ChildColumn].IsDisplayItem = true;
			mnC.Load();

			string[] arr;
			OimObjectId oimId;

			int res = 0;
			foreach (IColElem obj in mnC)
			{
				arr = new string[2];

				// The composite key follows the order in which the schema lists the primary key
				// columns: if the child column comes first the key is {child, parent}, otherwise
				// {parent, child}.
				if (string.Equals(mnColumn[0].Name, mnAttr.ChildColumn, StringComparison.OrdinalIgnoreCase))
				{
					arr[0] = obj[mnAttr.ChildColumn].ToString();
					arr[1] = target.PK;
				}
				else
				{
					arr[1] = obj[mnAttr.ChildColumn].ToString();
					arr[0] = target.PK;
				}

				// Each row is deleted and saved on its own through its composite key.
				oimId = OimObjectId.Create(mnAttr.ThisTable, arr);
				DeleteObject(connection, oimId);
				res++;
			}

			return res;
		}

		private int Add(IConnection connection, OimObjectId target, MnAttribute mnAttr, ICollection<string> values)
		{
			int res = 0;

			// Values go to the nested table without checking which already exist there.
			if (mnAttr.TotalAttribute != null)
			{
				res = InternalAdd(connection, target, mnAttr.TotalAttribute, values);
			}

			var exists = new List<string>();
			var notExists = new List<string>();
			if (!SplitValues(connection, target, mnAttr, values, exists, notExists))
			{
				// If the direct table lacks the child column, only the nested-table count is
				// returned.
				return res;
			}

			// Only values not already linked to the target are inserted into the direct table, so
			// re-adding an existing value adds no row.
			res += InternalAdd(connection, target, mnAttr, notExists);

			return res;
		}

		private int InternalAdd(IConnection connection, OimObjectId target, MnAttributeBase mnAttr, ICollection<string> values)
		{
			int res = 0;

			List<AeColumnDef> mnColumn = _schema.GetPKsForTable(mnAttr.ThisTable);
			if (mnColumn.Count != 2)
			{
				return res;
			}

			foreach (string value in values)
			{
				ISingleDbObject sp = connection.CreateSingle(mnAttr.ThisTable);
				sp[mnAttr.ParentColumn].NewValue = target.PK;
				// Each new row gets the target key as parent and the value as child, then any
				// system attribute values, and is saved on its own.
				sp[mnAttr.ChildColumn].NewValue = value;

				foreach (SystemAttribute attr in mnAttr.Attributes)
				{
					sp[attr.Name].NewValue = attr.Value;
				}

				sp.Save();
				res++;
			}

			return res;
		}

		private int Delete(IConnection connection, OimObjectId target, MnAttribute mnAttr, ICollection<string> values)
		{
			int res = 0;

			var existsMn2 = new List<string>();
			var notExistsMn2 = new List<string>();
			if (mnAttr.TotalAttribute != null)
			{
				// Returns -1 if the nested table lacks the child column, before anything is
				// deleted.
				if (!SplitValues(connection, target, mnAttr.TotalAttribute, values, existsMn2, notExistsMn2))
				{
					return -1;
				}

				// child error
				if (notExistsMn2.Count > 0)
				{
					throw new InvalidOperationException();
				}

				// Reached only when every value exists in the nested table, so all of them are
				// deleted there.
				res = InternalDelete(connection, target, mnAttr.TotalAttribute, existsMn2);
			}

			var existsMn1 = new List<string>();
			var notExistsMn1 = new List<string>();
			if (!SplitValues(connection, target, mnAttr, values, existsMn1, notExistsMn1))
			{
				return res;
			}

			// Only the matched values are deleted, so a value missing from the direct table gets no
			// delete attempt.
			res += InternalDelete(connection, target, mnAttr, existsMn1);

			return res;
		}

		private int InternalDelete(IConnection connection, 
			OimObjectId target, MnAttributeBase mnAttr,
			ICollection<string> values)
		{
			int res = 0;

			List<AeColumnDef> mnColumn = _schema.GetPKsForTable(mnAttr.ThisTable);
			if (mnColumn.Count != 2)
			{
				return res;
			}

			string[] arr;
			OimObjectId oimId;
			ISingleDbObject sp;
			foreach (string value in values)
			{
				arr = new string[2];

				// Same key ordering as InternalClear, built from the supplied value instead of a
				// loaded row.
				if (string.Equals(mnColumn[0].Name, mnAttr.ChildColumn, StringComparison.OrdinalIgnoreCase))
				{
					arr[0] = value;
					arr[1] = target.PK;
				}
				else
				{
					arr[1] = value;
					arr[0] = target.PK;
				}

				oimId = OimObjectId.Create(mnAttr.ThisTable, arr);
				sp = connection.CreateSingle(oimId.DbObjectKey);

				sp.Delete();
				sp.Save();
				res++;
			}

			return res;
		}

		private static void DeleteObject(IConnection connection, OimObjectId target)
		{
			ISingleDbObject sp = connection.CreateSingle(target.DbObjectKey);

			sp.Delete();
			sp.Save();
		}
		
		private bool SplitValues(IConnection connection, OimObjectId target,
			MnAttributeBase mnAttr, ICollection<string> values, ICollection<string> exists, ICollection<string> notExists)
		{
			IColDbObject mnC = connection.CreateCol(mnAttr.ThisTable);
			// Returns false only when the table has no such child column; an empty result set
			// still returns true with every value in notExists.
			if (!mnC.Prototype.Columns.Contains(mnAttr.ChildColumn))
			{
				LogUtils.DebugLog(_log,
					"[OimMnOperations.SplitValues]: Table: '{0}' doesn't contain child column: '{1}'. Target: '{2}'",
					mnAttr.ThisTable, mnAttr.ChildColumn, target.XObjectKey);

				return false;
			}

			mnC.Prototype.Columns[mnAttr.ChildColumn].IsDisplayItem = true;
			mnC.Prototype.PutValue(mnAttr.ParentColumn, target.PK);
			mnC.Load();

			var notMatched = new List<string>();
			string obj;
			foreach (IColElem col in mnC)
			{
				// Raw child values that are null, non-string or empty are ignored.
				obj = col.GetRaw(mnAttr.ChildColumn) as string;
				if (!string.IsNullOrEmpty(obj))
				{
					notMatched.Add(obj);
				}
			}

			foreach (var val in values)
			{
				// Matching is case-insensitive, so "ABC" counts as existing when the table holds
				// "abc".
				if (notMatched.Contains(val, StringComparer.OrdinalIgnoreCase))
				{
					exists.Add(val);
				}
				else
				{
					notExists.Add(val);
				}
			}

			return true;
		}

		#endregion

        private MnAttribute BuildMnAttribute(string attrName, string table, string childColumn)
		{
			string parentTable;
			string parentColumn;
			string childTable;
			if (!TryGetMnAttribute(table, childColumn, out parentTable, out parentColumn, out childTable))
			{
				LogUtils.DebugLog(_log,
					"[OimMnOperations.BuildMnAttribute]: It's unable to build mn attribute. Attribute: '{0}'",
					attrName);

				return null;
			}

			var mn = new MnAttribute(attrName, table, parentTable, parentColumn, childTable, childColumn);

			string nestedTable;
			List<string> nestedColumns;
			// A nested table, if the schema knows one, must resolve with the same child column or
			// the whole attribute fails with null.
			if (_schema.TryGetNestedTable(table, out nestedTable, out nestedColumns))
			{
				LogUtils.DebugLog(_log,
					"[OimMnOperations.BuildMnAttribute]: Nested table is exists. Attribute: '{0}', Nested table: '{1}'",
					attrName, nestedTable);

				if (!TryGetMnAttribute(nestedTable, childColumn, out parentTable, out parentColumn, out childTable))
				{
					LogUtils.DebugLog(_log,
						"[OimMnOperations.BuildMnAttribute]: It's unable to build mn attribute. Nested table: '{0}'", nestedTable);

					return null;
				}

				var nMn = new NestedMnAttribute(nestedTable, parentTable, parentColumn, childTable, childColumn);
				foreach (SystemAttribute sa in _SystemAttributes)
				{
					if (nestedColumns.Contains(sa.Name, StringComparer.OrdinalIgnoreCase))
					{
						nMn.Attributes.Add(sa);
					}
				}

				mn.TotalAttribute = nMn;
			}

			return mn;
		}

        private bool TryGetMnAttribute(string table, string childColumn, 
            out string parentTable, out string parentColumn, out string childTable)
        {
            // Outputs are reset first so a false return leaves them null, except parentColumn,
            // which stays set if a later foreign-key lookup fails.
            parentTable = null;
            parentColumn = null;
            childTable = null;

			// The link table must have exactly two primary key columns: the one named childColumn,
			// with the other taken as the parent column.
			List<AeColumnDef> mnColumn = _schema.GetPKsForTable(table);
			if (mnColumn.Count != 2)
			{
				return false;
			}

			AeColumnDef child = mnColumn.Find(def => string.Equals(def.Name, childColumn, StringComparison.OrdinalIgnoreCase));
			if (child == null)
			{
				return false;
			}

			AeColumnDef parent = mnColumn.Find(def => !string.Equals(def.Name, childColumn, StringComparison.OrdinalIgnoreCase));
            parentColumn = parent.Name;

			// Each key column must reference exactly one primary key; the tables owning those keys
			// become childTable and parentTable.
			List<AeColumnDef> pKsForFk = _schema.GetPKsForFK(child);
			if (pKsForFk.Count != 1)
			{
				return false;
			}

			childTable = pKsForFk[0].TableName;

			pKsForFk = _schema.GetPKsForFK(parent);
			if (pKsForFk.Count != 1)
			{
				return false;
			}

            parentTable = pKsForFk[0].TableName;
            return true;
        }
		#endregion
	}
}
