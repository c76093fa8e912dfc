/*
 * Holds the inputs of a search: the object class as a key-less target id, the full-sync flag, an
 * optional condition and ordering, and the attributes to return.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.RalveLia.oimImpl.oimNativeOperations
{
    public class SearchObjectContext : ObjectOperationContext
    {
		#region Fields & properties 

		private readonly QcAttributeNameCollection _attributes;

		#endregion

		#region Begin & end 

		public SearchObjectContext(string objectClass, bool fullSync)
			:
			base(OimObjectId.Create(objectClass, string.Empty), fullSync)
		{
			// Starts empty; callers add the names to fetch through RequestedAttributes.
			_attributes = new QcAttributeNameCollection();
		}

		#endregion

		#region Methods & private 

		public OimSearchCondition Condition
		{
			get;
			set;
		}

		public string OrderBy
		{
			get;
			set;
		}

		public QcAttributeNameCollection RequestedAttributes
		{
			get
			{
				return _attributes;
			}
		} 

		#endregion
	}
}
