/*
 * Marked Serializable. Daily is first, so an unset value reads as Daily.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
	[Serializable]
	public enum ScheduleType
	{
		Daily,
		Hourly,
		Weekly
	}
}
