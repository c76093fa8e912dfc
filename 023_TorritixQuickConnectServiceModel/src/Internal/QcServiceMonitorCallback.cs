/*
 * Implements the service monitor callback interface by turning each incoming status notification
 * into a .NET event. Each callback method wraps its arguments in a matching EventArgs type and
 * raises the event to the code subscribed to the On... events. The EventArgs classes are read-only
 * carriers of the time and the payload.
 */
using System;
using System.ServiceModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public class QcServiceMonitorCallback : IQcServiceMonitorCallback
	{
		#region IQcServiceMonitorCallback Members

		public event EventHandler<WorkflowStatusEventArgs> OnWorkflowStatusChanged;
		public event EventHandler<MappingStatusEventArgs> OnMappingStatusChanged;
		public event EventHandler<TestModeMappingCountersChangedEventArgs> OnTestModeMappingCountersChanged;

		public void WorkflowStatusChanged(DateTime time, WorkflowStatus status)
		{
			// An exception from any subscriber is swallowed here, so the notifying side never sees
			// it; subscribers after the throwing one in the invocation list are not called.
			try
			{
				// Copying the delegate to a local first means a subscriber that detaches between
				// the null check and the call cannot cause a NullReferenceException.
				var handler = OnWorkflowStatusChanged;
				if (handler != null)
				{
					handler(this, new WorkflowStatusEventArgs(time, status));
				}
			}
			catch (Exception) { }
		}

		public void MappingStatusChanged(DateTime time, MappingStatus status)
		{
			try
			{
				var handler = OnMappingStatusChanged;
				if (handler != null)
				{
					handler(this, new MappingStatusEventArgs(time, status));
				}
			}
			catch (Exception) { }
		}

		public void TestModeMappingCountersChanged(DateTime time, Int64 mappingRunId, QcCounterCollection counters)
		{
			try
			{
				var handler = OnTestModeMappingCountersChanged;
				if (handler != null)
				{
					handler(this, new TestModeMappingCountersChangedEventArgs(time, mappingRunId, counters));
				}
			}
			catch (Exception) { }
		}

		#endregion
	}


	public class WorkflowStatusEventArgs : EventArgs
	{
		readonly DateTime time;
		readonly WorkflowStatus status;

		public WorkflowStatusEventArgs(DateTime time, WorkflowStatus status)
			: base()
		{
			this.time = time;
			this.status = status;
		}

		public WorkflowStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Read from status on each access rather than stored, so it always agrees with Status.
		/// </summary>
		public Guid WorkflowId
		{
			get { return status.WorkflowId; }
		}

		public DateTime Time
		{
			get { return time; }
		}
	}

	public class MappingStatusEventArgs : EventArgs
	{
		readonly DateTime time;
		readonly MappingStatus status;

		public MappingStatusEventArgs(DateTime time, MappingStatus status)
			: base()
		{
			this.time = time;
			this.status = status;
		}

		public MappingStatus Status
		{
			get { return status; }
		}

		/// <summary>
		/// Both ids are read through the wrapped status rather than kept in separate fields.
		/// </summary>
		public Guid LinkedConnectionsPairId
		{
			get { return status.LinkedConnectionsPairId; }
		}

		public Guid LinkedObjectTypesPairId
		{
			get { return status.LinkedObjectTypesPairId; }
		}

		public DateTime Time
		{
			get { return time; }
		}
	}

	public class TestModeMappingCountersChangedEventArgs : EventArgs
	{
		readonly DateTime time;
		readonly Int64 mappingRunId;
		readonly QcCounterCollection counters;

		public TestModeMappingCountersChangedEventArgs(DateTime time, Int64 mappingRunId, QcCounterCollection counters)
			: base()
		{
			this.time = time;
            this.mappingRunId = mappingRunId;
			this.counters = counters;
		}

		public DateTime Time
		{
			get { return time; }
		}

		public Int64 MappingRunId
		{
			get { return mappingRunId; }
		}

		public QcCounterCollection Counters
		{
			get { return counters; }
		}
	}
}
