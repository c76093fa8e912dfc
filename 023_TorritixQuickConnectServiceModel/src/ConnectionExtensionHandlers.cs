/*
 * Ordered list of connection extension handlers with helpers for reordering; the constructor is
 * internal, so only this assembly can create one.
 */
namespace Torritix.QuickConnect.ServiceModel
{
	public class ConnectionExtensionHandlers : ConfigurationObjectsCollection<ConnectionExtensionHandler>
	{
		internal ConnectionExtensionHandlers()
			: base()
		{ }

		/// <summary>
		/// newIndex is checked against Count before the removal, so the last slot can still be
		/// reached; for example, moving 0 to 2 in A, B, C gives B, C, A.
		/// </summary>
		public void MoveItem(int oldIndex, int newIndex)
		{
			var obj = this[oldIndex];
			if (newIndex < 0 || newIndex >= Count)
				throw new System.ArgumentOutOfRangeException("newIndex");
			RemoveItem(oldIndex);
			InsertItem(newIndex, obj);
		}

		public void MoveItemDown(int index)
		{
			MoveItem(index, index + 1);
		}

		public void MoveItemUp(int index)
		{
			MoveItem(index, index - 1);
		}
	}
}
