using System;
using System.Threading;

namespace Torritix.QuickConnect.QcPasswordService.StatusManager
{
	/// <summary>
	/// EventArgs class for reporting errors only.
	/// </summary>
	/// <typeparam name="StatusType">The type of the status type.</typeparam>
    internal class StatusEventArgs<StatusType> : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StatusEventArgs{StatusType}"/> class.
		/// </summary>
		/// <param name="dateTime">The date time.</param>
		/// <param name="status">The status.</param>
		public StatusEventArgs(DateTime dateTime, StatusType status)
		{
			// The time is supplied by the caller; the status managers pass the local time at the
			// moment the event is raised.
			this.dateTime = dateTime;
			this.status = status;
		}
		/// <summary>
		/// Gets the date time.
		/// </summary>
		/// <value>The date time.</value>
		public DateTime DateTime
		{
			get { return dateTime; }
		}
		/// <summary>
		/// Gets the warning record.
		/// </summary>
		/// <value>The status.</value>
		public StatusType Status
		{
			get { return status; }
		}

		private StatusType status;
		private DateTime dateTime;
	}

	/// <summary>
	/// Status manager which immediately fires events on status change
	/// </summary>
	/// <typeparam name="StatusType">The type of the status type.</typeparam>
    internal class ImmediateStatusManager<StatusType>
		where StatusType : Status
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImmediateStatusManager&lt;StatusType&gt;"/> class.
		/// </summary>
		/// <param name="raiseFunc">The raise function.</param>
		public ImmediateStatusManager(Action<StatusEventArgs<StatusType>> raiseFunc)
		{
			this.raiseFunc = raiseFunc;
		}

		/// <summary>
		/// Raises the event.
		/// </summary>
		/// <param name="status">The status.</param>
		public void RaiseEvent(StatusType status)
		{
			// The status is cloned before raising, so the handler gets a snapshot that later
			// changes made by the caller cannot alter. The cast through Status is needed because
			// Clone returns the base type.
			var args = new StatusEventArgs<StatusType>(DateTime.Now, (StatusType)status.Clone());
			raiseFunc(args);
		}

        private Action<StatusEventArgs<StatusType>> raiseFunc;
	}

	/// <summary>
	/// This is status manager which fires events on specified occasions
	/// It can be a base of ItemStatusManager or ChangeStatusManger
	/// </summary>
	/// <typeparam name="StatusType">The type of the status type.</typeparam>
    internal class StatusManager<StatusType>
		where StatusType : Status, new()
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StatusManager&lt;StatusType&gt;"/> class.
		/// </summary>
		/// <param name="raiseFunc">The raise function.</param>
		public StatusManager(Action<StatusEventArgs<StatusType>> raiseFunc)
		{
			this.raiseFunc = raiseFunc;
			// One status instance lives for the whole run and is updated in place; only the clones
			// sent out in events are frozen.
			status = new StatusType();
		}

		/// <summary>
		/// Raises the event.
		/// </summary>
		public void RaiseEvent()
		{
			// Each event carries a clone of the current status, so counters and item values seen
			// by a handler stay as they were when it was raised.
			var args = new StatusEventArgs<StatusType>(DateTime.Now, (StatusType)status.Clone());
			raiseFunc(args);
		}

        /// <summary>
        /// Gets the current status
        /// </summary>
        public StatusType Status
        {
			get
			{
				return status;
			}
        }

		private Action<StatusEventArgs<StatusType>> raiseFunc;
		private StatusType status;
	}

	/// <summary>
	/// This class allows to send build requests statuses.
	/// </summary>
    internal class ItemStatusManager<StatusType> : StatusManager<ItemStatus<StatusType>>
		where StatusType : Status
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ItemStatusManager&lt;StatusType&gt;"/> class.
		/// </summary>
		/// <param name="raiseFunc">The raise function.</param>
		public ItemStatusManager(Action<StatusEventArgs<ItemStatus<StatusType>>> raiseFunc)
			: this(raiseFunc, 1, 1)
		{}

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemStatusManager&lt;StatusType&gt;"/> class.
		/// </summary>
		/// <param name="raiseFunc">The raise function.</param>
		/// <param name="itemThrottleCount">Determines how often item events will be raised.</param>
		/// <param name="errorThrottleCount">Determines how often error event will be raised.</param>
		public ItemStatusManager(Action<StatusEventArgs<ItemStatus<StatusType>>> raiseFunc, int itemThrottleCount, int errorThrottleCount)
			: base(raiseFunc)
		{
			// Both counts are used as modulo divisors in OnItem, so zero throws
			// DivideByZeroException there. With a count of 10, events go out at the 10th, 20th and
			// 30th item.
			this.itemThrottleCount = itemThrottleCount;
			this.errorThrottleCount = errorThrottleCount;
		}

		/// <summary>
		/// Call this when processing is done.
		/// </summary>
		public void OnEndProcessing()
		{
			// The item is cleared so the final event carries only totals and the completion flag,
			// not the last processed item.
			this.Status.Item = default(StatusType);
			this.Status.Complete = true;
            this.Status.Canceled = false;
			RaiseEvent();
		}

        /// <summary>
        /// Call this when processing is canceled.
        /// </summary>
        public void OnProcessingCanceled()
        {
            // Mirrors OnEndProcessing, but a canceled run reports Complete as false.
            this.Status.Item = default(StatusType);
            this.Status.Complete = false;
            this.Status.Canceled = true;
            RaiseEvent();
        }

		/// <summary>
		/// Call this on each item which is processed.
		/// </summary>
		/// <param name="itemStatus"></param>
		public void OnItem(StatusType itemStatus)
		{
			// Item is assigned without synchronisation, so under concurrent calls the raised
			// snapshot may show an item other than the one that reached the threshold.
			Status.Item = itemStatus;

            // Any non-null error message counts as an error, even an empty one. Errors and
            // successful items are counted and throttled apart, so an item is never counted in
            // both.
            if (itemStatus.ErrorMessage != null)
            {
                // Interlocked makes the counter safe across threads, and each increment returns a
                // distinct value, so exactly one call raises the event at each multiple.
                int errorCount = Interlocked.Increment(ref Status.Errors);
                if ((errorCount % errorThrottleCount) == 0)
                {
                    RaiseEvent();    
                }
            }
            else
            {
                int items = Interlocked.Increment(ref Status.Items);
                if ((items % itemThrottleCount) == 0)
                {
                    RaiseEvent();
                }
            }
		}

        #region private fields

		private int itemThrottleCount;
		private int errorThrottleCount;

		#endregion
    }
}
