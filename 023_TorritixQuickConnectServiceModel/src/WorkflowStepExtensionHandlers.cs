/*
 * Reorderable list of workflow step extension handlers; only this assembly can create one, and
 * each inserted item goes through the base null check.
 */
namespace Torritix.QuickConnect.ServiceModel
{
	public class WorkflowStepExtensionHandlers : ConfigurationObjectsCollection<WorkflowStepExtensionHandler>
	{
		internal WorkflowStepExtensionHandlers()
			: base()
		{ }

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

		/// <summary>
		/// At index 0 the target of -1 fails the range check in MoveItem, which throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void MoveItemUp(int index)
		{
			MoveItem(index, index - 1);
		}
	}
}
