using System;

namespace Torritix.QuickConnect.QcProjects.ConfigurationVersioning
{
	/// <summary>
	/// Defines refreshing mechanism
	/// </summary>
	internal interface IRefreshingStrategy
	{
		/// <summary>
		/// Occurs when Refresh should be called, for the entity version refresh
		/// </summary>
		event Action Refresh;

		/// <summary>
		/// Starts refreshing
		/// </summary>
		void Start();

		/// <summary>
		/// Refreshes once
		/// </summary>
		void RefreshNow();

		/// <summary>
		/// Stops the refreshing
		/// </summary>
		void Stop();

		/// <summary>
		/// Closes the entity version refreshing
		/// </summary>
		void Close();
	}
}
