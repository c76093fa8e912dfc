/*
 * Describes a many-to-many link table: the link table itself, the parent column pointing at the
 * owning object and the child column pointing at the related object, along with the tables those
 * columns reference. MnAttribute adds the attribute name and an optional nested link table
 * (TotalAttribute) that the operations handle alongside the direct one, and SystemAttribute pairs
 * hold fixed column values written onto each new row of a table.
 */
using System;
using System.Collections.Generic;
using NLog;
using VI.Base;
using VI.DB;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
	public class SystemAttribute
	{
		public SystemAttribute(string name, object value)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("name");
			}

			Name = name;
			Value = value;
		}

		public string Name
		{
			get;
			private set;
		}

		public object Value
		{
			get;
			private set;
		}
	}

	public abstract class MnAttributeBase
	{
		/// <summary>
		/// Name/value pairs written into each row that InternalAdd creates in ThisTable; empty
		/// unless filled by the caller.
		/// </summary>
		private readonly List<SystemAttribute> _systemAttributes = new List<SystemAttribute>();

		protected MnAttributeBase(string thisTable, string parentTable, string parentColumn, string childTable, string childColumn)
		{
			ThisTable = thisTable;
			ParentTable = parentTable;
			ParentColumn = parentColumn;
			ChildTable = childTable;
			ChildColumn = childColumn;
		}

		public string ThisTable
		{
			get;
			private set;
		}

		public string ParentTable
		{
			get;
			private set;
		}

		public string ParentColumn
		{
			get;
			private set;
		}

		public string ChildTable
		{
			get;
			private set;
		}

		public string ChildColumn
		{
			get;
			private set;
		}

		public List<SystemAttribute> Attributes
		{
			get
			{
				return _systemAttributes;
			}
		}
	}

	public class MnAttribute : MnAttributeBase
	{
		public const char Separator = '.';

		public MnAttribute(string attr, string thisTable, string parentTable, string parentColumn, string childTable, string childColumn)
			:
			base(thisTable, parentTable, parentColumn, childTable, childColumn)
		{
			AttributeName = attr;
		}

		public string AttributeName
		{
			get;
			private set;
		}

		/// <summary>
		/// When set, Get reads from this nested table instead, and Clear, Add and Delete process it
		/// before the direct table.
		/// </summary>
		public NestedMnAttribute TotalAttribute
		{
			get;
			set;
		}

		public static bool IsMnAttribute(string attribute)
		{
			if (string.IsNullOrEmpty(attribute))
			{
				return false;
			}

			// An attribute qualifies only when it has exactly one separator: "A.B" splits into two
			// parts and passes, while "A" or "A.B.C" do not.
			string[] arr = attribute.Split(Separator);
			if (arr.Length != 2)
			{
				return false;
			}

			return true;
		}

		public override string ToString()
		{
			return
				string.Format(
					"Name:'{0}', pt:'{1}', pc:'{2}', ct:'{3}', cc:'{4}'. Total attribute: {5}",
					AttributeName, ParentTable, ParentColumn, ChildTable, ChildColumn, TotalAttribute);
		}
	}

	public class NestedMnAttribute : MnAttributeBase
	{
		public NestedMnAttribute(string thisTable, string parentTable, string parentColumn, string childTable, string childColumn)
			:
			base(thisTable, parentTable, parentColumn, childTable, childColumn)
		{
		}

		public override string ToString()
		{
			return
				string.Format(
					"ThisTable:'{0}', pt:'{1}', pc:'{2}', ct:'{3}', cc:'{4}'.",
							ThisTable, ParentTable, ParentColumn, ChildTable, ChildColumn);
		}
	}
}
