/*
 * Base type that lets each settings kind report its SyncSettingsType.
 */
using System;

namespace JalneBex.Common.Configuration
{
	public abstract class SyncSettingsBase
	{
		protected SyncSettingsBase()
		{
		}
		public abstract SyncSettingsType Type { get; }
	}
}
