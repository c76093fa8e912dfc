/*
 * Extension helpers that classify counters by counter type and combine two counter sets. The
 * classification looks only at the descriptor's CounterType, so objects and operations descriptors
 * of the same type classify alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	public static class QcCounterCollectionUtils
	{
		public static IEnumerable<IQcCounter> ErrorCounters(this QcCounterCollection allCounters)
		{
			// Returns error-type counters even when their value is zero. HasErrorCounters is the
			// check that requires a positive value.
			return allCounters.Where(IsErrorCounter);
		}

		public static bool HasErrorCounters(this QcCounterCollection allCounters)
		{
			return allCounters.Any(counter => IsErrorCounter(counter) && counter.Value > 0);
		}

		public static bool IsErrorCounter(this IQcCounter counter)
		{
			return IsErrorCounterDescriptor(counter.Descriptor);
		}

		public static bool IsErrorCounterDescriptor(this CounterDescriptor counterDescriptor)
		{
			switch (counterDescriptor.CounterType)
			{
				// AmbiguityObjects also appears in the test-mode list, so one counter can be both
				// an error counter and a test-mode counter.
				case QcCounterType.AmbiguityObjects:
				case QcCounterType.OperationCreationErrors:
				case QcCounterType.FailedOperations:
					return true;
				default:
					return false;
			}
		}

		public static bool IsTestModeCounter(this IQcCounter counter)
		{
			return IsTestModeCounterDescriptor(counter.Descriptor);
		}

		public static bool IsTestModeCounterDescriptor(this CounterDescriptor counterDescriptor)
		{
			switch (counterDescriptor.CounterType)
			{
				case QcCounterType.ImportedObjects:
				case QcCounterType.ImportObjectsArrangedFromDuplicates:
				case QcCounterType.FilteredObjects:
				case QcCounterType.NotMappedObjects:
				case QcCounterType.AmbiguityObjects:
				case QcCounterType.NotMappedAndAmbiguityObjects:
				case QcCounterType.AlreadyMappedObjects:
				case QcCounterType.ObjectsToMap:
				case QcCounterType.ObjectsToUnmap:
				case QcCounterType.TestModeOperations:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Counters in with take precedence. For example, if both sets hold a FailedOperations
		/// counter, with's counter is kept and the source's copy is ignored. A duplicate descriptor
		/// inside with itself throws, and sourceCounters is left unchanged.
		/// </summary>
		public static QcCounterCollection MergeWithCounters(this QcCounterCollection sourceCounters, IEnumerable<IQcCounter> with)
		{
			var result = new QcCounterCollection();
			result.AddRange(with);

			foreach (var counter in sourceCounters)
			{
				if (!result.Contains(counter.Descriptor))
				{
					result.Add(counter);
				}
			}

			return result;
		}
	}
}
