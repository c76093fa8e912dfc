/*
 * A password-sync query container that always runs its query as plain text; only the absent-values
 * setting comes from the caller.
 */
using System.Data;

namespace JalneBex.ConnectorModel.QueryContainers
{
	public class PasswordSyncQueryContainer : CRUDQueryContainer
	{
		public PasswordSyncQueryContainer(string query, AbsentValuesSource absentValuesSource) : 
			base(query, CommandType.Text, QueryType.PasswordSync, absentValuesSource)
		{
		}

		/// <summary>
		/// For deserialization only!
		/// </summary>
		public PasswordSyncQueryContainer()
		{
		}
	}
}
