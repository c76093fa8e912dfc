/*
 * Declares an item exposing one parameterless VersionChanged event to subscribers.
 */
using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	internal interface IVersioningItem
	{
		event Action VersionChanged;
	}
}
