/*
 * Holds a workflow's steps, keyed by their Id and kept in list order, and stamps each step with
 * the owning workflow's Id and its position. Inserts, removals and moves all end in SetStepOrders,
 * which renumbers OrderInWorkflow from the first index that could have shifted to the end, so each
 * step's OrderInWorkflow follows its index.
 */
using System;
using JalneBex.Common.Collections;


namespace JalneBex.Common.Configuration
{
    public class WorkflowStepCollection: DenyNullsKeyedCollection<Guid, WorkflowStep>
    {
        private readonly Workflow parentWorkflow;

        internal WorkflowStepCollection( Workflow parent )
            : base( step => step.Id )
        {
            parentWorkflow = parent;
        }

        public void MoveStep( int oldStepIndex, int newStepIndex )
        {
            var step = this[oldStepIndex];
            // The range check uses Count before the removal, so newStepIndex = Count - 1
            // re-inserts at the end of the shortened list.
            if ( newStepIndex < 0 || newStepIndex >= Count )
                throw new ArgumentOutOfRangeException( "newStepIndex" );
            // The base methods skip the overrides, so the list is renumbered once, below, instead
            // of after each step.
            base.RemoveItem( oldStepIndex );
            base.InsertItem( newStepIndex, step );
            // Moving index 4 to 1 removes at 4 and inserts at 1, so only positions 1 to 4 change
            // and renumbering starts at 1.
            SetStepOrders( Math.Min( oldStepIndex, newStepIndex ) );
        }

        public void MoveStepDown( int stepIndex )
        {
            MoveStep( stepIndex, stepIndex + 1 );
        }

        public void MoveStepUp( int stepIndex )
        {
            MoveStep( stepIndex, stepIndex - 1 );
        }

        protected override void InsertItem( int index, WorkflowStep item )
        {
            base.InsertItem( index, item );
            item.WorkflowId = parentWorkflow.Id;

            // Every later step shifted by one, so all of them are renumbered from index onward.
            SetStepOrders( index );
        }

        protected override void RemoveItem( int index )
        {
            base.RemoveItem( index );

            SetStepOrders( index );
        }

        protected override void SetItem( int index, WorkflowStep item )
        {
            base.SetItem( index, item );

            item.WorkflowId = parentWorkflow.Id;
            // A replacement shifts no other step, so only this slot needs its order.
            item.OrderInWorkflow = index;
        }

        private void SetStepOrders( int fromIndex )
        {
            for ( int i = fromIndex; i < Count; i++ )
            {
                Items[i].OrderInWorkflow = i;
            }
        }
    }
}
