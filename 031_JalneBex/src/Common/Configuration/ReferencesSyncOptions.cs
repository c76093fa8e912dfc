/*
 * Holds the options for syncing references: the action for references that are not mapped, which
 * defaults to Keep, and sets of source and target types to ignore, each with its own enabled flag.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.Common.Configuration
{
	public class ReferencesSyncOptions
	{
		public static readonly NotMappedReferencesAction DefaultNotMappedAction = NotMappedReferencesAction.Keep;

		public NotMappedReferencesAction NotMappedAction { get; set; }

		public ICollection<string> IgnoredSourceTypes { get; private set; }

		public bool IgnoredSourceTypesEnabled { get; set; }

		public ICollection<string> IgnoredTargetTypes { get; private set; }

		public bool IgnoredTargetTypesEnabled { get; set; }

		internal ReferencesSyncOptions()
		{
			// Case-insensitive, so "User" and "user" count as one entry.
			this.IgnoredSourceTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			this.IgnoredTargetTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			this.NotMappedAction = DefaultNotMappedAction;
		}
	}
}
