/*
 * Lifecycle contract for a source of Refresh events: Start, Stop and Close, plus an on-demand
 * RefreshNow.
 */
using System;

namespace JalneBex.QcProjects.ConfigurationVersioning
{
	interface IRefreshingStrategy
	{
		event Action Refresh;
		void Start();
		void RefreshNow();
		void Stop();
		void Close();
	}
}
