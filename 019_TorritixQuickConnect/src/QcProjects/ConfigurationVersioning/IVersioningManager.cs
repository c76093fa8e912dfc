using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	/// <summary>
	/// Supports the version checking mechanism
	/// </summary>
	public interface IVersioningManager
	{
		/// <summary>
		/// Registers the version changed handler.
		/// </summary>
		/// <param name="versioningItemType">Version type.</param>
		/// <param name="versionChangedHandler">Version changed handler.</param>
		void RegisterHandler(VersioningItemType versioningItemType, EventHandler<VersioningManagerEventArgs> versionChangedHandler);

		/// <summary>
		/// Starts this instance.
		/// </summary>
		void Start();

		/// <summary>
		/// Refreshes the version now.
		/// </summary>
		void RefreshNow();

		/// <summary>
		/// Closes this instance.
		/// </summary>
		void Close();
	}
}
