/*
 * Describes a relation between two table columns. Each AeRelation creates one empty parent and one
 * empty child AeColumnDef in its constructor and never replaces them, so callers fill them through
 * their setters. A flag marks parent-child versus reference relations.
 */
namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl
{
	public class AeColumnDef
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string TableName { get; set; }

		public int MinLen { get; set; }
	}

	public class AeRelation
	{
		private readonly AeColumnDef _parent;
        private readonly AeColumnDef _child;

		public AeRelation()
		{
			_parent = new AeColumnDef();
            _child = new AeColumnDef();
		}

		public AeColumnDef Parent { get { return _parent; } }

        public AeColumnDef Child { get { return _child; } }

		/// <summary>
		/// true when TableRelation is Parent-to-Child and false if Reference
		/// </summary>
		public bool IsParentChildRelation { get; set; }
	}
}
