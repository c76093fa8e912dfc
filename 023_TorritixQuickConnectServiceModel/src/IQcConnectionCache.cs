using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
	/// <summary>
	/// Implemented by cache providers
	/// </summary>
	public interface IQcConnectionCache
	{
	    /// <summary>
	    /// Returns entries filtered by the given object type and filter
	    /// </summary>
		IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter);
        /// <summary>
        /// Returns entries filtered by the given object type and filter
        /// </summary>
		IEnumerable<SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int maxLimit);

	    /// <summary>
	    /// Returns the cached objects count
	    /// </summary>
	    int GetObjectsCount(string objectType);

        /// <summary>
        /// Returns all sectioned types in the cache
        /// </summary>
		IEnumerable<string> AvailableObjectTypes();
	}
}
