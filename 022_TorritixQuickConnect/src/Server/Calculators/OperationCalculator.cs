/*
 * Frames the calculation for one operation: a subclass decides whether the operation applies and
 * fills in its forward request. CalculateOperation turns those answers into a direction flags
 * value and a rejection reason. Any exception is caught and becomes a reported calculation error,
 * so the method itself does not throw.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
	public abstract class OperationCalculator
	{
		private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		protected abstract bool MeetCriteria(IOperation operation);

		protected abstract bool InternalCalculateOperation(IOperation operation);

		/// <summary>
		/// Returns true only when some direction is set. Otherwise the reason is NotMeetCriteria,
		/// UpToDate (no forward change and an empty back sync) or CalculationError with a message.
		/// Every out value is assigned on each path.
		/// </summary>
		public bool CalculateOperation(IOperation operation, out RejectionReason rejectionReason, out string calculationError, out OperationDirection direction)
		{
			try
			{
				if (MeetCriteria(operation))
				{
					direction = OperationDirection.None;

					if (InternalCalculateOperation(operation))
					{
						direction = direction | OperationDirection.FromSourceToTarget;
					}

					// This is checked after the forward calculation, so back-sync content written
					// during it counts.
					if (IsBackSyncPresent(operation))
					{
						direction = direction | OperationDirection.FromTargetToSource;
					}

					if (direction != OperationDirection.None)
					{
						rejectionReason = RejectionReason.None;
						calculationError = null;
						return true;
					}

					rejectionReason = RejectionReason.UpToDate;
					calculationError = null;
					return false;
				}

				rejectionReason = RejectionReason.NotMeetCriteria;
				calculationError = null;
				direction = OperationDirection.None;
				return false;
			}
			catch (Exception e)
			{
				// The exception is logged only at debug level; its message reaches the caller
				// through calculationError.
				log.DebugException("Failed to calculate operation!", e);
				rejectionReason = RejectionReason.CalculationError;
				calculationError = Torritix.QuickConnect.ServerCommon.Utils.BuildExceptionMessage(e);
				direction = OperationDirection.None;
				return false;
			}
		}

		/// <summary>
		/// A back sync counts as present only if the request, seen as an update, carries
		/// attributes, a name, a parent path, reference attributes or nested operations; an empty
		/// request, or one that is not an update, counts as none.
		/// </summary>
		private bool IsBackSyncPresent(IOperation operation)
		{
			if (operation.BackSyncRequest == null)
			{
				return false;
			}

			var request = operation.BackSyncRequest.AsUpdateRequest();
			return request != null && (
				request.Attributes.Count != 0 ||
				!string.IsNullOrEmpty(request.Name) ||
				!string.IsNullOrEmpty(request.ParentPath) ||
				request.UpdatedRefAttributes.Count != 0 ||
				request.NestedOperations.Count != 0);
		}
	}
}
