/*
 * Supplies six shared comparers that sort attribute and class schema definitions, and test them
 * for equality, by name, display name or type, in either direction. The abstract base handles the
 * non-generic object entry points, the same-reference shortcut and the direction flip. It then
 * hands the real work to CompareInternal, EqualsInternal and GetHashCode in three nested
 * subclasses. Every key is compared with one case-insensitive ordinal string comparer, so "User"
 * and "user" tie and hash alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.QCForActiveDirectory.CommonControls
{
	public abstract class SchemaObjectComparer: IComparer, IEqualityComparer, IComparer<AttributeSchemaDefinition>, IEqualityComparer<AttributeSchemaDefinition>, IComparer<ClassSchemaDefinition>, IEqualityComparer<ClassSchemaDefinition>
	{
		private static SchemaObjectComparer byNameAscending;
		private static SchemaObjectComparer byDisplayNameAscending;
		private static SchemaObjectComparer byNameDescending;
		private static SchemaObjectComparer byDisplayNameDescending;
		private static SchemaObjectComparer byTypeAscending;
		private static SchemaObjectComparer byTypeDescending;
		/// <summary>
		/// Shared by all subclasses so that equality and hashing use the same case rules; keeping
		/// them the same keeps hash-based collections working.
		/// </summary>
		protected static readonly StringComparer comparer = StringComparer.OrdinalIgnoreCase;

		/// <summary>
		/// Runs once, before any member is first used; it builds two instances of each subclass
		/// that differ only in direction.
		/// </summary>
		static SchemaObjectComparer()
		{
			byNameAscending = new ByNameComparer();
			byDisplayNameAscending = new ByDisplayNameComparer();
			byNameDescending = new ByNameComparer();
			byDisplayNameDescending = new ByDisplayNameComparer();
			byTypeAscending = new ByTypeComparer();
			byTypeDescending = new ByTypeComparer();

			// The chained assignment sets Descending on three instances; the other three keep the
			// Ascending default from the field initializer.
			byNameDescending.direction = byDisplayNameDescending.direction = byTypeDescending.direction = ListSortDirection.Descending;
		}

		#region Comparers

		/// <summary>
		/// Callers share this single instance, and no call changes its state.
		/// </summary>
		public static SchemaObjectComparer ByNameAscending
		{
			get { return byNameAscending; }
		}

		public static SchemaObjectComparer ByDisplayNameAscending
		{
			get { return byDisplayNameAscending; }
		}

		public static SchemaObjectComparer ByNameDescending
		{
			get { return byNameDescending; }
		}

		public static SchemaObjectComparer ByDisplayNameDescending
		{
			get { return byDisplayNameDescending; }
		}

		public static SchemaObjectComparer ByTypeAscending
		{
			get { return byTypeAscending; }
		}

		public static SchemaObjectComparer ByTypeDescending
		{
			get { return byTypeDescending; }
		}

		#endregion

		/// <summary>
		/// Read only by the typed Compare overloads; Equals and GetHashCode ignore it, so both
		/// directions of one key agree on equality.
		/// </summary>
		private ListSortDirection direction = ListSortDirection.Ascending;

		/// <summary>
		/// Protected so that only the nested subclasses create instances.
		/// </summary>
		protected SchemaObjectComparer()
		{

		}

		#region IComparer members
		/// <summary>
		/// The object == check is a reference test, so the same instance or two nulls give 0. Mixed
		/// types or non-schema objects also give 0 and are treated as ties instead of raising an
		/// error.
		/// </summary>
		public int Compare(Object x, Object y)
		{
			if (x == y)
				return 0;

			if (x is AttributeSchemaDefinition && y is AttributeSchemaDefinition)
				return this.Compare(x as AttributeSchemaDefinition, y as AttributeSchemaDefinition);
			else if (x is ClassSchemaDefinition && y is ClassSchemaDefinition)
				return this.Compare(x as ClassSchemaDefinition, y as ClassSchemaDefinition);
			else
				return 0;
		}

		#endregion

		#region IEqualityComparer members
		/// <summary>
		/// Unlike Compare, a mismatched pair of types gives false here rather than a tie.
		/// </summary>
		bool IEqualityComparer.Equals(Object x, Object y)
		{
			if (x == y)
				return true;

			if (x is AttributeSchemaDefinition && y is AttributeSchemaDefinition)
				return this.Equals(x as AttributeSchemaDefinition, y as AttributeSchemaDefinition);
			else if (x is ClassSchemaDefinition && y is ClassSchemaDefinition)
				return this.Equals(x as ClassSchemaDefinition, y as ClassSchemaDefinition);
			else
				return false;
		}

		/// <summary>
		/// Sends schema objects to the typed overload that matches their runtime type, so the
		/// result agrees with the typed Equals; any other object uses its own hash.
		/// </summary>
		public int GetHashCode(Object obj)
		{
			if (obj is AttributeSchemaDefinition)
				return (this as IEqualityComparer<AttributeSchemaDefinition>).GetHashCode(obj as AttributeSchemaDefinition);
			else if (obj is ClassSchemaDefinition)
				return (this as IEqualityComparer<ClassSchemaDefinition>).GetHashCode(obj as ClassSchemaDefinition);

			return obj.GetHashCode();
		}
		#endregion

		#region IComparer<AttributeSchemaDefinition> members

		/// <summary>
		/// Descending swaps the arguments instead of negating the result. For example, with names
		/// "a" and "b", ascending calls CompareInternal(a, b), which is negative; descending calls
		/// CompareInternal(b, a), which is positive, so "b" sorts first.
		/// </summary>
		public int Compare(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
		{
			if (Object.ReferenceEquals(x, y))
				return 0;
			if (this.direction == ListSortDirection.Ascending)
				return this.CompareInternal(x, y);
			else
				return this.CompareInternal(y, x);
		}

		#endregion

		#region IComparer<ClassSchemaDefinition> members
		public int Compare(ClassSchemaDefinition x, ClassSchemaDefinition y)
		{
			if (Object.ReferenceEquals(x, y))
				return 0;
			if (this.direction == ListSortDirection.Ascending)
				return this.CompareInternal(x, y);
			else
				return this.CompareInternal(y, x);
		}
		#endregion

		#region IEqualityComparer<AttributeSchemaDefinition> members
		/// <summary>
		/// The reference check first means identical instances count as equal even where
		/// EqualsInternal would say false, as in the class case of ByTypeComparer.
		/// </summary>
		public bool Equals(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
		{
			if (Object.ReferenceEquals(x, y))
				return true;
			return this.EqualsInternal(x, y);
		}

		/// <summary>
		/// Overrides must hash the same key that EqualsInternal compares, so that equal objects
		/// hash alike.
		/// </summary>
		public abstract int GetHashCode(AttributeSchemaDefinition obj);

		#endregion

		#region IEqualityComparer<ClassSchemaDefinition> members
		public bool Equals(ClassSchemaDefinition x, ClassSchemaDefinition y)
		{
			if (Object.ReferenceEquals(x, y))
				return true;
			return this.EqualsInternal(x, y);
		}
		public abstract int GetHashCode(ClassSchemaDefinition obj);
		#endregion

		#region Helper methods
		/// <summary>
		/// Called only with two distinct references, and always in ascending order; the base
		/// applies the direction.
		/// </summary>
		protected abstract int CompareInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y);
		protected abstract int CompareInternal(ClassSchemaDefinition x, ClassSchemaDefinition y);
		protected abstract bool EqualsInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y);
		protected abstract bool EqualsInternal(ClassSchemaDefinition x, ClassSchemaDefinition y);
		#endregion
		#region Specific comparers
		/// <summary>
		/// Orders attributes by the text of their Type. Classes are given no type key here.
		/// </summary>
		class ByTypeComparer : SchemaObjectComparer
		{
			#region Helper methods
			protected override int CompareInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				// Compares the text form of Type, so the order follows its spelling and ignores
				// any numeric value behind it.
				return comparer.Compare(x.Type.ToString(), y.Type.ToString());
			}

			protected override bool EqualsInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				return comparer.Equals(x.Type.ToString(), y.Type.ToString());
			}

			public override int GetHashCode(AttributeSchemaDefinition obj)
			{
				// Hashes by the same Type text that equality uses, so equal attributes hash the same.
				return comparer.GetHashCode(obj.Type.ToString());
			}

			/// <summary>
			/// Every pair of distinct classes ties, so a sort by type keeps no particular class
			/// order.
			/// </summary>
			protected override int CompareInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return 0;
			}

			/// <summary>
			/// Distinct class instances are never equal; hashing by Name below stays valid, since
			/// unequal objects may share a hash.
			/// </summary>
			protected override bool EqualsInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return false;
			}

			public override int GetHashCode(ClassSchemaDefinition obj)
			{
				return comparer.GetHashCode(obj.Name);
			}
			#endregion
		}

		/// <summary>
		/// Sorts and matches both kinds of schema object by Name, ignoring case.
		/// </summary>
		class ByNameComparer : SchemaObjectComparer
		{
			#region Helper methods
			protected override int CompareInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				return comparer.Compare(x.Name, y.Name);
			}

			protected override bool EqualsInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				return comparer.Equals(x.Name, y.Name);
			}

			public override int GetHashCode(AttributeSchemaDefinition obj)
			{
				return comparer.GetHashCode(obj.Name);
			}

			protected override int CompareInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return comparer.Compare(x.Name, y.Name);
			}

			protected override bool EqualsInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return comparer.Equals(x.Name, y.Name);
			}

			public override int GetHashCode(ClassSchemaDefinition obj)
			{
				return comparer.GetHashCode(obj.Name);
			}
			#endregion
		}

		/// <summary>
		/// Sorts and matches both kinds of schema object by DisplayName, ignoring case.
		/// </summary>
		class ByDisplayNameComparer : SchemaObjectComparer
		{
			#region Helper methods
			protected override int CompareInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				return comparer.Compare(x.DisplayName, y.DisplayName);
			}

			protected override bool EqualsInternal(AttributeSchemaDefinition x, AttributeSchemaDefinition y)
			{
				return comparer.Equals(x.DisplayName, y.DisplayName);
			}

			public override int GetHashCode(AttributeSchemaDefinition obj)
			{
				return comparer.GetHashCode(obj.DisplayName);
			}

			protected override int CompareInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return comparer.Compare(x.DisplayName, y.DisplayName);
			}

			protected override bool EqualsInternal(ClassSchemaDefinition x, ClassSchemaDefinition y)
			{
				return comparer.Equals(x.DisplayName, y.DisplayName);
			}

			public override int GetHashCode(ClassSchemaDefinition obj)
			{
				return comparer.GetHashCode(obj.DisplayName);
			}
			#endregion
		}
		#endregion
	}
}
