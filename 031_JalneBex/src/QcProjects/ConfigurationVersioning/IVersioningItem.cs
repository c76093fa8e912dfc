/*
 * Exposes a single parameterless VersionChanged event for subscribers.
 */
using System;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
	interface IVersioningItem
	{
		event Action VersionChanged;
	}
}
