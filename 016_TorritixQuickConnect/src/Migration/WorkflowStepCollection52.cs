/*
 * Holds a workflow's steps keyed by step Id and keeps each step's OrderInWorkflow equal to its
 * index and its WorkflowId equal to the parent workflow's Id. Inserts, removals, replacements and
 * moves all go through overrides that renumber the affected steps.
 */
using System;
using Torritix.QuickConnect.ServiceModel;

namespace Torritix.QuickConnect.Migration
{
	internal class WorkflowStepCollection52 : ConfigurationObjectsKeyedCollection<Guid, WorkflowStep52>
	{
		private readonly Workflow52 parentWorkflow;

		internal WorkflowStepCollection52(Workflow52 parent)
			: base(delegate(WorkflowStep52 step) { return step.Id; })
		{
			this.parentWorkflow = parent;
		}

		public void MoveStep(int oldStepIndex, int newStepIndex)
		{
			WorkflowStep52 movingStep = this[oldStepIndex];
			// The check runs before the step is removed, so Count still includes the moving step:
			// with 3 steps, moving index 0 to 2 is allowed.
			if (newStepIndex < 0 || newStepIndex >= Count)
			{
				throw new ArgumentOutOfRangeException("newStepIndex");
			}
			// The base methods skip this class's overrides, so the steps are renumbered once
			// afterwards, starting at the lower index. For example, moving 3 to 1 renumbers index
			// 1 onward, and WorkflowId stays unchanged.
			base.RemoveItem(oldStepIndex);
			base.InsertItem(newStepIndex, movingStep);
			this.SetStepOrders(Math.Min(oldStepIndex, newStepIndex));
		}

		public void MoveStepDown(int stepIndex)
		{
			// Moving the last step down, or the first step up, gives a target index outside
			// 0..Count-1 and throws ArgumentOutOfRangeException.
			this.MoveStep(stepIndex, stepIndex + 1);
		}

		public void MoveStepUp(int stepIndex)
		{
			this.MoveStep(stepIndex, stepIndex - 1);
		}

		protected override void InsertItem(int index, WorkflowStep52 item)
		{
			base.InsertItem(index, item);
			item.WorkflowId = this.parentWorkflow.Id;
			// Only the items at index and after it have shifted, so renumbering starts at index.
			this.SetStepOrders(index);
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			this.SetStepOrders(index);
		}

		protected override void SetItem(int index, WorkflowStep52 item)
		{
			base.SetItem(index, item);
			item.WorkflowId = this.parentWorkflow.Id;
			// A replacement keeps every position the same, so only the new item's order needs to
			// be set.
			item.OrderInWorkflow = index;
		}

		private void SetStepOrders(int fromIndex)
		{
			for (int i = fromIndex; i < Count; ++i)
			{
				Items[i].OrderInWorkflow = i;
			}
		}
	}
}
