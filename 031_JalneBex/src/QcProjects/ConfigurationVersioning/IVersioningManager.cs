/*
 * Lets callers attach version-changed handlers per VersioningItemType, then drives the manager
 * through Start, RefreshNow and Close.
 */
using System;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
	public interface IVersioningManager
	{
		void RegisterHandler(VersioningItemType versioningItemType,
							 EventHandler<VersioningManagerEventArgs> versionChangedHandler);
		void Start();
		void RefreshNow();
		void Close();

	}
}
